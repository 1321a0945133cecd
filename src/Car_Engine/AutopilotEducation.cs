/*
 * Trains an autopilot trajectory by running simulated races inside Update, driving the car through
 * the engine's physics and race manager directly. An AutopilotRaceState snapshot is taken at the
 * start of a stretch of track. Random changes to the trajectory are tried over a window of
 * checkpoints; the cheapest is kept and the rest are rolled back, and then one checkpoint of
 * progress is committed. A finished race may become the new best under an exponential rule,
 * RaceEnd writes its replay, and the race restarts until the best time reaches
 * AutopilotTargetTime. RaceStart seeds Autopilot from the checkpoints or mutates a copy of
 * BestAutopilot, and Draw and DrawTrajectory give throttled visual feedback during the search.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.IO;
using System.Linq;

namespace Car_Engine
    {
    /// <summary>
    /// Обучение автопилота
    /// </summary>
    public class AutopilotEducation
        {
        /// <summary>
        /// Эффект для отрисовки
        /// </summary>
        BasicEffect BasicEffect;
        /// <summary>
        /// Спрайт батч для рисования
        /// </summary>
        SpriteBatch SpriteBatch;
        /// <summary>
        /// Устройство для рисования
        /// </summary>
        GraphicsDevice GraphicsDevice;
        /// <summary>
        /// Случайные числа
        /// </summary>
        Random Rnd;
        /// <summary>
        /// Главный объект движка
        /// </summary>
        EngineMain Engine;
        /// <summary>
        /// Для отрисовки, время последней отрисовки
        /// </summary>
        long last_draw_time;
        /// <summary>
        /// Для отрисовки, последний обновлённый поинт автопилота
        /// </summary>
        int last_draw_app;
        /// <summary>
        /// Autopilot
        /// </summary>
        public Autopilot Autopilot = new Autopilot();
        /// <summary>
        /// Лучшая траектория автопилота
        /// </summary>
        public Autopilot BestAutopilot = new Autopilot();
        /// <summary>
        /// Время автопилота
        /// </summary>
        public float AutopilotTime = float.MaxValue;
        /// <summary>
        /// Целевое время автопилота
        /// </summary>
        public float AutopilotTargetTime = 110;
        /// <summary>
        /// Максимальная скорость машинки
        /// </summary>
        public float MaxSpeed = 999;
        /// <summary>
        /// Поинт с которым возникли проблемы
        /// </summary>
        int bad_cp = -1;
        /// <summary>
        /// Конструктор
        /// </summary>
        public AutopilotEducation(GraphicsDevice _GraphicsDevice)
            {
            // The device, effect and sprite batch are made once here, and Draw and DrawTrajectory
            // reuse them for every frame.
            GraphicsDevice = _GraphicsDevice;
            BasicEffect = new BasicEffect(GraphicsDevice);
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            // This one generator serves the whole object, so the perturbations drawn in RaceStart
            // continue the same sequence from race to race.
            Rnd = new Random();
            }
        /// <summary>
        /// Обновление
        /// </summary>
        public void Update(EngineMain _Engine,SpriteFont spriteFont)
            {
            // The engine is stored because RaceEnd reads Engine instead of taking it as a
            // parameter.
            Engine = _Engine;
            // cp1 is the checkpoint where the current stretch starts, and level=6 is how many
            // checkpoints ahead each trial runs; plato counts the trials on one stretch, and
            // plato_max=10 is the limit before progress is committed.
            int cp1 = 0, level = 6;
            float best_time = 200;
            int plato = 0,plato_max=10;
            int cp2 = 0;
            // c_state sums the CalcFine penalty over every physics substep; time spent since the
            // snapshot plus c_state is the cost that trials are compared by.
            float c_state = 0;
            // Each pass runs one whole race, and training ends only when an accepted race time is
            // at or below AutopilotTargetTime.
            while (AutopilotTime>AutopilotTargetTime)
                {
                Autopilot.CurrentPoint = 0;
                while (_Engine.RaceManager.State != RaceState.Finished)
                    {
                    // Snapshot of the race at the start of this stretch: rs.Restore rewinds to it,
                    // and rs.Time is subtracted from the current race time to get the time spent
                    // in the stretch.
                    AutopilotRaceState rs = new AutopilotRaceState(Engine);
                    // The cost ceiling resets to 190 for each stretch, so a first trial costing up
                    // to 190 is kept; any trial is cut off once its cost passes 1.1 times
                    // best_time, which is 209 at the start.
                    best_time = 190;
                    plato = 0;
                    c_state = 0;
                    // cp2 is the trajectory index where this stretch starts; randomization and
                    // rollback always restart from it.
                    cp2 = Autopilot.CurrentPoint;
                    cp1 = rs.Chackpoint;
                    // Once the steering index has passed the last Points2 entry, nothing is left
                    // to optimize and the race loop is left.
                    if (cp2< Autopilot.Points2.Count)
                        {
                        while (plato < plato_max)
                            {
                            plato++;
                            // A trial runs until the car reaches the checkpoint level ahead
                            // (wrapped by the modulo, e.g. cp1=28 of 30 checkpoints targets 4),
                            // until its cost exceeds 1.1 times best_time, or until the race
                            // finishes.
                            while (((_Engine.RaceManager.Car.State.Checkpoint != ((cp1 + level) % Engine.Track.Checkpoints.Count))) && (_Engine.RaceManager.Car.State.RaceTime - rs.Time + c_state <= best_time*1.1f) && (_Engine.RaceManager.State != RaceState.Finished))
                                {
                                _Engine.RaceManager.Car.FromReplay = false;
                                // Обновление физики
                                Autopilot.Update2(_Engine.LookAtCar, Engine.Track);
                                // Ten physics substeps of 0.002 s add up to 0.02 s, matching the
                                // single race manager step below, so physics and race timing
                                // advance together; the penalty is added at every substep.
                                for (int i = 0; i < 10; i++)
                                    {
                                    if (_Engine.UpdatePhysics)
                                        {
                                        _Engine.LookAtCar.Update(_Engine.Track, 0.002f, Vector3.Zero, false);
                                        c_state += Autopilot.CalcFine(_Engine.LookAtCar);
                                        }
                                    }
                                 if (_Engine.UpdateRaceManager)
                                     {
                                    // Обновление менеджера гонки
                                    _Engine.RaceManager.Update(0.020000001f);
                                     }
                                // Draw returns without rendering until its time interval has
                                // passed, so most of these per-step calls do no drawing.
                                Draw(_Engine, spriteFont);
                                }
                            // An equal cost counts as an improvement, so a change that neither
                            // helps nor hurts is still kept.
                            if (_Engine.RaceManager.Car.State.RaceTime - rs.Time + c_state <= best_time)
                                {
                                    best_time = _Engine.RaceManager.Car.State.RaceTime - rs.Time + c_state;
                                    if(BestAutopilot==null)
                                        {
                                        BestAutopilot = new Autopilot();
                                        }
                                    // BestAutopilot gets its own new list rather than sharing
                                    // Autopilot's, so replacing entries in Autopilot.Points2 later
                                    // leaves this list as it is.
                                    BestAutopilot.Points2 = new List<AutopilotMovePoint2>();
                                    BestAutopilot.Points2.AddRange(Autopilot.Points2.ToArray());
                                    // Кэширование лучшего времени и путешествия                       
                                    }
                                else
                                    {
                                    // A worse trial is discarded by copying the best list back
                                    // into Autopilot before the next attempt.
                                    Autopilot.Points2 = new List<AutopilotMovePoint2>();
                                    Autopilot.Points2.AddRange(BestAutopilot.Points2.ToArray());
                                    }
                            // After plato_max trials, the best trajectory is replayed so the start
                            // of the stretch moves forward by one checkpoint.
                            if (plato >= plato_max)
                                {
                                // The best trajectory is replayed from the snapshot up to
                                // checkpoint cp1+1, and the replay is repeated while its cost
                                // exceeds 1.3 times best_time, with plato counting on up to
                                // plato_max*2 = 20; the car state it leaves behind becomes the
                                // next stretch's snapshot.
                                do
                                    {
                                    // Восстановление состояния гонки
                                    rs.Restore();
                                    c_state = 0;
                                    Autopilot.CurrentPoint = cp2;
                                    // The bound of twice best_time stops a replay that makes no
                                    // progress toward the next checkpoint.
                                    while ((_Engine.RaceManager.Car.State.Checkpoint != ((cp1 + 1) % Engine.Track.Checkpoints.Count)) && (_Engine.RaceManager.State != RaceState.Finished) && (_Engine.RaceManager.Car.State.RaceTime - rs.Time + c_state < best_time * 2))
                                        {
                                        _Engine.RaceManager.Car.FromReplay = false;
                                        Autopilot.Update2(_Engine.LookAtCar, Engine.Track);
                                        for (int i = 0; i < 10; i++)
                                            {
                                            if (_Engine.UpdatePhysics)
                                                {
                                                _Engine.LookAtCar.Update(_Engine.Track, 0.002f, Vector3.Zero, false);
                                                c_state += Autopilot.CalcFine(_Engine.LookAtCar);
                                                }
                                            }
                                        if (_Engine.UpdateRaceManager)
                                            {
                                            // Обновление менеджера гонки
                                            _Engine.RaceManager.Update(0.020000001f);
                                            }
                                        Draw(_Engine, spriteFont);
                                        }
                                    }
                                while (_Engine.RaceManager.Car.State.RaceTime - rs.Time + c_state > best_time * 1.3f && ++plato < plato_max * 2);
                                }
                            else
                                {
                                // Randomize gets a start and an end trajectory index. If the trial
                                // moved the steering index on, only the first half of the stretch
                                // it covered is changed, e.g. cp2=20 and CurrentPoint=40 gives
                                // 20..30. Within 5 points of the end, or with no progress,
                                // everything from cp2 to the last point is changed.
                                if (Autopilot.CurrentPoint>cp2)
                                    {
                                    if (Autopilot.CurrentPoint < Autopilot.Points2.Count - 5)
                                        {
                                        Autopilot.Randomize(cp2, Autopilot.CurrentPoint - ((Autopilot.CurrentPoint - cp2) / 2));
                                        }
                                    else
                                        {
                                        Autopilot.Randomize(cp2, Autopilot.Points2.Count - 1);
                                        }
                                    }
                                else
                                    {
                                    Autopilot.Randomize(cp2, Autopilot.Points2.Count - 1);
                                    }
                                // Both the trajectory index and the race state are rewound, so the
                                // next trial starts from the same place as this one.
                                Autopilot.CurrentPoint = cp2;
                                // Восстановление состояния гонки
                                rs.Restore();
                                c_state = 0;
                                }
                            }
                        }
                    else
                        {
                        break;
                        }
                    }
                // A race no slower than the best makes the exponent zero or positive, so exp is at
                // least 1 and the race always passes. A race slower by 0.001 gives exp(-10), about
                // 0.00005, so worse races are almost never kept. The first race always passes
                // because AutopilotTime starts at float.MaxValue.
                float rnd2 = (float)Rnd.NextDouble();
                if (rnd2<System.Math.Exp( - (_Engine.LookAtCar.State.RaceTime- AutopilotTime) * 10000 ))
                    {
                    // AutopilotTime is updated before RaceEnd is called; RaceEnd skips saving only
                    // when AutopilotTime is below RaceManager.Car's race time.
                    AutopilotTime = _Engine.LookAtCar.State.RaceTime;
                    RaceEnd();
                    }
                if (AutopilotTime > AutopilotTargetTime)
                    {
                    // A fresh RaceManager is built for the next pass, and the next pass's inner
                    // loop runs only while that manager's state is not Finished.
                    RestartRace(_Engine);
                    }
                }
            Autopilot.Update2(_Engine.LookAtCar, Engine.Track);
            }
        /// <summary>
        /// Запуск гонки
        /// </summary>
        public void RaceStart(EngineMain _Engine)
            {
            _Engine.RemoveReplayCars();
            // An existing trajectory is reused unchanged, so seeding and mutation happen only when
            // Points2 is empty.
            if (Autopilot.Points2.Count != 0) return;
            Autopilot = new Autopilot();
            Autopilot.CreatePoints(_Engine.Track.Checkpoints);
            MaxSpeed = 999;
            Checkpoint p_cp = null;
            // With no best trajectory yet, one move point is made per checkpoint, joining the
            // previous checkpoint to the current one; the first starts 3 units ahead of its own
            // checkpoint along its direction.
            if (BestAutopilot.Points.Count == 0)
                {
            foreach (Checkpoint cp in _Engine.Track.Checkpoints)
                {
                if (p_cp != null)
                    {
                    Autopilot.Points.Add(new AutopilotMovePoint(p_cp.Pos, p_cp.Direction, cp.Pos, cp.Direction, 5.4f, cp.Size));
                    }
                else
                    {
                    Autopilot.Points.Add(new AutopilotMovePoint(cp.Pos + cp.Direction * 3, cp.Direction, cp.Pos, cp.Direction, 5.4f, cp.Size));
                    }
                p_cp = cp;
                }
                }
            else
                {
                // Four values are drawn and thrown away, which moves the generator on before the
                // perturbation draws.
                Rnd.NextDouble();
                Rnd.NextDouble();
                Rnd.NextDouble();
                Rnd.NextDouble();
                Autopilot.Points.AddRange(BestAutopilot.Points.ToArray());
                Autopilot.Points2 = new List<AutopilotMovePoint2>();
                Autopilot.Points2.AddRange(BestAutopilot.Points2.ToArray());
                int rnd_cp= Rnd.Next(Autopilot.Points.Count);
                rnd_cp = 0;
                float d = (float)Rnd.NextDouble() - 0.5f;
                float velocity = (float)Rnd.NextDouble() - 0.5f;
                // rnd, from 1 to Count-1, sets how many consecutive points share one random offset
                // and also how large the change is; rnd1 shifts where those blocks begin.
                int rnd = Rnd.Next(1, Autopilot.Points2.Count);
                int rnd1 = Rnd.Next(0, 10000000);
                rnd_cp = 0;
                for (; rnd_cp < Autopilot.Points2.Count; rnd_cp++)
                    {
                    AutopilotMovePoint2 Point = Autopilot.Points2[rnd_cp];
                    if ((rnd_cp + rnd1) % rnd == 0)
                        {
                        d = (float)Rnd.NextDouble() - 0.5f;
                        velocity = (float)Rnd.NextDouble() - 0.5f;
                        }
                    // For example, rnd=50 and d=0.2 move D by 0.2*0.001*50 = 0.01, and
                    // velocity=-0.4 scales TargetVelocity by 1-0.4*0.003*50 = 0.94; a larger rnd
                    // gives both longer blocks and bigger steps.
                    Point.D += d * 0.001f * rnd;
                    Point.TargetVelocity *= 1f + velocity * 0.003f * rnd;
                    Point.Recovery();
                    // The edited point is written back into the list after Recovery.
                    Autopilot.Points2[rnd_cp] = Point;
                    }
                }
            }
        /// <summary>
        /// Рестарт гонки
        /// </summary>
        void RestartRace(EngineMain _Engine)
            {
            // Only the car, the lap count and the direction carry over to the new manager; the old
            // manager's race progress is dropped.
            RaceManager race = _Engine.RaceManager;
            // Создание менеджера гонки
            _Engine.RaceManager = new RaceManager(race.Car, race.Laps, race.TrackForward, _Engine);
            }
        /// <summary>
        /// Конец гонки
        /// </summary>
        void RaceEnd()
            {
            // Nothing is written unless this race's time is no worse than AutopilotTime.
            if (AutopilotTime < Engine.RaceManager.Car.State.RaceTime)
                {
                return;
                }
            // The replay goes under Replays\Autopilot, which is created when missing. Its file
            // name joins TrackID, Track.MeterInPixel, Track.H, CarID and the race time, and ends
            // in .rep.
            string name = "Replays\\Autopilot";
            byte[] replay = Engine.RaceManager.Car.State.SaveRace();
            if (!Directory.Exists(name))
                {
                Directory.CreateDirectory(name);
                }
            // Формирование имени файла
            string filename = name + "\\" + "Map=" + Engine.TrackID + " (W,H)=" + Engine.Track.MeterInPixel + "," + Engine.Track.H + " " + "Car " + Engine.RaceManager.Car.CarID + " " + "Time=" + Engine.RaceManager.Car.State.RaceTime;
            // Запись в файл
            File.WriteAllBytes(filename + ".rep", replay);
            }
        /// <summary>
        /// Отрисовка
        /// </summary>
        void Draw(EngineMain _Engine, SpriteFont spriteFont)
            {
            // DateTime ticks are 100 ns each, so 1,500,000 ticks is 0.15 s: a frame is rendered at
            // most about every 0.15 s of wall-clock time, however fast the simulation runs.
            long time = DateTime.Now.Ticks;
            if (time - last_draw_time> 1500000 || ((time - last_draw_time) > 50000000))
                {
                last_draw_time = time;
                last_draw_app = Autopilot.CurrentPoint;
                // A fixed camera at (150,200,50) looking toward (500,500,0) is set on every
                // render, overriding the camera's own mode. UpdateMatrix must run before
                // Engine.Draw so that the frame uses these matrices.
                _Engine.Camera.CameraPos = new Vector3(150, 200, 50);
                _Engine.Camera.CameraLook = new Vector3(500, 500, 0);
                _Engine.Camera.Mod = CameraMod.Race;
                _Engine.Camera.UpdateMatrix();
                _Engine.Draw();
                // The Bezier draws load the camera's View and Proj into BasicEffect, and
                // DrawTrajectory depends on this because it sets no matrices itself; the move
                // point whose index equals CurrentPoint is drawn red.
                for (int i = 0; i < Autopilot.Points.Count; i++)
                    {
                    BezierCurve2D bezier = Autopilot.Points[i].Bezier;
                    bezier.Draw(_Engine.GraphicsDevice, BasicEffect, _Engine.Camera.View, _Engine.Camera.Proj, _Engine.Track.GetHeigh(Autopilot.Points[i].Position1), _Engine.Track.GetHeigh(Autopilot.Points[i].Position2), i != Autopilot.CurrentPoint ? Color.White : Color.Red);
                    }
                DrawTrajectory(_Engine.GraphicsDevice, BasicEffect, _Engine.Track);
                SpriteBatch.Begin();
                // The text shows the accepted best time and the car's current race time.
                SpriteBatch.DrawString(spriteFont, "Best time: " + AutopilotTime, new Vector2(5, 5), Color.White);
                SpriteBatch.DrawString(spriteFont, "Curr time: " + _Engine.LookAtCar.State.RaceTime, new Vector2(5, 55), Color.White);
                SpriteBatch.End();
                }
            }
        /// <summary>
        /// Отрисовка траектории автопилота
        /// </summary>
        public void DrawTrajectory(GraphicsDevice _GraphicsDevice, BasicEffect _BasicEffect, Track _Track)
            {
            if (Autopilot == null) return;
            if (Autopilot.Points2 == null) return;
            if (Autopilot.Points2.Count == 0) return;
            VertexPositionColor[] v = new VertexPositionColor[Autopilot.Points2.Count * 2];
            // A first pass finds the TargetVelocity range, which is used to shade the points from
            // white (slowest) to red (fastest).
            float min_speed = float.MaxValue, max_speed = float.MinValue;
            for (int i = 0; i < Autopilot.Points2.Count; i++)
                {
                max_speed = System.Math.Max(max_speed, Autopilot.Points2[i].TargetVelocity);
                min_speed = System.Math.Min(min_speed, Autopilot.Points2[i].TargetVelocity);
                }
            for (int i = 0; i < Autopilot.Points2.Count; i++)
                {
                float h = _Track.GetHeigh(Autopilot.Points2[i].Position);
                Color c = Color.Lerp(Color.White, Color.Red, ((Autopilot.Points2[i].TargetVelocity - min_speed) / (max_speed - min_speed)));
                // The eleven points from CurrentPoint to CurrentPoint+10 are forced red so they
                // stand out from the speed shading.
                if (i >= Autopilot.CurrentPoint && i <= Autopilot.CurrentPoint + 10)
                    {
                    c = Color.Red;
                    }
                v[i * 2] = new VertexPositionColor(new Vector3(Autopilot.Points2[i].GetFullPos(), h), c);
                v[i * 2 + 1] = new VertexPositionColor(new Vector3(Autopilot.Points2[i].GetFullPos(), h + (Autopilot.Points2[i].TargetVelocity / 10)), c);
                }
            // Vertex colors are switched on for this draw and off again afterwards, so later users
            // of the effect, such as the Bezier draws, go back to using DiffuseColor.
            _BasicEffect.VertexColorEnabled = true;
            _BasicEffect.LightingEnabled = false;
            _BasicEffect.CurrentTechnique.Passes[0].Apply();
            _GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, v, 0, v.Length / 2);
            _BasicEffect.VertexColorEnabled = false;
            }
        }
    }
