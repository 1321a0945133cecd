/*
 * Draws the sky behind the scene. It clears to a flat blue, stretches a gradient texture over the
 * back buffer shifted by the view's forward Z, and draws the sun with a halo at the screen
 * position of the track's sun direction. Nothing is drawn when no track is given.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace Car_Engine
{
    public class Sky
    {
        Texture2D Sun;
        Texture2D Sun_Oriol;
        Texture2D Gradient;
        SpriteBatch SpriteBatch;
        GraphicsDevice GraphicsDevice;
       
        public Sky(SpriteBatch _SpriteBatch, ContentManager _Content)
        {
            Sun = _Content.Load<Texture2D>("Sun");
            Sun_Oriol = _Content.Load<Texture2D>("Sun_Oriol");
            Gradient = _Content.Load<Texture2D>("Gradient");
            SpriteBatch = _SpriteBatch;
            GraphicsDevice = _SpriteBatch.GraphicsDevice;
        }

        public void Draw(Matrix _View, Matrix _Proj, Track _Track)
        {

            if (_Track == null)
            {
                return;
            }
            SpriteBatch.GraphicsDevice.Clear(new Color(81, 131, 201));


            // The sun is placed 1,000,000 units along the negated SunPosition so it acts as a
            // distant point. Dividing X and Y by W gives normalized device coordinates.
            Vector4 _SunPos = Vector4.Transform( new Vector4(-_Track.Options.SunPosition * 1000000, 1), _View * _Proj);
            _SunPos.X = _SunPos.X / _SunPos.W;
            _SunPos.Y = _SunPos.Y / _SunPos.W;

            // Maps -1..1 to pixels with Y flipped. NDC (0, 0) on a 1280×720 viewport gives (640,
            // 360), and (1, 1) gives the top-right corner (1280, 0).
            Vector2 SunPos = (new Vector2(_SunPos.X, -_SunPos.Y) + new Vector2(1, 1)) * 0.5f * new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);

            SpriteBatch.Begin();

            SpriteBatch.Draw(Gradient, new Rectangle(0,(int)Math.Min(_View.Forward.Z*GraphicsDevice.PresentationParameters.BackBufferHeight,0)+GraphicsDevice.Viewport.Height-GraphicsDevice.PresentationParameters.BackBufferHeight,GraphicsDevice.PresentationParameters.BackBufferWidth ,GraphicsDevice.PresentationParameters.BackBufferHeight), new Rectangle(0, 0, Gradient.Width, Gradient.Height), Color.White);
            // The sun is drawn only when the transformed Z is negative. The halo's opacity grows
            // with -Z up to 1, and its colour is shifted 20% toward red.
            if (_SunPos.Z < 0)
            {
                SpriteBatch.Draw(Sun_Oriol, SunPos, new Rectangle(0, 0, Sun_Oriol.Width, Sun_Oriol.Height), Color.Lerp(_Track.Options.SunColor, Color.Red, 0.2f) * 0.7f * Math.Min(-_SunPos.Z, 1f), 0, new Vector2(Sun_Oriol.Width, Sun_Oriol.Height) / 2, new Vector2(40f, 20f), SpriteEffects.None, 0);
                SpriteBatch.Draw(Sun, SunPos, new Rectangle(0, 0, Sun.Width, Sun.Height), _Track.Options.SunColor, 0, new Vector2(Sun.Width, Sun.Height) / 2, 2, SpriteEffects.None, 0);
            }

            SpriteBatch.End();
        }
    }


}
