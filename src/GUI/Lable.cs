/*
 * Shows text sized to its own measurement. Rectangle.Size, in pixels, is the font's MeasureString
 * result times AutoScale times Scale, where AutoScale is GUI.Height divided by 1200. The Text,
 * Scale and CastomFont setters re-measure when the value changes. SetElement does the first
 * measurement once a GUI is attached and subscribes to the main element's rectangle updates, so
 * AutoScale follows the window height. DrawV draws with the same combined scale so the text fills
 * that rectangle, and GenHTMLBody emits it as centered colored text.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GUI
{
    public class Lable : GUIElement
    {
        private string Text_;
        public Color Color = Color.White;
        /// <summary>
        /// For example, a GUI height of 600 gives 0.5, so a string measured at 40x20 with Scale 2
        /// stays 40x20.
        /// </summary>
        float AutoScale = 1;
        float Scale_ = 1;
        public float Angle;
        /// <summary>
        /// Used instead of GUI.Style.Font whenever it is non-null.
        /// </summary>
        SpriteFont CastomFont_;
        public string Text
        {
            set
            {
                TextUpdate(value);
            }
            get
            {
                return Text_;
            }
        }
        public float Scale
        {
            set
            {
                ScaleUpdate(value);
            }
            get
            {
                return Scale_;
            }
        }
        public SpriteFont CastomFont
        {
            set
            {
                SetCustomFont(value);
            }
            get
            {
                return CastomFont_;
            }
        }

        void SetCustomFont(SpriteFont _SpriteFont)
        {
            if (CastomFont_ == _SpriteFont)
            {
                return;
            }
            CastomFont_ = _SpriteFont;
            if (GUI != null || CastomFont != null)
            {
                if (Text != null)
                {
                    if (CastomFont == null)
                    {
                        Rectangle.Size = GUI.Style.Font.MeasureString(Text_);
                    }
                    else
                    {
                        Rectangle.Size = CastomFont.MeasureString(Text_);
                    }
                    // Size is first set to the raw measurement and then scaled, so the factor is
                    // applied once per measurement.
                    Rectangle.Size *= AutoScale * Scale;
                }
            }

            Updated();
        }
        void TextUpdate(string _Text)
        {
            if (Text_ == _Text)
            {
                return;
            }
            Text_ = _Text;

            // Without a GUI or a custom font nothing is measured yet; SetElement measures later.
            if ((GUI != null || CastomFont != null) && Text_ != null)
            {
                if (CastomFont == null)
                {
                    Rectangle.Size = GUI.Style.Font.MeasureString(Text_);
                }
                else
                {
                    Rectangle.Size = CastomFont.MeasureString(Text_);
                }

                Rectangle.Size *= AutoScale * Scale;
            }

            Updated();
        }
        void ScaleUpdate(float _Scale)
        {
            if (Scale_ == _Scale)
            {
                return;
            }
            Scale_ = _Scale;
            if (GUI != null || CastomFont != null)
            {
                if (Text != null)
                {
                    
                    if (CastomFont == null)
                    {
                        Rectangle.Size = GUI.Style.Font.MeasureString(Text_);
                    }
                    else
                    {
                        Rectangle.Size = CastomFont.MeasureString(Text_);
                    }
                    Rectangle.Size *= AutoScale * Scale;
                }
            }
            Updated();
        }
        public Lable()
        {
            // Pixel units make the measured size count as screen pixels rather than a fraction of
            // the parent.
            Rectangle.Width.Units = GUIValueUnits.Pixel;
            Rectangle.Height.Units = GUIValueUnits.Pixel;
            PhysicalThis = false;
            EnableThis = false;
        }
        public override void SetElement(int _Level, int _IDLocal, GUI_ID _ID, GUIElement _Parent, GUI _GUI)
        {
            base.SetElement(_Level, _IDLocal, _ID, _Parent, _GUI);
            if (GUI != null)
            {
                if (CastomFont == null)
                {
                    if (Text_ != null)
                    {
                        Rectangle.Size = GUI.Style.Font.MeasureString(Text_);
                    }
                    else
                    {
                        // Null text is measured as an empty string, so the size falls back to the
                        // font's empty-string measurement.
                        Rectangle.Size = GUI.Style.Font.MeasureString("");
                    }
                }
                else
                {
                    if (Text_ != null)
                    {
                        Rectangle.Size = CastomFont.MeasureString(Text_);
                    }
                    else
                    {
                        Rectangle.Size = CastomFont.MeasureString("");
                    }
                }
                
                AutoScale = GUI.Height / 1200.0f;
                Rectangle.Size *= AutoScale * Scale;
                // Every call that arrives with a GUI adds another handler; none of them is removed
                // here.
                GUI.MainElement.Rectangle.UpdateEvent += delegate ()
                {
                    // Inside the handler, null text leaves both size and AutoScale unchanged.
                    if (Text != null)
                        
                        {
                            AutoScale = GUI.Height / 1200.0f;
                            if (CastomFont == null)
                            {
                                Rectangle.Size = GUI.Style.Font.MeasureString(Text_);
                            }
                            else
                            {
                                Rectangle.Size = CastomFont.MeasureString(Text_);
                            }
                            Rectangle.Size *= AutoScale * Scale;
                        }
                };
                Updated();
            }
        }
        protected override void DrawV(SpriteBatch _SpriteBatch)
        {
            if (Text != null)
            {
                if (CastomFont == null)
                {
                    // The text is anchored at Rec's top-left with a zero origin, so Angle rotates
                    // it about that corner.
                    _SpriteBatch.DrawString(GUI.Style.Font, Text, new Vector2(Rec.X, Rec.Y), Color, Angle, Vector2.Zero, AutoScale * Scale, SpriteEffects.None, 0);
                }
                else
                {
                    _SpriteBatch.DrawString(CastomFont, Text, new Vector2(Rec.X, Rec.Y), Color, Angle, Vector2.Zero, AutoScale * Scale, SpriteEffects.None, 0);
                }
            }
        }        

       
        protected override List<string> GenHTMLBody(string _FileServer)
        {
            List<string> HTML = new List<string>();
           
            HTML.Add("<center ");

            HTML.Add("style=\"");
            HTML.Add("color:rgb(" + this.Color.R + "," + this.Color.G + "," + this.Color.B + ");");
            // The font size is 70 percent of the label's pixel height.
            HTML.Add("font-size: " + ((int)(Rectangle.GSize.SizePixels.Y * 0.7f)) + "px;");
            HTML.Add("\"");

            HTML.Add(">");
            HTML.Add(Text_);
            HTML.Add("</center>");
            return HTML;
        }
    }
}
