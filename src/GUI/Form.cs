/*
 * Builds a window-like element that draws a styled frame with an optional caption. It carries
 * three fixed-size title buttons labeled _, M and X, placed by offset from the end edge. Only M
 * gets a click handler in this class; it moves the form to the origin and sets its size to (1,1).
 * Save writes type tag 2 before the base data. Load rebuilds the child list from the data and
 * reattaches the handler.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace GUI
{
    public class Form : GUIElement
    {
        public String Text;

        public Button Minimaze;
        public GUI_ID MinimazeID;
        public Button Maximaze;
        public Button Close;

        public Form()
            : base()
        {
            PhysicalThis = true;

            Close = new Button() { Text = "X" };
            // Under the BeforeEnd rule in pixels, the X offsets 5, 45 and 85 for Close, Maximaze
            // and Minimaze are 40 apart, matching the 40-px button width, so the three sit edge to
            // edge.
            Close.Rectangle.Position = new Vector2(5, 2);
            Close.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            Close.Rectangle.X.Units = GUIValueUnits.Pixel;

            Close.Rectangle.Y.Type = GUIValueTypes.AfterStart;
            Close.Rectangle.Y.Units = GUIValueUnits.Pixel;

            Close.Rectangle.Width.Units = GUIValueUnits.Pixel;
            Close.Rectangle.Height.Units = GUIValueUnits.Pixel;

            Close.Rectangle.Size = new Vector2(40, 20);

            // Title buttons cannot be moved or resized on their own.
            Close.Mover.Moveble = false;
            Close.Resizer.Resizeble = false;



            Maximaze = new Button() { Text = "M" };
            Maximaze.ClickLeftEvent += MaximazeClick;
            Maximaze.Rectangle.Position = new Vector2(5+40, 2);
            Maximaze.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            Maximaze.Rectangle.X.Units = GUIValueUnits.Pixel;

            Maximaze.Rectangle.Y.Type = GUIValueTypes.AfterStart;
            Maximaze.Rectangle.Y.Units = GUIValueUnits.Pixel;

            Maximaze.Rectangle.Width.Units = GUIValueUnits.Pixel;
            Maximaze.Rectangle.Height.Units = GUIValueUnits.Pixel;

            Maximaze.Rectangle.Size = new Vector2(40, 20);

            Maximaze.Mover.Moveble = false;
            Maximaze.Resizer.Resizeble = false;


            Minimaze = new Button() { Text = "_" };
            Minimaze.Rectangle.Position = new Vector2(5 + 40 + 40, 2);
            Minimaze.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            Minimaze.Rectangle.X.Units = GUIValueUnits.Pixel;

            Minimaze.Rectangle.Y.Type = GUIValueTypes.AfterStart;
            Minimaze.Rectangle.Y.Units = GUIValueUnits.Pixel;

            Minimaze.Rectangle.Width.Units = GUIValueUnits.Pixel;
            Minimaze.Rectangle.Height.Units = GUIValueUnits.Pixel;

            Minimaze.Rectangle.Size = new Vector2(40, 20);

            Minimaze.Mover.Moveble = false;
            Minimaze.Resizer.Resizeble = false;

            Elements.Add(Minimaze);
            Elements.Add(Maximaze);
            Elements.Add(Close);
        }

        protected override void DrawV(SpriteBatch _SpriteBatch)
        {
            FrameRander.DrawFrame(
                    Rec,
                    new Rectangle(0, 0, GUI.Style.Form.Width, GUI.Style.Form.Height),
                    GUI.Style.Form,
                    _SpriteBatch);


            // The caption is drawn in black at the form's top-left corner with the style font, on
            // top of the frame.
            if (Text != null)
            {
                _SpriteBatch.DrawString(
                    GUI.Style.Font, 
                    Text,                    
                    new Vector2(Rec.X, Rec.Y), 
                    Color.Black);
            }
        }

        private void MaximazeClick(GUIElement _Element)
        {
            Rectangle.Position = Vector2.Zero;
            // The size is in whatever units the form's rectangle uses; no units are set for the
            // form itself here.
            Rectangle.Size = new Vector2(1, 1);
        }

        public override List<byte[]> Save()
        {
            List<byte[]> _OutBytes = new List<byte[]>();

            _OutBytes.Add(BitConverter.GetBytes(2));

            _OutBytes.AddRange(base.Save());

            return _OutBytes;
        }

        public override int Load(List<byte[]> _Data, int _Start)
        {
            // A fresh list keeps the children read by base.Load from being added to the buttons
            // built by the constructor.
            Elements = new List<GUIElement>();
            int _CurentIndex = _Start;
            _CurentIndex++;

            _CurentIndex = base.Load(_Data, _CurentIndex);

            // Relies on the children coming back in the constructor's order: Minimaze, Maximaze,
            // Close.
            Minimaze = (Button)Elements[0];
            Maximaze = (Button)Elements[1];
            Close = (Button)Elements[2];

            // The constructor's handler belongs to the Maximaze it built; the button taken from
            // the loaded list gets its own handler here.
            Maximaze.ClickLeftEvent += MaximazeClick;

            return _CurentIndex;
        }
    }
}
