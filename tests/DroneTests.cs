using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using GTA;
using Xunit;

// The stand-in's world is shared state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test drives the real script as the example host does: a key a frame, then Tick, then the world
// moves; and reads what the stand-in printed. Player #1 stands at (0, 0, 1) facing north; the drone is #2,
// the tablet #3 and the script camera 1.
public class DroneTests
{
    readonly DroneFPVKamikaze script;

    public DroneTests()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        World.Reset();
        script = new DroneFPVKamikaze();
    }

    void Press(string key)
    {
        Program.Frame(script, key, 0.015f);
        Thread.Sleep(15);
    }

    // Frames with no key for the given seconds of real time, or until done; returns the seconds taken.
    double Run(double seconds, Func<bool> done = null)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds && !(done != null && done()))
            Press(null);
        return clock.Elapsed.TotalSeconds;
    }

    // The arguments of each call of a native, in order, as numbers where they are numbers.
    static List<float[]> Calls(string native) =>
        World.Log.Where(line => line.StartsWith(native + "("))
            .Select(line => line.Substring(native.Length + 1).TrimEnd(')').Split(new[] { ", " }, StringSplitOptions.None)
                .Select(argument => float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : float.NaN)
                .ToArray())
            .ToList();

    static void Near(float[] expected, IEnumerable<float> actual) =>
        Assert.Equal(expected, actual, (a, b) => Math.Abs(a - b) < 0.001f);

    static void InOrder(params string[] lines)
    {
        int at = 0;
        foreach (string line in lines)
        {
            at = World.Log.IndexOf(line, at);
            Assert.True(at >= 0, "missing in order: " + line);
        }
    }

    // Each subtitle replaces the one before; its lines are split at the game's ~n~.
    static List<string[]> Subtitles() =>
        World.Log.Where(line => line.StartsWith("subtitle: "))
            .Select(line => line.Substring(10).Split(new[] { "~n~" }, StringSplitOptions.None)).ToList();

    [Fact]
    public void GLaunchesTheDroneAheadOfTheFrozenPlayerWithItsCamera()
    {
        Press("G");

        InOrder("CreateVehicle rcmavic #2 at (0, 2, 2) heading 0",
            "SET_ENTITY_COLLISION(2, False, False)",
            "FREEZE_ENTITY_POSITION(1, True)",
            "CREATE_CAM_WITH_PARAMS(\"DEFAULT_SCRIPTED_CAMERA\", 0, 2, 3, 0, 0, 0, 70, True, 2)",
            "SET_CAM_ACTIVE(1, True)",
            "RENDER_SCRIPT_CAMS(True, False, 0, True, False, 0)",
            "SET_TIMECYCLE_MODIFIER(\"scanline_cam_cheap\")");
    }

    [Fact]
    public void GNeedsThePlayerOnFootAndTheModelAndFliesWithoutTheSound()
    {
        Game.Player.Character.IsOnFoot = false;
        Press("G");
        Assert.Empty(World.Log);

        Game.Player.Character.IsOnFoot = true;
        World.Content.Remove("rcmavic");
        Press("G");
        Assert.Equal(new[] { "ticker: ~r~Error: modelo rcmavic no encontrado." }, World.Log);

        World.Content.Add("rcmavic");
        Press("G");
        Assert.Contains("ticker: ~r~No se encontró rc_bandito.wav", World.Log);
        Assert.NotEmpty(Calls("SET_ENTITY_VELOCITY"));
    }

    [Fact]
    public void DroneFliesAlongTheGameplayCameraWithTheChaseCameraBehind()
    {
        Press("Left");
        Press("Left");
        Press("Up");
        Press("G");
        Run(0.3);

        // Camera heading 30 (north-north-west), pitch 15 up.
        Assert.All(Calls("SET_ENTITY_HEADING"), call => Near(new[] { 2, 30f }, call));
        Near(new[] { 2, -8.587f, 14.873f, 4.602f }, Calls("SET_ENTITY_VELOCITY").Last());
        // In the launch frame the drone is still at (0, 2, 2).
        Near(new[] { 1, 0.75f, 0.701f, 2.3f }, Calls("SET_CAM_COORD")[0]);
        Near(new[] { 1, 0, 0, 30f, 2 }, Calls("SET_CAM_ROT")[0]);

        Run(2.4);
        Assert.DoesNotContain("SET_ENTITY_COLLISION(2, True, True)", World.Log);
        Run(0.6);
        Assert.Contains("SET_ENTITY_COLLISION(2, True, True)", World.Log);
    }

    [Fact]
    public void TAndYStepTheSpeedWithinItsLimits()
    {
        Press("G");
        for (int i = 0; i < 10; i++)
            Press("T");
        for (int i = 0; i < 14; i++)
            Press("Y");

        // Facing north, the velocity's Y is the speed.
        Assert.Equal(new[] { 17.78, 22.78, 27.78, 32.78, 37.78, 42.78, 47.78, 52.78, 57.78, 62.78, 65,
                60, 55, 50, 45, 40, 35, 30, 25, 20, 15, 10, 5, 2.5, 2.5 },
            Calls("SET_ENTITY_VELOCITY").Select(call => Math.Round(call[2], 2)));
    }

    [Fact]
    public void UTogglesNightVision()
    {
        Press("G");
        Press("U");
        InOrder("SET_NIGHTVISION(True)", "ticker: Vista NOCTURNA activada");
        Assert.Equal("NOCHE", Subtitles().Last()[3]);
        Near(new[] { 0, 255, 0, 180f }, Calls("DRAW_RECT").Last().Skip(4));

        World.Log.Clear();
        Press("U");
        InOrder("SET_NIGHTVISION(False)", "ticker: Vista NORMAL");
        Assert.All(Subtitles(), shown => Assert.Equal("NORMAL", shown[3]));
    }

    [Fact]
    public void HudShowsTheFullBatteryTheSpeedAndTheAltitude()
    {
        Press("G");

        List<float[]> rects = Calls("DRAW_RECT");
        Assert.Equal(300 / 1280f, rects[0][2], 5);
        // The filled bar is cast down to whole pixels from a battery a moment under 60.
        Assert.InRange(rects[1][2] * 1280, 299 - 0.01f, 300 + 0.01f);
        Near(new[] { 0, 128, 0, 255f }, rects[1].Skip(4));
        // The last subtitle is what stays on screen, and it holds every line of the HUD.
        string[] shown = Subtitles().Last();
        Assert.Equal(new[] { "X:0.0 Y:2.0 Z:2.0 Alt:2.0 m", "Dirección: N", "NORMAL" }, shown.Where((line, i) => i != 1));
        Assert.StartsWith("Velocidad: ", shown[1]);

        Run(1.5);
        List<int> kmh = Subtitles().Select(lines => int.Parse(lines[1].Split(' ')[1])).ToList();
        Assert.Equal(kmh.OrderBy(value => value), kmh);
        Assert.Equal(64, kmh.Last());
    }

    [Fact]
    public void CompassNamesTheDronesDirection()
    {
        Press("G");
        for (int i = 0; i < 6; i++)
            Press("Left");
        Assert.Equal("Dirección: W", Subtitles().Last()[2]);

        for (int i = 0; i < 9; i++)
            Press("Right");
        Assert.Equal("Dirección: NE", Subtitles().Last()[2]);
    }

    [Fact]
    public void EmptyBatteryBeepsThenExplodesInSlowMotion()
    {
        Press("G");
        Run(45);
        Assert.DoesNotContain(World.Log, line => line.StartsWith("PLAY_SOUND_FRONTEND"));
        // A quarter of the charge is left: the last frame's filled bar (2nd of its 9 rects) is about 75 of 300 px, red.
        List<float[]> rects = Calls("DRAW_RECT");
        float[] bar = rects[rects.Count - 8];
        Assert.InRange(bar[2] * 1280, 70, 75.01f);
        Near(new[] { 255, 0, 0, 255f }, bar.Skip(4));

        double seconds = Run(20, () => World.Log.Contains("Delete #2"));
        Assert.InRange(seconds, 14, 19);
        Assert.Contains("PLAY_SOUND_FRONTEND(-1, \"Beep_Red\", \"DLC_HEIST_HACKING_SNAKE_SOUNDS\", True)", World.Log);
        Assert.StartsWith("AddExplosion(Rocket, ", World.Log[World.Log.IndexOf("SET_TIME_SCALE(0.2)") + 1]);
        InOrder("SHAKE_CAM(1, \"SMALL_EXPLOSION_SHAKE\", 1.5)", "SET_TIME_SCALE(0.2)", "SET_TIME_SCALE(1)",
            "RENDER_SCRIPT_CAMS(False, False, 0, True, False, 0)", "FREEZE_ENTITY_POSITION(1, False)", "Delete #2");
    }

    [Fact]
    public void ImpactAfterTheGraceSetsTheCinematicCameraThenExplodes()
    {
        Press("G");
        Run(3.2);
        Press("Down");
        Press("Down");
        Press("Down");
        Run(2, () => World.Log.Any(line => line.StartsWith("SHAKE_CAM(")));

        double seconds = Run(5, () => World.Log.Contains("Delete #2"));
        // 0.33 s for the cinematic camera, then the 3 s slow-motion explosion.
        Assert.InRange(seconds, 3.33, 3.8);

        // The drone stopped at the ground at lookAt - (0, 0, 1); the camera is 10 m behind and 5 m above.
        float[] lookAt = Calls("POINT_CAM_AT_COORD").Single();
        Near(new[] { 1, lookAt[1], lookAt[2] - 10, 5 }, Calls("SET_CAM_COORD").Last());
        string[] at = World.Log.Single(line => line.StartsWith("POINT_CAM_AT_COORD")).Split(',');
        InOrder("SHAKE_CAM(1, \"SMALL_EXPLOSION_SHAKE\", 1.5)", "SET_TIME_SCALE(0.2)",
            "AddExplosion(Rocket, (" + at[1].Trim() + ", " + at[2].Trim() + ", 0), 10, 1)",
            "SET_TIME_SCALE(1)", "FREEZE_ENTITY_POSITION(1, False)", "Delete #2");
    }

    [Fact]
    public void HRecallsTheDroneAndPutsEverythingBack()
    {
        Press("H");
        Assert.Empty(World.Log);

        Press("G");
        Press("U");
        World.Log.Clear();
        Press("H");
        Press(null);
        Press("H");
        Assert.Equal(new[]
        {
            "RENDER_SCRIPT_CAMS(False, False, 0, True, False, 0)",
            "DESTROY_CAM(1, False)",
            "CLEAR_TIMECYCLE_MODIFIER()",
            "FREEZE_ENTITY_POSITION(1, False)",
            "SET_NIGHTVISION(False)",
            "Delete #2",
            "Delete #3",
            "ClearAll(#1)",
        }, World.Log);
    }
}
