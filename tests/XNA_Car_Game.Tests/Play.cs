using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Car_Engine;
using GUI;
using XNA_Car_Game;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the real Game1 frame by frame and clicks its screens through its own GUI.
/// One process keeps one OpenAL context, so games are left undisposed.
/// </summary>
static class Play
{
    /// <summary>
    /// Each process gets its own folder, so separate test runs never share saves.
    /// </summary>
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "car-game-tests-" + Environment.ProcessId);
    public static readonly string Saves = Path.Combine(Home, "Documents");

    [ModuleInitializer]
    internal static void PointHomeAtTemp()
    {
        Directory.CreateDirectory(Saves);
        // Runs before any test, so the game's save files land in Saves.
        Environment.SetEnvironmentVariable("HOME", Home);
    }

    /// <summary>A player whose options are saved already, or a first run when fresh</summary>
    public static Game1 Start(bool _FirstRun = false)
    {
        // Each start begins from empty saves. Writing default options makes the game skip the
        // first-run configuration.
        foreach (string f in Directory.GetFiles(Saves)) File.Delete(f);
        if (!_FirstRun) new Options().Save();
        return Resume();
    }

    static readonly System.Collections.Generic.List<Game1> Games = new System.Collections.Generic.List<Game1>();

    /// <summary>Starts the game on what is saved now; kept referenced, so no finalizer frees its device</summary>
    public static Game1 Resume()
    {
        Game1 g = new Game1();
        Games.Add(g);
        // One frame, so the first mode and its GUI exist before the test looks.
        g.RunOneFrame();
        return g;
    }

    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    /// <summary>
    /// Reads non-public instance fields; an unknown name leaves GetField null, and GetValue then
    /// throws.
    /// </summary>
    public static T Get<T>(object _O, string _Name) { return (T)_O.GetType().GetField(_Name, Any).GetValue(_O); }

    public static GameMode Mode(this Game1 g) { return Get<GameMode>(g, "CurrentGameMode"); }
    public static GUI.GUI Gui(this Game1 g) { return Get<GUI.GUI>(g, "Gui"); }
    public static EngineMain Engine(this Game1 g) { return Get<EngineMain>(g, "Engine"); }
    public static PlayerProfile Player(this Game1 g) { return Get<PlayerProfile>(g, "Player"); }

    public static GUIElement[] Elements(this Game1 g) { return g.Gui().CreateElementsList().ToArray(); }

    public static Button Button(this Game1 g, string _Text)
    {
        // Among visible buttons with the same text, the last in the element list is taken; none
        // found throws.
        return g.Elements().OfType<Button>().Last(b => b.Text == _Text && b.VisibleThis);
    }

    public static bool Shows(this Game1 g, string _Text)
    {
        // Matches hidden labels too.
        return g.Elements().OfType<Lable>().Any(l => l.Text == _Text);
    }

    public static MouseState Mouse(Point _P, ButtonState _Left)
    {
        return new MouseState(_P.X, _P.Y, 0, _Left, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
    }

    /// <summary>Presses and releases the left button over the element, then runs a frame</summary>
    public static void Click(this Game1 g, GUIElement _Element)
    {
        Point c = _Element.Rec.Center;
        GUI.GUI gui = g.Gui();
        // Released first, so the press is a new edge at this point.
        gui.Update(0.01f, Mouse(c, ButtonState.Released));
        gui.Update(0.01f, Mouse(c, ButtonState.Pressed));
        gui.Update(0.01f, Mouse(c, ButtonState.Released));
        // Lets the current mode act on the click.
        g.RunOneFrame();
    }

    public static void Click(this Game1 g, string _Button) { g.Click(g.Button(_Button)); }

    /// <summary>Drives the player's car with the autopilot until the race ends, in simulated time</summary>
    public static void DriveToFinish(this Game1 g, bool _Forward)
    {
        EngineMain e = g.Engine();
        Autopilot a = new Autopilot();
        a.CreatePoints(e.Track.Checkpoints);
        // Backward challenges run the checkpoints in reverse.
        if (!_Forward) a.Points2.Reverse();
        // The cap ends the loop if the car never finishes; the caller's mode assert then fails.
        for (int i = 0; i < 8000 && e.RaceManager.State != RaceState.Finished; i++)
        {
            a.Update2(e.RaceManager.Car, e.Track);
            e.Frame();
        }
        // Lets the game switch to the race-end screen.
        g.RunOneFrame();
    }

    /// <summary>One engine update that catches up 1/20 s of real time</summary>
    public static void Frame(this EngineMain e)
    {
        // Sets the last update 1/20 s back, so Update catches up 500,000 ticks of 100 ns.
        e.GameTime = DateTime.Now.Ticks - TimeSpan.TicksPerSecond / 20;
        e.Update();
    }
}
