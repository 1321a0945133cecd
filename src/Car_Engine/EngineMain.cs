/*
 * Runs a racing scene. It owns the loaded track, the race cars, pools of spare cars, particles,
 * sound and the render targets. Each frame, Update advances the simulation in fixed 0.002 s steps
 * and Draw renders the result. Cars join RaceCars either freshly built or, for replays, taken from
 * a pool indexed by car ID and filled from a replay byte array, possibly on a background task. The
 * RaceCars list is also the lock that keeps Update, Draw and the load and remove methods off the
 * list at the same time. Draw renders the scene offscreen when reflections are on and composites
 * it, so the next frame's reflection pass samples this frame's image.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using AndroidFileIO;

#endregion


namespace Car_Engine
{
    public class EngineMain
    {
        /// <summary>
        /// The car the view focuses on. Draw sets it to the first race car when it is null. It
        /// picks which car emits wheel particles, drives CarSound, fills the speed panel, is drawn
        /// at full opacity while the others fade, and is marked white or red on the minimap.
        /// </summary>
        public Car LookAtCar;
        public Track Track;
        public TrackContent TrackContent;
        public RaceManager RaceManager;
        public Tracks Tracks;
        public Cars Cars;
        /// <summary>
        /// Besides holding the race cars, this list is the lock object that Update, Draw, LoadCar,
        /// LoadCarFromReplay and the remove methods all take. That matters because
        /// LoadCarFromReplayTask adds cars from a pool thread.
        /// </summary>
        public List<Car> RaceCars = new List<Car>();
        public CarSound CarSound;

        // Рендеры
        SpriteRender SpriteRender;
        Sky Sky;

        // Тени
        CarShadow CarShadow;

        // Объекты интерфейса
        Texture2D CarShadowTexture;  //Текстури тени
        Texture2D Wheel;             //Текстуры интерфейса
        Texture2D Pointer;           //
        Texture2D CarControls;       //
        Texture2D CarInfo;           //
        Texture2D Checkpoint;        //
        Texture2D BrakeLight;        // Текстуры спрайтов
        Texture2D PapeShote;         //
        Texture2D StartTimer;        //
        Texture2D WaterParticalsSprite; // Текстуры партикалов
        Texture2D DustParticalsSprite;  //
        Texture2D DirtParticalsSprite;  //

        //Текстуры
        SpriteBatch SpriteBatch;    //Инструменты отрисовки текстур
        SpriteFont SpriteFont;      //
        public BasicEffect BasicEffect;    //
        public GraphicsDevice GraphicsDevice;
        public ContentManager Content;
        /// <summary>
        /// Cleared by the constructor when the map shader file cannot be read, built or applied; it
        /// is then passed to every Track.Draw and Track.DrawReflections call.
        /// </summary>
        public bool TrackTxeturingWorks = true;

        // Отображения
        RenderTarget2D Screen;       // Основное изображение на экран
        /// <summary>
        /// Draw renders the scene into ScreenTemp (or ScreenLargeTemp), and CarsReflections then
        /// swaps each pair. Screen and ScreenLarge therefore always hold the last finished frame
        /// that the reflection shader reads.
        /// </summary>
        RenderTarget2D ScreenTemp;
        /// <summary>
        /// Built 1.5 times the viewport height. For example, a 720-pixel viewport gives a 1080-row
        /// target.
        /// </summary>
        RenderTarget2D ScreenLarge;  // для отражения изображений
        RenderTarget2D ScreenLargeTemp; // 
        Effect ReflectionsEffect;
        /// <summary>
        /// Cleared when the reflection shader fails to load. Every reflection branch in Draw,
        /// DrawCarsF and CarsReflections checks this flag together with Options.Reflections.
        /// </summary>
        public bool ReflectionsWorks = true;

        // Флаги для буфера и кучи
        public bool DrawCarControls;
        public bool DrawCarSpeedTime;

        // Флаги определяющие работу движка
        public bool UpdatePhysics;
        public bool UpdateParticals;
        public bool UpdateCamera;
        public bool UpdateRaceManager;
        /// <summary>
        /// When set, each fixed step advances GameTime by a tick amount divided by ReplaySpeed. It
        /// also stops replay cars from being dropped when their replay ends (see UpdateCar).
        /// </summary>
        public bool UpdateFromReplay;

        public int CameraMod;
        /// <summary>
        /// -1 means no track is loaded yet. LoadTrack compares it with the requested index to
        /// decide whether it can reuse the current Track.
        /// </summary>
        public int TrackID = -1; // номер загруженного трека
        /// <summary>
        /// Counts the fixed simulation steps taken in one Update call. Update caps the catch-up at
        /// 500 steps.
        /// </summary>
        private int UpdateCounter; // количество обновлений за один кадр

        // Конфигураторы
        public Options Options = new Options();
        public Camera Camera;

        // Мини карта
        public bool DrawMiniMap;
        public Rectangle MiniMapRectangle;
        public bool DrawMiniMapBackgroung;
        public bool DrawMiniMapPlayersNames;

        //Пул объектов
        public ObjectPool[] FreeCarsPool = new ObjectPool[] {new ObjectPool(0),new ObjectPool(0),new ObjectPool(0),new ObjectPool(0),
                                                             new ObjectPool(0),new ObjectPool(0)};

        // Машины и Партикалы
        Particals Particals = new Particals();
        Particals DustParticals = new Particals();
        Particals WaterParticals = new Particals();
        Particals DirtParticals = new Particals();
        /// <summary>
        /// Used only by UpdateParticalsF, both for the chance that a skidding wheel spawns a
        /// particle and for the particle's position jitter.
        /// </summary>
        Random Rnd = new Random();

        // Другие
        private List<Vector3> EffectsPositions = new List<Vector3>();
        public bool DrawTrack = true;
        public bool DrawCars = true;
        public bool CameraTrackLook = true;
        public bool ProjCarSelectMod = true;
        public Color MiniMapBackgroundColor = new Color(0, 0, 0, 201);
        /// <summary>
        /// Simulation clock in DateTime ticks (10,000,000 per second). It starts at construction
        /// time, so the first Update call catches up from then, within the 500-step cap.
        /// </summary>
        public long GameTime = DateTime.Now.Ticks;
        /// <summary>
        /// Divides the per-step tick advance in replay mode. At 2.0 each 0.002 s step consumes only
        /// 10,000 ticks instead of 20,000, so twice as many steps run per real second.
        /// </summary>
        public float ReplaySpeed = 1.0f;


        #region Конструктор
        /// <summary>
        /// Loads all HUD, effect and particle textures, then the track list, track content, car
        /// catalogue, sound, shadow and render targets. Each shader is compiled inside its own try
        /// block, so a device that cannot build it disables that feature instead of failing. Camera
        /// is built first, passing this engine before the rest of the fields are set.
        /// </summary>
        public EngineMain(GraphicsDevice _GraphicsDevice, SpriteBatch _SpriteBatch, SpriteFont _SpriteFont,
                          ContentManager _Content)
        {
            GraphicsDevice = _GraphicsDevice;
            SpriteBatch = _SpriteBatch;
            SpriteFont = _SpriteFont;
            Content = _Content;
            BasicEffect = new BasicEffect(GraphicsDevice);

            Camera = new Camera(this);

            SpriteRender = new SpriteRender(Options, GraphicsDevice, Content);
            Sky = new Sky(SpriteBatch, Content);

            Wheel = Content.Load<Texture2D>("Wheel");
            Pointer = Content.Load<Texture2D>("Pointer2");
            CarControls = Content.Load<Texture2D>("Engine_Redline");
            CarInfo = Content.Load<Texture2D>("Panel2");
            Checkpoint = Content.Load<Texture2D>("Checkpoint");
            CarShadowTexture = Content.Load<Texture2D>("Cars\\CarShadow");
            BrakeLight = Content.Load<Texture2D>("EffectsSprites\\BrakeLight");
            PapeShote = Content.Load<Texture2D>("EffectsSprites\\PapeShote");
            StartTimer = Content.Load<Texture2D>("StartTimer");

            WaterParticalsSprite = Content.Load<Texture2D>("Particals\\WaterSplash");
            DustParticalsSprite = Content.Load<Texture2D>("Particals\\Dust");
            DirtParticalsSprite = Content.Load<Texture2D>("Particals\\DirtPartical");
    
            Tracks = new Tracks(Content);

            Effect trackEffect = null;
            try
            {
                // The shader bytes are read from an Android content file and applied once straight
                // away. Any failure while reading, creating or applying lands in the catch and
                // switches track texturing off; trackEffect then stays null for TrackContent.
                trackEffect = new Effect(_GraphicsDevice, DataHalperAndroid.ReadFile("Content/Effects/MapEffect.mgfx"));
                trackEffect.CurrentTechnique.Passes[0].Apply();
            }
            catch
            {
                TrackTxeturingWorks = false;
            }
    
            TrackContent = new TrackContent(GraphicsDevice, Content, trackEffect);

            Cars = new Cars(Content);
            CarSound = new CarSound(Content);

            CarShadow = new CarShadow(GraphicsDevice);

            CreateScreenRT();
    
            try
            {
                // Same pattern as the map effect: if reading or applying fails, ReflectionsWorks
                // goes false and ReflectionsEffect is never used by the draw code.
                ReflectionsEffect = new Effect(_GraphicsDevice, DataHalperAndroid.ReadFile("Content/Effects/ReflectionsEffect.mgfx"));
                ReflectionsEffect.CurrentTechnique.Passes[0].Apply();
            }
            catch
            {
                ReflectionsWorks = false;
            }

			//Заполняем пул объектов машинами
            for (int i = 0; i < 4; i++)
            {
                // Preloads 10 cars for each of the car IDs 0 to 3, i.e. 40 cars. Pools 4 and 5
                // start empty, so replays of those IDs build new cars through Cars.GetCar until
                // cars of that ID are removed and returned.
                for (int j = 0; j < 10; j++)
                {
                    FreeCarsPool[i].FreeObject(Cars.GetCar(i));
                }
            }
        }
        #endregion


        #region LoadCascades

        /// <summary>
        /// Sizes all four targets from the current viewport, each with a 16-bit depth buffer so 3D
        /// drawing into them is depth-tested. The temp/main pairs must match in size because
        /// CarsReflections swaps them every frame.
        /// </summary>
        public void CreateScreenRT()
        {
            Screen = new RenderTarget2D(GraphicsDevice, 
                GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, false,
                SurfaceFormat.Color, DepthFormat.Depth16);
            ScreenTemp = new RenderTarget2D(GraphicsDevice,
                GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, false,
                SurfaceFormat.Color, DepthFormat.Depth16);
            ScreenLarge = new RenderTarget2D(GraphicsDevice,
                GraphicsDevice.Viewport.Width, (int)(GraphicsDevice.Viewport.Height * 1.5f), false,
                SurfaceFormat.Color, DepthFormat.Depth16);
            ScreenLargeTemp = new RenderTarget2D(GraphicsDevice,
                GraphicsDevice.Viewport.Width, (int)(GraphicsDevice.Viewport.Height * 1.5f), false,
                SurfaceFormat.Color, DepthFormat.Depth16);
        }

        /// <summary>
        /// Reuses the loaded track, only clearing its tyre traces, when the index, the horizontal
        /// size and the height all match. Height is checked as Track.H against 150 × _SizeHeight,
        /// so the defaults expect H == 300. Otherwise the old track is disposed before the new one
        /// is built, and GC.Collect runs after both steps to reclaim the large track data at once.
        /// </summary>
        public void LoadTrack(int _N, float _SizeHeight = 2.0f, float _SizeHorizontal = 2.0f)
        {
            if (TrackID == _N && Track != null &&
                Track.MeterInPixel == _SizeHorizontal && Track.H == 150.0f * _SizeHeight)
            {
                Track.ResetTrace();
                return;
            }

            TrackID = _N;
            if (Track != null)
            {
                Track.Dispose();
                Track = null;
                GC.Collect();
            }

            Track = new Track(Tracks.TracksName[_N], GraphicsDevice, SpriteBatch, Options, Content, TrackContent,
                                _SizeHeight, _SizeHorizontal);
            GC.Collect();
        }
       
        /// <summary>
        /// Always builds a new car from the catalogue instead of taking one from FreeCarsPool. If
        /// such a car is later removed with a non-negative CarID, it enters the pool anyway.
        /// </summary>
        public Car LoadCar(int _N)
        {
            Car NewCar = Cars.GetCar(_N);

            lock (RaceCars)
            {
                RaceCars.Add(NewCar);
            }

            return NewCar;
        }

        /// <summary>
        /// Runs the replay load on a pool thread at lowest priority and discards the returned car.
        /// The caller learns of the car only when it appears in RaceCars, which the load adds under
        /// the RaceCars lock.
        /// </summary>
        public void LoadCarFromReplayTask(int _N, byte[] _Replay)
        {
            Task.Factory.StartNew(() =>
            {
                System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Lowest;
                LoadCarFromReplay(_N, _Replay);
            });
        }
        /// <summary>
        /// Reads the car index from the replay itself. The first four bytes are a little-endian
        /// Int32 length L, and the index is the single byte at offset 4 + L + 4. For example, L =
        /// 100 puts the index at byte 108.
        /// </summary>
        public Car LoadCarFromReplay(byte[] _Replay)
        {
            int ReplayL = BitConverter.ToInt32(_Replay, 0);
            int _N = _Replay[4 + ReplayL + 4];

            return LoadCarFromReplay(_N, _Replay); 
        }
        /// <summary>
        /// Takes an idle car of ID _N from the pool, or builds one if the pool is empty. It marks
        /// the car as replay-driven and to be removed at replay end, then loads the state. If the
        /// load yields no states, a non-positive state count, or throws, the car goes back to its
        /// pool and the method returns null, so a bad replay never reaches RaceCars.
        /// </summary>
        private Car LoadCarFromReplay(int _N, byte[] _Replay)
        {
            Car NewCar = null;

            lock (FreeCarsPool)
            {
                // Pool access is locked separately from RaceCars because background replay loads
                // and RemoveCar can touch the same pool at the same time.
                NewCar = (Car)FreeCarsPool[_N].GetObject();
            }
            
            if (NewCar == null)
            {
                NewCar = Cars.GetCar(_N);
            }
            NewCar.FromReplay = true;
            NewCar.ReplayEnd = false;
            NewCar.RemoveAfterReplayEnd = true;

            try
            {
                NewCar.State.Load(_Replay);
                if (NewCar.State.CarStates == null || NewCar.State.ReplayStateCount <= 0)
                {
                    lock (FreeCarsPool)
                    {
                        FreeCarsPool[_N].FreeObject(NewCar);
                    }
                    return null;
                }

                lock (RaceCars)
                {
                    RaceCars.Add(NewCar);
                }
            }
            catch
            {
                // Если что то пошло не так, мы ничему не удивимся и картверить это не будем
                lock (FreeCarsPool)
                {
                    FreeCarsPool[_N].FreeObject(NewCar);
                }
                return null;
            }
            return NewCar;
        }

        #endregion


        #region Update

        /// <summary>
        /// Advances the simulation with a fixed 0.002 s step until GameTime catches up to the wall
        /// clock, updating every car and removing finished replay cars after each step. It then
        /// passes the summed step time dt to RaceManager and the particles, so those run once per
        /// call with the total. The whole body holds the RaceCars lock, which keeps background
        /// replay loads from changing the list mid-step.
        /// </summary>
        public void Update()
        {
            lock (RaceCars)
            {
                long NowTime = DateTime.Now.Ticks;

                float dt = 0;

                if (RaceManager != null && UpdateRaceManager)
                {
                    RaceManager.BeforeUpdate();
                }

                // Если передача с кнопок то просчитываем обновления по времени
                UpdateCounter = 0;
                // Each step is 0.002 s, i.e. 20,000 ticks in normal mode. A 16 ms frame gap
                // therefore runs 8 steps and dt ends at 0.016.
                float calcdt = 0.002f;
                while (GameTime < NowTime)
                {
                    UpdateCounter++;
                    // After 500 steps (1 s of simulated time in normal mode), GameTime is snapped
                    // to now. The increment below then pushes it past now and the loop exits. This
                    // stops a long stall from queuing an unbounded number of steps.
                    if (UpdateCounter >= 500)
                    {
                        GameTime = NowTime;
                    }

                    if (UpdateFromReplay)
                    {
                        GameTime += (long)(10000000.0f * calcdt / ReplaySpeed);
                    }
                    else
                    {
                        GameTime += (long)(10000000.0f * calcdt);
                    }
                    
                    dt += calcdt;

                    // Car updates and removals run inside every step, not once per frame. A replay
                    // that ends mid-frame is therefore removed before the next step updates the
                    // remaining cars.
                    if (RaceCars != null)
                    {
                        for (int i = 0; i < RaceCars.Count; i++)
                        {
                            Car Car = RaceCars[i];
                            UpdateCar(Car, calcdt);
                        }

                        // Удаление прокрученных машин
                        for (int i = 0; i < RaceCars.Count; i++)
                        {
                            // Replay cars whose state array is gone, or has fewer than 10 states
                            // left, are removed. Stepping back i after RemoveCar keeps the loop
                            // from skipping the car that shifted into index i.
                            if (RaceCars[i].FromReplay)
                            {
                                if (RaceCars[i].State.CarStates == null)
                                {
                                    RemoveCar(i);
                                    i--;
                                    continue;
                                }

                                if (RaceCars[i].State.ReplayStateCount < 10)
                                {
                                    RemoveCar(i);
                                    i--;
                                    continue;
                                }
                            }
                            // ReplayEnd is still true here only for cars that UpdateCar did not
                            // reset, i.e. replay cars that are neither the watched car nor running
                            // in replay mode.
                            if (RaceCars[i].ReplayEnd)
                            {
                                RemoveCar(i);
                                i--;
                            }
                        }
                    }

                    Camera.Update();
                }

                if (RaceManager != null && UpdateRaceManager)
                {
                    RaceManager.Update(dt);
                }
                if (UpdateParticals && Options.Particles)
                {
                    UpdateParticalsF(dt);
                }

                // The view matrix is rebuilt once per frame after all steps. UpdateCarsOnScreen
                // must follow it because it tests the cars against the frustum from this update.
                Camera.UpdateMatrix();

                UpdateCarsOnScreen();

                // Flags an exhaust shot whenever the watched car's EngineShotPower is below 0.1.
                // This is set before CarSound.Update so the sound system sees it in the same
                // frame.
                if (LookAtCar != null && LookAtCar.Physics.EngineShotPower < 0.1) // Чтобы автоматом выполнялся выстрел при резком увеличении обороток, означающий прыжок
                {
                    CarSound.NeedToShoot = true;
                }

                CarSound.Update(LookAtCar);
            }
        }

        /// <summary>
        /// Refreshes each car's OnScreen flag against the camera frustum. DrawCarsF skips shadows,
        /// bodies, effects and names of cars whose flag is false.
        /// </summary>
        private void UpdateCarsOnScreen()
        {
            if (RaceCars == null)
                return;
            
            for (int i = 0; i < RaceCars.Count; i++)
            {
                RaceCars[i].UpdateCameraCollision(Camera.CameraFrustum);
            }
        }

        #region Работа размерами списка машин
        /// <summary>
        /// The index is never advanced because each RemoveCar shrinks the list, so index 0 is
        /// removed until Count reaches zero. The nested lock in RemoveCar is allowed because C#
        /// monitors can be re-entered by the thread that holds them.
        /// </summary>
        public void RemoveAllCars()
        {
            lock (RaceCars)
            {
                for (int i = 0; i < RaceCars.Count;)
                {
                    RemoveCar(i);
                }
            }
        }
        public void RemoveReplayCars()
        {
            lock (RaceCars)
            {
                for (int i = 0; i < RaceCars.Count; i++)
                {
                    if (RaceCars[i].FromReplay)
                    {
                        RemoveCar(i);
                        i--;
                    }
                }
            }
        }
        /// <summary>
        /// Releases the car's replay data first, then returns the car to the pool matching its
        /// CarID when that ID is zero or more, and only then removes it from the list. A car with a
        /// negative CarID is simply dropped.
        /// </summary>
        private void RemoveCar(int _N)
        {
            lock (RaceCars)
            {
                RaceCars[_N].State.FreeReplay();

                if (RaceCars[_N].CarID >= 0)
                {
                    lock (FreeCarsPool)
                    {
                        FreeCarsPool[RaceCars[_N].CarID].FreeObject(RaceCars[_N]);
                    }
                }
                RaceCars.RemoveAt(_N);
            }
        }
        #endregion

        /// <summary>
        /// Player cars step only when UpdatePhysics is on, while replay cars step every time. The
        /// last argument to Car.Update is true for a replay car when it is alone in the race or is
        /// the watched car.
        /// </summary>
        private void UpdateCar(Car _Car, float _Dt)
        {
            if (UpdatePhysics && !_Car.FromReplay)
            {
                _Car.Update(Track, _Dt, Camera.CameraPos, false);
            }

            if (_Car.FromReplay)
            {
                _Car.Update(Track, _Dt, Camera.CameraPos, RaceCars.Count <= 1 || _Car == LookAtCar);

                // Clearing ReplayEnd here keeps the watched car, or every car when running in
                // replay mode, from being removed by Update's cleanup loop. Other ended replay
                // cars keep the flag and are removed.
                if (_Car.ReplayEnd)
                {
                    if (UpdateFromReplay || _Car == LookAtCar)
                    {
                        _Car.ReplayEnd = false;
                    }
                }
            }
        }

        /// <summary>
        /// Ages all four particle sets by the frame's summed dt, then spawns new particles only
        /// under the watched car's wheels that are skidding and not airborne. The track material
        /// under the jittered wheel point chooses the set.
        /// </summary>
        private void UpdateParticalsF(float dt)
        {
            Particals.Update(dt);
            WaterParticals.Update(dt);
            DustParticals.Update(dt);
            DirtParticals.Update(dt);

            if (RaceCars != null)
            {
                Car Car = LookAtCar;
                if (Car != null)
                {
                    for (int i = 0; i < Car.Physics.Elements.Count; i++)
                    {
                        if (Car.Physics.Elements[i].Skid && !Car.Physics.Elements[i].Fly)
                        {
                            // Spawns when a uniform random number is below 100 × dt. With dt =
                            // 0.004 that is a 40% chance, while any dt of 0.01 or more always
                            // spawns. When dt is 0 (no steps ran), the division gives NaN or
                            // infinity and nothing spawns.
                            float f1 = (float)(Rnd.NextDouble()) / dt;
                            if (f1 < 100)
                            {
                                // Random offset of up to ±0.5 on each axis, with the vertical part
                                // scaled by 0.7. The particle height then becomes the absolute
                                // vertical offset, so it sits between 0 and 0.35 above the ground.
                                Vector3 v1 = (new Vector3((float)(Rnd.NextDouble() - 0.5), (float)(Rnd.NextDouble() - 0.5), (float)(Rnd.NextDouble() - 0.5))) * (new Vector3(1, 1, 0.7f));
                                Vector3 WheelP = Car.Physics.GetWheelPosition3D(i) + v1;
                                int Mat = Track.GetMaterial(new Vector2(WheelP.X, WheelP.Y));
                                WheelP.Z = Math.Abs(v1.Z);
                                Particals.Partical Partical = new Particals.Partical(WheelP, Vector3.Zero);

                                float vel = Car.Physics.Elements[i].SurfaceVelocity.Length();
                                // Lifetime grows with wheel surface speed and is capped at 0.2 s.
                                // A speed of 7 gives 0.1 s, and any speed of 14 or more gives the
                                // cap.
                                Partical.LiveTime = vel / 70.0f;
                                if (Partical.LiveTime > 0.2f)
                                {
                                    Partical.LiveTime = 0.2f;
                                }

                                // Materials 0 go to water, 1, 2 and 9 to dust, and 3 and 4 to
                                // dirt. Any other material value spawns nothing.
                                switch (Mat)
                                {
                                    case 0:
                                        WaterParticals.AddPartical(Partical);
                                        break;
                                    case 1:
                                        DustParticals.AddPartical(Partical);
                                        break;
                                    case 3:
                                        DirtParticals.AddPartical(Partical);
                                        break;
                                    case 2:
                                        DustParticals.AddPartical(Partical);
                                        break;
                                    case 9:
                                        DustParticals.AddPartical(Partical);
                                        break;
                                    case 4:
                                        DirtParticals.AddPartical(Partical);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion


        #region Draw
      
        /// <summary>
        /// Draws one frame. Tyre traces go into the track first. With reflections on, the scene is
        /// rendered into a temp target, and CarsReflections then swaps that target in and copies it
        /// to the back buffer. This means the reflection shader samples the previous frame. The
        /// minimap, HUD and countdown are drawn after that copy, straight onto the back buffer, so
        /// they never appear in reflections.
        /// </summary>
        public void Draw()
        {
            lock (RaceCars)
            {
                /// Вначале пишутся следы от шины
                /// Потом объекты в трассу
                /// Потом рисуются отражения
                /// Потом тени
                /// Потом машины
                /// Потом все эффекты
                /// ОТдельно интерфейс

                //Рисуем след от шины
                if (Track != null && RaceCars != null && Options.DrawWheelsTrace)
                {
                    Track.BeginDrawTrace();
                    foreach (Car Car in RaceCars)
                    {
                        Track.DrawTrace(Car, Wheel);
                    }
                    Track.EndDrawTrace();
                }

                // Включние для рисунка для отражения
                if (Options.Reflections && ReflectionsWorks)
                {
                    if (Options.ReflectionsBigScreen)
                    {
                        GraphicsDevice.SetRenderTarget(ScreenLargeTemp);
                    }
                    else
                    {
                        GraphicsDevice.SetRenderTarget(ScreenTemp);
                    }
                }
                else
                {
                    GraphicsDevice.SetRenderTarget(null);
                }

                if (LookAtCar == null && RaceCars != null && RaceCars.Count > 0)
                {
                    // Defaults the watched car to the first race car, so the HUD, particles and
                    // car fading have a reference whenever any car exists.
                    LookAtCar = RaceCars[0];
                }

                Matrix View = Camera.View;
                Matrix Proj = Camera.Proj;

                Sky.Draw(View, Proj, Track);

                // Рисуем трассу с объектами
                if (DrawTrack && Track != null)
                {
                    Track.Draw(View, Proj, TrackTxeturingWorks);

                    // Отображения отражения от поверхности трассы
                    if (Options.Reflections && ReflectionsWorks)
                    {
                        GraphicsDevice.BlendState = BlendState.AlphaBlend;
                        GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
                        if (Options.ReflectionsBigScreen)
                        {
                            // Binds the image finished on the previous frame: the pair was swapped
                            // at the end of the last Draw, and this frame's image is still being
                            // drawn into the temp target.
                            ReflectionsEffect.Parameters["Screen"].SetValue(ScreenLarge);
                        }
                        else
                        {
                            ReflectionsEffect.Parameters["Screen"].SetValue(Screen);
                        }
                        // The world scale maps track units to scene units (MeterInPixel on X and
                        // Y, H on Z), matching the scale the track itself is drawn with.
                        ReflectionsEffect.Parameters["WVP"].SetValue(Matrix.CreateScale(new Vector3(Track.MeterInPixel, Track.MeterInPixel, Track.H)) * View * Proj);
                        ReflectionsEffect.Parameters["World"].SetValue(Matrix.CreateScale(new Vector3(Track.MeterInPixel, Track.MeterInPixel, Track.H)));
                        ReflectionsEffect.Parameters["View"].SetValue(View);
                        ReflectionsEffect.Parameters["Projection"].SetValue(Proj);
                        ReflectionsEffect.Parameters["WorldIT"].SetValue(Matrix.Transpose(Matrix.Invert(View)));
                        ReflectionsEffect.Parameters["Material"].SetValue(Track.ReflectionsTexture);
                        if (Options.ReflectionsTrack)
                        {
                            Track.DrawReflections(View, Proj, TrackTxeturingWorks, ReflectionsEffect);
                        }
                    }

                    // Финиш
                    SpriteRender.DrawFlags(Track.Objects[0], Track, View, Proj);

                    // Track.Objects[0] is always drawn as the finish flags. The remaining objects
                    // are passed with a zero-based index i - 1, so the object at 1 is index 0.
                    for (int i = 1; i < Track.Objects.Count; i++)
                    {
                        SpriteRender.DrawObjects(Track.Objects[i], Track, View, Proj, Camera.CameraFrustum, i - 1);
                    }
                }

                // рисуем машины
                DrawCarsF(View, Proj);

                if (Options.Particles)
                {
                    SpriteRender.Draw(WaterParticals, Track, View, Proj, WaterParticalsSprite);
                    SpriteRender.Draw(DustParticals, Track, View, Proj, DustParticalsSprite);
                    SpriteRender.Draw(DirtParticals, Track, View, Proj, DirtParticalsSprite);
                }

                // Снятие текущих данных в отображения
                CarsReflections();

                // Рисуем карту
                DrawMinimap();

                // Рисуем интерфейс
                SpriteBatch.Begin();
                DrawIntarface();
                SpriteBatch.End();

                //Бибикалки перед стартом
                if (RaceManager != null)
                {
                    // Countdown shown while StartTime is below 1. The sprite strip has 128-pixel
                    // frames. StartTime 0.5 gives frame 3 (x = 384) at scale 1.5. StartTime −0.3
                    // gives frame 2 (x = 256) at scale 1.7, and −1.5 gives frame 1 at scale 1.5.
                    // Within each second the scale shrinks from 2 toward 1.
                    if (RaceManager.StartTime < 1)
                    {
                        float scale = (-(-RaceManager.StartTime + 1) % 1) + 2;

                        SpriteBatch.Begin();
                        SpriteBatch.Draw(StartTimer, new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height) / 2, new Rectangle((3 - (int)(-RaceManager.StartTime + 1)) * 128, 0, 128, 128), Color.White, 0, new Vector2(64, 64), 1 * scale, SpriteEffects.None, 0);
                        SpriteBatch.End();
                    }
                }
            }
        }

        #region Нарисовать карту

        /// <summary>
        /// Draws the map in a unit square that the SpriteBatch transform stretches to
        /// MiniMapRectangle. Positions in 0..1 therefore become rectangle pixels, and the 0.001
        /// sprite scales become tiny fractions of the rectangle.
        /// </summary>
        private void DrawMinimap()
        {
            Matrix WVP = Matrix.CreateScale(new Vector3(MiniMapRectangle.Width, MiniMapRectangle.Height, 1)) * Matrix.CreateTranslation(new Vector3(MiniMapRectangle.X, MiniMapRectangle.Y, 0));
            if (DrawMiniMap)
            {
                if (Options.DrawMiniMap)
                {
                    SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone, null, WVP);

                    /// Рисуем подложку карты
                    if (DrawMiniMapBackgroung)
                    {
                        // Stretches a single texel from the middle of the checkpoint texture over
                        // the whole unit square, tinted with MiniMapBackgroundColor, to make a
                        // flat backdrop.
                        SpriteBatch.Draw(Checkpoint, new Rectangle(0, 0, 1, 1), new Rectangle(Checkpoint.Width / 2, Checkpoint.Height / 2, 1, 1), MiniMapBackgroundColor);
                    }

                    //Рисуем трассу
                    SpriteBatch.Draw(Track.MiniMap, new Rectangle(0, 0, 1, 1), new Rectangle(0, 0, Track.MiniMap.Width, Track.MiniMap.Height), Color.White, 0,
                        new Vector2(Track.MiniMap.Width, Track.MiniMap.Height) / 20000000.0f, SpriteEffects.FlipVertically, 0);

                    #region Рисуем контрольные точки
                    // Converts track coordinates to the unit square. A point's map position is (1
                    // − X·WH.X, Y·WH.Y), so world X is mirrored: X = 0 lands on the right edge and
                    // full track width on the left.
                    Vector2 WH = new Vector2(1, 1) / (new Vector2(Track.Width, Track.Height) * Track.MeterInPixel);

                    for (int i = 0; i < Track.Checkpoints.Count; i++)
                    {
                        Color Cl = Color.Green;
                        // The checkpoint the watched car is currently at is red; all others are
                        // green.
                        if (LookAtCar != null && LookAtCar.State.Checkpoint == i)
                        {
                            Cl = Color.Red;
                        }
                        SpriteBatch.Draw(Checkpoint, new Vector2(0, 0) + (new Vector2(-Track.Checkpoints[i].Pos.X, Track.Checkpoints[i].Pos.Y) * WH) +
                            new Vector2(1, 0), new Rectangle(0, 0, Checkpoint.Width, Checkpoint.Height), Cl, 0, new Vector2(Checkpoint.Width, Checkpoint.Height) / 2.0f, 0.001f, SpriteEffects.None, 0);
                    }
                    #endregion

                    #region Рисуем машинку
                    // Рисуем машинку
                    for (int i = 0; i < RaceCars.Count; i++)
                    {
                        Car Car = RaceCars[i];
                        if (Car == LookAtCar)
                        {
                            // The pointer is rotated by −CarRotationZ − π/2 to follow the car's
                            // heading in the mirrored map space. The watched car is white and
                            // every other car yellow, at the same scale.
                            SpriteBatch.Draw(Pointer, new Vector2(0, 0) + (new Vector2(-Car.Physics.Position.X, Car.Physics.Position.Y) * WH) +
                                new Vector2(1, 0), new Rectangle(0, 0, Pointer.Width, Pointer.Height), Color.White, -Car.Physics.CarRotationZ - MathHelper.PiOver2, new Vector2(Pointer.Width, Pointer.Height) / 2.0f, 0.001f, SpriteEffects.None, 0);
                        }
                        else
                        {
                            SpriteBatch.Draw(Pointer, new Vector2(0, 0) + (new Vector2(-Car.Physics.Position.X, Car.Physics.Position.Y) * WH) +
                                new Vector2(1, 0), new Rectangle(0, 0, Pointer.Width, Pointer.Height), Color.Yellow, -Car.Physics.CarRotationZ - MathHelper.PiOver2, new Vector2(Pointer.Width, Pointer.Height) / 2.0f, 0.001f, SpriteEffects.None, 0);
                        }
                    }

                    if (DrawMiniMapPlayersNames)
                    {
                        //Подписываем имена игроков рядом с машинками
                        for (int i = 0; i < RaceCars.Count; i++)
                        {
                            Car Car = RaceCars[i];
                            // Names are written for every car except the watched one, offset by
                            // +10 on X and −30 on Y in track units before scaling. Their scale of
                            // 0.0013 is relative to the map rectangle.
                            if (Car != LookAtCar)
                            {
                                Color Clr = Color.White * 0.7f;
                                SpriteBatch.DrawString(SpriteFont, Car.State.PlayerName, new Vector2(-Car.Physics.Position.X + 10, Car.Physics.Position.Y - 30) *WH +
                                    new Vector2(1, 0), Clr, 0, new Vector2(0, 0), 0.0013f, SpriteEffects.None, 0);
                            }
                        }
                    }
                    #endregion

                    SpriteBatch.End();
                }
            }
        }

        #endregion

        #region Нарисовать машинки и их шадовы
        /// <summary>
        /// Makes three passes over the cars that are on screen: shadows for cars within 50 units of
        /// the camera, then car bodies, then brake light and exhaust sprites. It finishes with
        /// screen-space names and race times for nearby cars other than the watched one.
        /// </summary>
        private void DrawCarsF(Matrix _View, Matrix _Proj)
        {
            float ShadowLength = 50; // С этого растояния тень прозрачнее
            float ReflectionLength = 50;
            float DistanceToShowWithn = 250;

            if (DrawCars && RaceCars != null)
            {
                // This frustum is built but not read again in this method; on-screen culling
                // relies on the OnScreen flags set in Update.
                BoundingFrustum CarCameraFrustum = new BoundingFrustum(_View * _Proj);

                for (int i = 0; i < RaceCars.Count; i++)
                {
                    if (!RaceCars[i].OnScreen)
                        continue;

                    float distanc = Vector3.Distance(Camera.CameraPos, RaceCars[i].Physics.Position);
                    if (distanc > ShadowLength)
                        continue;

                    // The shadow sampler is set to clamp before each shadow, presumably so the
                    // shadow texture does not wrap at its edges.
                    GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
                    CarShadow.DrawToTrack(RaceCars[i], CarShadowTexture, Track, _View, _Proj);
                }

                GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                GraphicsDevice.DepthStencilState = DepthStencilState.Default;

                // Рисование машин
                for (int i = 0; i < RaceCars.Count; i++)
                {
                    if (!RaceCars[i].OnScreen)
                        continue;

                    Car Car = RaceCars[i];

                    GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                    GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                    GraphicsDevice.BlendState = BlendState.Opaque;

                    // Машинка на которой камера сфокусирована
                    if (Car == LookAtCar || LookAtCar == null)
                    {
                        Car.Draw(Track, _View, _Proj, Car.CastomColor, BasicEffect, 1.0f);
                    }
                    else
                    {
                        float dist = Vector3.Distance(Car.Physics.Position, LookAtCar.Physics.Position);
                        // Fades other cars by their distance to the watched car: a = clamp((dist −
                        // 1.5) / 5, 0, 1). At dist 4, a = 0.5 and the car is alpha-blended. At 1.5
                        // or closer, a = 0, so the car is not drawn at all. From about 6.45 on, a
                        // ≥ 0.99 and the car is drawn opaque.
                        float a = Math.Max(Math.Min((dist - 1.5f) / 5.0f, 1.0f), 0.0f);

                        if (a < 0.99)
                        {
                            if (a > 0.01)
                            {
                                GraphicsDevice.BlendState = BlendState.AlphaBlend;
                                Car.Draw(Track, _View, _Proj, Car.CastomColor, BasicEffect, a);
                            }
                        }
                        else
                        {
                            //Основная (без отражения)
                            Car.Draw(Track, _View, _Proj, Car.CastomColor, BasicEffect, 1.0f);
                        }
                    }

                    //Отражение (для своей машинки)
                    if (Options.Reflections && ReflectionsWorks && Options.ReflectionsCars)
                    {
                        float distanc = Vector3.Distance(Camera.CameraPos, RaceCars[i].Physics.Position);
                        if (distanc <= ReflectionLength)
                        {
                            // Only the watched car gets the reflection pass, and only within 50
                            // units of the camera. It is drawn with depth read but not written,
                            // blended over the body just drawn.
                            if (RaceCars[i] == LookAtCar)
                            {
                                GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
                                GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                                GraphicsDevice.BlendState = BlendState.AlphaBlend;

                                Car.Render.DrawEffect(Car.Physics, _View, _Proj, ReflectionsEffect);
                            }
                        }
                    }
                }


                #region EFFECTS
                // Рисование спрайтовых эффектов (CPU варварский метод)
                int EffectsCount = 0;
                for (int i = 0; i < RaceCars.Count; i++)
                {
                    if (!RaceCars[i].OnScreen)
                        continue;

                    Car Car = RaceCars[i];

                    // Brake light sprites are placed at physics elements flagged Effect and
                    // EffectBrake, and only while Brake is non-zero. EffectsCount counts the valid
                    // entries, so stale positions past it from earlier frames are ignored.
                    if (Car.Physics.Brake != 0)
                    {
                        //Стоп-сигналы
                        for (int j = 0; j < Car.Physics.Elements.Count; j++)
                        {
                            Wheel W = Car.Physics.Elements[j];
                            if (W.Effect && W.EffectBrake)
                            {
                                if (EffectsPositions.Count <= EffectsCount)
                                {
                                    EffectsPositions.Add(Car.Physics.GetWheelPosition3D(j));
                                }
                                else
                                {
                                    EffectsPositions[EffectsCount] = Car.Physics.GetWheelPosition3D(j);
                                }
                                EffectsCount++;
                            }
                        }
                    }
                }

                SpriteRender.Draw(EffectsPositions, EffectsCount, 0.3f, BrakeLight, _View, _Proj);

                // Рисование пальб (CPU варварский метод)
                EffectsCount = 0;
                for (int i = 0; i < RaceCars.Count; i++)
                {
                    if (!RaceCars[i].OnScreen)
                        continue;

                    Car Car = RaceCars[i];

                    // Exhaust shots use the same Brake != 0 gate as the brake lights. On top of
                    // that, they need EffectExhaustPipe elements and an EngineShotPower below 1.
                    if (Car.Physics.Brake != 0)
                    {
                        for (int j = 0; j < Car.Physics.Elements.Count; j++)
                        {
                            Wheel W = Car.Physics.Elements[j];
                            if (W.Effect && W.EffectExhaustPipe && Car.Physics.EngineShotPower < 1.0f)
                            {
                                if (EffectsPositions.Count <= EffectsCount)
                                {
                                    EffectsPositions.Add(Car.Physics.GetWheelPosition3D(j));
                                }
                                else
                                {
                                    EffectsPositions[EffectsCount] = Car.Physics.GetWheelPosition3D(j);
                                }
                                EffectsCount++;
                            }
                        }
                    }
                }

                SpriteRender.Draw(EffectsPositions, EffectsCount, 0.3f, PapeShote, _View, _Proj);
                #endregion

                //Имена машин
                SpriteBatch.Begin();
                Matrix _mVP = _View * _Proj;
                float Scale = 0.5f;
                for (int i = 0; i < RaceCars.Count; i++)
                {
                    float distanc = Vector3.Distance(Camera.CameraPos, RaceCars[i].Physics.Position);
                    if (distanc > DistanceToShowWithn)
                        continue;
                    
                    if (LookAtCar == RaceCars[i] || (!RaceCars[i].OnScreen))
                        continue;

                    Car Car = RaceCars[i];

                    // Projects the car position to clip space. A non-positive Z means the car is
                    // behind the camera and is skipped. Otherwise the code divides by W, flips Y,
                    // and maps NDC −1..1 to 0..viewport size. For example, NDC (0, 0) becomes the
                    // screen centre (Width/2, Height/2).
                    Vector4 v1 = Vector4.Transform(Car.Physics.Position, _mVP);
                    if (v1.Z <= 0)
                        continue;
                    v1 = v1 / v1.W;
                    v1.Y = -v1.Y;
                    v1 = (v1 + Vector4.One) * 0.5f * new Vector4(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, 0, 0);

                    string PlayerName = Car.State.PlayerName;
                    var PlayerNameI = SpriteFont.MeasureString(PlayerName) * Scale;
                    // Text opacity is 1 − d/250, and the lift above the car is 50·(1 − d/250) + 20
                    // pixels. At 125 units the name is half transparent and 45 pixels up, and at
                    // 250 it is invisible and 20 pixels up. The text is centred using half its
                    // measured size.
                    SpriteBatch.DrawString(SpriteFont, PlayerName, new Vector2(v1.X, v1.Y - 50 * (1 - distanc / DistanceToShowWithn) - 20) - PlayerNameI * 0.5f, Color.White * (1 - distanc / DistanceToShowWithn), 0, Vector2.Zero, Scale, SpriteEffects.None, 0);

                    string RaceTime = Car.State.RaceTime.ToString("0.0") + "s";
                    var RaceTimeI = SpriteFont.MeasureString(RaceTime) * Scale;
                    // The race time goes one name-height below the name line, 8 pixels higher than
                    // a plain stacking would put it, with the same fade.
                    SpriteBatch.DrawString(SpriteFont, RaceTime, new Vector2(v1.X, v1.Y - 50 * (1 - distanc / DistanceToShowWithn) - 28 + PlayerNameI.Y) - RaceTimeI * 0.5f, Color.White * (1 - distanc / DistanceToShowWithn), 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
                }
                SpriteBatch.End();
            }
        }
        #endregion

 
        #region Экран отражений
        /// <summary>
        /// Swaps the temp and main target of the active size, so the frame just rendered becomes
        /// Screen or ScreenLarge for next frame's reflection pass. It then copies that frame to the
        /// back buffer. The large target is drawn shifted up by half the viewport height, so only
        /// its rows from H/2 to 1.5H are visible (rows 360–1080 for a 720-pixel screen).
        /// </summary>
        private void CarsReflections()
        {
            if (Options.Reflections && ReflectionsWorks)
            {
                GraphicsDevice.SetRenderTarget(null);

                //Текстура смазанная, искаженная и со сдвигом (линия перрессечения с поверхнолстью)
                if (Options.ReflectionsBigScreen)
                {
                    RenderTarget2D t = ScreenLargeTemp;
                    ScreenLargeTemp = ScreenLarge;
                    ScreenLarge = t;
                }
                else
                {
                    RenderTarget2D t = ScreenTemp;
                    ScreenTemp = Screen;
                    Screen = t;
                }

                SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);
                if (Options.ReflectionsBigScreen)
                {
                    SpriteBatch.Draw(ScreenLarge, new Vector2(0, -GraphicsDevice.Viewport.Height / 2), Color.White);
                }
                else
                {
                    SpriteBatch.Draw(Screen, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height), Color.White);
                }
                SpriteBatch.End();
            }
        }
        #endregion


        #region Интерфейс на экран
        /// <summary>
        /// Draws the speed panel for the watched car in a fixed 256×128 region at the top-left, and
        /// only when DrawCarSpeedTime is on. The lap line is added only while a RaceManager exists.
        /// </summary>
        private void DrawIntarface()
            {
                float Scale = 0.5f; // Масштаб текста

                if (LookAtCar != null && DrawCarSpeedTime)
                {
                    // Speed is the velocity length times 3.6, truncated when printed, so 20 gives
                    // 72. The time string truncates instead of rounding: RaceTime 12.37 shows as
                    // "12.3".
                    float speed = LookAtCar.Physics.Velocity.Length() * 3.6f;
                    string sec = "" + (int)LookAtCar.State.RaceTime + "." + (int)((LookAtCar.State.RaceTime % 1) * 10);

               
                // Панель
                SpriteBatch.Draw(CarInfo, new Rectangle(0, 0, 256, 128), Color.White);

                // Стрелочка напора
                int D = (int)(Math.Abs(LookAtCar.Physics.egas) * 22);
                // egas picks one of the needle frames: D = truncated |egas| × 22, laid out four
                // per row in 128×64 cells. D = 6 takes column 2, row 1, which is source (256, 64),
                // and egas = 1 gives D = 22, which is (256, 320).
                SpriteBatch.Draw(CarControls, new Rectangle(0, 0, 256, 128), new Rectangle((D % 4) * 128, (D / 4) * 64, 128, 64), Color.White);

                // Скорость и время
                SpriteBatch.DrawString(SpriteFont, "" + (int)speed, new Vector2(93, 2), new Color(220, 0, 0), 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
                SpriteBatch.DrawString(SpriteFont, "" + sec, new Vector2(93, 32), new Color(220, 0, 0), 0, Vector2.Zero, Scale, SpriteEffects.None, 0);

                //Круги
                if (RaceManager != null)
                {
                    // The lap count is clamped to the total, so a car that finished a 3-lap race
                    // on lap 4 still shows 3/3.
                    SpriteBatch.DrawString(SpriteFont, "" + Math.Min(LookAtCar.State.Lap, RaceManager.Laps) + "/" + RaceManager.Laps, new Vector2(93, 62), new Color(220, 0, 0), 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
                }  
            }
        }

      
        #endregion
        #endregion
    }
}
