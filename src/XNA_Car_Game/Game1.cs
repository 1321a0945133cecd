/*
 * Runs an Android car racing game: the constructor and LoadContent build the graphics objects, the
 * engine, the on-screen controls and the GUI, then pick the first screen. Screens are GameMode
 * objects held in CurrentGameMode. Each Create method builds one, stores it and wires its events
 * to the Create method of the next screen, so navigation is a chain of event handlers that pass
 * the selected challenge along. Public callbacks driven by MenuOptions also switch menus through
 * the MenuState number. Each frame, Update reads keys and touch, drives the player's car, polls
 * replay downloads and updates the engine and mode; Draw renders the world, overlays, GUI and then
 * the mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

using GUI;
using Race_Android_Debag_Version;

namespace XNA_Car_Game
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        SpriteFont spriteFont;

        /// <summary>
        /// Effect used in Draw for the autopilot Bezier curve and the trajectory lines; its view
        /// and projection are copied from the engine camera just before drawing.
        /// </summary>
        BasicEffect BasicEffect;

        public Car_Engine.Track Track;
        public Car_Engine.Car Car;
        public Car_Engine.CarControls Controls;
        /// <summary>
        /// Holds money and the unlocked cars, maps and challenges; it is loaded in LoadContent and
        /// written back by GameState.Save at the end of RaceEnd.
        /// </summary>
        public Car_Engine.GameState GameState = new Car_Engine.GameState();
        public Car_Engine.Challenges Challenges = new Car_Engine.Challenges();

        /// <summary>
        /// Indexes into Engine.Tracks, Engine.Cars and Challenges.LChallenges; the plus and minus
        /// handlers wrap them so they stay in range.
        /// </summary>
        public int SelectTrack;
        public int SelectCar;
        public int SelectChallenge;

        /// <summary>
        /// Value 1 selects the challenge branch of RaceEnd and is required by LoadReplayFromServer;
        /// value 2 selects the time-trial branch and the lock check in MapSelectChangeTrack.
        /// </summary>
        public int RaceMod;

        GUI.GUI Gui;

        /// <summary>
        /// Кнопка выбора
        /// </summary>
        public Button ButtonSelect;
        /// <summary>
        /// Кнопка покупки
        /// </summary>
        public Button ButtonBuyCar;

        MenuOptions MenuOptions;

        /// <summary>
        /// Number of the legacy menu screen. The callbacks below set 0 for the main menu, 1 for map
        /// select, 2 for car select, 4 after a time-trial result and 5 for options; Update and Draw
        /// also test 3, 7, 10 and 13.
        /// </summary>
        public int MenuState;

        public bool ControlsMouse = true;

        public int Gear;

        Car_Engine.EngineMain Engine;

        /// <summary>
        /// Results of the last race, filled by RaceEnd for the result menus; Prize is the change in
        /// money across GameState.NewLapTime.
        /// </summary>
        public float RaceTime;
        public int RacePlace;
        public int Prize;
        public bool ChallengeComplite;
        public float ChallengeTargetTime;

        Texture2D Results, MainMenuTexture;

        /// <summary>
        /// True only when the challenge just finished unlocked a track that was not yet in
        /// GameState.MapOpen.
        /// </summary>
        public bool NewMapOpen;

        public Texture2D Pixel;

        /// <summary>
        /// Whenever Autopilot has points, Draw renders the Bezier segment at
        /// Autopilot.CurrentPoint.
        /// </summary>
        public Car_Engine.Autopilot Autopilot = new Car_Engine.Autopilot();
        public Car_Engine.Autopilot BestAutopilot = new Car_Engine.Autopilot();

        public float AutopilotTime = float.MaxValue;
        public float AutopilotTargetTime = 100;


        /// <summary>
        /// Левая кнопка управления
        /// </summary>
        public Button ControlBLeft;
        /// <summary>
        /// Правая кнопка управления
        /// </summary>
        public Button ControlBRight;
        /// <summary>
        /// Кнопка газа
        /// </summary>
        public Button ControlBGas;
        /// <summary>
        /// Кнопка тормоза
        /// </summary>
        public Button ControlBBrake;

        public Car_Engine.AutopilotEducation AutopilotEducation;

        /// <summary>
        /// Smoothed frames per second, updated in Update and printed on the options screen
        /// (MenuState 5).
        /// </summary>
        public float Fps = 0;

        private Random Rnd = new Random();

        /// <summary>
        /// Информация о профиле игрока
        /// </summary>
        PlayerProfile Player = new PlayerProfile();

        /// <summary>
        /// Настройки он-лайн игры
        /// </summary>
        public OnlineOptions Online = new OnlineOptions();

        /// <summary>
        /// Base address for exchanging replays; the challenge index and action are appended to it,
        /// giving paths such as Challenge3/AddReplay/ and Challenge3/GetReplay/.
        /// </summary>
        private string ServerUrl = "http://203.0.113.10:81/";

        /// <summary>
        /// The active screen. Update and Draw forward to it, and the Create methods change screens
        /// by replacing it.
        /// </summary>
        private GameMode CurrentGameMode;

        public Microsoft.Xna.Framework.AndroidGameActivity Activity2;

        /// <summary>
        /// Full screen with a variable time step and no vertical sync, so Update and Draw run as
        /// often as the device allows and the frame rate measured in Update is not capped.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            graphics.IsFullScreen = true;
            IsFixedTimeStep = false;
            graphics.SynchronizeWithVerticalRetrace = false;
            IsMouseVisible = true;
        }



        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Загрузка GUI
        /// </summary>
        private void LoadGui()
        {
            Gui = new GUI.GUI(GraphicsDevice, spriteBatch);
            Gui.Style.Button = Content.Load<Texture2D>("GUI\\Button");
            Gui.Style.Frame = Content.Load<Texture2D>("GUI\\Frame");
            Gui.Style.Form = Content.Load<Texture2D>("GUI\\Form");
            Gui.Style.TextBox = Content.Load<Texture2D>("GUI\\TextBox");
            Gui.Style.CheckBox = Content.Load<Texture2D>("GUI\\CheckBox");
            // The Pixel style reuses the Wheel texture, the same one LoadContent keeps in the
            // Pixel field.
            Gui.Style.Pixel = Content.Load<Texture2D>("Wheel");
            Gui.Style.Font = Content.Load<SpriteFont>("spriteFont1");

            // MenuOptions receives this game and the engine, so LoadGui has to run after Engine is
            // created in LoadContent.
            MenuOptions = new MenuOptions(this, Engine, Gui);
            MenuOptions.CreateMainMenu();
        }

        private void CreatePerformanceTestMode()
        {
            // Hides the banner while the test runs; confirming the test returns to the main menu.
            AdsManager.Hidebanner();
            var pt = new PerformanceTest(Engine, Gui);
            CurrentGameMode = pt;
            pt.OkEvent += (_O, _E) => CreateMainMenuMode();
        }

        /// <summary>
        /// Entry screen: Game leads to challenge selection, Options opens the controls options and
        /// Exit ends the game.
        /// </summary>
        private void CreateMainMenuMode()
        {
            AdsManager.ShowIntAds();
            var mmm = new MainMenu(Engine, Gui);
            CurrentGameMode = mmm;
            mmm.GameEvent += (_O, _E) => CreateChallengeMenu();
            mmm.OptionsEvent += (_O, _E) => CreateOptionsControlsMenu();
            mmm.ExitEvent += (_O, _E) => Exit();
        }

        /// <summary>
        /// The chosen challenge arrives as the event sender and is cast to Challenge before being
        /// passed on to track selection.
        /// </summary>
        private void CreateChallengeMenu()
        {
            var sch = new SelectChallenges(Engine, Gui, Player, Challenges);
            CurrentGameMode = sch;
            sch.BackEvent += (_O, _E) => CreateMainMenuMode();
            sch.SelectEvent += (_O, _E) => CreateTrackMenu((Car_Engine.Challenge)_O);
        }

        /// <summary>
        /// Back returns to track selection for the same challenge; choosing a car starts the race.
        /// </summary>
        private void CreateCarSelectMenu(Car_Engine.Challenge _Challenge)
        {
            AdsManager.ShowIntAds();
            AdsManager.ShowBanner();
            var csm = new CarSelectMenu(Engine, Gui, Player, _Challenge);
            CurrentGameMode = csm;
            csm.BackEvent += (_O, _E) => CreateTrackMenu(_Challenge);
            csm.SelectCarEvent += (_O, _E) => CreateRaceMode(_Challenge);
        }

        /// <summary>
        /// The challenge captured here flows through the track, car, race, result and replay
        /// screens, so each Back handler can rebuild the previous screen with the same challenge.
        /// </summary>
        private void CreateTrackMenu(Car_Engine.Challenge _Challenge)
        {
            AdsManager.ShowBanner();
            var tm = new TrackMenu(Engine, Gui, _Challenge);
            CurrentGameMode = tm;
            tm.BackEvent += (_O, _E) => CreateChallengeMenu();
            tm.SelectEvent += (_O, _E) => { CreateCarSelectMenu(_Challenge); };
        }

        /// <summary>
        /// The banner is hidden while racing; leaving returns to car selection, and finishing the
        /// race opens the result screen.
        /// </summary>
        private void CreateRaceMode(Car_Engine.Challenge _Challenge)
        {
            AdsManager.Hidebanner();
            var rm = new RaceMode(Engine, Gui, Player, _Challenge);
            CurrentGameMode = rm;
            rm.BackEvent += (_O, _E) => CreateCarSelectMenu(_Challenge);
            rm.RaceEndEvent += (_O, _E) => CreateRaceEndMenu(_Challenge);
        }

        /// <summary>
        /// From the result screen the player can go to the main menu, the challenge list or a
        /// replay of the same challenge.
        /// </summary>
        private void CreateRaceEndMenu(Car_Engine.Challenge _Challenge)
        {
            AdsManager.ShowBanner();
            var em = new RaceEndMenu(Engine, Gui, _Challenge);
            CurrentGameMode = em;
            em.MainMenuEvent += (_O, _E) => CreateMainMenuMode();
            em.ChallengesMenuEvent += (_O, _E) => CreateChallengeMenu();
            em.ReplayEvent += (_O, _E) => CreateReplayMenu(_Challenge);
        }

        /// <summary>
        /// Back from the replay rebuilds the result screen for the same challenge.
        /// </summary>
        private void CreateReplayMenu(Car_Engine.Challenge _Challenge)
        {
            AdsManager.ShowBanner();
            var rm = new ReplayMod(Engine, Gui, _Challenge);
            CurrentGameMode = rm;
            rm.BackEvent += (_O, _E) => CreateRaceEndMenu(_Challenge);
        }

        #region Menu

        /// <summary>
        /// The graphics and controls options link to each other; the automatic performance option
        /// runs the performance test, which ends at the main menu.
        /// </summary>
        private void CreateOptionsGraphycsMenu()
        {
            AdsManager.ShowBanner();
            var otm = new OptionsGraphycs(Engine, Gui);
            CurrentGameMode = otm;
            otm.BackEvent += (_O, _E) => CreateMainMenuMode();
            otm.ControlsEvent += (_O, _E) => CreateOptionsControlsMenu();
            otm.AutomaticPerfomaceEvent += (_O, _E) => CreatePerformanceTestMode();
        }

        private void CreateOptionsControlsMenu()
        {
            AdsManager.ShowBanner();
            var ctm = new OptionsControls(Engine, Gui);
            CurrentGameMode = ctm;
            ctm.BackEvent += (_O, _E) => CreateMainMenuMode();
            ctm.GraphycsEvent += (_O, _E) => CreateOptionsGraphycsMenu();
        }

        #endregion

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // The activity is handed to the Android file helper before Options.Load and
            // GameState.Load run below. Activate is hooked so that a return to the app triggers
            // the reload block in Update.
            Activity2 = Game.Activity;
            AndroidFileIO.DataHalperAndroid.Activity = Game.Activity;
            Activated += Activate;

            spriteBatch = new SpriteBatch(GraphicsDevice);
            spriteFont = Content.Load<SpriteFont>("spriteFont1");
            BasicEffect = new BasicEffect(GraphicsDevice);
            Pixel = Content.Load<Texture2D>("Wheel");

            Engine = new Car_Engine.EngineMain(GraphicsDevice, spriteBatch, spriteFont, Content);
            // Controls receives the engine created on the line above and the same sprite batch.
            Controls = new Car_Engine.CarControls(GraphicsDevice, spriteBatch, Pixel, Content.Load<Texture2D>("steering_wheel"), Engine);

            LoadGui();

            // When saved options cannot be loaded, the performance test runs first; otherwise play
            // starts at the main menu. Either way CurrentGameMode is set here, and Update and Draw
            // rely on that.
            if (!Engine.Options.Load())
                CreatePerformanceTestMode();
            else
                CreateMainMenuMode();

            GameState.Load();
            SelectTrack = 0;
            SelectCar = 0;
            // Overrides the field's initial value of true.
            ControlsMouse = false;
            AutopilotEducation = new Car_Engine.AutopilotEducation(GraphicsDevice);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// The callbacks below take the clicked GUIElement, ignore it, and drive the menus through
        /// MenuOptions and MenuState.
        /// </summary>
        public void NewGame(GUI.GUIElement _Element)
        {
            Gui.Reset();
            MenuOptions.CreateChallengeMenu();
        }

        public void Options(GUI.GUIElement _Element)
        {
            MenuState = 5;
            MenuOptions.CreateOptionsGraphycsMenu();
        }

        public void OptionsBack(GUI.GUIElement _Element)
        {
            MenuState = 0;
            MenuOptions.CreateMainMenu();
        }

        /// <summary>
        /// Сменить карту
        /// </summary>
        public void MapSelectChangeTrack()
        {
            // Loads track SelectTrack and switches the engine to a static preview: physics off,
            // camera looking at the track, race HUD and minimap hidden.
            Engine.LoadTrack(SelectTrack, 2, 2);
            Engine.UpdatePhysics = false;
            Engine.DrawTrack = true;
            Engine.UpdateCamera = true;
            Engine.DrawCarControls = false;
            Engine.DrawCarSpeedTime = false;
            Engine.ProjCarSelectMod = true;
            Engine.CameraTrackLook = true;
            Engine.DrawMiniMap = false;

            if (RaceMod == 2)
            {
                if (GameState.MapOpen.Contains((byte)SelectTrack))
                {
                    ButtonSelect.Enable = true;
                    ButtonSelect.Visible = true;
                    ButtonSelect.Text = "Select";
                }
                else
                {
                    ButtonSelect.Enable = true;
                    ButtonSelect.Visible = true;
                    ButtonSelect.Text = "Select";
                }
            }
        }
        /// <summary>
        /// Следующая карта
        /// </summary>
        /// <param name="_Element"></param>
        public void MapSelectPlus(GUI.GUIElement _Element)
        {
            // Wraps past the last track to index 0; for example, with 5 tracks, 4 becomes 0.
            SelectTrack++;
            if (SelectTrack >= Engine.Tracks.Count)
                SelectTrack = 0;

            MenuOptions.CreateSelectMapMenu();
       }
        /// <summary>
        /// Предыдущая карта
        /// </summary>
        /// <param name="_Element"></param>
        public void MapSelectMinus(GUI.GUIElement _Element)
        {
            // Wraps below zero to the last track; for example, with 5 tracks, 0 becomes 4.
            SelectTrack--;
            if (SelectTrack < 0)
                SelectTrack = Engine.Tracks.Count - 1;

            MenuOptions.CreateSelectMapMenu();
        }
        /// <summary>
        /// Выбор карты
        /// </summary>
        /// <param name="_Element"></param>
        public void MapSelect(GUI.GUIElement _Element)
        {
            // CarSelectChangeCar places the car on Engine.Track, so a track must already have been
            // loaded by MapSelectChangeTrack.
            MenuState = 2;
            CarSelectChangeCar();
        }
        /// <summary>
        /// Назад
        /// </summary>
        /// <param name="_Element"></param>
        public void MapBack(GUI.GUIElement _Element)
        {
            MenuState = 0;
            MenuOptions.CreateMainMenu();
        }

        /// <summary>
        /// Сменить автомобиль
        /// </summary>
        public void CarSelectChangeCar()
        {
            // Clears the race car list so only the newly loaded car is present, puts that car on
            // start position 0 of the loaded track and points the camera at it in car-select view.
            Engine.RaceCars = new List<Car_Engine.Car>();

            Car = Engine.LoadCar(SelectCar);
            Car.State.PlayerName = Online.PlayerName;
            Engine.Track.SetCarToStart(Car.Physics, true, 0);
            Engine.LookAtCar = Car;
            Engine.DrawCars = true;
            Engine.UpdateCamera = true;
            Engine.CameraMod = 2;
            Engine.ProjCarSelectMod = true;
            Engine.DrawCarControls = false;
            Engine.DrawCarSpeedTime = false;
            Engine.CameraTrackLook = false;
            Engine.DrawMiniMap = false;
            MenuOptions.CreateSelectCarMenu();

            // An owned car can be selected; a locked car shows a disabled Lock button together
            // with the buy button.
            if (GameState.CarOpen.Contains((byte)SelectCar))
            {
                ButtonSelect.Enable = true;
                ButtonSelect.Visible = true;
                ButtonSelect.Text = "Select";
                ButtonBuyCar.Enable = false;
                ButtonBuyCar.Visible = false;
            }
            else
            {
                ButtonSelect.Enable = false;
                ButtonSelect.Visible = true;
                ButtonSelect.Text = "Lock";
                ButtonBuyCar.Enable = true;
                ButtonBuyCar.Visible = true;
            }
        }

        /// <summary>
        /// Следующая машина
        /// </summary>
        /// <param name="_Element"></param>
        public void CarSelectPlus(GUI.GUIElement _Element)
        {
            // Wraps past the last car to 0; for example, with 4 cars, 3 becomes 0.
            SelectCar++;
            if (SelectCar >= Engine.Cars.Count)
                SelectCar = 0;

            CarSelectChangeCar();
        }
        /// <summary>
        /// Предыдущая машина
        /// </summary>
        /// <param name="_Element"></param>
        public void CarSelectMinus(GUI.GUIElement _Element)
        {
            // Wraps below zero to the last car; for example, with 4 cars, 0 becomes 3.
            SelectCar--;
            if (SelectCar < 0)
                SelectCar = Engine.Cars.Count - 1;

            CarSelectChangeCar();
        }

        /// <summary>
        /// Назад
        /// </summary>
        /// <param name="_Element"></param>
        public void CarBack(GUI.GUIElement _Element)
        {
            // Rebuilds the map menu, then reloads the track preview, which also restores the
            // engine flags for map view.
            MenuState = 1;
            MenuOptions.CreateSelectMapMenu();
            MapSelectChangeTrack();
        }
        /// <summary>
        /// Купить машину
        /// </summary>
        /// <param name="_Element"></param>
        public void CarBuy(GUI.GUIElement _Element)
        {
            // The purchase happens only if money covers the car's entry in Cars.Prizes; for
            // example, 500 money and a price of 300 leave 200 and unlock the car. Either way the
            // screen is rebuilt, so a car just bought now shows Select.
            if (GameState.Money >= Engine.Cars.Prizes[SelectCar])
            {
                GameState.Money -= Engine.Cars.Prizes[SelectCar];
                GameState.CarOpen.Add((byte)SelectCar);
            }
            CarSelectChangeCar();
        }
        /// <summary>
        /// Назад из меню гонки на выбор карты
        /// </summary>
        /// <param name="_Element"></param>
        public void RaceBack(GUI.GUIElement _Element)
        {
            MenuState = 2;
            MenuOptions.CreateSelectCarMenu();
            CarSelectChangeCar();
        } 

        public void RaceStart()
        {
        }

        public void RaceEnd()
        {
            // The race time is the last recorded checkpoint time, so CheckpointsTimes must not be
            // empty when this runs.
            float time = Car.State.CheckpointsTimes[Car.State.CheckpointsTimes.Count - 1];
            // Challenge branch: success means finishing within TargetTime1 of the selected
            // challenge.
            if (RaceMod == 1)
            {
                NewMapOpen = false;
                ChallengeComplite = false;
                ChallengeTargetTime = Challenges.LChallenges[SelectChallenge].TargetTime1;
                RaceTime = time;
                if (time <= Challenges.LChallenges[SelectChallenge].TargetTime1)
                {
                    // Only finishing the highest unlocked challenge unlocks the next one, so
                    // replaying an earlier challenge does not advance progress. For example,
                    // ChallengeOpen 3 with SelectChallenge 3 gives 4, while SelectChallenge 1
                    // leaves it at 3.
                    if (SelectChallenge == GameState.ChallengeOpen)
                        GameState.ChallengeOpen++;
                    // The Contains check keeps MapOpen free of duplicates and flags a newly opened
                    // map for the result menu.
                    if (!GameState.MapOpen.Contains((byte)SelectTrack))
                    {
                        GameState.MapOpen.Add((byte)SelectTrack);
                        NewMapOpen = true;
                    }
                    ChallengeComplite = true;
                }
                // The final menu appears when progress equals the number of challenges and the
                // selected challenge is the last one; for example, with 5 challenges, completing
                // index 4 raises ChallengeOpen to 5.
                if (GameState.ChallengeOpen == Challenges.LChallenges.Count && GameState.ChallengeOpen - 1 == SelectChallenge)
                    MenuOptions.CreateAllChallengeCompliteMenu();
                else
                    MenuOptions.CreateRaceEndChallengeMenu();

                // The finished race is serialized and, in online mode, handed to an HTTPClient for
                // this challenge's AddReplay address.
                byte[] Buffer = Car.State.SaveRace();  

                if (Online.OnlineModEnable)
                {
                    new HTTPClient(ServerUrl + "Challenge" + SelectChallenge + "/AddReplay/", Buffer);
                }
            }
            // Time-trial branch: the place is looked up in the track's state before NewLapTime
            // records the lap. Prize is the money NewLapTime added, found by subtracting the
            // balance before the call from the balance after it.
            if (RaceMod == 2)
            {
                {
                    Prize = GameState.Money;
                    byte place = Engine.Tracks.TracksState[SelectTrack].GetPlace(time);
                    GameState.NewLapTime(new Car_Engine.GameState.MapTime((byte)SelectTrack, time, place), Engine.Tracks.TracksState[SelectTrack]);
                    RacePlace = place;
                    RaceTime = time;
                    Prize = GameState.Money - Prize;
                    MenuState = 4;
                    MenuOptions.CreateRaceEndTimeTrialMenu();
                }
            }
            
            // Progress from either branch is persisted here.
            GameState.Save();
        }
        public void Exit(GUI.GUIElement _Element)
        {
            Exit();
        }

        /// <summary>
        /// Ticks of the last completed replay download; the starting value of 0 lets the first
        /// request start at once.
        /// </summary>
        private long LastLoadReplay = 0;
        /// <summary>
        /// Pending download; null means no request is in flight.
        /// </summary>
        HTTPClient LoadReplayHTTP = null;

        /// <summary>
        /// Загрузит реплей с сервера
        /// </summary>
        private void LoadReplayFromServer()
        {
            // Replays are fetched only in online mode, only in challenge races and only in menu
            // states 3, 7 or 13.
            if (Online.OnlineModEnable == false)
                return;
            if (MenuState != 3 && MenuState != 7 && MenuState != 13)
            {
                return;
            }
            if (RaceMod != 1)
                return;

            DateTime now = DateTime.Now;
            // A new request starts when more than 15 seconds (150,000,000 ticks of 100 ns) have
            // passed since the last response, no request is pending and fewer than 10 cars are
            // racing.
            if (now.Ticks - LastLoadReplay > 150000000 && LoadReplayHTTP == null && Engine.RaceCars.Count < 10)
                LoadReplayHTTP = new HTTPClient(ServerUrl + "Challenge" + SelectChallenge + "/GetReplay/", null);

            // When the response is ready, the timer restarts and a non-empty body is loaded as an
            // extra car using SelectCar. The client is then cleared so a later request can start.
            if (Car != null && LoadReplayHTTP != null && LoadReplayHTTP.IsRady())
            {
                LastLoadReplay = System.DateTime.Now.Ticks;
                if (LoadReplayHTTP.ResponseLenght > 0 && LoadReplayHTTP.ResponseData != null && LoadReplayHTTP.ResponseData.Length > 0)
                    Engine.LoadCarFromReplayTask(SelectCar, LoadReplayHTTP.ResponseData);
                LoadReplayHTTP = null;
            }

        }

        public bool NeedReloadMap;
        public bool Reloadind;

        /// <summary>
        /// Runs when the game is activated again; it only sets a flag, so the reload itself happens
        /// inside the next Update.
        /// </summary>
        private void Activate(Object s, EventArgs e)
        {
            Reloadind = true;
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Raises the game thread to highest priority, assigning it only when the priority
            // differs.
            if (System.Threading.Thread.CurrentThread.Priority != System.Threading.ThreadPriority.Highest)
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
      
            // Exponential average of the frame rate with weight 0.1; for example, at 50 FPS a 10
            // ms frame gives a sample of 100 and a new value of 50 + (100 - 50) * 0.1 = 55.
            Fps = MathHelper.Lerp(Fps, 1 / ((float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000), 0.1f);
            // NaN is the only value unequal to itself. A zero frame time gives an infinite sample,
            // after which the average can turn into NaN, so it is reset to zero here.
            if (Fps != Fps)
                Fps = 0;


            // The gamepad Back button goes through MenuOptions.Back.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                MenuOptions.Back();

            LoadReplayFromServer();
            
            KeyboardState state = Keyboard.GetState();
            MouseState Mouse = Microsoft.Xna.Framework.Input.Mouse.GetState();

            // Keyboard steering: Left adds and Right subtracts a quarter turn of pi/4 radians, so
            // pressing both gives 0; Up and Down make gas +1 or -1.
            float angle = 0, gas = 0;

            if (state.IsKeyDown(Keys.Left))
                angle += (float)(Math.PI * 0.25);
            if (state.IsKeyDown(Keys.Right))
                angle -= (float)(Math.PI * 0.25);

            if (state.IsKeyDown(Keys.Up))
                gas ++;
            if (state.IsKeyDown(Keys.Down))
                gas --;

            float force = 0;
            if (state.IsKeyDown(Keys.Up) || state.IsKeyDown(Keys.W))
                force += 300;
            if (state.IsKeyDown(Keys.Down) || state.IsKeyDown(Keys.S))
                force -= 300;

            if (state.IsKeyDown(Keys.LeftShift) || state.IsKeyDown(Keys.RightShift))
                force *= 5;



            // The car the camera follows is the one the player controls.
            Car = Engine.LookAtCar;

            // Input reaches the car only while the current mode is exactly RaceMode. A positive
            // gas value accelerates; otherwise its negation becomes the brake, so Down gives brake
            // 1 and no key gives 0.
            if (Car != null && CurrentGameMode.GetType()==typeof(RaceMode))
            {
                 Car.Physics.WheelsAngle = angle; 
                if (gas > 0)
                {
                    Car.Physics.Gas = gas;
                    Car.Physics.Brake = 0;
                }
                else
                {
                    Car.Physics.Gas = 0;
                    Car.Physics.Brake = -gas;
                } 
                // The right mouse button or Left Control holds the handbrake.
                if (Mouse.RightButton == ButtonState.Pressed || state.IsKeyDown(Keys.LeftControl))
                    Car.Physics.HandBrake = 1;
                else
                    Car.Physics.HandBrake = 0;
            }

            var ts = Microsoft.Xna.Framework.Input.Touch.TouchPanel.GetState();

            // Engine sound runs in menu states 3 and 10 and in the race and replay modes.
            if(MenuState==3 || MenuState==10 || typeof(RaceMode)==CurrentGameMode.GetType() || typeof(ReplayMod) == CurrentGameMode.GetType())
                Engine.CarSound.Enable = true;
            else
                Engine.CarSound.Enable = false;

            // Control rectangles are recalculated every frame, but touch driving is applied only
            // in state 3 or in RaceMode.
            Controls.UpdateRectanges();
            if (MenuState == 3 || typeof(RaceMode) == CurrentGameMode.GetType()) 
                Controls.Update(Car, ts);

            #region Отроисовка колеса руля на экране

            // The options screen plots the steering response, so Elements[1] to Elements[3] of
            // WheelScreen must each hold at least 100 child points. Series 1 is the curve y =
            // min((x * WheelMultipler)^WheelOrder, 1) for x from 0 to 0.99; for example,
            // multiplier 2, order 2 and i = 25 give 0.5^2 = 0.25.
            if (MenuState == 5 && MenuOptions.WheelScreen!=null)
            {
                var GUIElement = MenuOptions.WheelScreen.Elements[1];
                for (int i = 0; i < 100; i++)
                {
                    GUIElement.Elements[i].Rectangle.Position = new Vector2(i / 100f, (float)Math.Min( 
                                Math.Pow(i * Engine.Options.WheelMultipler / 100f, Engine.Options.WheelOrder), 1));
                }
                // Series 2 is a vertical line at the current keyboard steering angle, clamped to
                // 1; a quarter turn sits at about 0.785.
                GUIElement = MenuOptions.WheelScreen.Elements[2];
                for (int i = 0; i < 100; i++)
                {
                    GUIElement.Elements[i].Rectangle.Position = new Vector2(
                            (float)Math.Min((double)Math.Abs(angle) , 1)
                    ,i/100f);
                }

                // Series 3 is a horizontal line at the response value for the current angle, using
                // the same formula as series 1.
                GUIElement = MenuOptions.WheelScreen.Elements[3];
                for (int i = 0; i < 100; i++)
                {
                    GUIElement.Elements[i].Rectangle.Position = new Vector2(i / 100f,
                         (float)Math.Min(
                                Math.Pow(Math.Abs(angle * Engine.Options.WheelMultipler), Engine.Options.WheelOrder), 1));

                }
            }

            #endregion

            // The GUI receives touch input before the engine and the current mode update in this
            // frame.
            Gui.Update((float)gameTime.ElapsedGameTime.TotalSeconds, ts);
            // After activation, the screen render target, the track vertex data and the current
            // track are rebuilt before the engine updates.
            if (Reloadind)
            {
                Engine.CreateScreenRT();
                Engine.TrackContent.TrackVertex.Reload();
                if (Engine.Track != null)
                    Engine.Track.Reload();

                Reloadind = false;
            }

            Engine.Update();

            if (CurrentGameMode!=null)
                CurrentGameMode.Update(gameTime);

            GC_Counter++;
            if (GC_Counter > 50)
            {
                GC_Counter = 0;
            }

            base.Update(gameTime);
        }

        private int GC_Counter = 0; 

        private float EGT = 0;

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // The world is drawn first; everything below draws over it.
            Engine.Draw();
            // Draws the Bezier segment the autopilot is following at the player car's height, so
            // Car must be set whenever Autopilot has points.
            if (Autopilot.Points.Count != 0)
            {
                Car_Engine.BezierCurve2D bez = Autopilot.Points[Autopilot.CurrentPoint].Bezier;
                bez.Draw(GraphicsDevice, BasicEffect, Engine.Camera.View, Engine.Camera.Proj, Car.Physics.Position.Z);
            }

                // The effect takes the engine camera so the trajectory lines line up with the 3D
                // scene.
                BasicEffect.World = Matrix.Identity;
                BasicEffect.View = Engine.Camera.View;
                BasicEffect.Projection = Engine.Camera.Proj;
                AutopilotEducation.DrawTrajectory(GraphicsDevice, BasicEffect, Engine.Track);
            
            // On the options screen (MenuState 5), the scene is dimmed with a half-transparent
            // black quad made from one texel of Pixel before the GUI draws.
            if (MenuState != 0 && MenuState != 3)
            {
	            if (MenuState == 1)
	            {
		            spriteBatch.Begin();
		            spriteBatch.End();
	            }

                if (MenuState == 5)
                {
	                spriteBatch.Begin();
	                spriteBatch.Draw(Pixel, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), new Rectangle(0,0,1,1), new Color(0,0,0,0.5f));
	                spriteBatch.End();
                }
            }

            // Touch controls are drawn only in RaceMode, beneath the GUI.
            if (CurrentGameMode.GetType()==typeof(RaceMode))
                Controls.Draw();

            Gui.Draw();

            // The frame rate is printed only on the options screen.
            if (MenuState == 5)
            {
                spriteBatch.Begin();
                spriteBatch.DrawString(spriteFont, "FPS: " + Fps, new Vector2(10, 50), Color.White);
                spriteBatch.End();
            }

            // The mode draws last, on top of the GUI.
            if (CurrentGameMode != null)
                CurrentGameMode.Draw(gameTime);

            base.Draw(gameTime);
        }

    }



    /// <summary>
    /// Base for screens: Game1 calls Update and Draw on the current mode once per frame. Subclasses
    /// signal navigation through events such as BackEvent, and Game1 handlers answer them by
    /// installing a new mode.
    /// </summary>
    public class GameMode
    {
        public event EventHandler BackEvent;

        /// <summary>
        /// Вызывается каждый кадр
        /// </summary>
        /// <param name="_GameTime"></param>
        public virtual void Update(GameTime _GameTime)
        {
            
        }

        /// <summary>
        /// Перерисовка(вызывается после отрисовки 3д графики, но перед отрисовкой графики буферного экрана и экрана)
        /// </summary>
        /// <param name="_GameTime"></param>
        public virtual void Draw(GameTime _GameTime)
        {

        }
        /// <summary>
        /// Hook for subclasses, run before the BackEvent handlers replace this mode.
        /// </summary>
        protected virtual void PreBack()
        {
        }

        /// <summary>
        /// Raises BackEvent only if it has subscribers, passing this mode as the sender and null
        /// arguments.
        /// </summary>
        protected void Back()
        {
            PreBack();
            if (BackEvent != null)
                BackEvent(this, null);
        }
    }
}
