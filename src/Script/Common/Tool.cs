/*
 * Builds a random name by joining one of 30 surnames with one of 20 given names from the female or
 * male list.
 */
using Random = UnityEngine.Random;

namespace Script.Common
{
    public class Tool : Singleton<Tool>
    {
        private readonly string[] _surnames =
        {
            "李", "王", "张", "刘", "陈", "杨", "赵", "黄", "周", "吴", "徐", "孙", "林", "萧", "叶", "苏",
            "沈", "韩", "秦", "陆", "顾", "白", "楚", "云", "慕容", "上官", "欧阳", "南宫", "司马", "独孤"
        };

        private readonly string[] _femaleNames =
        {
            "婉儿", "灵儿", "雪", "清妍", "月华", "紫萱", "若兰", "梦瑶", "青鸾", "语嫣", "碧瑶", "素心",
            "琳", "霜", "幽兰", "芷若", "诗韵", "慧", "云裳", "凝香"
        };

        private readonly string[] _maleNames =
        {
            "逍遥", "长风", "天行", "无忌", "青云", "破军", "玄", "凌霄", "子墨", "剑尘", "浩然", "云飞",
            "昊", "寒", "明远", "问天", "承志", "鹤鸣", "峰", "星河"
        };

        //gender 0女 1男
        public string getRandName(int gender)
        {
            // Any gender other than 0 uses the male list, not only 1.
            var names = gender == 0 ? _femaleNames : _maleNames;
            // The int Random.Range excludes its max, so indexes run 0 to 29 for surnames and 0 to
            // 19 for given names.
            return _surnames[Random.Range(0, _surnames.Length)] + names[Random.Range(0, names.Length)];
        }
    }
}
