/*
 * Challenge selection screen. The player's total prize points are read once in the constructor.
 * The screen is a teal background with a Back button, a points panel, and up to 12 tiles (6 by 2)
 * for the entries in Challenges.LChallenges. A tile is locked when its MinPrizes exceeds those
 * points. An unlocked tile shows a texture chosen by the player's best score on that challenge and
 * raises SelectEvent with the Challenge object as sender. A locked tile shows the lock texture and
 * the points it needs. Because the total is not refreshed, a new instance is needed to reflect
 * newly earned prizes.
 */
using System;
using System.Linq;

namespace XNA_Car_Game {
    class SelectChallenges : GameMode {
        Car_Engine.EngineMain Engine;
        GUI.GUI GUI;
        public int TotalPrizes = 0;
        public event EventHandler BackEvent;
        public event EventHandler SelectEvent;
        PlayerProfile Player;
        Car_Engine.Challenges Challenges;
        public SelectChallenges(Car_Engine.EngineMain _Engine, GUI.GUI _GUI, PlayerProfile _Player,Car_Engine.Challenges _Challenges) {
            Engine = _Engine;
            GUI = _GUI;
            Player = _Player;
            // Computed before CreateGUI, which reads it for the points label and every lock test.
            TotalPrizes = Player.TotalPrizes();
            Challenges = _Challenges;
            CreateGUI();
            LoadGameScene();
        }
        void CreateGUI() {
            GUI.Reset();

            GUI.Image BackGround = new GUI.Image();
            BackGround.Color = new Microsoft.Xna.Framework.Color(70,151,160);
            GUI.MainElement.Add(BackGround);
            GUI.GUIElement View = new GUI.GUIElement();
            View.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0, 0);
            View.Rectangle.X.Type = global::GUI.GUIValueTypes.Center;
            View.Rectangle.Y.Type = global::GUI.GUIValueTypes.Center;
            View.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(1, 0.400f);
            GUI.MainElement.Add(View);

            GUI.Button ExitButton = new GUI.Button();
            ExitButton.Text = "Back";
            ExitButton.Lable.Color = Microsoft.Xna.Framework.Color.Black;
            ExitButton.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0.05f, 0.07f);
            ExitButton.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(0.15f, 0.15f);
            ExitButton.ClickLeftEvent += (GUI.GUIElement _E) => {
                if(BackEvent != null) {
                    BackEvent(ExitButton, null);
                }                
            };
            ExitButton.Rectangle.X.Type = global::GUI.GUIValueTypes.BeforeEnd;
            // The Back button is parented to the first background image rather than to
            // MainElement.
            BackGround.Add(ExitButton);

