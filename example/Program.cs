// The host's part, as Unity's scene would hold it: the scene root with HotUpdate, then the
// stand-in's player loop on standard input/output.
using System;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        new GameObject("GameManager").AddComponent<HotUpdate>();
        ConsolePlayer.Run(Console.In, Console.Out);
    }
}
