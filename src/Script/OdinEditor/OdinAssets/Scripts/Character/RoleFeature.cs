/*
 * A feature asset: index, name, description, rarity, attribute changes, attached skills, state
 * triggers, and whether the feature can be obtained. ConsumableItem reads index, featureName and
 * ItemRarity to build and name its 兽血 items.
 */
using System.Collections.Generic;
using Script.Common;
using UnityEngine;

namespace Script.OdinEditor.OdinAssets.Scripts.Character
{
    /// <summary>
    /// 角色特性 天赋 特性 不需要属性加成
    /// </summary>
    [CreateAssetMenu(fileName = "New Feature", menuName = "Role/New Feature")]
    public class RoleFeature : ScriptableObject
    {
        protected const string LEFT_VERTICAL_GROUP = "Split/Left";
        protected const string RIGHT_VERTICAL_GROUP = "Split/Right";
        protected const string STATS_BOX_GROUP = "Split/Left/Stats";
        protected const string GENERAL_SETTINGS_VERTICAL_GROUP = "Split/Left/General Settings/Split/Right";
        // Icon of the ability
        public UnityEngine.Texture Icon;
        public int index;
        public string featureName;
        public GameObject Prefab;
        public int commonValue = 1;
        [TextArea(4, 14)]
        public string Description;
        [TextArea(4, 9)]
        public string Notes;

        /// <summary>
        /// Range limits only the Inspector slider. Code can still assign values outside 1–6, and
        /// the random draws in ConsumableItem match this value exactly.
        /// </summary>
        [Range(1, 6)]
        public int ItemRarity;

        public List<ObjectAttribute> Attribute = new List<ObjectAttribute>();
        
        
        //附加技能
        public List<AttachSkill> attachSkills = new List<AttachSkill>();
        //状态触发
        public List<StateRate> StateRate;

        /// <summary>
        /// Defaults to true, so new assets can be obtained unless this is turned off.
        /// </summary>
        public bool canGet = true;
    }
}
