/*
 * Models one wheel or rigid frame contact point of a car, holding its spring, friction and drive
 * settings plus per-step contact state. Update reads SurfaceNormal, WheelSuspensionDirection and
 * DownForce, which this class never sets apart from SetToFly zeroing DownForce, so they must be
 * filled in before each call. Update turns the surface slip into a friction force, feeds that
 * friction back into Spin, and then applies engine and brake torque. LightUpdate advances only
 * Spin and Angle, with no contact forces. SetToFly marks the wheel as airborne, and both update
 * methods then reset the skid flags.
 */
using System;
using Microsoft.Xna.Framework;

namespace Car_Engine
{
    public class Wheel
    {
        public float M = 10;		//Mass
        public float I = 5;			//Moment of inertia
        public float R = 0.5f;		//Radius

        public Vector3 Position;	//Position relative to the center of gravity of the car
        public Vector3 Direction = -Vector3.UnitZ;	//Direction of the spring

        public Vector3 PositionWorldNoSuspension;
        public Vector3 PositionWorldSuspension;
        public Vector3 PositionRotation;
        public Vector3 PositionRotationSuspension;
        public Vector3 DirectionRotation;

        public float KFriction = 0.8f;		//Horizontal coefficient of friction of the wheel
        public float Elasticity = 15000;	//Elastic coefficient of the spring
        public float Damping = 1000;		//Damping coefficient of the spring

        public bool Steering;		//Whether is turning
        public bool Drive;			//Whether is driven by the engine
        public bool Brake = true;	//Whether have a brake
        public bool Frame;			//Frame, not the top wheel

        public bool Effect;			//Create special effects: skid, dust, exhausts
        public bool EffectBrake;	//Glow brake discs
        public bool EffectExhaustPipe;	//Exhausts
        public float MaterialFriction = 1;
        public bool Skid = true;

        public int Material = -1;	//Material of the surface currently in contact with the wheel

        public float Suspension;		//The current state of the spring
        public float SuspensionVelocity;//Speed of the spring

        public float DownForce;		//The vertical force pressing the car onto the road
        public float Spin;			//Spin
        public float Angle;			//Angle of  wheel turn

        /// <summary>
        /// Set by Update to 0.2 times the slip speed, so a slip of 2 gives 0.4.
        /// </summary>
        public float KSkid;

        /// <summary>
        /// Update sets these when the lateral or rolling slip component is larger than 1 in
        /// magnitude.
        /// </summary>
        public bool SkidNormal;
        public bool SkidTangent;

        /// <summary>
        /// Only SetToFly sets this, and nothing in this class clears it.
        /// </summary>
        public bool Fly;

        public float Z;

        public Vector3 SurfaceNormal;					//Normal to a surface in contact with the wheel
        public Vector3 WheelSuspensionDirection;		//Direction of the spring
        public Vector3 Friction;						//Friction force, which acts on the wheel
        public Vector3 SurfaceVelocity;					//Velocity of a surface relative to the surface coinciding with the wheel
        public float NormalVelocity;					//Normal component of surface velocity
        public float TangentVelocity;					//Tangential component of surface velocity

        /// <summary>
        /// Holds PositionWorldSuspension from the step in which the wheel goes from skidding back
        /// to gripping.
        /// </summary>
        public Vector3 StayPosition;

        public float MaxCollisionForce;


        /// <summary>
        /// These M-prefixed properties pass straight through to the public fields of the same name,
        /// with no checks.
        /// </summary>
        public float MM
        {
            set { this.M = value; }
            get { return this.M; }
        }
        public float MI
        {
            set { this.I = value; }
            get { return this.I; }
        }
        public float MR
        {
            set { this.R = value; }
            get { return this.R; }
        }
        public Vector3 MPosition
        {
            set { this.Position = value; }
            get { return this.Position; }
        }
        public Vector3 MDirection
        {
            set { this.Direction = value; }
            get { return this.Direction; }
        }
        public float MKFriction
        {
            set { this.KFriction = value; }
            get { return this.KFriction; }
        }
        public float MElasticity
        {
            set { this.Elasticity = value; }
            get { return this.Elasticity; }
        }
        public float MDamping
        {
            set { this.Damping = value; }
            get { return this.Damping; }
        }
        public bool MSteering
        {
            set { this.Steering = value; }
            get { return this.Steering; }
        }
        public bool MDrive
        {
            set { this.Drive = value; }
            get { return this.Drive; }
        }
        public bool MBrake
        {
            set { this.Brake = value; }
            get { return this.Brake; }
        }
        public bool MFrame
        {
            set { this.Frame = value; }
            get { return this.Frame; }
        }
        public bool MEffect
        {
            set { this.Effect = value; }
            get { return this.Effect; }
        }
        public bool MEffectBrake
        {
            set { this.EffectBrake = value; }
            get { return this.EffectBrake; }
        }
        public bool MEffectExhaustPipe
        {
            set { this.EffectExhaustPipe = value; }
            get { return this.EffectExhaustPipe; }
        }

