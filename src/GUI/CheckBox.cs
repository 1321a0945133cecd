/*
 * Builds a check box from a state image with a Lable beside it, and toggles a Checked flag on each
 * left click. The private CheckBoxButton child reads its parent's hover, press and checked state.
 * It uses that state to pick a frame from a six-frame sprite sheet when drawing, or an image file
 * when producing HTML. The outer element keeps its pixel size equal to the button plus the label,
 * and recomputes it whenever the label's rectangle updates. CheckedChangeEvent fires only when the
 * value actually changes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GUI
{
    public class CheckBox : GUIElement
    {
        /// <summary>
        /// Holds no state of its own; everything it shows comes from Parent.
        /// </summary>
        private class CheckBoxButton : GUIElement
        {
            public CheckBox Parent;

            public CheckBoxButton(CheckBox _Parent)
                : base()
            {
                Parent = _Parent;
                PhysicalThis = false;

                Resizer.Resizeble = false;
                Rectangle.Size = new Vector2(1, 1);
                Rectangle.GSize.Height.SetParent(_Parent.Rectangle.GSize.Height);
                // Height follows the CheckBox height, and width follows this element's own height,
                // so the image scales with the row height.
                Rectangle.GSize.Width.SetParent(Rectangle.GSize.Height);
            }

            protected override void DrawV(SpriteBatch _SpriteBatch)
            {
                int _ImageStepWidth = GUI.Style.CheckBox.Width / 6;
                int _ImageStepHeight = GUI.Style.CheckBox.Height;

                // Frame index is hover (1) plus pressed (1) plus checked (3), over a sheet of six
                // frames. Checked, hovered and pressed gives 5, so the source rect starts at 5/6
                // of the sheet width. Unchecked and idle gives 0.
                int _Step = 0;

                if (Parent.MouseHover) _Step++;
                if (Parent.PressedLeft) _Step++;

                if (Parent.Checked) _Step += 3;

                Rectangle _ImageRec = new Rectangle(_Step * _ImageStepWidth, 0, _ImageStepWidth, _ImageStepHeight);

                _SpriteBatch.Draw(GUI.Style.CheckBox, Rec, _ImageRec, Color.White);
            }

            protected override System.Collections.Generic.List<string> GenHTMLBody(string _FileServer)
            {
                System.Collections.Generic.List<string> _Out = new System.Collections.Generic.List<string>();

                _Out.Add("<img ");

                // Exactly one src is emitted, because the three conditions in each branch cover
                // every hover/press combination. A press takes the third image whether or not the
                // mouse hovers.
                if (Parent.Checked == false)
                {
                    if ((Parent.MouseHover == false) && (Parent.PressedLeft == false))
                        _Out.Add("src=\"" + _FileServer + "html_img/checkbox/c1.png\" ");

                    if ((Parent.MouseHover == true) && (Parent.PressedLeft == false))
                        _Out.Add("src=\"" + _FileServer + "html_img/checkbox/c2.png\" ");

                    if (Parent.PressedLeft == true)
                        _Out.Add("src=\"" + _FileServer + "html_img/checkbox/c3.png\" ");
                }
                else
                {
                    if ((Parent.MouseHover == false) && (Parent.PressedLeft == false))
                        _Out.Add("src=\"" + _FileServer + "html_img/checkbox/cc1.png\" ");

                    if ((Parent.MouseHover == true) && (Parent.PressedLeft == false))
                        _Out.Add("src=\"" + _FileServer + "html_img/checkbox/cc2.png\" ");

                    if (Parent.PressedLeft == true)
                        _Out.Add("src=\"" + _FileServer + "html_img/checkbox/cc3.png\" ");
                }

                // The image is placed absolutely at the element's computed Rec, in pixels.
                _Out.Add("style=\"");
                _Out.Add("position: fixed;");
                _Out.Add("top: " + Rec.Y + "px;");
                _Out.Add("left: " + Rec.X + "px;");
                _Out.Add("width: " + Rec.Width + "px;");
                _Out.Add("height: " + Rec.Height + "px");
                _Out.Add("\" ");
                _Out.Add(" >");
                _Out.Add("</img>");

                return _Out;
            }
        }

        private CheckBoxButton Button;
        public Lable Lable;

        private bool Checked_ = false;

        public bool Checked
        {
            // Goes through CheckedChenge, so assigning the current value raises no event.
            set { CheckedChenge(value); }
            get { return Checked_; }
        }

        public bool DrawFrame = false;

        public delegate void CheckBoxEventCheckedChange(CheckBox _CB, bool _Checked);
        public event CheckBoxEventCheckedChange CheckedChangeEvent;

        public CheckBox()
            : base()
        {
            PhysicalThis = true;
            Resizer.Resizeble = false;
            Rectangle.Width.Units = GUIValueUnits.Pixel;
            // Pixel units let SizeUpdate write sizes taken straight from the children's Rec
            // values.
            Rectangle.Height.Units = GUIValueUnits.Pixel;

            Button = new CheckBoxButton(this);
            Button.Rectangle.Y.Type = GUIValueTypes.Center;
            ClickLeftEvent += Click;

            Lable = new Lable();
            Lable.Text = "afasfdsdf";
            Lable.Rectangle.X.Type = GUIValueTypes.AfterEnd;
            Lable.Rectangle.Y.Type = GUIValueTypes.Center;
            // The label sits just after the button's end horizontally and is centered vertically;
            // each change to its rectangle resizes the whole box.
            Lable.Rectangle.StickHorizontal = Button;
            Lable.Rectangle.UpdateEvent += SizeUpdate;

            Add(Button);
            Elements.Add(Lable);

            SelectEvent += UpdatedThis;
            UnSelectEvent += UpdatedThis;
            PressedLeftEvent += UpdatedThis;
            ReleasedLeftEvent += UpdatedThis;
            MouseOnEvent += UpdatedThis;
            MouseOffEvent += UpdatedThis;

            SizeUpdate();
        }

        private void Click(GUIElement _Element)
        {
            Checked = !Checked;
        }

        private void CheckedChenge(bool _Cheked)
        {
            if (Checked_ == _Cheked) return;
            Checked_ = _Cheked;

            if (CheckedChangeEvent != null) CheckedChangeEvent(this, Checked_);
        }

        public String Text
        {
            get { return Lable.Text; }
            set { Lable.Text = value; }
        }

        private void SizeUpdate ()
        {
            // Example: a 16-px-wide button and an 80x18 label give a box of 96x18 pixels; the
            // height comes from the label alone.
            Rectangle.Size = new Vector2(Button.Rec.Width + Lable.Rec.Width, Lable.Rec.Height);
        }

        public override string ToString()
        {
            return base.ToString() + " Checked: " + Checked + " Text: " + Text;
        }

        protected override void DrawV(SpriteBatch _SpriteBatch)
        {
            // The optional frame is drawn before base.DrawV, so it lies under whatever the base
            // draws.
            if (DrawFrame)
            {
                FrameRander.DrawFrame(
                    Rec,
                    new Rectangle(0, 0, GUI.Style.Frame.Width, GUI.Style.Frame.Height),
                    Color.White,
                    GUI.Style.Frame,
                    _SpriteBatch);
            }

            base.DrawV(_SpriteBatch);
        }
    }
}
