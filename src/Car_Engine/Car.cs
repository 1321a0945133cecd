/*
 * Ties together a car's physics, rendering, race state and replay playback, and saves it as bytes.
 * Each frame, Update either steps live physics and lets the race state see the move, or plays the
 * replay held in State sample by sample. Replay playback either re-simulates from recorded inputs
 * or interpolates between recorded poses. Save packs render data, physics data and one block per
 * wheel, in that order. The second constructor and Load read that layout back and rebuild Physics
 * and Render from scratch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Car_Engine
{
    public class Car
    {
        public CarPhysics Physics;
        public CarRender Render;
        public bool OnScreen;

        /// <summary>
        /// When true, Update plays the replay in State instead of stepping live physics.
        /// </summary>
        public bool FromReplay;
        /// <summary>
        /// ReplayEnd is set at the end of the last replay sample only when this is true.
        /// </summary>
        public bool RemoveAfterReplayEnd;
        public bool ReplayEnd;

        /// <summary>
        /// Step counter inside the current replay sample. It runs from 1 up to that sample's N,
        /// then resets to 1. State.ReplayState is separate and indexes the samples.
        /// </summary>
        private int ReplayState = 1;
        /// <summary>
        /// Playback method in use: -1 until the first replay update, then 0 for full physics or 1
        /// for interpolation. A newly requested method only takes over when a sample is reached
        /// exactly.
        /// </summary>
        private int CurrentReplayMetod = -1;

        public Color CastomColor = Color.White;

        public int CarID = -1;

        public CarRaceState State = new CarRaceState();

        public Car(Model _CarModel, Model _WheelModel)
        {
            Physics = new CarPhysics(new List<Wheel>());
            Render = new CarRender(_WheelModel, Matrix.Identity, _CarModel, Matrix.Identity);
        }

        /// <summary>
        /// Index 0 holds render data, index 1 physics data, and each later array one wheel,
        /// matching Save. Fewer than two arrays makes the indexing throw.
        /// </summary>
        public Car(Model _CarModel, Model _WheelModel, byte[] _Data, int _CarID)
        {
            CarID = _CarID;
            List<byte[]> Arrs = Data_Helper.DataHalper.ListArrayFromArray(_Data);

            Physics = new CarPhysics(new List<Wheel>());
            Render = new CarRender(_WheelModel, Matrix.Identity, _CarModel, Matrix.Identity);

            CarPhysicsData PData = CarPhysicsData.Load(Arrs[1]);
            PData.ApplyToCar(Physics);

            CarRenderData RData = CarRenderData.Load(Arrs[0]);
            RData.ApplyToCarRender(Render);

            for (int i = 2; i < Arrs.Count; i++)
            {
                WheelData Data = WheelData.Load(Arrs[i]);
                Wheel It = new Wheel();
                Data.ApplyToWheel(It);
                Physics.Elements.Add(It);
                // Runs after every added wheel, so the car parameters match the wheels added so
                // far.
                Physics.UpdateCarParams();
            }
        }

        /// <summary>
        /// A replay car farther than 30 units from the camera, or any replay car when replay
        /// physics is off, interpolates; nearer ones re-simulate. A change of path only takes
        /// effect at the next sample boundary.
        /// </summary>
        public void Update(Track _Track, float _Dt, Vector3 _CamPos, bool _EnableReplayPhysics = false)
        {
            if (FromReplay)
            {
                float Dist = Vector3.Distance(_CamPos, Physics.Position);
                if (Dist > 30 || !_EnableReplayPhysics)
                {
                    UpdateReplayLite(_Track, _Dt);
                }
                else
                {
                    UpdateReplayFull(_Track, _Dt);
                }
            }
            else
            {
                UpdatePhysics(_Track, _Dt);
            }
        }

        public void UpdatePhysics(Track _Track, float _Dt)
        {
            // Kept so State.Update can compare the positions before and after the step.
            Vector3 LastPos = Physics.Position;

            Physics.Update(_Track, _Dt);

            State.Update(this, LastPos, Physics.Position, _Track, _Dt);
        }

        public void UpdateReplayLite(Track _Track, float _Dt)
        {
            UpdateReplay(_Track, _Dt, 1);
        }
        public void UpdateReplayFull(Track _Track, float _Dt)
        {
            UpdateReplay(_Track, _Dt, 0);
        }

        private void UpdateReplay(Track _Track, float _Dt, int _Metod)
        {
            // An index past the end or below zero wraps playback to the first sample and puts the
            // car back at the track start. With no samples this runs on every call, and the method
            // then returns.
            if (State.ReplayState >= State.ReplayStateCount || State.ReplayState < 0)
            {
                State.ReplayState = 0;
                _Track.SetCarToStart(Physics, State.TrackForward, 0);
            }

            if (State.ReplayStateCount == 0)
            {
                return;
            }

            if (CurrentReplayMetod < 0)
            {
                CurrentReplayMetod = _Metod;
            }

            CarUpdateState c = State.GetCurrentReplayState();

            // Full method: the recorded control inputs drive a normal physics step.
            if (CurrentReplayMetod == 0)
            {
                c = State.GetCurrentReplayState();

                Physics.gas = c.Gas;
                Physics.wa = c.WheelsAngle;
                Physics.brake = c.Brake;
                Physics.hand_brake = c.HandBrake;
                Physics.TractionControl = c.TractionControl;
                Physics.TractionControl_Disable = false;
                Physics.ABS = c.ABS;

                Physics.Update(_Track, _Dt);
            }

            // Interpolation needs a previous sample, so sample 0 is skipped here and is only
            // applied by the exact pose set below.
            if (State.ReplayState > 0 && CurrentReplayMetod == 1)
            {
                c = State.GetCurrentReplayState();
                CarUpdateState l = State.GetPreviousReplayState();

                Physics.gas = c.Gas;
                Physics.wa = c.WheelsAngle;
                Physics.brake = c.Brake;
                Physics.hand_brake = c.HandBrake;
                Physics.TractionControl = c.TractionControl;
                Physics.TractionControl_Disable = false;
                Physics.ABS = c.ABS;

                // The weight on the previous sample falls as the step counter rises. Example with
                // N = 4: step 1 gives 1 (pure previous pose), step 3 gives 1 - 2/4 = 0.5, and at
                // step 4 the block below sets the current pose exactly.
                float PreviousWeight = 1f - (ReplayState - 1f) / c.N;

                Physics.CarRotation = Matrix.CreateFromQuaternion(Quaternion.Normalize(Quaternion.Lerp(c.Rotation, l.Rotation, PreviousWeight)));
                Physics.Position = Vector3.Lerp(c.Position, l.Position, PreviousWeight);

                Physics.Velocity = Vector3.Lerp(c.Velocity, l.Velocity, PreviousWeight);
                Physics.AngleVelocity = Vector3.Lerp(c.AngleVelocity, l.AngleVelocity, PreviousWeight);

                Physics.wa_correction = 127;

                Physics.AfterPhysicsUpdate();
            }

            // On the last step of a sample, the recorded pose and velocities are applied exactly,
            // dropping any drift from simulation or interpolation. Any newly requested method
            // takes over from here.
            if (c.N == ReplayState)
            {
                CurrentReplayMetod = _Metod;
                Quaternion RPh = c.Rotation;
                RPh.Normalize();
                Physics.CarRotation = Matrix.CreateFromQuaternion(RPh);
                Physics.Position = c.Position;
                Physics.Velocity = c.Velocity;
                Physics.AngleVelocity = c.AngleVelocity;
            }

            ReplayState++;

            // Once the counter passes N, playback moves to the next sample. The out-of-range index
            // left after the final sample is wrapped at the start of the next call.
            if (c.N < ReplayState)
            {
                State.ReplayState++;

                if (State.ReplayState >= State.ReplayStateCount && RemoveAfterReplayEnd)
                {
                    ReplayEnd = true;
                }

                ReplayState = 1;

            }
        }


        /// <summary>
        /// Render must still exist, because its models are reused. The new CarPhysics discards the
        /// car's former position and velocity.
        /// </summary>
        public void Load(byte[] _Data)
        {
            List<byte[]> Arrs = Data_Helper.DataHalper.ListArrayFromArray(_Data);

            Physics = new CarPhysics(new List<Wheel>());
            Render = new CarRender(Render.WheelModel, Matrix.Identity, Render.CarModel, Matrix.Identity);

            CarPhysicsData PData = CarPhysicsData.Load(Arrs[1]);
            PData.ApplyToCar(Physics);

            CarRenderData RData = CarRenderData.Load(Arrs[0]);
            RData.ApplyToCarRender(Render);

            for (int i = 2; i < Arrs.Count; i++)
            {
                WheelData Data = WheelData.Load(Arrs[i]);
                Wheel It = new Wheel();
                Data.ApplyToWheel(It);
                Physics.Elements.Add(It);
                Physics.UpdateCarParams();
            }
        }

        public void Draw(Track _Track, Matrix _View, Matrix _Proj, Color _CastomColor, BasicEffect _BasicEffect, float _Alpha = 1)
        {
            Render.Draw(Physics, _Track, _View, _Proj, _CastomColor, _Alpha, _BasicEffect);
        }

        public void Draw(Matrix _View, Matrix _Proj, BasicEffect _CarEffect)
        {
            Render.Draw(Physics, _View, _Proj, _CarEffect);
        }

        /// <summary>
        /// Writes render data, then physics data, then each wheel in list order, which is the
        /// layout the constructor and Load read.
        /// </summary>
        public byte[] Save()
        {
            List<byte[]> Arrs = new List<byte[]>();

            Arrs.Add(new CarRenderData(Render).Save());
            Arrs.Add(new CarPhysicsData(Physics).Save());

            for (int i = 0; i < Physics.Elements.Count; i++)
            {
                Arrs.Add(new WheelData(Physics.Elements[i]).Save());
            }

            return Data_Helper.DataHalper.ArrayFromListArray(Arrs);
        }

        /// <summary>
        /// Adds a mirror of every wheel off the Y = 0 plane by negating Y in its position and
        /// direction. The count is taken before the loop so new wheels are not mirrored again. For
        /// example, two wheels at Y = 1 become four, two of them at Y = -1.
        /// </summary>
        public void CloneWheelsSide()
        {
            int s = Physics.Elements.Count;

            for (int i = 0; i < s; i++)
            {
                if (Physics.Elements[i].Position.Y != 0)
                {

                    WheelData Data = new WheelData(Physics.Elements[i]);

                    Data.Position.Y = -Data.Position.Y;
                    Data.Direction.Y = -Data.Direction.Y;

                    Wheel It = new Wheel();
                    Data.ApplyToWheel(It);

                    Physics.Elements.Add(It);
                }
            }
        }

        public void UpdateCameraCollision(BoundingFrustum _CameraFrustum)
        {
            // Visibility is tested with a cube reaching 3 units each way from the car position,
            // not with the model's bounds.
            BoundingBox Box = new BoundingBox(Physics.Position - new Vector3(3), Physics.Position + new Vector3(3));

            OnScreen = _CameraFrustum.Intersects(Box);
        }
    }
}
