/*
 * Serializable record of a map's id, unlock value and unlocked flag.
 */
using System;

[Serializable]
public class MapData
{
    public string id;
    public int valueToUnlock;
    public bool isUnlocked;
}
