/*
 * Pre-race track preview. LoadGameScene runs first: it loads the challenge's map with doubled size
 * values and sets the camera to TrackLook with the minimap and speed/time display off. CreateGUI
 * then splits the screen at the golden ratio. The left panel, 0.382 wide, holds the TrackSpec
 * image and two transparent columns listing the three target times and their prizes. The right
 * area, 0.618 wide, holds Back and Select buttons that raise BackEvent and SelectEvent.
 */
using System;

namespace XNA_Car_Game
{
    public class TrackMenu:GameMode
    {
        Car_Engine.EngineMain Engine;
        GUI.GUI GUI;
        Car_Engine.Challenge Challenge;
        public event EventHandler SelectEvent;
        public event EventHandler BackEvent;
        public TrackMenu(Car_Engine.EngineMain _Engine, GUI.GUI _GUI,Car_Engine.Challenge _Challenge)
        {
            Engine = _Engine;
            GUI = _GUI;
            Challenge = _Challenge;
            // Here the scene is loaded before the GUI is built; CreateGUI reads only the challenge
            // data, not engine state.
            LoadGameScene();
            CreateGUI();
        }
        void CreateGUI()
        {
            GUI.Reset();
           
            GUI.Image BackGround = new GUI.Image();
            // Width 1 - 0.618 = 0.382, the smaller golden-ratio part; the Center area takes the
            // remaining 0.618.
            BackGround.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(1F - 0.618F, 1F);
            BackGround.Color = new Microsoft.Xna.Framework.Color(70, 151, 160);
            GUI.MainElement.Add(BackGround);
            // Keeps the side panel reachable after the BackGround variable is reused for the
            // TrackSpec image.
            GUI.Image SidePanel = BackGround;



            GUI.GUIElement Center = new GUI.GUIElement();
            Center.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(1F - 0.618F, 0);
            Center.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(0.618F, 1f);
            GUI.MainElement.Add(Center);

            BackGround = new GUI.Image();
            BackGround.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(1f, 0.618F);
            BackGround.Texture = Engine.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("GUI\\TrackSpec");
            SidePanel.Add(BackGround);

            GUI.Image TimesImage = new GUI.Image();
            TimesImage.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0.22F, 0);
            TimesImage.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(0.28f, 1f);
            // Multiplying by 0 gives a fully transparent color, so these images serve only as
            // invisible column containers over the TrackSpec texture.
            TimesImage.Color = Microsoft.Xna.Framework.Color.White * 0;
            TimesImage.Physical = false;
            BackGround.Add(TimesImage);

            GUI.Image PrizesImage = new GUI.Image();
            PrizesImage.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0.57F, 0);
            PrizesImage.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(0.28f, 1f);
            PrizesImage.Color = Microsoft.Xna.Framework.Color.White * 0;
            PrizesImage.Physical = false;
            BackGround.Add(PrizesImage);

            // Rows sit at Y 0.43, 0.54 and 0.65 in both columns, so each row pairs TargetTime1/2/3
            // with Prize1/2/3, matching how RaceMode awards them.
            GUI.Lable Lable = new GUI.Lable();
            Lable.Text = Challenge.TargetTime1 + " sec";
            Lable.Color = Microsoft.Xna.Framework.Color.Black;
            Lable.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0, 0.43f);
            Lable.Rectangle.Y.Type = global::GUI.GUIValueTypes.BeforeEnd;            
            TimesImage.Add(Lable);

            Lable = new GUI.Lable();
            Lable.Text = Challenge.TargetTime2 + " sec";
            Lable.Color = Microsoft.Xna.Framework.Color.Black;
            Lable.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0, 0.54f);
            Lable.Rectangle.Y.Type = global::GUI.GUIValueTypes.BeforeEnd;            
            TimesImage.Add(Lable);

            Lable = new GUI.Lable();
            Lable.Text = Challenge.TargetTime3 + " sec";
            Lable.Color = Microsoft.Xna.Framework.Color.Black;
            Lable.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0, 0.65f);
            Lable.Rectangle.Y.Type = global::GUI.GUIValueTypes.BeforeEnd;            
            TimesImage.Add(Lable);

            Lable = new GUI.Lable();
            Lable.Text = Challenge.Prize1 + "$";
            Lable.Color = Microsoft.Xna.Framework.Color.Black;
            Lable.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0, 0.43f);
            Lable.Rectangle.Y.Type = global::GUI.GUIValueTypes.BeforeEnd;            
            PrizesImage.Add(Lable);

            Lable = new GUI.Lable();
            Lable.Text = Challenge.Prize2 + "$";
            Lable.Color = Microsoft.Xna.Framework.Color.Black;
            Lable.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0, 0.54f);
            Lable.Rectangle.Y.Type = global::GUI.GUIValueTypes.BeforeEnd;            
            PrizesImage.Add(Lable);

            Lable = new GUI.Lable();
            Lable.Text = Challenge.Prize3 + "$";
            Lable.Color = Microsoft.Xna.Framework.Color.Black;
            Lable.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0, 0.65f);
            Lable.Rectangle.Y.Type = global::GUI.GUIValueTypes.BeforeEnd;            
            PrizesImage.Add(Lable);

            GUI.Button ExitButton = new GUI.Button();
            ExitButton.Text = "Back";
            ExitButton.Lable.Color = Microsoft.Xna.Framework.Color.Black;
            ExitButton.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0.03f, 0.03f);
            ExitButton.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(0.200f, 0.1236f);
            ExitButton.ClickLeftEvent += (GUI.GUIElement _E) =>
            {
                if (BackEvent != null)
                {
                    BackEvent(ExitButton, null);
                }                
            };
            Center.Add(ExitButton);

            GUI.Button RaceButton = new GUI.Button();
            RaceButton.Text = "Select";
            RaceButton.Lable.Color = Microsoft.Xna.Framework.Color.Black;
            RaceButton.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0.03f, 0.03f);
            RaceButton.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(0.200f, 0.1236f);
            // Same 0.03 offset as Back, but with the BeforeEnd X type, so the offset is measured
            // from the other edge of the Center area.
            RaceButton.Rectangle.X.Type = global::GUI.GUIValueTypes.BeforeEnd;            
            RaceButton.ClickLeftEvent += (GUI.GUIElement _E) =>
            {
                if (SelectEvent != null)
                {
                    // Unlike the challenge screen, the sender here is the button, not the
                    // Challenge.
                    SelectEvent(RaceButton, null);
                }                
            };
            Center.Add(RaceButton);
        }
        void LoadGameScene()
        {
            // Both size values are doubled before being handed to LoadTrack.
            Engine.LoadTrack(Challenge.Map, Challenge.SizeHeight*2,Challenge.SizeHorizontal*2);
            Engine.Camera.Mod = Car_Engine.CameraMod.TrackLook;
            Engine.Camera.ProjectionMove = true;
            Engine.DrawMiniMap = false;
            Engine.DrawCarSpeedTime = false;
        }
    }
}
