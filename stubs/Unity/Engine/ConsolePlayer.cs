// Stands in for the engine's player loop, run headless: frames of simulated game time, actions posted
// from other threads, and a console that drives the game with commands read between frames.
// Commands (one a line; empty lines and lines starting with '#' are skipped by Run):
//   click PATH          NGUI click on the object at PATH
//   type PATH TEXT      set the UIInput at PATH to TEXT
//   select PATH VALUE   choose VALUE in the UIPopupList / set the UISlider (0..1) / UIToggle at PATH
//   wait SECONDS        run frames for that much game time
//   show [PATH]         the active objects under PATH (or all roots), two spaces of indent per depth:
//                       "name" or "name: <NGUI description>"
//   quit
// PATH is a full path from a root, e.g. "UI Root/Anchor/LoginPanel/Window/btnLogin"; names may hold spaces. A part
// "name#N" picks the Nth active object of that name among its siblings (cells cloned from one prefab share
// a name), e.g. "UI Root/Anchor/LoginPanel/Window/gridName/prefabName(Clone)#2"; a plain name, the first. For
// type and select, PATH is the longest run of leading words that names an existing object; the rest of the
// line (possibly empty) is TEXT/VALUE.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace UnityEngine;

public static class ConsolePlayer
{
    // game seconds per frame
    public static float Step = 0.02f;
    // 1 = frames paced to real time, 20 = twenty times faster, 0 = no pacing
    public static float Speed = 1;
    // set by Application.Quit()
    public static volatile bool Quitting;
    static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();

    // Start, Update, due invokes, coroutines, posted actions, end-of-frame Destroy, then time advances.
    public static void Frame()
    {
        Scene.Frame();
        for (int n = posted.Count; n > 0 && posted.TryDequeue(out Action a); n--)
        {
            Scene.Guard(a);
        }
        Scene.EndOfFrame();
        Input.pressed = false;
        Time.now += Step;
    }

    public static void Wait(float seconds)
    {
        double end = Time.now + seconds - 1e-4;
        Stopwatch clock = Stopwatch.StartNew();
        double start = Time.now;
        while (Time.now < end && !Quitting)
        {
            Frame();
            Pace(clock, Time.now - start);
        }
    }

    public static bool RunUntil(Func<bool> condition, float maxGameSeconds)
    {
        double end = Time.now + maxGameSeconds;
        Stopwatch clock = Stopwatch.StartNew();
        double start = Time.now;
        while (!condition())
        {
            if (Time.now >= end)
            {
                return false;
            }
            Frame();
            Pace(clock, Time.now - start);
        }
        return true;
    }

