using Microsoft.Xna.Framework.Graphics;

namespace GUI
{
    /// <summary>
    /// Текстуры и шрифт элементов по умолчанию
    /// </summary>
    public class Style
    {
        public Texture2D Button;
        public Texture2D Frame;
        public Texture2D Form;
        public Texture2D TextBox;
        public Texture2D CheckBox;
        public Texture2D Pixel;
        public SpriteFont Font;
    }
}
