// The start: builds the scene, then reads commands from standard input, one a line, and prints what
// the screen shows. Commands.Run executes one line (then runs one frame) and returns the printed text,
// so tests drive the game as a player does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Script.UI.Scene;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Program
    {
        /// <summary>
        /// Builds the scene and runs one frame before the first command is read. Each later input
        /// line then costs at most one command plus one frame.
        /// </summary>
        public static void Main()
        {
            // UTF-8 output keeps the game's non-ASCII texts intact in the printed transcript.
            Console.OutputEncoding = Encoding.UTF8;
            Scene.Build();
            for (string line; (line = Console.ReadLine()) != null;)
            {
                // Blank lines are skipped without an echo and without running a frame.
                if ((line = line.Trim()) == "") continue;
                // Echoing each command makes the output read as a transcript, with every result
                // following its command.
                Console.WriteLine("> " + line);
                // quit leaves before Run, so no further frame runs.
                if (line == "quit") break;
                Console.Write(Commands.Run(line));
            }
        }
    }

    public static class Commands
    {
        const string Usage = "commands: show [path] | call <path> <Method> [args] | click <path> | type <path> <text> | toggle <path> | wait <months> | quit";
        /// <summary>
        /// The last toast and dialog texts seen. Run prints a text only when it differs from the
        /// one stored here.
        /// </summary>
        static string _toast, _tips;
        /// <summary>
        /// The scene root these texts belong to. It lets Run notice a rebuilt scene.
        /// </summary>
        static GameObject _root;

        // Runs one command line and one frame; returns the command's result, the console output meanwhile,
        // the top-level panels opened or closed, and the toast or dialog text when newly shown.
        public static string Run(string line)
        {
            // After Scene.Build replaces the root, the stored texts are cleared. The first toast
            // or dialog of the new scene is then always reported.
            if (_root != Scene.Root) (_root, _toast, _tips) = (Scene.Root, null, null);
            var output = new StringWriter();
            // The real console is restored in the finally block, even when the command or the
            // frame throws.
            var console = Console.Out;
            // Visible panels are taken before the command so that the panels opened and closed by
            // it, and by its frame, can be listed afterwards.
            var before = Visible();
            Console.SetOut(output);
            try
            {
                try
                {
                    // A null or empty result adds nothing to the output.
                    if (Execute(line) is { Length: > 0 } result) output.WriteLine(result);
                }
                catch (Exception e)
                {
                    while (e is TargetInvocationException { InnerException: { } inner }) e = inner;
                    // The loop above has already unwrapped the exception out of
                    // TargetInvocationException, so the game's own exception is named. Only the
                    // first stack line is kept.
                    output.WriteLine($"error: {e.GetType().Name}: {e.Message} {e.StackTrace?.Split('\n')[0].Trim()}");
                }
                // The frame runs even after an error, so every command advances the game by
                // exactly one frame.
                Scene.Step();
            }
            finally { Console.SetOut(console); }
            var now = Visible();
            if (now.Except(before).Any()) output.WriteLine("opened: " + string.Join(", ", now.Except(before)));
            if (before.Except(now).Any()) output.WriteLine("closed: " + string.Join(", ", before.Except(now)));
            // Texts gives null while the panel is hidden, and that null is stored. Hiding a toast
            // and showing the same text again therefore prints it a second time.
            if (Texts("Tips/Toast") is var toast && toast != null && toast != _toast) output.WriteLine("toast: " + toast);
            if (Texts("Tips/Panel") is var tips && tips != null && tips != _tips) output.WriteLine("tips: " + tips);
            (_toast, _tips) = (toast, tips);
            return output.ToString();
        }

        static string Execute(string line)
        {
            // A token is a double-quoted run or a run of non-space characters. call Tips Show "a
            // b" splits into four tokens, and the quotes are trimmed later.
            var words = Regex.Matches(line, "\"[^\"]*\"|\\S+").ToList();
            // A missing argument throws with the usage text, which Run prints as an error.
            string Arg(int i) => i < words.Count ? words[i].Value.Trim('"') : throw new ArgumentException(Usage);
            switch (Arg(0))
            {
                case "show":
                    // With no path, lists the active top-level panels together with the game
                    // scripts on each.
                    return words.Count > 1 ? Show(Arg(1)) : string.Join("\n", Scene.Children(Scene.Root).Where(c => c.activeSelf).Select(c => c.name + Scripts(c)));
                case "call":
                    var r = Invoke(Target(Arg(1)), Arg(2), words.Skip(3).Select(w => w.Value.Trim('"')).ToArray());
                    return r == null ? null : "= " + Format(r);
                case "click":
                    var button = Get<Button>(Arg(1));
                    // A disabled button is reported and not clicked.
                    if (!button.interactable) return Arg(1) + " is not interactable";
                    button.onClick.Invoke();
                    return null;
                case "type":
                    var field = Get<InputField>(Arg(1));
                    // The text is taken raw from the third token's position, so inner spaces
                    // survive: type X my name sets "my name". With no text, the field is emptied.
                    // onEndEdit then fires as if the player had finished editing.
                    field.text = words.Count > 2 ? line.Substring(words[2].Index).Trim().Trim('"') : "";
                    field.onEndEdit.Invoke(field.text);
                    return null;
                case "toggle":
                    var toggle = Get<Toggle>(Arg(1));
                    // A toggle in a group always turns on, as clicking a radio option does. A
                    // toggle without a group flips.
                    toggle.isOn = toggle.group != null || !toggle.isOn;
                    return $"{Arg(1)}: {(toggle.isOn ? "on" : "off")}";
                case "wait":
                    // A non-numeric count makes int.Parse throw, and Run reports that as an error.
                    int months = int.Parse(Arg(1)), passed = Scene.WaitMonths(months);
                    // Fewer months than requested means WaitMonths hit its frame cap because the
                    // clock stopped.
                    return $"month {Scene.Month}" + (passed < months ? $" (the clock stopped after {passed} months)" : "");
                default:
                    throw new ArgumentException(Usage);
            }
        }

        // A path's object, or a singleton class name (GlobalSave, GlobalData, GlobalUI...) for its instance.
        static object Target(string path)
        {
            // A scene path takes precedence over a singleton class of the same name.
            if (Scene.Find(path) is { } go) return go;
            // Only types whose direct base class is a constructed Singleton<> match. Deeper
            // subclasses are not found.
            var type = typeof(Main).Assembly.GetTypes().FirstOrDefault(t => t.Name == path && t.BaseType is { IsGenericType: true } b
                && b.GetGenericTypeDefinition() == typeof(Singleton<>));
            return type?.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null)
                ?? throw new ArgumentException("no object or singleton " + path);
        }

        static T Get<T>(string path)
        {
            var go = Scene.Find(path) ?? throw new ArgumentException("no object " + path);
            // Hidden objects are refused, as a player could not reach them.
            if (!go.activeInHierarchy) throw new InvalidOperationException(path + " is hidden");
            return go.GetComponent<T>() ?? throw new ArgumentException($"{path} has no {typeof(T).Name}");
        }

        // Calls a public method as a button binding does: on an object, the first component (else the
        // GameObject itself, e.g. SetActive) with a method of that name taking the args; missing args take
        // their defaults. Args convert to numbers, bools, strings, enum names, or null.
        public static object Invoke(object target, string method, string[] args)
        {
            // Components other than Transform are tried first, in their component order, and the
            // GameObject itself is tried last.
            var targets = target is GameObject go ? go.GetComponents<Component>().Where(c => c is not Transform).Append<object>(go) : new[] { target };
            foreach (var t in targets)
                foreach (var m in t.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == method).OrderBy(m => m.GetParameters().Length))
                {
                    // For each target, same-named overloads are tried from fewest parameters up.
                    // The first one whose arguments all convert is invoked.
                    var ps = m.GetParameters();
                    // An overload with fewer parameters than the given arguments is skipped.
                    if (ps.Length < args.Length) continue;
                    var values = new object[ps.Length];
                    bool ok = true;
                    // A missing trailing argument passes Type.Missing when the parameter has a
                    // default, which reflection replaces with that default. Otherwise it passes
                    // zero for value types and null for other types.
                    for (int i = 0; i < ps.Length && ok; i++)
                        if (i < args.Length) ok = TryConvert(args[i], ps[i].ParameterType, out values[i]);
                        else values[i] = ps[i].HasDefaultValue ? Type.Missing : ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
                    if (ok) return m.Invoke(t, values);
                }
            // Reached when no target has an overload that accepts the arguments.
            throw new MissingMethodException($"no public {method} taking {args.Length} such args on {target}");
        }

        static bool TryConvert(string s, Type type, out object value)
        {
            value = null;
            // A string parameter takes the word as is, even the word null.
            if (type == typeof(string)) { value = s; return true; }
            // The word null converts only for reference types.
            if (s == "null") return !type.IsValueType;
            try
            {
                // Enum parameters accept member names. A name that does not parse fails this
                // overload.
                if (type.IsEnum) return Enum.TryParse(type, s, out value);
                // Primitives parse with the invariant culture, so 1.5 reads as one and a half
                // under any locale. Non-primitive, non-enum types always fail.
                if (type.IsPrimitive) { value = Convert.ChangeType(s, type, CultureInfo.InvariantCulture); return true; }
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            return false;
        }

        /// <summary>
        /// Strings and non-collections print through ToString. Any other collection prints as [a,
        /// b].
        /// </summary>
        static string Format(object v) => v is string || v is not System.Collections.IEnumerable e ? v.ToString()
            : "[" + string.Join(", ", e.Cast<object>()) + "]";

        static string Show(string path)
        {
            var go = Scene.Find(path) ?? throw new ArgumentException("no object " + path);
            // A hidden object is reported without its children.
            if (!go.activeInHierarchy) return path + " (hidden)";
            var sb = new StringBuilder();
            void Line(GameObject o, int depth)
            {
                var d = Describe(o);
                // Indents two spaces per level and appends the description only when it is
                // non-empty. Only active children are descended into.
                sb.Append(' ', depth * 2).Append(o.name).Append(d == "" ? "" : ": " + d).Append('\n');
                foreach (var c in Scene.Children(o).Where(c => c.activeSelf)) Line(c, depth + 1);
            }
            Line(go, 0);
            // TrimEnd drops the final newline.
            return sb.ToString().TrimEnd();
        }

        // What an object shows: texts, input, toggle, slider, dropdown, image sprite, button state, and the game's scripts on it.
        public static string Describe(GameObject go) => (Scripts(go) + " " + string.Join("  ", go.GetComponents<Component>().Select(c => c switch
        {
            Text t => Quote(t.text),
            TextMesh t => Quote(t.text),
            InputField f => "input " + Quote(f.text),
            Toggle t => t.isOn ? "[x]" : "[ ]",
            Slider s => "slider " + s.value.ToString("0.##", CultureInfo.InvariantCulture),
            Dropdown d => "dropdown " + (d.value < d.options.Count ? d.options[d.value].text : d.value.ToString()),
            Image { sprite: { } sp } => "image " + sp.name,
            Button b => b.interactable ? "button" : "button (disabled)",
            _ => null,
        }).Where(s => s != null))).Trim();

        /// <summary>
        /// Lists only scripts from the game's own assembly (the one holding Main), so UI and engine
        /// components are left out.
        /// </summary>
        static string Scripts(GameObject go) => string.Concat(go.GetComponents<MonoBehaviour>()
            .Where(b => b.GetType().Assembly == typeof(Main).Assembly).Select(b => " (" + b.GetType().Name + ")"));

        /// <summary>
        /// Strips color, size, b and i tags and writes newlines as \n, so
        /// "&lt;b&gt;Hi&lt;/b&gt;\nX" becomes Hi\nX on one output line.
        /// </summary>
        public static string Clean(string text) => Regex.Replace(text ?? "", @"</?(color|size|b|i)(=[^>]*)?>", "").Replace("\n", "\\n");

        static string Quote(string text) => "\"" + Clean(text) + "\"";

        /// <summary>
        /// Names of the active top-level panels. It is empty while there is no root.
        /// </summary>
        static HashSet<string> Visible() => Scene.Root == null ? new() : Scene.Children(Scene.Root).Where(c => c.activeSelf).Select(c => c.name).ToHashSet();

        // The texts and inputs shown under path (not the labels that only name their button), or null while it is hidden.
        static string Texts(string path) => Scene.Find(path) is { activeInHierarchy: true } go
            ? string.Join(" | ", go.GetComponentsInChildren<Component>()
                .Select(c => c switch { Text t when t.text != t.transform.parent?.name => t.text, InputField f => f.text, _ => "" })
                .Select(Clean).Where(s => s != ""))
            : null;
    }
}