        public Wheel()
        {
        }
        /// <summary>
        /// Direction keeps its default of -UnitZ here.
        /// </summary>
        public Wheel(Vector3 _Position, bool _Steering, bool _Drive)
        {
            this.Position = _Position;
            this.Steering = _Steering;
            this.Drive = _Drive;
        }
        public Wheel(Vector3 _Position, bool _Steering, bool _Drive, Vector3 _Direction)
        {
            this.Position = _Position;
            this.Steering = _Steering;
            this.Drive = _Drive;
            this.Direction = _Direction;
            this.Direction.Normalize();
        }
        public Wheel(Vector3 _Position, bool _Steering, bool _Drive, Vector3 _Direction, float _Elasticity = 15000, float _Damping = 1000, float _I = 5, float _R = 0.5f)
        {
            this.Position = _Position;
            this.Steering = _Steering;
            this.Drive = _Drive;
            this.Direction = _Direction;
            this.Direction.Normalize();
            this.Elasticity = _Elasticity;
            this.Damping = _Damping;
            this.I = _I;
            this.R = _R;
        }
        /// <summary>
        /// Builds a frame contact point: Frame is set, Steering and Drive stay false, and the
        /// spring is much stiffer than a wheel's.
        /// </summary>
        public Wheel(Vector3 _Position, Vector3 _Direction)
        {
            this.Position = _Position;
            this.Direction = _Direction;
            this.Direction.Normalize();
            this.Frame = true;
            this.Elasticity = 100000;
            this.Damping = 10000;
        }

