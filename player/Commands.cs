// The player's commands: wait, key, touch, click, screen (see README).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Musync.Player
{
    /// <summary>
    /// Each command steps time only through Engine.Frame, so input set here is seen by the scene in
    /// the frames these methods step.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Converts the seconds given to wait and touch into frame counts.
        /// </summary>
        const int FramesPerSecond = 60;

        public static void Run(string line)
        {
            // Splitting on spaces and tabs with empty entries dropped makes runs of whitespace act
            // as one separator.
            var a = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // A blank line, or one whose first token starts with #, does nothing.
            if (a.Length == 0 || a[0].StartsWith("#")) return;
            switch (a[0])
            {
                // wait 0.5 gives round(0.5 * 60) = 30 frames, stepped one by one; wait 0 steps
                // none.
                case "wait": Frames(Frames(a[1])); break;
                // The key is pressed before the frame is stepped, so the scene reads it in that
                // frame.
                case "key": UnityEngine.Input.Press(a[1]); Engine.Frame(); break;
                case "touch":
                    float x = Number(a[1]), y = Number(a[2]);
                    // Without a seconds value the hold is one frame; the end point is used only
                    // when both x2 and y2 are given, otherwise the finger ends where it started.
                    Touch(x, y, a.Length > 3 ? Frames(a[3]) : 1, a.Length > 5 ? Number(a[4]) : x, a.Length > 5 ? Number(a[5]) : y);
                    break;
                // Every token after the target is joined back with single spaces into one
                // argument.
                case "click": Click(a[1], a.Length > 2 ? string.Join(" ", a.Skip(2)) : null); break;
                case "screen": Console.Write(Screen()); break;
                default: Console.WriteLine("unknown command: " + line); break;
            }
        }

        static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
        /// <summary>
        /// Rounds to the nearest frame: 0.1 s gives 6 frames, 0.01 s gives 0.6, which rounds to 1.
        /// </summary>
        static int Frames(string seconds) { return (int)Math.Round(Number(seconds) * FramesPerSecond); }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.Frame();
        }

        /// <summary>A finger down at (x, y), held for the given frames while it moves to (x2, y2), then lifted.</summary>
        public static void Touch(float x, float y, int frames, float x2, float y2)
        {
            // A count of zero or below still gives one frame of contact.
            frames = Math.Max(1, frames);
            for (int i = 0; i < frames; i++)
            {
                // t runs from 0 on the first frame to 1 on the last; with 3 frames it is 0, 0.5,
                // 1. With one frame t is 1, so the press begins at (x2, y2).
                float t = frames > 1 ? (float)i / (frames - 1) : 1;
                var phase = i == 0 ? TouchPhase.Began : x2 != x || y2 != y ? TouchPhase.Moved : TouchPhase.Stationary;
                UnityEngine.Input.SetTouch(new UnityEngine.Touch { position = new Vector2(x + (x2 - x) * t, y + (y2 - y) * t), phase = phase });
                Engine.Frame();
            }
            // The lift is a frame of its own after the hold, so a touch of n frames steps n + 1
            // frames in all.
            UnityEngine.Input.SetTouch(new UnityEngine.Touch { position = new Vector2(x2, y2), phase = TouchPhase.Ended });
            Engine.Frame();
        }

        /// <summary>What a UI button or native callback wired to Class.Method does.</summary>
        public static void Click(string target, string arg)
        {
            // The split is at the last dot, so A.B.C looks for a type or object named A.B and a
            // member C.
            int dot = target.LastIndexOf('.');
            string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
            int argCount = arg == null ? 0 : 1;
            // Class: a component type, or else a shown object by name (one button of several alike); Method: or a property
            var named = GameObject.Find(typeName);
            // Components of active objects sort first and FirstOrDefault takes the earliest match,
            // so an active instance wins over an inactive one. A property is reached through its
            // set_ accessor, and only members with 0 parameters (no argument) or 1 (one argument)
            // qualify.
            var found = (from c in Engine.Objects.SelectMany(o => o.GetComponents<Component>()).OrderByDescending(c => c.gameObject.activeInHierarchy)
                         where c.GetType().Name == typeName || named != null && c.gameObject == named
                         from m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                         where (m.Name == methodName || m.Name == "set_" + methodName) && m.GetParameters().Length == argCount
                         select new { c, m }).FirstOrDefault();
            if (found == null) { Console.WriteLine("click: no " + target + " with " + argCount + " argument(s) in the scene"); return; }
            var args = argCount == 0 ? new object[0] : new[] { Convert(arg, found.m.GetParameters()[0].ParameterType) };
            Console.WriteLine("[click] " + target + (arg == null ? "" : " " + arg));
            // An exception thrown by the called member arrives wrapped; logging its inner
            // exception keeps the command loop going.
            try { found.m.Invoke(found.c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static object Convert(string arg, Type type)
        {
            // Enum values are parsed by member name.
            if (type.IsEnum) return Enum.Parse(type, arg);
            // A Component parameter gets that component on the object the argument names, or null
            // when no object has that name.
            if (typeof(Component).IsAssignableFrom(type)) return GameObject.Find(arg)?.GetComponent(type);
            // The invariant culture makes 1.5 parse the same under any system locale.
            return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
        }

        /// <summary>What a person would see: the scene, every active Text, every shown sprite and animator state.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder("scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "\n");
            // Objects under an inactive parent are not active in the hierarchy and are left out;
            // one object can add several lines, one per matching component.
            foreach (var go in Engine.Objects.Where(o => o.activeInHierarchy))
                foreach (var c in go.GetComponents<Component>())
                {
                    // Only UI graphics are filtered by canvas; sprite renderers and animators are
                    // not Graphic.
                    if (c is Graphic && !OnCanvas(go)) continue;
                    // Newlines inside a Text are written as \n so each entry stays on one line;
                    // empty texts are skipped.
                    if (c is Text text && text.enabled && text.text != "") sb.Append("  ").Append(go.name).Append(": \"").Append(text.text.Replace("\n", "\\n")).Append("\"\n");
                    else if (c is SpriteRenderer sr && sr.enabled && sr.sprite) sb.Append("  ").Append(go.name).Append(": ").Append(sr.sprite.name).Append('\n');
                    else if (c is Image image && image.enabled && image.sprite) sb.Append("  ").Append(go.name).Append(": ").Append(image.sprite.name).Append('\n');
                    else if (c is Animator animator && animator.enabled && animator.state != "") sb.Append("  ").Append(go.name).Append(": ").Append(animator.state).Append('\n');
                }
            return sb.ToString();
        }

        /// <summary>UI shows only while no canvas above it is disabled.</summary>
        static bool OnCanvas(GameObject go)
        {
            // The walk starts at the object itself, so a disabled Canvas on it counts too; an
            // object with no canvas above it counts as shown.
            for (var t = go.transform; t != null; t = t.parent)
                if (t.GetComponent<Canvas>() is Canvas canvas && !canvas.enabled) return false;
            return true;
        }
    }
}
