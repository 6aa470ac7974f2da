using System;
using UnityEngine;

[System.Serializable]
public class Stage
{
    public int numb;
    public string id;
    public int perfect;
    public int process;
    public int rank;
    public long totalPlay;
    public long totalPlayPass;
    public long totalPlayEnd;
    public float totalTime;
    public int unlock;
    public int unlockCost;
    public int unlockType;
    public long unlockTemp;
    public int bestScore;

    public int index = 9999;

    public Stage Clone()
    {
        // Every field is a value or a string, so a shallow copy is whole.
        return (Stage)MemberwiseClone();
    }
}
