/*
 * Runs a timed challenge race. The constructor rebuilds the GUI with Back, Checkpoint and Restart
 * buttons, then prepares the engine scene. That scene loads up to three stored replay cars as
 * Bronze, Silver and Gold opponents and attaches a new RaceManager. When that manager fires
 * RaceEnd, the player's race time is graded against the challenge's three target times, prize
 * money is credited, and the best score for the challenge ID is kept in the profile and saved.
 * RaceEndEvent is then raised, and PrizeMoney holds the award for listeners to read.
 */
using System;
using System.Linq;
using System.IO;

namespace XNA_Car_Game {
    class RaceMode : GameMode {
        Car_Engine.EngineMain Engine;
        GUI.GUI GUI;
        String ChallengeRepDir = "";
        PlayerProfile Player;
        public Car_Engine.Challenge Challenge;
        public event EventHandler BackEvent;
        public event EventHandler RaceEndEvent;
        public int PrizeMoney;

        public RaceMode(Car_Engine.EngineMain _Engine, GUI.GUI _GUI,PlayerProfile _Player, Car_Engine.Challenge _Challenge) {            
            Engine = _Engine;
            GUI = _GUI;
            Player = _Player;
            Challenge = _Challenge;
            // Folder holding this challenge's replays; LoadGameScene looks in it for 1.rep, 2.rep
            // and 3.rep.
            ChallengeRepDir = "Replays\\Challenges\\" + Challenge.ID;
            // GUI is built before the scene; Restart later reruns only LoadGameScene, so the
            // buttons survive restarts.
            CreateGUI();
            LoadGameScene();
        }

        void CreateGUI() {
            GUI.Reset();

            GUI.Button ExitButton = new GUI.Button();
            ExitButton.Text = "Back";
            ExitButton.Color = Microsoft.Xna.Framework.Color.White * 0.3f;
            ExitButton.Lable.Color = Microsoft.Xna.Framework.Color.Black;
            ExitButton.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(0.15f,0.15f);
            // All three buttons share size 0.15 and the BeforeEnd X type, so their X positions 0,
            // 0.15 and 0.3 set them edge to edge in one row.
            ExitButton.Rectangle.X.Type = global::GUI.GUIValueTypes.BeforeEnd;            
            // The sender passed to listeners is the button itself, with null event args; nothing
            // happens when no one has subscribed.
            ExitButton.ClickLeftEvent += (GUI.GUIElement _E) => {
                if(BackEvent != null) {
                    BackEvent(ExitButton, null);
                }                
            };
            GUI.MainElement.Add(ExitButton);

            GUI.Button ToLastCheckPointButton = new GUI.Button();
            ToLastCheckPointButton.Text = "Checkpoint";
            ToLastCheckPointButton.Color = Microsoft.Xna.Framework.Color.White * 0.3f;
            ToLastCheckPointButton.Lable.Color = Microsoft.Xna.Framework.Color.Black;
            ToLastCheckPointButton.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0.15f,0);
            ToLastCheckPointButton.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(0.15f, 0.15f);
            ToLastCheckPointButton.Rectangle.X.Type = global::GUI.GUIValueTypes.BeforeEnd;            
            ToLastCheckPointButton.ClickLeftEvent += (GUI.GUIElement _E) => {
                ToLastCheckPoint();
            };
            GUI.MainElement.Add(ToLastCheckPointButton);