    static void Pace(Stopwatch clock, double gameSeconds)
    {
        if (Speed > 0)
        {
            double ahead = gameSeconds / Speed - clock.Elapsed.TotalSeconds;
            if (ahead > 0.001)
            {
                Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
        }
    }

    public static void Post(Action a) { posted.Enqueue(a); }

    public static void Reset()
    {
        Scene.Reset();
        posted.Clear();
        Resources.Forget();
        PlayerPrefs.Forget();
        Input.pressed = false;
        Time.now = 0;
        Quitting = false;
    }

    public static GameObject FindPath(string path)
    {
        return Match(Scene.roots, path.Trim().Trim('/').Split('/'), 0);
    }

    // The object at parts[i..] among these siblings: "name#N" is the Nth active one of that name, a plain
    // name the first one that the rest of the path matches under.
    static GameObject Match(IEnumerable<GameObject> siblings, string[] parts, int i)
    {
        string name = parts[i];
        int hash = name.LastIndexOf('#'), nth = 0;
        bool numbered = hash > 0 && int.TryParse(name.Substring(hash + 1), out nth) && nth > 0;
        if (numbered)
        {
            name = name.Substring(0, hash);
        }
        foreach (GameObject go in siblings)
        {
            if (go.destroyed || go.name != name || (numbered && (!go.activeSelf || --nth > 0)))
            {
                continue;
            }
            GameObject found = i == parts.Length - 1 ? go : Match(go.transform.children.Select(t => t.go), parts, i + 1);
            if (!ReferenceEquals(found, null) || numbered)
            {
                return found;
            }
        }
        return null;
    }

    // The console loop: commands are read on their own thread; frames run (paced by Speed) while none is
    // waiting. Ends at quit, end of input or Application.Quit().
    public static void Run(TextReader input, TextWriter output)
    {
        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();
        Stopwatch clock = Stopwatch.StartNew();
        double start = Time.now;
        while (!Quitting)
        {
            string line;
            if (lines.TryTake(out line, Speed > 0 ? 0 : Timeout.Infinite))
            {
                line = line.Trim();
                if (line.Length > 0 && !line.StartsWith("#"))
                {
                    output.WriteLine(Execute(line));
                    output.Flush();
                }
                clock.Restart();
                start = Time.now;
            }
            else if (lines.IsCompleted)
            {
                break;
            }
            else
            {
                Frame();
                Pace(clock, Time.now - start);
            }
        }
    }

    public static string Execute(string line)
    {
        line = line.Trim();
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        string result;
        Input.pressed = true;
        try
        {
            Scene.StartPending();
            result = Command(command, rest);
        }
        catch (Exception e)
        {
            result = "error: " + Scene.Describe(e);
        }
        if (command != "quit")
        {
            Frame();
        }
        return result;
    }

    static string Command(string command, string rest)
    {
        GameObject go;
        string text;
        switch (command)
        {
            case "click":
                go = FindPath(rest);
                return ReferenceEquals(go, null) ? NotFound(rest) : global::NGUIConsole.Click(go) ?? "ok";
            case "type":
            case "select":
                go = SplitPath(rest, out text);
                if (ReferenceEquals(go, null))
                {
                    return NotFound(rest);
                }
                return (command == "type" ? global::NGUIConsole.Type(go, text) : global::NGUIConsole.Select(go, text)) ?? "ok";
            case "wait":
                float seconds;
                if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    return "error: wait needs a number of seconds";
                }
                Wait(seconds);
                return "ok";
            case "show":
                StringBuilder sb = new StringBuilder();
                if (rest.Length == 0)
                {
                    foreach (GameObject root in Scene.roots.ToArray())
                    {
                        if (root.activeSelf)
                        {
                            Show(sb, root, 0);
                        }
                    }
                    return sb.ToString().TrimEnd('\n');
                }
                go = FindPath(rest);
                if (ReferenceEquals(go, null))
                {
                    return NotFound(rest);
                }
                Show(sb, go, 0);
                return sb.ToString().TrimEnd('\n');
            case "quit":
                Quitting = true;
                return "ok";
            default:
                return "error: unknown command '" + command + "' (click, type, select, wait, show, quit)";
        }
    }

    static string NotFound(string path) { return "error: no object at '" + path + "'"; }

    // the longest run of leading words naming an existing object; the rest is the text
    static GameObject SplitPath(string rest, out string text)
    {
        for (int end = rest.Length; end > 0; end = rest.LastIndexOf(' ', end - 1))
        {
            GameObject go = FindPath(rest.Substring(0, end));
            if (!ReferenceEquals(go, null))
            {
                text = end < rest.Length ? rest.Substring(end + 1) : "";
                return go;
            }
        }
        text = "";
        return null;
    }

    static void Show(StringBuilder sb, GameObject go, int depth)
    {
        string description = global::NGUIConsole.Describe(go);
        sb.Append(' ', depth * 2).Append(go.name);
        if (!string.IsNullOrEmpty(description))
        {
            sb.Append(": ").Append(description);
        }
        if (depth == 0 && !go.activeInHierarchy)
        {
            sb.Append(" (inactive)");
        }
        sb.Append('\n');
        foreach (Transform child in go.transform.children.ToArray())
        {
            if (child.go.activeSelf)
            {
                Show(sb, child.go, depth + 1);
            }
        }
    }
}