        /// <summary>
        /// Removes the component along the normal, which is assumed to be unit length; (1,0,1)
        /// against UnitZ gives (1,0,0).
        /// </summary>
        Vector3 GetProjectionOnSurface(Vector3 _Vector, Vector3 _SurfaceNormal)
        {
            Vector3 PartOfVector = _SurfaceNormal * Vector3.Dot(_Vector, _SurfaceNormal);
            return _Vector - PartOfVector;
        }
        public Vector3 Update(float _GasMomentForce, float _BrakeMomentForce, Vector3 _Velocity, Vector3 _Direction, float _Dt)
        {
            if (Fly)
            {
                Skid = true;
                SkidNormal = false;
                SkidTangent = false;
            }

            _Direction.Normalize();
            // This is the down force projected on the surface normal, so it equals DownForce when
            // the spring direction matches the normal.
            float Force = Vector3.Dot(SurfaceNormal, WheelSuspensionDirection * DownForce);
            Vector3 Velocity = GetProjectionOnSurface(_Velocity, SurfaceNormal);
            // This is the wheel's lateral axis, perpendicular to both the heading and the spring.
            Vector3 DirectionNormal = Vector3.Cross(_Direction, WheelSuspensionDirection);
            // The slip velocity is the ground-plane velocity minus the rim speed Spin*R, and it is
            // zero when the wheel rolls without slipping.
            Vector3 SV = Velocity - Vector3.Cross(DirectionNormal, -SurfaceNormal) * Spin * R;
            float SVt = Vector3.Dot(GetProjectionOnSurface(_Direction, SurfaceNormal), SV);
            float SVn = Vector3.Dot(SV, DirectionNormal);
            SurfaceVelocity = SV;
            TangentVelocity = SVt;
            NormalVelocity = SVn;
            Vector3 UnitSV = SV;
            // With no slip UnitSV stays zero, which makes the friction zero instead of dividing by
            // a zero length.
            if (SV != Vector3.Zero)
            {
                UnitSV.Normalize();
            }
            float KSkid1 = SV.Length() * 0.2f;
            // A gripping wheel gets 15% more friction and a higher threshold before it starts to
            // skid.
            float StayMore = 1;
            if (Skid == false)
            {
                StayMore = 1.15f;
            }
            KSkid = KSkid1;
            // Friction grows linearly with slip up to a slip of 0.1 and is full above that; a slip
            // of 0.05 gives KSkid1 0.01 and half the friction.
            Vector3 Friction = (-UnitSV) * Force * KFriction * MaterialFriction * StayMore * Math.Min(KSkid1 * 50, 1);
            bool Sk = Skid;
            Skid = true;
            // The skid state has hysteresis: a gripping wheel starts skidding at a slip of 5.75
            // (1.15/0.2), and a skidding one grips again below 5.
            if (KSkid1 < StayMore)
            {
                Skid = false;
            }
            if ((Sk == true) && (Skid == false))
            {
                StayPosition = PositionWorldSuspension;
            }
            SkidTangent = Math.Abs(SVt) > 1;
            SkidNormal = Math.Abs(SVn) > 1;

            // Only the friction along the rolling direction is kept, because the lateral part
            // produces no torque about the axle.
            Vector3 TangentialFriction = GetProjectionOnSurface(Friction, DirectionNormal);
            // That friction acts at radius R as a torque, which changes Spin by torque/I*dt.
            Vector3 SpinVector = Vector3.Cross(-SurfaceNormal, TangentialFriction) * R / I * _Dt;
            Spin -= Vector3.Dot(SpinVector, DirectionNormal);

            // Drive torque falls off as the wheel speeds up. At Spin 0 this gives infinity, which
            // the clamps limit to ±10000, or NaN when the gas is also 0.
            _GasMomentForce /= Math.Abs(Spin);
            if (_GasMomentForce > 10000)
            {
                _GasMomentForce = 10000;
            }
            if (_GasMomentForce < -10000)
            {
                _GasMomentForce = -10000;
            }
            // NaN is the only value that is not equal to itself.
            if (_GasMomentForce != _GasMomentForce)
            {
                _GasMomentForce = 0;
            }

            if (Drive)
            {
                Spin += _GasMomentForce / I * _Dt;
            }
            if (Brake)
            {
                // Braking pulls Spin toward zero and never reverses it. With Spin 2, brake 100, I
                // 5 and dt 0.01, bv is 0.2 and Spin becomes 1.8.
                float bv = Math.Sign(Spin) * Math.Abs(_BrakeMomentForce) / I * _Dt;
                if (Math.Abs(bv) < Math.Abs(Spin))
                {
                    Spin -= bv;
                }
                else
                {
                    Spin = 0;
                }
            }
            // Angle keeps accumulating and is never wrapped.
            Angle += Spin * _Dt;
            // Frame points never roll.
            if (Frame)
            {
                Spin = 0;
                Angle = 0;
            }

            // The normal is normalized only after this call has used it, so the change takes
            // effect on the next Update.
            if (SurfaceNormal != Vector3.UnitZ)
            {
                SurfaceNormal.Normalize();
            }

            this.Friction = Friction;
            // Returns the friction force plus the normal reaction, and stores the friction in the
            // field for other readers.
            return Friction + SurfaceNormal * Force;
        }
        /// <summary>
        /// Runs the same torque and brake integration as Update but without surface forces, and
        /// clamps the drive at ±1000 instead of ±10000.
        /// </summary>
        public void LightUpdate(float _GasMomentForce, float _BrakeMomentForce, float _Dt)
        {
            if (Fly)
            {
                Skid = true;
                SkidNormal = false;
                SkidTangent = false;
            }

            if (Frame)
            {
                Spin = 0;
                Angle = 0;
                return;
            }
            // The division by |Spin| and the NaN guard behave as they do in Update.
            _GasMomentForce /= Math.Abs(Spin);
            if (_GasMomentForce > 1000)
            {
                _GasMomentForce = 1000;
            }
            if (_GasMomentForce < -1000)
            {
                _GasMomentForce = -1000;
            }
            if (_GasMomentForce != _GasMomentForce)
            {
                _GasMomentForce = 0;
            }
            if (Drive)
            {
                Spin += _GasMomentForce / I * _Dt;
            }
            if (Brake)
            {
                float bv = Math.Sign(Spin) * Math.Abs(_BrakeMomentForce) / I * _Dt;
                if (Math.Abs(bv) < Math.Abs(Spin))
                {
                    Spin -= bv;
                }
                else
                {
                    Spin = 0;
                }
            }
            Angle += Spin * _Dt;
        }

        /// <summary>
        /// Returns a one-letter tag, and Effect takes precedence over Frame.
        /// </summary>
        public override string ToString()
        {
            string result = "W";
            if (Frame)
            {
                result = "F";
            }
            if (Effect)
            {
                result = "E";
            }
            return result;
        }

        /// <summary>
        /// Clears the down force and the spring state so that nothing carries over into the
        /// airborne phase.
        /// </summary>
        public void SetToFly()
        {
            DownForce = 0;
            Fly = true;
            Skid = true;
            Suspension = 0;
            SuspensionVelocity = 0;
        }
    }
}
