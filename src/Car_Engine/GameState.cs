/*
 * Holds the player's progress (money, unlocked maps and cars, a challenge counter and the best
 * time per map) and persists it to game.rgg in the user's Personal folder. NewLapTime updates best
 * times and pays prizes through TrackState.Prize. Save writes the fields as an ordered list of
 * byte arrays and Load reads them back by position, so both must keep the same order.
 */
using System;
using System.Collections.Generic;
namespace Car_Engine
{
    public class GameState
    {
        public int ChallengeOpen = 0;
        //Money
        public int Money = 1000;
        public struct MapTime
        {
            public MapTime(byte _Map, float _Time, byte _Place)
            {
                Map = _Map;
                Time = _Time;
                Place = _Place;
            }

            public byte Map;
            public float Time;
            public byte Place;
        }

        public GameState()
        {
            // Car 0 is unlocked by default; Load clears this list before restoring the saved cars.
            CarOpen.Add(0);
        }

        /// <summary>
        /// Keeps one entry per map. A missing map gets a placeholder with Time 0, which counts as
        /// no time yet, so the first lap on a map is always recorded and paid.
        /// </summary>
        public void NewLapTime(MapTime _MapTime, TrackState _State)
        {
            int Mapindex = -1;
            for (int i = 0; i < MapTimes.Count; i++)
            {
                if (MapTimes[i].Map == _MapTime.Map)
                {
                    Mapindex = i;
                    break;
                }
            }
            
            if (Mapindex < 0)
            {
                Mapindex = MapTimes.Count;
                MapTimes.Add(new MapTime(_MapTime.Map, 0, 0));
            }

            // Example: with 62.5 stored, a lap of 60.1 is recorded and paid, while 64.0 is
            // ignored. The prize is computed from the old time before it is overwritten, and the
            // whole struct is reassigned because the list indexer returns a copy.
            if (_MapTime.Time < MapTimes[Mapindex].Time || MapTimes[Mapindex].Time == 0)
            {
                Money += _State.Prize(_MapTime.Time, MapTimes[Mapindex].Time);
                MapTimes[Mapindex] = _MapTime;
            }
        }

        public List<byte> MapOpen = new List<byte>();
        public List<MapTime> MapTimes = new List<MapTime>();

        public List<byte> CarOpen = new List<byte>();



        public bool Load()
        {
            string _Path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            _Path = System.IO.Path.Combine(_Path, "game.rgg");
            if (System.IO.File.Exists(_Path))
            {
                // Layout by index: 0 money, 1 unlocked maps, 2 the count N of map times, then one
                // struct each at 3 to 3+N-1, then unlocked cars, then ChallengeOpen. With N = 2,
                // the cars are at index 5 and ChallengeOpen at 6.
                List<byte[]> _ListData = Data_Helper.DataHalper.ListArrayFromArray(System.IO.File.ReadAllBytes(_Path));

                Money = BitConverter.ToInt32(_ListData[0], 0);
                MapOpen.AddRange(_ListData[1]);

                int MapTimesCount = BitConverter.ToInt32(_ListData[2], 0);
                for (int i = 0; i < MapTimesCount; i++)
                {
                    MapTimes.Add((MapTime)Data_Helper.DataHalper.ArrayToStruct(_ListData[3 + i], typeof(MapTime)));
                }
                CarOpen.Clear();
                CarOpen.AddRange(_ListData[3 + MapTimesCount]);
                ChallengeOpen = BitConverter.ToInt32(_ListData[4 + MapTimesCount], 0);

                return true;
            }
            return false;
        }

        public void Save()
        {
            string _Path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            _Path = System.IO.Path.Combine(_Path, "game.rgg");
            List<byte[]> _ListData = new List<byte[]>();

            _ListData.Add(BitConverter.GetBytes(Money));
            _ListData.Add(MapOpen.ToArray());

            _ListData.Add(BitConverter.GetBytes(MapTimes.Count));
            for (int i = 0; i < MapTimes.Count; i++)
            {
                _ListData.Add(Data_Helper.DataHalper.StructToArray(MapTimes[i]));
            }
            _ListData.Add(CarOpen.ToArray());
            _ListData.Add(BitConverter.GetBytes(ChallengeOpen));

            System.IO.File.WriteAllBytes(_Path, Data_Helper.DataHalper.ArrayFromListArray(_ListData));
        }
    }
}
