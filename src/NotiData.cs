/*
 * Holds one notification's kind, reward and timestamps in public fields, so JsonUtility can write
 * and read it as JSON.
 */
using System;

public class NotiData
{
    public NotiId type;
    public string time = DateTime.Now.ToString();
    public NotiRewardType rewardType;
    public int rewardValue;
    public long expires;


    public NotiData(NotiId _type, DateTime _time, NotiRewardType _rewardType = NotiRewardType.None, int _value = 0, int _expiresInHours = 24)
    {
        this.type = _type;
        this.rewardType = _rewardType;
        this.rewardValue = _value;
        this.time = _time.ToString();
        // Stored as ticks so that FromString can compare it with DateTime.Now.Ticks; with the
        // default, it is 24 hours after the given time.
        this.expires = _time.AddHours(_expiresInHours).Ticks;
    }
}
