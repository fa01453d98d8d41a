/*
 * A role asset that adds age, attributes, pet and equipment ids with qualities, and a drop table
 * to BaseRoleData. GetDrops rolls that table against a level.
 */
using System.Collections.Generic;
using Script.Common;
using UnityEngine;

namespace Script.OdinEditor.OdinAssets.Scripts.Character
{
    [System.Serializable,CreateAssetMenu(fileName = "新角色", menuName = "Role/New Role")]

    public class RoleData : BaseRoleData
    {
        public int grade;
        public int relate; //亲密度
        public int maxAge;
        public int age; //60成年 120死亡
        public int imgId;

        public int qili;
        public int tiZhi;
        public int wuXing;
        public int lingQiao;

        public int qili2;
        public int tiZhi2;
        public int wuXing2;
        public int lingQiao2;

        public int petId;
        public int petRarity;

        public int weaponId; //武器ID
        public int weaponQuality; //武器品质

        public int armorId; //防具ID
        public int armorQuality; //防具品质

        public int faBaoId; //法宝ID
        public int faBaoQuality; //法宝品质

        public int qiYun;
        public int gender; //性别 0女 1男
        public int xueMaiId;
        public int gongFaId;

        public List<DropInfo> drops = new List<DropInfo>();

        /// <summary>
        /// Keeps the drops whose level is at or below lvl and sorts them by level, lowest first. It
        /// then rolls each one on its own against its rate. The result can hold any number of
        /// entries, including none, in level order. A drop with a rate of 0 or less never passes.
        /// </summary>
        public List<DropInfo> GetDrops(int lvl)
        {
            List<DropInfo> toPassDrops = new List<DropInfo>();
            foreach (DropInfo dropInfo in drops)
            {
                if(dropInfo.level <= lvl)
                    toPassDrops.Add(dropInfo);
            }
            toPassDrops.Sort((DropInfo l,DropInfo r)=>{
                return l.level.CompareTo(r.level);
            });

            List<DropInfo> results = new List<DropInfo>();
            
            foreach (DropInfo dropInfo in toPassDrops)
            {
                if(Random.Range(0f,1f) < dropInfo.rate)
                    results.Add(dropInfo);
            }

            return results;
        }
    }
}
