/*
 * A GUIElement with a Value kept in 0..1. While the left button is held, Value follows the mouse
 * position along the bar's length. The bar draws a frame and a square slider placed according to
 * Value. Setting Value clamps it, and only a real change updates the element and raises
 * ValueChangeEvent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace GUI
{
    /// <summary>
    /// Полоса прокрутки: значение от 0 до 1 задаётся перетаскиванием ползунка
    /// </summary>
    public class ScrollBar : GUIElement
    {
        public delegate void ScrollBarValueChange(ScrollBar _SB, float _Value);
        public event ScrollBarValueChange ValueChangeEvent;

        public bool Horizontal = false;

        float Value_;
        public float Value
        {
            get { return Value_; }
            set
            {
                float _Value = MathHelper.Clamp(value, 0, 1);
                if (Value_ == _Value) return;
                Value_ = _Value;
                Updated();
                if (ValueChangeEvent != null) ValueChangeEvent(this, Value_);
            }
        }

        public ScrollBar()
        {
            PhysicalThis = true;
            MouseMoveEvent += Drag;
        }

        void Drag(MouseState _Last, MouseState _Current, GUIElement _Element)
        {
            if (_Current.LeftButton != ButtonState.Pressed) return;
            if (Horizontal)
                Value = (_Current.X - Rec.X) / (float)Rec.Width;
            else
                Value = (_Current.Y - Rec.Y) / (float)Rec.Height;
        }

        protected override void DrawV(SpriteBatch _SpriteBatch)
        {
            FrameRander.DrawFrame(Rec, new Rectangle(0, 0, GUI.Style.Frame.Width, GUI.Style.Frame.Height), GUI.Style.Frame, _SpriteBatch);

            Rectangle _Slider;
            if (Horizontal)
                _Slider = new Rectangle(Rec.X + (int)((Rec.Width - Rec.Height) * Value), Rec.Y, Rec.Height, Rec.Height);
            else
                _Slider = new Rectangle(Rec.X, Rec.Y + (int)((Rec.Height - Rec.Width) * Value), Rec.Width, Rec.Width);

            FrameRander.DrawFrame(_Slider, new Rectangle(0, 0, GUI.Style.Button.Width / 3, GUI.Style.Button.Height), GUI.Style.Button, _SpriteBatch);
        }
    }
}
