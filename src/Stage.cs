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
        return new Stage()
        {
            numb = this.numb,
            id = this.id,
            index = this.index,
            perfect = this.perfect,
            process = this.process,
            rank = this.rank,
            totalPlay = this.totalPlay,
            totalPlayPass = this.totalPlayPass,
            totalPlayEnd = this.totalPlayEnd,
            totalTime = this.totalTime,
            unlock = this.unlock,
            unlockCost = this.unlockCost,
            unlockType = this.unlockType,
            unlockTemp = this.unlockTemp,
            bestScore = this.bestScore
        };
    }
}
