/*
 * Tracks one car's progress through a race and records its physics for replay. Update is called
 * each frame with the car's previous and new positions. It adds the frame time to RaceTime,
 * appends to or extends entries in a pooled CarUpdateState array, and tests the movement segment
 * against the next checkpoint to advance Checkpoint and Lap and fire the events. SaveRace
 * serializes the header fields and the recorded states into one byte array. Load reads them back
 * in the same order and stops at the first field that fails its length check. The state array is
 * borrowed from ReplaysPool on first use and returned by FreeReplay or the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;

namespace Car_Engine
{
    public class CarRaceState
    {
         /// <summary>
         /// Number of completed laps as counted by Update. In lap mode it rises when checkpoint 0
         /// is crossed in either direction, so the first crossing of the start line makes it 1.
         /// </summary>
         public int Lap;
        public byte CarID;
        public byte TrackID;
        /// <summary>
        /// When true, checkpoints wrap without the lap rules: Lap rises and both events fire only
        /// when the last checkpoint is passed going forward.
        /// </summary>
        public bool NoLaps;

        public string PlayerName="Player123hhh";
        /// <summary>
        /// Direction the checkpoints are visited in: true steps Checkpoint up, false steps it down.
        /// </summary>
        public bool TrackForward = true;
        /// <summary>
        /// RaceTime is appended here at every checkpoint crossing, so entries are cumulative times,
        /// not split durations.
        /// </summary>
        public List<float> CheckpointsTimes = new List<float>(); 
        
        
        /// <summary>
        /// Index of the next checkpoint the car must cross; after wrapping, Update keeps it within
        /// 0 to Checkpoints.Count - 1.
        /// </summary>
        public int Checkpoint = 0;
        public float RaceTime;
        
        /// <summary>
        /// Pooled replay buffer. Only the first ReplayStateCount entries hold recorded states, and
        /// its length caps how many states can be recorded.
        /// </summary>
        public CarUpdateState[] CarStates;
       
         /// <summary>
         /// Playback index read by GetCurrentReplayState and GetPreviousReplayState; -1 means no
         /// playback position, as reset by FreeReplay.
         /// </summary>
         public int ReplayState = -1;
         /// <summary>
         /// Number of valid entries in CarStates; zero or the initial -1 makes the next Update
         /// start a fresh recording at index 0.
         /// </summary>
         public int  ReplayStateCount = -1;
            
        
        /// <summary>
        /// SaveRace writes this first, and Load abandons data whose version string differs.
        /// </summary>
        private string ReplayVersion = "1.2";
       
        public delegate void RaceEvent();

        public event RaceEvent CheckpointEvent;
        public event RaceEvent LapEvent;

        public override string ToString()
        {
            return "Lap: " + Lap + " Checkpoint: " + Checkpoint + " Time: " + RaceTime;
        }

        /// <summary>
        /// Called once per frame. _Dt is added to RaceTime before anything else, and _CarOldPos and
        /// _CarNewPos form the segment tested against the current checkpoint.
        /// </summary>
        public void Update(Car _Car, Vector3 _CarOldPos, Vector3 _CarNewPos, Track _Track, float _Dt)
        {
            CarID = (byte)_Car.CarID;
            // TrackID is reset to 0 on every update, so a replay saved after racing stores 0 here.
            TrackID = 0;

            RaceTime += _Dt;

            if (CarStates == null)
            {
                CarStates = ReplaysPool.GetReplay();
            }

            // The first update after construction or FreeReplay stores an initial state directly
            // at index 0.
            if (ReplayStateCount <= 0)
            {
                CarStates[0] = new CarUpdateState(_Car.Physics);
                ReplayStateCount = 1;
            }
            else
            {
                // TryUpdate on the last entry decides whether the new physics can be merged into
                // it. When it cannot, a new entry is appended; once the array is full, further
                // changes are not recorded.
                if (CarStates[ReplayStateCount - 1].TryUpdate(_Car.Physics) == false)
                {
                    if (ReplayStateCount < CarStates.Length)
                    {
                        CarStates[ReplayStateCount] = new CarUpdateState(_Car.Physics);
                        ReplayStateCount++;
                    }
                }
                else
                {
                    // On a successful merge the last entry is rebuilt from the current physics
                    // while keeping its N value.
                    CarStates[ReplayStateCount - 1] = new CarUpdateState(_Car.Physics, CarStates[ReplayStateCount - 1].N);
                }
            }

            // Only X and Y of the two positions are used, so crossing is tested in the ground
            // plane; the Count check stops an empty checkpoint list from being indexed.
            if (_Track.Checkpoints.Count > 0 && _Track.Checkpoints[Checkpoint].Collision(new Vector2(_CarOldPos.X, _CarOldPos.Y), new Vector2(_CarNewPos.X, _CarNewPos.Y)))
            {
                if (TrackForward)
                {
                    Checkpoint++;
                }
                else
                {
                    Checkpoint--;
                }
                CheckpointsTimes.Add(RaceTime);

                // Forward lap mode with 3 checkpoints: crossing index 0 sets Checkpoint to 1 and
                // adds a lap. Crossing 1 and then 2 gives 3, which wraps to 0, and the next
                // crossing of 0 adds the next lap.
                if (TrackForward && NoLaps == false)
                {
                    if (Checkpoint == _Track.Checkpoints.Count)
                    {
                        Checkpoint = 0;
                    }

                    if (CheckpointEvent != null)
                    {
                        CheckpointEvent.Invoke();
                    }

                    if (Checkpoint == 1)
                    {
                        Lap++;
                        if (LapEvent != null)
                        {
                            LapEvent.Invoke();
                        }
                    }
                }

                // Backward lap mode with 3 checkpoints: crossing index 0 gives -1, which wraps to
                // 2 and counts a lap. Crossing 2 and then 1 brings it back to 0 before the next
                // lap.
                if (TrackForward == false && NoLaps == false)
                {
                    if (Checkpoint == -1)
                    {
                        Checkpoint = _Track.Checkpoints.Count - 1;
                    }

                    if (CheckpointEvent != null)
                    {
                        CheckpointEvent.Invoke();
                    }

                    if (Checkpoint == _Track.Checkpoints.Count - 1)
                    {
                        Lap++;
                        if (LapEvent != null)
                        {
                            LapEvent.Invoke();
                        }
                    }
                }

                // In this mode CheckpointEvent fires only together with LapEvent on a forward
                // wrap; a backward wrap to the last index fires nothing.
                if (NoLaps == true)
                {
                    if (Checkpoint == -1)
                    {
                        Checkpoint = _Track.Checkpoints.Count - 1;
                    }

                    if (Checkpoint == _Track.Checkpoints.Count)
                    {
                        Checkpoint = 0;
                        Lap++;
                        if (CheckpointEvent != null)
                        {
                            CheckpointEvent.Invoke();
                        }
                        if (LapEvent != null)
                        {
                            LapEvent.Invoke();
                        }
                    }

                    
                }



            }
        }

        /// <summary>
        /// Requires at least one recorded state, since the struct size is taken from CarStates[0].
        /// Each state is marshalled into one unmanaged buffer and copied into consecutive N-byte
        /// slots; for example, 3 states of 40 bytes fill a 120-byte block.
        /// </summary>
        public byte[] SaveRace()
        {
            int N = System.Runtime.InteropServices.Marshal.SizeOf(CarStates[0]);
            byte[] CarUpdateStateBytes = new byte[N * ReplayStateCount];

            byte[] Ret = new byte[N];
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(N);

            for (int i = 0; i < ReplayStateCount; i++)
            {
                System.Runtime.InteropServices.Marshal.StructureToPtr(CarStates[i], ptr, true);
                System.Runtime.InteropServices.Marshal.Copy(ptr, Ret, 0, N);
                Buffer.BlockCopy(Ret, 0, CarUpdateStateBytes, i * N, N);
            }

            // The one buffer is reused for every state and freed once after the loop.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);



            // Entry order here is the order Load reads: version, CarID, TrackID, PlayerName,
            // RaceTime, then the states block.
            List<byte[]> ListData = new List<byte[]>();
            ListData.Add(Data_Helper.DataHalper.StringToBytes(ReplayVersion));
            ListData.Add(new byte[] { CarID });
            ListData.Add(new byte[] { TrackID });
            ListData.Add(Data_Helper.DataHalper.StringToBytes(PlayerName));
            ListData.Add(BitConverter.GetBytes(RaceTime));
            ListData.Add(CarUpdateStateBytes);
            return Data_Helper.DataHalper.ArrayFromListArray(ListData);
        }

        /// <summary>
        /// Reads each entry as a 4-byte length followed by that many bytes. A failed check returns
        /// early: fields read so far keep their new values and the rest keep their old ones.
        /// </summary>
        public void Load(byte[] _Data)
        {
            string ReadedReplayVersion = "";
            int Count = 0;
            int StartPos = 0;

            Count = BitConverter.ToInt32(_Data, StartPos);
            StartPos += 4;
            // The >= test rejects an entry that would end exactly at the end of the data, because
            // more entries must follow; only the final states block uses >.
            if (Count <= 0 || Count >= _Data.Length - StartPos)
            {
                return;
            }
            ReadedReplayVersion = Data_Helper.DataHalper.BytesToString(_Data, StartPos, Count);
            StartPos += Count;
            if (ReadedReplayVersion != ReplayVersion)
            {
                return;
            }

            Count = BitConverter.ToInt32(_Data, StartPos);
            StartPos += 4;
            if (Count <= 0 || Count >= _Data.Length - StartPos || Count != 1)
            {
                return;
            }
            CarID = _Data[StartPos];
            StartPos += Count;

            Count = BitConverter.ToInt32(_Data, StartPos);
            StartPos += 4;
            if (Count <= 0 || Count >= _Data.Length - StartPos || Count != 1)
            {
                return;
            }
            TrackID = _Data[StartPos];
            StartPos += Count;


            PlayerName = "";
            Count = BitConverter.ToInt32(_Data, StartPos);
            StartPos += 4;
            if (Count <= 0 || Count >= _Data.Length - StartPos)
            {
                return;
            }
            PlayerName = Data_Helper.DataHalper.BytesToString(_Data, StartPos, Count);
            StartPos += Count;

            // Skips the length prefix of the RaceTime entry without checking it, then reads the
            // 4-byte float that follows.
            StartPos += 4;
            RaceTime = BitConverter.ToSingle(_Data, StartPos);
            StartPos += 4;


            Count = BitConverter.ToInt32(_Data, StartPos);
            StartPos += 4;
            if (Count <= 0 || Count > _Data.Length - StartPos)
            {
                return;
            }
            if (CarStates == null)
            {
                CarStates = ReplaysPool.GetReplay();
            }
            int StructSize = System.Runtime.InteropServices.Marshal.SizeOf(new CarUpdateState());
            // Only whole structs are loaded: 1000 bytes of 40-byte structs gives 25 states and any
            // remainder is ignored. The count is also capped at the pooled array's length.
            ReplayStateCount = Count / StructSize;
            if (ReplayStateCount > CarStates.Length)
            {
                ReplayStateCount = CarStates.Length;
            }
            for (int i = 0; i < ReplayStateCount; i++)
            {
                CarStates[i] = (CarUpdateState)Data_Helper.DataHalper.ArrayToStruct(_Data, i * StructSize + StartPos, StructSize, typeof(CarUpdateState));
            }
        }

        /// <summary>
        /// Returns the pooled array if the owner never called FreeReplay.
        /// </summary>
        ~CarRaceState()
        {
            FreeReplay();
        }

        /// <summary>
        /// A second call does nothing because CarStates is already null. The next Update borrows a
        /// new array and starts recording from scratch.
        /// </summary>
        public void FreeReplay()
        {
            if (CarStates != null)
            {
                ReplaysPool.FreeReplay(CarStates);
                CarStates = null;
                ReplayState = -1;
                ReplayStateCount = -1;
            }
        }

        public CarUpdateState GetCurrentReplayState()
        {
            // ReplayState must be within 0 to ReplayStateCount - 1; at the reset value -1 the
            // indexing throws.
            return CarStates[ReplayState];
        }

        public CarUpdateState GetPreviousReplayState()
        {
            // Needs ReplayState of at least 1.
            return CarStates[ReplayState - 1];
        }

    }
}
