// Stand-in for the Tapstream Unity SDK: plain; every call is printed to the console.
using System;

public static class Tapstream
{
    public class Config
    {
    }

    public static void Create(string accountName, string developerSecret, Config config)
    {
        Console.WriteLine("[Tapstream] Create " + accountName);
    }
}