            // The variable is reused for the points panel; the first background image stays in the
            // GUI tree.
            BackGround = new GUI.Image();
            BackGround.Texture = Engine.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("GUI\\Challenges\\ChallengesPoints");
            BackGround.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0.02f, 0.05f);
            BackGround.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(0.3f, 0.25f);
            GUI.MainElement.Add(BackGround);            

            GUI.Lable Points = new GUI.Lable();
            Points.Text = "" + TotalPrizes;            
            Points.Color = Microsoft.Xna.Framework.Color.Black;
            Points.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0.5f, 0.54f);
            Points.Rectangle.Y.Type = global::GUI.GUIValueTypes.BeforeEnd;            
            BackGround.Add(Points);
            
            int w_Count = 6;
            int h_Count = 2;
            int Challenge = 0;
            for (int y = 0; y < h_Count; y++) {
                for (int x = 0; x < w_Count; x++) {
                    // The break leaves only the inner loop, but every later row breaks at once
                    // too. Fewer than 12 challenges leave empty cells, and entries past index 11
                    // never get a tile.
                    if(Challenge >= Challenges.LChallenges.Count) {
                        break;
                    }
                    Microsoft.Xna.Framework.Vector2 Position = new Microsoft.Xna.Framework.Vector2(0.1f / (w_Count) + (x) / (float)(w_Count), 0.15f/(h_Count) + (y)/(float)(h_Count));
                    Microsoft.Xna.Framework.Vector2 Size = new Microsoft.Xna.Framework.Vector2(0.8f / (w_Count), 0.7f/(1*h_Count));
                    // Strict comparison: a challenge needing 10 points is open when the player has
                    // exactly 10.
                    bool Lock = (Challenges.LChallenges[Challenge].MinPrizes > TotalPrizes);
                    GUI.Image ChallengeImage = new GUI.Image();
                    if (!Lock) {
                        // The texture suffix is the stored best score (RaceMode writes 0 to 3), or
                        // 0 when the profile list is shorter than this index. For example, Prizes
                        // [3, 1] at index 2 loads Challenge0. Prizes are read here by list
                        // position but written by RaceMode at Challenge.ID, so the two agree when
                        // each challenge's ID equals its index in LChallenges.
                        ChallengeImage.Texture = Engine.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("GUI\\Challenges\\Challenge" + (Player.Prizes.Count>Challenge ? Player.Prizes[Challenge]:0));
                    } else {
                        ChallengeImage.Texture = Engine.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("GUI\\Challenges\\ChallengeLock");
                    }                    
                    ChallengeImage.Rectangle.Position = Position;
                    ChallengeImage.Rectangle.Size = Size;
                    // A per-iteration copy for the closure; capturing the loop counter would make
                    // every tile select the index it ends at.
                    int _Challenge = Challenge;
                    if(!Lock) {
                        ChallengeImage.ClickLeftEvent += (GUI.GUIElement _E)=> {
                            if(SelectEvent != null) { 
                                // Sender is the chosen Challenge object and args are null; the
                                // listener must cast the sender to use it.
                                SelectEvent(Challenges.LChallenges[_Challenge], null);
                            }                                
                        };
                    }
                    
                    View.Add(ChallengeImage);

                    GUI.Lable ChallengeShadow = new GUI.Lable();
                    ChallengeShadow.Scale = 1.5f;

                    // Tiles show 1-based numbers while Challenge is a 0-based list index.
                    ChallengeShadow.Text = "" + (Challenge + 1);
                    ChallengeShadow.Color = Microsoft.Xna.Framework.Color.Black;
                    ChallengeShadow.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0.02f, 0.02f);                    
                    ChallengeShadow.Rectangle.X.Type = global::GUI.GUIValueTypes.Center;
                    ChallengeShadow.Rectangle.Y.Type = global::GUI.GUIValueTypes.Center;                    
                    ChallengeImage.Add(ChallengeShadow);

                    GUI.Lable ChallengeLable = new GUI.Lable();
                    ChallengeLable.Scale = 1.51f;
                    ChallengeLable.Text = "" + (Challenge+1);
                    if (!Lock) {
                        ChallengeLable.Color = Microsoft.Xna.Framework.Color.White;
                    } else {
                        ChallengeLable.Color = Microsoft.Xna.Framework.Color.Gray;
                    }                    
                    ChallengeLable.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0);
                    ChallengeLable.Rectangle.X.Type = global::GUI.GUIValueTypes.Center;
                    ChallengeLable.Rectangle.Y.Type = global::GUI.GUIValueTypes.Center;                    
                    ChallengeImage.Add(ChallengeLable);

                    // Locked tiles get a second shadow-and-label pair, offset 0.11 and 0.10,
                    // reading "Points N" with the required total.
                    if (Lock) {                        
                        ChallengeShadow = new GUI.Lable();               
                        ChallengeShadow.Text = "Points " + Challenges.LChallenges[Challenge].MinPrizes;
                        ChallengeShadow.Color = Microsoft.Xna.Framework.Color.Black;
                        ChallengeShadow.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0.11f, 0.11f);                        
                        ChallengeImage.Add(ChallengeShadow);

                        ChallengeLable = new GUI.Lable();                        
                        ChallengeLable.Text = "Points " + Challenges.LChallenges[Challenge].MinPrizes;
                        ChallengeLable.Color = Microsoft.Xna.Framework.Color.White;
                        ChallengeLable.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0.10f);                        
                        ChallengeImage.Add(ChallengeLable);
                    }
                    Challenge++;
                }
            }
        }

        void LoadGameScene() {
        }
    }
}
