// The host's part, as Unity's scene would hold it: the scene root with HotUpdate (or, with the argument
// "mouse", the whack-a-mole scene: an object with BeatMouse), then the stand-in's player loop on standard
// input/output.
using System;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "mouse")
        {
            new GameObject("BeatMouse").AddComponent<BeatMouse>();
        }
        else
        {
            new GameObject("GameManager").AddComponent<HotUpdate>();
        }
        ConsolePlayer.Run(Console.In, Console.Out);
    }
}
