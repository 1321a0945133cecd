/*
 * Builds a nine-slice frame by cutting a texture, or a chosen region of it, into a 3x3 grid of
 * Image children, which are handed to the Frame2 base. The Texture, TextureRec, UsingTextureRec
 * and Color setters act only when the value changes. Color is copied to all nine images. The other
 * three recompute every image's source rectangle and then call Updated.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GUI
{
    public class ImageFrame : Frame2
    {
        /// <summary>
        /// Indexed [column, row], always 3x3; this is the same array the base constructor received.
        /// </summary>
        public Image[,] Images;

        public ImageFrame() : this(new Image[3, 3]) { }

        /// <summary>
        /// The chained constructor lets the array be filled by CreateImages before base runs, and
        /// then keeps it in Images.
        /// </summary>
        ImageFrame(Image[,] _Images) : base(CreateImages(_Images))
        {
            Images = _Images;
        }

        static Image[,] CreateImages(Image[,] _Images)
        {
            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 3; y++)
                    _Images[x, y] = new Image() { PhysicalThis = false };
            return _Images;
        }
        Texture2D Texture_;
        public Texture2D Texture
        {
            set
            {
                SetTexture(value);
            }
            get
            {
                return Texture_;
            }
        }

        /// <summary>
        /// Writing this field directly bypasses the recalculation done by the TextureRec setter.
        /// </summary>
        public Rectangle TextureRec_;
        public Rectangle TextureRec
        {
            set
            {
                SetTextureRec(value);
            }
            get
            {
                return TextureRec_;
            }
        }

        public bool UsingTextureRec_;
        public bool UsingTextureRec
        {
            set
            {
                SetUsingTextureRec(value);
            }
            get
            {
                return UsingTextureRec_;
            }
        }


        Color Color_;
        public Color Color
        {
            set
            {
                SetColor(value);
            }
            get
            {
                return Color_;
            }
        }

        void SetColor(Color _Color)
        {
            if (Color_ != _Color)
            {
                Color_ = _Color;
                for (int x = 0; x < 3; x++)
                {
                    for (int y = 0; y < 3; y++)
                    {
                        Images[x, y].Color = Color_;
                    }
                }
                Updated();
            }
        }
        void SetTexture(Texture2D _Texture)
        {
            if (Texture_ != _Texture)
            {
                Texture_ = _Texture;
                for (int x = 0; x < 3; x++)
                {
                    for (int y = 0; y < 3; y++)
                    {
                        Images[x, y].Texture = Texture_;
                        // A null texture only clears each image's Texture and leaves their earlier
                        // source rectangles in place.
                        if (Texture_ != null)
                        {
                            Images[x, y].UsingTextureRec = true;
                            if (UsingTextureRec)
                            {
                                // Each cell is a third of the region, using integer division; e.g.
                                // a region at (10, 0) of size 90x60 gives cell (2, 1) = (70, 20,
                                // 30, 20). When a side is not divisible by 3, the remainder pixels
                                // are not covered.
                                Images[x, y].TextureRec = new Rectangle(TextureRec.X + TextureRec.Width / 3 * x, TextureRec.Y + TextureRec.Height / 3 * y, TextureRec.Width / 3, TextureRec.Height / 3);
                            }
                            else
                            {
                                Images[x, y].TextureRec = new Rectangle(Texture_.Width / 3 * x, Texture_.Height / 3 * y, Texture_.Width / 3, Texture_.Height / 3);
                            }
                        }
                    }
                }
                Updated();
            }
        }
        void SetUsingTextureRec(bool _UsingTextureRec)
        {
            if (UsingTextureRec_ != _UsingTextureRec)
            {
                UsingTextureRec_ = _UsingTextureRec;
                // The textureless case is handled inside UpdateImagesRec, so these properties can
                // be set before or after Texture.
                UpdateImagesRec();
            }
        }
        void SetTextureRec(Rectangle _Rectangle)
        {
            if (TextureRec_ != _Rectangle)
            {
                TextureRec_ = _Rectangle;
                UpdateImagesRec();
            }
        }
        void UpdateImagesRec()
        {
            // With no texture nothing is computed; SetTexture repeats the same slicing once a
            // texture arrives.
            if (Texture != null)
            {
                for (int x = 0; x < 3; x++)
                {
                    for (int y = 0; y < 3; y++)
                    {
                        Images[x, y].UsingTextureRec = true;
                        if (UsingTextureRec)
                        {
                            Images[x, y].TextureRec = new Rectangle(TextureRec.X + TextureRec.Width / 3 * x, TextureRec.Y + TextureRec.Height / 3 * y, TextureRec.Width / 3, TextureRec.Height / 3);
                        }
                        else
                        {
                            Images[x, y].TextureRec = new Rectangle(Texture_.Width / 3 * x, Texture_.Height / 3 * y, Texture_.Width / 3, Texture_.Height / 3);
                        }
                    }
                }
                Updated();
            }
        }
    }
}
