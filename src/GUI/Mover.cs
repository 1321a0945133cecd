/*
 * Lets an element be dragged and resized with the left mouse button while the element is in debug
 * mode. Each call applies the mouse movement since the last state. Mover shifts the position.
 * Resizer grows the width and height when the last mouse position lies inside a CornerSize square
 * at the bottom-right corner. Mover returns early in that corner while resizing is allowed, so a
 * single drag does not both move and resize the element.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GUI
{
    /// <summary>
    /// Перемещение элемента мышью в режиме редактирования
    /// </summary>
    public class Mover
    {
        public GUIElement Element;
        public bool Moveble = true;

        public Mover(GUIElement _Element)
        {
            Element = _Element;
        }

        public void UpdateMouse(MouseState _Last, MouseState _Current)
        {
            if (!Moveble || !Element.DebugMod || !Element.PressedLeft || _Current.LeftButton != ButtonState.Pressed) return;
            if (Element.Resizer.Resizeble && Element.Resizer.InCorner(_Last)) return;

            GUIPosition _Pos = Element.Rectangle.GPos;
            // The position is read in pixels before the step is added and is stored as pixels, so
            // a percent position turns into a pixel one; XDir multiplies the mouse movement.
            _Pos.X.SetValue(_Pos.X.GetValue(GUIValueUnits.Pixel) + (_Current.X - _Last.X) * _Pos.XDir, GUIValueUnits.Pixel);
            _Pos.Y.SetValue(_Pos.Y.GetValue(GUIValueUnits.Pixel) + (_Current.Y - _Last.Y) * _Pos.YDir, GUIValueUnits.Pixel);
        }
    }

    /// <summary>
    /// Изменение размера элемента мышью за правый нижний угол в режиме редактирования
    /// </summary>
    public class Resizer
    {
        public GUIElement Element;
        public bool Resizeble = true;
        public int CornerSize = 10;

        public Resizer(GUIElement _Element)
        {
            Element = _Element;
        }

        public bool InCorner(MouseState _Mouse)
        {
            Rectangle _Rec = Element.Rec;
            return new Rectangle(_Rec.Right - CornerSize, _Rec.Bottom - CornerSize, CornerSize, CornerSize).Contains(_Mouse.X, _Mouse.Y);
        }

        public void UpdateMouse(MouseState _Last, MouseState _Current)
        {
            if (!Resizeble || !Element.DebugMod || !Element.PressedLeft || _Current.LeftButton != ButtonState.Pressed || !InCorner(_Last)) return;

            GUISize _Size = Element.Rectangle.GSize;
            _Size.Width.SetValue(_Size.Width.GetValue(GUIValueUnits.Pixel) + _Current.X - _Last.X, GUIValueUnits.Pixel);
            _Size.Height.SetValue(_Size.Height.GetValue(GUIValueUnits.Pixel) + _Current.Y - _Last.Y, GUIValueUnits.Pixel);
        }
    }
}
