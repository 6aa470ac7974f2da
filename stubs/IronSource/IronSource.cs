// Stand-in for the ironSource Unity SDK: plain; every call is printed, a rewarded video is always
// available and completes at once, raising the rewarded event and then the closed event.
using System;

public class IronSourcePlacement
{
    private readonly string placementName;

    public IronSourcePlacement(string placementName)
    {
        this.placementName = placementName;
    }

    public string getPlacementName()
    {
        return placementName;
    }
}

public static class IronSourceEvents
{
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;

    public static event Action onRewardedVideoAdClosedEvent;

    internal static void RaiseRewarded(IronSourcePlacement placement)
    {
        onRewardedVideoAdRewardedEvent?.Invoke(placement);
    }

    internal static void RaiseClosed()
    {
        onRewardedVideoAdClosedEvent?.Invoke();
    }
}

public class IronSource
{
    private const string Prefix = "[IronSource] ";

    private IronSource()
    {
    }

    public static IronSource Agent { get; } = new IronSource();

    /// <summary>
    /// The key is only printed here, while the SDK starts its ad units with it.
    /// </summary>
    public void init(string appKey)
    {
        Console.WriteLine(Prefix + "init " + appKey);
    }

    public void onApplicationPause(bool isPaused)
    {
        Console.WriteLine(Prefix + "onApplicationPause " + (isPaused ? "true" : "false"));
    }

    public bool isRewardedVideoAvailable()
    {
        Console.WriteLine(Prefix + "isRewardedVideoAvailable true");
        return true;
    }

    public void showRewardedVideo(string placementName)
    {
        Console.WriteLine(Prefix + "showRewardedVideo " + placementName);
        IronSourceEvents.RaiseRewarded(new IronSourcePlacement(placementName));
        IronSourceEvents.RaiseClosed();
    }
}
