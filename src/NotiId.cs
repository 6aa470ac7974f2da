/// <summary>
/// NotiId values run from 1 to 5, and NotiRewardType has None and LiveInfinite.
/// </summary>
public enum NotiId
{
    HappyTime = 1,
    RemiderOne = 2,
    RemiderTwo = 3,
    RemiderThree = 4,
    LiveIsFull = 5
}

public enum NotiRewardType
{
    None,
    LiveInfinite
}
