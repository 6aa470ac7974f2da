using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Runs a test body as a fresh start of the program: in its own AppDomain (its own statics),
/// with the game's saved data in a folder the test owns.
/// </summary>
static class Game
{
    public static string NewDataFolder()
    {
        return Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
    }

    public static void Run(CrossAppDomainDelegate body)
    {
        Run(NewDataFolder(), body);
    }

    public static void Run(string dataFolder, CrossAppDomainDelegate body)
    {
        var domain = AppDomain.CreateDomain("game", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            domain.SetData("data", dataFolder);
            domain.DoCallBack(new Body { run = body }.Run);
            if (domain.GetData("failure") is string failure)
            {
                throw new Xunit.Sdk.XunitException(failure);
            }
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    /// <summary>Carries a failure out of the game's domain as text.</summary>
    [Serializable]
    sealed class Body
    {
        public CrossAppDomainDelegate run;

        public void Run()
        {
            try
            {
                run();
            }
            catch (Exception e)
            {
                AppDomain.CurrentDomain.SetData("failure", e.ToString());
            }
        }
    }

    /// <summary>This run's data folder.</summary>
    public static string Data => (string)AppDomain.CurrentDomain.GetData("data");

    /// <summary>PlayerPrefs of this run's data, to set what a former session left.</summary>
    public static void Prefs(Action set)
    {
        EngineHost.DataFolder = Data;
        set();
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Boots the start with this run's data folder (and --gen-all-midi or not) and waits for the
    /// main scene.
    /// </summary>
    public static void Boot(bool genAllMidiData = false)
    {
        Debug.ShowLogs = false;
        Host.Boot(Data, genAllMidiData);
        Host.Wait(3);
    }

    public static string Screen => Host.Screen();
}
