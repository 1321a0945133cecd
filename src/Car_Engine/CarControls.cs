/*
 * Turns touches and, optionally, accelerometer tilt into gas, brake, steering and handbrake for a
 * car, and draws the on-screen controls. Each Update recomputes the touch rectangles from the
 * viewport and Options.Controls, then tests every touch against them. It merges gas and brake into
 * one signed value, shapes steering through a power curve and writes the results into the car's
 * physics. Draw uses those rectangles and the car kept by the last Update, so it should follow
 * Update each frame.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using MonoGame.Framework.Devices.Sensors;

namespace Car_Engine
{
    /// <summary>
    /// Способ управления, в порядке экрана настроек
    /// </summary>
    public enum ControlsMetod { Accelerometer, Digital, Analog }

    public class CarControls
    {
        /// <summary>
        /// Screen areas in pixels. HandBrakeRec and both turn rectangles stay empty until
        /// UpdateRectanges runs.
        /// </summary>
        public Rectangle GasRec;
        public Rectangle BrakeRec;
        public Rectangle WheelsAnalogRec;
        public Rectangle TornLeftRec;
        public Rectangle TornRightRec;
        public Rectangle HandBrakeRec;

        public bool GasAnalogEnable = true;
        public bool BrakeAnalogEnable = true;
        public bool WheelsAnalogEnable = true;
        public bool DigitalWheel = true;
        public bool SaveOldWheelState = true;
        /// <summary>
        /// In Analog mode, true makes steering follow finger movement between frames. False maps
        /// the finger's position in WheelsAnalogRec to an absolute angle.
        /// </summary>
        public bool WheelDeltaMove = false;

        /// <summary>
        /// How far LastWheelAngle moves toward zero per Update when there is no steering input.
        /// </summary>
        public float WheelBackSpeed = 0.03f;
        public float LastWheelAngle;

        /// <summary>
        /// Stored in Engine.Options. This is a separate setting from Options.Controls, which Update
        /// and Draw read.
        /// </summary>
        public int ControlMetod { get { return Engine.Options.ContolMetod; } set { Engine.Options.ContolMetod = value; } }
        public GraphicsDevice GraphicsDevice;
        public SpriteBatch SpriteBatch;
        public Texture2D Pixel;
        public Texture2D SteeringWheelTexture;
        public Texture2D GasTexture;
        public Texture2D BrakeTexture;
        public Texture2D LeftTexture;
        public Texture2D RightTexture;
        public Texture2D HandBrake;

        public EngineMain Engine;
        public Car Car;

        private Accelerometer accelSensor;
        /// <summary>
        /// Cleared if starting the sensor throws, which turns off tilt steering in Update.
        /// </summary>
        private bool accStarted = true;

        public CarControls(GraphicsDevice _GraphicsDevice, SpriteBatch _SpriteBatch, Texture2D _Pixel, Texture2D _SteeringWheelTexture, EngineMain _Engine)
        {
            GraphicsDevice = _GraphicsDevice;
            SpriteBatch = _SpriteBatch;
            Pixel = _Pixel;
            SteeringWheelTexture = _SteeringWheelTexture;
            Engine = _Engine;

            GasTexture = Engine.Content.Load<Texture2D>("GUI\\Controls\\Gas");
            BrakeTexture = Engine.Content.Load<Texture2D>("GUI\\Controls\\Brake");
            LeftTexture = Engine.Content.Load<Texture2D>("GUI\\Controls\\Left");
            RightTexture = Engine.Content.Load<Texture2D>("GUI\\Controls\\Right");
            HandBrake = Engine.Content.Load<Texture2D>("GUI\\Controls\\HandBrake");

            int width = GraphicsDevice.Viewport.Width;
            int height = GraphicsDevice.Viewport.Height;

            // Initial layout from the integer option 0 to 2; any other value leaves the rectangles
            // empty. The first Update replaces them with the layouts from UpdateRectanges.
            switch (ControlMetod)
            {
                case 0:

                    GasRec = new Rectangle(0, (int)(0.2f * height), (int)(0.2f * width), (int)(0.5f * height));
                    BrakeRec = new Rectangle(0, (int)(0.7f * height), (int)(0.2f * width), (int)(0.3f * height));
                    WheelsAnalogRec = new Rectangle((int)(0.6f * width), (int)(0.5f * height), (int)(0.4f * width), (int)(0.5f * height));

                    break;
                case 1:

                    GasRec = new Rectangle((int)(width - 0.2f * width), (int)(0.2f * height), (int)(0.2f * width), (int)(0.5f * height));
                    BrakeRec = new Rectangle((int)(width - 0.2f * width), (int)(0.7f * height), (int)(0.2f * width), (int)(0.3f * height));
                    WheelsAnalogRec = new Rectangle(0, (int)(0.5f * height), (int)(0.4f * width), (int)(0.5f * height));

                    break;
                case 2:

                    GasRec = new Rectangle((int)(0.6f * width), (int)(0.5f * height), (int)(0.4f * width), (int)(0.25f * height));
                    BrakeRec = new Rectangle((int)(0.6f * width), (int)(0.75f * height), (int)(0.4f * width), (int)(0.25f * height));
                    WheelsAnalogRec = new Rectangle((int)(0.6f * width), (int)(0.5f * height), (int)(0.4f * width), (int)(0.5f * height));

                    break;
                default:
                    break;
            }

            accelSensor = new Accelerometer();

            try
            {
                // A failure to start is kept in accStarted instead of ending construction.
                accelSensor.Start();
            }
            catch
            {
                accStarted = false;
            }
        }

        /// <summary>
        /// Every rectangle is rebuilt as a fraction of the current viewport, so a resize or a mode
        /// change applies on the next Update. Example on a 1000x500 viewport in Digital mode:
        /// GasRec gets x 850, y 190, 150 wide and 150 tall.
        /// </summary>
        public void UpdateRectanges()
        {
            int width = GraphicsDevice.Viewport.Width;
            int height = GraphicsDevice.Viewport.Height;

            TornLeftRec = new Rectangle(0, (int)(0.65f * height), (int)(0.2f * width), (int)(0.3f * height));
            TornRightRec = new Rectangle((int)(0.21f * width), (int)(0.65f * height), (int)(0.2f * width), (int)(0.3f * height));
            // The turn and analog steering areas are the same in every mode; Update only reads
            // them in the matching mode.
            WheelsAnalogRec = new Rectangle(0, (int)(0.5f * height), (int)(0.4f * width), (int)(0.5f * height));

            switch (Engine.Options.Controls)
            {
                case ControlsMetod.Accelerometer:
                    {
                        GasRec = new Rectangle((int)(width - 0.2f * width), (int)(0.5f * height), (int)(0.2f * width), (int)(0.5f * height));
                        BrakeRec = new Rectangle(0, (int)(0.5f * height), (int)(0.2f * width), (int)(0.5f * height));
                        HandBrakeRec = new Rectangle((int)(0.21f * width), (int)(0.8f * height), (int)(0.12f * width), (int)(0.2f * height));
                    } break;
                case ControlsMetod.Digital:
                    {
                        GasRec = new Rectangle((int)(width - 0.15f * width), (int)(0.38f * height), (int)(0.15f * width), (int)(0.3f * height));
                        BrakeRec = new Rectangle((int)(width - 0.15f * width), (int)(0.7f * height), (int)(0.15f * width), (int)(0.3f * height));
                        HandBrakeRec = new Rectangle((int)(width - 0.28f * width), (int)(0.8f * height), (int)(0.12f * width), (int)(0.2f * height));
                    } break;
                case ControlsMetod.Analog:
                    {
                        GasRec = new Rectangle((int)(width - 0.15f * width), (int)(0.38f * height), (int)(0.15f * width), (int)(0.3f * height));
                        BrakeRec = new Rectangle((int)(width - 0.15f * width), (int)(0.7f * height), (int)(0.15f * width), (int)(0.3f * height));
                        HandBrakeRec = new Rectangle((int)(width - 0.28f * width), (int)(0.8f * height), (int)(0.12f * width), (int)(0.2f * height));
                    } break;
                default:
                    break;
            }
        }

        /// <summary>
        /// If several touches hit the same pedal, the last one sets its value. Steering
        /// contributions from all touches add up.
        /// </summary>
        public void Update(Car _Car, TouchCollection _TouchCollection)
        {
            UpdateRectanges();

            float Gas = 0;
            bool UseGas = false;

            float Brake = 0;
            bool UseBrake = false;

            float WheelAngle = 0;
            bool UseWheelAngle = false;

            bool HandBreakActive = false;

            // Tilt steering needs the sensor running, the option enabled and Accelerometer mode.
            if (accStarted && Engine.Options.Accelerometer && Engine.Options.Controls == ControlsMetod.Accelerometer)
            {
                // When X is not positive, negating both components turns the vector half a turn.
                // Atan2 then stays within -pi/2 to pi/2, so the same tilt gives the same angle
                // whichever way the device is held sideways.
                if (accelSensor.CurrentValue.Acceleration.X > 0)
                {
                    WheelAngle = -(float)Math.Atan2(accelSensor.CurrentValue.Acceleration.Y, accelSensor.CurrentValue.Acceleration.X);
                }
                else
                {
                    WheelAngle = -(float)Math.Atan2(-accelSensor.CurrentValue.Acceleration.Y, -accelSensor.CurrentValue.Acceleration.X);
                }

                UseWheelAngle = true;
            }

            foreach (TouchLocation TouchL in _TouchCollection)
            {
                int TouchX = (int)TouchL.Position.X;
                int TouchY = (int)TouchL.Position.Y;

                if (HandBrakeRec.Contains(TouchX, TouchY))
                {
                    HandBreakActive = true;
                }

                if (GasRec.Contains(TouchX, TouchY))
                {
                    if (Engine.Options.AnalogGas)
                    {
                        // Analog gas is 1 at the top edge and falls toward 0 at the bottom.
                        // Example with GasRec.Y = 200 and Height = 100: a touch at 200 gives 1, a
                        // touch at 250 gives 0.5.
                        Gas = 1 + (GasRec.Y - TouchY) * 1f / GasRec.Height;
                    }
                    else
                    {
                        Gas = 1;
                    }

                    UseGas = true;
                }

                if (BrakeRec.Contains(TouchX, TouchY))
                {
                    if (Engine.Options.AnalogBrake)
                    {
                        if (Engine.Options.Controls != ControlsMetod.Accelerometer)
                        {
                            // Outside Accelerometer mode, analog brake grows downward. With
                            // BrakeRec.Y = 350 and Height = 150, a touch at 425 gives (425 - 350)
                            // / 150 = 0.5. In Accelerometer mode it grows upward, like gas.
                            Brake = -(BrakeRec.Y - TouchY) * 1f / BrakeRec.Height;
                        }
                        else
                        {
                            Brake = 1 + (BrakeRec.Y - TouchY) * 1f / BrakeRec.Height;
                        }
                    }
                    else
                    {
                        Brake = 1;
                    }

                    UseBrake = true;
                }

                // Digital steering: left adds 1 and right subtracts 1, so holding both cancels to
                // 0.
                if (TornLeftRec.Contains(TouchX, TouchY) && Engine.Options.Controls == ControlsMetod.Digital)
                {
                    WheelAngle += 1;

                    UseWheelAngle = true;
                }

                if (TornRightRec.Contains(TouchX, TouchY) && Engine.Options.Controls == ControlsMetod.Digital)
                {
                    WheelAngle -= 1;

                    UseWheelAngle = true;
                }

                if (WheelsAnalogRec.Contains(TouchX, TouchY) && Engine.Options.Controls == ControlsMetod.Analog)
                {
                    if (WheelDeltaMove)
                    {
                        TouchLocation TouchPrev;

                        if (TouchL.State == TouchLocationState.Moved && TouchL.TryGetPreviousLocation(out TouchPrev))
                        {
                            // Relative steering: the finger's horizontal movement since the
                            // previous location, as a fraction of the area width. Moving left
                            // gives a positive change.
                            WheelAngle += (TouchPrev.Position.X - TouchL.Position.X) / (WheelsAnalogRec.Width);
                        }
                    }
                    else
                    {
                        // Absolute steering: the left edge gives 1, the centre 0 and the right
                        // edge -1. Example with X = 0 and Width = 400: a touch at 100 gives -0.5 +
                        // 1 = 0.5.
                        WheelAngle += (WheelsAnalogRec.X - TouchX) * 2f / WheelsAnalogRec.Width + 1f;
                    }

                    UseWheelAngle = true;
                }
            }

            // An input of 1 becomes 1.2 after this scaling.
            Gas *= 1.2f;
            Brake *= 1.2f;
            WheelAngle *= 1.2f;

            // Gas and brake become one signed value: positive drives, negative brakes. Example:
            // gas 0.5 and brake 0.8 give 0.6 - 0.96 = -0.36, so the car gets gas 0 and brake 0.36.
            Gas -= Brake;

            // The curve keeps the sign and raises the scaled size to the power WheelOrder. Example
            // with multiplier 1 and order 2: a raw 0.5 becomes 0.6 after scaling and 0.36 here.
            // Nothing limits the result.
            WheelAngle = (float)(Math.Sign(WheelAngle) * Math.Pow(Math.Abs(WheelAngle * Engine.Options.WheelMultipler), Engine.Options.WheelOrder));

            // Called before the null check, so it receives _Car even when that is null.
            CarControlsCasual.CalcWheelAngle(_Car, ref WheelAngle, ref Gas);

            if (_Car != null)
            {
                // Rewritten every call, so the handbrake releases as soon as no touch is in
                // HandBrakeRec.
                _Car.Physics.HandBrake = HandBreakActive ? 1 : 0;

                // With no pedal touch, the car's gas and brake keep their values from earlier
                // calls.
                if (UseGas || UseBrake)
                {
                    if (Gas > 0)
                    {
                        _Car.Physics.Gas = Gas;
                    }
                    else
                    {
                        _Car.Physics.Gas = 0;
                        _Car.Physics.Brake = -Gas;
                    }
                }

                // Written every call, so with no steering input the car's angle becomes 0 at once.
                _Car.Physics.WheelsAngle = WheelAngle;
            }

            // Kept for Draw, which turns the steering wheel image to this car's angle.
            Car = _Car;

            if (_Car != null)
            {
                LastWheelAngle = _Car.Physics.WheelsAngle;
            }

            // With no steering input, LastWheelAngle eases toward 0 by WheelBackSpeed per call.
            // Example: 0.1 goes to 0.07, 0.04, 0.01 and then 0, since 0.01 is within one step.
            if (!UseWheelAngle)
            {
                if (Math.Abs(LastWheelAngle) > WheelBackSpeed)
                {
                    float Speed = Math.Sign(LastWheelAngle) * WheelBackSpeed;

                    LastWheelAngle -= Speed;
                }
                else
                {
                    LastWheelAngle = 0;
                }
            }
        }

        /// <summary>
        /// Each control gets a translucent black backing from the one-pixel texture stretched over
        /// its rectangle, then its icon tinted black at half opacity. The turn buttons and the
        /// steering wheel appear only in their own modes.
        /// </summary>
        public void Draw()
        {
            Color AllBackgroundColor = new Color(0, 0, 0, 20);

            Rectangle Rec = new Rectangle(0, 0, 1, 1);

            float TextureAlpha = 0.5f;

            SpriteBatch.Begin();

            SpriteBatch.Draw(Pixel, GasRec, Rec, AllBackgroundColor);
            SpriteBatch.Draw(GasTexture,
                             GasRec,
                             new Rectangle(0, 0, GasTexture.Width, GasTexture.Height),
                             Color.Black * TextureAlpha);

            SpriteBatch.Draw(Pixel, BrakeRec, Rec, AllBackgroundColor);

            SpriteBatch.Draw(BrakeTexture,
                             BrakeRec,
                             new Rectangle(0, 0, BrakeTexture.Width, BrakeTexture.Height),
                             Color.Black * TextureAlpha);

            SpriteBatch.Draw(Pixel, HandBrakeRec, Rec, AllBackgroundColor);

            SpriteBatch.Draw(HandBrake,
                             HandBrakeRec,
                             new Rectangle(0, 0, HandBrake.Width, HandBrake.Height),
                             Color.Black * TextureAlpha);

            if (Engine.Options.Controls == ControlsMetod.Digital)
            {
                SpriteBatch.Draw(Pixel, TornLeftRec, Rec, AllBackgroundColor);

                SpriteBatch.Draw(LeftTexture,
                                 TornLeftRec,
                                 new Rectangle(0, 0, LeftTexture.Width, LeftTexture.Height),
                                 Color.Black * TextureAlpha);

                SpriteBatch.Draw(Pixel, TornRightRec, Rec, AllBackgroundColor);

                SpriteBatch.Draw(RightTexture,
                                 TornRightRec,
                                 new Rectangle(0, 0, RightTexture.Width, RightTexture.Height),
                                 Color.Black * TextureAlpha);
            }

            if (Engine.Options.Controls == ControlsMetod.Analog)
            {
                SpriteBatch.Draw(Pixel, WheelsAnalogRec, Rec, AllBackgroundColor);

                float WheellAngle = 0;

                if (Car != null)
                {
                    // Negated because SpriteBatch turns positive rotation clockwise on screen,
                    // while a positive steering value comes from touches on the left. The image
                    // turns about its centre, placed at the bottom centre of WheelsAnalogRec.
                    WheellAngle = -Car.Physics.WheelsAngle;
                }

                SpriteBatch.Draw(SteeringWheelTexture,
                                new Vector2(WheelsAnalogRec.Center.X, WheelsAnalogRec.Bottom),
                                new Rectangle(0, 0, SteeringWheelTexture.Width, SteeringWheelTexture.Height),
                                Color.White,
                                WheellAngle,
                                new Vector2(SteeringWheelTexture.Width, SteeringWheelTexture.Height) * 0.5f,
                                new Vector2(1, 1),
                                SpriteEffects.None,
                                0);
            }

            SpriteBatch.End();
        }
    }
}
