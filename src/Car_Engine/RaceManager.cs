/*
 * Runs one race for a single car. The constructor sets engine flags, gives the car a fresh
 * CarRaceState and places it at the start. BeforeUpdate and Update drive a three-second countdown,
 * and NewLap, hooked to the car's lap event, ends the race. State goes from 0 (countdown) to 1
 * (racing) to RaceState.Finished, firing RaceStart and RaceEnd on those changes.
 */
namespace Car_Engine
{
    /// <summary>
    /// Значения RaceManager.State
    /// </summary>
    public static class RaceState
    {
        public const int Finished = 2;
    }

    public class RaceManager
    {
        public EngineMain Engine;


        public int Laps;
        public bool TrackForward = true;
        public Car Car;
        public Track Track;
        public delegate void RaceEvent();
        public event RaceEvent RaceStart;
        public event RaceEvent RaceEnd;
        public bool InRace;
        public int State;
        /// <summary>
        /// Update adds _Dt to this value, and the race starts once it reaches 0, so the countdown
        /// lasts three seconds of accumulated _Dt.
        /// </summary>
        public float StartTime = -3;//начало гонки -3 значит стартуем

        public RaceManager(Car _Car, int _Laps, bool _TrackForward, EngineMain _Engine)
        {
            Engine = _Engine;
            Car = _Car;
            // The track is taken from the engine, so Engine.Track must be set before this
            // constructor runs.
            Track = _Engine.Track;
            Laps = _Laps;
            TrackForward = _TrackForward;

            Engine.UpdatePhysics = true;
            Engine.UpdateParticals = true;
            Engine.UpdateRaceManager = true;
            Engine.UpdateCamera = true;
            Engine.UpdateFromReplay = false;
            Engine.CameraMod = 0;
            Engine.ProjCarSelectMod = false;
            Engine.DrawCarControls = true;
            Engine.DrawCarSpeedTime = true;
            Engine.DrawMiniMap = true;
            Engine.CameraTrackLook = false;

            


            Car.State = new CarRaceState();
            Car.State.LapEvent += NewLap;
            Car.State.TrackForward = TrackForward;
            // Zero laps sets NoLaps on the car state.
            if (_Laps == 0)
            {
                Car.State.NoLaps = true;
            }
            Track.SetCarToStart(Car.Physics, TrackForward, 0);
            Car.Physics.egas = 0;

            Car.FromReplay = false;
        }

        /// <summary>
        /// During the countdown the car is held with full brake and no gas, and its race time is
        /// kept at zero so that timing begins at the start.
        /// </summary>
        public void BeforeUpdate()
        {
            if (State == 0)
            {
                if (StartTime < 0)
                {
                    Car.Physics.Gas = 0;
                    Car.Physics.Brake = 1;
                    Car.State.RaceTime = 0;
                }
            }
        }

        public void Update(float _Dt)
        {
            if (State != RaceState.Finished)
            {
                StartTime += _Dt;
            }

            if (State == 0)
            {
                if (StartTime >= 0)
                {
                    State = 1;
                    if (RaceStart != null)
                        RaceStart();
                }
            }
        }
        public void NewLap()
        {
            // Example: with Laps = 3, the race finishes on the lap event where Lap first exceeds
            // 3.
            if (Car.State.Lap > Laps)
            {
                InRace = false;
                State = RaceState.Finished;
                Engine.CameraMod = 2;
                if (RaceEnd != null)
                    RaceEnd();
            }
        }
    }
}
