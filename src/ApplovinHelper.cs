/*
 * Logs an initialization message through UILog when the component starts; if that throws, the
 * exception's message is logged as an error.
 */
using System;
using UnityEngine;

public class ApplovinHelper : MonoBehaviour
{
    public string sdkKey = "YOUR_APPLOVIN_SDK_KEY";

    void Start()
    {
        try
        {
            UILog.Log("Applovin Initialized", false);
        }
        catch (Exception ex)
        {
            UILog.LogError("Applovin initialized: " + ex.Message);
        }
    }
}
