/*
 * Models one character: how it is created at random or from a template, its cultivation level and
 * lifespan, its aptitude values, skills and features, and the combat numbers derived from them.
 * Creation runs through GenerateRandom or GenerateRandomByTemplate, which fill fields in an order
 * later steps rely on: lifespan reads _lv, _xiShou reads LingGen, and skill picks read LingGen,
 * _lv and SkillIds. Progress runs XiuLian → TryBreak → UpLv, and aging runs AgeGrow → Die; both
 * chains read and write _lingqi, _lv, _breakRate and _maxAge. Most derived values pass through
 * CommonFuc.SetBaseAttrUp and read shared tables and the "month" counter in GlobalData.Instance.
 * Sect membership is mirrored in GlobalData.Instance.MenPaiDic, and the MenPaiId setter keeps the
 * two in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.Common;
using Script.Global;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using Script.Extension;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Script.Model
{
    public class Role
    {
        /// <summary>
        /// Key of this role in GlobalData.Instance.RoleIndex and in sect MemberList entries;
        /// Father, Mother, Master and Spouse hold other roles' RoleId values and are resolved
        /// through GetRelationById.
        /// </summary>
        public int RoleId;
        public string Name;
        public int ImgId = 1;

        /// <summary>
        /// Compared with _maxAge by AgeGrow, where passing it starts the dying sequence.
        /// </summary>
        [ES3Serializable] private int _age;

        [ES3Serializable] private int _maxAge;

        public bool AutoXumin;

        //技能
        public List<int> SkillIds = new();

        public int Gender;
        public int Win;
        public int Loss;

        /// <summary>
        /// Change this through MenPaiId so sect member lists follow; IsPlayer compares it with the
        /// player's sect id.
        /// </summary>
        [ES3Serializable] private int _menPaiId;

        /// <summary>
        /// Equals 9 main levels times SecLvCount (4), so level 36 maps to MainLvInfo[9].
        /// </summary>
        [NonSerialized] public static readonly int MaxLv = 36;
        public int Work;
        [ES3Serializable] private int _gongFaId;

        [ES3Serializable] private int _xueMaiId;

        public List<int> FeatureIds = new();
        public List<String> LingGen = new();

        /// <summary>
        /// Starts at 1 for generated roles; a value of 0 or less renders as MainLvInfo[0] +
        /// SecLvInfo[0].
        /// </summary>
        [ES3Serializable] private int _lv;

        /// <summary>
        /// Grows by GetXiShou on each XiuLian call and is reset to 0 by UpLv.
        /// </summary>
        [ES3Serializable] private int _lingqi;
        /// <summary>
        /// Base gain per XiuLian call, set by GenerateXiShou from the LingGen count (1 → 25 down to
        /// 5 → 10).
        /// </summary>
        [ES3Serializable] private int _xiShou;

        /// <summary>
        /// Cap kept by GenerateFeatures, GetFeatureById and ExtendFeatures.
        /// </summary>
        public const int MaxFeatureCount = 3;

        /// <summary>
        /// Number of sub-levels per main level; GetMainLv, GetLvText, BaseAttrCal and UpLv all
        /// divide or take the remainder by it.
        /// </summary>
        public const int SecLvCount = 4;

        /// <summary>
        /// Hurt returns one of these three values: none, light (Qing) or heavy (Zhong).
        /// </summary>
        [NonSerialized] public static int HurtTypeNone = 0;

        [NonSerialized] public static int HurtTypeQing = 10;

        [NonSerialized] public static int HurtTypeZhong = 20;

        [NonSerialized] public static readonly int MaxSingleAttrValue = 150;

        [NonSerialized] public static int MaxTotalAttrValue = 500;

        /// <summary>
        /// Index 0 is used only for lv ≤ 0; GetMainLv maps lv 1..36 to 1..9.
        /// </summary>
        [NonSerialized] public static string[] MainLvInfo =
            { "未修炼", "炼气", "筑基", "金丹", "元婴", "出窍", "洞虚", "大乘", "渡劫", "人仙" };

        [NonSerialized] public static string[] SecLvInfo =
            { "前期", "中期", "后期", "圆满" };

        public int BreakRate
        {
            get => _breakRate;
        }

        /// <summary>
        /// CanFight refuses when this falls below its threshold (0.6 by default).
        /// </summary>
        public float BattleStatus = 1f;

        //反映度
        public int Loyalty;
        /// <summary>
        /// 0 while within lifespan; the first AgeGrow past _maxAge sets it to 1 and warns, and a
        /// second one in a row calls Die.
        /// </summary>
        private int _dying;
        [ES3Serializable] private int _qili;
        [ES3Serializable] private int _tiZhi;
        [ES3Serializable] private int _wuXing;
        [ES3Serializable] private int _lingQiao;

        [ES3Serializable] private int _qiLi2;
        [ES3Serializable] private int _tiZhi2;
        [ES3Serializable] private int _wuXing2;
        [ES3Serializable] private int _lingQiao2;
        /// <summary>
        /// Percent chance used by TryBreak: a roll of 0..99 succeeds when ≤ this, so the default 90
        /// succeeds on 91 of 100 rolls.
        /// </summary>
        [ES3Serializable] private int _breakRate = 90;
        public int Father;
        public int Mother;
        public int Master;
        public int Spouse;
        public List<int> Children = new();
        [NonSerialized] public static int MaxPupilCount = 3;
        public List<int> Pupils = new();
        public WorkBattleType WorkBattleType;
        public int ZhanLi;

        public List<int> friends = new();
        public List<int> enemies = new();
        /// <summary>
        /// Any value other than 无 makes GetXiShou apply a 0.8 factor, so new roles start with the
        /// reduced gain.
        /// </summary>
        public WorkProductionType WorkProductionType = WorkProductionType.采集;
        public Equip Weapon; //武器
        public Equip Armor; //盔甲
        public Equip FaBao; //法宝

        public int Age
        {
            get { return _age; }
            set { _age = value; }
        }

        public int MaxAge
        {
            get { return _maxAge; }
            set { _maxAge = value; }
        }


        /// <summary>
        /// The setter moves RoleId out of the old sect's MemberList and into the new one; the new
        /// id must be a key of MenPaiDic unless it is MenPai.NoMenpaiID, or the indexer throws.
        /// </summary>
        public int MenPaiId
        {
            get { return _menPaiId; }
            set
            {
                // With no sect table yet, only the id is stored and no member list is touched.
                if (GlobalData.Instance.MenPaiDic == null)
                {
                    _menPaiId = value;
                    return;
                }

                if (GlobalData.Instance.MenPaiDic.ContainsKey(_menPaiId))
                {
                    var mp = GlobalData.Instance.MenPaiDic[_menPaiId];
                    if (mp.MemberList.Contains(RoleId)) mp.MemberList.Remove(RoleId);
                }

                _menPaiId = value;
                // NoMenpaiID is never added to a member list, so leaving a sect only removes.
                if (value != MenPai.NoMenpaiID) GlobalData.Instance.MenPaiDic[_menPaiId].MemberList.Add(RoleId);
            }
        }

        /// <summary>
        /// Read-only here; set by Load and GenerateGongFa. XiuLian does nothing while it is 0.
        /// </summary>
        public int GongFaId
        {
            get { return _gongFaId; }
        }

        public int XueMaiId
        {
            get { return _xueMaiId; }
            set { _xueMaiId = value; }
        }

        public int Lv
        {
            get { return _lv; }
            set { _lv = value; }
        }

        public int Lingqi
        {
            get { return _lingqi; }
            set { _lingqi = value; }
        }

        public int QiLi
        {
            get { return _qili; }
            set { _qili = value; }
        }

        public int TiZhi
        {
            get { return _tiZhi; }
            set { _tiZhi = value; }
        }

        public int WuXing
        {
            get { return _wuXing; }
            set { _wuXing = value; }
        }

        public int LingQiao
        {
            get { return _lingQiao; }
            set { _lingQiao = value; }
        }


        public int QiLi2
        {
            get { return _qiLi2; }
            set { _qiLi2 = value; }
        }

        public int TiZhi2
        {
            get { return _tiZhi2; }
            set { _tiZhi2 = value; }
        }

        public int WuXing2
        {
            get { return _wuXing2; }
            set { _wuXing2 = value; }
        }

        public int LingQiao2
        {
            get { return _lingQiao2; }
            set { _lingQiao2 = value; }
        }


        /// <summary>
        /// Adds the four base and four "2" values; CalZhanLi uses the same sum divided by 4.
        /// </summary>
        public int GetTotalZiZhi()
        {
            return _qili + _tiZhi + _wuXing + _lingQiao + _qiLi2 + _tiZhi2 + _wuXing2 + _lingQiao2;
        }

        /// <summary>
        /// Kept in -4..4 by GenerateQiYun and SetQiYunUp; RenderQiYun labels those nine values.
        /// </summary>
        [field: ES3Serializable]  public int QiYun { get; set; }

        [field: ES3Serializable] public Pet Pet { get; set; } //宠物
        [NonSerialized] public static int SkillCount = 6;
        [NonSerialized] public static int MaxSkillCount = 7;

        /// <summary>
        /// Gives maxAge 51..59 and age 19..24, because the int Random.Range excludes its upper
        /// bound; skills, features and aptitudes are left as they are.
        /// </summary>
        public void InitData()
        {
            _lv = 1;
            _maxAge = 50 + Random.Range(1, 10);
            _age = 18 + Random.Range(1, 7);
            Gender = Random.Range(0, 2);
            Name = Tool.Instance.getRandName(Gender);
        }

        /// <summary>
        /// Multiplies a level base by aptitude and by a product of rarity factors. For example, at
        /// Lv 1 with aptitude sum 120: rate = (8 + 0 + 2) × 10 = 100, normalAttr = 30, ZhanLi = 100
        /// × 130 / 100 × skillRate = 130 × skillRate, truncated.
        /// </summary>
        public void CalZhanLi()
        {
            // Integer division, so a sum of 123 gives 30.
            var normalAttr = (_qili + _tiZhi + _wuXing + _lingQiao + _qiLi2 + _tiZhi2 + _wuXing2 + _lingQiao2) / 4;
            var dic = new Dictionary<int, int>();
            double skillRate = 1;
            // The first skill of each rarity multiplies by 1 + 0.065 per rarity step above 1;
            // later skills of an already seen rarity add only 0.02 per step, e.g. two rarity-3
            // skills give 1.13 × 1.04.
            foreach (var skillId in SkillIds)
            {
                var skill = GlobalData.Instance.PreloadSkill[skillId];
                if (!dic.ContainsKey(skill.itemRarity))
                {
                    skillRate *= (skill.itemRarity - 1) * 0.065 + 1;
                    dic[skill.itemRarity] = 1;
                }
                else
                {
                    skillRate *= (skill.itemRarity - 1) * 0.02 + 1;
                    dic[skill.itemRarity] = 1;
                }
            }

            // Each feature adds 0.065 per rarity step; a rarity-6 feature also multiplies by 5.
            foreach (var featureId in FeatureIds)
            {
                if (!GlobalData.Instance.PreloadFeature.ContainsKey(featureId))
                {
                    Debug.LogError("特性错误：" + featureId);
                }

                var rf = GlobalData.Instance.PreloadFeature[featureId];
                skillRate *= (rf.ItemRarity - 1) * 0.065 + 1;

                if (rf.ItemRarity == 6)
                {
                    skillRate *= 5;
                }
            }


            // Each equipped slot multiplies by GetEquipUpRate; empty slots leave the rate
            // unchanged.
            if (Weapon != null)
            {
                skillRate *= GetEquipUpRate(Weapon);
            }

            if (Armor != null)
            {
                skillRate *= GetEquipUpRate(Armor);
            }

            if (FaBao != null)
            {
                skillRate *= GetEquipUpRate(FaBao);
            }

            // Pet, XueMai and GongFa each add 0.075 per rarity step. XueMai and GongFa are looked
            // up in the feature table and skipped when 0 or missing.
            if (Pet != null)
            {
                skillRate *= (Pet.ItemRarity - 1) * 0.075 + 1;
            }

            if (XueMaiId != 0 && GlobalData.Instance.PreloadFeature.TryGetValue(XueMaiId, out var xuemai))
            {
                skillRate *= (xuemai.ItemRarity - 1) * 0.075 + 1;
            }

            if (GongFaId != 0 && GlobalData.Instance.PreloadFeature.TryGetValue(GongFaId, out var gongfa))
            {
                skillRate *= (gongfa.ItemRarity - 1) * 0.075 + 1;
            }

            // Level base: (Lv × 8 + floor((Lv − 1) / 4)² × 10 + 2) × 10; Lv 5 gives (40 + 10 + 2)
            // × 10 = 520, so each new main level adds a squared step.
            var rate = (Lv * 8 + (decimal)Math.Pow(
                Math.Floor((Lv - 1) / 4.0),
                2) * 10 + 2) * 10;
            ZhanLi = (int)((double)rate * (normalAttr + 100) / 100 * skillRate);
        }

        /// <summary>
        /// 1.05 × (1 + 0.055 per rarity step + 0.02 per Lv + 0.035 per Quality); rarity 3, Lv 2,
        /// Quality 1 gives 1.05 × 1.185 ≈ 1.244.
        /// </summary>
        private double GetEquipUpRate(Equip equip)
        {
            return 1.05 * ((equip.ItemRarity - 1) * 0.055 + equip.Lv * 0.02 + equip.Quality * 0.035 + 1);
        }

        /// <summary>
        /// Index 0 means a fully random role, otherwise a template from PreloadRole; the role is
        /// registered with AddRole only after it is filled.
        /// </summary>
        public void GenerateRandomToRoleIndex(int lv = 1, int index = 0)
        {
            if (index == 0)
                GenerateRandom(lv);
            else
                GenerateRandomByTemplate(index, lv);
            GlobalData.Instance.AddRole(this);
        }

        /// <summary>
        /// Order matters: GenerateMaxAge reads _lv, GenerateAge reads the new MaxAge,
        /// GenerateXiShou reads LingGen, and GenerateSkills reads _lv, LingGen and SkillIds.
        /// </summary>
        public void GenerateRandom(int lv)
        {
            _lv = lv;

            _maxAge = GenerateMaxAge();

            _age = GenerateAge();

            Gender = Random.Range(0, 2);

            Name = Tool.Instance.getRandName(Gender);

            GenerateImageId();

            Loyalty = 0;

            GenerateXueMai();

            GenerateLingGen();

            GenerateXiShou();

            GenerateFeatures();

            // GenerateZiZhi overwrites the base values but adds to the "2" values, so repeated
            // calls accumulate those.
            GenerateZiZhi(20, 40);

            GenerateSkills(6, 20);

            GenerateQiYun();
        }

        /// <summary>
        /// Applies the modifier for id 213 to QiYun, clamping to -4..4 only when the modifier is
        /// non-zero.
        /// </summary>
        private void SetQiYunUp()
        {
            var value = CommonFuc.SetBaseAttrUp(213, 0, this);
            if (value != 0)
            {
                QiYun += (int)value;
                if (QiYun < -4) QiYun = -4;
                if (QiYun > 4) QiYun = 4;
            }
        }

        /// <summary>
        /// Gender 1 draws 11000..11093, otherwise 12000..12055; LoadRoleImg falls back to the first
        /// id of the same range.
        /// </summary>
        private void GenerateImageId()
        {
            if (Gender == 1)
                ImgId = Random.Range(11000, 11094);
            else
                ImgId = Random.Range(12000, 12056);
        }
        
        /// <summary>
        /// Maps a roll of 0..99 to a bell-shaped spread: -4 on 3 values, -3 on 4, -2 on 9, -1 on
        /// 20, 0 on 30, 1 on 20, 2 on 9, 3 on 4 and 4 only on 99, then applies SetQiYunUp.
        /// </summary>
        public void GenerateQiYun()
        {
            var v = Random.Range(0, 100);
            if (v <= 2)
            {
                QiYun = -4;
            }
            else if (v <= 6)
            {
                QiYun = -3;
            }
            else if (v <= 15)
            {
                QiYun = -2;
            }
            else if (v <= 35)
            {
                QiYun = -1;
            }
            else if (v <= 65)
            {
                QiYun = 0;
            }
            else if (v <= 85)
            {
                QiYun = 1;
            }
            else if (v <= 94)
            {
                QiYun = 2;
            }
            else if (v <= 98)
            {
                QiYun = 3;
            }
            else
            {
                QiYun = 4;
            }

            SetQiYunUp();
        }

        /// <summary>
        /// Starts from template data and fills only what the template leaves empty. Lifespan, age,
        /// XiShou, features and skills are always (re)computed on top of it.
        /// </summary>
        public void GenerateRandomByTemplate(int index, int lv = 0)
        {
            if (index == 0)
            {
                GenerateRandom(lv);
                return;
            }

            if (!GlobalData.Instance.PreloadRole.ContainsKey(index))
            {
                Debug.Log("加载人物错误");
                GenerateRandom(lv);
                return;
            }

            // Load appends to LingGen, FeatureIds and SkillIds instead of replacing them, so this
            // expects a fresh role.
            Load(GlobalData.Instance.PreloadRole[index]);
            if (lv != 0)
                _lv = lv;

            // Lifespan and age come from the possibly overridden level, never from the template.
            _maxAge = GenerateMaxAge();

            _age = GenerateAge();

            if (_lv == 0)
                _lv = 1;

            if (Name == "")
                Name = Tool.Instance.getRandName(Gender);

            if (ImgId == 0)
                GenerateImageId();

            // A QiYun of 0 counts as unset, so a template value of 0 is rerolled.
            if (QiYun == 0)
                GenerateQiYun();

            Loyalty = 0;
            if (LingGen.Count == 0)
                GenerateLingGen();

            GenerateXiShou();

            // Loaded features count toward MaxFeatureCount, so a template with three features
            // gains none here.
            GenerateFeatures();

            // Aptitude is rolled only when all four base values are 0; the "2" values do not
            // count.
            if (_qili == 0 && _tiZhi == 0 && _wuXing == 0 && _lingQiao == 0)
                GenerateZiZhi(20, 40);

            GenerateSkills(6, 20);
        }

        /// <summary>
        /// Makes _lv attempts at most, each only while below count, so a level-1 role gets at most
        /// one try; upRate raises the level used for rarity odds.
        /// </summary>
        public void GenerateSkills(int count = 6, int upRate = 0)
        {
            for (var i = 0; i < _lv; i++)
                if (SkillIds.Count < count)
                    LearnSkill(upRate);
        }

        /// <summary>
        /// CheckCanLearn already shows the refusal alert, so a false return needs no further
        /// message here.
        /// </summary>
        public bool LearnSkillById(int id)
        {
            if (CheckCanLearn(id))
            {
                SkillIds.Add(id);
                var skill = GlobalData.Instance.PreloadSkill[id];
                GlobalUI.Instance.TipJs.ShowAlert(
                    "【" + Name + "】学会了【" + GlobalData.Instance.RenderString(skill.skillName,
                        skill.itemRarity) +
                    "】");

                return true;
            }

            return false;
        }

        /// <summary>
        /// Refuses when the skill is already known or SkillIds has reached SkillCount, in that
        /// order, so only the first failing check alerts.
        /// </summary>
        public bool CheckCanLearn(int index)
        {
            // 判断是否重复
            if (CheckRepeat(index))
                return false;
            if (!CheckSkillCount())
                return false;
            return true;
        }

        public bool CheckRepeat(int index)
        {
            if (SkillIds.Contains(index))
            {
                GlobalUI.Instance.TipJs.ShowAlert("【" + Name + "】已经掌握了该技能，不能重复学习");
                return true;
            }

            return false;
        }

        public bool CheckSkillCount()
        {
            if (SkillIds.Count >= SkillCount)
            {
                GlobalUI.Instance.TipJs.ShowAlert("已掌握" + SkillIds.Count + "个法术，无法继续学习");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rolls a rarity from level-based thresholds that shrink as more skills are known, then
        /// picks one unknown matching skill. For example, with _lv 1, upRate 20 and no skills: lv
        /// 21, rate2 168, rate3 73.5, rate4 8.4, rate5 0.42, so r ≤ 0.42 gives 5, ≤ 8.4 gives 4, ≤
        /// 73.5 gives 3, otherwise 2.
        /// </summary>
        public RoleSkill LearnSkill(int upRate = 0, bool showLog = false)
        {
            var lv = _lv + upRate;
            var skill = ScriptableObject.CreateInstance<RoleSkill>();
            var rate2 = lv * 8f / (SkillIds.Count + 1);
            var rate3 = lv * 3.5f / (SkillIds.Count + 1);
            var rate4 = (double)lv / 2.5;
            var rate5 = (double)lv / 50;
            // Rarity 5 is not rolled before month 120.
            if (GlobalData.Instance.CommonInt["month"] < 120) rate5 = 0;
            var r = Random.Range(0, 100f);
            var rarity = 0;
            // Checked from rarest down; if r exceeds rate2, rarity stays 0 and nothing is learned.
            if (r <= rate5)
                rarity = 5;
            else if (r <= rate4)
                rarity = 4;
            else if (r <= rate3)
                rarity = 3;
            else if (r <= rate2) rarity = 2;

            if (rarity != 0)
            {
                var learnList = new List<RoleSkill>();
                foreach (var s in GlobalData.Instance.PreloadSkill)
                {
                    // Candidates must be obtainable, match one of the role's LingGen elements
                    // (compared as strings) or be 顿悟, have the rolled rarity and be unknown.
                    if (!s.Value.canGet) continue;
                    if (LingGen.Contains(s.Value.element.ToString()) || s.Value.element == SkillElement.顿悟)
                        if (s.Value.itemRarity == rarity && !SkillIds.Contains(s.Key))
                            learnList.Add(s.Value);
                }

                // With no candidate, the blank created instance is returned and SkillIds is
                // unchanged.
                if (learnList.Count <= 0) return skill;
                var index = learnList[Random.Range(0, learnList.Count)].index;
                SkillIds.Add(index);
                // The id is added for every role, but only for the player's sect is the returned
                // object replaced by the preloaded skill; other roles get the blank instance.
                if (IsPlayer())
                {
                    skill = GlobalData.Instance.PreloadSkill[index];
                    var str = GlobalData.Instance
                        .RenderString(skill.skillName, skill.itemRarity);
                    if (showLog)
                    {
                        var text = "【" + Name + "】 领悟了法术 " + str;
                        GlobalUI.Instance.ShowMainLog(MainLogType.修炼, text);
                    }
                }
            }

            return skill;
        }

        /// <summary>
        /// Base values are drawn from min..max−1; each "2" value gains 0..(_lv/2 − 1), which is 0
        /// when _lv / 2 ≤ 1 since Unity's int Range returns min when max ≤ min + 1... for equal
        /// bounds it returns min, so level 1 adds nothing.
        /// </summary>
        public void GenerateZiZhi(int min = 20, int max = 40)
        {
            _qili = Random.Range(min, max);
            _tiZhi = Random.Range(min, max);
            _wuXing = Random.Range(min, max);
            _lingQiao = Random.Range(min, max);
            var z2 = _lv / 2;
            _qiLi2 += Random.Range(0, z2);
            _tiZhi2 += Random.Range(0, z2);
            _wuXing2 += Random.Range(0, z2);
            _lingQiao2 += Random.Range(0, z2);
        }

        public void GenerateXueMai()
        {
            _xueMaiId = 99101;
        }

        /// <summary>
        /// Each base value is drawn around the parents' average plus role1's modifier 212, between
        /// max(avg − 14, 20) and max(avg + 6, 40) exclusive; parents with QiLi 50 and 30 and no
        /// modifier give 26..45. The "2" values are untouched.
        /// </summary>
        public void GenerateZiZhiFromParents(Role role1, Role role2)
        {
            var r1 = (int)role1.SetAttrUp(212, 0);
            var q = (role1.QiLi + role2.QiLi) / 2 + r1;
            var t = (role1.TiZhi + role2.TiZhi) / 2 + r1;
            var w = (role1.WuXing + role2.WuXing) / 2 + r1;
            var l = (role1.LingQiao + role2.LingQiao) / 2 + r1;
            var max = 6;
            var min = -14;
            _qili = Random.Range(Math.Max(q + min, 20), Math.Max(q + max, 40));
            _tiZhi = Random.Range(Math.Max(t + min, 20), Math.Max(t + max, 40));
            _wuXing = Random.Range(Math.Max(w + min, 20), Math.Max(w + max, 40));
            _lingQiao = Random.Range(Math.Max(l + min, 20), Math.Max(l + max, 40));
        }

        /// <summary>
        /// Rarity ≤ 4 features are always candidates. Rarer ones qualify only after month 120, and
        /// then only when a 0..1 roll is ≥ 0.95, about 5% each. Only features above the rarity
        /// argument are considered.
        /// </summary>
        public void GenerateFeatures(int rarity = 0)
        {
            var featureList = new List<int>();
            foreach (var pair in GlobalData.Instance.PreloadFeature)
            {
                var item = pair.Value;
                if (!item.canGet || item.ItemRarity <= rarity) continue;
                if (item.ItemRarity <= 4 ||
                    (GlobalData.Instance.CommonInt["month"] >= 120 &&
                     !(Random.Range(0f, 1f) < 0.95)))
                    featureList.Add(pair.Key);
            }

            // Shuffling makes the fill order random; existing features are kept, and new ones are
            // added until MaxFeatureCount.
            featureList.Shuffle();
            foreach (var i in featureList)
            {
                if (FeatureIds.Count >= MaxFeatureCount) return;
                if (!FeatureIds.Contains(i))
                    FeatureIds.Add(i);
            }
        }

        /// <summary>
        /// Reads the current sect through MenPaiId, so the role's sect must be set first.
        /// </summary>
        public void GenerateGongFa()
        {
            _gongFaId = GlobalData.Instance.GetMenPaiById(MenPaiId).GetGongFa();
        }

        /// <summary>
        /// When full, a random slot of the three is overwritten, which can replace a feature with
        /// itself or with a duplicate.
        /// </summary>
        public void GetFeatureById(int id)
        {
            var rf = GlobalData.Instance.PreloadFeature[id];
            if (FeatureIds.Count < MaxFeatureCount)
                FeatureIds.Add(id);
            else
                FeatureIds[Random.Range(0, MaxFeatureCount)] = id;
            GlobalUI.Instance.TipJs.ShowAlert("【" + Name + "】获得了【" +
                                                         GlobalData.Instance.RenderString(rf.featureName,
                                                             rf.ItemRarity) + "】特性");
        }

        /// <summary>
        /// Rolls a target count from 0..98: 1 on 5 values, 2 on 10, 3 on 15, 4 on 20, otherwise 5.
        /// It then cycles the five elements, adding each missing one with chance 39 in 99, until
        /// the count is reached.
        /// </summary>
        private void GenerateLingGen()
        {
            int lingGen;
            var n = Random.Range(0, 99);
            if (n < 5)
                lingGen = 1;
            else if (n < 15)
                lingGen = 2;
            else if (n < 30)
                lingGen = 3;
            else if (n < 50)
                lingGen = 4;
            else
                lingGen = 5;

            // Each element is added at most once, and the target is at most 5, so the loop ends
            // once all five are present.
            do
            {
                if (!LingGen.Contains("土") && Random.Range(1, 100) < 40)
                {
                    LingGen.Add("土");
                    lingGen--;
                    if (lingGen < 1) break;
                }

                if (!LingGen.Contains("风") && Random.Range(1, 100) < 40)
                {
                    LingGen.Add("风");
                    lingGen--;
                    if (lingGen < 1) break;
                }

                if (!LingGen.Contains("水") && Random.Range(1, 100) < 40)
                {
                    LingGen.Add("水");
                    lingGen--;
                    if (lingGen < 1) break;
                }

                if (!LingGen.Contains("火") && Random.Range(1, 100) < 40)
                {
                    LingGen.Add("火");
                    lingGen--;
                    if (lingGen < 1) break;
                }

                if (!LingGen.Contains("雷") && Random.Range(1, 100) < 40)
                {
                    LingGen.Add("雷");
                    lingGen--;
                    if (lingGen < 1) break;
                }
            } while (lingGen > 0);
        }

        /// <summary>
        /// Fewer LingGen elements give a larger gain; a count outside 1..5 leaves _xiShou
        /// unchanged.
        /// </summary>
        private void GenerateXiShou()
        {
            switch (LingGen.Count)
            {
                case 1:
                    _xiShou = 25;
                    break;
                case 2:
                    _xiShou = 20;
                    break;
                case 3:
                    _xiShou = 16;
                    break;
                case 4:
                    _xiShou = 12;
                    break;
                case 5:
                    _xiShou = 10;
                    break;
            }
        }

        /// <summary>
        /// Adds MaxYear for every main level below the current one, doubled, to 51..59; at _lv 5
        /// (main level 2) that is MaxYear[0] + MaxYear[1].
        /// </summary>
        private int GenerateMaxAge()
        {
            var t = 0;
            var mainLv = GetMainLv(_lv);
            for (var i = 0; i < mainLv; i++)
                t += GlobalData.Instance.MaxYear[i];
            return 50 + Random.Range(1, 10) + t * 2;
        }

        /// <summary>
        /// Ties starting age to lifespan: MaxAge 65 gives 24.
        /// </summary>
        private int GenerateAge()
        {
            return 18 + MaxAge / 10;
        }

        public string GetRenderRoleLvText()
        {
            return GetRenderLvText(_lv);
        }

        /// <summary>
        /// lv 6 gives main level 2 and sub-level (6 − 1) % 4 = 1, so MainLvInfo[2] + SecLvInfo[1];
        /// lv 36 gives MainLvInfo[9] + SecLvInfo[3].
        /// </summary>
        public string GetLvText()
        {
            var lv = _lv;
            var mainLv = 0;
            var secLv = 0;
            if (lv > 0)
            {
                mainLv = GetMainLv(lv);
                secLv = (lv - 1) % SecLvCount;
            }

            return MainLvInfo[mainLv] + SecLvInfo[secLv];
        }

        /// <summary>
        /// Same text as GetLvText for any level, passed to RenderString with mainLv in the slot
        /// that skill and feature calls fill with a rarity.
        /// </summary>
        public static string GetRenderLvText(int lv)
        {
            var mainLv = 0;
            var secLv = 0;
            if (lv > 0)
            {
                mainLv = GetMainLv(lv);
                secLv = (lv - 1) % SecLvCount;
            }

            return GlobalData.Instance.RenderString(MainLvInfo[mainLv] + SecLvInfo[secLv], mainLv);
        }

        /// <summary>
        /// lv 1..4 → 1, 5..8 → 2, 36 → 9; lv 0 or below gives 0 or less, which is why callers guard
        /// lv &gt; 0.
        /// </summary>
        public static int GetMainLv(int lv)
        {
            return (lv - 1) / SecLvCount + 1;
        }

        /// <summary>
        /// Computes (levelTerm) × (aptitude + 100) / v4 × (WuXing total / v5 + 100) / 100 in
        /// decimal, applies the modifier upId, and truncates. The WuXing term uses integer
        /// division.
        /// </summary>
        private int BaseAttrCal(int v1, int v2, int v3, int v4, int v5, int ziZhi, int upId)
        {
            var lv = (decimal)(_lv - 1);
            var result = (lv * v1 + (decimal)Math.Pow(
                (double)Math.Floor(lv / SecLvCount),
                2) * v2 + v3) * (ziZhi + 100) / v4 *
                         ((_wuXing + _wuXing2) / v5 + 100) / 100;
            result = (int)SetAttrUp(upId, (float)result);
            return Convert.ToInt32(result);
        }

        /// <summary>
        /// Linear in aptitude plus a step per completed main level, then the modifier upId; no
        /// truncation, so results stay fractional.
        /// </summary>
        private float SpecialAttrCal(float baseVal, float v1, float v2, int ziZhi, int upId)
        {
            var result = baseVal + ziZhi * v1 + (float)(Math.Floor((double)(_lv - 1) / SecLvCount) * v2);
            result = SetAttrUp(upId, result);
            return result;
        }

        /// <summary>
        /// At _lv 1 with QiLi total 30 and WuXing total 30: 10 × 130 / 100 = 13, × (10 + 100) / 100
        /// = 14.3, then modifier 101 and truncation to 14 if unchanged.
        /// </summary>
        public int GetAtk()
        {
            return BaseAttrCal(8, 10, 10, 100, 3, _qili + _qiLi2, 101);
        }

        public int GetDef()
        {
            return BaseAttrCal(8, 10, 10, 110, 2, _tiZhi + _tiZhi2, 102);
        }

        public int GetHp()
        {
            return BaseAttrCal(130, 95, 100, 90, 4, _tiZhi + _tiZhi2, 103);
        }

        /// <summary>
        /// Lingqi must exceed, not just reach, GetMaxLingQi before a break is tried, and a call
        /// that tries a break gains no lingqi.
        /// </summary>
        public void XiuLian()
        {
            if (GongFaId == 0) return;
            if (_lingqi > GlobalData.Instance.GetMaxLingQi(_lv))
            {
                TryBreak();
                return;
            }

            _lingqi += GetXiShou();
        }

        /// <summary>
        /// A role that gets back under _maxAge, for example after MaxAge grows through UpLv, has
        /// its dying counter cleared.
        /// </summary>
        public void AgeGrow()
        {
            _age++;
            if (_age > _maxAge)
            {
                if (_dying == 0)
                {
                    _dying++;
                    if (IsPlayer())
                        GlobalUI.Instance.ShowMainLog(MainLogType.警告,
                            "【" + Name + "】<color=red>已经命悬一线，请尽快治疗</color>");
                }
                else
                {
                    Die();
                }
            }
            else
            {
                _dying = 0;
            }
        }

        /// <summary>
        /// Removes the role from new-role, index and sect lists. Only roles of the player's sect
        /// log the death and hit their spouse.
        /// </summary>
        public void Die()
        {
            if (GlobalData.Instance.NewRoleList.Contains(this))
                GlobalData.Instance.NewRoleList.Remove(this);
            GlobalData.Instance.RoleIndex.Remove(RoleId);
            if (MenPaiId != MenPai.NoMenpaiID && MenPaiId != 0)
                GlobalData.Instance.MenPaiDic[MenPaiId].MemberList.Remove(RoleId);
            if (IsPlayer())
            {
                GlobalUI.Instance.ShowMainLog(MainLogType.人际,
                    "【" + Name + "】<color=red>仙逝了</color>");
                if (Spouse != 0 && GlobalData.Instance.RoleIndex.TryGetValue(Spouse, out var spouse))
                {
                    spouse.Lingqi = 0;
                    // Takes 50 break rate, or the whole rate when it is 50 or less, so the
                    // spouse's rate does not drop below 0 here.
                    if (spouse.BreakRate > 50)
                        spouse.UpBreakRate(-50);
                    else
                        spouse.UpBreakRate(-spouse.BreakRate);

                    GlobalUI.Instance.ShowMainLog(MainLogType.人际,
                        "【" + spouse.Name + "】因配偶离世，伤心欲绝，损失所有灵气和50%突破率");
                }
            }
        }

        public void KeepSoul()
        {
        }

        /// <summary>
        /// Roles outside the player's sect always level up once CanBreak allows; player roles roll
        /// against _breakRate.
        /// </summary>
        private void TryBreak()
        {
            if (!CanBreak()) return;

            if (!IsPlayer())
            {
                UpLv();
                return;
            }

            if (_breakRate <= 0) return;
            if (Random.Range(0, 100) <= _breakRate)
            {
                UpLv();
            }
            else
            {
                // On failure, 10–30% of lingqi is lost and the rate rises by 2 with no upper cap,
                // unlike ChangeBreak.
                var temp = _lingqi;
                _lingqi = (int)(_lingqi * Random.Range(0.7f, 0.9f));
                _breakRate += 2;

                var text = "【" + Name + "】 突破失败，损失" + (temp - _lingqi) + "灵气，突破率增加2%";
                GlobalUI.Instance.ShowMainLog(
                    MainLogType.修炼, text);
            }
        }

        /// <summary>
        /// Each level adds a quarter of the new main level's MaxYear to lifespan and resets
        /// _breakRate through modifier 208. Reaching a multiple of SecLvCount (lv 4, 8, …) adds the
        /// full MaxYear and sets a base of 0.05 (5%), making the next break into a new main level
        /// hard; other levels use 0.9 (90%).
        /// </summary>
        public void UpLv()
        {
            _lingqi = 0;
            _lv++;
            if (_lv % SecLvCount == 0)
            {
                _maxAge += GlobalData.Instance.MaxYear[GetMainLv(_lv)];
                _breakRate = (int)(CommonFuc.SetBaseAttrUp(208, 0.05f, this) * 100);
            }
            else
            {
                _maxAge += GlobalData.Instance.MaxYear[GetMainLv(_lv)] / 4;
                _breakRate = (int)(CommonFuc.SetBaseAttrUp(208, 0.9f, this) * 100);
            }

            if (IsPlayer())
            {
                var text = "【" + Name + "】 成功突破到" + GetRenderLvText(_lv);
                GlobalUI.Instance.ShowMainLog(
                    MainLogType.修炼, text);
            }

            // Learns with upRate 0 and logs only for the player's sect.
            if (SkillIds.Count < SkillCount)
                LearnSkill(showLog: true);
        }

        /// <summary>
        /// Both the fixed MaxLv and the save's LvLimit cap progress.
        /// </summary>
        public bool CanBreak()
        {
            return _lv < MaxLv && _lv < GlobalData.Instance.CommonSave.LvLimit;
        }

        /// <summary>
        /// A role counts as the player's if it belongs to the player's sect.
        /// </summary>
        public bool IsPlayer()
        {
            return MenPaiId == GlobalData.Instance.PlayerMenPaiId;
        }

        /// <summary>
        /// Caps at 100 but not at 0; UpBreakRate applies no cap.
        /// </summary>
        public void ChangeBreak(int v)
        {
            _breakRate += v;
            if (_breakRate > 100) _breakRate = 100;
        }

        /// <summary>
        /// Applies modifier 202 to _xiShou, then 0.8 for any production work: a base of 20 with 采集
        /// gives 16 before modifiers.
        /// </summary>
        public int GetXiShou()
        {
            return (int)(SetAttrUp(202, _xiShou) *
                         (WorkProductionType == WorkProductionType.无 ? 1 : 0.8));
        }

        /// <summary>
        /// At _lv 1 with LingQiao total 30: 0.1 + 30 × 0.001 + 0 = 0.13, then modifier 104.
        /// </summary>
        public float GetCri()
        {
            return SpecialAttrCal(0.1f, 0.001f, 0.012f, _lingQiao + _lingQiao2, 104);
        }

        public float GetEva()
        {
            return SpecialAttrCal(0.05f, 0.0015f, 0.012f, _lingQiao + _lingQiao2, 105);
        }

        public float GetHit()
        {
            return SpecialAttrCal(1f, 0.0005f, 0.008f, _lingQiao + _lingQiao2, 106);
        }

        /// <summary>
        /// Combines the attribute entries of all known features into one entry per attribute type;
        /// unknown feature ids show an error and are skipped.
        /// </summary>
        public Dictionary<int, AttrUp> GetBaseAttrUp()
        {
            var dic = new Dictionary<int, AttrUp>();

            if (FeatureIds.Count != 0)
                foreach (var f in FeatureIds)
                {
                    if (!GlobalData.Instance.PreloadFeature.ContainsKey(f))
                    {
                        GlobalUI.Instance.ShowError("特性异常：" + Convert.ToString(f));
                    }
                    else
                    {
                        var rf = GlobalData.Instance.PreloadFeature[f];
                        dic = SetAttributeDic(dic, rf.Attribute);
                    }
                }

            return dic;
        }

        public int GetBreak()
        {
            return (int)SetAttrUp(208, _breakRate);
        }

        private float SetAttrUp(int type, float value)
        {
            return CommonFuc.SetBaseAttrUp(type, value, this);
        }

        /// <summary>
        /// An entry is created by the first element of its type, starting at 1 for 乘 and 0 for 加;
        /// later elements add or multiply in list order, so 加 5 then 乘 1.2 gives 6, but the reverse
        /// gives 6.2.
        /// </summary>
        private Dictionary<int, AttrUp> SetAttributeDic(Dictionary<int, AttrUp> attrUps,
            List<ObjectAttribute> attribute)
        {
            foreach (var element in attribute)
            {
                if (!attrUps.ContainsKey(element.type))
                    if (element.operatorStr == OperatorStr.乘)
                        attrUps[element.type] = new AttrUp { Id = element.type, Value = 1 };
                    else if (element.operatorStr == OperatorStr.加) attrUps[element.type] = new AttrUp { Id = element.type, Value = 0 };

                switch (element.operatorStr)
                {
                    case OperatorStr.加:
                        attrUps[element.type].Value += element.value;
                        break;
                    case OperatorStr.乘:
                        attrUps[element.type].Value *= element.value;
                        break;
                }
            }

            return attrUps;
        }


        /// <summary>
        /// Copies template fields and appends its lists; equipment and pet are built only for
        /// non-zero ids. Each equip id must exist in PreloadEquip.
        /// </summary>
        public void Load(RoleData rd)
        {
            Name = rd.roleName;
            _lv = rd.grade;
            Loyalty = rd.relate;
            Gender = rd.gender;
            ImgId = rd.imgId;
            QiYun = rd.qiYun;
            _gongFaId = rd.gongFaId;

            foreach (var element in rd.lingGen)
                LingGen.Add(element.ToString());

            foreach (var item in rd.features) FeatureIds.Add(item.index);

            foreach (var sk in rd.skills) SkillIds.Add(sk.index);

            _qili = rd.qili;
            _qiLi2 = rd.qili2;
            _tiZhi = rd.tiZhi;
            _tiZhi2 = rd.tiZhi2;
            _wuXing = rd.wuXing;
            _wuXing2 = rd.wuXing2;
            _lingQiao = rd.lingQiao;
            _lingQiao2 = rd.lingQiao2;
            if (rd.petId != 0)
            {
                var pet = new Pet();
                pet.Load(rd.petId, rd.petRarity);
                Pet = pet;
            }

            if (rd.weaponId != 0)
            {
                var weapon = new Equip();
                var quality = rd.weaponQuality;
                weapon.Load(GlobalData.Instance.PreloadEquip[rd.weaponId], quality);
                Weapon = weapon;
            }

            if (rd.armorId != 0)
            {
                var armor = new Equip();
                var quality = rd.armorQuality;
                armor.Load(GlobalData.Instance.PreloadEquip[rd.armorId], quality);
                Armor = armor;
            }

            if (rd.faBaoId != 0)
            {
                var faBao = new Equip();
                var quality = rd.faBaoQuality;
                faBao.Load(GlobalData.Instance.PreloadEquip[rd.faBaoId], quality);
                FaBao = faBao;
            }

            _xueMaiId = rd.xueMaiId;
        }

        /// <summary>
        /// Fills name, LingGen, features and skills from a pet so it can be treated as a Role;
        /// level, aptitude and equipment are left as they are.
        /// </summary>
        public void Load(Pet pet)
        {
            var petData = GlobalData.Instance.PreloadPet[pet.ItemId];
            Name = petData.petName;

            foreach (var element in petData.lingGen)
                LingGen.Add(element.ToString());

            foreach (var item in pet.Features) FeatureIds.Add(item.index);

            foreach (var sk in pet.Skills) SkillIds.Add(sk.index);
        }

        /// <summary>
        /// Sums per-state rates from passive skills, then equipment, then features, keeping only
        /// entries whose isResistance and isBack flags match the arguments.
        /// </summary>
        public Dictionary<RoleState, float> GetUnitStatesRate(bool isResistance = true, bool isBack = false)
        {
            var dic = new Dictionary<RoleState, float>();
            foreach (var skillId in SkillIds)
            {
                if (!GlobalData.Instance.PreloadSkill.ContainsKey(skillId))
                    GlobalUI.Instance.ShowError("技能不存在：" + skillId);

                var sk = GlobalData.Instance.PreloadSkill[skillId];
                if (sk.type == SkillTypes.被动)
                {
                    var skillStates = sk.stateRate.Where(sr => sr.isResistance == isResistance && sr.isBack == isBack);
                    foreach (var skillState in skillStates)
                    {
                        if (dic.ContainsKey(skillState.State))
                            dic[skillState.State] += skillState.rate;
                        else
                            dic[skillState.State] = skillState.rate;
                    }
                }
            }

            SetEquipState(Weapon, isResistance, isBack, dic);
            SetEquipState(Armor, isResistance, isBack, dic);
            SetEquipState(FaBao, isResistance, isBack, dic);

            //增加特性的特殊状态
            if (FeatureIds.Count != 0)
                foreach (var f in FeatureIds)
                {
                    if (!GlobalData.Instance.PreloadFeature.ContainsKey(f))
                        GlobalUI.Instance.ShowError("特性不存在：" + f);

                    var states = GlobalData.Instance.PreloadFeature[f].StateRate.Where(sr =>
                        sr.isResistance == isResistance && sr.isBack == isBack);
                    foreach (var state in states)
                    {
                        if (dic.ContainsKey(state.State))
                            dic[state.State] += state.rate;
                        else
                            dic[state.State] = state.rate;
                    }
                }

            return dic;
        }

        /// <summary>
        /// Adds the matching state rates of one equip into the shared dictionary; a null slot adds
        /// nothing.
        /// </summary>
        private void SetEquipState(Equip equip, bool isResistance, bool isBack, Dictionary<RoleState, float> stateRates)
        {
            if (equip != null)
            {
                var states = equip.StateRate.Where(sr => sr.isResistance == isResistance && sr.isBack == isBack);
                foreach (var state in states)
                    if (stateRates.ContainsKey(state.State))
                        stateRates[state.State] += state.rate;
                    else
                        stateRates[state.State] = state.rate;
            }
        }

        public bool CanFight(float minStatus = 0.6f)
        {
            if (BattleStatus < minStatus) return false;
            return true;
        }

        /// <summary>
        /// Rolls 0..99: below 10 (10%) is a heavy hit, cutting MaxAge by a fifth (100 → 80); 10..39
        /// (30%) is a light hit, cutting it by a tenth; otherwise no change.
        /// </summary>
        public int Hurt()
        {
            var r = Random.Range(0, 100);
            var hurtType = HurtTypeNone;

            if (r < 10)
            {
                var num = MaxAge / 5;
                MaxAge -= num;
                if (IsPlayer())
                {
                    var text = "【" + Name + "】 受了重伤,寿命大量降低";
                    GlobalUI.Instance.ShowMainLog(
                        MainLogType.警告, text);
                }

                hurtType = HurtTypeZhong;
            }
            else if (r < 40)
            {
                var num = MaxAge / 10;
                MaxAge -= num;
                if (IsPlayer())
                {
                    var text = "【" + Name + "】 受了轻伤,寿命轻微降低";
                    GlobalUI.Instance.ShowMainLog(
                        MainLogType.警告, text);
                }

                hurtType = HurtTypeQing;
            }

            // Warns only when age is already more than two years past the reduced MaxAge.
            if (MaxAge + 2 < _age && IsPlayer())
            {
                var text = "【" + Name + "】 已危在旦夕！！！";
                GlobalUI.Instance.ShowMainLog(
                    MainLogType.警告, text);
            }

            return hurtType;
        }

        /// <summary>
        /// Ids above 90000 load from the monster folder, which has no fallback image.
        /// </summary>
        public Sprite LoadImg()
        {
            if (ImgId > 90000) return LoadMonsterImg();
            return LoadRoleImg();
        }

        private Sprite LoadMonsterImg()
        {
            var roleImg = Resources.Load<Texture2D>("Images/Role/monster/" + ImgId);
            return Sprite.Create(roleImg, new Rect(0, 0, roleImg.width, roleImg.height), Vector2.zero
            );
        }

        /// <summary>
        /// A missing image falls back to the first id of the range GenerateImageId uses for the
        /// gender, so the sprite has a texture.
        /// </summary>
        private Sprite LoadRoleImg()
        {
            var roleImg = Resources.Load<Texture2D>("Images/Role/" + ImgId);
            if (roleImg == null)
            {
                Debug.LogError("找不到图片:" + ImgId);
                if (Gender == 0)
                    roleImg = Resources.Load<Texture2D>("Images/Role/12000");
                else
                    roleImg = Resources.Load<Texture2D>("Images/Role/11000");
            }

            return Sprite.Create(roleImg, new Rect(0, 0, roleImg.width, roleImg.height), Vector2.zero
            );
        }

        /// <summary>
        /// Values that match no listed case leave WorkBattleType unchanged.
        /// </summary>
        public void SetBattleWork(int type)
        {
            var workType = (WorkBattleType)type;
            switch (workType)
            {
                case WorkBattleType.无:
                    WorkBattleType = WorkBattleType.无;
                    break;
                case WorkBattleType.战斗:
                    WorkBattleType = WorkBattleType.战斗;
                    break;
                case WorkBattleType.防守:
                    WorkBattleType = WorkBattleType.防守;
                    break;
            }
        }

        /// <summary>
        /// Values that match no listed case leave WorkProductionType unchanged.
        /// </summary>
        public void SetProduceWork(int type)
        {
            var workType = (WorkProductionType)type;
            switch (workType)
            {
                case WorkProductionType.无:
                    WorkProductionType = WorkProductionType.无;
                    break;
                case WorkProductionType.炼器:
                    WorkProductionType = WorkProductionType.炼器;
                    break;
                case WorkProductionType.炼丹:
                    WorkProductionType = WorkProductionType.炼丹;
                    break;
                case WorkProductionType.采集:
                    WorkProductionType = WorkProductionType.采集;
                    break;
            }
        }

        public void UpBreakRate(int num)
        {
            _breakRate += num;
        }

        /// <summary>
        /// 0 gives null ("no relation"); an id missing from RoleIndex gives an unregistered
        /// placeholder named "已故" with empty lists.
        /// </summary>
        public Role GetRelationById(int id)
        {
            if (id != 0)
            {
                if (GlobalData.Instance.RoleIndex.TryGetValue(id, out var r))
                    return r;

                return new Role { Name = "已故" };
            }

            return null;
        }

        /// <summary>
        /// Renders null as "无".
        /// </summary>
        public string GetNameByRole(Role r)
        {
            return r != null ? r.Name : "无";
        }

        /// <summary>
        /// Each parent independently has a 33% chance to pass one random feature. Features with ids
        /// above 5000 pass only from month 1200 on.
        /// </summary>
        public void ExtendFeatures(Role r1, Role r2)
        {
            var roll = Random.Range(0f, 1f);
            var inheritRate = 0.33f;
            var month = GlobalData.Instance.CommonInt["month"];
            if (roll < inheritRate)
            {
                var feature1 = r1.FeatureIds[Random.Range(0, r1.FeatureIds.Count)];
                if (month >= 1200 || feature1 <= 5000)
                {
                    // Inherited features go to the front, so trimming to MaxFeatureCount drops the
                    // role's own features first.
                    if (!FeatureIds.Contains(feature1))
                        FeatureIds.Insert(0, feature1);
                }
            }

            if (Random.Range(0f, 1f) < inheritRate)
            {
                var feature2 = r2.FeatureIds[Random.Range(0, r2.FeatureIds.Count)];
                if (month >= 1200 || feature2 <= 5000)
                {
                    if (!FeatureIds.Contains(feature2))
                        FeatureIds.Insert(0, feature2);
                }
            }


            if (FeatureIds.Count > MaxFeatureCount)
                FeatureIds.RemoveRange(MaxFeatureCount,
                    FeatureIds.Count - MaxFeatureCount);
        }

        public void AssignTo(int mpId)
        {
            if (mpId == _menPaiId)
            {
                return;
            }

            IsPlayer();
        }
        
        /// <summary>
        /// Values outside -4..4 keep the default white label.
        /// </summary>
        public string RenderQiYun()
        {
            var str = "<color=white>普通</color>";
            switch (QiYun)
            {
                case -4:
                    str = "<color=#6311A4>☠天谴☠</color>";
                    break;
                case -3:
                    str = "<color=#791B4F>大凶</color>";
                    break;
                case -2:
                    str = "<color=#7B7B7B>极差</color>";
                    break;
                    
                case -1:
                    str = "<color=#7B7B7B>差</color>";
                    break;
                case 0:
                    str = "<color=#FFFFFF>普通</color>";
                    break;
                case 1:
                    str = "<color=#00FF00>佳</color>";
                    break;
                case 2:
                    str = "<color=#1E90FF>极佳</color>";
                    break;
                case 3:
                    str = "<color=#FFFF00>鸿运</color>";
                    break;
                case 4:
                    str = "<color=#00FFFF>✦天命✦</color>";
                    break;
            }

            return str;
        }

        /// <summary>
        /// LingGen stores element names as strings, so this matches the enum name exactly.
        /// </summary>
        public bool ContainsLingGen(SkillElement se)
        {
            return LingGen.Contains(se.ToString());
        }

        /// <summary>
        /// Collects skills of father, mother and master, removes duplicates and known skills, and
        /// drops ids above 6000; placeholders for dead relatives contribute nothing.
        /// </summary>
        public List<int> GetCanLearnSkillIds()
        {
            var father = GetRelationById(Father);
            var mother = GetRelationById(Mother);
            var master = GetRelationById(Master);
            var list = new List<int>();
            if (father != null) list.AddRange(father.SkillIds);
            if (mother != null) list.AddRange(mother.SkillIds);
            if (master != null) list.AddRange(master.SkillIds);
            list = list.Distinct().ToList();
            list.RemoveAll(x => SkillIds.Contains(x));
            list.RemoveAll(x => x > 6000);
            return list;
        }

        /// <summary>
        /// Every check runs, and each failure overwrites the message, so the result reports the
        /// last failing check in this order: own sect, no sect, Loyalty below -50, sect Surrender
        /// below 70.
        /// </summary>
        public (bool, string) CheckCanIn()
        {
            bool res = true;
            string str = "";
            if (IsPlayer())
            {
                res = false;
                str = "自己门派的不能招募";
            }

            if (!GlobalData.Instance.MenPaiDic.ContainsKey(_menPaiId))
            {
                res = false;
                str = "无门无派不能招募";
            }

            if (Loyalty < -50)
            {
                res = false;
                str = "关系太低无法招募";
            }

            if (GlobalData.Instance.MenPaiDic.TryGetValue(_menPaiId, out var menPai) &&
                menPai.Surrender < 70)
            {
                res = false;
                str = "门派臣服度太低,无法招募";
            }

            return (res, str);
        }
    }
}