            GUI.Button RestartButton = new GUI.Button();
            RestartButton.Text = "Restart";
            RestartButton.Color = Microsoft.Xna.Framework.Color.White * 0.3f;
            RestartButton.Lable.Color = Microsoft.Xna.Framework.Color.Black;
            RestartButton.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0.3f, 0);
            RestartButton.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(0.15f,0.15f);
            RestartButton.Rectangle.X.Type = global::GUI.GUIValueTypes.BeforeEnd;            
            // Restart rebuilds the scene rather than resetting the car, which gives a fresh
            // RaceManager and reloads the replay opponents.
            RestartButton.ClickLeftEvent += (GUI.GUIElement _E) => {
                LoadGameScene();

            };
            GUI.MainElement.Add(RestartButton);
        }

        /// <summary>
        /// Safe to call repeatedly: replay cars from an earlier run are removed first, so
        /// restarting does not stack duplicate opponents. The minimap is pinned as a 300 by 300
        /// pixel square in the top-right corner of the viewport.
        /// </summary>
        void LoadGameScene() {
            Race_Android_Debag_Version.AdsManager.ShowIntAds();
            Engine.RemoveReplayCars();
            Engine.DrawMiniMap = true;
            Engine.MiniMapRectangle = new Microsoft.Xna.Framework.Rectangle(Engine.GraphicsDevice.Viewport.Width - 300, 0, 300, 300);
            Engine.DrawCarSpeedTime = true;
            Engine.Camera.Mod = Car_Engine.CameraMod.Race;
            Engine.Camera.ProjectionMove = false;

            Car_Engine.Car ReplayCar;
            // Each replay is optional: a missing file, or a load that returns null, just leaves
            // that medal opponent out of the race.
            if (AndroidFileIO.DataHalperAndroid.FileExist(Path.Combine(ChallengeRepDir, "1.rep"))) {
                ReplayCar = Engine.LoadCarFromReplay(AndroidFileIO.DataHalperAndroid.ReadFile(Path.Combine(ChallengeRepDir, "1.rep")));
                if (ReplayCar != null) {
                    ReplayCar.State.PlayerName = "Bronze";
                    ReplayCar.CastomColor = Microsoft.Xna.Framework.Color.Brown;
                }                
            }
            if (AndroidFileIO.DataHalperAndroid.FileExist(Path.Combine(ChallengeRepDir, "2.rep"))) {
                ReplayCar = Engine.LoadCarFromReplay(AndroidFileIO.DataHalperAndroid.ReadFile(Path.Combine(ChallengeRepDir, "2.rep")));
                if (ReplayCar != null) {
                    ReplayCar.State.PlayerName = "Silver";
                    ReplayCar.CastomColor = Microsoft.Xna.Framework.Color.Silver;
                }
            }
            if (AndroidFileIO.DataHalperAndroid.FileExist(Path.Combine(ChallengeRepDir, "3.rep"))) {
                ReplayCar = Engine.LoadCarFromReplay(AndroidFileIO.DataHalperAndroid.ReadFile(Path.Combine(ChallengeRepDir, "3.rep")));
                if (ReplayCar != null) {
                    ReplayCar.State.PlayerName = "Gold";
                    ReplayCar.CastomColor = Microsoft.Xna.Framework.Color.Gold;
                }
            }
            // The manager tracks Engine.LookAtCar for the configured lap count and direction;
            // RaceEnd is hooked on every new manager, so each restart keeps grading working.
            Engine.RaceManager = new Car_Engine.RaceManager(Engine.LookAtCar, Challenge.Laps, Challenge.Forward,Engine);
            Engine.RaceManager.RaceEnd += RaceEnd;

            // Forces a collection right after the loading work, before the race begins.
            GC.Collect();
        }

        /// <summary>
        /// Moves the player's car back to the previous checkpoint in race order. Forward races step
        /// the index down, clamped at 0. Reverse races step it up, clamped at Checkpoints.Count -
        /// 1. For example, with 10 checkpoints, a reverse race at checkpoint 9 stays at 9.
        /// </summary>
        void ToLastCheckPoint() {
            if (Challenge.Forward) {
                Engine.Track.SetCarToStart(Engine.RaceManager.Car.Physics, Engine.RaceManager.TrackForward, Math.Max(Engine.RaceManager.Car.State.Checkpoint - 1, 0));
            } else {
                Engine.Track.SetCarToStart(Engine.RaceManager.Car.Physics, Engine.RaceManager.TrackForward, Math.Min(Engine.RaceManager.Car.State.Checkpoint + 1, Engine.Track.Checkpoints.Count-1));
            }
        }

        void RaceEnd() {
            Engine.RemoveReplayCars();
            // Once the race is over, the player's car is flagged as driven from replay data.
            Engine.RaceManager.Car.FromReplay = true;
            

            float Time = Engine.RaceManager.Car.State.RaceTime;
            int Prize = 0;
            int Score = 0;
            // Strict less-than, checked from tier 3 down, so TargetTime3 is the tightest time.
            // With targets 60/50/40 for tiers 1/2/3, a time of 45 fails the check against 40 and
            // passes the check against 50, earning Prize2 and score 2. A time of exactly 60 earns
            // nothing.
            if (Time < Challenge.TargetTime3) {
                Prize = Challenge.Prize3;
                Score = 3;
            } else if (Time < Challenge.TargetTime2) {
                Prize = Challenge.Prize2;
                Score = 2;
            } else if (Time < Challenge.TargetTime1) {
                Prize = Challenge.Prize1;
                Score = 1;
            }
            // Money is added on every finish, but the stored score only ever rises, because
            // Math.Max keeps the best result.
            Player.Money += Prize;
            PrizeMoney = Prize;
            // Pads the list with zeros so Challenge.ID is a valid index; for example, Count 2 with
            // ID 4 adds three zeros.
            while (Player.Prizes.Count <= Challenge.ID) {
                Player.Prizes.Add(0);
            }
            Player.Prizes[Challenge.ID] = Math.Max(Player.Prizes[Challenge.ID], Score);
            Player.Save();

            // Raised only after the profile is saved, so listeners see the updated money and
            // scores.
            if (RaceEndEvent != null) {
                RaceEndEvent(this, null);
            }
        }
    }
}
