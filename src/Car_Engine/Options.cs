/*
 * Holds graphics, control and HUD settings and persists every public field by reflection, keyed by
 * field name, to a versioned file in the user's Personal folder through Data_Helper.ParamFile.
 * Adding a public field gets it saved and loaded with no other change, while renaming one loses
 * its stored value on the next Load.
 */
using System;
using System.IO;
using System.Reflection;
namespace Car_Engine
{
    public class Options
    {
        public int TrackQualityLavel = 2;
        public bool DrawWheelsTrace = false;
        public bool MapObjects = true;
        public bool Particles = true;
        public bool Reflections = true;
        public bool ReflectionsCars = true;
        public bool ReflectionsTrack = false;
        public bool ReflectionsBigScreen = false;
        public bool MapTexturing = true;
        public bool TractionControl = false;
        public bool AnalogGas = true;
        public bool AnalogBrake = true;
        public bool Accelerometer = true;
        public float WheelOrder = 1.5f;
        public float WheelMultipler = 1.0f;
        public int ContolMetod = 6;
        public ControlsMetod Controls = ControlsMetod.Digital;
        public bool DrawMiniMap = true;
        public bool DrawCarInfo = true;
        public bool DrawCarControls = true;
        public bool DrawMenuButtons = true;

        /// <summary>
        /// Reflection skips this field because it is private. It only names the file, so changing
        /// it makes Load look for a different file and keep the defaults above.
        /// </summary>
        private string OptionsVersion = "2.0";
        public bool Load()
            {

                string _Path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                _Path = System.IO.Path.Combine(_Path, "options"+OptionsVersion+".rgo");
                if (System.IO.File.Exists(_Path))
                {
                    Data_Helper.ParamFile _Params = new Data_Helper.ParamFile(_Path);

                    // GetFields() returns only public fields. When GetParam returns null, the
                    // field keeps its current value.
                    foreach (FieldInfo _Field in this.GetType().GetFields())
                    {
                        object o = _Params.GetParam(_Field.Name, _Field.FieldType);
                        if (o != null)
                        {
                            _Field.SetValue(this, o);
                        }
                    }
                    return true;
                }
                return false;
            }
        public void Save()
        {
            string _Path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            _Path = System.IO.Path.Combine(_Path, "options" + OptionsVersion + ".rgo");
            Data_Helper.ParamFile _ParamFile = new Data_Helper.ParamFile(_Path);

            // Stores the current value of each public field under its name, then saves the file
            // once at the end.
            foreach (FieldInfo _Field in this.GetType().GetFields())
            {
                _ParamFile.AddParam(_Field.Name, _Field.GetValue(this));
            }
            _ParamFile.Save();
        }
    }
}
