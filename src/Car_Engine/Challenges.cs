/*
 * Holds the fixed table of race challenges. Challenge is a plain record whose constructor copies
 * every argument, with both size factors defaulting to 1. Challenges fills LChallenges with 19
 * entries in ID order, so each entry's ID equals its list index. Nothing here checks the values;
 * the patterns the table keeps are noted below.
 */
namespace Car_Engine
{
    using System.Collections.Generic;

    public class Challenge
    {
        public int Map = 0;
        public int Car = 0;
        public int Laps = 1;
        public bool Forward = false;
        /// <summary>
        /// In every table entry TargetTime1 ≥ TargetTime2 ≥ TargetTime3, so the third target is
        /// always the lowest time.
        /// </summary>
        public float TargetTime1 = 1;
        public float TargetTime2 = 1;
        public float TargetTime3 = 1;
        public int Prize1 = 100;
        public int Prize2 = 200;
        public int Prize3 = 300;
        public int MinPrizes = 0;
        public float SizeHeight = 1;
        public float SizeHorizontal = 1;
        public int ID = 0;

        /// <summary>
        /// The two trailing size factors are optional and default to 1.
        /// </summary>
        public Challenge(
            int _ID,
            int _Map,
            int _Car,
            int _Laps,
            bool _Forward,
            float _TargetTime1,
            float _TargetTime2,
            float _TargetTime3,
            int _Prize1,
            int _Prize2,
            int _Prize3,
            int _MinPrizes,
            float _SizeHeight = 1,
            float _SizeHorizontal = 1)
        {
            this.ID = _ID;
            this.Map = _Map;
            this.Car = _Car;
            this.Laps = _Laps;
            this.Forward = _Forward;
            this.TargetTime1 = _TargetTime1;
            this.TargetTime2 = _TargetTime2;
            this.TargetTime3 = _TargetTime3;
            this.Prize1 = _Prize1;
            this.Prize2 = _Prize2;
            this.Prize3 = _Prize3;
            this.MinPrizes = _MinPrizes;
            this.SizeHeight = _SizeHeight;
            this.SizeHorizontal = _SizeHorizontal;
        }
    }

    public class Challenges
    {
        /// <summary>
        /// Each entry's index matches its ID, so an ID can index this list directly.
        /// </summary>
        public List<Challenge> LChallenges = new List<Challenge>();

        public Challenges()
        {
            // Prize1 rises by 100 per ID across IDs 0 to 11. IDs 0 to 10 keep Prize2 = 3 × Prize1
            // and Prize3 = 9 × Prize1 (100/300/900 up to 1100/3300/9900), while ID 11 has 10200.
            // MinPrizes climbs from 0 to 21 over IDs 0 to 11. All entries use car 0 and maps 0 to
            // 3, and IDs 6 and 11 are the only two-lap entries.
            this.LChallenges.Add(new Challenge(0, 0, 0, 1, false, 102.5f, 97.7f, 83f, 100, 300, 900, 0, 0.4f, 0.75f));
            this.LChallenges.Add(new Challenge(1, 1, 0, 1, true, 128.4f, 112.8f, 111.8f, 200, 600, 1800, 1, 0.15f, 0.75f));
            this.LChallenges.Add(new Challenge(2, 0, 0, 1, true, 109.2f, 101.9f, 95.3f, 300, 900, 2700, 2, 0.75f, 1f));
            this.LChallenges.Add(new Challenge(3, 1, 0, 1, false, 140.6f, 133.4f, 130.8f, 400, 1200, 3600, 4, 1f, 1f));
            this.LChallenges.Add(new Challenge(4, 2, 0, 1, true, 174.4f, 166.4f, 164.6f, 500, 1500, 4500, 6, 1f, 1f));
            this.LChallenges.Add(new Challenge(5, 1, 0, 1, true, 128.4f, 126f, 122.2f, 600, 1800, 5400, 8, 1f, 1f));
            this.LChallenges.Add(new Challenge(6, 2, 0, 2, false, 260.6f, 254.1f, 248.1f, 700, 2100, 6300, 11, 1f, 0.5f));
            this.LChallenges.Add(new Challenge(7, 3, 0, 1, true, 91.5f, 86.7f, 84.7f, 800, 2400, 7200, 13, 1f, 1f));
            this.LChallenges.Add(new Challenge(8, 0, 0, 1, true, 135.9f, 129f, 127.7f, 900, 2700, 8100, 15, 1f, 2f));
            this.LChallenges.Add(new Challenge(9, 3, 0, 1, false, 89.3f, 87.9f, 85.1f, 1000, 3000, 9000, 17, 1f, 1f));
            this.LChallenges.Add(new Challenge(10, 1, 0, 1, true, 178.8f, 155.3f, 137.5f, 1100, 3300, 9900, 19, 3f, 1f));
            this.LChallenges.Add(new Challenge(11, 3, 0, 2, true, 130.8f, 129.7f, 128.1f, 1200, 3600, 10200, 21, 0.5f, 0.5f));
            // IDs 12 to 18 repeat the same settings on map 0 and differ only in MinPrizes, which
            // equals the ID.
            this.LChallenges.Add(new Challenge(12, 0, 0, 1, true, 125f, 115f, 115f, 100, 200, 300, 12, 1f, 1f));
            this.LChallenges.Add(new Challenge(13, 0, 0, 1, true, 125f, 115f, 115f, 100, 200, 300, 13, 1f, 1f));
            this.LChallenges.Add(new Challenge(14, 0, 0, 1, true, 125f, 115f, 115f, 100, 200, 300, 14, 1f, 1f));
            this.LChallenges.Add(new Challenge(15, 0, 0, 1, true, 125f, 115f, 115f, 100, 200, 300, 15, 1f, 1f));
            this.LChallenges.Add(new Challenge(16, 0, 0, 1, true, 125f, 115f, 115f, 100, 200, 300, 16, 1f, 1f));
            this.LChallenges.Add(new Challenge(17, 0, 0, 1, true, 125f, 115f, 115f, 100, 200, 300, 17, 1f, 1f));
            this.LChallenges.Add(new Challenge(18, 0, 0, 1, true, 125f, 115f, 115f, 100, 200, 300, 18, 1f, 1f));
        }
    }
}
