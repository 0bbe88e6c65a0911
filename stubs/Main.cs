// Stand-in for the Android host's start of the game: boots the stand-ins, opens LevelSelection, runs frames, prints what the host was asked.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 5f;
        GameSetup.Boot();
        SceneManager.LoadScene("LevelSelection");
        EngineLoop.Run(seconds);

        AndroidHost host = AndroidHost.Current;
        Console.WriteLine("host was asked " + host.Calls.Count + " call(s) in " + seconds + " s" + (host.Quit ? "; the game quit" : ""));
        foreach (var calls in host.Calls.GroupBy(call => call.Method))
        {
            var last = calls.Last();
            Console.WriteLine("  " + calls.Key + " x" + calls.Count() + ", last: " + AndroidHost.Describe(last.Method, last.Args));
        }
    }
}
