/*
 * Drives a car along a closed loop of target points built from the track's checkpoints, and
 * snapshots race progress so it can be rewound. CreatePoints samples points between each
 * checkpoint and the next. Each Update2 call moves CurrentPoint past reached points and then sets
 * steering, gas and brake toward the current point. Randomize shifts each point's lateral offset
 * and speed, and Recovery keeps them in range. CalcFine scores a step spent off the road.
 * AutopilotRaceState captures the car's physics and lap state and can write them back later.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Car_Engine
{
    /// <summary>
    /// Участок траектории автопилота между двумя контрольными точками
    /// </summary>
    public struct AutopilotMovePoint
    {
        public Vector2 Position1;
        public Vector2 Position2;
        public float Width;
        public BezierCurve2D Bezier;

        public AutopilotMovePoint(Vector2 _Position1, Vector2 _Direction1, Vector2 _Position2, Vector2 _Direction2, float _K, float _Width)
        {
            Position1 = _Position1;
            Position2 = _Position2;
            Width = _Width;
            // The inner control points lie _K along each end's direction, so the curve leaves
            // _Position1 along _Direction1 and arrives at _Position2 along _Direction2; a larger
            // _K pulls the curve further along those directions.
            Bezier = new BezierCurve2D(_Position1, _Position1 + _Direction1 * _K, _Position2 - _Direction2 * _K, _Position2);
        }
    }

    /// <summary>
    /// Точка траектории автопилота: смещение поперёк дороги и скорость, с которой её проходить
    /// </summary>
    public struct AutopilotMovePoint2
    {
        public Vector2 Position;
        /// <summary>
        /// Направление поперёк дороги
        /// </summary>
        public Vector2 Right;
        /// <summary>
        /// Половина ширины дороги
        /// </summary>
        public float Width;
        /// <summary>
        /// Смещение от середины дороги, от -1 до 1
        /// </summary>
        public float D;
        public float TargetVelocity;

        public AutopilotMovePoint2(Vector2 _Position, Vector2 _Right, float _Width, float _TargetVelocity)
        {
            Position = _Position;
            Right = _Right;
            Width = _Width;
            D = 0;
            TargetVelocity = _TargetVelocity;
        }

        /// <summary>
        /// Вернуть смещение и скорость в допустимые пределы
        /// </summary>
        public void Recovery()
        {
            D = MathHelper.Clamp(D, -1, 1);
            TargetVelocity = MathHelper.Clamp(TargetVelocity, Autopilot.MinVelocity, Autopilot.MaxVelocity);
        }

        public Vector2 GetFullPos()
        {
            // D scales Right by the half-width, so D = 1 lands on the road edge: with Width 5 and
            // D = -0.4 the point lies 2 units from Position, against Right.
            return Position + Right * D * Width;
        }
    }

    /// <summary>
    /// Состояние гонки, к которому можно вернуться
    /// </summary>
    public class AutopilotRaceState
    {
        EngineMain Engine;
        CarUpdateState CarState;
        int Lap;
        int CheckpointsTimesCount;
        int RaceManagerState;
        public int Chackpoint;
        public float Time;

        /// <summary>
        /// Captures the race manager's current car, including the number of checkpoint times
        /// recorded so far, so that Restore can cut the list back to that length.
        /// </summary>
        public AutopilotRaceState(EngineMain _Engine)
        {
            Engine = _Engine;
            Car Car = _Engine.RaceManager.Car;
            CarState = new CarUpdateState(Car.Physics);
            Lap = Car.State.Lap;
            CheckpointsTimesCount = Car.State.CheckpointsTimes.Count;
            RaceManagerState = _Engine.RaceManager.State;
            Chackpoint = Car.State.Checkpoint;
            Time = Car.State.RaceTime;
        }

        public void Restore()
        {
            Car Car = Engine.RaceManager.Car;
            Car.Physics.Position = CarState.Position;
            Car.Physics.CarRotation = Matrix.CreateFromQuaternion(CarState.Rotation);
            Car.Physics.Velocity = CarState.Velocity;
            Car.Physics.AngleVelocity = CarState.AngleVelocity;
            // Runs only after position, rotation and both velocities are written, so it sees the
            // whole restored state at once.
            Car.Physics.AfterPhysicsUpdate();

            Car.State.Lap = Lap;
            // Removes only the checkpoint times recorded after the snapshot; RemoveRange throws if
            // the list has shrunk below the saved count since then.
            Car.State.CheckpointsTimes.RemoveRange(CheckpointsTimesCount, Car.State.CheckpointsTimes.Count - CheckpointsTimesCount);
            Car.State.Checkpoint = Chackpoint;
            Car.State.RaceTime = Time;
            Engine.RaceManager.State = RaceManagerState;
        }
    }

    /// <summary>
    /// Автопилот: ведёт машину по точкам Points2
    /// </summary>
    public class Autopilot
    {
        /// <summary>
        /// Randomized speeds are clamped to this range; CreatePoints starts every point at half of
        /// MaxVelocity, which is 30.
        /// </summary>
        public const float MinVelocity = 5, MaxVelocity = 60;
        /// <summary>
        /// Точек траектории между соседними контрольными точками
        /// </summary>
        const int PointsPerCheckpoint = 10;
        /// <summary>
        /// Ближе этого расстояния точка считается пройденной
        /// </summary>
        const float ReachDistance = 20;

        public List<AutopilotMovePoint> Points = new List<AutopilotMovePoint>();
        public List<AutopilotMovePoint2> Points2 = new List<AutopilotMovePoint2>();
        public int CurrentPoint;

        Random Rnd = new Random();

        /// <summary>
        /// Траектория по серединам контрольных точек
        /// </summary>
        public void CreatePoints(List<Checkpoint> _Checkpoints)
        {
            Points2 = new List<AutopilotMovePoint2>();
            CurrentPoint = 0;
            // N checkpoints give N * 10 points, and the last checkpoint blends toward the first to
            // close the loop. An empty list leaves Points2 empty, and Update2 then returns at
            // once.
            for (int i = 0; i < _Checkpoints.Count; i++)
            {
                Checkpoint A = _Checkpoints[i];
                Checkpoint B = _Checkpoints[(i + 1) % _Checkpoints.Count];
                for (int j = 0; j < PointsPerCheckpoint; j++)
                {
                    // k runs 0, 0.1 … 0.9, so B is not added here; it is added as the first point
                    // of the next pair.
                    float k = j / (float)PointsPerCheckpoint;
                    // Right is normalized again because a blend of two different unit vectors is
                    // shorter than 1. Size is halved to match Width, which holds half the road
                    // width.
                    Points2.Add(new AutopilotMovePoint2(Vector2.Lerp(A.Pos, B.Pos, k), Vector2.Normalize(Vector2.Lerp(A.Right, B.Right, k)),
                        MathHelper.Lerp(A.Size, B.Size, k) / 2, MaxVelocity / 2));
                }
            }
        }

        /// <summary>
        /// Руль, газ и тормоз к следующей точке траектории
        /// </summary>
        public void Update2(Car _Car, Track _Track)
        {
            if (Points2.Count == 0)
                return;

            CarPhysics Physics = _Car.Physics;
            Vector2 Direction = new Vector2(Physics.CarDirection.X, Physics.CarDirection.Y);
            // пройденные точки: близкие и оставшиеся позади
            CurrentPoint %= Points2.Count;
            // Checks at most one full lap and stops at the first point that is at least
            // ReachDistance away and ahead of the car (positive dot product with the heading). If
            // no point qualifies, CurrentPoint ends where it started.
            for (int i = 0; i < Points2.Count; i++, CurrentPoint = (CurrentPoint + 1) % Points2.Count)
            {
                Vector2 Ahead = Points2[CurrentPoint].GetFullPos() - Physics.Position2D;
                if (Ahead.Length() >= ReachDistance && Vector2.Dot(Direction, Ahead) > 0)
                    break;
            }

            AutopilotMovePoint2 Point = Points2[CurrentPoint];
            Vector2 To = Point.GetFullPos() - Physics.Position2D;
            // Gives the signed angle from the heading to the target. The 2D cross product supplies
            // the sine term and the dot product the cosine term, so Atan2 returns a value in
            // -π..π.
            float Angle = (float)Math.Atan2(Direction.X * To.Y - Direction.Y * To.X, Vector2.Dot(Direction, To));
            Physics.WheelsAngle = MathHelper.Clamp(Angle, -1, 1);

            // на крутом повороте скорость ниже
            float Speed = Physics.Velocity.Length();
            // The speed target drops with the angle, by half at most: TargetVelocity 30 with Angle
            // 0.2 gives 24, and any angle of 0.5 or more gives 15.
            float Velocity = Point.TargetVelocity * (1 - Math.Min(Math.Abs(Angle), 0.5f));
            Physics.Gas = Speed < Velocity ? 1 : 0;
            // Between Velocity and 1.2 × Velocity neither pedal is pressed, so the car coasts
            // instead of switching between gas and brake on every call.
            Physics.Brake = Speed > Velocity * 1.2f ? 1 : 0;
        }

        /// <summary>
        /// Штраф за шаг 2 мс: шаг вне дороги стоит ещё одного шага
        /// </summary>
        public float CalcFine(Car _Car)
        {
            // One wheel off the road is enough; the fine does not grow with the number of such
            // wheels.
            foreach (Wheel W in _Car.Physics.Wheels)
            {
                if (!TrackMaterialHelper.IsRoad((TrackMaterials)W.Material))
                    return 0.002f;
            }
            return 0;
        }

        /// <summary>
        /// Случайно изменить точки с _From по _To
        /// </summary>
        public void Randomize(int _From, int _To)
        {
            // The range is clamped to 0..Points2.Count - 1, _To is inclusive, and _From greater
            // than _To changes nothing.
            for (int i = Math.Max(_From, 0); i <= _To && i < Points2.Count; i++)
            {
                AutopilotMovePoint2 Point = Points2[i];
                // The offset moves by up to ±0.1 and the speed by up to ±5 % before Recovery
                // clamps them.
                Point.D += ((float)Rnd.NextDouble() - 0.5f) * 0.2f;
                Point.TargetVelocity *= 1 + ((float)Rnd.NextDouble() - 0.5f) * 0.1f;
                Point.Recovery();
                // Point is a copy of a struct taken from the list, so the change must be stored
                // back.
                Points2[i] = Point;
            }
        }
    }
}
