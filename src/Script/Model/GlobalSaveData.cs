/*
 * Holds save data kept across the whole game: a speed-change time, a step counter, and two private
 * ES3Serializable fields for XianShi and WelfareFlag. XianShi can only be read or raised through
 * AddXianShi.
 */
using UnityEngine;

namespace Script.Model
{
    public class GlobalSaveData
    {
        public long ChangeSpeedTime = 0;
        [ES3Serializable]
        private int _xianShi = 0;
        [ES3Serializable]
        private int _welfareFlag =0;

        public int Step;

        public int XianShi => _xianShi;

        public void AddXianShi(int x)
        {
            // No bounds check: a negative x lowers the total.
            _xianShi += x;
        }

        public int WelfareFlag
        {
            get => _welfareFlag;
            set => _welfareFlag = value;
        }
    }
}
