/*
 * Simulates short-lived particles. Update advances each particle's age and position, damps its
 * velocity, and removes those older than their LiveTime.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
namespace Car_Engine
{
    public class Particals
    {
        public class Partical
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public float Time;

            public float LiveTime = 0.3f;

            public Partical(Vector3 _Position, Vector3 _Velocity)
            {
                Position = _Position;
                Velocity = _Velocity;
                Time = 0;
            }
        }

        public LinkedList<Partical> ParticalsList = new LinkedList<Partical>();

        public void AddPartical(Partical _Partical)
        {
            ParticalsList.AddLast(_Partical);
        }

        public void Update(float _Dt)
        {
            Queue<Partical> q = new Queue<Partical>();

            foreach (var _P in ParticalsList)
            {
                _P.Time += _Dt;
                _P.Position += _P.Velocity * _Dt;
                // This is a component-wise cubic drag: fast particles slow sharply and slow ones
                // barely change. Example: an X velocity of 10 with _Dt 0.1 loses 10³·0.1·0.03 = 3,
                // leaving 7.
                _P.Velocity -= _P.Velocity * _P.Velocity * _P.Velocity * _Dt * 0.03f;

                // Expired particles are queued and removed after the loop because a LinkedList
                // cannot be modified while it is being enumerated.
                if (_P.Time > _P.LiveTime)
                {
                    q.Enqueue(_P);
                }
            }
            while (q.Count != 0)
            {
                ParticalsList.Remove(q.Dequeue());
            }

        }
    }
}
