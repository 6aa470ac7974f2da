using System;
using System.IO;

/// <summary>
/// The start: boots the game on the engine stand-in (60 frames per second of game time), reads
/// commands from standard input until it ends, then leaves the game (OnApplicationPause).
/// Options: --data FOLDER, the folder for saved data (persistentDataPath and PlayerPrefs; default
/// ./data), so a run can begin fresh; --gen-all-midi, the map's genAllMidiData checkbox (the MIDI
/// analysis of every track goes to the log when a map is built).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string data = "data";
        bool genAllMidiData = false;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length)
            {
                data = args[i + 1];
            }
            else if (args[i] == "--gen-all-midi")
            {
                genAllMidiData = true;
            }
        }
        Host.Boot(data, genAllMidiData);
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
