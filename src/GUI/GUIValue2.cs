/*
 * Declares the GUI's event delegates and layout enums, and a value kept either in pixels or as a
 * fraction of a parent value. A conversion reads the parent's pixel value, which in turn reads its
 * own parent, up the chain. A change to a value, its units or its parent raises UpdateEvent. A
 * parent's update is passed on only by values in Percent units, because pixel values do not depend
 * on the parent.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace GUI
{
    public delegate void ElementEvent(GUIElement _Element);
    public delegate void ElementMouseMoveEvent(MouseState _Last, MouseState _Current, GUIElement _Element);
    public delegate void UpdateEvent();

    public enum GUIValueUnits { Pixel, Percent }

    public enum GUIValueTypes { BeforeStart, AfterStart, BeforeCenter, Center, AfterCenter, BeforeEnd, AfterEnd }

    /// <summary>
    /// Значение в пикселях или в долях (1 - всё) родительского значения
    /// </summary>
    public class GUIValue2
    {
        float Value;
        GUIValueUnits MainUnits_;
        public GUIValue2 ParentValue;

        public event EventHandler UpdateEvent;

        public GUIValue2(float _Value) : this(_Value, GUIValueUnits.Percent) { }

        public GUIValue2(float _Value, GUIValueUnits _Units)
        {
            Value = _Value;
            MainUnits_ = _Units;
        }

        public GUIValueUnits MainUnits
        {
            get { return MainUnits_; }
            set
            {
                if (MainUnits_ == value) return;
                MainUnits_ = value;
                Updated();
            }
        }

        public float GetValue()
        {
            return Value;
        }

        public float GetValue(GUIValueUnits _Units)
        {
            if (_Units == MainUnits_) return Value;
            // Without a parent the reference value is 0. A percent value then reads as 0 pixels,
            // and a pixel value reads as 0 percent, so there is no division by zero. With a
            // 200-pixel parent, 0.25 in Percent reads as 50 pixels, and 50 pixels reads as 0.25.
            float _Parent = ParentValue == null ? 0 : ParentValue.GetValue(GUIValueUnits.Pixel);
            if (_Units == GUIValueUnits.Pixel) return Value * _Parent;
            return _Parent == 0 ? 0 : Value / _Parent;
        }

        public void SetValue(float _Value)
        {
            if (Value == _Value) return;
            Value = _Value;
            Updated();
        }

        public void SetValue(float _Value, GUIValueUnits _Units)
        {
            if (Value == _Value && MainUnits_ == _Units) return;
            Value = _Value;
            MainUnits_ = _Units;
            Updated();
        }

        public void SetParent(GUIValue2 _Parent)
        {
            if (ParentValue == _Parent) return;
            // The value unsubscribes from the old parent before subscribing to the new one, so it
            // never listens to a parent it no longer has.
            if (ParentValue != null) ParentValue.UpdateEvent -= ParentUpdated;
            ParentValue = _Parent;
            if (ParentValue != null) ParentValue.UpdateEvent += ParentUpdated;
            Updated();
        }

        void ParentUpdated(Object _O, EventArgs _E)
        {
            if (MainUnits_ == GUIValueUnits.Percent) Updated();
        }

        void Updated()
        {
            if (UpdateEvent != null) UpdateEvent(this, null);
        }
    }
}
