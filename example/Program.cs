// Example host: does the game's part for the drone script and no more. It creates the script, reads key
// names from standard input one a line, and about 30 times a second presses the next key, raises Tick and
// moves the stand-in's world by the frame's time; it ends when the input ends.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using GTA;

public static class Program
{
    public static void Main()
    {
        var script = new DroneFPVKamikaze();
        var keys = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;)
                keys.Add(line.Trim());
            keys.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        while (!keys.IsCompleted)
        {
            Thread.Sleep(33);
            keys.TryTake(out string key);
            Frame(script, key, (float)clock.Elapsed.TotalSeconds);
            clock.Restart();
        }
    }

    // One frame: the key pressed in it, if any (the arrows also turn the gameplay camera by 15 degrees,
    // as the mouse does in the game), then Tick, then the world moves.
    public static void Frame(Script script, string key, float seconds)
    {
        if (key == "Up") GameplayCamera.Pitch += 15f;
        if (key == "Down") GameplayCamera.Pitch -= 15f;
        if (key == "Left") GameplayCamera.Heading += 15f;
        if (key == "Right") GameplayCamera.Heading -= 15f;

        if (Enum.TryParse(key, true, out Keys code))
            script.RaiseKeyDown(code);
        script.RaiseTick();
        World.Step(seconds);
    }
}
