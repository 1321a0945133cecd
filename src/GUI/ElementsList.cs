/*
 * Abstract base for scrollable lists. Scroll is multiplied by the size from CalcSize, and the
 * first element is placed at minus that product: a size of 200 and a scroll of 0.5 place it at
 * -100.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GUI
{
    public abstract class ElementsList : GUIElement
    {
        abstract protected float CalcSize();

        protected float Scroll_ = 0;
        public float Scroll
        {
            set { SetScroll(value); }
            get { return Scroll_; }
        }

        protected abstract void SetFirstElementPosition(float _Value);

        public override void SetElement(int _Level, int _IDLocal, GUI_ID _ID, GUIElement _Parent, GUI _GUI)
        {
            base.SetElement(_Level, _IDLocal, _ID, _Parent, _GUI);

            float _LastScroll = Scroll;
            // Zeroing Scroll_ first defeats SetScroll's equal-value check, so the position is
            // reapplied after attachment.
            Scroll_ = 0;
            SetScroll(_LastScroll);
        }

        private void SetScroll(float _Value)
        {
            if (Scroll_ == _Value) return;
            Scroll_ = _Value;

            if (Elements.Count == 0) return;

            float _Size = CalcSize();
            // True only for NaN. In that case the first element is reset to 0 and the size is
            // measured again.
            if (_Size != _Size)
            {
                _Size = 0;
                SetFirstElementPosition(-_Size * _Value);

                _Size = CalcSize();
            }
            SetFirstElementPosition(-_Size * _Value);

            Updated();
        }
    }
}
