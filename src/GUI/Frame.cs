/*
 * Draws a tinted frame stretched over the element's Rec, using the whole style frame texture as
 * the source. Save writes type tag 3, then Color as raw struct bytes, then the base data. Load
 * skips the tag and reads the rest back in the same order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace GUI
{
    public class Frame : GUIElement
    {
        public Color Color = Color.White;

        protected override void DrawV(SpriteBatch _SpriteBatch)
        {
            FrameRander.DrawFrame(
                Rec,
                new Rectangle(0, 0, GUI.Style.Frame.Width, GUI.Style.Frame.Height),
                Color,
                GUI.Style.Frame,
                _SpriteBatch);
        }

        public override List<byte[]> Save()
        {
            List<byte[]> _OutBytes = new List<byte[]>();

            _OutBytes.Add(BitConverter.GetBytes(3));

            _OutBytes.Add(Data_Helper.DataHalper.StructToArray(Color));

            _OutBytes.AddRange(base.Save());

            return _OutBytes;
        }

        public override int Load(List<byte[]> _Data, int _Start)
        {
            int _CurentIndex = _Start;
            // Skips the type tag; the next entry is the saved Color.
            _CurentIndex++;

            Color = (Color)Data_Helper.DataHalper.ArrayToStruct(_Data[_CurentIndex], typeof(Color));
            _CurentIndex++;

            _CurentIndex = base.Load(_Data, _CurentIndex);

            return _CurentIndex;
        }
    }
}
