/*
 * Start creates the Tapstream client from the accountName and developerSecret fields with a
 * default config. Any exception from setup is logged instead of thrown.
 */
using System;
using UnityEngine;
public class TapStreamHelper : MonoBehaviour {
	public string accountName = "YOUR_TAPSTREAM_ACCOUNT";
	public string developerSecret = "YOUR_TAPSTREAM_DEVELOPER_SECRET";

	private void Start () {
		try {
			Tapstream.Config config = new Tapstream.Config ();

			Tapstream.Create (accountName, developerSecret, config);
            UILog.Log ("[Tapstream] Create: " + accountName);
		} catch (Exception e) {
            UILog.LogError ("[Tapstream] " + e.Message + "\n" + e.StackTrace);
		}
	}
}
