/*
 * Builds the main menu: a left panel with a logo and Game, Options and Exit buttons, each raising
 * its own event so the owner can switch screens. Behind it, the scene shows a car loaded from a
 * replay on a track. The constructor resets and builds the widgets, then prepares the scene by
 * removing all cars, loading a track only when none is present, and setting the camera to
 * track-look mode.
 */
using System;
using Microsoft.Xna.Framework;
using GUI;

using Microsoft.Xna.Framework.Graphics;
using Car_Engine;

using AndroidFileIO;
using Android.Net;
using Android.Content;


using Microsoft.Xna.Framework.Input;
using System.IO;

namespace XNA_Car_Game
{
    // Main Menu of Game
    internal class MainMenu : GameMode
    { 
        EngineMain Engine;  //game scene
        GUI.GUI GUI;    // game gui

        public event EventHandler GameEvent;
        public event EventHandler OptionsEvent;
        public event EventHandler ExitEvent;

        Random Rnd = new Random();

        public MainMenu(EngineMain _Engine, GUI.GUI _GUI)
        {
            Engine = _Engine;
            GUI = _GUI;

            CreateGUI();
            LoadGameScene();
        }

        //create gui
        void CreateGUI()
        {
            GUI.Reset();

            Image MainElement = new Image();
            MainElement.Color = new Color(70, 151, 160);
            MainElement.Rectangle.Size = new Vector2(0.382f, 1);
            MainElement.PhysicalThis = false;
            GUI.MainElement.Add(MainElement);

            Image Logo = new Image();
            Logo.Texture = Engine.Content.Load<Texture2D>("B4");
            Logo.Rectangle.X.Type = GUIValueTypes.Center;
            Logo.Rectangle.Y.Type = GUIValueTypes.Center;
            Logo.Rectangle.Position = new Vector2(0, -0.3f);
            Logo.Rectangle.Size = new Vector2(1, 0.35f);
            MainElement.Add(Logo);

            // Links the logo's global width to its global height, so its horizontal size is
            // derived from the height.
            Logo.Rectangle.GSize.Width.SetParent(Logo.Rectangle.GSize.Height);

            // Clicking the logo starts an Android view activity for a parsed URI through
            // Game.Activity.
            Logo.ClickLeftEvent += delegate(GUIElement _e)
            {
                Intent r = new Intent(Intent.ActionView);
                r.SetData(Android.Net.Uri.Parse("market://details?id=" + "com.example.racegame"));
                Game.Activity.StartActivity(r);
            };

            Button GameModes = new Button();
            GameModes.Text = "Game";
            GameModes.Lable.Color = Color.Black;
            // The divisions place the buttons around the vertical centre: Game at y about -0.027,
            // Options at 0.1, and Exit at 0.682 / 3, about 0.227.
            GameModes.Rectangle.Position = new Vector2(0, -0.082f-0.0f)/3;
            GameModes.Rectangle.Size = new Vector2(0.8f, 0.09550f);
            GameModes.Rectangle.X.Type = GUIValueTypes.Center;
            GameModes.Rectangle.Y.Type = GUIValueTypes.Center;
            // Each button passes itself as sender with null arguments and raises nothing if no
            // handler is attached.
            GameModes.ClickLeftEvent += delegate(GUIElement _E)
            {
                if (GameEvent != null)
                    GameEvent(GameModes, null);
            };
            MainElement.Add(GameModes);

            Button Options = new Button();
            Options.Text = "Options";
            Options.Lable.Color = Color.Black;
            Options.Rectangle.Position = new Vector2(0, 0.1f);
            Options.Rectangle.Size = new Vector2(0.8f, 0.09550f);
            Options.Rectangle.X.Type = GUIValueTypes.Center;
            Options.Rectangle.Y.Type = GUIValueTypes.Center;
            Options.ClickLeftEvent += delegate(GUIElement _E)
            {
                if (OptionsEvent != null)
                    OptionsEvent(Options, null);
            };
            MainElement.Add(Options);

            Button Exit = new Button();
            Exit.Text = "Exit";
            Exit.Lable.Color = Color.Black;
            Exit.Rectangle.Position = new Vector2(0, 0.818f-0.136f)/3;
            Exit.Rectangle.Size = new Vector2(0.8f, 0.09550f);
            Exit.Rectangle.X.Type = GUIValueTypes.Center;
            Exit.Rectangle.Y.Type = GUIValueTypes.Center;
            Exit.ClickLeftEvent += delegate(GUIElement _E)
            {
                if (ExitEvent != null)
                    ExitEvent(Exit, null);
            };
            MainElement.Add(Exit);
        }

        void LoadGameScene()
        {
            Engine.DrawMiniMap = false;
            Engine.Camera.ProjectionMove = true;
            Engine.Camera.Mod = CameraMod.TrackLook;
            Engine.RemoveAllCars();

            // An already loaded track is kept, so only the first visit loads the default track
            // with these arguments.
            if (Engine.Track == null)
                Engine.LoadTrack(1, 2, 2);


            // The car to show is rebuilt from a replay file read through DataHalperAndroid from
            // the Replays\MainMenu folder.
            Engine.LookAtCar = Engine.LoadCarFromReplay(DataHalperAndroid.ReadFile(Path.Combine("Replays\\MainMenu", "Map=1 (W,H)=2,300 Car 3 Time=132,14060.rep")));
        }
    }
}
