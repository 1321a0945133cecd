/*
 * Builds a display-only 5 by 3 grid of numbered challenge tiles inside a panel over a teal
 * background. Tiles are numbered 1 to 15, row by row. Tiles up to LockChallenges get a challenge
 * texture, the last unlocked tile gets the ChallengeSelect texture, and later tiles get the lock
 * texture and a gray number. No tile has a click handler, no events are declared, and
 * LoadGameScene leaves the engine untouched.
 */
using System;

namespace XNA_Car_Game
{
    class SelectChallengecs : GameMode
    {
        Car_Engine.EngineMain Engine;
        GUI.GUI GUI;
        public SelectChallengecs(Car_Engine.EngineMain _Engine, GUI.GUI _GUI)
        {
            Engine = _Engine;
            GUI = _GUI;
            CreateGUI();
            LoadGameScene();
        }
        void CreateGUI()
        {
            GUI.Reset();

            GUI.Image BackGround = new GUI.Image();
            BackGround.Color = new Microsoft.Xna.Framework.Color(70, 151, 160);
            GUI.MainElement.Add(BackGround);
            GUI.GUIElement View = new GUI.GUIElement();
            View.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0.075f, 0.3f);
            View.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(0.85f, 0.700f);            
            GUI.MainElement.Add(View);

            int w_Count = 5;
            int h_Count = 3;
            // A 1-based counter that runs across the grid row by row and is used both for labels
            // and for the lock test.
            int Challenge = 1;
            // Tiles numbered above this value are drawn locked; tile 5 itself gets the selection
            // texture.
            int LockChallenges = 5;
            for (int y = 0; y < h_Count; y++)
            {
                for (int x = 0; x < w_Count; x++)
                {
                    // Each cell is 1/w_Count wide; the tile starts 0.1/w_Count into its cell and
                    // spans 0.8/w_Count, leaving equal margins. With w_Count 5, x = 2 starts at
                    // 0.02 + 0.4 = 0.42 with width 0.16. Vertically, the offset is 0.15/h_Count
                    // and the height is 0.7/h_Count.
                    Microsoft.Xna.Framework.Vector2 Position = new Microsoft.Xna.Framework.Vector2(0.1f / (w_Count) + (x) / (float)(w_Count), 0.15f / (h_Count) + (y) / (float)(h_Count));
                    Microsoft.Xna.Framework.Vector2 Size = new Microsoft.Xna.Framework.Vector2(0.8f / (w_Count), 0.7f / (1 * h_Count));
                    
                    GUI.Image ChallengeImage = new GUI.Image();
                    if (Challenge <= LockChallenges) {
                        if (Challenge == LockChallenges) {
                            ChallengeImage.Texture = Engine.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("GUI\\Challenges\\ChallengeSelect");
                        } else {
                            // The index cycles modulo 4, so tiles 1 to 4 load textures 1, 2, 3 and
                            // 0.
                            ChallengeImage.Texture = Engine.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("GUI\\Challenges\\Challenge" + (Challenge % 4));
                        }
                    } else {
                        ChallengeImage.Texture = Engine.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("GUI\\Challenges\\ChallengeLock");
                    }                    
                    ChallengeImage.Rectangle.Position = Position;
                    ChallengeImage.Rectangle.Size = Size;                    
                    View.Add(ChallengeImage);

                    // A black copy of the number, offset by 0.02 and added before the main label,
                    // shows as a drop shadow beneath it.
                    GUI.Lable ChallengeShadow = new GUI.Lable();
                    ChallengeShadow.Scale = 1.5f;
                    ChallengeShadow.Text = "" + Challenge;
                    ChallengeShadow.Color = Microsoft.Xna.Framework.Color.Black;
                    ChallengeShadow.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0.02f, 0.02f);                    
                    ChallengeShadow.Rectangle.X.Type = global::GUI.GUIValueTypes.Center;
                    ChallengeShadow.Rectangle.Y.Type = global::GUI.GUIValueTypes.Center;                    
                    ChallengeImage.Add(ChallengeShadow);

                    GUI.Lable ChallengeLable = new GUI.Lable();
                    // Scale 1.51 against the shadow's 1.5 makes the front label slightly larger
                    // than its shadow.
                    ChallengeLable.Scale = 1.51f;
                    ChallengeLable.Text = "" + Challenge;
                    if (Challenge <= LockChallenges) {
                        ChallengeLable.Color = Microsoft.Xna.Framework.Color.White;
                    } else {
                        ChallengeLable.Color = Microsoft.Xna.Framework.Color.Gray;
                    }                    
                    ChallengeLable.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0);
                    ChallengeLable.Rectangle.X.Type = global::GUI.GUIValueTypes.Center;
                    ChallengeLable.Rectangle.Y.Type = global::GUI.GUIValueTypes.Center;                    
                    ChallengeImage.Add(ChallengeLable);

                    Challenge++;
                }
            }            
        }

        void LoadGameScene()
        {
        }
    }
}
