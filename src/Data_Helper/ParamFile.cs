using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;



namespace Data_Helper
{
    public class ParamFile
    {
        public string FilePath;

        Dictionary<string, string> Params = new Dictionary<string, string>();


        public ParamFile()
        {


        }

        public ParamFile(string _File)
        {
            FilePath = _File;
            Load();

        }

        public ParamFile(string[] _Lines)
        {
            Load(_Lines);

        }



        public Object GetParam(string _Param, Type t)
        {
            if (t.IsEnum) t = Enum.GetUnderlyingType(t);

            if (t == typeof(int)) return GetParamInt(_Param);
            if (t == typeof(string)) return GetParamString(_Param);
            if (t == typeof(bool)) return GetParamBool(_Param);
            if (t == typeof(float)) return GetParamFloat(_Param);
            if (t == typeof(List<int>)) return GetParanListInt(_Param);
            if (t.IsValueType && !t.IsEnum) return GetParamStruct(_Param, t);
            return null;
        }

        public void AddParam(string _Param, Object _Value)
        {
            Type t = _Value.GetType();

            if (_Value is Enum) t = Enum.GetUnderlyingType(_Value.GetType());

            if (t == typeof(int)) AddParamInt(_Param, (int)_Value);
            else if (t == typeof(string)) AddParamString(_Param, (string)_Value);
            else if (t == typeof(bool)) AddParamBool(_Param, (bool)_Value);
            else if (t == typeof(float)) AddParamFloat(_Param, (float)_Value);
            else if (t == typeof(List<int>)) AddParamListInt(_Param, (List<int>)_Value);
            else if (t.IsValueType) AddParamStruct(_Param, _Value);

        }


        public int GetParamInt(string _Param)
        {
            if (!Params.ContainsKey(_Param)) return 0;
            string _Value = Params[_Param];
            if(_Value == null) return 0;
            int _I;
            if (Int32.TryParse(_Value, out _I))
            {
                return _I;
            }
            else
                return 0;


        }

        public string GetParamString(string _Param)
        {
            if (!Params.ContainsKey(_Param)) return null;
            return Params[_Param];
        }

        public T GetParamStruct<T>(string _Param)
        {
            byte[] _B = Convert.FromBase64String(Params[_Param]);


            return DataHalper.ArrayToStruct<T>(_B);
        }

        public object GetParamStruct(string _Param, Type _Type)
        {
            byte[] _B = Convert.FromBase64String(Params[_Param]);


            return DataHalper.ArrayToStruct(_B, _Type);
        }

        public bool GetParamBool(string _Param)
        {


            string _Value = Params[_Param];

            return Boolean.Parse(_Value);



        }

        public List<int> GetParanListInt(string _Param)
        {

            List<int> _List = new List<int>();

            string _Value = Params[_Param];

            if (_Value == null) return _List;

            string[] _ValueList = _Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < _ValueList.Length; i++)
            {
                _List.Add(Int32.Parse(_ValueList[i]));
            }



            return _List;


        }

        public bool ParamExist(string _Param)
        {
            return Params.ContainsKey(_Param);
        }

        public float GetParamFloat(string _Param)
        {
            if (!Params.ContainsKey(_Param)) return 0;
            string _Value = Params[_Param];


            return float.Parse(_Value, System.Globalization.CultureInfo.InvariantCulture);
        }


        private string ParamlListInt(List<int> _List)
        {
            string _Value = "";

            for (int i = 0; i < _List.Count; i++)
            {
                _Value += _List[i];
                if (i != _List.Count - 1) _Value += ",";
            }
            return _Value;
        }


        public void AddParamListInt(string _Param, List<int> _List)
        {
            Params[_Param] = ParamlListInt(_List);

        }

        public void AddParamFloat(string _Param, float _Value)
        {
            Params[_Param] = _Value.ToString(System.Globalization.CultureInfo.GetCultureInfo("en-GB"));
        }

        public void AddParamStruct(string _Param, Object _Value)
        {
            byte[] _B = DataHalper.StructToArray(_Value);
            Params[_Param] =
                Convert.ToBase64String(_B);

        }

        public void AddParamInt(string _Param, int _Value)
        {
            Params[_Param] = _Value.ToString();
        }

        public void AddParamString(string _Param, string _Value)
        {
            Params[_Param] = _Value;
        }

        public void AddParamBool(string _Param, bool _Value)
        {
            Params[_Param] = _Value.ToString();
        }





        public void Load()
        {
            if (!File.Exists(FilePath)) return;
            string[] _Lines = File.ReadAllLines(FilePath);
            for (int i = 0; i < _Lines.Length; i++)
            {
                string[] _Str = _Lines[i].Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (_Str.Length == 2)
                    Params.Add(_Str[0], _Str[1]);
            }

        }

        public void Load(string[] _Lines)
        {


            for (int i = 0; i < _Lines.Length; i++)
            {
                string[] _Str = _Lines[i].Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (_Str.Length == 2)
                    Params.Add(_Str[0], _Str[1]);
            }

        }

        public void Save(string _File)
        {
            FilePath = _File;
            Save();
        }

        public void Save()
        {

            string[] _Lines = new string[Params.Count];

            for (int i = 0; i < _Lines.Length; i++)
            {
                _Lines[i] = Params.Keys.ElementAt(i) + "=" + Params.Values.ElementAt(i);
            }
            File.WriteAllLines(FilePath, _Lines);
        }

        public byte[] SaveToBytes()
        {
            string[] _Lines = new string[Params.Count];

            for (int i = 0; i < _Lines.Length; i++)
            {
                _Lines[i] = Params.Keys.ElementAt(i) + "=" + Params.Values.ElementAt(i);
            }

            string _S = "";

            for (int i = 0; i < _Lines.Length; i++)
            {
                _S += _Lines[i];
                if (i != _Lines.Length - 1)
                    _S += "\r\n";
            }

            return DataHalper.StringToBytes(_S);
        }


    }

}
