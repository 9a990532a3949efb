// The host's commands, one a line: click PATH, type PATH TEXT, select PATH INDEX|VALUE (dropdown, slider), key KEYCODE,
// say TEXT, pick FILE, mouse X Y, wait SECONDS, show [PATH], quit. PATH is the object path from the scene root.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Commands
    {
        /// <summary>Runs one command line between frames and prints what it answers.</summary>
        public static string Run(string line)
        {
            string output = Execute(line);
            if (output.Length > 0) Console.WriteLine(output);
            return output;
        }

        /// <summary>Runs one command line between frames; returns its answer.</summary>
        public static string Execute(string line)
        {
            line = line.Trim();
            // Blank lines and lines starting with '#' answer "" without going to the main thread.
            if (line.Length == 0 || line.StartsWith("#")) return "";
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string output = "";
            // output is read once OnMain returns, so the answer is only there if OnMain runs the
            // action before returning.
            Engine.OnMain(() => output = Execute(verb, rest));
            return output;
        }

        static string Execute(string verb, string rest)
        {
            switch (verb)
            {
                case "wait":
                    // InvariantCulture, so "0.5" parses the same on every machine locale.
                    Engine.RunFor(double.Parse(rest, CultureInfo.InvariantCulture));
                    return "";
                case "quit":
                    Application.Quit();
                    // A bounded wait for HasQuit, at most 5.
                    Engine.RunUntil(() => Engine.HasQuit, 5);
                    return "";
                case "key":
                    // Matching ignores case, so "space" finds KeyCode.Space; an unknown name
                    // throws.
                    Keys.Press(Enum.Parse<KeyCode>(rest, true));
                    return "";
                case "show":
                    return Show(rest);
                case "click":
                    return Click(rest);
                case "type":
                    return Type(rest);
                case "hover":
                    return Hover(rest);
                case "select":
                    return Select(rest);
                case "say":
                    Mic.Say(rest);
                    // The text goes both to the simulated microphone and over DisplayLink.
                    DisplayLink.Send("say " + rest);
                    return "";
                case "mouse":
                    // Needs exactly two numbers separated by single spaces; extra numbers are
                    // ignored.
                    var xy = rest.Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                    Keys.MoveMouse(new Vector3(xy[0], xy[1], 0));
                    return "";
                case "pick":
                    FilePicker.Next = rest;
                    return "";
                case "display":
                    return DisplayLink.Send(rest);
                default:
                    // Verbs not handled here go to Components; a null from it means no handler for
                    // that verb.
                    return Components.Command(verb, rest) ?? "host: unknown command " + verb;
            }
        }

        /// <summary>Finds an object by its path from a scene root (inactive ones too); "Name#2" is the second sibling of that name.</summary>
        public static GameObject Find(string path)
        {
            // Surrounding quotes are dropped; a name containing '/' cannot be addressed.
            var parts = path.Trim().Trim('"').Split('/');
            var level = Roots().Select(g => g.transform);
            Transform found = null;
            foreach (var part in parts)
            {
                // "#n" counts only when it follows a name and n parses as an integer:
                // "Panel/Item#2" is the second child named Item, while "#2" alone or "Item#x" are
                // plain names.
                int hash = part.LastIndexOf('#');
                string name = part;
                int index = 1;
                if (hash > 0 && int.TryParse(part.Substring(hash + 1), out int n)) { name = part.Substring(0, hash); index = n; }
                found = level.Where(t => t.gameObject.name == name).Skip(index - 1).FirstOrDefault();
                if (found == null) return null;
                // The next part is matched only among the direct children of this match.
                level = found.Cast<Transform>();
            }
            return found?.gameObject;
        }

        /// <summary>The root objects of the loaded scenes and of DontDestroyOnLoad.</summary>
        static GameObject[] Roots()
            => Enumerable.Range(0, SceneManager.sceneCount).SelectMany(i => SceneManager.GetSceneAt(i).GetRootGameObjects())
                .Concat(Object.FindObjectsOfType<Transform>(true).Select(t => t.root.gameObject)).Distinct().ToArray();

        /// <summary>Splits "PATH ARG" where PATH may hold spaces: the longest prefix that names an object.</summary>
        static (GameObject target, string argument) Split(string rest)
        {
            // Tries the whole text, then cuts at each space from the right, so "Form/Name Field
            // hello world" finds the object "Form/Name Field" with argument "hello world".
            for (int i = rest.Length; i > 0; i = rest.LastIndexOf(' ', i - 1))
            {
                var go = Find(rest.Substring(0, i));
                if (go != null) return (go, i < rest.Length ? rest.Substring(i + 1) : "");
                if (i == 0) break;
            }
            return (null, rest);
        }

        static string Click(string path)
        {
            var go = Find(path);
            if (go == null) return "host: no object at " + path;
            if (!go.activeInHierarchy) return "host: " + path + " is not active";
            bool clicked = false;
            // A click selects the object first, as the event system does.
            var selectable = go.GetComponent<Selectable>();
            // Selection happens only when the object is interactable and an EventSystem exists.
            if (selectable != null && selectable.IsInteractable() && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(go);
            foreach (var c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    // Button comes before IPointerClickHandler, which Button also implements, so
                    // onClick is invoked directly; a disabled Button matches neither case.
                    case Button b when b.isActiveAndEnabled:
                        if (!b.interactable) return "host: " + path + " is not interactable";
                        b.onClick.Invoke(); clicked = true; break;
                    // Components that are not Behaviours have no enabled flag and always count as
                    // enabled.
                    case IPointerClickHandler h when !(c is Behaviour be) || be.enabled:
                        h.OnPointerClick(new PointerEventData(EventSystem.current)); clicked = true; break;
                }
            }
            return clicked ? "" : "host: nothing to click at " + path;
        }

        /// <summary>
        /// Kept across commands so the next hover sends the exit; Unity's null check skips a
        /// destroyed object.
        /// </summary>
        static GameObject hovered;

        /// <summary>Moves the pointer onto an object: exit for the last one, enter for this one.</summary>
        static string Hover(string path)
        {
            var go = Find(path);
            if (go == null) return "host: no object at " + path;
            var data = new PointerEventData(EventSystem.current);
            if (hovered != null) foreach (var h in hovered.GetComponents<IPointerExitHandler>()) h.OnPointerExit(data);
            hovered = go;
            foreach (var h in go.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(data);
            return "";
        }

        static string Type(string rest)
        {
            var (go, text) = Split(rest);
            var field = go != null ? go.GetComponent<TMP_InputField>() : null;
            if (field == null) return "host: no input field at " + rest;
            // Setting text alone does not end editing, so onEndEdit is raised here with the same
            // text.
            field.text = text;
            field.onEndEdit.Invoke(text);
            return "";
        }

        static string Select(string rest)
        {
            var (go, index) = Split(rest);
            var slider = go != null ? go.GetComponent<Slider>() : null;
            var dropdown = go != null ? go.GetComponent<TMP_Dropdown>() : null;
            if (dropdown == null && slider == null) return "host: no dropdown or slider at " + rest;
            // When an object has both, the slider is the one used.
            if (!(slider ?? (Selectable)dropdown).interactable) return "host: " + rest + " is not interactable";
            // A slider takes a float value; a dropdown takes an integer option index.
            if (slider != null) { slider.value = float.Parse(index, CultureInfo.InvariantCulture); return ""; }
            dropdown.value = int.Parse(index);
            return "";
        }

        /// <summary>The screen: active objects under PATH with their texts and interactable controls.</summary>
        static string Show(string path)
        {
            var sb = new StringBuilder();
            if (path.Length > 0)
            {
                var go = Find(path);
                if (go == null) return "host: no object at " + path;
                Describe(go, 0, sb);
            }
            else
            {
                foreach (var root in Roots()) Describe(root, 0, sb);
            }
            return sb.ToString().TrimEnd();
        }

        static void Describe(GameObject go, int depth, StringBuilder sb)
        {
            // An inactive object is skipped together with all of its children.
            if (!go.activeInHierarchy) return;
            sb.Append(' ', depth * 2).Append(go.name);
            var parent = go.transform.parent;
            // The "#n" suffix is 1-based like Find's, so a printed name can be used as a path part
            // again.
            if (parent != null && parent.Cast<Transform>().Count(t => t.gameObject.name == go.name) > 1)
                sb.Append('#').Append(parent.Cast<Transform>().Where(t => t.gameObject.name == go.name).ToList().IndexOf(go.transform) + 1);
            foreach (var c in go.GetComponents<Component>())
            {
                if (c is Behaviour be && !be.enabled) continue;
                // This object's own components print their state first, then the cases below.
                Components.Describe(c, sb);
                // Only the first matching case prints for each component.
                switch (c)
                {
                    // Newlines are escaped so that each object stays on one line.
                    case TMP_Text t when t.text.Length > 0: sb.Append(" \"").Append(t.text.Replace("\n", "\\n")).Append('"'); break;
                    case TMP_InputField f: sb.Append(" [input \"").Append(f.text).Append("\"]"); break;
                    case Button b: sb.Append(b.interactable ? " [button]" : " [button, not interactable]"); break;
                    case Toggle t: sb.Append(t.isOn ? " [toggle on]" : " [toggle off]"); break;
                    case TMP_Dropdown d: sb.Append(" [dropdown ").Append(d.value).Append(": ").Append(string.Join(" | ", d.options.Select(o => o.text))).Append(']'); break;
                    case RawImage r when r.texture != null: sb.Append(" [image ").Append(r.texture.width).Append('x').Append(r.texture.height).Append(']'); break;
                    case Slider sl: sb.Append(" [slider ").Append(sl.value.ToString(CultureInfo.InvariantCulture)).Append(sl.interactable ? "]" : ", not interactable]"); break;
                    case CustomHumanFensadexBehavior h:
                        // Reads layer 1 of the animancer, showing its clip and weight.
                        var layer = h.animancer.Layers[1];
                        sb.Append(" [playing \"").Append(layer.CurrentState?.Clip.name).Append("\" at ").Append(layer.Weight.ToString("0.##", CultureInfo.InvariantCulture)).Append(']'); break;
                    case CharacterButtonHandler ch: sb.Append(" [character \"").Append(ch.CharacterName).Append("\"]"); break;
                    // Skipped when the same object has a CustomHumanFensadexBehavior, which
                    // already prints its playing clip.
                    case Animancer.AnimancerComponent a when a.States.Current != null && a.GetComponent<CustomHumanFensadexBehavior>() == null:
                        sb.Append(" [playing \"").Append(a.States.Current.Clip.name).Append("\"]"); break;
                    case SkinnedMeshRenderer r when r.sharedMesh != null:
                        for (int i = 0; i < r.sharedMesh.blendShapeCount; i++)
                            if (r.GetBlendShapeWeight(i) >= 1) sb.Append($" [{r.sharedMesh.GetBlendShapeName(i)} {r.GetBlendShapeWeight(i):0}]");
                        break;
                }
            }
            sb.AppendLine();
            // Children follow their parent's line, indented two more spaces.
            foreach (Transform child in go.transform) Describe(child.gameObject, depth + 1, sb);
        }
    }
}
