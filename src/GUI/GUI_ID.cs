/*
 * Identifies a GUI element by the list of local numbers from the root down: each ID copies its
 * parent's list and appends its own number. Save writes that list as four bytes per number.
 */
using System;
using System.Collections.Generic;

namespace GUI
{
    /// <summary>
    /// Путь к элементу: номера элементов от корня
    /// </summary>
    public class GUI_ID
    {
        public List<int> IDs = new List<int>();

        public GUI_ID()
        {
        }

        public GUI_ID(GUI_ID _Parent, int _IDLocal)
        {
            if (_Parent != null) IDs.AddRange(_Parent.IDs);
            IDs.Add(_IDLocal);
        }

        public byte[] Save()
        {
            byte[] _Out = new byte[IDs.Count * 4];
            for (int i = 0; i < IDs.Count; i++) Data_Helper.DataHalper.IntToByteArray(_Out, IDs[i], i * 4);
            return _Out;
        }
    }
}
