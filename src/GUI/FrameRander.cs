/*
 * Draws a nine-slice frame. The source rectangle is cut into a 3×3 grid, and the corner cells keep
 * their size while the edge and middle cells stretch to fill the destination. Each cell is drawn
 * with its own SpriteBatch.Draw call. The short overload draws in white, which leaves the
 * texture's colors unchanged.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GUI
{
    /// <summary>
    /// Рисует рамку из девяти частей: углы не растягиваются, стороны и середина растягиваются
    /// </summary>
    public static class FrameRander
    {
        public static void DrawFrame(Rectangle _Destination, Rectangle _Source, Texture2D _Texture, SpriteBatch _SpriteBatch)
        {
            DrawFrame(_Destination, _Source, Color.White, _Texture, _SpriteBatch);
        }

        public static void DrawFrame(Rectangle _Destination, Rectangle _Source, Color _Color, Texture2D _Texture, SpriteBatch _SpriteBatch)
        {
            int _SW = _Source.Width / 3, _SH = _Source.Height / 3;
            // Corners shrink when the destination is too small to hold two of them: a
            // 24-pixel-wide source gives 8-pixel corners, but a 10-pixel-wide destination gets
            // corners 5 pixels wide.
            int _DW = Math.Min(_SW, _Destination.Width / 2), _DH = Math.Min(_SH, _Destination.Height / 2);

            int[] _SX = { _Source.X, _Source.X + _SW, _Source.Right - _SW };
            int[] _SY = { _Source.Y, _Source.Y + _SH, _Source.Bottom - _SH };
            // The middle column takes the remainder, so a width that is not divisible by 3 still
            // covers the whole source.
            int[] _SWs = { _SW, _Source.Width - 2 * _SW, _SW };
            int[] _SHs = { _SH, _Source.Height - 2 * _SH, _SH };

            int[] _DX = { _Destination.X, _Destination.X + _DW, _Destination.Right - _DW };
            int[] _DY = { _Destination.Y, _Destination.Y + _DH, _Destination.Bottom - _DH };
            int[] _DWs = { _DW, _Destination.Width - 2 * _DW, _DW };
            int[] _DHs = { _DH, _Destination.Height - 2 * _DH, _DH };

            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 3; y++)
                    _SpriteBatch.Draw(_Texture, new Rectangle(_DX[x], _DY[y], _DWs[x], _DHs[y]), new Rectangle(_SX[x], _SY[y], _SWs[x], _SHs[y]), _Color);
        }
    }
}
