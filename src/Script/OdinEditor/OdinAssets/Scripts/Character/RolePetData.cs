/*
 * A pet asset: id, name, element list, description, a list of attributes at full level, two rate
 * factors, and whether the pet can be obtained.
 */
using Script.Common;
using UnityEngine;
using System.Collections.Generic;

namespace Script.OdinEditor.OdinAssets.Scripts.Character
{
    [System.Serializable,CreateAssetMenu(fileName = "新宠物", menuName = "Role/New Pet")]
    public class RolePetData : ScriptableObject
    {
        public int index;
        public string petName;
        public List<SkillElement> lingGen; //灵根
        [TextArea(4, 14)]
        public string description;
        public List<PetLvAttr> petAttr;//满级属性

        public float baseAttrRate;
        public float baseSpeedRate;
        
        public bool canGet = true;
    }
}
