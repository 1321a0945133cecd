/*
 * Snapshot of a car's control bytes and rigid-body state copied from CarPhysics. The constructors
 * store the rotation as a normalised quaternion and number the snapshot with N. TryUpdate
 * refreshes only the motion fields. It returns false, leaving the snapshot unchanged, when any
 * control input or the effective traction-control flag differs from the car, or when N exceeds
 * 100.
 */
using System;
using Microsoft.Xna.Framework;

namespace Car_Engine
{
    public struct CarUpdateState
    {
        // Control
        public byte Gas;
        public byte Brake;
        public byte HandBrake;
        public byte WheelsAngle;
        public bool TractionControl;
        public bool ABS;

        // Physics
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Velocity;
        public Vector3 AngleVelocity;

        // Unimportant
        public int N;

        public CarUpdateState(CarPhysics _Car)
        {
            Gas = _Car.gas;
            WheelsAngle = _Car.wa;
            Brake = _Car.brake;            
            HandBrake = _Car.hand_brake;
            // Stores the effective setting, which is false whenever TractionControl_Disable is
            // set.
            TractionControl = _Car.TractionControl && !_Car.TractionControl_Disable;
            ABS = _Car.ABS;

            Position = _Car.Position;
            Rotation = Quaternion.CreateFromRotationMatrix(_Car.CarRotation);
            Rotation.Normalize();
            Velocity = _Car.Velocity;
            AngleVelocity = _Car.AngleVelocity;

            N = 1;
        }

        /// <summary>
        /// Continues a chain: N is one more than the previous snapshot's N.
        /// </summary>
        public CarUpdateState(CarPhysics _Car, int _OldN)
        {
            Gas = _Car.gas;
            WheelsAngle = _Car.wa;
            Brake = _Car.brake;
            HandBrake = _Car.hand_brake;
            TractionControl = _Car.TractionControl && !_Car.TractionControl_Disable;
            ABS = _Car.ABS;

            Position = _Car.Position;
            Rotation = Quaternion.CreateFromRotationMatrix(_Car.CarRotation);
            Rotation.Normalize();
            Velocity = _Car.Velocity;
            AngleVelocity = _Car.AngleVelocity;

            N = _OldN + 1;
        }

        /// <summary>
        /// Control fields are compared but never overwritten here, so a false result means the
        /// caller needs a new snapshot.
        /// </summary>
        public bool TryUpdate(CarPhysics _Car)
        {
            if (WheelsAngle != _Car.wa ||
                Gas != _Car.gas ||
                Brake != _Car.brake ||
                HandBrake != _Car.hand_brake ||
                TractionControl != (_Car.TractionControl && !_Car.TractionControl_Disable) ||
                ABS != _Car.ABS ||
                N > 100)
            {
                return false;
            }
            Position = _Car.Position;
            Rotation = Quaternion.CreateFromRotationMatrix(_Car.CarRotation);
            Rotation.Normalize();
            Velocity = _Car.Velocity;
            AngleVelocity = _Car.AngleVelocity;
            return true;
        }

        /// <summary>
        /// Returns a fixed constant; nothing here derives it from the fields.
        /// </summary>
        public static int GetSize()
        {
            return 228;
        }
    }
}
