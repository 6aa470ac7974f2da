/*
 * Serializable bonus rule with default type, score and range.
 */
using UnityEngine;

[System.Serializable]
public class PointBonus
{
    public int type = 3;
    public int score = 1;
    public float range = 0.35f;
}
