/*
 * Builds a clickable button from two children: an ImageFrame that shows a three-slice texture, and
 * a centered Lable that holds the text. The constructor routes every hover, press and selection
 * event to UpdatedThis. UpdateV then picks the texture slice for the current state. SetElement
 * takes the texture and border sizing from the GUI style once the button is attached. Save and
 * Load write and read a type tag, then the text, then the base element data, in that order.
 */
using System.Collections.Generic;
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GUI
{
    public class Button : GUIElement
    {
        public Lable Lable;
        public ImageFrame ImageFrame;

        public String Text
        {
            set { Lable.Text = value; }
            get { return Lable.Text; }
        }

        public Color Color_ = Color.White;

        public Color Color
        {
            get { return ImageFrame.Color; }
            set 
            {
                // Compares against Color_ rather than the getter, so setting the value already
                // stored skips both the ImageFrame update and the Updated call.
                if (Color_ == value) return;
                Color_ = value;
                ImageFrame.Color = value;
                Updated();
            }
        }

        public Button()
            : base()
        {
            PhysicalThis = true;

            ImageFrame = new ImageFrame();
            ImageFrame.SetBorderSize(0.1f, GUIValueUnits.Percent);

            ImageFrame.UsingTextureRec = true;
            foreach (Image _Image in ImageFrame.Images) _Image.HTMLSrc = "html_img/button/Button3.png";

            Lable = new Lable();
            Lable.Rectangle.X.Type = GUIValueTypes.Center;
            Lable.Rectangle.Y.Type = GUIValueTypes.Center;

            SelectEvent += UpdatedThis;
            UnSelectEvent += UpdatedThis;
            PressedLeftEvent += UpdatedThis;
            ReleasedLeftEvent += UpdatedThis;
            MouseOnEvent += UpdatedThis;
            MouseOffEvent += UpdatedThis;

            Elements.Add(ImageFrame);
            Elements.Add(Lable);
        }

        public override void SetElement(int _Level, int _IDLocal, GUI_ID _ID, GUIElement _Parent, GUI _GUI)
        {
            base.SetElement(_Level, _IDLocal, _ID, _Parent, _GUI);
            // GUI can still be null after SetElement, and the style texture and the main element's
            // height are only reachable through it.
            if (GUI != null)
            {
                ImageFrame.Texture = GUI.Style.Button;
                ImageFrame.SetBorderParent(GUI.MainElement.Rectangle.GSize.Height);
                ImageFrame.SetBorderSize(0.02f, GUIValueUnits.Percent);
            }
        }

        protected override void UpdateV(float _Dt)
        {
            base.UpdateV(_Dt);

            // The texture holds three equal-width states side by side: normal, hover, pressed. A
            // press wins over hover. For a 300-px-wide texture the slices start at x 0, 100 and
            // 200, each 100 px wide.
            if (PressedLeft)
            {
                ImageFrame.TextureRec = new Rectangle(ImageFrame.Texture.Width / 3 * 2, 0, ImageFrame.Texture.Width / 3, ImageFrame.Texture.Height);
            }
            else if (MouseHover)
            {
                ImageFrame.TextureRec = new Rectangle(ImageFrame.Texture.Width / 3, 0, ImageFrame.Texture.Width / 3, ImageFrame.Texture.Height);
            }
            else
            {
                ImageFrame.TextureRec = new Rectangle(0, 0, ImageFrame.Texture.Width / 3, ImageFrame.Texture.Height);
            }
        }

        protected override void DrawV(SpriteBatch _SpriteBatch)
        {
        }

        public override List<byte[]> Save()
        {
            List<byte[]> _OutBytes = new List<byte[]>();

            _OutBytes.Add(BitConverter.GetBytes(1));

            // A null Text is saved as an empty byte array, which Load turns back into null.
            if (Text == null)
            {
                _OutBytes.Add(new byte[0]);
            }
            else
            {
                _OutBytes.Add(Data_Helper.DataHalper.StringToBytes(Text));
            }
            _OutBytes.AddRange(base.Save());

            return _OutBytes;
        }

        public override int Load(List<byte[]> _Data, int _Start)
        {
            int _CurentIndex = _Start;
            // Skips the type tag that Save writes first.
            _CurentIndex++;

            if (_Data[_CurentIndex].Length == 0)
            {
                Text = null;
            }
            else
            {
                Text = Data_Helper.DataHalper.BytesToString(_Data[_CurentIndex]);
            }
            _CurentIndex++;

            _CurentIndex = base.Load(_Data, _CurentIndex);
            return _CurentIndex;
        }
    }
}
