/*
 * A framed GUI element whose Text lives in a black child label, centered on both axes; DrawV draws
 * only the frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GUI
{
    /// <summary>
    /// Поле с текстом в рамке
    /// </summary>
    public class TextBox : GUIElement
    {
        public Lable Lable;

        public string Text
        {
            get { return Lable.Text; }
            // Text reads and writes the label directly, and the label exists from the constructor
            // onward.
            set { Lable.Text = value; }
        }

        public TextBox()
        {
            PhysicalThis = true;

            Lable = new Lable();
            Lable.Color = Color.Black;
            Lable.Rectangle.X.Type = GUIValueTypes.Center;
            Lable.Rectangle.Y.Type = GUIValueTypes.Center;
            Elements.Add(Lable);
        }

        protected override void DrawV(SpriteBatch _SpriteBatch)
        {
            FrameRander.DrawFrame(Rec, new Rectangle(0, 0, GUI.Style.TextBox.Width, GUI.Style.TextBox.Height), GUI.Style.TextBox, _SpriteBatch);
        }
    }
}
