/*
 * Builds every menu screen of the game as a tree of GUI widgets, and wires their clicks to changes
 * in game state, engine flags and player settings. Each Create method first calls Gui.Reset, then
 * adds its widgets to Gui.MainElement, and ends by storing a screen code in Game.MenuState. Back
 * later switches on that code to decide which screen to rebuild, so a new screen needs both a code
 * and a matching Back case. Selections travel between screens through fields on Game (RaceMod,
 * SelectChallenge, SelectTrack, SelectCar, Car). The engine's draw, camera and update flags are
 * switched here so the 3D view behind each menu matches it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Net.Sockets;
using Microsoft.Xna.Framework.Input.Touch;
using Android.Content;
using Android.Net;
using System.Threading;
using Car_Engine;
using GUI;

namespace XNA_Car_Game
{
    /// <summary>
    /// Keeps no record of which screen is showing except Game.MenuState. Its only fields are the
    /// shared objects and the few widgets whose text or contents must change after their menu has
    /// been built.
    /// </summary>
    class MenuOptions
    {
        /// <summary>
        /// Menus read and write selection fields on this object and hook several of its methods
        /// directly as click handlers, so the signatures of those methods must match the GUI click
        /// event.
        /// </summary>
        public Game1 Game;
        /// <summary>
        /// Menus toggle the engine's draw, camera and update flags. The option handlers write the
        /// player's settings into Engine.Options.
        /// </summary>
        public EngineMain Engine;
        /// <summary>
        /// Each Create method calls Reset on this before adding widgets, so only one menu's widgets
        /// exist at a time. Any widget reference held from an earlier menu is no longer on screen.
        /// </summary>
        public GUI.GUI Gui;

        /// <summary>
        /// Kept as fields because ReplaySpeedChange and the two steering handlers rewrite their
        /// text after the menu is built. Each one is replaced whenever its menu is rebuilt.
        /// </summary>
        Lable ReplaySpeedLable;
        Lable SteeringWheelOrder;
        Lable SteeringWheelMultipler;

        /// <summary>
        /// Public container built by CreateOptionsControlsMenu that holds a background image and
        /// three groups of dots. This class never positions the dots, but the field is public, so
        /// code outside can reach them.
        /// </summary>
        public GUIElement WheelScreen;

        /// <summary>
        /// Only stores the three shared references and builds no widgets. A Create method, such as
        /// CreateMainMenu or CreateFirstLoadMenu, must be called before anything appears.
        /// </summary>
        public MenuOptions(Game1 _Game, EngineMain _Engine, GUI.GUI _Gui)
        {
            Game = _Game;
            Engine = _Engine;
            Gui = _Gui;
        }

        /// <summary>
        /// Top-level screen with four stacked buttons. Challenge and Single race set Game.RaceMod
        /// (1 or 2) before they open their own menus, and every later screen branches on that
        /// value.
        /// </summary>
        public void CreateMainMenu()
        {
            Gui.Reset();

            // Translucent panel, centered at half the screen in each direction, drawn behind the
            // buttons; it is added first so the buttons draw over it.
            Image MenuBackgroung = new Image();
            MenuBackgroung.Texture = Game.Pixel;
            MenuBackgroung.Rectangle.X.Type = GUIValueTypes.Center;
            MenuBackgroung.Rectangle.Y.Type = GUIValueTypes.Center;
            MenuBackgroung.Rectangle.Size = new Vector2(0.5f, 0.5f);
            MenuBackgroung.Color = new Color(10, 13, 10, 150);
            Gui.MainElement.Add(MenuBackgroung);

            // Dark color shared by three of the buttons; Single race gets a lighter gray instead.
            Color ButtonColor = new Color(10, 10, 10);

            Button button;

            // Buttons are centered and then shifted. Y offsets of -1/6, -1/18, 1/18 and 1/6 space
            // them 1/9 apart, and X offsets of 0.02, 0.01, -0.01 and -0.02 stagger them into a
            // slant. Each button is 1/3 wide and 1/10 high.
            button = new Button();
            button.Rectangle.X.Type = GUIValueTypes.Center;
            button.Rectangle.Y.Type = GUIValueTypes.Center;
            button.Rectangle.Position = new Vector2(0.02f, -1.0f / 6);
            button.Rectangle.Size = new Vector2(1.0f / 3, 1.0f / 10);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Color = ButtonColor;
            button.Text = "Challenge";
            button.ClickLeftEvent += EnterChallengeMod;
            Gui.MainElement.Add(button);

            button = new Button();
            button.Rectangle.X.Type = GUIValueTypes.Center;
            button.Rectangle.Y.Type = GUIValueTypes.Center;
            button.Rectangle.Position = new Vector2(0.01f, -1.0f / 18);
            button.Rectangle.Size = new Vector2(1.0f / 3, 1.0f / 10);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Color = new Color(100, 100, 100);
            button.Text = "Single race";
            button.ClickLeftEvent += EnterSingleRaceMod;
            Gui.MainElement.Add(button);

            button = new Button();
            button.Rectangle.X.Type = GUIValueTypes.Center;
            button.Rectangle.Y.Type = GUIValueTypes.Center;
            button.Rectangle.Position = new Vector2(-0.01f, 1.0f / 18);
            button.Rectangle.Size = new Vector2(1.0f / 3, 1.0f / 10);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Color = ButtonColor;
            button.Text = "Options";
            // Options and Exit go straight to methods on Game rather than to handlers in this
            // class.
            button.ClickLeftEvent += Game.Options;
            Gui.MainElement.Add(button);

            button = new Button();
            button.Rectangle.X.Type = GUIValueTypes.Center;
            button.Rectangle.Y.Type = GUIValueTypes.Center;
            button.Rectangle.Position = new Vector2(-0.02f, 1.0f / 6);
            button.Rectangle.Size = new Vector2(1.0f / 3, 1.0f / 10);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Color = ButtonColor;
            button.Text = "Exit";
            button.ClickLeftEvent += Game.Exit;
            Gui.MainElement.Add(button);

            // Code 0 has no case in Back, so a Back call on the main menu falls to the default
            // branch and changes nothing.
            Game.MenuState = 0;
        }

        /// <summary>
        /// Grid of numbered challenge buttons, plus the online-mode toggle, the nickname box and a
        /// Back button. Each button's text carries its challenge index, which SelectChallenge reads
        /// back.
        /// </summary>
        public void CreateChallengeMenu()
        {
            Gui.Reset();

            // Full-screen tinted background, since no size is set here and the image is added
            // first.
            Image MenuBackgroung = new Image();
            MenuBackgroung.Texture = Game.Pixel;
            MenuBackgroung.Color = new Color(47, 70, 70, 200);
            Gui.MainElement.Add(MenuBackgroung);

            Button button;

            // Running challenge index shared across all rows. It becomes each button's number, so
            // the buttons are numbered row by row, left to right.
            int i = 0;
            int Columns = 7;

            // Row starts at 1 with Rows = 4, so only rows 1 to 3 are built and the top quarter of
            // the screen stays free for the online controls. That gives 3 × 7 = 21 buttons with
            // indices 0 to 20.
            for (int Rows = 4, Row = 1; Row < Rows; Row++)
            {
                for (int Column = 0; Column < Columns; Column++)
                {
                    button = new Button();
                    // X is 1/28 + Column/7 and Y is 1/12 + Row/4. For example, Row 1, Column 0
                    // sits at (0.036, 0.333), and Row 3, Column 6 at (0.893, 0.833).
                    button.Rectangle.Position = new Vector2(1.0f / (4 * Columns) + ((float)Column / Columns), 1.0f / (3 * Rows) + ((float)Row / Rows));
                    button.Rectangle.Size = new Vector2(1.0f / (2 * Columns), 1.0f / (2 * (Rows + 1)));
                    button.Resizer.Resizeble = false;
                    button.Mover.Moveble = false;

                    // Coloring by progress. With ChallengeOpen = 3, buttons 0 to 2 get GreenYellow
                    // text, button 3 gets Red (the newest open one), and buttons 4 to 20 show
                    // "Lock".
                    if (Game.GameState.ChallengeOpen >= i)
                    {
                        button.Lable.Color = Color.GreenYellow;

                        if (Game.GameState.ChallengeOpen == i)
                        {
                            button.Lable.Color = Color.Red;
                        }

                        // The text is the bare index, because SelectChallenge converts the text
                        // back to an integer to pick the challenge.
                        button.Text = "" + i;
                    }
                    else
                    {
                        button.Text = "Lock";
                    }

                    // Locked buttons also get the handler; SelectChallenge returns early when the
                    // text is "Lock".
                    button.ClickLeftEvent += SelectChallenge;
                    Gui.MainElement.Add(button);

                    i++;
                }
            }

            // This button is disabled and gets no text. It serves as the parent of the nickname
            // text box added further down, rather than being placed in MainElement's list after
            // it.
            button = new Button();
            button.Rectangle.Position = new Vector2(1.0f / 6 * 1.0f / 3, 4.0f / 50);
            button.Rectangle.Size = new Vector2(1.0f / 8 * 3, 1.0f / 6);
            button.ClickLeftEvent += Back;
            button.Enable = false;
            Gui.MainElement.Add(button);

            CheckBox onlinecheckbox = new CheckBox();
            onlinecheckbox.Rectangle.Position = new Vector2(1.0f / 6 * 1.0f / 3 + 0.01f, 0.1f);
            onlinecheckbox.Text = "Enable Online Mod ";
            onlinecheckbox.Checked = Game.Online.OnlineModEnable;
            // Writes the flag straight to Game.Online. CreateSelectChallengeMenu reads it to
            // decide whether to show the Spectate button.
            onlinecheckbox.CheckedChangeEvent+=delegate(CheckBox _Cb,bool _Checked)
            {
                Game.Online.OnlineModEnable = _Checked;
            };
            Gui.MainElement.Add(onlinecheckbox);

            Lable nicknamelable = new Lable();
            nicknamelable.Rectangle.Position = new Vector2(1.0f / 6 * 1.0f / 3 + 0.01f, 0.16333333f);
            nicknamelable.Text = "Nickname: ";
            Gui.MainElement.Add(nicknamelable);

            // The box is tied vertically to the "Nickname:" label through StickVertical and
            // centered on it in Y, with its X measured from the end.
            TextBox nicknametextbox = new TextBox();
            nicknametextbox.Rectangle.Position = new Vector2(0.03f, 0);
            nicknametextbox.Rectangle.Size = new Vector2(1.8f, 0.30f);
            nicknametextbox.Rectangle.StickVertical = nicknamelable;
            nicknametextbox.Rectangle.Y.Type=GUIValueTypes.Center;
            nicknametextbox.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            nicknametextbox.Text = Game.Online.PlayerName;
            // Each click adds a new on-screen keyboard, seeded with the current text, to
            // MainElement. Only when the keyboard reports entered text are the box and
            // Game.Online.PlayerName updated, so closing it without entering leaves the name as it
            // was.
            nicknametextbox.ClickLeftEvent += delegate(GUIElement _E)
            {
                Kayboard kayboard = new Kayboard(nicknametextbox.Text);
                Gui.MainElement.Add(kayboard);

                kayboard.EventTextEnter += delegate(string _Text)
                {
                    nicknametextbox.Text = _Text;
                    Game.Online.PlayerName = nicknametextbox.Text;
                };
            };
            button.Add(nicknametextbox);

            // The visible Back button at the top right; with MenuState 6, Back returns to the main
            // menu.
            button = new Button();
            button.Rectangle.Position = new Vector2(0.775f, 0.1f);
            button.Rectangle.Size = new Vector2(1.0f / 8, 1.0f / 8);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Back";
            button.ClickLeftEvent += Back;
            Gui.MainElement.Add(button);

            Game.MenuState = 6;
        }

        /// <summary>
        /// Click handler for the challenge grid. It loads the challenge's track and car, places the
        /// car at the start, and then opens the pre-race screen for that challenge.
        /// </summary>
        public void SelectChallenge(GUIElement _Element)
        {
            // Locked buttons carry "Lock" instead of a number, so this check must come before the
            // parse below.
            if ((_Element as Button).Text == "Lock")
                return;

            // The index comes from the button text written by CreateChallengeMenu. It must be a
            // valid index into LChallenges, since it is used below without a range check.
            int number = int.Parse((_Element as Button).Text);
            Game.SelectChallenge = number;

            // A new empty list is assigned before the track and car load, so no car from a
            // previous race carries over into this one.
            Engine.RaceCars = new List<Car_Engine.Car>();

            // The track comes from the challenge's Map together with its two size fields, and
            // SelectTrack is recorded so that later screens that index by track use this map.
            Engine.LoadTrack(Game.Challenges.LChallenges[number].Map, Game.Challenges.LChallenges[number].SizeHeight, Game.Challenges.LChallenges[number].SizeHorizontal);
            Game.SelectTrack = Game.Challenges.LChallenges[number].Map;

            // LoadCar returns the car object that becomes Game.Car. The player name is copied onto
            // it so the minimap and spectate views can label it.
            Game.Car = Engine.LoadCar(Game.Challenges.LChallenges[number].Car);
            Game.Car.State.PlayerName = Game.Online.PlayerName;
            Game.SelectCar = Game.Challenges.LChallenges[number].Car;
           
            // The camera is pointed at the new car, and the car's physics is placed on the start.
            // The menu is built last because it reads Game.SelectChallenge, which was set above.
            Engine.LookAtCar = Game.Car;
            Engine.Track.SetCarToStart(Game.Car.Physics,true);

            CreateSelectChallengeMenu();
            
        }

        /// <summary>
        /// Pre-race screen for the selected challenge. It shows laps and target time, a preview of
        /// the track with a minimap in the lower-left corner, and Start, Back and (when online mode
        /// is on) Spectate buttons.
        /// </summary>
        public void CreateSelectChallengeMenu()
        {
            Viewport view = Game.GraphicsDevice.Viewport;

            // Pixel dimensions of the viewport, used below to fit the left panel and the minimap
            // together.
            float scrennwidth = view.Width;
            float scrennheight = Game.GraphicsDevice.Viewport.Height;

            Gui.Reset();

            Button button = new Button();
            Image rectangle = new Image();
            Lable lable = new Lable();

            rectangle.Texture = Game.Pixel;
            rectangle.Color = new Color(0, 0, 0, 201);
            // The width is a fraction (1/4) but the height is switched to pixels: screen height
            // minus a quarter of the width. At 1280×720 that is 720 − 320 = 400 px, so the panel
            // ends exactly where the 320-px square minimap set further down begins.
            rectangle.Rectangle.Size = new Vector2(1.0f / 4, scrennheight - 1.0f / 4 * scrennwidth);
            rectangle.Rectangle.Height.Units = GUIValueUnits.Pixel;
            rectangle.Mover.Moveble = false;
            rectangle.Resizer.Resizeble = false;
            Gui.MainElement.Add(rectangle);

            rectangle = new Image();
            rectangle.Texture = Game.Pixel;
            rectangle.Color = new Color(0, 0, 0, 100);
            // Translucent strip across the top three quarters of the width, behind the buttons.
            rectangle.Rectangle.Position = new Vector2(1.0f / 4, 0);
            rectangle.Rectangle.Size = new Vector2(3.0f / 4, 1.0f / 4);
            rectangle.Mover.Moveble = false;
            rectangle.Resizer.Resizeble = false;
            Gui.MainElement.Add(rectangle);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(1.0f / 100, 1.0f / 20);
            // Both labels read from the challenge chosen in SelectChallenge, so
            // Game.SelectChallenge must be set before this menu is built.
            lable.Text = "Laps: " + Game.Challenges.LChallenges[Game.SelectChallenge].Laps;
            Gui.MainElement.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(1.0f / 100, 3.0f / 20);
            lable.Text = "Target time: " + Game.Challenges.LChallenges[Game.SelectChallenge].TargetTime1;
            Gui.MainElement.Add(lable);

            // The Start button is also stored in Game.ButtonSelect so code outside this class can
            // reach it after the menu exists.
            Game.ButtonSelect = button = new Button();
            button.Rectangle.Position = new Vector2(86 / 104.0f, 2.0f / 50);
            button.Rectangle.Size = new Vector2(4 / 32.0f, 4 / 32.0f);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Start";
            button.ClickLeftEvent += StartRace;
            Gui.MainElement.Add(button);

            // Spectate is offered only when the online flag set in the challenge menu is on.
            if (Game.Online.OnlineModEnable)
            {
                button = new Button();
                button.Rectangle.Position = new Vector2(22 / 32.0f, 2.0f / 50);
                button.Rectangle.Size = new Vector2(4 / 32.0f, 4 / 32.0f);
                button.Resizer.Resizeble = false;
                button.Mover.Moveble = false;
                button.Text = "Spectate";
                button.ClickLeftEvent+=delegate(GUIElement _E)
                {
                    CreateSpectateMenu();
                };
                Gui.MainElement.Add(button);
            }

            button = new Button();
            button.Rectangle.Position = new Vector2(10 / 32.0f, 2.0f / 50);
            button.Rectangle.Size = new Vector2(4 / 32.0f, 4 / 32.0f);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Back";
            button.ClickLeftEvent += Back;
            Gui.MainElement.Add(button);

            // Code 7, so Back returns to the challenge grid.
            Game.MenuState = 7;

            // Physics is off so the car stays where SelectChallenge put it. ProjCarSelectMod and
            // CameraTrackLook are turned on here and turned off again by CreateSpectateMenu.
            Engine.UpdatePhysics = false;
            Engine.DrawTrack = true;
            Engine.UpdateCamera = true;

            Engine.DrawCarControls = false;
            Engine.DrawCarSpeedTime = false;

            Engine.ProjCarSelectMod = true;
            Engine.CameraTrackLook = true;

            Engine.DrawMiniMap = true;
            Engine.DrawMiniMapBackgroung = true;
            Engine.DrawMiniMapPlayersNames = true;
            // Square minimap with a side of a quarter of the screen width, in the lower-left
            // corner. At 1280×720 it is the rectangle (0, 400, 320, 320), directly under the dark
            // panel above.
            Engine.MiniMapRectangle = new Rectangle(0, (int)(scrennheight - 1.0f / 4 * scrennwidth), (int)(scrennwidth / 4), (int)(scrennwidth / 4));

            Engine.DrawCars = true;
            Engine.UpdateFromReplay = false;

            // CreateSpectateMenu later replaces this camera mode with 2.
            Engine.CameraMod = 1;
        }
        
        /// <summary>
        /// Spectator view of a running race. Camera-mode buttons sit on the right edge, a Back
        /// button and a speed label sit in the corners, and in challenge mode there is a selector
        /// that cycles through race cars.
        /// </summary>
        public void CreateSpectateMenu()
        {
            Gui.Reset();

            Button b;

            // The car selector is built only in challenge mode (RaceMod 1). Its three lambdas all
            // use Engine.RaceCars and Engine.LookAtCar.
            if (Game.RaceMod == 1)
            {
                b = new Button();
                // Kept in a local so the arrow buttons' lambdas, created later, can update this
                // button's text and color.
                Button player_name = b;
                b.Text = Engine.LookAtCar.State.PlayerName;
                if (Engine.LookAtCar == Game.Car)
                    b.Lable.Color = Color.GreenYellow;
                b.Rectangle.Position = new Vector2(2.0f / 5.0f, 0);
                b.Rectangle.Size = new Vector2(1.0f / 5.0f, 1.0f / 10);
                b.Mover.Moveble = false;
                b.Resizer.Resizeble = false;
                // Clicking the name jumps the camera back to the player's own car.
                b.ClickLeftEvent += delegate(GUIElement _e)
                {
                    Engine.LookAtCar = Game.Car;
                    player_name.Text = Engine.LookAtCar.State.PlayerName;
                    if (Engine.LookAtCar == Game.Car)
                        player_name.Lable.Color = Color.GreenYellow;
                };
                Gui.MainElement.Add(b);
                b = new Button();
                b.Text = "<<<";
                b.Rectangle.Position = new Vector2(2.0f / 5.0f - 0.06f, 0);
                b.Rectangle.Size = new Vector2(0.06f, 1.0f / 10);
                b.Mover.Moveble = false;
                b.Resizer.Resizeble = false;
                // Finds the watched car's index and steps back one, wrapping to the end. With 3
                // cars and index 0, the result is −1 → 2. If the watched car is not in the list,
                // the index starts at 0 and wraps the same way. The list must hold at least one
                // car.
                b.ClickLeftEvent += delegate(GUIElement _e)
                {
                    int number = 0;
                    for (int j = 0; j < Engine.RaceCars.Count; j++)
                        if (Engine.LookAtCar == Engine.RaceCars[j])
                        {
                            number = j;
                            break;
                        }

                    number--;

                    if (number < 0)
                        number = Engine.RaceCars.Count - 1;

                    Engine.LookAtCar = Engine.RaceCars[number];
                    player_name.Text = Engine.LookAtCar.State.PlayerName;
                    // GreenYellow marks the player's own car and White marks any other, so the
                    // name color follows every switch.
                    if (Engine.LookAtCar == Game.Car)
                        player_name.Lable.Color = Color.GreenYellow;
                    else
                        player_name.Lable.Color = Color.White;
                };
                Gui.MainElement.Add(b);
                b = new Button();
                b.Text = ">>>";
                b.Rectangle.Position = new Vector2(2.0f / 5.0f + 1.0f / 5.0f, 0);
                b.Rectangle.Size = new Vector2(0.06f, 1.0f / 10);
                b.Mover.Moveble = false;
                b.Resizer.Resizeble = false;
                // Same search as "<<<", stepping forward and wrapping to 0. With 3 cars, index 2
                // goes to 3, which becomes 0.
                b.ClickLeftEvent += delegate(GUIElement _e)
                {
                    int number = 0;
                    for (int j = 0; j < Engine.RaceCars.Count; j++)
                        if (Engine.LookAtCar == Engine.RaceCars[j])
                        {
                            number = j;
                            break;
                        }

                    number++;

                    if (number >= Engine.RaceCars.Count)
                        number = 0;

                    Engine.LookAtCar = Engine.RaceCars[number];
                    player_name.Text = Engine.LookAtCar.State.PlayerName;
                    if (Engine.LookAtCar == Game.Car)
                        player_name.Lable.Color = Color.GreenYellow;
                    else
                        player_name.Lable.Color = Color.White;
                };
                Gui.MainElement.Add(b);
            }
            // Six camera buttons stacked on the right edge from Y 0.4 to 0.9 in steps of 0.1. From
            // top to bottom they set CameraMod to 3, 4, 5, 0, 1 and 2.
            b = new Button();
            b.Rectangle.Position = new Vector2(0, 2.0f / 5.0f);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            b.ClickLeftEvent += (E) =>
            {
                Engine.CameraMod = 3;
            };
            Gui.MainElement.Add(b);
            b = new Button();
            b.Rectangle.Position = new Vector2(0, 2.0f / 5.0f + 1.0f / 10.0f);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            b.ClickLeftEvent += (E) =>
            {
                Engine.CameraMod = 4;
            };
            Gui.MainElement.Add(b);
            b = new Button();
            b.Rectangle.Position = new Vector2(0, 2.0f / 5.0f + 2.0f / 10.0f);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            b.ClickLeftEvent += (E) =>
            {
                Engine.CameraMod = 5;
            };
            Gui.MainElement.Add(b);
            b = new Button();
            b.Rectangle.Position = new Vector2(0, 2.0f / 5.0f + 3.0f / 10.0f);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            b.ClickLeftEvent += (E) =>
            {
                Engine.CameraMod = 0;
            };
            Gui.MainElement.Add(b);
            b = new Button();
            b.Rectangle.Position = new Vector2(0, 2.0f / 5.0f + 4.0f / 10.0f);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            b.ClickLeftEvent += (E) =>
            {
                Engine.CameraMod = 1;
            };
            Gui.MainElement.Add(b);
            b = new Button();
            b.Rectangle.Position = new Vector2(0, 2.0f / 5.0f + 5.0f / 10.0f);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            b.ClickLeftEvent += (E) =>
            {
                Engine.CameraMod = 2;
            };
            Gui.MainElement.Add(b);

            b = new Button();
            b.Rectangle.Position = new Vector2(0, 0);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            Gui.MainElement.Add(b);

            // Back sits at the top right; with code 13 it returns to the pre-race screen, which
            // restores that screen's engine flags.
            b = new Button();
            b.Rectangle.Position = new Vector2(0, 0);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            b.Text = "Back";
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            b.ClickLeftEvent += Back;
            Gui.MainElement.Add(b);

            // Anchored to the bottom-right corner, one twentieth in from the side.
            ReplaySpeedLable = new Lable();
            ReplaySpeedLable.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            ReplaySpeedLable.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
            ReplaySpeedLable.Rectangle.Position = new Vector2(1.0f/20.0f, 0);
            Gui.MainElement.Add(ReplaySpeedLable);

            // Switches the engine from the preview setup left by CreateSelectChallengeMenu to a
            // view that follows cars, with speed and time drawn and particles updated.
            Engine.DrawCarSpeedTime = true;
            Engine.DrawMiniMapBackgroung = false;
            Engine.CameraTrackLook = false;
            Engine.ProjCarSelectMod = false;

            Engine.UpdateParticals = true;

            Engine.CameraMod = 2;

            // Code 13; the Back case for it rebuilds CreateSelectChallengeMenu.
            Game.MenuState = 13;
        }

        /// <summary>
        /// Message shown when every challenge is done. Its Continue button goes through Back, and
        /// code 11 leads to the challenge results screen.
        /// </summary>
        public void CreateAllChallengeCompliteMenu()
        {
            Gui.Reset();

            Image rectangle = new Image();
            rectangle.Texture = Game.Pixel;
            rectangle.Rectangle.Size = new Vector2(1.0f, 1.0f);
            rectangle.Color = new Color(0, 0, 0, 200);
            Gui.MainElement.Add(rectangle);
            
            Lable lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.0f, 0.3f);
            lable.Rectangle.X.Type = GUIValueTypes.Center;
            lable.Text = "Congratulations!!! You completed all the challenges.";
            Gui.MainElement.Add(lable);

            Button button = new Button();
            button.Rectangle.Position = new Vector2(0.0f, 0.6f);
            button.Rectangle.Size = new Vector2(0.1f, 0.1f);
            button.Rectangle.X.Type = GUIValueTypes.Center;
            button.Text = "Continue";
            button.ClickLeftEvent += Back;
            Gui.MainElement.Add(button);

            Game.MenuState = 11;
        }

        /// <summary>
        /// Notice that only 3 challenges are playable, with Continue (Back, code 12, leads to the
        /// main menu) and a button that opens an Android view intent.
        /// </summary>
        public void CreateLiteVersionMenu()
        {
            Gui.Reset();

            Image rectangle = new Image();
            rectangle.Texture = Game.Pixel;
            rectangle.Rectangle.Size = new Vector2(1.0f, 1.0f);
            rectangle.Color = new Color(0, 0, 0, 200);
            Gui.MainElement.Add(rectangle);

            Lable lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.0f, 0.3f);
            lable.Rectangle.X.Type = GUIValueTypes.Center;
            lable.Text = "In lite version only 3 challenges available :(";
            Gui.MainElement.Add(lable);

            Button button = new Button();
            button.Rectangle.Position = new Vector2(0.0f, 0.6f);
            button.Rectangle.Size = new Vector2(0.15f, 0.1f);
            button.Rectangle.X.Type = GUIValueTypes.Center;
            button.Text = "Continue";
            button.ClickLeftEvent += Back;
            Gui.MainElement.Add(button);

            button = new Button();
            button.Rectangle.Position = new Vector2(0.0f, 0.8f);
            button.Rectangle.Size = new Vector2(0.2f, 0.1f);
            button.Rectangle.X.Type = GUIValueTypes.Center;
            button.Text = "Buy full version";
            button.ClickLeftEvent += delegate(GUIElement _e)
              {
                  // ActionView intent for the URI parsed below, started through Game.Activity2 so
                  // the system picks the app that handles it.
                  Intent intent = new Intent(Intent.ActionView);

                  intent.SetData(Android.Net.Uri.Parse("market://details?id=com.rally_campions"));

                  Game.Activity2.StartActivity(intent);
              };
            Gui.MainElement.Add(button);

            Game.MenuState = 12;
        }


        /// <summary>
        /// Car selection for single race. It has arrows that call Game's car-cycling methods,
        /// Select (which starts the race), Back, Buy, and a left panel with money, price and car
        /// stats.
        /// </summary>
        public void CreateSelectCarMenu()
        {
            Gui.Reset();

            Button button = new Button();
            Image rectangle = new Image();

            rectangle.Texture = Game.Pixel;
            rectangle.Color = new Color(0, 0, 0, 201);
            rectangle.Rectangle.Size = new Vector2(1.0f / 4, 1.0f);
            rectangle.Mover.Moveble = false;
            rectangle.Resizer.Resizeble = false;
            Gui.MainElement.Add(rectangle);

            rectangle = new Image();
            rectangle.Texture = Game.Pixel;
            rectangle.Color = new Color(0, 0, 0, 100);
            rectangle.Rectangle.Position = new Vector2(1.0f / 4, 0);
            rectangle.Rectangle.Size = new Vector2(3.0f / 4, 1.0f / 4);
            rectangle.Mover.Moveble = false;
            rectangle.Resizer.Resizeble = false;
            Gui.MainElement.Add(rectangle);

            // Arrow buttons sit at X 0.3125 and 0.8125, both at mid height (Y 0.5), on either side
            // of the car preview.
            button.Rectangle.Position = new Vector2(1.25f / 4 * 4 / 4, 4.0f / 4 / 2);
            button.Rectangle.Size = new Vector2(1.0f / 8, 1.0f / 8);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "<<<";
            button.ClickLeftEvent += Game.CarSelectMinus;
            Gui.MainElement.Add(button);

            button = new Button();
            button.Rectangle.Position = new Vector2(3.25f / 4 * 4 / 4, 4.0f / 4 / 2);
            button.Rectangle.Size = new Vector2(1.0f / 8, 1.0f / 8);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = ">>>";
            button.ClickLeftEvent += Game.CarSelectPlus;
            Gui.MainElement.Add(button);

            // Select starts the race directly. The button is stored in Game.ButtonSelect, and Buy
            // in Game.ButtonBuyCar, so Game can reach them after this menu is built.
            Game.ButtonSelect = button = new Button();
            button.Rectangle.Position = new Vector2(1.625f / 2 * 4 / 4, 2.0f / 50);
            button.Rectangle.Size = new Vector2(1.0f / 8, 1.0f / 8);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Select";
            button.ClickLeftEvent += StartRace;
            Gui.MainElement.Add(button);

            button = new Button();
            button.Rectangle.Position = new Vector2(0.625f * 4 / 8, 2.0f / 50);
            button.Rectangle.Size = new Vector2(1.0f / 8, 1.0f / 8);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Back";
            button.ClickLeftEvent += Game.CarBack;
            Gui.MainElement.Add(button);

            Game.ButtonBuyCar = button = new Button();
            button.Rectangle.Position = new Vector2(1.34f / 2 * 4 / 4, 2.0f / 50);
            button.Rectangle.Size = new Vector2(1.0f / 8, 1.0f / 8);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Buy";
            button.ClickLeftEvent += Game.CarBuy;
            Gui.MainElement.Add(button);

            // Container for the info labels, 0.1 down from the top and a quarter of the screen
            // wide. Label positions below are relative to it.
            GUIElement element =new GUIElement();
            element.Rectangle.Position = new Vector2(0, 0.1f);
            element.Rectangle.Size = new Vector2(0.25f, 0.5f);
            Gui.MainElement.Add(element);

            Lable lable=new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 0);
            lable.Text = "Money: "+Game.GameState.Money;
            element.Add(lable);

            lable=new Lable();
            lable.Rectangle.Position = new Vector2(0.11f, 1.0f / 10);
            // The price is looked up by Game.SelectCar, while the stats below come from Game.Car,
            // so both must refer to the same car when this menu is built.
            lable.Text = "Car cost: " + Engine.Cars.Prizes[Game.SelectCar];
            element.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.11f, 3.0f / 10);
            lable.Text = "Power: " + Game.Car.Physics.EnginePower + " hp";
            element.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.11f, 4.0f / 10);
            lable.Text = "Mass: " + Game.Car.Physics.M + " kg";
            element.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.11f, 5.0f / 10);
            lable.Text = "Aerodynamics: " + Game.Car.Physics.AirResistance;
            element.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.11f, 6.0f / 10);
            lable.Text = "Downforce: " + Game.Car.Physics.AirDownForce;
            element.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.11f, 7.0f / 10);
            // Drive code to text and color: 0 four-wheel (yellow), 1 front-wheel (green), 2
            // rear-wheel (red). Any other value leaves the label with no text.
            switch (Game.Car.Physics.Drive)
            {
                case 0: lable.Color = Color.Yellow; lable.Text = "Drive: four-wheel"; break;
                case 1: lable.Color = Color.Green; lable.Text = "Drive: front-wheel"; break;
                case 2: lable.Color = Color.Red; lable.Text = "Drive: rear-wheel "; break;
            }
            element.Add(lable);

            // Code 2, so Back leads to the track menu.
            Game.MenuState = 2;
        }

        /// <summary>
        /// Track selection for single race. It has arrows, Select, Back, and a left column showing
        /// the player's time on the track against the gold, silver and bronze targets and what each
        /// still pays.
        /// </summary>
        public void CreateSelectMapMenu()
        {
            Gui.Reset();

            Button button = new Button();
            Lable lable;
            Image rectangle = new Image();

            rectangle.Texture = Game.Pixel;
            rectangle.Color = new Color(0, 0, 0, 201);
            rectangle.Rectangle.Size = new Vector2(1.0f / 4, 1.0f);
            rectangle.Mover.Moveble = false;
            rectangle.Resizer.Resizeble = false;
            Gui.MainElement.Add(rectangle);

            rectangle = new Image();
            rectangle.Texture = Game.Pixel;
            rectangle.Color = new Color(0, 0, 0, 100);
            rectangle.Rectangle.Position = new Vector2(1.0f / 4, 0);
            rectangle.Rectangle.Size = new Vector2(3.0f / 4, 1.0f / 4);
            rectangle.Mover.Moveble = false;
            rectangle.Resizer.Resizeble = false;
            Gui.MainElement.Add(rectangle);

            button.Rectangle.Position = new Vector2(1.25f / 4 * 4 / 4, 4.0f / 4 / 2);
            button.Rectangle.Size = new Vector2(1.0f / 8, 1.0f / 8);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "<<<";
            button.ClickLeftEvent += Game.MapSelectMinus;
            Gui.MainElement.Add(button);

            button = new Button();
            button.Rectangle.Position = new Vector2(3.25f / 4 * 4 / 4, 4.0f / 4 / 2);
            button.Rectangle.Size = new Vector2(1.0f / 8, 1.0f / 8);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = ">>>";
            button.ClickLeftEvent += Game.MapSelectPlus;
            Gui.MainElement.Add(button);

            // Select hands off to Game.MapSelect; the button is also stored in Game.ButtonSelect.
            Game.ButtonSelect = button = new Button();
            button.Rectangle.Position = new Vector2(1.625f / 2 * 4 / 4, 2.0f / 50);
            button.Rectangle.Size = new Vector2(1.0f / 8, 1.0f / 8);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Select";
            button.ClickLeftEvent += Game.MapSelect;
            Gui.MainElement.Add(button);

            button = new Button();
            button.Rectangle.Position = new Vector2(0.625f * 4 / 8, 2.0f / 50);
            button.Rectangle.Size = new Vector2(1.0f / 8, 1.0f / 8);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Back";
            button.ClickLeftEvent += Game.MapBack;
            Gui.MainElement.Add(button);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.625f * 4 / 8, 2.05f / 10.0f);
            lable.Text = "Play challange mod to unlock new maps.";
            Gui.MainElement.Add(lable);

            GUIElement element = new GUIElement();
            element.Rectangle.Position = new Vector2(0, 0);
            element.Rectangle.Size = new Vector2(0.25f, 1.0f);
            Gui.MainElement.Add(element);

            // Reads the saved time by using SelectTrack as an index into MapTimes. When the list
            // is too short, the time is 0, and 0 is shown as "-----" and counts as no time in
            // every comparison below.
            float currenttime=Game.GameState.MapTimes.Count>Game.SelectTrack?Game.GameState.MapTimes[Game.SelectTrack].Time:0.0f;

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 0);
            lable.Text = "Current time: " + (currenttime > 0 ? currenttime.ToString("0.0") : "-----");
            element.Add(lable);

            // Each label from here on is stuck below the previously added element with a 5-pixel
            // gap (Y is AfterEnd, in pixels), so the order of the Add calls sets the vertical
            // order.
            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.15f, 5.0f);
            lable.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            lable.Rectangle.Y.Units = GUIValueUnits.Pixel;
            lable.Rectangle.StickVertical = element.Elements[element.Elements.Count - 1];
            lable.Text = "Track targets: ";
            element.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 5.0f);
            lable.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            lable.Rectangle.Y.Units = GUIValueUnits.Pixel;
            lable.Rectangle.StickVertical = element.Elements[element.Elements.Count - 1];
            lable.Text = "Gold: ";
            lable.Color = Color.Gold;
            element.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 5.0f);
            lable.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            lable.Rectangle.Y.Units = GUIValueUnits.Pixel;
            lable.Rectangle.StickVertical = element.Elements[element.Elements.Count - 1];
            // Green when a time exists and beats the target. For example, GoldTime 60 with a time
            // of 58.2 is green, while a time of 0 or 61 is red.
            lable.Text = "    Time:  " + Engine.Tracks.TracksState[Game.SelectTrack].GoldTime;
            if (currenttime > 0 && currenttime < Engine.Tracks.TracksState[Game.SelectTrack].GoldTime)
                lable.Color = Color.Green;
            else
                lable.Color = Color.Red;
            element.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 5.0f);
            lable.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            lable.Rectangle.Y.Units = GUIValueUnits.Pixel;
            lable.Rectangle.StickVertical = element.Elements[element.Elements.Count - 1];
            // The prize shows 0 once the target has been beaten and the full prize otherwise. With
            // GoldTime 60 and a time of 58.2, it reads 0; with no time, it reads GoldPrize.
            lable.Text = "    Prize: " + ((currenttime >0&&currenttime < Engine.Tracks.TracksState[Game.SelectTrack].GoldTime) ? 0 : Engine.Tracks.TracksState[Game.SelectTrack].GoldPrize);
            if (currenttime > 0 && currenttime < Engine.Tracks.TracksState[Game.SelectTrack].GoldTime)
                lable.Color = Color.Green;
            else
                lable.Color = Color.Red;
            element.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 5.0f);
            lable.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            lable.Rectangle.Y.Units = GUIValueUnits.Pixel;
            lable.Rectangle.StickVertical = element.Elements[element.Elements.Count - 1];
            lable.Text = "Silver: ";
            lable.Color = Color.Silver;
            element.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 5.0f);
            lable.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            lable.Rectangle.Y.Units = GUIValueUnits.Pixel;
            lable.Rectangle.StickVertical = element.Elements[element.Elements.Count - 1];
            lable.Text = "    Time:  " + Engine.Tracks.TracksState[Game.SelectTrack].SilverTime;
            if (currenttime > 0 && currenttime < Engine.Tracks.TracksState[Game.SelectTrack].SilverTime)
                lable.Color = Color.Green;
            else
                lable.Color = Color.Red;
            element.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 5.0f);
            lable.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            lable.Rectangle.Y.Units = GUIValueUnits.Pixel;
            lable.Rectangle.StickVertical = element.Elements[element.Elements.Count - 1];
            lable.Text = "    Prize: " + ((currenttime >0&&currenttime < Engine.Tracks.TracksState[Game.SelectTrack].SilverTime) ? 0 : Engine.Tracks.TracksState[Game.SelectTrack].SilverPrize);
            if (currenttime > 0 && currenttime < Engine.Tracks.TracksState[Game.SelectTrack].SilverTime)
                lable.Color = Color.Green;
            else
                lable.Color = Color.Red;
            element.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 5.0f);
            lable.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            lable.Rectangle.Y.Units = GUIValueUnits.Pixel;
            lable.Rectangle.StickVertical = element.Elements[element.Elements.Count - 1];
            lable.Text = "Bronze: ";
            lable.Color = Color.Brown;
            element.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 5.0f);
            lable.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            lable.Rectangle.Y.Units = GUIValueUnits.Pixel;
            lable.Rectangle.StickVertical = element.Elements[element.Elements.Count - 1];
            lable.Text = "    Time:  " + Engine.Tracks.TracksState[Game.SelectTrack].BronzeTime;
            if (currenttime > 0 && currenttime < Engine.Tracks.TracksState[Game.SelectTrack].BronzeTime)
                lable.Color = Color.Green;
            else
                lable.Color = Color.Red;
            element.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 5.0f);
            lable.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            lable.Rectangle.Y.Units = GUIValueUnits.Pixel;
            lable.Rectangle.StickVertical = element.Elements[element.Elements.Count - 1];
            lable.Text = "    Prize: " + ((currenttime >0 &&currenttime < Engine.Tracks.TracksState[Game.SelectTrack].BronzeTime) ? 0 : Engine.Tracks.TracksState[Game.SelectTrack].BronzePrize);
            if (currenttime > 0 && currenttime < Engine.Tracks.TracksState[Game.SelectTrack].BronzeTime)
                lable.Color = Color.Green;
            else
                lable.Color = Color.Red;
            element.Add(lable);

            // The state is set first, and Game.MapSelectChangeTrack is then called after all
            // widgets exist.
            Game.MenuState = 1;
            Game.MapSelectChangeTrack();
        }

        /// <summary>
        /// In-race overlay with semi-transparent Back and Restart buttons at the top right, and a
        /// 300-px minimap in the top-right corner.
        /// </summary>
        public void CreateRaceMenu()
        {
            Gui.Reset();
            
            Button button = new Button();
            button.Rectangle.Position = new Vector2(3.0f / 4, 0);
            button.Rectangle.Size = new Vector2(4 / 32.0f, 4 / 32.0f);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Back";
            button.ClickLeftEvent += Back;
            button.Color = new Color(255,255,255,70);
            // When menu buttons are turned off in options, the button is still created and added;
            // only its Visible flag is cleared.
            if (!Engine.Options.DrawMenuButtons)
                button.Visible = false;
            Gui.MainElement.Add(button);

            button = new Button();
            button.Rectangle.Position = new Vector2(7.0f / 8, 0);
            button.Rectangle.Size = new Vector2(4 / 32.0f, 4 / 32.0f);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Restart";
            // Restart runs StartRace again, which calls Game.RaceStart and creates a new
            // RaceManager before rebuilding this overlay.
            button.ClickLeftEvent += StartRace;
            button.Color = new Color(255, 255, 255, 70);
            if (!Engine.Options.DrawMenuButtons)
                button.Visible = false;
            Gui.MainElement.Add(button);

            Engine.DrawMiniMapBackgroung = false;
            Engine.DrawMiniMapPlayersNames = true;
            // Fixed pixel size: at 1280 wide the minimap covers X 980 to 1280 and Y 0 to 300.
            Engine.MiniMapRectangle = new Rectangle(Game.GraphicsDevice.Viewport.Width - 300, 0, 300, 300);

            // Code 3. Back goes to the challenge preview in challenge mode and otherwise calls
            // Game.CarSelectChangeCar.
            Game.MenuState = 3;
        }

        /// <summary>
        /// Results after a challenge race: time, target, pass or fail, and a notice when a new map
        /// opened. Buttons lead to the replay, the main menu or the challenge grid.
        /// </summary>
        public void CreateRaceEndChallengeMenu()
        {
            Gui.Reset();

            Button button = new Button();
            button.Rectangle.Position = new Vector2(5.0f / 8, 0);
            button.Rectangle.Size = new Vector2(4 / 32.0f, 4 / 32.0f);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Replay";
            button.ClickLeftEvent += delegate(GUIElement _e)
            {
                CreateReplayMenu();
            };
            Gui.MainElement.Add(button);

            button = new Button();
            button.Rectangle.Position = new Vector2(6.0f / 8, 0);
            button.Rectangle.Size = new Vector2(4 / 32.0f, 4 / 32.0f);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Main menu";
            button.ClickLeftEvent += delegate(GUIElement _e)
            {
                CreateMainMenu();
            };
            Gui.MainElement.Add(button);

            button = new Button();
            button.Rectangle.Position = new Vector2(7.0f / 8, 0);
            button.Rectangle.Size = new Vector2(4 / 32.0f, 4 / 32.0f);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Challenges";
            button.ClickLeftEvent += delegate(GUIElement _e)
            {
                CreateChallengeMenu();
            };
            Gui.MainElement.Add(button);

            // Centered half-size panel; every result label is placed relative to it.
            GUIElement main = new GUIElement();
            main.Rectangle.X.Type = GUIValueTypes.Center;
            main.Rectangle.Y.Type = GUIValueTypes.Center;
            main.Rectangle.Size = new Vector2(1.0f / 2, 1.0f / 2);
            Gui.MainElement.Add(main);

            Image rectangle = new Image();
            rectangle.Texture = Game.Pixel;
            rectangle.Color = new Color(0, 0, 0, 100);
            rectangle.Rectangle.Size = new Vector2(1.0f, 1.0f);
            main.Add(rectangle);

            rectangle = new Image();
            rectangle.Texture = Game.Pixel;
            rectangle.Color = Color.White;
            rectangle.Rectangle.Position = new Vector2(0, 1.0f / 10);
            rectangle.Rectangle.Size = new Vector2(1.0f, 1.0f/100);
            main.Add(rectangle);

            Lable lable = new Lable();
            lable.Rectangle.X.Type = GUIValueTypes.Center;
            lable.Text = "Results";
            main.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 1.0f / 10);
            lable.Text = "Time:        "+Game.RaceTime;
            main.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 2.0f / 10);
            lable.Text = "Target time: "+Game.ChallengeTargetTime;
            main.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 3.0f/10);

            // Pass or fail comes from Game.ChallengeComplite, which is set outside this class
            // before this menu is built.
            if (Game.ChallengeComplite)
                lable.Text = "Challenge complite";
            else
                lable.Text = "Challenge failed";

            main.Add(lable);

            // Added only when the race unlocked a map, on the row under the result.
            if (Game.NewMapOpen)
            {
                lable = new Lable();
                lable.Rectangle.Position = new Vector2(0.1f, 4.0f / 10);
                lable.Text = "New map open!";
                lable.Color = Color.Red;
                main.Add(lable);
            }

            // Code 8 has an empty Back case, so leaving this screen needs one of its three
            // buttons.
            Game.MenuState = 8;
        }

        /// <summary>
        /// Results after a single race. It has a header bar, a left column with this run's time,
        /// medal and money plus the best saved result, and a right column with the track's targets.
        /// </summary>
        public void CreateRaceEndTimeTrialMenu()
        {
            Gui.Reset();

            Button button = new Button();
            button.Rectangle.Position = new Vector2(5.0f / 8, 0);
            button.Rectangle.Size = new Vector2(4 / 32.0f, 4 / 32.0f);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Replay";
            button.ClickLeftEvent += delegate(GUIElement _e)
            {
                CreateReplayMenu();
            };
            Gui.MainElement.Add(button);

            button = new Button();
            button.Rectangle.Position = new Vector2(6.0f / 8, 0);
            button.Rectangle.Size = new Vector2(4 / 32.0f, 4 / 32.0f);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Main menu";
            button.ClickLeftEvent += delegate(GUIElement _e)
            {
                CreateMainMenu();
            };
            Gui.MainElement.Add(button);

            button = new Button();
            button.Rectangle.Position = new Vector2(7.0f / 8, 0);
            button.Rectangle.Size = new Vector2(4 / 32.0f, 4 / 32.0f);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Race menu";
            button.ClickLeftEvent += delegate(GUIElement _e)
            {
                CreateSelectMapMenu();
            };
            Gui.MainElement.Add(button);

            GUIElement main = new GUIElement();
            main.Rectangle.X.Type = GUIValueTypes.Center;
            main.Rectangle.Y.Type = GUIValueTypes.Center;
            main.Rectangle.Size = new Vector2(1.0f / 2, 1.0f / 2);
            Gui.MainElement.Add(main);

            Image rectangle = new Image();
            rectangle.Texture = Game.Pixel;
            rectangle.Color = new Color(0, 0, 0, 100);
            rectangle.Rectangle.Size = new Vector2(1.0f, 1.0f);
            main.Add(rectangle);

            // Header bar, one tenth of the panel high, with a white underline in its lowest tenth
            // and the centered title.
            GUIElement bar = new GUIElement();
            bar.Rectangle.Size = new Vector2(1.0f, 1.0f /10);
            main.Add(bar);

            rectangle = new Image();
            rectangle.Texture = Game.Pixel;
            rectangle.Color = Color.White;
            rectangle.Rectangle.Position = new Vector2(0, 9.0f / 10);
            rectangle.Rectangle.Size = new Vector2(1.0f, 1.0f / 10);
            bar.Add(rectangle);

            Lable lable = new Lable();
            lable.Rectangle.X.Type = GUIValueTypes.Center;
            lable.Text = "Results";
            bar.Add(lable);

            // Left column under the header, with a thin white line down its right edge that
            // separates it from the targets column.
            bar = new GUIElement();
            bar.Rectangle.Size = new Vector2(0.5f, 9.0f/10);
            bar.Rectangle.Position = new Vector2(0, 1.0f/10);
            main.Add(bar);

            rectangle = new Image();
            rectangle.Texture = Game.Pixel;
            rectangle.Color = Color.White;
            rectangle.Rectangle.Position = new Vector2(99.0f/100, 0);
            rectangle.Rectangle.Size = new Vector2(1.0f/50.0f, 1.0f);
            bar.Add(rectangle);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 0.1f);
            lable.Text = "Time: "+Game.RaceTime;
            bar.Add(lable);

            // Each test overrides the one before, so the highest passed threshold wins. RacePlace
            // 1 gives Bronze, 2 Silver, and 3 or more Gold; 0 or less leaves the text "Place: "
            // and the label's default color.
            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 0.2f);
            string medal="";
            if (Game.RacePlace > 0)
            {
                lable.Color = Color.Brown;
                medal = "Bronze";
            }
            if (Game.RacePlace > 1)
            {
                lable.Color = Color.Silver;
                medal = "Silver";
            }
            if (Game.RacePlace > 2)
            {
                lable.Color = Color.Gold;
                medal = "Gold";
            }
            lable.Text = "Place: " + medal;
            bar.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 0.3f);
            // Shows the current total money followed by Game.Prize in brackets.
            lable.Text = "Money: " + Game.GameState.Money + " (+" + Game.Prize + " )";
            bar.Add(lable);

            rectangle = new Image();
            rectangle.Texture = Game.Pixel;
            rectangle.Color = Color.White;
            rectangle.Rectangle.Position = new Vector2(0, 0.45f);
            rectangle.Rectangle.Size = new Vector2(1.0f, 0.01f);
            bar.Add(rectangle);

            lable=new Lable();
            lable.Rectangle.Position = new Vector2(0, 0.5f);
            lable.Rectangle.X.Type=GUIValueTypes.Center;
            lable.Text="Best result"; 
            bar.Add(lable);

            // Searches MapTimes by each entry's Map field. Every match adds its labels at the same
            // fixed positions (0.6 and 0.7), so several matches would overlap.
            for (int i = 0; i < Game.GameState.MapTimes.Count; i++)
            {
                if (Game.GameState.MapTimes[i].Map == Game.SelectTrack)
                {
                    lable=new Lable();
                    lable.Rectangle.Position = new Vector2(0.1f, 0.6f);
                    lable.Text = "Time: " + Game.GameState.MapTimes[i].Time;
                    bar.Add(lable);

                    lable = new Lable();
                    lable.Rectangle.Position = new Vector2(0.1f, 0.7f);
                    medal = "";
                    // Same medal ladder as for this run, applied to the saved Place.
                    if (Game.GameState.MapTimes[i].Place > 0)
                    {
                        lable.Color = Color.Brown;
                        medal = "Bronze";
                    }
                    if (Game.GameState.MapTimes[i].Place > 1)
                    {
                        lable.Color = Color.Silver;
                        medal = "Silver";
                    }
                    if (Game.GameState.MapTimes[i].Place > 2)
                    {
                        lable.Color = Color.Gold;
                        medal = "Gold";
                    }
                    lable.Text = "Place: " + medal;
                    bar.Add(lable);
                }
            }

            // Right column with the raw targets and prizes, without the green/red marking used in
            // CreateSelectMapMenu.
            bar = new GUIElement();
            bar.Rectangle.Size = new Vector2(0.5f, 9.0f / 10);
            bar.Rectangle.Position = new Vector2(0.5f, 1.0f / 10);
            main.Add(bar);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f,0);
            lable.Text = "Track targets: ";
            bar.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 0.1f);
            lable.Text = "Gold: ";
            lable.Color = Color.Gold;
            bar.Add(lable);
            
            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 0.2f);
            lable.Text = "    Time:  " + Engine.Tracks.TracksState[Game.SelectTrack].GoldTime;
            bar.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 0.3f);
            lable.Text = "    Prize: " + Engine.Tracks.TracksState[Game.SelectTrack].GoldPrize;
            bar.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 0.4f);
            lable.Text = "Silver: ";
            lable.Color = Color.Silver;
            bar.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 0.5f);
            lable.Text = "    Time:  " + Engine.Tracks.TracksState[Game.SelectTrack].SilverTime;
            bar.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 0.6f);
            lable.Text = "    Prize: " + Engine.Tracks.TracksState[Game.SelectTrack].SilverPrize;
            bar.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 0.7f);
            lable.Color = Color.Brown;
            lable.Text = "Bronze: ";
            bar.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 0.8f);
            lable.Text = "    Time:  " + Engine.Tracks.TracksState[Game.SelectTrack].BronzeTime;
            bar.Add(lable);

            lable = new Lable();
            lable.Rectangle.Position = new Vector2(0.1f, 0.9f);
            lable.Text = "    Prize: " + Engine.Tracks.TracksState[Game.SelectTrack].BronzePrize;
            bar.Add(lable);

            // Code 9 has an empty Back case, like code 8.
            Game.MenuState = 9;
        }
        
        /// <summary>
        /// Replay viewer. It has the same car selector and camera buttons as the spectate screen,
        /// but the camera column is on the left and there is a full-height speed scrollbar on the
        /// right.
        /// </summary>
        public void CreateReplayMenu()
        {
            Gui.Reset();

            Button b;

            // Same car cycling as in CreateSpectateMenu, with the same wrap rules and the same
            // need for a non-empty RaceCars.
            if (Game.RaceMod == 1)
            {
                b = new Button();
                Button player_name = b;
                b.Text = Engine.LookAtCar.State.PlayerName;
                if (Engine.LookAtCar == Game.Car)
                    b.Lable.Color = Color.GreenYellow;
                b.Rectangle.Position = new Vector2(2.0f / 5.0f, 0);
                b.Rectangle.Size = new Vector2(1.0f / 5.0f, 1.0f / 10);
                b.Mover.Moveble = false;
                b.Resizer.Resizeble = false;
                b.ClickLeftEvent += delegate(GUIElement _e)
                {
                    Engine.LookAtCar = Game.Car;
                    player_name.Text = Engine.LookAtCar.State.PlayerName;
                    if (Engine.LookAtCar == Game.Car)
                        player_name.Lable.Color = Color.GreenYellow;
                };
                Gui.MainElement.Add(b);
                b = new Button();
                b.Text = "<<<";
                b.Rectangle.Position = new Vector2(2.0f / 5.0f - 0.06f, 0);
                b.Rectangle.Size = new Vector2(0.06f, 1.0f / 10);
                b.Mover.Moveble = false;
                b.Resizer.Resizeble = false;
                b.ClickLeftEvent += delegate(GUIElement _e)
                {
                    int number = 0;
                    for (int j = 0; j < Engine.RaceCars.Count; j++)
                        if (Engine.LookAtCar == Engine.RaceCars[j])
                        {
                            number = j;
                            break;
                        }

                    number--;

                    if (number < 0)
                        number = Engine.RaceCars.Count - 1;

                    Engine.LookAtCar = Engine.RaceCars[number];
                    player_name.Text = Engine.LookAtCar.State.PlayerName;
                    if (Engine.LookAtCar == Game.Car)
                        player_name.Lable.Color = Color.GreenYellow;
                    else
                        player_name.Lable.Color = Color.White;
                };
                Gui.MainElement.Add(b);
                b = new Button();
                b.Text = ">>>";
                b.Rectangle.Position = new Vector2(2.0f / 5.0f+1.0f/5.0f, 0);
                b.Rectangle.Size = new Vector2(0.06f , 1.0f / 10);
                b.Mover.Moveble = false;
                b.Resizer.Resizeble = false;
                b.ClickLeftEvent += delegate(GUIElement _e)
                {
                    int number = 0;
                    for (int j = 0; j < Engine.RaceCars.Count; j++)
                        if (Engine.LookAtCar == Engine.RaceCars[j])
                        {
                            number = j;
                            break;
                        }

                    number++;

                    if (number >= Engine.RaceCars.Count)
                        number = 0;

                    Engine.LookAtCar = Engine.RaceCars[number];
                    player_name.Text = Engine.LookAtCar.State.PlayerName;
                    if (Engine.LookAtCar == Game.Car)
                        player_name.Lable.Color = Color.GreenYellow;
                    else
                        player_name.Lable.Color = Color.White;
                };
                Gui.MainElement.Add(b);
            }
            // No X type is set, so this column sits on the left edge. From top to bottom the
            // buttons set CameraMod 3, 4, 5, 0, 1 and 2, as in the spectate screen.
            b = new Button();
            b.Rectangle.Position = new Vector2(0, 2.0f / 5.0f);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            b.ClickLeftEvent += (E) =>
            {
                Engine.CameraMod = 3;
            };
            Gui.MainElement.Add(b);
            b = new Button();
            b.Rectangle.Position = new Vector2(0, 2.0f / 5.0f + 1.0f / 10.0f);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            b.ClickLeftEvent += (E) =>
            {
                Engine.CameraMod = 4;
            };
            Gui.MainElement.Add(b);
            b = new Button();
            b.Rectangle.Position = new Vector2(0, 2.0f / 5.0f + 2.0f / 10.0f);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            b.ClickLeftEvent += (E) =>
            {
                Engine.CameraMod = 5;
            };
            Gui.MainElement.Add(b);
            b = new Button();
            b.Rectangle.Position = new Vector2(0, 2.0f / 5.0f + 3.0f / 10.0f);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            b.ClickLeftEvent += (E) =>
            {
                Engine.CameraMod = 0;
            };
            Gui.MainElement.Add(b);
            b = new Button();
            b.Rectangle.Position = new Vector2(0, 2.0f / 5.0f + 4.0f / 10.0f);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            b.ClickLeftEvent += (E) =>
            {
                Engine.CameraMod = 1;
            };
            Gui.MainElement.Add(b);
            b = new Button();
            b.Rectangle.Position = new Vector2(0, 2.0f / 5.0f + 5.0f / 10.0f);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            b.ClickLeftEvent += (E) =>
            {
                Engine.CameraMod = 2;
            };
            Gui.MainElement.Add(b);

            b = new Button();
            b.Rectangle.Position = new Vector2(0, 0);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            Gui.MainElement.Add(b);

            b = new Button();
            b.Rectangle.Position = new Vector2(0, 0);
            b.Rectangle.Size = new Vector2(1.0f / 20, 1.0f / 10);
            b.Text = "Back";
            b.Mover.Moveble = false;
            b.Resizer.Resizeble = false;
            b.ClickLeftEvent += Back;
            Gui.MainElement.Add(b);

            ReplaySpeedLable = new Lable();
            ReplaySpeedLable.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            ReplaySpeedLable.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
            ReplaySpeedLable.Rectangle.Position = new Vector2(1.0f / 20.0f, 0);
            Gui.MainElement.Add(ReplaySpeedLable);

            // Vertical bar along the right edge, 1/20 wide and full height. It drives
            // ReplaySpeedChange, which updates the engine and the label created just above.
            ScrollBar sb = new ScrollBar();
            sb.Rectangle.Position = new Vector2(19/20.0f, 0);
            sb.Rectangle.Size = new Vector2(1.0f / 20.0f, 1/1.0f);
            sb.ValueChangeEvent += ReplaySpeedChange;
            sb.Mover.Moveble = false;
            sb.Resizer.Resizeble = false;
            Gui.MainElement.Add(sb);

            // Code 10. Back resets ReplaySpeed to 1 and returns to the results screen that matches
            // RaceMod.
            Game.MenuState = 10;
        }

        /// <summary>
        /// Single full-screen prompt. Clicking it loads a default car and track so a scene exists
        /// behind the menu, then opens the graphics settings.
        /// </summary>
        public void CreateFirstLoadMenu()
        {
            Gui.Reset();

            Button b;
            b = new Button();
            b.Rectangle.Position = new Vector2(0.1f,0.1f);
            b.Rectangle.Size = new Vector2(0.8f,0.8f);
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "First load: Please click here and choose Settings";
            // Loads car 0 and track 0 (size arguments 2, 2), stores the track on Game, and places
            // the car at the start before pointing the camera at it. The flags then show only the
            // car, with no HUD, minimap or track-look camera.
            b.ClickLeftEvent+=delegate(GUIElement _e)
            {
                Game.Car = Engine.LoadCar(0);
                Engine.LoadTrack(0, 2, 2);
                Game.Track = Engine.Track;
                Game.Track.SetCarToStart(Game.Car.Physics, true);
                Engine.LookAtCar = Game.Car;
                Engine.DrawCars = true;
                Engine.UpdateCamera = true;
                Engine.CameraMod = 2;
                Engine.ProjCarSelectMod = false;
                Engine.DrawCarControls = false;
                Engine.DrawCarSpeedTime = false;
                Engine.CameraTrackLook = false;
                Engine.DrawMiniMap = false;
                CreateOptionsGraphycsMenu();
            };
            Gui.MainElement.Add(b);
        }

        /// <summary>
        /// Maps the scrollbar value v to a speed: s = 2(1 − v); above 1 it is stretched to (s −
        /// 1)·10 + 1, and below 0.1 it is clamped to 0.1. For example, v = 0 gives 11x, v = 0.25
        /// gives 6x, v = 0.5 gives 1x, v = 0.75 gives 0.5x, and v = 1 gives 0.1x.
        /// </summary>
        void ReplaySpeedChange(ScrollBar _SB, float _Value)
        {
            _Value = 1.0f - _Value;
            _Value *= 2;
            if (_Value > 1.0f)
            {
                _Value = (_Value - 1.0f) * 10.0f + 1.0f;
            }
            if (_Value < 0.1f)
                _Value = 0.1f;
            Engine.ReplaySpeed =  _Value;
            // ReplaySpeedLable is the label of whichever replay or spectate menu was built last,
            // so this handler needs one of those menus to exist.
            ReplaySpeedLable.Text = _Value + "x";
        }

        //Settings
        public void CreateOptionsGraphycsMenu()
        {
            // Graphics tab of the options screens. The left half has three presets; the right half
            // has individual switches for track quality, reflections, texturing, wheel traces,
            // trees and smoke.
            Gui.Reset();

            Lable l=new Lable();
            l.Text="Graphics";
            l.Rectangle.Position = new Vector2(10.0f / 100, 1.0f / 100);
            Gui.MainElement.Add(l);

            // The same four-button tab bar is rebuilt by each options method. Save & Exit goes
            // through Back, and since every options tab sets code 5, that saves Engine.Options and
            // opens the main menu.
            Button b = new Button();
            b.Rectangle.Position = new Vector2(3.0f/8, 2.5f/ 100);
            b.Rectangle.Size = new Vector2(1.0f/ 8, 10.0f / 100);
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "Grpahycs";
            b.ClickLeftEvent += delegate(GUIElement _e)
            {
                CreateOptionsGraphycsMenu();
            };
            Gui.MainElement.Add(b);

            b = new Button();
            b.Rectangle.Position = new Vector2(5.25f / 10, 2.5f / 100);
            b.Rectangle.Size = new Vector2(1.0f / 8, 10.0f / 100);
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "Interface";
            b.ClickLeftEvent+=delegate(GUIElement _e)
            { 
                CreateOptionsUIMenu();
            };
            Gui.MainElement.Add(b);

            b = new Button();
            b.Rectangle.Position = new Vector2(6.75f / 10, 2.5f / 100);
            b.Rectangle.Size = new Vector2(1.0f / 8, 10.0f / 100);
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "Controls";
            b.ClickLeftEvent += delegate(GUIElement _e)
            {
                CreateOptionsControlsMenu();
            };
            Gui.MainElement.Add(b);

            b = new Button();
            b.Rectangle.Position = new Vector2(8.5f / 10, 2.5f / 100);
            b.Rectangle.Size = new Vector2(1.0f / 8, 10.0f / 100);
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "Save & Exit";
            b.ClickLeftEvent += Back;
            Gui.MainElement.Add(b);

            // Thin line across the screen under the tab bar, then a thin centered vertical line
            // splitting the presets from the advanced switches.
            Image im = new Image();
            im.Texture = Game.Pixel;
            im.Rectangle.Position = new Vector2(0, 15.0f / 100);
            im.Rectangle.Size=new Vector2(1,1.0f/100);
            im.Mover.Moveble = false;
            im.Resizer.Resizeble = false;
            Gui.MainElement.Add(im);

            im = new Image();
            im.Texture = Game.Pixel;
            im.Rectangle.Position = new Vector2(0, 16.0f / 100);
            im.Rectangle.Size = new Vector2(1 / 200.0f, 84.0f / 100.0f);
            im.Rectangle.X.Type = GUIValueTypes.Center;
            im.Mover.Moveble = false;
            im.Resizer.Resizeble = false;
            Gui.MainElement.Add(im);

            GUIElement back = new GUIElement();
            back.Rectangle.Position = new Vector2(0, 16.0f / 100.0f);
            back.Rectangle.Size = new Vector2(0.5f, 84.0f / 100.0f);
            Gui.MainElement.Add(back);

            l = new Lable();
            l.Text = "Simple";
            l.Rectangle.Position = new Vector2(0, 2.5f / 100);
            l.Rectangle.X.Type = GUIValueTypes.Center;
            back.Add(l);

            // Preset buttons apply a whole set of options and rebuild this menu so the checkboxes
            // on the right show the new values.
            b = new Button();
            b.Rectangle.Position = new Vector2(0, 37.5f / 100);
            b.Rectangle.Size = new Vector2(37.5f / 100, 10.0f / 100);
            b.Rectangle.X.Type = GUIValueTypes.Center;
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "Height";
            b.ClickLeftEvent += SetHigh;
            back.Add(b);

            b = new Button();
            b.Rectangle.Position = new Vector2(0, 50.00f / 100);
            b.Rectangle.Size = new Vector2(37.5f / 100, 10.0f / 100);
            b.Rectangle.X.Type = GUIValueTypes.Center;
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "Medium";
            b.ClickLeftEvent += SetMedium;
            back.Add(b);
            
            b = new Button();
            b.Rectangle.Position = new Vector2(0, 62.5f / 100);
            b.Rectangle.Size = new Vector2(37.5f / 100, 10.0f / 100);
            b.Rectangle.X.Type = GUIValueTypes.Center;
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "Low";
            b.ClickLeftEvent += SetLow;
            back.Add(b);

            back = new GUIElement();
            back.Rectangle.Position = new Vector2(0.5f, 16.0f / 100.0f);
            back.Rectangle.Size = new Vector2(0.5f, 84.0f / 100.0f);
            Gui.MainElement.Add(back);

            l = new Lable();
            l.Text = "Advance";
            l.Rectangle.Position = new Vector2(0, 2.5f / 100);
            l.Rectangle.X.Type = GUIValueTypes.Center;
            back.Add(l);

            // Separator stuck under the "Advance" label; the checkboxes that follow are chained
            // under it with pixel gaps, so their order sets the layout.
            im = new Image();
            im.Color = Color.White;
            im.Rectangle.Position = new Vector2(1.0f / 20, 5);
            im.Rectangle.Size = new Vector2(30, 0.3f / 100);
            im.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            im.Rectangle.Y.Units = GUIValueUnits.Pixel;
            im.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            back.Add(im);

            l = new Lable();
            l.Text = "  Track quality";
            l.Rectangle.Position = new Vector2(10.0f / 100, 10.0f / 100);
            back.Add(l);

            // Three checkboxes act like a radio group for TrackQualityLavel with the values 1, 2
            // and 4. Each is checked only when the stored level matches.
            CheckBox checkbox = new CheckBox();
            checkbox.Text = "Heiht          ";
            checkbox.Rectangle.Position = new Vector2(20.0f / 100, 5);
            checkbox.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            checkbox.Rectangle.Y.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            checkbox.Rectangle.Width.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.Height.Units = GUIValueUnits.Pixel;
            checkbox.Checked = Engine.Options.TrackQualityLavel == 1;
            checkbox.CheckedChangeEvent += TrackQualityHighChange;
            checkbox.Mover.Moveble = false;
            back.Add(checkbox);

            checkbox = new CheckBox();
            checkbox.Text = "Medium         ";
            checkbox.Rectangle.Position = new Vector2(20.0f / 100, 5);
            checkbox.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            checkbox.Rectangle.Y.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            checkbox.Rectangle.Width.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.Height.Units = GUIValueUnits.Pixel;
            checkbox.Checked = Engine.Options.TrackQualityLavel == 2;
            checkbox.CheckedChangeEvent += TrackQualityMediumChange;
            checkbox.Mover.Moveble = false;
            back.Add(checkbox);

            checkbox = new CheckBox();
            checkbox.Text = "Low            ";
            checkbox.Rectangle.Position = new Vector2(20.0f / 100, 5);
            checkbox.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            checkbox.Rectangle.Y.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            checkbox.Rectangle.Width.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.Height.Units = GUIValueUnits.Pixel;
            checkbox.Checked = Engine.Options.TrackQualityLavel == 4;
            checkbox.CheckedChangeEvent += TrackQualityLowChange;
            checkbox.Mover.Moveble = false;
            back.Add(checkbox);

            im = new Image();
            im.Color = Color.White;
            im.Rectangle.Position = new Vector2(1.0f / 20, 10);
            im.Rectangle.Size = new Vector2(3, 0.3f / 100);
            im.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            im.Rectangle.Y.Units = GUIValueUnits.Pixel;
            im.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            back.Add(im);

            checkbox = new CheckBox();
            checkbox.Text = "Reflections    ";
            checkbox.Rectangle.Position = new Vector2(10.0f / 100, 5);
            checkbox.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            checkbox.Rectangle.Y.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            checkbox.Rectangle.Width.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.Height.Units = GUIValueUnits.Pixel;
            checkbox.Checked = Engine.Options.Reflections;
            checkbox.CheckedChangeEvent += ReflectionsChange;
            checkbox.Mover.Moveble = false;
            back.Add(checkbox);

            checkbox = new CheckBox();
            // Indented to 20% under Reflections, like the quality levels under their heading, so
            // it reads as a sub-option.
            checkbox.Text = "On the car      ";
            checkbox.Rectangle.Position = new Vector2(20.0f / 100, 10);
            checkbox.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            checkbox.Rectangle.Y.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            checkbox.Rectangle.Width.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.Height.Units = GUIValueUnits.Pixel;
            checkbox.Checked = Engine.Options.ReflectionsCars;
            checkbox.CheckedChangeEvent+=delegate(CheckBox _CB,bool _Value)
            {
                Engine.Options.ReflectionsCars = _Value;
            };
            checkbox.Mover.Moveble = false;
            back.Add(checkbox);

            checkbox = new CheckBox();
            checkbox.Text = "On the water    ";
            checkbox.Rectangle.Position = new Vector2(20.0f / 100, 5);
            checkbox.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            checkbox.Rectangle.Y.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            checkbox.Rectangle.Width.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.Height.Units = GUIValueUnits.Pixel;
            checkbox.Checked = Engine.Options.ReflectionsTrack;
            checkbox.CheckedChangeEvent += delegate(CheckBox _CB, bool _Value)
            {
                Engine.Options.ReflectionsTrack = _Value;
            };
            checkbox.Mover.Moveble = false;
            back.Add(checkbox);

            checkbox = new CheckBox();
            checkbox.Text = "More reflections";
            checkbox.Rectangle.Position = new Vector2(20.0f / 100, 10);
            checkbox.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            checkbox.Rectangle.Y.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            checkbox.Rectangle.Width.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.Height.Units = GUIValueUnits.Pixel;
            checkbox.Checked = Engine.Options.ReflectionsBigScreen;
            checkbox.CheckedChangeEvent+=delegate(CheckBox _CB,bool _Value){
                Engine.Options.ReflectionsBigScreen = _Value;
            };
            checkbox.Mover.Moveble = false;
            back.Add(checkbox);

            im = new Image();
            im.Color = Color.White;
            im.Rectangle.Position = new Vector2(1.0f / 20, 10);
            im.Rectangle.Size = new Vector2(2, 0.3f / 100);
            im.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            im.Rectangle.Y.Units = GUIValueUnits.Pixel;
            im.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            back.Add(im);

            checkbox = new CheckBox();
            checkbox.Text = "Map texturing  ";
            checkbox.Rectangle.Position = new Vector2(10.0f / 100, 5);
            checkbox.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            checkbox.Rectangle.Y.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            checkbox.Rectangle.Width.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.Height.Units = GUIValueUnits.Pixel;
            checkbox.Checked = Engine.Options.MapTexturing;
            checkbox.CheckedChangeEvent += MapTexturingChange;
            checkbox.Mover.Moveble = false;
            back.Add(checkbox);

            checkbox = new CheckBox();
            checkbox.Text = "Wheels trace   ";
            checkbox.Rectangle.Position = new Vector2(10.0f / 100, 5);
            checkbox.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            checkbox.Rectangle.Y.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            checkbox.Rectangle.Width.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.Height.Units = GUIValueUnits.Pixel;
            checkbox.Checked = Engine.Options.DrawWheelsTrace;
            checkbox.CheckedChangeEvent+=WheelsTraceChange;
            checkbox.Mover.Moveble = false;
            back.Add(checkbox);

            checkbox = new CheckBox();
            checkbox.Text = "Draw trees     ";
            checkbox.Rectangle.Position = new Vector2(10.0f / 100, 5);
            checkbox.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            checkbox.Rectangle.Y.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            checkbox.Rectangle.Width.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.Height.Units = GUIValueUnits.Pixel;
            checkbox.Checked = Engine.Options.MapObjects;
            checkbox.CheckedChangeEvent += MapObjectsChange;
            checkbox.Mover.Moveble = false;
            back.Add(checkbox);

            checkbox = new CheckBox();
            checkbox.Text = "Draw smoke     ";
            checkbox.Rectangle.Position = new Vector2(10.0f / 100, 5);
            checkbox.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            checkbox.Rectangle.Y.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            checkbox.Rectangle.Width.Units = GUIValueUnits.Pixel;
            checkbox.Rectangle.Height.Units = GUIValueUnits.Pixel;
            checkbox.Checked = Engine.Options.Particles;
            checkbox.CheckedChangeEvent += ParticlesChange;
            checkbox.Mover.Moveble = false;
            back.Add(checkbox);

            // Code 5 is shared by all three options tabs, so Back saves and leaves from any of
            // them.
            Game.MenuState = 5;
        }

        /// <summary>
        /// The plain checkbox handlers below write the new value straight into Engine.Options
        /// without rebuilding, since each checkbox already shows its own state. Back writes the
        /// values out through Engine.Options.Save when leaving code 5.
        /// </summary>
        void ReflectionsChange(CheckBox _CB,bool _C)
        {
            Engine.Options.Reflections = _C;
        }

        void MapTexturingChange(CheckBox _CB, bool _C)
        {
            Engine.Options.MapTexturing = _C;
        }

        /// <summary>
        /// Sets the level only when checked, then always rebuilds so exactly one quality box shows
        /// as checked. Unchecking the active box leaves the level unchanged, and the rebuilt menu
        /// shows it checked again.
        /// </summary>
        void TrackQualityHighChange(CheckBox _CB, bool _C)
        {
            if (_C)
            {
                Engine.Options.TrackQualityLavel = 1;
            }

            CreateOptionsGraphycsMenu();
        }

        void TrackQualityMediumChange(CheckBox _CB, bool _C)
        {
            if (_C)
            {
                Engine.Options.TrackQualityLavel = 2;
            }

            CreateOptionsGraphycsMenu();
        }

        void TrackQualityLowChange(CheckBox _CB, bool _C)
        {
            if (_C)
            {
                Engine.Options.TrackQualityLavel = 4;
            }

            CreateOptionsGraphycsMenu();
        }

        void WheelsTraceChange(CheckBox _CB, bool _C)
        {
            Engine.Options.DrawWheelsTrace = _C;
        }

        void MapObjectsChange(CheckBox _CB, bool _C)
        {
            Engine.Options.MapObjects = _C;
        }

        void ParticlesChange(CheckBox _CB, bool _C)
        {
            Engine.Options.Particles = _C;
        }

        /// <summary>
        /// Low preset: quality level 4 and every effect off. Each preset, High included, turns
        /// DrawWheelsTrace off; the rebuild then shows the new settings in the checkboxes.
        /// </summary>
        void SetLow(GUIElement _Element)
        {
            Engine.Options.TrackQualityLavel= 4;
            Engine.Options.MapObjects = false;
            Engine.Options.Particles = false;
            Engine.Options.DrawWheelsTrace = false;
            Engine.Options.MapTexturing = false;
            Engine.Options.Reflections = false;
            CreateOptionsGraphycsMenu();
        }

        /// <summary>
        /// Medium preset: level 2 with trees and map texturing on, and smoke, wheel traces and
        /// reflections off.
        /// </summary>
        void SetMedium(GUIElement _Element)
        {
            Engine.Options.TrackQualityLavel = 2;
            Engine.Options.MapObjects = true;
            Engine.Options.Particles = false;
            Engine.Options.DrawWheelsTrace = false;
            Engine.Options.MapTexturing = true;
            Engine.Options.Reflections = false;
            CreateOptionsGraphycsMenu();
        }

        /// <summary>
        /// High preset: level 1 with trees, smoke, texturing and reflections on, and wheel traces
        /// off.
        /// </summary>
        void SetHigh(GUIElement _Element)
        {
            Engine.Options.TrackQualityLavel = 1;
            Engine.Options.MapObjects = true;
            Engine.Options.Particles = true;
            Engine.Options.DrawWheelsTrace = false;
            Engine.Options.MapTexturing = true;
            Engine.Options.Reflections = true;
            CreateOptionsGraphycsMenu();
        }

        /// <summary>
        /// Interface tab: the shared tab bar, a line, and three checkboxes for the minimap,
        /// on-screen car controls and in-race menu buttons.
        /// </summary>
        public void CreateOptionsUIMenu()
        {
            Gui.Reset();
            Lable l = new Lable();
            l.Text = "Interface";
            l.Rectangle.Position = new Vector2(10.0f / 100, 1.0f / 100);
            Gui.MainElement.Add(l);

            Button b = new Button();
            b.Rectangle.Position = new Vector2(3.0f / 8, 2.5f / 100);
            b.Rectangle.Size = new Vector2(1.0f / 8, 10.0f / 100);
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "Grpahycs";
            b.ClickLeftEvent += delegate(GUIElement _e)
            {
                CreateOptionsGraphycsMenu();
            };
            Gui.MainElement.Add(b);

            b = new Button();
            b.Rectangle.Position = new Vector2(5.25f / 10, 2.5f / 100);
            b.Rectangle.Size = new Vector2(1.0f / 8, 10.0f / 100);
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "Interface";
            b.ClickLeftEvent += delegate(GUIElement _e)
            {
                CreateOptionsUIMenu();
            };
            Gui.MainElement.Add(b);

            b = new Button();
            b.Rectangle.Position = new Vector2(6.75f / 10, 2.5f / 100);
            b.Rectangle.Size = new Vector2(1.0f / 8, 10.0f / 100);
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "Controls";
            b.ClickLeftEvent += delegate(GUIElement _e)
            {
                CreateOptionsControlsMenu();
            };
            Gui.MainElement.Add(b);

            b = new Button();
            b.Rectangle.Position = new Vector2(8.5f / 10, 2.5f / 100);
            b.Rectangle.Size = new Vector2(1.0f / 8, 10.0f / 100);
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "Save & Exit";
            b.ClickLeftEvent += Back;
            Gui.MainElement.Add(b);

            Image im = new Image();
            im.Texture = Game.Pixel;
            im.Rectangle.Position = new Vector2(0, 15.0f / 100);
            im.Rectangle.Size = new Vector2(1, 1.0f / 100);
            im.Mover.Moveble = false;
            im.Resizer.Resizeble = false;
            Gui.MainElement.Add(im);


            GUIElement back = new GUIElement();
            back.Rectangle.Position = new Vector2(0, 16.0f / 100.0f);
            back.Rectangle.Size = new Vector2(1.0f, 84.0f / 100.0f);
            Gui.MainElement.Add(back);

            // Unlike the graphics tab, these boxes use fixed fractional positions rather than a
            // chain of pixel gaps.
            CheckBox checkbox = new CheckBox();
            checkbox.Text = "Draw minimap      ";
            checkbox.Rectangle.Position = new Vector2(10.0f / 100, 10.0f / 100);
            checkbox.Checked = Engine.Options.DrawMiniMap;
            checkbox.CheckedChangeEvent += MiniMapChange;
            checkbox.Mover.Moveble = false;
            back.Add(checkbox);

            checkbox = new CheckBox();
            checkbox.Text = "Draw car controls ";
            checkbox.Rectangle.Position = new Vector2(10.0f / 100, 20.0f / 100);
            checkbox.Checked = Engine.Options.DrawCarControls;
            checkbox.CheckedChangeEvent += CarControlsChange;
            checkbox.Mover.Moveble = false;
            back.Add(checkbox);

            // Read by CreateRaceMenu, which hides its Back and Restart buttons when this option is
            // off.
            checkbox = new CheckBox();
            checkbox.Text = "Draw menu buttons ";
            checkbox.Rectangle.Position = new Vector2(10.0f / 100, 30.0f / 100);
            checkbox.Checked = Engine.Options.DrawMenuButtons;
            checkbox.CheckedChangeEvent += MenuButtonsChange;
            checkbox.Mover.Moveble = false;
            back.Add(checkbox);

            // Code 5 again, so Save & Exit saves settings from this tab too.
            Game.MenuState = 5;
        }

        void MiniMapChange(CheckBox _CB, bool _C)
        {
            Engine.Options.DrawMiniMap = _C;
        }

        void CarInfoChange(CheckBox _CB, bool _C)
        {
            Engine.Options.DrawCarInfo = _C;
        }

        void CarControlsChange(CheckBox _CB, bool _C)
        {
            Engine.Options.DrawCarControls = _C;
        }

        void MenuButtonsChange(CheckBox _CB, bool _C)
        {
            Engine.Options.DrawMenuButtons = _C;
        }
        
        /// <summary>
        /// Controls tab. The left half has the accelerometer switch, two steering sliders and a
        /// preview container; the right half has eight radio buttons that choose the control
        /// layout.
        /// </summary>
        public void CreateOptionsControlsMenu()
        {
            Gui.Reset();
            
            Lable l = new Lable();
            l.Text = "Controls";
            l.Rectangle.Position = new Vector2(10.0f / 100, 1.0f / 100);
            Gui.MainElement.Add(l);

            Button b = new Button();
            b.Rectangle.Position = new Vector2(3.0f / 8, 2.5f / 100);
            b.Rectangle.Size = new Vector2(1.0f / 8, 10.0f / 100);
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "Grpahycs";
            b.ClickLeftEvent += delegate(GUIElement _e)
            { 
                CreateOptionsGraphycsMenu(); 
            };
            Gui.MainElement.Add(b);

            b = new Button();
            b.Rectangle.Position = new Vector2(5.25f / 10, 2.5f / 100);
            b.Rectangle.Size = new Vector2(1.0f / 8, 10.0f / 100);
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "Interface";
            b.ClickLeftEvent += delegate(GUIElement _e)
            {
                CreateOptionsUIMenu();
            };
            Gui.MainElement.Add(b);

            b = new Button();
            b.Rectangle.Position = new Vector2(6.75f / 10, 2.5f / 100);
            b.Rectangle.Size = new Vector2(1.0f / 8, 10.0f / 100);
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "Controls";
            b.ClickLeftEvent += delegate(GUIElement _e)
            {
                CreateOptionsControlsMenu();
            };
            Gui.MainElement.Add(b);

            b = new Button();
            b.Rectangle.Position = new Vector2(8.5f / 10, 2.5f / 100);
            b.Rectangle.Size = new Vector2(1.0f / 8, 10.0f / 100);
            b.Resizer.Resizeble = false;
            b.Mover.Moveble = false;
            b.Text = "Save & Exit";
            b.ClickLeftEvent += Back;
            Gui.MainElement.Add(b);

            Image im = new Image();
            im.Texture = Game.Pixel;
            im.Rectangle.Position = new Vector2(0, 15.0f / 100);
            im.Rectangle.Size = new Vector2(1, 1.0f / 100);
            im.Mover.Moveble = false;
            im.Resizer.Resizeble = false;
            Gui.MainElement.Add(im);

            // Vertical divider at the middle of the screen, between the steering settings and the
            // layout options.
            im = new Image();
            im.Texture = Game.Pixel;
            im.Rectangle.Position = new Vector2(0.5f, 15.0f / 100);
            im.Rectangle.Size = new Vector2(1/200.0f, 85.0f / 100.0f);
            im.Mover.Moveble = false;
            im.Resizer.Resizeble = false;
            Gui.MainElement.Add(im);

            GUIElement back = new GUIElement();
            back.Rectangle.Position = new Vector2(0, 16.0f / 100.0f);
            back.Rectangle.Size = new Vector2(0.5f, 84.0f / 100.0f);
            Gui.MainElement.Add(back);


            CheckBox checkbox = new CheckBox();
            checkbox.Text = "Accelerometer     ";
            checkbox.Rectangle.Position = new Vector2(10.0f / 100, 10.0f / 100);
            checkbox.Checked=Engine.Options.Accelerometer;
            checkbox.CheckedChangeEvent+=AccelerometerChange;
            checkbox.Mover.Moveble = false;
            back.Add(checkbox);

            // Placeholder text. The handler call a few lines down rewrites it with the stored
            // value, which needs this field to be assigned first.
            l = new Lable();
            l.Text = "Steering wheel order = 2";
            l.Rectangle.Position = new Vector2(10.0f / 100, 20.0f / 100);
            back.Add(l);
            SteeringWheelOrder = l;

            ScrollBar sb = new ScrollBar();
            sb.Rectangle.Position = new Vector2(10.0f / 100, 27.0f / 100);
            sb.Rectangle.Size = new Vector2(7.0f / 10, 10.0f / 100);
            // Stored order is divided by 5 to fill the slider, and the handler multiplies by 5
            // again. An order of 2 shows as 0.4 and maps back to 2.
            sb.Value=Engine.Options.WheelOrder/5.0f;
            sb.ValueChangeEvent+=SteeringWheelOrderChange;
            sb.Mover.Moveble = false;
            sb.Resizer.Resizeble = false;
            sb.Horizontal = true;
            // Called directly so the label and option match the stored value as soon as the menu
            // opens, without waiting for the slider to move.
            SteeringWheelOrderChange(sb, sb.Value);
            back.Add(sb);

            l = new Lable();
            l.Text = "Multipler = 1";
            l.Rectangle.Position = new Vector2(10.0f / 100, 40.0f / 100);
            back.Add(l);
            SteeringWheelMultipler = l;

            sb = new ScrollBar();
            sb.Rectangle.Position = new Vector2(10.0f / 100, 47.0f / 100);
            sb.Rectangle.Size = new Vector2(7.0f / 10, 10.0f / 100);
            // Same round trip with a factor of 3. A multiplier of 1.5 becomes 0.5 on the slider
            // and 1.5 again in the handler.
            sb.Value=Engine.Options.WheelMultipler/ 3.0f;
            sb.ValueChangeEvent+=SteeringWheelMultiplerChange;
            sb.Mover.Moveble = false;
            sb.Resizer.Resizeble = false;
            sb.Horizontal = true;
            SteeringWheelMultiplerChange(sb, sb.Value);
            back.Add(sb);

            // Half-wide, quarter-high box centered in the left half and shifted down, stored in
            // the public WheelScreen field.
            WheelScreen = new GUIElement();
            WheelScreen.Rectangle.Position = new Vector2(0, 25.0f / 100);
            WheelScreen.Rectangle.X.Type = GUIValueTypes.Center;
            WheelScreen.Rectangle.Y.Type = GUIValueTypes.Center;
            WheelScreen.Rectangle.Size = new Vector2(1.0f / 2, 1.0f / 4);
            back.Add(WheelScreen);

            Image rectangle = new Image();
            WheelScreen.Add(rectangle);

            // Three groups of 100 dots, each dot 3×3 pixels: the first group black, the other two
            // red. The initial White is always replaced. No positions are given to the dots here.
            for (int j = 0; j < 3; j++)
            {
                GUIElement circle = new GUIElement();
                WheelScreen.Add(circle);

                for (int i = 0; i < 100; i++)
                {
                    Color c = Color.White;
                    if (j == 0)
                        c = Color.Black;
                    else
                        c = Color.Red;

                    rectangle = new Image();
                    rectangle.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
                    rectangle.Rectangle.Width.Units = GUIValueUnits.Pixel;
                    rectangle.Rectangle.Height.Units = GUIValueUnits.Pixel;
                    rectangle.Rectangle.Size = new Vector2(3, 3);
                    rectangle.Color = c;

                    circle.Add(rectangle);
                }
            }

            back = new GUIElement();
            back.Rectangle.Position = new Vector2(0.5f, 16.0f / 100.0f);
            back.Rectangle.Size = new Vector2(0.5f, 84.0f / 100.0f);
            Gui.MainElement.Add(back);

            l = new Lable();
            l.Text = "Control positions";
            l.Rectangle.Position = new Vector2(10.0f / 100, 5.0f / 100);
            back.Add(l);

            // Layout choices for ContolMetod 0 to 7. The pixel gaps alternate 8, 5, 10, 5, 10, 5,
            // 10, 5, so the eight options appear in pairs.
            RadioButton rb;

            rb = new RadioButton();
            rb.Rectangle.Position = new Vector2(11.0f / 100, 8);
            rb.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            rb.Rectangle.Y.Units = GUIValueUnits.Pixel;
            rb.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            rb.Text = "Gas - left, Wheel - right ";
            // The handler ignores the new checked value and stores this layout's code whenever its
            // event fires.
            rb.CheckedChangeEvent += delegate(RadioButton _rb, bool _v)
            {
                  Engine.Options.ContolMetod = 0;
            };
            // Only the box matching the stored layout is checked at build time. If setting Checked
            // raises the event, the handler just stores the same code again.
            if (Engine.Options.ContolMetod == 0)
                rb.Checked = true;
            back.Add(rb);

            rb = new RadioButton();
            rb.Rectangle.Position = new Vector2(11.0f / 100, 5);
            rb.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            rb.Rectangle.Y.Units = GUIValueUnits.Pixel;
            rb.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            rb.Text = "Gas - right, Wheel - left ";
            rb.CheckedChangeEvent += delegate(RadioButton _rb, bool _v)
            {
                Engine.Options.ContolMetod = 1;
            };
            if (Engine.Options.ContolMetod == 1)
                rb.Checked = true;
            back.Add(rb);

            rb = new RadioButton();
            rb.Rectangle.Position = new Vector2(11.0f / 100, 10);
            rb.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            rb.Rectangle.Y.Units = GUIValueUnits.Pixel;
            rb.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            rb.Text = "Gas, Wheel - right        ";
            rb.CheckedChangeEvent += delegate(RadioButton _rb, bool _v)
            {
                Engine.Options.ContolMetod = 2;
            };
            if (Engine.Options.ContolMetod == 2)
                rb.Checked = true;
            back.Add(rb);

            rb = new RadioButton();
            rb.Rectangle.Position = new Vector2(11.0f / 100, 5);
            rb.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            rb.Rectangle.Y.Units = GUIValueUnits.Pixel;
            rb.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            rb.Text = "Gas, Wheel - left         ";
            rb.CheckedChangeEvent += delegate(RadioButton _rb, bool _v)
            {
                Engine.Options.ContolMetod = 3;
            };
            if (Engine.Options.ContolMetod == 3)
                rb.Checked = true;
            back.Add(rb);

            rb = new RadioButton();
            rb.Rectangle.Position = new Vector2(11.0f / 100, 10);
            rb.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            rb.Rectangle.Y.Units = GUIValueUnits.Pixel;
            rb.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            rb.Text = "Gas - right, Brake - left ";
            rb.CheckedChangeEvent += delegate(RadioButton _rb, bool _v)
            {
                Engine.Options.ContolMetod = 4;
            };
            if (Engine.Options.ContolMetod == 4)
                rb.Checked = true;
            back.Add(rb);

            rb = new RadioButton();
            rb.Rectangle.Position = new Vector2(11.0f / 100, 5);
            rb.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            rb.Rectangle.Y.Units = GUIValueUnits.Pixel;
            rb.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            rb.Text = "Gas - left, Brake - right ";
            rb.CheckedChangeEvent += delegate(RadioButton _rb, bool _v)
            {
                Engine.Options.ContolMetod = 5;
            };
            if (Engine.Options.ContolMetod == 5)
                rb.Checked = true;
            back.Add(rb);

            rb = new RadioButton();
            rb.Rectangle.Position = new Vector2(11.0f / 100, 10);
            rb.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            rb.Rectangle.Y.Units = GUIValueUnits.Pixel;
            rb.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            rb.Text = "Gas, Brake - right        ";
            rb.CheckedChangeEvent += delegate(RadioButton _rb, bool _v)
            {
                Engine.Options.ContolMetod = 6;
            };
            if (Engine.Options.ContolMetod == 6)
                rb.Checked = true;
            back.Add(rb);

            rb = new RadioButton();
            rb.Rectangle.Position = new Vector2(11.0f / 100, 5);
            rb.Rectangle.Y.Type = GUIValueTypes.AfterEnd;
            rb.Rectangle.Y.Units = GUIValueUnits.Pixel;
            rb.Rectangle.StickVertical = back.Elements[back.Elements.Count - 1];
            rb.Text = "Gas, Brake - left         ";
            rb.CheckedChangeEvent += delegate(RadioButton _rb, bool _v)
            {
                Engine.Options.ContolMetod = 7;
            };
            if (Engine.Options.ContolMetod == 7)
                rb.Checked = true;
            back.Add(rb);

            Game.MenuState = 5;
        }

        /// <summary>
        /// Accelerometer switch, written straight to the options like the other checkbox handlers.
        /// </summary>
        void AccelerometerChange(CheckBox _CB, bool _C)
        {
            Engine.Options.Accelerometer = _C;
        }

        /// <summary>
        /// The slider value is scaled by 5 before it is stored and shown. A slider at 0.6 sets
        /// WheelOrder to 3 and the label to "Steering wheel order = 3".
        /// </summary>
        void SteeringWheelOrderChange(ScrollBar _SB, float _Value)
        {
            _Value *= 5;
            
            Engine.Options.WheelOrder = _Value;
            SteeringWheelOrder.Text = "Steering wheel order = " + _Value;
        }

        /// <summary>
        /// Scaled by 3, so a slider at 1 stores and shows a multiplier of 3.
        /// </summary>
        void SteeringWheelMultiplerChange(ScrollBar _SB, float _Value)
        {
            _Value *= 3;
            Engine.Options.WheelMultipler = _Value;
            SteeringWheelMultipler.Text = "Multipler = " + _Value;
        }

        //navigations
        public void Back()
        {
            // Overload for callers without a GUI element; it passes null, which the handler below
            // never reads.
            Back(null);
        }

        /// <summary>
        /// Central back navigation. It picks the previous screen from the code stored by the last
        /// Create method, so each new screen code needs a case here or Back does nothing for it.
        /// </summary>
        public void Back(GUIElement _Element)
        {
            switch (Game.MenuState)
            {
                // 12 (lite notice) goes to the main menu, and 11 (all challenges done) goes to the
                // challenge results.
                case 12: CreateMainMenu();  break;
                case 11: CreateRaceEndChallengeMenu(); break;
                // Leaving the replay resets playback to normal speed, then returns to the results
                // screen for the current RaceMod.
                case 10: Engine.ReplaySpeed = 1;
                    if (Game.RaceMod == 1)
                        CreateRaceEndChallengeMenu();
                    else
                        CreateRaceEndTimeTrialMenu();
                    break;
                
                case 7: CreateChallengeMenu(); break;
                case 6: CreateMainMenu(); break;
                // Every options tab uses 5; leaving saves Engine.Options before the main menu is
                // built.
                case 5: Engine.Options.Save(); CreateMainMenu(); break;
                // Leaving a race returns to the challenge preview in challenge mode; otherwise it
                // hands off to Game.CarSelectChangeCar.
                case 3:
                    if (Game.RaceMod == 1)
                        CreateSelectChallengeMenu();
                    else
                        Game.CarSelectChangeCar();
                    break;
                case 2: CreateSelectMapMenu(); break;
                case 1: CreateMainMenu(); break;

                case 13: CreateSelectChallengeMenu(); break;

                // Codes 4, 8 and 9 have no back target; their screens are left through their own
                // buttons.
                case 4:
                case 8:
                case 9: break;


                default: break;
            }
            
        }

        /// <summary>
        /// Challenge mode is code 1 for RaceMod, which StartRace, Back and the replay and spectate
        /// selectors all check.
        /// </summary>
        public void EnterChallengeMod(GUIElement _Element)
        {
            Game.RaceMod = 1;
            CreateChallengeMenu();
        }

        /// <summary>
        /// Single race is RaceMod 2; it opens track selection first, and car selection follows from
        /// there.
        /// </summary>
        public void EnterSingleRaceMod(GUIElement _Element)
        {
            Game.RaceMod = 2;
            CreateSelectMapMenu();
        }

        /// <summary>
        /// Starts or restarts a race. Game.RaceStart runs first, then the camera is set to the
        /// player's car, a new RaceManager is created for the current mode with Game.RaceEnd as its
        /// end handler, and the in-race overlay is built last.
        /// </summary>
        public void StartRace(GUIElement _Element)
        {
            Game.RaceStart();
            Engine.LookAtCar = Game.Car;

            if (Game.RaceMod == 1)
            {
                // Challenge races take their laps and direction flag from the selected challenge,
                // and the online nickname is copied onto the car.
                Engine.RaceManager = new RaceManager(Game.Car, Game.Challenges.LChallenges[Game.SelectChallenge].Laps, Game.Challenges.LChallenges[Game.SelectChallenge].Forward, Engine);
                Engine.RaceManager.RaceEnd += Game.RaceEnd;
                Game.Car.State.PlayerName = Game.Online.PlayerName;
            }
            if (Game.RaceMod == 2)
            {
                // Single races take laps from the track's state and always pass true for the
                // direction flag. With a RaceMod other than 1 or 2, no manager is created here.
                Engine.RaceManager = new RaceManager(Game.Car, Engine.Tracks.TracksState[Game.SelectTrack].Laps, true, Engine);
                Engine.RaceManager.RaceEnd += Game.RaceEnd;
            }



            // The overlay is built after the manager exists, and its Restart button calls this
            // method again.
            CreateRaceMenu();
        }

        void TractionControlChange(GUI.CheckBox _cb, bool _chaked)
        {
            Game.Car.Physics.TractionControl = _chaked;
            Engine.Options.TractionControl = _chaked;
        }
    }
}
