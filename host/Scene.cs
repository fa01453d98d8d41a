// The scene the game's Unity project would hold, built in code on the engine stand-in: under one root
// "Canvas", every panel with its script, the children the scripts find by path, the inspector fields
// wired, the list cell prefabs (under the inactive "Prefabs") and the buttons bound as a scene binds
// them. Build() makes it with the root inactive, wires it, then activates it and runs one frame, so
// Main.Awake runs first and every Start after all Awakes. Pop-up panels start hidden; the main log
// and the event list show; Main.Awake decides NewGame's visibility.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using EnhancedUI.EnhancedScroller;
using Script.Battle;
using Script.Common;
using Script.Global;
using Script.Scene.Scroller;
using Script.UI;
using Script.UI.Scene;
using Script.UI.Scroller.CellViews;
using Script.UI.Scroller.Controller;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static class Scene
    {
        public const float DeltaTime = 0.1f;
        public static GameObject Root { get; private set; }

        // Component names usable in a child spec "path/to/child:Comp,Comp=Method arg".
        static readonly Type[] Known = { typeof(Text), typeof(Image), typeof(Button), typeof(Slider), typeof(Toggle),
            typeof(ToggleGroup), typeof(InputField), typeof(TextMesh), typeof(SpriteRenderer), typeof(Tile), typeof(Map), typeof(MapInfo) };

        // Buttons held in inspector fields, bound to the method a scene binds them to.
        static readonly Dictionary<string, string> Binds = new()
        {
            ["EquipUI.btnGive"] = "Give", ["EquipUI.btnTake"] = "Take", ["EquipUI.btnUpgrade"] = "Upgrade",
            ["EquipUI.btnUse"] = "UseItem", ["EquipUI.btnSell"] = "Sell", ["EventController.btnQuit"] = "Hide",
            ["RoleDetail.btnQuit"] = "ForceQuit", ["Relation.btnRole1"] = "SelectRole 1", ["Relation.btnRole2"] = "SelectRole 2",
            ["LogCellView.btnCheck"] = "BtnCheckOnclick", ["MemberCellView.btnSelect"] = "BtnOnClick",
            ["MenPaiCellView.btnTuXi"] = "TuXi", ["MenPaiCellView.btnLueDuo"] = "LueDuo", ["MenPaiCellView.btnTiaoZhan"] = "Challenge",
            ["MenPaiCellView.btnZengYu"] = "ZengYu", ["MenPaiCellView.btnChoose"] = "BtnChooseOnClick",
        };

        public static GameObject Build()
        {
            foreach (var old in Engine.Roots.ToList()) Destroy(old);
            var root = Root = new GameObject("Canvas", typeof(RectTransform));
            root.SetActive(false);

            // Cell prefabs: a row is "<prefab name><index>" under its scroller (the row's Button runs its main action).
            var pre = Add(root, "Prefabs");
            pre.SetActive(false);
            var log = Cell<LogCellView>(pre, "Log", null, "textLog:Text");
            log.textRectTransform = (RectTransform)log.transform.Find("textLog");
            var evt = Cell<EventCellView>(pre, "Event", "Onclick");
            var daily = Cell<DailyCellView>(pre, "Daily", "Onclick");
            var item = Cell<ItemCellView>(pre, "Item", "ShowItem");
            var learn = Cell<LearnSkillCellView>(pre, "LearnSkill", "Onclick");
            var queue = Cell<LianQiCellView>(pre, "Queue", null, "BtnCancel:Button=Cancel");
            var tuZhi = Cell<TuZhiCellView>(pre, "TuZhi", "ShowItem", "BtnAdd:Button=AddToList");
            var goods = Cell<MarketCellView>(pre, "Goods", "ShowItem", "BtnBuy:Button=Buy");
            var member = Cell<MemberCellView>(pre, "Member", "ShowRoleDetail");
            var menPai = Cell<MenPaiCellView>(pre, "MenPai", "ShowMember");
            var fight = Cell<MutiBattleCellView>(pre, "Fight", "ShowBattleLog");

            Add(root, "Ad", typeof(Example));
            Rows<LogScrollerController>(root, "Log", log);
            Rows<EventScrollerController>(root, "EventList", evt);
            var ng = Panel<NewGame>(root, "NewGame", "textFieldName:InputField", "toggleGroup:ToggleGroup", "toggleGroup/T1:Toggle", "toggleGroup/T2:Toggle");
            foreach (var t in ng.GetComponentsInChildren<Toggle>(true)) t.group = ng.GetComponentInChildren<ToggleGroup>(true);
            Rows<DailyScrollerController>(Panel<DailyScrollerController>(root, "Daily").gameObject, "Scroller", daily);
            var sh = Panel<StoreHouse>(root, "StoreHouse", "BtnGroup/Btn0..2:Button=ShowListByInt #", "BtnGroup/Btn13:Button=ShowListByInt 13",
                "BtnGroup/Btn20:Button=ShowListByInt 20", "BtnGroup/Btn33:Button=ShowListByInt 33", "panelBatchSell/sliderRarity:Slider",
                "panelBatchSell/textSellRarity:Text", "panelBatchSell/Btn0..2:Button=BatchSell #");
            sh.scrollerController = Rows<StoreHouseScrollerController>(sh.gameObject, "Scroller", item);
            Path(sh.gameObject, "panelBatchSell").SetActive(false);
            var ml = Panel<MemberList>(root, "MemberList");
            ml.scrollerController = Rows<MemberScrollerController>(ml.gameObject, "Scroller", member);
            var mpl = Panel<MenPaiList>(root, "MenPaiList");
            mpl.scrollerController = Rows<MenPaiScrollerController>(mpl.gameObject, "Scroller", menPai);
            var mbl = Panel<MutiBattleList>(root, "MutiBattleList");
            mbl.scrollerController = Rows<MutiBattleScrollerController>(mbl.gameObject, "Scroller", fight);
            Panel<EventController>(root, "Event", "btn1..5/Image");

            // BattleSystem sits under the panel it shows (Fight and ShowLog activate transform.parent).
            var battle = Add(root, "Battle");
            battle.SetActive(false);
            var bs = Add<BattleSystem>(battle, "BattleSystem");
            foreach (var (side, n) in new[] { ("playerGo", 1), ("enemyGo", 2) })
                Spec(bs.gameObject, bs, new[] { "TextMemberName:Text", "LvBg/LvText:Text", $"ImgAvatar:Image,Button=ShowRoleInfo {n}", "ImgPet:Image", "ImgPet/Text:Text" }
                    .Concat("Atk Def Cri Hit Eva".Split(' ').Select(a => $"Attr/PanelBaseAttr/Text{a}:Text")).Select(s => side + "/Base/" + s)
                    .Concat(new[] { $"{side}/Skill/PanelFeature/Panel/Feature1..3:Text", $"{side}/Skill/PanelSkill/Panel/Skill1..7:Text" }).ToArray());

            Panel<EquipUI>(root, "Equip");
            var rd = Panel<RoleDetail>(root, "RoleDetail", "texing1..3:Image,Button", "skill1..7/TextName:Text",
                "skill1..7/Image/TextElement:Text", "skill1..7:Image,Button=ShowSkill #", "PannelSkill");
            rd.skillLearnScrollerController = Rows<SkillLearnScrollerController>(Path(rd.gameObject, "PannelSkill"), "Scroller", learn);
            Path(rd.gameObject, "PannelSkill").SetActive(false);
            // The map starts when the world panel first opens (Map.Start reads GlobalData.Maps); its first child is the tile.
            Panel<WorldUI>(root, "World", "Map:Map", "Map/Tile:Tile,SpriteRenderer", "Map/Tile/grade:TextMesh", "Map/Tile/type:TextMesh",
                "MapInfo:MapInfo", "MapInfo/name:Text");
            Panel<DaDianUI>(root, "DaDian", "Btn0..3:Button=UpdateBuilding #");
            foreach (var (name, kind) in new[] { ("LianQi", typeof(LianQi)), ("LianDan", typeof(LianDan)) })
            {
                var go = Add(root, name, kind);
                go.SetActive(false);
                var ui = go.GetComponent<BaseUI>();
                Set(ui, "tuZhiScroller", Rows<TuZhiScrollerController>(Path(go, "panelTuZhi"), "Scroller", tuZhi));
                Set(ui, "lianQiScroller", Rows<LianQiScrollerController>(go, "Queue", queue));
                Path(go, "panelTuZhi").SetActive(false);
            }
            Panel<Relation>(root, "Relation");
            Rows<MarketScrollerController>(Panel<MarketScrollerController>(root, "Market").gameObject, "Scroller", goods);
            Panel<Tips>(root, "Tips", new[] { "Panel/achieve", "Panel/equip", "Panel/alert/des:Text", "Panel/alert/BtnPanel/BtnYes:Button=ClickYes",
                "Panel/alert/BtnPanel/BtnCancel:Button=Hide", "Panel/ChooseAlert/des:Text", "Panel/ChooseAlert/Panel/Btn1..3:Button",
                "Panel/ChooseSkillAlert/des:Text", "Panel/ChooseSkillAlert/Panel/Btn1..7:Button", "Panel/Skill/Panel/title:Text",
                "Panel/Skill/Panel/Des:Text", "Panel/exception:Text,Button=ClickYes", "Panel/input/InputField:InputField",
                "Panel/input/BtnPanel/BtnYes:Button=InputClickYes", "Panel/input/BtnPanel/BtnCancel:Button=Hide",
                "Panel/LongTip/ScrollView/Viewport/Content/TextDes:Text", "Toast/Text:Text" }
                .Concat("Element Release Coodown Type Damage Des".Split(' ').Select(a => $"Panel/Skill/Panel/Attr/{a}:Text")).ToArray());

            // Main last: its Start (which reloads the lists of a continued game) then runs after the lists' Starts.
            var main = Add<Main>(root, "Main");
            var all = root.GetComponentsInChildren<Component>(true);
            foreach (var f in typeof(Main).GetFields(BindingFlags.Public | BindingFlags.Instance))
                f.SetValue(main, all.FirstOrDefault(f.FieldType.IsInstanceOfType));
            Wire(root);

            Options(rd.DDBattle, typeof(WorkBattleType), rd.ChangeBattleWork);
            Options(rd.DDProduce, typeof(WorkProductionType), rd.ChangeProduceWork);
            sh.sliderRarity.onValueChanged.AddListener(_ => sh.OnSliderChange());
            sh.sliderRarity.maxValue = 5;
            sh.sliderRarity.minValue = 1;

            root.SetActive(true);
            Step();
            return root;
        }

        // Unity destroys the old scene's objects: they are disabled and leave the engine's root list
        // (the stand-in has no Destroy; Engine.Roots is that list).
        public static void Destroy(GameObject go)
        {
            go.SetActive(false);
            if (go.transform.parent != null) go.transform.SetParent(null, false);
            if (Engine.Roots is ICollection<GameObject> roots) roots.Remove(go);
            if (go == Root) Root = null;
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Engine.Step(DeltaTime);
        }

        public static int Month => GlobalData.Instance.CommonInt is { } c && c.TryGetValue("month", out var m) ? m : 0;

        // Runs frames until the clock has advanced `months` (at most a bounded number of frames, so a
        // stopped clock cannot hang); returns the months that passed.
        public static int WaitMonths(int months)
        {
            int start = Month, cap = (int)(months * (GlobalData.Instance.MonthTime / DeltaTime + 2)) + 10;
            for (int f = 0; f < cap && Month - start < months; f++) Engine.Step(DeltaTime);
            return Month - start;
        }

        // Finds an object by a path from the root ("MemberList/Scroller/Member0", a leading "Canvas/" is
        // allowed); "name[i]" picks the i-th child of that name. Null when absent.
        public static GameObject Find(string path)
        {
            var t = Root?.transform;
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts.SkipWhile((p, i) => i == 0 && p == Root?.name))
            {
                if (t == null) return null;
                var m = Regex.Match(part, @"^(.*)\[(\d+)\]$");
                var (name, index) = m.Success ? (m.Groups[1].Value, int.Parse(m.Groups[2].Value)) : (part, 0);
                t = Children(t.gameObject).Where(c => c.name == name).ElementAtOrDefault(index)?.transform;
            }
            return t?.gameObject;
        }

        public static T Get<T>(string path) => Find(path) is { } go ? go.GetComponent<T>() : default;

        public static IEnumerable<GameObject> Children(GameObject go) =>
            Enumerable.Range(0, go.transform.childCount).Select(i => go.transform.GetChild(i).gameObject);

        static GameObject Add(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false); // under the inactive root: no Awake yet
            foreach (var c in components) go.AddComponent(c);
            return go;
        }

        static T Add<T>(GameObject parent, string name) where T : Component => Add(parent, name, typeof(T)).GetComponent<T>();

        static T Panel<T>(GameObject root, string name, params string[] specs) where T : Component
        {
            var panel = Add<T>(root, name);
            panel.gameObject.SetActive(false);
            Spec(panel.gameObject, panel, specs);
            return panel;
        }

        static T Cell<T>(GameObject prefabs, string name, string click, params string[] specs) where T : BaseCellView
        {
            var cell = Add<T>(prefabs, name);
            if (click != null) Bind(cell.gameObject.AddComponent<Button>(), cell, click);
            Spec(cell.gameObject, cell, specs);
            return cell;
        }

        // A list: the controller (unless `at` is the controller itself) and its EnhancedScroller on child `name`.
        static T Rows<T>(GameObject at, string name, BaseCellView prefab) where T : MonoBehaviour
        {
            var scroller = Add<EnhancedScroller>(at, name);
            var ctl = at.GetComponent<T>() ?? scroller.gameObject.AddComponent<T>();
            Set(ctl, "myScroller", scroller);
            Set(ctl, "cellViewPrefab", prefab);
            return ctl;
        }

        static void Set(object target, string field, object value) => target.GetType().GetField(field).SetValue(target, value);

        // Finds or makes each object along a slash-separated path.
        static GameObject Path(GameObject at, string path)
        {
            foreach (var name in path.Split('/'))
                at = at.transform.Find(name)?.gameObject ?? Add(at, name);
            return at;
        }

        // Child specs "a/b:Comp,Comp=Method arg"; "x1..3" makes x1, x2, x3 and "#" in the binding counts 0, 1, 2.
        static void Spec(GameObject at, Component target, params string[] specs)
        {
            foreach (var spec in specs.SelectMany(Expand))
            {
                var (path, comps) = (spec.Split(':')[0], spec.Contains(':') ? spec.Split(':')[1] : "");
                var go = Path(at, path);
                foreach (var name in comps.Split('=')[0].Split(',', StringSplitOptions.RemoveEmptyEntries))
                    if (!go.GetComponents<Component>().Any(c => c.GetType().Name == name)) go.AddComponent(Known.First(k => k.Name == name));
                if (go.GetComponent<Button>() is { } b && Label(b) && comps.Contains('=')) Bind(b, target, comps.Split('=')[1]);
            }
        }

        static IEnumerable<string> Expand(string spec)
        {
            var m = Regex.Match(spec, @"(\d+)\.\.(\d+)");
            if (!m.Success) return new[] { spec };
            int a = int.Parse(m.Groups[1].Value), b = int.Parse(m.Groups[2].Value);
            return Enumerable.Range(a, b - a + 1).SelectMany(i => Expand(spec.Remove(m.Index, m.Length).Insert(m.Index, i.ToString()).Replace("#", (i - a).ToString())));
        }

        // A button's label (scripts set it through GetComponentInChildren<Text>); it reads the button's name.
        static bool Label(Button b)
        {
            if (b.GetComponentInChildren<Text>(true) == null) Add<Text>(b.gameObject, "Text").text = b.name;
            return true;
        }

        // A no-argument method is bound as a persistent listener (cloned prefabs rebind it to the clone).
        static void Bind(Button b, object target, string call)
        {
            var words = call.Split(' ');
            var m = target.GetType().GetMethod(words[0], Type.EmptyTypes);
            if (words.Length == 1 && m != null && Delegate.CreateDelegate(typeof(UnityAction), target, m, false) is UnityAction a)
                b.onClick.AddListener(a);
            else
                b.onClick.AddListener(() => Commands.Invoke(target, words[0], words[1..]));
        }

        // Inspector fields the explicit wiring left unset: a child (anywhere below) named after the field,
        // else a new child with the field's UI component. Fields of other script types must be wired above.
        static void Wire(GameObject root)
        {
            foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(true).Where(b => b.GetType().Assembly == typeof(Main).Assembly))
                foreach (var f in mb.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    var t = f.FieldType;
                    if (f.GetValue(mb) != null || t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t)) continue;
                    var go = Descendants(mb.gameObject).FirstOrDefault(d => d.name == f.Name);
                    if (go == null && (t == typeof(GameObject) || t.Namespace == typeof(Text).Namespace || t == typeof(Transform)))
                        go = Add(mb.gameObject, f.Name);
                    if (go == null) { Console.Error.WriteLine($"Scene: {mb.GetType().Name}.{f.Name} is not wired"); continue; }
                    object v = t == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(t) ? go.transform
                        : go.GetComponents<Component>().FirstOrDefault(t.IsInstanceOfType) ?? go.AddComponent(t);
                    f.SetValue(mb, v);
                    if (v is Button b && Label(b) && Binds.TryGetValue(mb.GetType().Name + "." + f.Name, out var call)) Bind(b, mb, call);
                }
        }

        static IEnumerable<GameObject> Descendants(GameObject go) => Children(go).SelectMany(c => Descendants(c).Prepend(c));

        static void Options(Dropdown d, Type names, UnityAction changed)
        {
            d.options = Enum.GetNames(names).Select(n => new Dropdown.OptionData(n)).ToList();
            d.onValueChanged.AddListener(_ => changed());
        }
    }
}
