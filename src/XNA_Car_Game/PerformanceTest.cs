/*
 * Runs an automatic graphics tuning screen. It plays a replay car on a track behind a small GUI,
 * measures a smoothed frame rate, and lowers the engine's quality options until that rate reaches
 * the chosen target. Draw updates the smoothed FPS and counts frames. Once 60 frames have passed
 * since the last level change, Update compares FPS with TargetFps and either drops one level or
 * shows the Ok button. Picking a target button restarts the search from the highest level, and Ok
 * saves Engine.Options and raises OkEvent so the owner can leave this mode.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using GUI;

 

namespace XNA_Car_Game
{
    /// <summary>
    /// Test performance and set best graphycs properites for it
    /// </summary>
    public class PerformanceTest : GameMode
    {
        /// <summary>
        /// Engine whose Options are changed and saved, and whose camera, track and cars are set up
        /// for the test scene.
        /// </summary>
        private Car_Engine.EngineMain Engine;
        private GUI.GUI GUI;

        /// <summary>
        /// Current FPS
        /// </summary>
        public float FPS;
        /// <summary>
        /// Target FPS for performance
        /// </summary>
        public float TargetFps = 30;
        /// <summary>
        /// Shows the smoothed FPS; Update rewrites its text every call.
        /// </summary>
        private Lable FPS_Lable;
        /// <summary>
        /// Waiting and Ok take turns being visible: Waiting while levels are still being tried, Ok
        /// once the FPS check passes or no lower level remains.
        /// </summary>
        private Lable Waiting;
        private Button Ok;
        /// <summary>
        /// Highest level handled by the switch in SetGraphycsLevel; every new target starts again
        /// from here.
        /// </summary>
        private int MaxGraphycsLevel = 6;
        private int GraphycsLevel = 6;
        /// <summary>
        /// Target buttons in the order 20, 25, 30, 40, 50, 55; ButtonsColors indexes this list by
        /// that order, so adding a button also means extending its switch.
        /// </summary>
        private List<Button> FPS_Buttons = new List<Button>();
        /// <summary>
        /// Number of Draw calls to wait after a level change before Update judges FPS again, giving
        /// the smoothed value time to settle on the new settings.
        /// </summary>
        private int MaxGraphycsLevelChengeCounter = 60;
        /// <summary>
        /// Draw calls since the last SetGraphycsLevel; Draw caps it at
        /// MaxGraphycsLevelChengeCounter and SetGraphycsLevel resets it to 0.
        /// </summary>
        private int GraphycsLevelChengeCounter = 0;

        /// <summary>
        /// Raised by the Ok button after the options are saved, with the button as sender and null
        /// arguments.
        /// </summary>
        public event EventHandler OkEvent;

        /// <summary>
        /// Setup
        /// </summary>
        /// <param name="_Engine"></param>
        /// <param name="_GUI"></param>
        public PerformanceTest(Car_Engine.EngineMain _Engine, GUI.GUI _GUI)
        {
            this.Engine = _Engine;
            this.GUI = _GUI;
            // The GUI must exist before LoadGameScene, because the SetTargetFps call there
            // recolours the buttons and toggles Waiting and Ok.
            CreateGUI();
            LoadGameScene();
        }

        private void CreateGUI()
        {
                // Clears whatever the previous mode left in the GUI before this screen is built.
                GUI.Reset();
                // Top strip, full width and 0.191 of the height; the sizes and positions of child
                // elements below are fractions of their parent.
                global::GUI.Image Image = new global::GUI.Image();
                Image.Color = new Color(51, 181, 198);
                Image.Rectangle.Size = new Vector2(1, 0.191f);
                Image.PhysicalThis = false;
                GUI.MainElement.Add(Image);

                // Thin white vertical divider at 0.618 of the strip width, between the left block
                // and the right block.
                global::GUI.Image Image2 = new global::GUI.Image();
                Image2.Color = Color.White;
                Image2.Rectangle.Size = new Vector2(0.005f, 1);
                Image2.Rectangle.Position = new Vector2(0.618f, 0);
                Image2.PhysicalThis = false;
                Image.Add(Image2);

                // Left 0.618 of the strip, holding the title row and the target FPS row.
                GUIElement GUIBlock = new GUIElement();
                GUIBlock.Rectangle.Size = new Vector2(0.618f, 1);
                Image.Add(GUIBlock);

                // Right 0.382 of the strip, which holds the Waiting label and the Ok button.
                GUIElement GUIBlock2 = new GUIElement();
                GUIBlock2.Rectangle.Position = new Vector2(0.618f, 0);
                GUIBlock2.Rectangle.Size = new Vector2(0.382f, 1);
                Image.Add(GUIBlock2);

                // Title row takes the top 0.382 of the left block; GUIBlock4 takes the remaining
                // 0.618 below it.
                GUIElement GUIBlock3 = new GUIElement();
                GUIBlock3.Rectangle.Size = new Vector2(1, 0.382f);
                GUIBlock.Add(GUIBlock3);

                GUIElement GUIBlock4 = new GUIElement();
                GUIBlock4.Rectangle.Position = new Vector2(0, 0.382f);
                GUIBlock4.Rectangle.Size = new Vector2(1, 0.618f);
                GUIBlock.Add(GUIBlock4);
                
                // The target FPS row is split again: 0.382 for the caption and 0.618 for the
                // buttons.
                GUIElement GUIBlock5 = new GUIElement();
                GUIBlock5.Rectangle.Size = new Vector2(0.382f, 1);
                GUIBlock4.Add(GUIBlock5);

                GUIElement GUIBlock6 = new GUIElement();
                GUIBlock6.Rectangle.Position = new Vector2(0.382f, 0);
                GUIBlock6.Rectangle.Size = new Vector2(0.618f, 1);
                GUIBlock4.Add(GUIBlock6);

                

                Lable label = new Lable();
                label.Text = "Automatic performance tuning";
                label.Color = Color.White;
                label.Rectangle.Position = new Vector2(-0.118f, 0);
                label.Rectangle.X.Type = GUIValueTypes.Center;
                label.Rectangle.Y.Type = GUIValueTypes.Center;
                GUIBlock3.Add(label);

                label = new Lable();
                label.Text = "Target FPS:";
                label.Rectangle.Position = new Vector2(0, 0);
                label.Rectangle.X.Type = GUIValueTypes.Center;
                label.Rectangle.Y.Type = GUIValueTypes.Center;
                GUIBlock5.Add(label);

                // The first button sits at the left edge of the button block; each later one is
                // placed after the button before it.
                Button button = new Button();
                button.Text = "20";
                button.ClickLeftEvent += (GUIElement _E) =>
                    {
                        SetTargetFps(20);
                    };
                button.Lable.Color = Color.Black;
                button.Rectangle.Size = new Vector2(0.13f, 0.618f);
                button.Rectangle.Position = new Vector2(0, 0);
                button.Rectangle.Y.Type = GUIValueTypes.Center;
                GUIBlock6.Add(button);
                FPS_Buttons.Add(button);

                button = new Button();
                button.Text = "25";
                button.ClickLeftEvent += (GUIElement _E) =>
                {
                    SetTargetFps(25);
                };
                button.Lable.Color = Color.Black;
                button.Rectangle.Size = new Vector2(0.13f, 0.618f);
                button.Rectangle.Y.Type = GUIValueTypes.Center;
                GUIBlock6.Add(button);
                // After Add the new button is the last child, so Count - 2 is the button added
                // just before it; setting this before Add would pick the wrong neighbour. AfterEnd
                // with X 0.01 starts the button a small gap after that neighbour.
                button.Rectangle.StickHorizontal = button.ParentElement.Elements[button.ParentElement.Elements.Count - 2];
                button.Rectangle.X.Type = GUIValueTypes.AfterEnd;
                button.Rectangle.Position = new Vector2(0.01f, 0);
                FPS_Buttons.Add(button);

                button = new Button();
                button.Text = "30";
                button.ClickLeftEvent += (GUIElement _E) =>
                {
                    SetTargetFps(30);
                };
                button.Lable.Color = Color.Black;
                // The 30 button starts highlighted because LoadGameScene selects 30 as the first
                // target.
                button.Color = Color.GreenYellow;
                button.Rectangle.Size = new Vector2(0.13f, 0.618f);
                button.Rectangle.Y.Type = GUIValueTypes.Center;
                GUIBlock6.Add(button);
                button.Rectangle.StickHorizontal = button.ParentElement.Elements[button.ParentElement.Elements.Count - 2];
                button.Rectangle.X.Type = GUIValueTypes.AfterEnd;
                button.Rectangle.Position = new Vector2(0.01f, 0);
                FPS_Buttons.Add(button);

                button = new Button();
                button.Text = "40";
                button.ClickLeftEvent += (GUIElement _E) =>
                {
                    SetTargetFps(40);
                };
                button.Lable.Color = Color.Black;
                button.Rectangle.Size = new Vector2(0.13f, 0.618f);
                button.Rectangle.Y.Type = GUIValueTypes.Center;
                GUIBlock6.Add(button);
                button.Rectangle.StickHorizontal = button.ParentElement.Elements[button.ParentElement.Elements.Count - 2];
                button.Rectangle.X.Type = GUIValueTypes.AfterEnd;
                button.Rectangle.Position = new Vector2(0.01f, 0);
                FPS_Buttons.Add(button);

                button = new Button();
                button.Text = "50";
                button.ClickLeftEvent += (GUIElement _E) =>
                {
                    SetTargetFps(50);
                };
                button.Lable.Color = Color.Black;
                button.Rectangle.Size = new Vector2(0.13f, 0.618f);
                button.Rectangle.Y.Type = GUIValueTypes.Center;
                GUIBlock6.Add(button);
                button.Rectangle.StickHorizontal = button.ParentElement.Elements[button.ParentElement.Elements.Count - 2];
                button.Rectangle.X.Type = GUIValueTypes.AfterEnd;
                button.Rectangle.Position = new Vector2(0.01f, 0);
                FPS_Buttons.Add(button);

                button = new Button();
                button.Text = "55";
                button.ClickLeftEvent += (GUIElement _E) =>
                {
                    SetTargetFps(55);
                };
                button.Lable.Color = Color.Black;
                button.Rectangle.Size = new Vector2(0.13f, 0.618f);
                button.Rectangle.Y.Type = GUIValueTypes.Center;
                GUIBlock6.Add(button);
                button.Rectangle.StickHorizontal = button.ParentElement.Elements[button.ParentElement.Elements.Count - 2];
                button.Rectangle.X.Type = GUIValueTypes.AfterEnd;
                button.Rectangle.Position = new Vector2(0.01f, 0);
                FPS_Buttons.Add(button);

                // Fills the right 0.618 of GUIBlock2; Waiting and Ok are both centred in it, so
                // they occupy the same spot.
                GUIElement GUIBlock7 = new GUIElement();
                GUIBlock7.Rectangle.Position = new Vector2(0.382f, 0);
                GUIBlock7.Rectangle.Size = new Vector2(0.618f, 1);
                GUIBlock2.Add(GUIBlock7);

                label = new Lable();
                label.Text = "Waiting...";
                label.Color = Color.White;
                label.Rectangle.X.Type = GUIValueTypes.Center;
                label.Rectangle.Y.Type = GUIValueTypes.Center;
                GUIBlock7.Add(label);
                Waiting = label;

                button = new Button();
                button.Rectangle.Size = new Vector2(0.618f, 0.618f);
                button.Lable.Color = Color.Black;
                button.Text = "Ok";
                button.Rectangle.X.Type = GUIValueTypes.Center;
                button.Rectangle.Y.Type = GUIValueTypes.Center;
                // Stays hidden until Update decides the tuning is finished.
                button.VisiblePhysicalEnable = false;
                button.ClickLeftEvent += (GUIElement _E) =>
                    {
                        // Stores the options the tuning left in Engine.Options before the owner is
                        // told to move on.
                        Engine.Options.Save();
                        if (OkEvent != null) OkEvent(button, null);
                    };
                GUIBlock7.Add(button);
                Ok = button;

                // Added directly to MainElement at y 0.191, just under the strip.
                FPS_Lable = new Lable();
                FPS_Lable.Text = "FPS : " + FPS;
                FPS_Lable.Rectangle.Position = new Vector2(0, 0.191f);
                FPS_Lable.Color = Color.White;
                this.GUI.MainElement.Add(FPS_Lable);
        }

        private void LoadGameScene()
        {
            // Sets up a moving scene to measure: replay camera, a track, and a single car loaded
            // from a stored replay file. Existing cars are removed first so only the replay car is
            // drawn and followed.
            Engine.Camera.ProjectionMove = false;
            Engine.Camera.Mod = Car_Engine.CameraMod.Replay;
            Engine.LoadTrack(1, 2, 2);
            Engine.RemoveAllCars();
            Engine.LookAtCar = Engine.LoadCarFromReplay(AndroidFileIO.DataHalperAndroid.ReadFile(System.IO.Path.Combine(@"Replays\MainMenu", @"Map=1 (W,H)=2,300 Car 3 Time=132,14060.rep")));
     
            // SetTargetFps(30) also resets to MaxGraphycsLevel and sets the Waiting and Ok state,
            // so tuning starts at 30 FPS from the highest level.
            SetGraphycsLevel(MaxGraphycsLevel);
            SetTargetFps(30);
        }

        private void ButtonsColors(int _FPS)
        {
            // Clears every highlight first so only one button ends up green.
            for (int i = 0; i < FPS_Buttons.Count; i++)
            {
                FPS_Buttons[i].Color = Color.White;
            }

            // A value outside the six cases leaves Num at 0 and highlights the 20 button.
            int Num = 0;
            switch (_FPS)
            {
                case 20:
                    Num = 0;
                    break;
                case 25:
                    Num = 1;
                    break;
                case 30:
                    Num = 2;
                    break;
                case 40:
                    Num = 3;
                    break;
                case 50:
                    Num = 4;
                    break;
                case 55:
                    Num = 5;
                    break;
            }

            FPS_Buttons[Num].Color = Color.GreenYellow;
        }

        private void SetTargetFps(float _FPS)
        {
            // Adding 0.001 before truncating keeps a value like 29.9999 from becoming 29, which
            // would miss case 30 and fall back to index 0.
            ButtonsColors((int)(_FPS + 0.001f));
            TargetFps = _FPS;
            // Seeding the smoothed FPS with the target keeps an old reading, taken at other
            // settings, from driving the first decision.
            FPS = TargetFps;
            // Each new target restarts at top quality, and SetGraphycsLevel zeroes the frame
            // counter so the next check waits another 60 frames.
            SetGraphycsLevel(MaxGraphycsLevel);
            // Tuning is running again, so the Ok button is hidden even if it was already shown.
            Waiting.VisiblePhysicalEnable = true;
            Ok.VisiblePhysicalEnable = false;
        }

        private void SetGraphycsLevel(int _N)
        {
            // Out-of-range levels are ignored without touching the counter or the options;
            // Update's GraphycsLevel > 0 test is what keeps it from trying level -1.
            if (_N > MaxGraphycsLevel || _N < 0)
                return;

            GraphycsLevelChengeCounter = 0;
            GraphycsLevel = _N;

            // Each level adds one step over the level below: 1 adds map texturing, 2 lowers
            // TrackQualityLavel from 4 to 2, 3 adds map objects, 4 adds particles, 5 lowers
            // TrackQualityLavel to 1, and 6 adds reflections and car reflections. Wheel traces,
            // track reflections and big-screen reflections are off at every level.
            switch (GraphycsLevel)
            {
                case 0:
                    Engine.Options.TrackQualityLavel = 4;
                    Engine.Options.DrawWheelsTrace = false;
                    Engine.Options.MapObjects = false;
                    Engine.Options.Particles = false;
                    Engine.Options.Reflections = false;
                    Engine.Options.ReflectionsTrack = false;
                    Engine.Options.ReflectionsCars = false;
                    Engine.Options.ReflectionsBigScreen = false;
                    Engine.Options.MapTexturing = false;
                    break;

                case 1:
                    Engine.Options.TrackQualityLavel = 4;
                    Engine.Options.DrawWheelsTrace = false;
                    Engine.Options.MapObjects = false;
                    Engine.Options.Particles = false;
                    Engine.Options.Reflections = false;
                    Engine.Options.ReflectionsTrack = false;
                    Engine.Options.ReflectionsCars = false;
                    Engine.Options.ReflectionsBigScreen = false;
                    Engine.Options.MapTexturing = true;
                    break;
                case 2:
                    Engine.Options.TrackQualityLavel = 2;
                    Engine.Options.DrawWheelsTrace = false;
                    Engine.Options.MapObjects = false;
                    Engine.Options.Particles = false;
                    Engine.Options.Reflections = false;
                    Engine.Options.ReflectionsTrack = false;
                    Engine.Options.ReflectionsCars = false;
                    Engine.Options.ReflectionsBigScreen = false;
                    Engine.Options.MapTexturing = true;
                    break;
                case 3:
                    Engine.Options.TrackQualityLavel = 2;
                    Engine.Options.DrawWheelsTrace = false;
                    Engine.Options.MapObjects = true;
                    Engine.Options.Particles = false;
                    Engine.Options.Reflections = false;
                    Engine.Options.ReflectionsTrack = false;
                    Engine.Options.ReflectionsCars = false;
                    Engine.Options.ReflectionsBigScreen = false;
                    Engine.Options.MapTexturing = true;
                     break;
                case 4:
                    Engine.Options.TrackQualityLavel = 2;
                    Engine.Options.DrawWheelsTrace = false;
                    Engine.Options.MapObjects = true;
                    Engine.Options.Particles = true;
                    Engine.Options.Reflections = false;
                    Engine.Options.ReflectionsTrack = false;
                    Engine.Options.ReflectionsCars = false;
                    Engine.Options.ReflectionsBigScreen = false;
                    Engine.Options.MapTexturing = true;
                     break;
                case 5:
                    Engine.Options.TrackQualityLavel = 1;
                    Engine.Options.DrawWheelsTrace = false;
                    Engine.Options.MapObjects = true;
                    Engine.Options.Particles = true;
                    Engine.Options.Reflections = false;
                    Engine.Options.ReflectionsTrack = false;
                    Engine.Options.ReflectionsCars = false;
                    Engine.Options.ReflectionsBigScreen = false;
                    Engine.Options.MapTexturing = true;
                     break;
                case 6:
                    Engine.Options.TrackQualityLavel = 1;
                    Engine.Options.DrawWheelsTrace = false;
                    Engine.Options.MapObjects = true;
                    Engine.Options.Particles = true;
                    Engine.Options.Reflections = true;
                    Engine.Options.ReflectionsTrack = false;
                    Engine.Options.ReflectionsCars = true;
                    Engine.Options.ReflectionsBigScreen = false;
                    Engine.Options.MapTexturing = true;
                     break;
            }
        }

        public override void Update(GameTime _GameTime)
        {
            FPS_Lable.Text = "FPS : " + FPS;

            // Decides only after the counter has reached its cap. If it is too slow and not yet at
            // level 0, it drops one level, which resets the counter. Otherwise, because it is fast
            // enough or already at level 0, tuning ends and Ok replaces Waiting. Example: target
            // 30, FPS 27 at level 6 after 60 frames gives level 5 and another 60-frame wait.
            if (GraphycsLevelChengeCounter >= MaxGraphycsLevelChengeCounter && FPS < TargetFps && GraphycsLevel > 0)
                SetGraphycsLevel(GraphycsLevel - 1);
            else if (GraphycsLevelChengeCounter >= MaxGraphycsLevelChengeCounter)
            {
                Waiting.VisiblePhysicalEnable = false;
                Ok.VisiblePhysicalEnable = true;
            }
        }

        public override void Draw(GameTime _GameTime)
        {
            // Seconds since the previous frame; this can be 0.
            float Time = (float)_GameTime.ElapsedGameTime.TotalSeconds;
            // Exponential moving average that moves FPS 3% of the way toward the instant rate
            // 1/Time each frame. Example: FPS 30 and a 0.05 s frame (20 FPS) give 30 + (20 - 30) *
            // 0.03 = 29.7.
            FPS = MathHelper.Lerp(FPS, 1 / Time, 0.03f);
            // A zero frame time makes 1/Time infinite, and Lerp carries that into FPS. Resetting
            // to 0 lets later frames average back up instead of staying stuck at infinity or NaN.
            if (float.IsNaN(FPS)|| float.IsInfinity(FPS))
            {
                FPS = 0;
            }

            // Counted in Draw, so the wait is measured in rendered frames; the cap keeps Update's
            // comparison true once it has been reached.
            if (GraphycsLevelChengeCounter < MaxGraphycsLevelChengeCounter)
                GraphycsLevelChengeCounter += 1;

        }
    }
}
