/*
 * Implements a radio button from two children, a RadioButtonButton glyph and a Lable placed just
 * after it. Its own size is recomputed from both whenever either child's rectangle updates. A
 * click checks the button and unchecks every sibling of exactly the same type under the same
 * parent, so a group is simply the radio buttons that share a parent. CheckedChangeEvent is raised
 * only when a button becomes checked. The glyph draws one of six frames of the style's CheckBox
 * strip, chosen from hover, press and checked state; its HTML picks the matching one of six image
 * files.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GUI
{
    public class RadioButton : GUIElement
    {
        public Lable Lable;
        RadioButtonButton Button;
        bool Checked_;
        public bool Checked
        {
            set
            {
                CheckedChenge(value);
            }
            get
            {
                return Checked_;
            }
        }
      
        public delegate void RadioButtonEventCheckedChange(RadioButton _CB, bool _Checked);

        /// <summary>
        /// Raised only on becoming checked; siblings being unchecked do not raise it.
        /// </summary>
        public event RadioButtonEventCheckedChange CheckedChangeEvent;

        public string Text
        {
            get
            {
                return Lable.Text;
            }
            set
            {
                Lable.Text = value;
            }
        }
        /// <summary>
        /// When true, DrawV paints the style frame across the whole control before its children.
        /// </summary>
        public bool DrawFrame = true;
       
        public RadioButton()
        {
         
            PhysicalThis = true;
            EnableThis = true;

            Resizer.Resizeble = false;
            
            Rectangle.Width.Units = GUIValueUnits.Pixel;
            Rectangle.Height.Units = GUIValueUnits.Pixel;


            Button = new RadioButtonButton(this);
            Button.Rectangle.Y.Type = GUIValueTypes.Center;
            ClickLeftEvent += Click;
           

            Lable = new Lable();
            Lable.Text = "afasfdsdf";
            // The label is stuck horizontally to the glyph and starts after its end, with both
            // centered vertically.
            Lable.Rectangle.X.Type = GUIValueTypes.AfterEnd;
            Lable.Rectangle.Y.Type = GUIValueTypes.Center;
            Lable.Rectangle.StickHorizontal = Button;

            // Both children trigger SizeUpdate, so changing the label text resizes the whole
            // control.
            Button.Rectangle.UpdateEvent += SizeUpdate;
            Lable.Rectangle.UpdateEvent += SizeUpdate;

            Elements.Add(Button);
            Elements.Add(Lable);

            // These state changes mark the control updated so the glyph frame reflecting hover or
            // press is redrawn.
            SelectEvent += UpdatedThis;
            UnSelectEvent += UpdatedThis;
            PressedLeftEvent += UpdatedThis;
            ReleasedLeftEvent += UpdatedThis;
            MouseOnEvent += UpdatedThis;
            MouseOffEvent += UpdatedThis;

            SizeUpdate();
        }
        void Click(GUIElement _Element)
        {
            // Clicking a button that is already checked does nothing, so a button can't be
            // unchecked by clicking it.
            if (Checked == true)
            {
                return;
            }
                
            Checked = true;
            if (ParentElement != null)
            {
                for (int i = 0; i < ParentElement.Elements.Count; i++)
                {
                    // An exact type match groups only plain RadioButtons; subclasses and other
                    // elements are left alone.
                    if (ParentElement.Elements[i].GetType() == GetType())
                    {
                        if (ParentElement.Elements[i] != this)
                        {
                            ((RadioButton)ParentElement.Elements[i]).Checked = false;
                        }
                    }
                }
            }
            
        }
        void CheckedChenge(bool _Cheked)
        {
            if (Checked_ == _Cheked)
            {
                return;
            }

            Checked_ = _Cheked;
            // Unchecking updates the field silently.
            if (Checked_== true)
                if (CheckedChangeEvent != null)
                    CheckedChangeEvent(this, Checked_);


        }
        private void SizeUpdate()
        {
           
            // Width is the sum and height the taller of the two; e.g. glyph 18x18 and label 80x24
            // give 98x24.
            Rectangle.Size = new Vector2(Button.Rec.Width + Lable.Rec.Width, Math.Max(Button.Rec.Height, Lable.Rec.Height));
        }


        public override string ToString()
        {
            return base.ToString() + " Checked: " + Checked + " Text: " + Text;
        }

        

        protected override void DrawV(SpriteBatch _SpriteBatch)
        {
            if (DrawFrame)
            {
                FrameRander.DrawFrame(Rec, new Rectangle(0, 0, GUI.Style.Frame.Width, GUI.Style.Frame.Height), Color.White, GUI.Style.Frame, _SpriteBatch);
            }
            
            base.DrawV(_SpriteBatch);
        }
       

        class RadioButtonButton : GUIElement
        {
            public RadioButton Parent;
            public RadioButtonButton(RadioButton _Parent)
            {
                Parent = _Parent;

                PhysicalThis = false;

                Resizer.Resizeble = false;

                Rectangle.Size = new Vector2(18, 18);

                Rectangle.Width.Units = GUIValueUnits.Pixel;
                Rectangle.Height.Units = GUIValueUnits.Pixel;
            }
          
            protected override void DrawV(SpriteBatch _SpriteBatch)
            {
                // The CheckBox texture is treated as six equal frames side by side.
                int WSize = GUI.Style.CheckBox.Width / 6;
                int HSize = GUI.Style.CheckBox.Height;
                int NumberKadr = 0;
                if (Parent.MouseHover)
                {
                    NumberKadr++;
                }
                if (Parent.PressedLeft)
                {
                    NumberKadr++;
                   
                }
                // Frames 0 to 2 are unchecked (plain, hover, hover and pressed), 3 to 5 are the
                // checked versions; e.g. checked and hovered gives 4, and pressed without hover
                // gives 1.
                if (Parent.Checked)
                {
                    NumberKadr += 3;
                  
                }
                Rectangle SourceRec = new Rectangle(NumberKadr * WSize, 0, WSize, HSize);
                // The chosen frame is stretched over the glyph's Rec.
                FrameRander.DrawFrame(Rec, SourceRec, GUI.Style.CheckBox, _SpriteBatch);
            }

            
            protected override List<string> GenHTMLBody(string _FileServer)
            {
                List<string> HTML = new List<string>();
                HTML.Add("<img ");

                if (Parent.Checked == false)
                {
                    if (!Parent.MouseHover && !Parent.PressedLeft)
                    {
                        HTML.Add("src=\"" + (_FileServer + "html_img/checkbox/c1.png") + "\" ");
                    }
                    if (Parent.MouseHover && !Parent.PressedLeft)
                    {
                        HTML.Add("src=\"" + (_FileServer + "html_img/checkbox/c2.png") + "\" ");
                    }
                    // Pressed is tested last and takes priority whatever the hover state, so
                    // exactly one src is added.
                    if (Parent.PressedLeft)
                    {
                        HTML.Add("src=\"" + (_FileServer + "html_img/checkbox/c3.png")  + "\" ");
                    }

                }
                else
                {
                    if (!Parent.MouseHover && !Parent.PressedLeft)
                    {
                        HTML.Add("src=\"" + (_FileServer + "html_img/checkbox/cc1.png") + "\" ");
                    }
                    if (Parent.MouseHover && !Parent.PressedLeft)
                    {
                        HTML.Add("src=\"" + (_FileServer + "html_img/checkbox/cc2.png") + "\" ");
                    }
                    if (Parent.PressedLeft)
                    {
                        HTML.Add("src=\"" + (_FileServer + "html_img/checkbox/cc3.png") + "\" ");
                    }
                }
                HTML.Add("style=\"");
                // Placed with fixed positioning at Rec's absolute pixels rather than relative to a
                // parent.
                HTML.Add("position: fixed;");
                HTML.Add("top: " + Rec.Y + "px;");
                HTML.Add("left: " + Rec.X + "px;");
                HTML.Add("width: " + (Rec.Width) + "px;");
                HTML.Add("height: " + (Rec.Height) + "px");
                HTML.Add("\" ");
                HTML.Add(" >");
                HTML.Add("</img>");
                

                return HTML;
            }
        }
    }
}
