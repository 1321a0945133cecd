/*
 * Computes the view and projection used for drawing and culling. Update moves CameraPos and
 * CameraLook according to Mod and, in race mode, RaceMod, mostly easing toward a target by linear
 * interpolation and keeping the camera above the terrain. UpdateMatrix then turns these positions
 * into View, Proj and CameraFrustum, so it has to be called after positions change for the
 * matrices to follow them.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Car_Engine
{
    public enum CameraMod { Race, CarRotation, TrackLook, Replay }

    public enum RaceCameraMod { Outside, Hood }

    /// <summary>
    /// Класс, камера
    /// </summary>
    public class Camera
    {
        /// <summary>
        /// Главный движок
        /// </summary>
        public EngineMain Engine;
        /// <summary>
        /// Камера, View задаёт положения камеры, Proj - перспективу
        /// </summary>
        public Matrix View, Proj,ProjOld;
        /// <summary>
        /// Грани видимости
        /// </summary>
        public BoundingFrustum CameraFrustum;
        /// <summary>
        /// Настройки и положение камеры
        /// </summary>
        public CameraMod Mod = CameraMod.TrackLook;
        public Vector3 CameraPos, CameraLook;
        /// <summary>
        /// Настройки камеры для режима гонки
        /// </summary>
        public RaceCameraMod RaceMod;
        /// <summary>
        /// Настроики для отрисовки отражений на больших экранах
        /// </summary>
        public bool ReflectionsBigScreen;
        /// <summary>
        /// Смещение проекции
        /// </summary>
        public bool ProjectionMove;
        /// <summary>
        /// Высота камеры во время отрисовки карты 
        /// </summary>
        float cam_track_look_z;
        /// <summary>
        /// Конструктор
        /// </summary>
        public Camera(EngineMain _Engine)
            {
            this.Engine = _Engine;
            }
        /// <summary>
        /// Обновление
        /// </summary>
        public void Update()
            {
            switch (Mod)
                {
                    case CameraMod.Race:
                        {
                            UpdateCameraRace();
                            break;
                        }
                    case CameraMod.CarRotation:
                        {
                            if (Engine.LookAtCar != null)
                                {
                                    // The camera orbits the car at radius 5 and 2 units up, with
                                    // the angle taken from Engine.GameTime; it moves 10% of the
                                    // way to that point per call, so it trails the orbit instead
                                    // of jumping.
                                    Vector3 CarPos = Engine.LookAtCar.Physics.Position + (Vector3.UnitX * (float)System.Math.Sin(Engine.GameTime / 50000000) + Vector3.UnitY * (float)System.Math.Cos(Engine.GameTime / 50000000)) * 5 + Vector3.UnitZ * 2;
                                    CameraPos = Vector3.Lerp(CameraPos, CarPos, 0.1f);
                                    float h = Engine.Track.GetHeigh(new Vector2(CameraPos.X, CameraPos.Y));
                                    // Keeps the camera at least 0.5 above the terrain directly
                                    // beneath it; the replay and outside race modes use the same
                                    // clamp.
                                    CameraPos.Z = System.Math.Max(h + 0.5f, CameraPos.Z);
                                    CameraLook = Engine.LookAtCar.Physics.Position + Vector3.UnitZ / 2;
                                    }
                            break;
                        }
                    case CameraMod.TrackLook:
                        {
                            UpdateCameraTrackLook();
                            break;
                        }
                    case CameraMod.Replay:
                        {
                            if (Engine.LookAtCar != null)
                                {
                                    // The chase point is 3 units behind the car and 1.5 up,
                                    // approached slowly at 1% per call. After the ground clamp, Z
                                    // is also pulled 10% toward 0.5 above the terrain on each
                                    // call, so the replay camera sinks toward ground level.
                                    Vector3 CarPos = Engine.LookAtCar.Physics.Position - Engine.LookAtCar.Physics.CarDirection * 3  + Vector3.UnitZ * 1.5f;
                                    CameraPos = Vector3.Lerp(CameraPos, CarPos, 0.01f);
                                    float h = Engine.Track.GetHeigh(new Vector2(CameraPos.X, CameraPos.Y));
                                    CameraPos.Z = System.Math.Max(h + 0.5f, CameraPos.Z);
                                    CameraPos.Z = MathHelper.Lerp(CameraPos.Z, h + 0.5f, 0.1f);
                                    CameraLook = Engine.LookAtCar.Physics.Position + Vector3.UnitZ / 2;
                                    }        
                            break;
                        }
                }
            }
        /// <summary>
        /// Обновление камеры в режиме гонки
        /// </summary>
        void UpdateCameraRace()
            {
            switch (RaceMod)
                {
                    case RaceCameraMod.Outside:
                        {
                            if (Engine.LookAtCar != null)
                                {
                                    Vector3 cameraPos = Engine.LookAtCar.Physics.Position - Engine.LookAtCar.Physics.CarDirection * 3 + Vector3.UnitZ * 1.5f;
                                    // Same chase point as in replay, but approached at 3% per call
                                    // and with no pull toward the ground.
                                    CameraPos = Vector3.Lerp(CameraPos, cameraPos, 0.03f);
                                    float h = Engine.Track.GetHeigh(new Vector2(CameraPos.X, CameraPos.Y));
                                    CameraPos.Z = System.Math.Max(h + 0.5f, CameraPos.Z);
                                    CameraLook = Engine.LookAtCar.Physics.Position + Vector3.UnitZ / 2;
                                    }
                            break;
                        }
                    case RaceCameraMod.Hood:
                        {
                            if (Engine.LookAtCar != null)
                                {
                                    // The seat position is fixed relative to the car: 0.1 back,
                                    // 0.4 to the right and 0.6 up.
                                    Vector3 cameraPos = Engine.LookAtCar.Physics.Position - Engine.LookAtCar.Physics.CarDirection * 0.1f + Engine.LookAtCar.Physics.CarRight * 0.4f + Engine.LookAtCar.Physics.CarUpVector * 0.6f;
                                    // The camera shifts against the acceleration by Acc/1500,
                                    // capped at 0.03: an acceleration of length 30 moves it 0.02,
                                    // and one of length 90 is capped at 0.03. Normalize runs only
                                    // for a nonzero length, since a zero vector has no direction.
                                    Vector3 acc = -Engine.LookAtCar.Physics.Acc / 1500;
                                    float l= acc.Length();
                                    if (l > 0.03f)
                                        {
                                        l = 0.03f;
                                        }
                                    if (l > 0) acc.Normalize();
                                    CameraPos = acc * l + cameraPos;
                                    // The camera looks one unit ahead along the car's heading, and
                                    // no smoothing is applied in this mode.
                                    CameraLook = CameraPos+Engine.LookAtCar.Physics.CarDirection;
                                    }
                            break;
                        }
                }
            }
        /// <summary>
        /// Обновление камеры, режим просмотра трассы
        /// </summary>
        void UpdateCameraTrackLook()
            {
            if (Engine.Track != null)
                {
                // The orbit point on the unit circle comes from GameTime. The camera uses it
                // divided by 1.8 and the height-sampling point divided by 2.1, both scaled by the
                // longer track side in meters and centered on the track. A 1000 by 800 track with
                // MeterInPixel 1, for example, gives a camera radius of about 556 and a sample
                // radius of about 476 around (500,400).
                CameraPos = (Vector3.UnitX * (float)System.Math.Sin(Engine.GameTime / 150000000) + Vector3.UnitY * (float)System.Math.Cos(Engine.GameTime / 150000000)) + Vector3.UnitZ / 3;
                Vector2 camlook = new Vector2(CameraPos.X, CameraPos.Y) / 2.1f;
                CameraPos /= 1.8f;
                CameraPos *= System.Math.Max(Engine.Track.Width, Engine.Track.Height) * Engine.Track.MeterInPixel;
                camlook *= System.Math.Max(Engine.Track.Width, Engine.Track.Height) * Engine.Track.MeterInPixel;
                CameraPos += new Vector3(Engine.Track.Width, Engine.Track.Height, 0) / 2 * Engine.Track.MeterInPixel;
                camlook += new Vector2(Engine.Track.Width, Engine.Track.Height) / 2 * Engine.Track.MeterInPixel;
                // Terrain height is sampled at camlook rather than under the camera; camlook is
                // used for nothing else.
                float h = Engine.Track.GetHeigh(camlook);
                CameraPos.Z = h + 150;
                // The target is 150 above that height, but each call moves Z only 1% from its
                // previous value toward it. A floor of 2 above the terrain is then enforced, and
                // cam_track_look_z carries the result to the next call.
                CameraPos.Z = MathHelper.Lerp(CameraPos.Z, cam_track_look_z, 0.99f);
                if (CameraPos.Z < h + 2)
                    {
                    CameraPos.Z = h + 2;
                    }
                cam_track_look_z = CameraPos.Z;
                // The camera always aims at the track center at height zero.
                CameraLook = new Vector3(Engine.Track.Width, Engine.Track.Height, 0) / 2 * Engine.Track.MeterInPixel;
                }
            }
        /// <summary>
        /// Обновление матриц
        /// </summary>
        public void UpdateMatrix()
            {
            ProjOld = this.Proj;
            // The hood view uses the car's up vector, so the horizon tilts with the car; this
            // branch reads Engine.LookAtCar directly, so a car must be set in that mode. Other
            // modes keep world Z as up.
            if (Mod == CameraMod.Race && RaceMod == RaceCameraMod.Hood)
                {
                View = Matrix.CreateLookAt(CameraPos, CameraLook, Engine.LookAtCar.Physics.CarUpVector);
                }
                else
                {
                View = Matrix.CreateLookAt(CameraPos, CameraLook, Vector3.UnitZ);
                }
            // Vertical field of view of 75 degrees, aspect ratio from the back buffer, and
            // clipping from 0.1 to 3000.
            Proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(75),
            Engine.GraphicsDevice.PresentationParameters.BackBufferWidth
            / (float)Engine.GraphicsDevice.PresentationParameters.BackBufferHeight, 0.1f, 3000.0f);
            if (Engine.Options.Reflections && Engine.ReflectionsWorks && Engine.Options.ReflectionsBigScreen)
                {
                // Applied after the projection, this maps normalized y to (y-0.5)*2/3, so -1 stays
                // -1 and 1 becomes 1/3: the scene fills the lower two thirds of the screen.
                this.Proj *= Matrix.CreateTranslation(new Vector3(0, -0.5f, 0))
                    * Matrix.CreateScale(new Vector3(1, 0.666666666666667f, 1));
                }
            if (ProjectionMove)
                {
                // Shifts the image right by 0.382 in normalized device units, about a fifth of the
                // screen width, and very slightly down.
                Proj *= Matrix.CreateTranslation(new Vector3(0.38200003f, -0.0015f, 0f));
                }
            // The frustum is built from the final projection, including any squeeze or shift, so
            // culling matches what is drawn.
            CameraFrustum = new BoundingFrustum(View * Proj);
            }
        }
    }
