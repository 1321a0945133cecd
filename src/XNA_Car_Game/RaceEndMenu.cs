/*
 * Builds the screen shown after a challenge race. It shows a results panel with the player's race
 * time, the prize earned, a place badge and the challenge's three target times and prizes, plus
 * Replay, Main menu and Challenges buttons. GetPlace ranks the race time against the challenge
 * targets, and CalcPrize turns that place into the matching prize. Each button only raises its
 * event, leaving the next step to the owner. LoadGameScene switches the camera to replay mode at
 * normal speed with the minimap off.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GUI;
using Car_Engine;

namespace XNA_Car_Game
{
    /// <summary>
    /// Race end screen
    /// </summary>
    public class RaceEndMenu : GameMode
    {
        private EngineMain Engine;
        private GUI.GUI GUI;
        /// <summary>
        /// Supplies the target times and prizes that are shown and used to rank the race time.
        /// </summary>
        private Challenge Challenge;

        /// <summary>
        /// Raised when replay button is clicked 
        /// </summary>
        public event EventHandler ReplayEvent;           //Raised when replay button is clicked 
        /// <summary>
        /// Raised when main menu button is clicked 
        /// </summary>
        public event EventHandler MainMenuEvent;         //Raised when main menu button is clicked 
        /// <summary>
        /// Raised when ChallengesMenu menu button is clicked 
        /// </summary>
        public event EventHandler ChallengesMenuEvent;   //Raised when ChallengesMenu menu button is clicked 

        /// <summary>
        /// Setup
        /// </summary>
        /// <param name="_Engine"></param>
        /// <param name="_GUI"></param>
        /// <param name="_Challenge">Opponent config was used</param>
        public RaceEndMenu(EngineMain _Engine, GUI.GUI _GUI, Challenge _Challenge)
        {
            this.Engine = _Engine;
            this.GUI = _GUI;
            this.Challenge = _Challenge;
            CreateGUI();
            LoadGameScene();

        }
        


        private void CreateGUI()
        {
            
            // Clears the previous mode's elements before the results screen is built.
            GUI.Reset();

            // Results panel centred on screen at 0.35 by 0.6 of its size; the other elements are
            // placed relative to it.
            global::GUI.Image BackImage = new global::GUI.Image();
            BackImage.Texture = Engine.Content.Load<Texture2D>(@"GUI\Results");

            BackImage.Rectangle.X.Type = GUIValueTypes.Center;
            BackImage.Rectangle.Y.Type = GUIValueTypes.Center;
            BackImage.Rectangle.Size = new Vector2(0.35f,0.6f);
            BackImage.Enable = false;
            GUI.MainElement.Add(BackImage);

            Lable lable;

            // Invisible column (White * 0 is fully transparent) at 0.22 of the panel width that
            // holds the three target time labels; PrisesImage below does the same at 0.57 for the
            // prizes.
            global::GUI.Image TimesImage = new global::GUI.Image();
            TimesImage.Rectangle.Position = new Vector2(0.22f, 0);
            TimesImage.Rectangle.Size = new Vector2(0.28f, 1);
            TimesImage.Color = Color.White * 0;
            TimesImage.Physical = false;
            BackImage.Add(TimesImage);

            global::GUI.Image PrisesImage = new global::GUI.Image();
            PrisesImage.Rectangle.Position = new Vector2(0.57f, 0);
            PrisesImage.Rectangle.Size = new Vector2(0.28f, 1);
            PrisesImage.Color = Color.White * 0;
            PrisesImage.Physical = false;
            BackImage.Add(PrisesImage);

            lable = new Lable();
            // The player's race time, read from the car held by RaceManager.
            lable.Text = Engine.RaceManager.Car.State.RaceTime + " sec";
            lable.Color = Color.Black;
            lable.Rectangle.Position = new Vector2(0.3f, 0.73f);
            lable.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
            BackImage.Add(lable);

            lable = new Lable();
            // Prize for the place earned, so it shows 0$ when no target was beaten.
            lable.Text = CalcPrize(GetPlace()) + "$";
            lable.Color = Color.Black;
            lable.Rectangle.Position = new Vector2(0.3f, 0.62f);
            lable.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
            BackImage.Add(lable);

            // Place 0 means no target was beaten and no badge is shown; otherwise the texture is
            // named "Place" plus the number, for example Place2.
            int Place = GetPlace();
            if (Place != 0)
            {
                global::GUI.Image PlaceImage = new global::GUI.Image();
                PlaceImage.Texture = Engine.Content.Load<Texture2D>(@"GUI\Challenges\Place" + Place);
                PlaceImage.Rectangle.Position = new Vector2(0.67f, 0.17f);
                PlaceImage.Rectangle.Size = new Vector2(0.2f, 0.25f);
                BackImage.Add(PlaceImage);
                BackImage.Enable = false;
            }


            lable = new Lable();
            // Rows at 0.14, 0.22 and 0.31 line each target time up with the prize in the other
            // column.
            lable.Text = Challenge.TargetTime1 + " sec";
            lable.Color = Color.Black;
            lable.Rectangle.Position = new Vector2(0, 0.14f);
            lable.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
            TimesImage.Add(lable);

            lable = new Lable();
            lable.Text = Challenge.TargetTime2 + " sec";
            lable.Color = Color.Black;
            lable.Rectangle.Position = new Vector2(0, 0.22f);
            lable.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
            TimesImage.Add(lable);

            lable = new Lable();
            lable.Text = Challenge.TargetTime3 + " sec";
            lable.Color = Color.Black;
            lable.Rectangle.Position = new Vector2(0, 0.31f);
            lable.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
            TimesImage.Add(lable);

            lable = new Lable();
            lable.Text = Challenge.Prize1 + "$";
            lable.Color = Color.Black;
            lable.Rectangle.Position = new Vector2(0, 0.14f);
            lable.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
            PrisesImage.Add(lable);

            lable = new Lable();
            lable.Text = Challenge.Prize2 + "$";
            lable.Color = Color.Black;
            lable.Rectangle.Position = new Vector2(0, 0.22f);
            lable.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
            PrisesImage.Add(lable);

            lable = new Lable();
            lable.Text = Challenge.Prize3 + "$";
            lable.Color = Color.Black;
            lable.Rectangle.Position = new Vector2(0, 0.31f);
            lable.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
            PrisesImage.Add(lable);

            // Three 0.125-wide buttons sit side by side along the top right, from 0.625 to 1, with
            // resizing and moving turned off.
            Button button = new Button();
            button.Rectangle.Position = new Vector2(0.625f, 0);
            button.Rectangle.Size = new Vector2(0.125f, 0.125f);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Replay";
            button.Lable.Color = Color.Black;
            button.ClickLeftEvent += (GUIElement _e) =>
            {
                // The sender is the clicked element and the arguments are null; with no subscriber
                // the click does nothing.
                if (ReplayEvent != null) ReplayEvent(_e, null);
            };
            GUI.MainElement.Add(button);

            button = new Button();
            button.Rectangle.Position = new Vector2(0.75f, 0);
            button.Rectangle.Size = new Vector2(0.125f, 0.125f);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Main menu";
            button.Lable.Color = Color.Black;
            button.ClickLeftEvent += (GUIElement _e) =>
            {
                if (MainMenuEvent != null) MainMenuEvent(_e, null);
            };
            GUI.MainElement.Add(button);

            button = new Button();
            button.Rectangle.Position = new Vector2(0.875f, 0);
            button.Rectangle.Size = new Vector2(0.125f, 0.125f);
            button.Resizer.Resizeble = false;
            button.Mover.Moveble = false;
            button.Text = "Challenges";
            button.Lable.Color = Color.Black;
            button.ClickLeftEvent += (GUIElement _e) =>
            {
                if (ChallengesMenuEvent != null) ChallengesMenuEvent(_e, null);
            };
            GUI.MainElement.Add(button);


        }

        private void LoadGameScene()
        {
            // Replay camera at speed 1 with the minimap hidden, so the finished race plays back
            // behind the results panel.
            Engine.Camera.Mod = Car_Engine.CameraMod.Replay;
            Engine.ReplaySpeed = 1;
            Engine.DrawMiniMap = false;
        }

        private int GetPlace()
        {
            // Thresholds are checked from 3 down to 1, and the first one beaten gives the place.
            // Example: targets 60, 50, 40 for 1, 2, 3 and a time of 45 is not below 40 but is
            // below 50, so the result is 2. A time equal to a target does not count as beating it.
            float T = Engine.RaceManager.Car.State.RaceTime;
            if (T < Challenge.TargetTime3)
                return 3;
            if (T < Challenge.TargetTime2)
                return 2;
            if (T < Challenge.TargetTime1)
                return 1;
            return 0;
        }

        private int CalcPrize(int _Place)
        {
            // Maps a place from GetPlace to the challenge prize with the same number.
            switch (_Place)
            {
                case 3:
                    return Challenge.Prize3;
                case 2:
                    return Challenge.Prize2;
                case 1:
                    return Challenge.Prize1;
            }
            // Place 0, or any other value, earns no prize.
            return 0;
        }
    }
}
