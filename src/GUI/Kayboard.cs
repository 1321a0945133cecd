/*
 * Builds an on-screen keyboard: a translucent white background, four centered rows of Button
 * children and a label that shows the current text in quotes. Every button routes to ButtonClick,
 * which acts on the button's caption. It deletes on "<--", appends any single-character caption
 * and toggles letter case on "Shift". On "Enter" it raises EventTextEnter with the text and
 * removes the keyboard from its parent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GUI
{
    public class Kayboard : GUIElement
    {
        Lable TextLable;
        public delegate void TextEnterEvent(string _Text);
        public event TextEnterEvent EventTextEnter;

        string Text = "";
        /// <summary>
        /// Caps characters typed by keys; the constructor's initial text is not trimmed to it.
        /// </summary>
        int MaxLenght = 15;
        /// <summary>
        /// Tracks the case the letter captions are currently shown in, flipped by every Shift
        /// press.
        /// </summary>
        bool CharUpper = true;
        public Kayboard(string _Text = "")
        {
            Text = _Text;
            Init();
        }

        void Init()
        {
            Image Fon = new Image();
            // Multiplying by 0.9 scales every channel including alpha, giving a 90 percent opaque
            // white.
            Fon.Color = Color.White * 0.9f;
            Elements.Add(Fon);
            Button B;

            List<string> Strs = new List<string>
            {
                "1",
                "2",
                "3",
                "4",
                "5",
                "6",
                "7",
                "8",
                "9",
                "0",
                "<--",
            };

            List<string> Strs2 = new List<string>
            {
               "Q",
               "W",
               "E",
               "R",
               "T",
               "Y",
               "U",
               "I",
               "O",
               "P",
            };

            List<string> Strs3 = new List<string>
            {
               "A",
               "S",
               "D",
               "F",
               "G",
               "H",
               "J",
               "K",
               "L",
               "Enter",
            };

            List<string> Strs4 = new List<string>
            {
               "Shift",
               "Z",
               "X",
               "C",
               "V",
               "B",
               "N",
               "M",

            };
            // WS is the key width, C the gap and O the left offset, all relative to the keyboard's
            // size.
            float WS = 0.07f;
            float O = 0.03f;
            float C = 0.01f;

            foreach (var S in Strs)
            {
                // O centers the row; for 11 keys it is (1 - 0.77 - 0.10) / 2 = 0.065, and for the
                // 8-key row it is 0.185.
                O = (1f - WS * Strs.Count - C * (Strs.Count - 1)) / 2f;
                B = new Button();

                B.Rectangle.Size = new Vector2(WS, 0.1f);
                // IndexOf gives the column, which relies on every caption in a row being distinct.
                B.Rectangle.Position = new Vector2(O + (WS + C) * Strs.IndexOf(S), 0.5f);
                B.Text = S;

                B.ClickLeftEvent += ButtonClick;
                Elements.Add(B);


            }
            foreach (var S in Strs2)
            {
                O = (1f - WS * Strs2.Count - C * (Strs2.Count - 1)) / 2f;
                B = new Button();

                B.Rectangle.Size = new Vector2(WS, 0.1f);
                // Rows sit at 0.5, 0.62, 0.74 and 0.86 with height 0.1, leaving a 0.02 gap between
                // them.
                B.Rectangle.Position = new Vector2(O + (WS + C) * Strs2.IndexOf(S), 0.62f);
                B.Text = S;

                B.ClickLeftEvent += ButtonClick;
                Elements.Add(B);
            }
            foreach (var S in Strs3)
            {
                O = (1f - WS * Strs3.Count - C * (Strs3.Count - 1)) / 2f;
                B = new Button();

                B.Rectangle.Size = new Vector2(WS, 0.1f);
                B.Rectangle.Position = new Vector2(O + (WS + C) * Strs3.IndexOf(S), 0.74f);
                B.Text = S;

                B.ClickLeftEvent += ButtonClick;
                Elements.Add(B);
            }
            foreach (var S in Strs4)
            {
                O = (1f - WS * Strs4.Count - C * (Strs4.Count - 1)) / 2f;
                B = new Button();

                B.Rectangle.Size = new Vector2(WS, 0.1f);
                B.Rectangle.Position = new Vector2(O + (WS + C) * Strs4.IndexOf(S), 0.86f);
                B.Text = S;

                B.ClickLeftEvent += ButtonClick;
                Elements.Add(B);
            }

            TextLable = new Lable();
            TextLable.Rectangle.X.Type = GUIValueTypes.Center;
            TextLable.Rectangle.Y.Type = GUIValueTypes.Center;
            // Centered on both axes, then lifted by 0.25 above the key rows.
            TextLable.Rectangle.Position = new Vector2(0, -0.25f);
            TextLable.Text = "\"" + Text + "\"";
            TextLable.Color = Color.Black;
            Elements.Add(TextLable);

        }
        void ButtonClick(GUIElement _E)
        {
            Button B = (Button)_E;

            // "<--" is three characters long, so it never falls into the append branch below.
            if (B.Text == "<--" && Text.Length > 0)
            {
                Text = Text.Remove(Text.Length - 1);
            }
            // Digits and letters are appended in the case their caption currently shows; typing
            // stops silently at MaxLenght.
            if (B.Text.Length == 1 && Text.Length < MaxLenght)
            {
                Text += B.Text;
            }
            if (B.Text == "Enter")
            {
                if (EventTextEnter != null)
                EventTextEnter(Text);
                // Handlers run before removal, so they see the keyboard still attached.
                ParentElement.Elements.Remove(this);
           }
            if (B.Text == "Shift")
            {
                Button B2;
                foreach (var E in Elements)
                {
                    // The exact type check skips the label, the background and any Button
                    // subclass; ToLower and ToUpper leave digits unchanged.
                    if (E.GetType() == typeof(Button))
                    {
                        B2 = (Button)E;
                        if (B2.Text.Length == 1)
                        {
                            if (CharUpper)
                            {
                                B2.Text = B2.Text.ToLower();
                            }
                            else
                            {
                                B2.Text = B2.Text.ToUpper();
                            }
                        }
                    }
                }
                CharUpper = !CharUpper;
            }
            // Refreshed after every key so the label always shows the text in quotes.
            TextLable.Text = "\"" + Text + "\"";

        }
    }
}
