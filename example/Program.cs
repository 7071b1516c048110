// The start: plays the game from an input script (a file, or standard input) at 50 frames a second.
// Each line is `FRAMES [Name[=value]]...`; `#` starts a comment; a status line follows each line.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        var lines = args.Length > 0 ? File.ReadLines(args[0]) : ReadLines(Console.In);
        var clock = Stopwatch.StartNew();
        Host.Boot();
        foreach (var line in lines.Select(l => l.Split('#')[0].Trim()).Where(l => l != "")) {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Host.Play(int.Parse(words[0]), words.Skip(1).ToArray(), () => {
                var wait = Engine.Frame * 20 - clock.ElapsedMilliseconds;
                if (wait > 0) Thread.Sleep((int)wait);
            });
            Console.WriteLine(Host.Status());
            if (!Engine.Running) break;
        }
        // The process ends: a hosted session leaves the matchmaking folder.
        BoltNetwork.ShutdownImmediate();
    }

    private static IEnumerable<string> ReadLines(TextReader reader)
    {
        for (var line = reader.ReadLine(); line != null; line = reader.ReadLine()) yield return line;
    }
}
