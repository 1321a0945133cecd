/*
 * Replay viewer mode. It clears the GUI and adds a Back button plus a vertical scroll bar that
 * sets playback speed, with a label next to the bar showing the current multiplier. LoadGameScene
 * switches the engine to update cars from replay data with the minimap and speed/time display on.
 * Each slider change goes through ReplaySpeedChange, which converts the bar value into
 * Engine.ReplaySpeed.
 */
using System;

namespace XNA_Car_Game
{
    public class ReplayMod:GameMode
    {
        Car_Engine.EngineMain Engine;
        GUI.GUI GUI;
        public event EventHandler BackEvent;
        public Car_Engine.Challenge Challenge;
        /// <summary>
        /// Kept as a field so ReplaySpeedChange can rewrite its text on every slider move.
        /// </summary>
        GUI.Lable ReplaySpeedLable;
        public ReplayMod(Car_Engine.EngineMain _Engine, GUI.GUI _GUI,Car_Engine.Challenge _Challenge)
        {
            Engine = _Engine;
            GUI = _GUI;
            Challenge = _Challenge;
            CreateGUI();
            LoadGameScene();
        }
        void CreateGUI()
        {
            GUI.Reset();

            GUI.Button ExitButton = new GUI.Button();
            ExitButton.Text = "Back";
            ExitButton.Lable.Color = Microsoft.Xna.Framework.Color.Black;
            ExitButton.Color = Microsoft.Xna.Framework.Color.White * 0.3f;
            ExitButton.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0);
            ExitButton.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(0.200f, 0.1236f);
            ExitButton.Rectangle.X.Type = global::GUI.GUIValueTypes.BeforeEnd;            
            ExitButton.ClickLeftEvent += (GUI.GUIElement _E) =>
            {
                if (BackEvent != null)
                {
                    BackEvent(ExitButton, null);
                }
            };
            GUI.MainElement.Add(ExitButton);

            GUI.ScrollBar ReplaySpeedSB = new GUI.ScrollBar();
            ReplaySpeedSB.Rectangle.Position = new Microsoft.Xna.Framework.Vector2(0.95f, 0.1236f);
            ReplaySpeedSB.Rectangle.Size = new Microsoft.Xna.Framework.Vector2(0.05f,0.8764f);
            ReplaySpeedSB.ValueChangeEvent += ReplaySpeedChange;
            // The bar can neither be dragged nor resized, so its fixed right-edge strip stays
            // aligned under the Back button.
            ReplaySpeedSB.Mover.Moveble = false;
            ReplaySpeedSB.Resizer.Resizeble = false;
            GUI.MainElement.Add(ReplaySpeedSB);

            ReplaySpeedLable = new GUI.Lable();
            ReplaySpeedLable.Rectangle.X.Type = global::GUI.GUIValueTypes.BeforeStart;
            ReplaySpeedLable.Rectangle.Y.Type = global::GUI.GUIValueTypes.BeforeEnd;
            ReplaySpeedLable.Rectangle.StickHorizontal = ReplaySpeedSB;
            GUI.MainElement.Add(ReplaySpeedLable);
        }
        /// <summary>
        /// Maps the bar value into a speed. Value 0 gives 1 → 2 → (2-1)*10+1 = 11x. Value 0.5 gives
        /// 1x. Value 0.75 gives 0.5x. Value 1 gives 0, which is clamped to 0.1x. The lower half of
        /// the range therefore spans 0.1x to 1x, and the upper half spans 1x to 11x.
        /// </summary>
        private void ReplaySpeedChange(GUI.ScrollBar _SB, float _Value)
        {
            _Value = 1- _Value;
            _Value *= 2f;
            if (_Value > 1) {
                _Value = (_Value - 1) * 10+1;
            }
            if (_Value < 0.1f) {
                _Value = 0.1f;
            }
            Engine.ReplaySpeed = _Value;
            // The label shows the raw float followed by "x", with no rounding.
            ReplaySpeedLable.Text = _Value+"x";
        }
        /// <summary>
        /// Only these three flags are set; camera and track state are left as the previous mode set
        /// them.
        /// </summary>
        void LoadGameScene()
        {
            Engine.DrawMiniMap = true;
            Engine.DrawCarSpeedTime = true;
            Engine.UpdateFromReplay = true;

        }
    }
}
