/*
 * Models a gate line between P1 and P2 and reports whether a move from one point to another
 * crosses it. The constructor derives the gate's midpoint and length, a unit normal (Direction)
 * and a unit vector along the gate from P1 to P2 (Right). Collision first rejects moves whose ends
 * both lie farther than the gate's length from its midpoint. It then uses two angle tests to
 * decide whether the two segments cross, in either direction.
 */
namespace Car_Engine
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class Checkpoint
    {
        public Vector2 P1;
        public Vector2 P2;
        public Vector2 Pos;
        public Vector2 Direction;
        public Vector2 Right;
        public float Size;

        public Checkpoint(Vector2 _P1, Vector2 _P2)
        {
            this.P1 = _P1;
            this.P2 = _P2;
            this.Pos = (this.P1 + this.P2) / 2;

            // The cross product of (P1 - P2) with +Z gives that vector's (y, -x), a normal to the
            // gate. Rotating it once more for Right yields the unit vector from P1 toward P2.
            Vector3 d1 = Vector3.Cross(new Vector3(this.P1 - this.P2, 0), Vector3.UnitZ);

            this.Direction = new Vector2(d1.X, d1.Y);

            this.Direction.Normalize();
            this.Right = new Vector2(this.Direction.Y, -this.Direction.X);
            this.Size = Vector2.Distance(this.P1, this.P2);
        }

        public bool Collision(Vector2 _P1, Vector2 _P2)
        {
            if (Vector2.Distance(_P1, this.Pos) <= this.Size || Vector2.Distance(_P2, this.Pos) <= this.Size)
            {
                // The sum is NaN if any coordinate is NaN, since NaN never equals itself. Equal
                // points give no direction to normalize. Both cases are rejected.
                float check = _P1.X + _P1.Y + _P2.X + _P2.Y;
                if (check != check || _P1 == _P2)
                {
                    return false;
                }

                // Lengthens the move by 0.1 at each end, so a move ending exactly on the gate
                // still counts.
                Vector2 d = _P2 - _P1;
                d.Normalize();
                d = d / 10;
                _P2 += d;
                _P1 -= d;
                // Wedge test from the move's start: c3 is the angle the gate spans from there. If
                // the move points outside that wedge (c1 or c2 larger than c3), it cannot cross.
                // The dot products are clamped because rounding can push them past ±1, where Acos
                // returns NaN.
                Vector2 m1 = this.P2 - _P1;
                Vector2 m2 = this.P1 - _P1;
                Vector2 m3 = _P2 - _P1;

                m1.Normalize();
                m2.Normalize();
                m3.Normalize();

                float m1m3 = Vector2.Dot(m1, m3);
                float m2m3 = Vector2.Dot(m2, m3);
                float m1m2 = Vector2.Dot(m1, m2);
                m1m3 = Math.Max(Math.Min(m1m3, 1), -1);
                m2m3 = Math.Max(Math.Min(m2m3, 1), -1);
                m1m2 = Math.Max(Math.Min(m1m2, 1), -1);
                float c1 = (float)Math.Acos(m1m3);
                float c2 = (float)Math.Acos(m2m3);
                float c3 = (float)Math.Acos(m1m2);

                if (c1 > c3 || c2 > c3)
                {
                    return false;
                }

                // The same test from gate end P1 checks that the gate lies between the move's
                // endpoints. Example: gate (0,-1)-(0,1), move (-1,0)-(1,0). The first wedge is
                // about 84.5° with 42° to each end, and the second about 95.5° with 48° to each
                // end, so both pass and the result is true.
                m1 = _P1 - this.P1;
                m2 = _P2 - this.P1;
                m3 = this.P2 - this.P1;

                m1.Normalize();
                m2.Normalize();
                m3.Normalize();

                m1m3 = Vector2.Dot(m1, m3);
                m2m3 = Vector2.Dot(m2, m3);
                m1m2 = Vector2.Dot(m1, m2);
                m1m3 = Math.Max(Math.Min(m1m3, 1), -1);
                m2m3 = Math.Max(Math.Min(m2m3, 1), -1);
                m1m2 = Math.Max(Math.Min(m1m2, 1), -1);
                c1 = (float)Math.Acos(m1m3);
                c2 = (float)Math.Acos(m2m3);
                c3 = (float)Math.Acos(m1m2);

                if (c1 > c3 || c2 > c3)
                {
                    return false;
                }

                return true;
            }

            return false;
        }
    }
}
