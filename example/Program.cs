using System;
using System.IO;

/// <summary>
/// The start: boots the game on the engine stand-in (60 frames per second of game time), reads
/// commands from standard input until it ends, then leaves the game (OnApplicationPause).
/// Option: --data FOLDER, the folder for saved data (persistentDataPath and PlayerPrefs; default
/// ./data), so a run can begin fresh.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string data = "data";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--data")
            {
                data = args[i + 1];
            }
        }
        Host.Boot(data);
        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            string output = Host.Execute(line);
            if (output.Length > 0)
            {
                Console.WriteLine(output.TrimEnd());
            }
        }
        UnityEngine.EngineHost.ApplicationPause(true);
        return 0;
    }
}
