/*
 * Simulates a car body resting on a list of wheel elements over a track. Each Update tick works in
 * order: it moves the applied steering toward the requested steering, probes the track under each
 * non-effect element to get suspension compression and spring force, and asks each wheel for its
 * contact force. It then sums those forces and their torques with gravity and air drag, integrates
 * velocity, position and rotation, and rebuilds the direction vectors from CarRotation.
 * UpdateCarParams must run after the element list changes, because the filtered lists and counts
 * it builds (DriveWheelsCount divides the drive force in Update) feed both the physics and
 * UpdateMatrixs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Car_Engine
{
    /// <summary>
    /// Most M-prefixed properties just read and write the field of the same name without the
    /// prefix.
    /// </summary>
    public class CarPhysics
    {
        /// <summary>
        /// These are filtered views over Elements, rebuilt by UpdateCarParams, and they hold the
        /// same Wheel objects. Wheels holds the non-frame elements and Frames holds frame elements
        /// that are not effects.
        /// </summary>
        public List<Wheel> Wheels = new List<Wheel>();
        public List<Wheel> SteeringWheels = new List<Wheel>();
        public List<Wheel> DriveWheels = new List<Wheel>();
        public List<Wheel> Effects = new List<Wheel>();
        public List<Wheel> Frames = new List<Wheel>();
        /// <summary>
        /// Master list, taken by reference in the constructor; GetWheelPosition3D and the physics
        /// loops index into this list, not Wheels.
        /// </summary>
        public List<Wheel> Elements;
        public List<Wheel> MElements
        {
            get { return Elements; }
            set { Elements = value; }
        }
        public int WheelsCount;
        public int SteeringWheelsCount;
        public int DriveWheelsCount;
        public int EffectsCount;
        public int FramesCount;


        /// <summary>
        /// ApplyForces divides the summed force by M, and Update uses M * G for gravity and the
        /// brake budget.
        /// </summary>
        public float M = 1000f;
        public float MM
        {
            get { return M; }
            set { M = value; }
        }
        /// <summary>
        /// Per-axis moment of inertia; ApplyForces divides the body-frame torque by it
        /// component-wise.
        /// </summary>
        public Vector3 I = new Vector3(1000f);
        public Vector3 MI
        {
            get { return I; }
            set { I = value; }
        }

        /// <summary>
        /// H is the first step length of the suspension height search in UpdateWheelParams.
        /// </summary>
        public float H = 0.7f;
        public float G = 9.8f;

        /// <summary>
        /// Drag magnitude is AirResistance times speed squared, e.g. 0.294 * 20² = 117.6 at speed
        /// 20.
        /// </summary>
        public float AirResistance = 0.294f;
        public float MAirResistance
        {
            get { return AirResistance; }
            set { AirResistance = value; }
        }

        /// <summary>
        /// Scales the forward part of the drag into a force along -CarUpVector in CalcAirForces.
        /// </summary>
        public float AirDownForce = 2f;
        public float MAirDownForce
        {
            get { return AirDownForce; }
            set { AirDownForce = value; }
        }
        public float CarRotationZ;
        public float EnginePower = 500f;
        public float MEnginePower
        {
            get { return EnginePower; }
            set { EnginePower = value; }
        }
        /// <summary>
        /// Filled by UpdateMatrixs: index 0 is the body world matrix, index c + 1 belongs to
        /// Wheels[c].
        /// </summary>
        public List<Matrix> Worlds = new List<Matrix>();
        /// <summary>
        /// Body-to-world rotation; CarDirection, CarRight and CarUpVector are its X, Y and Z axes
        /// after UpdateMainVectors.
        /// </summary>
        public Matrix CarRotation = Matrix.Identity;
        public Matrix WheelRotation = Matrix.Identity;
        public Matrix CarWorld = Matrix.Identity;
        public Vector3 CarDirection = Vector3.UnitX;
        public Vector3 CarRight = Vector3.UnitY;
        public Vector3 CarUpVector = Vector3.UnitZ;
        /// <summary>
        /// Reads and writes only X and Y; the setter leaves Position.Z unchanged.
        /// </summary>
        public Vector2 Position2D
        {
            get { return new Vector2(Position.X, Position.Y); }
            set { Position.X = value.X; Position.Y = value.Y; }
        }
        /// <summary>
        /// World-space forward direction of steered wheels, built from WheelRotation, which
        /// includes the steering yaw.
        /// </summary>
        public Vector3 WheelDirection;
        public Vector3 Position;
        public Vector3 Velocity = Vector3.Zero;
        public Vector3 AngleVelocity = Vector3.Zero;

        public Vector3 Angless;        

        /// <summary>
        /// wa is the requested steering byte, and wa_correction is the one actually applied, since
        /// WheelsAngle reads it. Byte 127 is centre: 255 reads as 1.0 and 0 reads as -0.992.
        /// </summary>
        public byte wa;
        public byte wa_correction = 127;
        public float WheelsAngle
        {
            get { return (wa_correction - 127) / 128f; }
            set { SetWheelsAngle(value); }
        }
        
        /// <summary>
        /// Centred at 127 like steering: 191 reads as 0.5 and 255 reads as 1.0.
        /// </summary>
        public byte gas;
        public float Gas
        {
            get { return (gas - 127) / 128f; }
            set { SetGas(value); }
        }

        public byte brake;
        public float Brake
        {
            get { return brake / 255f; }
            set { SetBrake(value); }
        }

        public byte hand_brake;
        public float HandBrake
        {
            get { return hand_brake / 255f; }
            set { SetHandBrake(value); }
        }

        /// <summary>
        /// egas2 is speed divided by 2.5 until it falls within a Gas-dependent limit, and egas
        /// follows it with 1% smoothing per tick.
        /// </summary>
        public float egas;
        public float egas2;

        public float ebrack;

        /// <summary>
        /// Traction control acts only while TractionControl_Disable is false.
        /// </summary>
        public bool TractionControl = true;
        public bool TractionControl_Disable;
        public bool ABS = true;

        /// <summary>
        /// Acc follows Acceleration with 3% smoothing per ApplyForces call.
        /// </summary>
        public Vector3 Acc = Vector3.Zero;

        public Vector3 Acceleration;
        public Vector3 AngleAcceleration;

        /// <summary>
        /// Set by UpdateCarParams to 2 or 1 when an undriven wheel sits at positive or negative X;
        /// the last such element decides, and 0 means no undriven wheel was found.
        /// </summary>
        public int Drive = 0;
       
        //  Time varibles
        public long LastUpdateTime;            

        //Engine
        public long EngineShotLastTime;
        
        /// <summary>
        /// DateTime ticks are 100 ns, so this value grows by 10 per second after EngineShot.
        /// </summary>
        public float EngineShotPower
        {
            get
            {
                return (DateTime.Now.Ticks - EngineShotLastTime) / 1e6f;
            }
        }

        public void EngineShot()
        {
            EngineShotLastTime = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Any gas change also clears the brake. Inputs are clamped to [-1, 1] and mapped to bytes,
        /// e.g. 0.5 gives 127 + 64 = 191.
        /// </summary>
        private void SetGas(float _Gas)
        {
            if (_Gas > 1f)
            {
                gas = 255; brake = 0; return;
            }
            if (_Gas < -1f)
            {
                gas = 0; brake = 0; return;
            }
            gas = (byte)(127f + _Gas * 128f);
            brake = 0;
        }

        /// <summary>
        /// The input is clamped to [0, 1] and truncated, e.g. 0.5 gives 127.
        /// </summary>
        private void SetBrake(float _Brake)
        {
            if (_Brake < 0f)
            {
                brake = 0; return;
            }
            if (_Brake > 1f)
            {
                brake = 255; return;
            }
            brake = (byte)(_Brake * 255f);
        }

        private void SetHandBrake(float _Brake)
        {
            if (_Brake < 0f)
            {
                hand_brake = 0; return;
            }
            if (_Brake > 1f)
            {
                hand_brake = 255; return;
            }
            hand_brake = (byte)(_Brake * 255f);
        }

        /// <summary>
        /// The 0.001 is added before clamping, so 0 gives 127.128, truncated to 127, and 0.999
        /// already saturates at 255. This writes only wa; Update moves wa_correction toward it.
        /// </summary>
        private void SetWheelsAngle(float _Angle)
        {
            _Angle += 0.001f;

            if (_Angle > 1f)
            {
                wa = 255; return;
            }
            if (_Angle < -1f)
            {
                wa = 0; return;
            }
            wa = (byte)(127f + _Angle * 128f);
        }

        /// <summary>
        /// Keeps the caller's list by reference and builds the counts and filtered lists from it
        /// straight away.
        /// </summary>
        public CarPhysics(List<Wheel> _Weels)
        {
            Elements = _Weels;

            UpdateCarParams();
        }

        /// <summary>
        /// Besides zeroing motion and each element's Spin and Angle, this goes through the setters:
        /// gas becomes 127, brake is cleared and wa becomes 127. wa_correction then drifts back to
        /// centre in later Update calls.
        /// </summary>
        public void VelocityZero()
        {
            Velocity = Vector3.Zero;
            AngleVelocity = Vector3.Zero;
            for (int c = 0; c < Elements.Count; c++)
            {
                Elements[c].Spin = 0f;
                Elements[c].Angle = 0f;
            }
            Gas = 0f;
            WheelsAngle = 0f;
        }

        /// <summary>
        /// Counts the elements by flag, then rebuilds each filtered list only when its current size
        /// differs from the new count.
        /// </summary>
        public void UpdateCarParams()
        {
            WheelsCount = 0;
            SteeringWheelsCount = 0;
            DriveWheelsCount = 0;
            Drive = 0;
            EffectsCount = 0;
            FramesCount = 0;

            for (int c = 0; c < Elements.Count; c++)
            {
                if (!Elements[c].Frame)
                {
                    WheelsCount++;
                    // Marks a non-frame wheel that is not driven, by the side of X it sits on.
                    if ((Elements[c].Position.X > 0) && !Elements[c].Drive)
                    {
                        Drive = 2;
                    }
                    if ((Elements[c].Position.X < 0) && !Elements[c].Drive)
                    {
                        Drive = 1;
                    }
                }
                if (Elements[c].Steering)
                {
                    SteeringWheelsCount++;
                }
                if (Elements[c].Drive)
                {
                    DriveWheelsCount++;
                }
                if (Elements[c].Effect)
                {
                    EffectsCount++;
                }
                if (Elements[c].Frame && !Elements[c].Effect)
                {
                    FramesCount++;
                }
            }

            // Lists are rebuilt in Elements order, so Wheels[c] in UpdateMatrixs follows that
            // order.
            if (Wheels.Count != WheelsCount)
            {
                Wheels = new List<Wheel>();
                for (int c = 0; c < Elements.Count; c++)
                {
                    if (!Elements[c].Frame)
                    {
                        Wheels.Add(Elements[c]);
                    }
                }
            }
            if (SteeringWheels.Count != SteeringWheelsCount)
            {
                SteeringWheels = new List<Wheel>();
                for (int c = 0; c < Elements.Count; c++)
                {
                    if (Elements[c].Steering)
                    {
                        SteeringWheels.Add(Elements[c]);
                    }
                }
            }
            if (DriveWheels.Count != DriveWheelsCount)
            {
                DriveWheels = new List<Wheel>();
                for (int c = 0; c < Elements.Count; c++)
                {
                    if (Elements[c].Drive)
                    {
                        DriveWheels.Add(Elements[c]);
                    }
                }
            }
            if (Effects.Count != EffectsCount)
            {
                Effects = new List<Wheel>();
                for (int c = 0; c < Elements.Count; c++)
                {
                    if (Elements[c].Effect)
                    {
                        Effects.Add(Elements[c]);
                    }
                }
            }
            if (Frames.Count != FramesCount)
            {
                Frames = new List<Wheel>();
                for (int c = 0; c < Elements.Count; c++)
                {
                    if (Elements[c].Frame && !Elements[c].Effect)
                    {
                        Frames.Add(Elements[c]);
                    }
                }
            }
        }

        /// <summary>
        /// Must run before the force loop in Update, because it sets each element's Fly,
        /// Suspension, SuspensionVelocity, DownForce and surface data from the current Position and
        /// CarRotation.
        /// </summary>
        private void UpdateWheelParams(Track _Track, float _Dt)
        {
            CarWorld = CarRotation * Matrix.CreateTranslation(Position);

            Vector3 i;//подвеска
            Vector3 pw;
            Vector3 pwns;
            Vector3 dir;

            for (int c = 0; c < Elements.Count; c++)
            {
                if (Elements[c].Effect) { continue; }
                Vector3.Transform(ref Elements[c].Position, ref CarWorld, out Elements[c].PositionWorldNoSuspension);
                pwns = pw = Elements[c].PositionWorldNoSuspension;
                float h = _Track.GetHeigh(new Vector2(pw.X, pw.Y));
                // The element's body point is above the ground, so it has no contact this tick.
                if (pw.Z > h)
                {
                    Elements[c].SetToFly();
                    continue;
                }
                Vector3.Transform(ref Elements[c].Direction, ref CarRotation, out Elements[c].DirectionRotation);
                dir = Elements[c].DirectionRotation;
                Elements[c].WheelSuspensionDirection = -dir;
                // A bisection along -dir starting from the body point: the first step is H and
                // each later step is halved, and the direction flips depending on whether the
                // probe is above or below the track. The loop stops when pow reaches 1024, which
                // is 10 steps ending at H / 512 (about 0.0014 for H = 0.7), so the probe can
                // travel just under 2H.
                int pow = 1;
                int sign = -1;
                int max_iterate = 1000;
                do
                {
                    pw += sign * dir * H / pow;
                    pow *= 2;
                    h = _Track.GetHeigh(new Vector2(pw.X, pw.Y));
                    if (pw.Z > h)
                    {
                        sign = 1;
                    }
                    else
                    {
                        sign = -1;
                    }
                }
                while (pow < max_iterate);
                i = new Vector3(pw.X, pw.Y, h);

                Elements[c].PositionWorldSuspension = i;

                Elements[c].SurfaceNormal = _Track.GetNormal(new Vector2(pw.X, pw.Y));
                Elements[c].Material = _Track.GetMaterial(new Vector2(pw.X, pw.Y));
                Elements[c].MaterialFriction = TrackMaterialHelper.GetFriction((TrackMaterials)Elements[c].Material);
                // A surface normal that points along dir means the probe landed on the far side of
                // a surface, so the wheel is treated as airborne.
                if (Vector3.Dot(Elements[c].SurfaceNormal, dir) > 0f)
                {
                    Elements[c].SetToFly(); continue;
                }
                Elements[c].Z = h;
                float sus = Elements[c].Suspension;
                // Compression is the distance from the body point to the contact point measured
                // along dir.
                Elements[c].Suspension = Vector3.Dot(pwns - i, dir);
                float susvel = Elements[c].SuspensionVelocity;
                // When the previous compression was exactly 0, the previous SuspensionVelocity is
                // kept rather than differenced.
                if (sus != 0f)
                {
                    Elements[c].SuspensionVelocity = (Elements[c].Suspension - sus) / _Dt;
                }
                // A spring plus damper: compression times Elasticity plus compression speed times
                // Damping.
                Elements[c].DownForce = Elements[c].Suspension * Elements[c].Elasticity;
                Elements[c].DownForce += Elements[c].SuspensionVelocity * Elements[c].Damping;
                // A change of compression speed from positive to negative marks peak compression,
                // and 90% of the force at that moment raises the recorded maximum.
                if ((Elements[c].SuspensionVelocity < 0f) && (susvel > 0f))
                {
                    Elements[c].MaxCollisionForce = Math.Max(Elements[c].MaxCollisionForce, Elements[c].DownForce * 0.9f);
                }
                if (Elements[c].DownForce > 0f)
                {
                    Elements[c].Fly = false;
                }
                else
                {
                    Elements[c].SetToFly(); continue;
                }
            }
        }

        public void Update(Track _Track, float _Dt)
        {
            int n = DriveWheelsCount;
            // Math.Sign of -1 casts to byte 255 and byte addition wraps, so the net effect is one
            // step toward wa per call. For example, wa 200 from centre takes 73 calls.
            wa_correction += (byte)Math.Sign(wa - wa_correction);

            // When a steered wheel slides sideways (its velocity is nearly across the car, or its
            // NormalVelocity is more than 3 times its TangentVelocity, and NormalVelocity
            // magnitude is above 3), the applied steering moves 2 steps back toward 127. This
            // happens only if the slide side matches the side the steering currently sits on.
            for (int c = 0; c < SteeringWheels.Count; c++)
            {
                float dot = Vector3.Dot(Vector3.Normalize(SteeringWheels[c].SurfaceVelocity), CarDirection);
                if ((((dot > -.1f) && (dot < .3f)) ||
                    (Math.Abs(SteeringWheels[c].TangentVelocity * 3f) < Math.Abs(SteeringWheels[c].NormalVelocity))))
                {
                    if ((SteeringWheels[c].NormalVelocity < -3f) || (SteeringWheels[c].NormalVelocity > 3f))
                    {
                        int sign = Math.Sign(-SteeringWheels[c].NormalVelocity) * 2;
                        int sign2 = Math.Sign(127 - wa_correction) * 2;
                        if (sign == sign2)
                        {
                            wa_correction += (byte)sign;
                        }
                    }
                }
            }

            Vector3 ft = new Vector3(0, 0, -M * G);
            Vector3 mt = Vector3.Zero;

            // Converts world forces into the body frame so the torque arm and force share a frame.
            Matrix ffw = Matrix.Invert(CarRotation);

            float v = Velocity.Length();
            float ev = v;
            // For example, speed 10 with Gas 1 gives a limit of 0.9, and 10 → 4 → 1.6 → 0.64 sets
            // egas2 to 0.64.
            while (ev > Math.Abs(Gas * 0.6f + 0.3f))
            {
                ev /= 2.5f;
            }

            egas2 = ev;

            egas = MathHelper.Lerp(egas, ev, 0.01f);

            UpdateWheelParams(_Track, _Dt);
            for (int i = 0; i < Elements.Count; i++)
            {
                if (Elements[i].Effect) { continue; }
                // The drive force is split evenly over DriveWheelsCount. The brake budget is a
                // quarter of the weight times 1.2: 1000 * 9.8 / 4 * 1.2 = 2940. Wheels at positive
                // X get the full brake budget and the others get half. Only wheels at negative X
                // get the hand brake.
                float departed_gas = Gas * EnginePower * 735.5f / n;
                float departed_brake = M * G / 4f * 1.2f;
                float brake_d = Elements[i].Position.X > 0f ? Brake * departed_brake : Brake * departed_brake * 0.5f;
                float br = Elements[i].Position.X < 0f ? HandBrake * departed_brake : 0f;
                if (Elements[i].Skid && TractionControl && !TractionControl_Disable)
                {
                    departed_gas = 0f;
                }
                // ABS releases only the foot brake, at a KSkid threshold of 0.7 for wheels at X >=
                // 0 and 0.4 for the others. Taking the maximum with the hand brake afterwards
                // means the hand brake still acts.
                if (((Elements[i].KSkid > 0.7f) && (Elements[i].Position.X >= 0f)) || (((Elements[i].KSkid > 0.4f) && (Elements[i].Position.X < 0f))))
                {
                    if (ABS)
                        brake_d = 0f;
                }
                brake_d = Math.Max(brake_d, br);
                // Airborne wheels still spin up or down but add no force or torque to the body.
                if (Elements[i].Fly)
                {
                    Elements[i].LightUpdate(departed_gas, brake_d, _Dt);
                    continue;
                }
                // The contact point's velocity is the body velocity plus angular velocity crossed
                // with the world-rotated wheel offset.
                Vector3 p = Vector3.Transform(Elements[i].Position, CarRotation);
                Vector3 tn = Vector3.Cross(AngleVelocity, p);
                Vector3 cts = Velocity + tn;
                Vector3 dirr = Elements[i].Steering ? WheelDirection : CarDirection;
                Vector3 dir = Elements[i].Update(departed_gas, brake_d, cts, dirr, _Dt);

                ft += dir;

                // The torque arm is the wheel's body position pushed along its Direction by the
                // current compression, crossed with the body-frame force.
                Vector3 fl = Vector3.Transform(dir, ffw);
                mt += Vector3.Cross(Elements[i].Position - Elements[i].Direction * Elements[i].Suspension, fl);
            }

            ft += CalcAirForces();

            ApplyForces(ft, mt, _Dt);

            UpdateMainMatrixs();
            UpdateMainVectors();
        }

        /// <summary>
        /// Returns drag opposite the velocity plus downforce proportional to how much of the drag
        /// acts along the car's nose. At speed 20 straight ahead that is 117.6 of drag and 235.2 of
        /// downforce. At zero speed it returns zero, so the normalised velocity is never used.
        /// </summary>
        private Vector3 CalcAirForces()
        {
            Vector3 mdir = Velocity;
            mdir.Normalize();
            Vector3 force = Vector3.Zero;
            Vector3 force2 = Vector3.Zero;
            if (Velocity.Length() != 0f)
            {
                force -= mdir * MAirResistance * Velocity.LengthSquared();//résistance aéro
                float dot = Vector3.Dot(CarDirection, -force);
                if (dot > 0)
                {
                    force2 = -dot * CarUpVector * MAirDownForce;
                }
            }

            return force + force2;
        }

        /// <summary>
        /// Semi-implicit Euler: velocity is updated first and the position step uses the new
        /// velocity. The torque arrives in the body frame, is divided by I, then rotated into world
        /// space, so AngleVelocity is world-space. In XNA's row-vector order, appending the
        /// axis-angle rotation applies it about that world axis after the current rotation. The
        /// zero check avoids dividing by a zero angle.
        /// </summary>
        private void ApplyForces(Vector3 _TranslationForce, Vector3 _RotationForce, float _Dt)
        {
            Acceleration = _TranslationForce / M;
            Acc = Vector3.Lerp(Acc, Acceleration, 0.03f);
            AngleAcceleration = _RotationForce / I;
            AngleAcceleration = Vector3.Transform(AngleAcceleration, CarRotation);
            Velocity += Acceleration * _Dt;
            AngleVelocity += AngleAcceleration * _Dt;
            Position += Velocity * _Dt;
            Vector3 angle_velocity = AngleVelocity * _Dt;
            float angle = angle_velocity.Length();
            if (angle != 0f)
            {
                angle_velocity /= angle;
                CarRotation *= Matrix.CreateFromAxisAngle(angle_velocity, angle);
            }
        }

        /// <summary>
        /// The WheelRotation yaw uses the applied steering (wa_correction) through WheelsAngle.
        /// </summary>
        private void UpdateMainMatrixs()
        {
            CarWorld = CarRotation * Matrix.CreateTranslation(Position);
            WheelRotation = Matrix.CreateRotationZ(WheelsAngle) * CarRotation;
        }

        private void UpdateMainVectors()
        {
            CarDirection = Vector3.Transform(new Vector3(1, 0, 0), CarRotation);
            CarUpVector = Vector3.Transform(new Vector3(0, 0, 1), CarRotation);
            CarRight = Vector3.Transform(new Vector3(0, 1, 0), CarRotation);
            WheelDirection = Vector3.Transform(new Vector3(1, 0, 0), WheelRotation);
            // Matrix.Right is the rotated X axis, so this is the yaw of CarDirection in the XY
            // plane.
            CarRotationZ = (float)Math.Atan2(CarRotation.Right.Y, CarRotation.Right.X);
        }

        /// <summary>
        /// Rebuilds the same matrices and vectors as the end of Update, for use after Position or
        /// CarRotation are written from outside.
        /// </summary>
        public void AfterPhysicsUpdate()
        {
            Vector3 right = CarRotation.Right;
            CarRotationZ = (float)Math.Atan2(right.Y, right.X);
            WheelRotation = Matrix.CreateRotationZ(WheelsAngle) * CarRotation;
            CarWorld = CarRotation * Matrix.CreateTranslation(Position);
            CarDirection = Vector3.Transform(new Vector3(1, 0, 0), CarRotation);
            CarUpVector = Vector3.Transform(new Vector3(0, 0, 1), CarRotation);
            CarRight = Vector3.Transform(new Vector3(0, 1, 0), CarRotation);
            WheelDirection = Vector3.Transform(new Vector3(1, 0, 0), WheelRotation);
        }

        /// <summary>
        /// Resizes Worlds to WheelsCount + 1 entries. Each wheel is spun about Y by its Angle, and
        /// turned 180° about Z first if it sits at negative Y. It is then scaled by its radius,
        /// yawed by the steering if steered, moved down its Direction by compression plus radius,
        /// and placed with CarWorld.
        /// </summary>
        public void UpdateMatrixs()
        {
            while (Worlds.Count < WheelsCount + 1) { Worlds.Add(new Matrix()); }
            while (Worlds.Count > WheelsCount + 1) { Worlds.RemoveAt(Worlds.Count - 1); }
            Worlds[0] = CarWorld;
            for (int c = 0; c < WheelsCount; c++)
            {
                Matrix world;
                if (Wheels[c].Position.Y < 0f)
                {
                    world = Matrix.CreateRotationZ(MathHelper.Pi) * Matrix.CreateRotationY(Wheels[c].Angle);
                }
                else
                {
                    world = Matrix.CreateRotationY(Wheels[c].Angle);
                }
                world *= Matrix.CreateScale(Wheels[c].R);
                if (Wheels[c].Steering)
                {
                    world *= Matrix.CreateRotationZ(WheelsAngle);
                }
                world *= Matrix.CreateTranslation(Wheels[c].Position - Wheels[c].Direction * (Wheels[c].Suspension + Wheels[c].R));
                world *= CarWorld;
                Worlds[c + 1] = world;
            }
        }

        public Vector2 GetWheelPosition2D(int _I)
        {
            Vector3 v = GetWheelPosition3D(_I);
            return new Vector2(v.X, v.Y);
        }

        /// <summary>
        /// Uses the current CarWorld, so the result reflects the last UpdateMainMatrixs,
        /// AfterPhysicsUpdate or UpdateWheelParams call.
        /// </summary>
        public Vector3 GetWheelPosition3D(int _I)
        {
            Vector3 v = Vector3.Transform(Elements[_I].Position - Elements[_I].Direction * Elements[_I].Suspension, CarWorld);
            return v;
        }

        /// <summary>
        /// Despite the name, this is the body point with no suspension offset.
        /// </summary>
        public Vector3 GetWheelPosition3DSuspension(int _I)
        {
            Vector3 v = Vector3.Transform(Elements[_I].Position, CarWorld);
            return v;
        }

        /// <summary>
        /// Car yaw in the XY plane, plus the applied steering for steered elements.
        /// </summary>
        public float GetWheelAngle(int _I)
        {
            float angle = (float)Math.Atan2(CarDirection.Y, CarDirection.X);
            return angle + (Elements[_I].Steering ? WheelsAngle : 0f);
        }

        
    }
}
