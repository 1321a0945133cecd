/*
 * Holds the player's money, owned cars, challenge medals and default car. The constructor loads
 * them from profile.rgp in the user's Personal folder, and Save writes them back. Both directions
 * use reflection over the public fields by name, so a new public field is saved automatically, and
 * a field missing from the file keeps its initializer value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace XNA_Car_Game
{
    /// <summary>
    /// Профиль игрока: деньги, машины и медали испытаний. Хранится рядом с настройками
    /// </summary>
    public class PlayerProfile
    {
        public int Money = 1000;
        public List<int> Cars = new List<int>() { 0 };
        /// <summary>
        /// Лучшая медаль (0-3) по номеру испытания
        /// </summary>
        public List<int> Prizes = new List<int>();
        public int DefaultSelectCar = 0;

        public PlayerProfile()
        {
            string _Path = ProfilePath();
            if (System.IO.File.Exists(_Path))
            {
                Data_Helper.ParamFile _Params = new Data_Helper.ParamFile(_Path);
                foreach (FieldInfo _Field in GetType().GetFields())
                {
                    if (_Params.ParamExist(_Field.Name))
                        _Field.SetValue(this, _Params.GetParam(_Field.Name, _Field.FieldType));
                }
            }
        }

        private static string ProfilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "profile.rgp");
        }

        public int TotalPrizes()
        {
            // Adds up the medal levels, so medals 3, 1 and 0 give 4; an empty list gives 0.
            return Prizes.Sum();
        }

        public void Save()
        {
            Data_Helper.ParamFile _Params = new Data_Helper.ParamFile();
            foreach (FieldInfo _Field in GetType().GetFields())
            {
                _Params.AddParam(_Field.Name, _Field.GetValue(this));
            }
            _Params.Save(ProfilePath());
        }
    }
}
