using UnityEngine;

public class ConnectionHelper
{
    public static NetworkReachability reachability;

    private static bool isConnected;

    public static bool IsConnected
    {
        get
        {
            // Reachability is read again on every get and kept, so reachability always holds the
            // result of the latest check.
            reachability = Application.internetReachability;

            switch (reachability)
            {
                case NetworkReachability.NotReachable: //không có nguồn Internet 
                    isConnected = false;
                    break;

                case NetworkReachability.ReachableViaCarrierDataNetwork: // qua 3G
                    isConnected = true;
                    break;

                case NetworkReachability.ReachableViaLocalAreaNetwork: //qua wifi
                    isConnected = true;
                    break;

                default:
                    isConnected = false;
                    break;
            }

            return isConnected;
        }
    }

    /// <summary>
    /// Any state other than carrier data or LAN, including NotReachable, reports NO INTERNET.
    /// </summary>
    public static string NetworkType
    {
        get
        {
            switch (Application.internetReachability)
            {
                case NetworkReachability.ReachableViaCarrierDataNetwork: // qua 3G
                    return "MOBILE NETWORK";

                case NetworkReachability.ReachableViaLocalAreaNetwork: //qua wifi
                    return "WIFI NETWORK";

                default:
                    return "NO INTERNET";
            }
        }
    }
}
