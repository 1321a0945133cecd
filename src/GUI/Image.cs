/*
 * Draws a texture, or a solid block of Color when there is no usable texture, stretched to fill
 * the element's pixel bounds and rotated about its center. It can also emit the same element as
 * HTML. DrawV falls back to the style's one-pixel texture when Texture is null or disposed. When
 * CustomEffect is set, DrawV restarts the SpriteBatch around its single draw and then restarts it
 * again with the sampler it saved. GenHTMLBody emits one of three things: an img that points at
 * the file server path, a colored div when there is no texture, or an img holding the texture
 * inline as a base64 PNG. When a source sub-rectangle is used, the HTML enlarges the whole image
 * and shifts it so that only that region lands on the element.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GUI
{
	public class Image :GUIElement
    {
        /// <summary>
        /// When this is null or disposed, DrawV draws GUI.Style.Pixel instead, so the element
        /// becomes a flat block of Color.
        /// </summary>
        public Texture2D Texture;
        public byte[] TextureSaveData;
        public byte[] TextureSaveData2;
        /// <summary>
        /// Source region in texture pixels, read only while UsingTextureRec is true; a zero width
        /// or height then makes DrawV draw nothing.
        /// </summary>
        public Rectangle TextureRec;
        public bool UsingTextureRec;
        /// <summary>
        /// When non-null, the batch is restarted in Immediate mode with this effect and point-clamp
        /// sampling for this element's draw only.
        /// </summary>
        public Effect CustomEffect;
        /// <summary>
        /// Path appended to the file server prefix in GenHTMLBody; when set, the texture is not
        /// embedded.
        /// </summary>
        public string HTMLSrc;

        /// <summary>
        /// Rotation in radians, applied about the element's center.
        /// </summary>
        public float Angle;

        public Color Color_ = Color.White;

        /// <summary>
        /// Updated is only raised when the value really changes; writing Color_ directly skips it.
        /// </summary>
        public Color Color
        {
            set
            {
                if (Color_ != value)
                {
                    Color_ = value;
                    Updated();
                }
            }
            get
            {
                return Color_;
            }
        }

        /// <summary>
        /// Multiplies the fit-to-bounds scale, so 1 fills the element exactly and 0.5 draws at half
        /// size around the same center.
        /// </summary>
        public float Scale = 1;
        public Image()
        {
            PhysicalThis = true;

        }

        protected override void DrawV(SpriteBatch _SpriteBatch)
        {
            // A fully transparent color skips the draw and both batch restarts.
            if (Color == new Color(0, 0, 0, 0))
            {
                return;
            }
            var Texture_ = Texture;
            if (Texture_ == null)
            {
                Texture_ = this.GUI.Style.Pixel;
            }
            if (Texture_.IsDisposed)
            {
                Texture_ = this.GUI.Style.Pixel;
            }
            // Captured before any restart so the closing Begin can put the sampler back.
            var SaveSampler = Texture_.GraphicsDevice.SamplerStates[0];

            if (CustomEffect != null)
            {
                // An effect can only be given at Begin, so the running batch is ended first;
                // Immediate makes this draw use it right away.
                _SpriteBatch.End();
                _SpriteBatch.Begin(SpriteSortMode.Immediate, Texture_.GraphicsDevice.BlendState, SamplerState.PointClamp, Texture_.GraphicsDevice.DepthStencilState, Texture_.GraphicsDevice.RasterizerState, CustomEffect);
            }
            if (UsingTextureRec)
            {
                if (TextureRec.Width != 0 && TextureRec.Height != 0)
                {
                    // Position is the element's center and origin is the source center, so
                    // rotation pivots in the middle; e.g. a 200x100 element with a 50x50
                    // TextureRec gets scale (4, 2) times Scale.
                    _SpriteBatch.Draw(Texture_, Rectangle.GPos.PositionPixels + Rectangle.GSize.SizePixels / 2f, TextureRec, Color, Angle, new Vector2(TextureRec.Width, TextureRec.Height) / 2f, Scale * Rectangle.GSize.SizePixels / new Vector2(TextureRec.Width, TextureRec.Height), SpriteEffects.None, 0);
                }
            }
            else
            {
                // Same mapping with the whole texture as source; a 64x32 texture in a 128x128
                // element scales by (2, 4).
                _SpriteBatch.Draw(Texture_, Rectangle.GPos.PositionPixels + Rectangle.GSize.SizePixels / 2f, new Rectangle(0, 0, Texture_.Width, Texture_.Height), Color, Angle, new Vector2(Texture_.Width, Texture_.Height) / 2f, Scale * Rectangle.GSize.SizePixels / new Vector2(Texture_.Width, Texture_.Height), SpriteEffects.None, 0);
            }
            if (CustomEffect != null)
            {
                _SpriteBatch.End();
                // Resumes in Immediate mode with the saved sampler and no effect; blend, depth and
                // rasterizer states are read back from the device.
                _SpriteBatch.Begin(SpriteSortMode.Immediate, Texture_.GraphicsDevice.BlendState, SaveSampler, Texture_.GraphicsDevice.DepthStencilState, Texture_.GraphicsDevice.RasterizerState, null);
            }
            
        }
        protected override List<string> GenHTMLBody(string _FileServer)
        {
            List<string> HTML = new List<string>();
            // This branch returns early, so HTMLSrc wins over both the texture and the colored-div
            // cases.
            if (HTMLSrc != null)
            {
                HTML.Add("<img ");
                HTML.Add("src=\"" + _FileServer + HTMLSrc + "\"");
                HTML.Add("style=\"");
                if (this.UsingTextureRec)
                {
                    // The full image is scaled so that TextureRec spans the element, then shifted
                    // left by the scaled TextureRec.X; e.g. element width 100, TextureRec X 32
                    // width 32, texture width 128 gives ScaleX 3.125, width 400 and offset X minus
                    // 100.
                    float ScaleX = Rectangle.GSize.SizePixels.X / TextureRec.Width;
                    float NewOffsetX = Rectangle.GPos.PositionPixels.X - ScaleX * TextureRec.X;
                    float NewScaleX = ScaleX * Texture.Width;

                    float ScaleY = Rectangle.GSize.SizePixels.Y / TextureRec.Height;
                    float NewOffsetY = Rectangle.GPos.PositionPixels.Y - ScaleY * TextureRec.Y;
                    float NewScaleY = ScaleY * Texture.Height;


                    // Margins are relative to RectangleFinal and truncated to whole pixels.
                    HTML.Add(" margin: " + ((int)NewOffsetY - this.RectangleFinal.Y) + "px 0 0 " + ((int)NewOffsetX - this.RectangleFinal.X) + "px;");
                    HTML.Add("width: " + ((int)NewScaleX) + "px;");
                    HTML.Add("height: " + ((int)NewScaleY) + "px;");

                }
                else
                {
                    HTML.Add(" margin: " + (this.Rec.Y - this.RectangleFinal.Y) + "px 0 0 " + (this.Rec.X - this.RectangleFinal.X) + "px;");
                    HTML.Add("width: " + (this.Rec.Width) + "px;");
                    HTML.Add("height: " + (this.Rec.Height) + "px;");
                }



                HTML.Add("\" ");
                HTML.Add(" >");
                HTML.Add("</img>");
                return HTML;
            }
            // With neither a source path nor a texture, the element is a div filled with Color.
            if (Texture == null)
            {
                HTML.Add("<div ");
                HTML.Add("style=\"");
               
                 HTML.Add("width: " + RectangleFinal.Width + "px;");
                HTML.Add("height: " + RectangleFinal.Height + "px;");



    float A = Color.A / 255f;
    // Invariant culture keeps the decimal point a dot whatever the locale; e.g. A 128 gives 0.5.
    String Alpha = A.ToString("0.0", CultureInfo.InvariantCulture);

                HTML.Add("background-color: rgba(" + Color.R + ", " + Color.G + ", " + Color.B + "," + Alpha + ");");
                HTML.Add("\" ");
                HTML.Add(" >");
                HTML.Add("</div>");
                return HTML;
            }         
            
            HTML.Add("<img ");
            if (HTMLSrc == null)
            {
                // The texture is re-encoded as PNG on every call, and the data URI grows with the
                // texture size.
                using (var MemoryStream = new MemoryStream())
                {
                    Texture.SaveAsPng(MemoryStream, Texture.Width, Texture.Height);

                    // SaveAsPng leaves the stream at its end, so it is rewound before reading the
                    // bytes back.
                    MemoryStream.Seek(0, 0);
                    var arr2 = new byte[MemoryStream.Length];
                    MemoryStream.Read(arr2, 0, arr2.Length);
                    var base64img = Convert.ToBase64String(arr2);
                    HTML.Add("src=\"data:image/png;base64," + base64img + "\"");
                }
            }
            else
            {
                HTML.Add("src=\"" + _FileServer + HTMLSrc + "\"");
            }


            HTML.Add("style=\"");
            // Same source-region mapping as the HTMLSrc branch above.
            if (this.UsingTextureRec)
            {
                float ScaleX = Rectangle.GSize.SizePixels.X / TextureRec.Width;
                float NewOffsetX = Rectangle.GPos.PositionPixels.X - ScaleX * TextureRec.X;
                float NewScaleX = ScaleX * Texture.Width;

                float ScaleY = Rectangle.GSize.SizePixels.Y / TextureRec.Height;
                float NewOffsetY = Rectangle.GPos.PositionPixels.Y - ScaleY * TextureRec.Y;
                float NewScaleY = ScaleY * Texture.Height;


                HTML.Add(" margin: " + ((int)NewOffsetY - this.RectangleFinal.Y) + "px 0 0 " + ((int)NewOffsetX - this.RectangleFinal.X) + "px;");
                HTML.Add("width: " + ((int)NewScaleX) + "px;");
                HTML.Add("height: " + ((int)NewScaleY) + "px;");

            } else
            {
                // Without a source region, the image simply fills Rec, offset from RectangleFinal.
                HTML.Add(" margin: " + (this.Rec.Y - this.RectangleFinal.Y) + "px 0 0 " + (this.Rec.X - this.RectangleFinal.X) + "px;");
                HTML.Add("width: " + (this.Rec.Width) + "px;");
                HTML.Add("height: " + (this.Rec.Height) + "px;");
            }
                

            
            HTML.Add("\" ");
            HTML.Add(" >");
            HTML.Add("</img>");

            return HTML;
        }
    }
}
