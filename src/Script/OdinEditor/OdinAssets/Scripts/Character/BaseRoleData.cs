/*
 * Base asset with the fields every role shares: id, name, element list, features and skills.
 */
using System.Collections.Generic;
using Script.Common;
using UnityEngine;

namespace Script.OdinEditor.OdinAssets.Scripts.Character
{
    public class BaseRoleData : ScriptableObject
    {
        public int index;
        public string roleName;
        public List<SkillElement> lingGen; //灵根
        public List<RoleFeature> features;
        public List<RoleSkill> skills;
    }
}
