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
            CarOpen.Add(0);
        }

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
                List<byte[]> _ListData = ListArrayFromArray(System.IO.File.ReadAllBytes(_Path));

                Money = BitConverter.ToInt32(_ListData[0], 0);
                MapOpen.AddRange(_ListData[1]);

                int MapTimesCount = BitConverter.ToInt32(_ListData[2], 0);
                for (int i = 0; i < MapTimesCount; i++)
                {
                    MapTimes.Add((MapTime)StructManager.ArrayToStruct(_ListData[3 + i], typeof(MapTime)));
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
                _ListData.Add(StructManager.StructToArray(MapTimes[i]));
            }
            _ListData.Add(CarOpen.ToArray());
            _ListData.Add(BitConverter.GetBytes(ChallengeOpen));

            System.IO.File.WriteAllBytes(_Path, ArrayFromListArray(_ListData));
        }






        //Array to byte[] and back----------------------------------------------------------------------------
        private static byte[] ArrayFromListArray(List<byte[]> _List)
        {
            int Res = 0;
            for (int i = 0; i < _List.Count; i++)
            {
                Res += 4;
                Res += _List[i].Length;
            }
            if (Res == 0)
            {
                return null;
            }

            byte[] Result = new byte[Res];

            int n = 0;
            for (int i = 0; i < _List.Count; i++)
            {
                IntToByteArray(Result, _List[i].Length, n);
                n += 4;
                System.Buffer.BlockCopy(_List[i], 0, Result, n, _List[i].Length);
                n += _List[i].Length;
            }
            return Result;
        }

        private static List<byte[]> ListArrayFromArray(byte[] _Data)
        {
            List<byte[]> _List = new List<byte[]>();

            int i = 0;
            while (i < _Data.Length)
            {
                int Length = BitConverter.ToInt32(_Data, i);
                i += 4;
                _List.Add(GetArrayFromArray(_Data, i, Length));
                i += Length;
            }
            return _List;
        }
        private static byte[] GetArrayFromArray(byte[] _B, int _Start, int _Count)
        {
            byte[] Result = new byte[_Count];

            for (int i = 0; i < _Count; i++)
            {
                Result[i] = _B[_Start + i];
            }
            return Result;
        }

        private static void IntToByteArray(byte[] _B, int _I, int _Start)
        {
            byte[] _Int = System.BitConverter.GetBytes(_I);
            for (int i = 0; i < 4; i++)
            {
                _B[_Start + i] = _Int[i];
            }
        }
    }
}
