/*
 * Editor-creatable ScriptableObject asset, added through the "preload/New Preload" menu, holding
 * lists of feature, pet, state, skill, event and equipment data assets.
 */
using System.Collections.Generic;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using Script.OdinEditor.OdinAssets.Scripts.Event;
using Script.OdinEditor.OdinAssets.Scripts.Items;
using UnityEngine;

namespace Script.Global
{
    [CreateAssetMenu(fileName = "new Preload", menuName = "preload/New Preload")]
    public class Preload : ScriptableObject
    {
        //特性
        public List<RoleFeature> preloadFeature;

        //宠物
        public List<RolePetData> preloadPet;


        //状态
        public List<RoleState> preloadState;

        //技能
        public List<RoleSkill> preloadSkill;

        //活动事件
        public List<EventData> preloadEvent;

        public List<EquipData> preloadEquip;
    }
}
