/*
 * Plays the full game through its menus with the Play helpers. Each test starts from freshly
 * cleared saves and clicks buttons by their text, or elements found in the GUI tree. It then
 * checks the active game mode, the player profile and what a fresh game reads back from disk.
 * CarSelect and FinishedRace build the shared path from the main menu to the car select screen and
 * through a driven race.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Car_Engine;
using GUI;
using XNA_Car_Game;
using Xunit;

/// <summary>The jobs the game offers, each through its screens as the player reaches them</summary>
public class JobTests
{
    [Fact]
    public void FirstRunConfiguresGraphicsAndItsOkSavesOptionsAndOpensMainMenu()
    {
        // Without saved options, the game starts in the performance test.
        Game1 g = Play.Start(_FirstRun: true);
        Assert.IsType<PerformanceTest>(g.Mode());

        Button Ok = g.Elements().OfType<Button>().Single(b => b.Text == "Ok");
        // Ok appears only after the test has run for a while, so up to 600 frames are allowed for
        // it.
        for (int i = 0; i < 600 && !Ok.VisibleThis; i++) g.RunOneFrame();
        g.Click(Ok);

        Assert.IsType<MainMenu>(g.Mode());
        // Ok writes the options file, so a fresh game on the same saves goes straight to the main
        // menu.
        Assert.True(File.Exists(Path.Combine(Play.Saves, "options2.0.rgo")));
        Assert.IsType<MainMenu>(Play.Resume().Mode());
    }

    [Fact]
    public void MainMenuButtonsOpenTheirScreensAndTheLogoOpensTheStorePage()
    {
        Game1 g = Play.Start();
        Assert.IsType<MainMenu>(g.Mode());
        // The menu backdrop shows car 3 played from a replay.
        Assert.Equal(3, g.Engine().LookAtCar.CarID);
        Assert.True(g.Engine().LookAtCar.FromReplay);

        StringWriter Out = new StringWriter();
        TextWriter Console_ = Console.Out;
        // The store link is written to the console. Output is captured around the logo click and
        // restored before any assertion can fail.
        Console.SetOut(Out);
        g.Click(g.Elements().OfType<Image>().First(i => i.Texture != null && i.Texture.Name == "B4"));
        Console.SetOut(Console_);
        Assert.Contains("market://details?id=com.example.racegame", Out.ToString());

        g.Click("Options");
        Assert.IsType<OptionsControls>(g.Mode());
        g.Click("Save & Exit");
        g.Click("Game");
        Assert.IsType<SelectChallenges>(g.Mode());
        g.Click("Back");

        bool Exiting = false;
        g.Exiting += (_O, _E) => Exiting = true;
        g.Click("Exit");
        Assert.True(Exiting);
    }

    [Fact]
    public void ChallengeTilesUnlockWithTheSumOfBestMedals()
    {
        Game1 g = Play.Start();
        // Best medals of 3, 2 and 1 sum to 6.
        g.Player().Prizes.AddRange(new[] { 3, 2, 1 });
        g.Click("Game");

        // Tile numbers are picked out by their White or Gray colour.
        Lable[] Numbers = g.Elements().OfType<Lable>().Where(l => l.Color == Color.White || l.Color == Color.Gray).ToArray();
        Challenges All = new Challenges();
        for (int i = 0; i < 12; i++)
        {
            Lable Number = Numbers.First(l => l.Text == "" + (i + 1));
            // A tile is gray only when its challenge needs more than the 6 medals held.
            Assert.Equal(All.LChallenges[i].MinPrizes > 6 ? Color.Gray : Color.White, Number.Color);
        }
        // The medal total is shown as a label.
        Assert.True(g.Shows("6"));

        g.Click(Numbers.First(l => l.Text == "5").ParentElement);
        Assert.IsType<TrackMenu>(g.Mode());
        // Challenge 5 runs on track 2.
        Assert.Equal(2, g.Engine().TrackID);
    }

    [Fact]
    public void TrackMenuShowsTargetsAndLeadsToCarSelectOrBack()
    {
        Game1 g = Play.Start();
        g.Click("Game");
        g.Click(g.Elements().OfType<Lable>().First(l => l.Text == "1" && l.Color == Color.White).ParentElement);
        Assert.IsType<TrackMenu>(g.Mode());
        // These are challenge 1's targets: a time of 83 seconds and a prize of 900.
        Assert.True(g.Shows("83 sec"));
        Assert.True(g.Shows("900$"));

        g.Click("Select");
        Assert.IsType<CarSelectMenu>(g.Mode());
        g.Click("Back");
        Assert.IsType<TrackMenu>(g.Mode());
        g.Click("Back");
        Assert.IsType<SelectChallenges>(g.Mode());
    }

    /// <summary>
    /// Leaves the game on the car select screen of challenge 1, with _Money set before any screen
    /// reads it.
    /// </summary>
    static Game1 CarSelect(int _Money)
    {
        Game1 g = Play.Start();
        g.Player().Money = _Money;
        g.Click("Game");
        g.Click(g.Elements().OfType<Lable>().First(l => l.Text == "1" && l.Color == Color.White).ParentElement);
        g.Click("Select");
        return g;
    }

    [Fact]
    public void BuyingACarTakesItsPriceAndMakesItSelectable()
    {
        Game1 g = CarSelect(1000);
        g.Click(">>>");
        // The next car costs 900.
        Assert.True(g.Shows("900"));
        g.Click("Buy");
        Assert.True(g.Shows("Buy this car?"));
        g.Click("Ok");

        // 1000 - 900 leaves 100, and car 1 joins the owned list.
        Assert.Equal(100, g.Player().Money);
        Assert.Equal(new[] { 0, 1 }, g.Player().Cars);
        g.Click("Select");
        Assert.IsType<RaceMode>(g.Mode());
        Assert.Equal(1, g.Engine().RaceManager.Car.CarID);
        // A fresh game reads the purchase back from the saved profile.
        Assert.Equal(new[] { 0, 1 }, Play.Resume().Player().Cars);
    }

    [Fact]
    public void WithoutEnoughMoneyTheCarStaysLocked()
    {
        // This is one short of the 900 price.
        Game1 g = CarSelect(899);
        g.Click(">>>");
        g.Click("Buy");
        Assert.True(g.Shows("Not enough credits"));
        g.Click("Ok");
        Assert.False(g.Shows("Not enough credits"));

        Assert.Equal(899, g.Player().Money);
        Assert.Equal(new[] { 0 }, g.Player().Cars);
        // The car stays locked: Buy is still offered and no Select is visible.
        Assert.True(g.Button("Buy").VisibleThis);
        Assert.DoesNotContain(g.Elements().OfType<Button>(), b => b.Text == "Select" && b.VisibleThis);
    }

    static Game1 FinishedRace()
    {
        // Selects car 0 on challenge 1 and lets the autopilot drive in the challenge's direction.
        Game1 g = CarSelect(1000);
        g.Click("Select");
        Assert.IsType<RaceMode>(g.Mode());
        g.DriveToFinish(new Challenges().LChallenges[0].Forward);
        return g;
    }

    [Fact]
    public void AFinishedRaceAddsItsPrizeAndBestMedalToTheSavedProfile()
    {
        Game1 g = FinishedRace();
        Assert.IsType<RaceEndMenu>(g.Mode());

        Challenge c = new Challenges().LChallenges[0];
        float Time = g.Engine().RaceManager.Car.State.RaceTime;
        // A time strictly below TargetTime3 earns 3 medals, then TargetTime2 earns 2 and
        // TargetTime1 earns 1. The prize table puts 0 at index 0 for no medal.
        int Medal = Time < c.TargetTime3 ? 3 : Time < c.TargetTime2 ? 2 : Time < c.TargetTime1 ? 1 : 0;
        int Prize = new[] { 0, c.Prize1, c.Prize2, c.Prize3 }[Medal];
        Assert.True(Medal > 0);
        Assert.Equal(1000 + Prize, g.Player().Money);
        Assert.Equal(Medal, g.Player().Prizes[0]);
        Assert.True(g.Shows(Time + " sec"));
        Assert.True(g.Shows(Prize + "$"));

        PlayerProfile Saved = Play.Resume().Player();
        Assert.Equal(1000 + Prize, Saved.Money);
        // With one challenge played, the total equals its medal.
        Assert.Equal(Medal, Saved.TotalPrizes());
    }

    /// <summary>Physics steps the replay runs in ten frames of 1/20 s each</summary>
    static int ReplaySteps(EngineMain e)
    {
        int Steps = 0;
        for (int i = 0; i < 10; i++)
        {
            e.Frame();
            // Frame makes the engine catch up 1/20 s, and UpdateCounter, read after it, counts the
            // physics steps that took.
            Steps += Play.Get<int>(e, "UpdateCounter");
        }
        return Steps;
    }

    [Fact]
    public void RaceEndReplaysTheRaceAtTheSpeedOfTheBarAndBackReturns()
    {
        Game1 g = FinishedRace();
        g.Click("Replay");
        Assert.IsType<ReplayMod>(g.Mode());
        Assert.True(g.Engine().RaceManager.Car.FromReplay);

        // Steps at the starting speed form the yardstick for the checks below.
        int AtOne = ReplaySteps(g.Engine());
        ScrollBar Bar = g.Elements().OfType<ScrollBar>().Single();
        Rectangle r = Bar.Rec;
        GUI.GUI gui = g.Gui();
        gui.Update(0.01f, Play.Mouse(new Point(r.Center.X, r.Y + r.Height / 2), ButtonState.Released));
        gui.Update(0.01f, Play.Mouse(new Point(r.Center.X, r.Y + r.Height / 2), ButtonState.Pressed));
        // Dragging to a tenth of the way down sets 0.1, which gives speed 9 and roughly 6 to 12
        // times as many steps.
        gui.Update(0.01f, Play.Mouse(new Point(r.Center.X, r.Y + r.Height / 10), ButtonState.Pressed));
        Assert.Equal(0.1f, Bar.Value, 2);
        Assert.Equal(9f, g.Engine().ReplaySpeed, 1);
        Assert.InRange(ReplaySteps(g.Engine()), 6 * AtOne, 12 * AtOne);

        // At the bottom the speed drops to 0.1, and at most a fifth of the steps run, but at least
        // one.
        gui.Update(0.01f, Play.Mouse(new Point(r.Center.X, r.Bottom - 1), ButtonState.Pressed));
        Assert.Equal(0.1f, g.Engine().ReplaySpeed, 2);
        Assert.InRange(ReplaySteps(g.Engine()), 1, AtOne / 5);

        g.Click("Back");
        Assert.IsType<RaceEndMenu>(g.Mode());
        g.Click("Challenges");
        Assert.IsType<SelectChallenges>(g.Mode());
    }

    [Fact]
    public void ControlsOptionsSaveTheChosenMethod()
    {
        Game1 g = Play.Start();
        g.Click("Options");
        OptionsControls o = Assert.IsType<OptionsControls>(g.Mode());
        // Analog is a private field of the screen, so it is read by reflection.
        g.Click(Play.Get<Image>(o, "Analog"));
        Assert.Equal(ControlsMetod.Analog, g.Engine().Options.Controls);
        g.Click("Save & Exit");

        Assert.IsType<MainMenu>(g.Mode());
        // Analog is written as Controls=2 and read back by a fresh game.
        Assert.Contains("Controls=2", File.ReadAllLines(Path.Combine(Play.Saves, "options2.0.rgo")));
        Assert.Equal(ControlsMetod.Analog, Play.Resume().Engine().Options.Controls);
    }

    [Fact]
    public void GraphicsOptionsLeadToTheAutomaticConfigurationAndControls()
    {
        Game1 g = Play.Start();
        g.Click("Options");
        // Grpahycs is the button text as the screen shows it.
        g.Click("Grpahycs");
        Assert.IsType<OptionsGraphycs>(g.Mode());
        g.Click("Save & Exit");
        Assert.IsType<MainMenu>(g.Mode());

        g.Click("Options");
        g.Click("Grpahycs");
        g.Click("Controls");
        Assert.IsType<OptionsControls>(g.Mode());
        g.Click("Grpahycs");
        // The automatic configuration opens the same performance test as the first run.
        g.Click("Start automatic configuration");
        Assert.IsType<PerformanceTest>(g.Mode());
    }
}
