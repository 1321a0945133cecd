/*
 * Combines an element's position (GUIPosition) and size (GUISize) and exposes them as a pixel
 * Rectangle, as per-axis type and unit settings, and as alignment targets. The position is built
 * on the size object. Pixel changes in either one are forwarded as a single parameterless
 * UpdateEvent. Set links values that are still unattached to the element's parent. Save and Load
 * write and read the same eight values plus two directions, both in the order given by Values.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GUI
{
    /// <summary>
    /// Положение и размер элемента: GUIPosition и GUISize вместе
    /// </summary>
    public class GUIRectangle
    {
        /// <summary>
        /// Тип и единицы одной оси
        /// </summary>
        public class Axis
        {
            /// <summary>
            /// Units goes straight to one GUIValue2. Type goes through the setter delegate because
            /// the alignment type is stored on GUIPosition (XType, YType), not on the value.
            /// </summary>
            GUIValue2 Value;
            Action<GUIValueTypes> SetType;

            public Axis(GUIValue2 _Value, Action<GUIValueTypes> _SetType)
            {
                Value = _Value;
                SetType = _SetType;
            }

            public GUIValueTypes Type
            {
                // Only X and Y receive a delegate; Width and Height pass null, so Type must not be
                // set on those two axes.
                set { SetType(value); }
            }

            public GUIValueUnits Units
            {
                get { return Value.MainUnits; }
                set { Value.MainUnits = value; }
            }
        }

        public GUIElement Element;
        public GUISize GSize = new GUISize();
        public GUIPosition GPos;

        public Axis X, Y, Width, Height;

        public event UpdateEvent UpdateEvent;

        public GUIRectangle(GUIElement _Element)
        {
            Element = _Element;
            // GSize is created by its field initializer before the constructor body runs, so it is
            // ready to hand to GUIPosition.
            GPos = new GUIPosition(GSize);

            X = new Axis(GPos.X, (GUIValueTypes _T) => GPos.XType = _T);
            Y = new Axis(GPos.Y, (GUIValueTypes _T) => GPos.YType = _T);
            Width = new Axis(GSize.Width, null);
            Height = new Axis(GSize.Height, null);

            // Both pixel-change events lead to Updated, which raises UpdateEvent only when it has
            // subscribers.
            GPos.PositionPixelsUpdateEvent += Updated;
            GSize.SizePixelsUpdateEvent += Updated;
        }

        void Updated(Object _O, EventArgs _E)
        {
            if (UpdateEvent != null) UpdateEvent();
        }

        public Vector2 Position
        {
            get { return GPos.Position; }
            set { GPos.Position = value; }
        }

        public Vector2 Size
        {
            get { return GSize.Size; }
            set { GSize.Size = value; }
        }

        /// <summary>
        /// Элемент, по которому выравнивается положение по горизонтали
        /// </summary>
        public GUIElement StickHorizontal
        {
            get { return Element.StickHorizontalElement; }
            set
            {
                Element.StickHorizontalElement = value;
                GPos.SetParentX(value);
            }
        }

        /// <summary>
        /// Элемент, по которому выравнивается положение по вертикали
        /// </summary>
        public GUIElement StickVertical
        {
            get { return Element.StickVerticalElement; }
            set
            {
                Element.StickVerticalElement = value;
                GPos.SetParentY(value);
            }
        }

        /// <summary>
        /// Прямоугольник в пикселях экрана
        /// </summary>
        public Rectangle Rectangle
        {
            get
            {
                // The int casts truncate toward zero, so 10.9 becomes 10 and -0.5 becomes 0.
                return new Rectangle((int)GPos.PositionPixels.X, (int)GPos.PositionPixels.Y,
                                     (int)GSize.SizePixels.X, (int)GSize.SizePixels.Y);
            }
            set
            {
                // Setting the rectangle switches all four values to pixel units and drops any
                // percent layout. Each value that changes raises its own update, so listeners can
                // be called up to four times.
                GPos.X.SetValue(value.X, GUIValueUnits.Pixel);
                GPos.Y.SetValue(value.Y, GUIValueUnits.Pixel);
                GSize.Width.SetValue(value.Width, GUIValueUnits.Pixel);
                GSize.Height.SetValue(value.Height, GUIValueUnits.Pixel);
            }
        }

        /// <summary>
        /// Привязать к родителю элемента то, что ещё ни к чему не привязано
        /// </summary>
        public void Set(GUIElement _Element)
        {
            // An element without a parent leaves everything unchanged.
            if (_Element.ParentElement == null) return;
            GPos.SetParentIfNull(_Element.ParentElement);
            GSize.SetParentIfNull(_Element.ParentElement);
        }

        GUIValue2[] Values()
        {
            // This order is the layout used by Save and Load; reordering it breaks data that has
            // already been saved.
            return new GUIValue2[] { GPos.X, GPos.Y, GSize.Width, GSize.Height, GPos.XCenter, GPos.YCenter, GPos.XCenterParent, GPos.YCenterParent };
        }

        public List<byte[]> Save()
        {
            List<byte[]> _Datas = new List<byte[]>();
            foreach (GUIValue2 _Value in Values())
            {
                // Each value takes two entries: the four float bytes from BitConverter, then one
                // units byte. That makes 16 entries, plus the two direction entries, 18 in all.
                _Datas.Add(BitConverter.GetBytes(_Value.GetValue()));
                _Datas.Add(new byte[] { (byte)_Value.MainUnits });
            }
            _Datas.Add(BitConverter.GetBytes(GPos.XDir));
            _Datas.Add(BitConverter.GetBytes(GPos.YDir));
            return _Datas;
        }

        public void Load(List<byte[]> _Data, ref int _Index)
        {
            foreach (GUIValue2 _Value in Values())
            {
                // The parameterless GetValue returns the raw stored number, so each value comes
                // back in the units it was saved in, with no conversion.
                _Value.SetValue(BitConverter.ToSingle(_Data[_Index], 0), (GUIValueUnits)_Data[_Index + 1][0]);
                _Index += 2;
            }
            // _Index is left just past the last entry read, so the caller can go on reading the
            // next object from the same list.
            GPos.XDir = BitConverter.ToSingle(_Data[_Index++], 0);
            GPos.YDir = BitConverter.ToSingle(_Data[_Index++], 0);
        }
    }
}
