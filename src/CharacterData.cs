/*
 * Serializable record of a character's index, id, unlock values and unlocked flag.
 */
using System;

[Serializable]
public class CharacterData
{
    public int index;
    public string id;

    public int unlockFree;
    public int unlockCost;
    public int costUnlock;
    public bool isUnlocked;
}
