/*
 * Holds one timed reward and works out when it unlocks, kept as DateTime ticks so the time
 * survives serialization. The constructor picks one of three unlock times: a computed evening
 * time, a time already passed, or a time the caller supplies. The static helpers turn a target
 * time, or an offset from now, into ticks for the same field.
 */
using System;

[Serializable]
public class GiftData
{
    public NotiId id;
    public long timeClamp;
    /// <summary>
    /// Not serialized, so after deserialization only timeClamp still holds the unlock time.
    /// </summary>
    [NonSerialized]
    public DateTime dateTimeClamp;
    public bool canCamp;
    public NotiRewardType type = NotiRewardType.LiveInfinite;
    public string title = "!?";
    public int value = 15;

    /// <summary>
    /// _timeClamp = DateTIme._timeClamp.Ticks
    /// _timeClamp = 1: khóa ngay 
    /// </summary>
    public GiftData(NotiId _id, NotiRewardType giftType, int _value = 0, long _timeClamp = 0)
    {
        type = giftType;
        value = _value;
        id = _id;

        // A zero value also lands here and discards any given time: at hour 14 the unlock is today
        // 20:00, at hour 21 it is tomorrow 20:00, and a zero value becomes 15.
        if (_timeClamp == 0 || _value == 0)
        {
            //DateTTime giờ nào
            //Nhỏ hơn 20 => lock giờ 20
            if (DateTime.Now.Hour < 20)
            {
                dateTimeClamp = DateTime.Today.AddHours(20);
                if (value == 0)
                {
                    value = 15;
                }
            }
            else if (DateTime.Now.Hour >= 20)
            {
                dateTimeClamp = DateTime.Today.AddDays(1).AddHours(20);
                if (value == 0)
                {
                    value = 15;
                }
            }
            // Debug mode replaces the evening time with five minutes from now.
            if (UILog.isDebugMode)
            {
                dateTimeClamp = DateTime.Now.AddMinutes(5);
            }
            timeClamp = dateTimeClamp.Ticks;
        }
        else if (_timeClamp == 1)
        {
            // The marker 1 puts the unlock five minutes in the past, so the reward can be claimed
            // at once.
            dateTimeClamp = DateTime.Now.AddMinutes(-5);
            timeClamp = dateTimeClamp.Ticks;
        }
        else
        {
            dateTimeClamp = new DateTime(_timeClamp);
            timeClamp = dateTimeClamp.Ticks;
        }
    }
    public static long DateTimeToTicks(DateTime timeClamp = default(DateTime))
    {
        //Đặt khóa về giờ trưa
        if (timeClamp == default(DateTime))
        {
            //DateTTime giờ nào
            //Nhỏ hơn 12 => lock giờ 12
            if (DateTime.Now.Hour < 12)
            {
                timeClamp = DateTime.Today.AddHours(12);
            }
            else if (DateTime.Now.Hour > 8 && DateTime.Now.Hour < 20)
            {
                // Reached only for hours 12 through 19, because lower hours took the first branch;
                // hours 20 to 23 fall through to tomorrow noon.
                timeClamp = DateTime.Today.AddHours(20);
            }
            else
            {
                timeClamp = DateTime.Today.AddDays(1).AddHours(12);
            }
        }
        return timeClamp.Ticks;
    }

    public static long DelayToTicks(int hours = 12, int minutes = 0, int seconds = 0)
    {
        return DateTime.Now.AddHours(hours).AddMinutes(minutes).AddSeconds(seconds).Ticks;
    }
}
