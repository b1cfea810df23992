// The device: a text console whose commands run frames, show the objects and feed Input and the UI.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Runs one text command at a time against the live objects. Frames advance only through
    /// "frames", "key" and "scene". The other commands change Input, the UI or the pause state
    /// without running a frame.
    /// </summary>
    public class GameConsole
    {
        /// <summary>
        /// Every usage message, error and "show" listing is written here, including the misses that
        /// Find reports.
        /// </summary>
        readonly TextWriter m_Out;

        public GameConsole(TextWriter output) { m_Out = output; }

        /// <summary>Runs one command line; false after quit.</summary>
        public bool Execute(string line)
        {
            // The line splits into at most three parts: the command, its first argument, and the
            // rest of the line whole. For example, "type UI/Name Ann Lee" gives the parts "type",
            // "UI/Name" and "Ann Lee".
            var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            // A blank line does nothing and keeps the console running.
            if (parts.Length == 0) return true;
            string arg = parts.Length > 1 ? parts[1] : null;
            int n;
            float x, y;
            switch (parts[0])
            {
                case "quit": return false;
                case "frames":
                    // A missing or unparsable count runs a single frame. A count of zero or less
                    // runs none.
                    if (!int.TryParse(arg, out n)) n = 1;
                    // Stops early once a quit is requested, so "frames 1000" does not run past the
                    // game's own exit.
                    for (int i = 0; i < n && !Application.quitRequested; i++) PlayerLoop.RunFrame();
                    break;
                case "show":
                    // With no argument, every active root is listed. With a path that does not
                    // resolve, Find has already printed the miss, so nothing is shown.
                    var target = arg == null ? null : Find(arg);
                    if (arg == null || target != null) Show(target, 0);
                    break;
                case "click":
                case "press":
                case "release":
                    Pointer(parts[0], arg);
                    break;
                case "pointer":
                    // X and Y are parsed with the invariant culture, so "12.5" works under any
                    // locale. Extra words end up inside the third part, which then fails to parse
                    // and prints the usage.
                    if (parts.Length < 3 || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                        || !float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y)) m_Out.WriteLine("usage: pointer X Y");
                    else Input.mousePosition = new Vector3(x, y, 0f);
                    break;
                case "type":
                    var go = Find(arg);
                    var field = go == null ? null : go.GetComponent<InputField>();
                    // With no text after the path, the field is cleared to "".
                    if (field != null) field.text = parts.Length > 2 ? parts[2] : "";
                    else if (go != null) m_Out.WriteLine("no InputField on " + arg);
                    break;
                case "key":
                    KeyCode key;
                    // Matches key names without regard to case, so "key space" and "key Space"
                    // both give KeyCode.Space.
                    if (!Enum.TryParse(arg, true, out key)) { m_Out.WriteLine("unknown key " + arg); break; }
                    Input.PressKey(key);
                    // One frame runs right after the press so scripts reading Input see it.
                    PlayerLoop.RunFrame();
                    break;
                case "scene":
                    SceneManager.LoadScene(arg);
                    PlayerLoop.RunFrame();
                    break;
                case "pause":
                case "resume":
                    // True for "pause", false for "resume".
                    PlayerLoop.SendApplicationPause(parts[0] == "pause");
                    break;
                default:
                    m_Out.WriteLine("unknown command: " + parts[0]);
                    break;
            }
            return true;
        }

        /// <summary>The active object at a slash-separated name path from a root; a step NAME#N takes the N-th active one of that name.</summary>
        GameObject Find(string path)
        {
            GameObject found = null;
            foreach (var step in (path ?? "").Split('/'))
            {
                // A trailing "#N" picks the N-th match. "Item#2" becomes name "Item" with N 2.
                // "A#b" has no integer after the '#', so the whole step is the name and N is 1.
                // "#0" or a negative N never counts down to zero, so it finds nothing.
                int at = step.LastIndexOf('#'), nth;
                if (at < 0 || !int.TryParse(step.Substring(at + 1), out nth)) { at = step.Length; nth = 1; }
                var name = step.Substring(0, at);
                // The previous step's object becomes the parent. It is null only on the first
                // step, which searches the roots.
                var parent = found;
                found = null;
                if (parent == null)
                {
                    // Only active objects of the exact name count toward N, which matches how Nth
                    // numbers them.
                    foreach (var root in PlayerLoop.Roots) if (root.activeSelf && root.name == name && --nth == 0) { found = root; break; }
                }
                else
                {
                    for (int i = 0; i < parent.transform.childCount && found == null; i++)
                    {
                        var child = parent.transform.GetChild(i).gameObject;
                        if (child.activeSelf && child.name == name && --nth == 0) found = child;
                    }
                }
                // A miss at any step reports the whole path and returns null. Callers print
                // nothing further.
                if (found == null) { m_Out.WriteLine("no active object " + path); return null; }
            }
            return found;
        }

        void Show(GameObject go, int depth)
        {
            if (go == null)
            {
                int shown = 0;
                foreach (var root in PlayerLoop.Roots) if (root.activeSelf) { Show(root, 0); shown++; }
                if (shown == 0) m_Out.WriteLine("(no objects)");
                return;
            }
            // Indents two spaces per level. The "#N" suffix follows the PATH syntax, so a printed
            // name can be fed straight back to Find.
            var line = new string(' ', depth * 2) + go.name + Nth(go);
            var text = go.GetComponent<Text>();
            var input = go.GetComponent<InputField>();
            // Newlines are escaped so each object stays on one output line.
            if (text != null) line += " \"" + text.text.Replace("\n", "\\n") + "\"";
            if (input != null) line += " [input \"" + input.text + "\"]";
            // Only the object's own components are checked here. Handlers, by contrast, also looks
            // up the parents.
            if (go.GetComponent<IPointerClickHandler>() != null || go.GetComponent<IPointerDownHandler>() != null) line += " [clickable]";
            m_Out.WriteLine(line);
            for (int i = 0; i < go.transform.childCount; i++)
            {
                var child = go.transform.GetChild(i).gameObject;
                if (child.activeSelf) Show(child, depth + 1);
            }
        }

        /// <summary>"#N" when go is the N-th of several active objects of its name beside each other, as a PATH step picks it.</summary>
        static string Nth(GameObject go)
        {
            var t = go.transform.parent;
            // Siblings are the roots for a root object, otherwise its parent's children. Counting
            // only active ones of the same name means three active "Item" siblings show as #1, #2
            // and #3, while a lone one gets no suffix.
            var same = (t == null ? PlayerLoop.Roots : Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).gameObject).ToList())
                .FindAll(s => s.activeSelf && s.name == go.name);
            return same.Count > 1 ? "#" + (same.IndexOf(go) + 1) : "";
        }

        void Pointer(string command, string path)
        {
            var go = Find(path);
            if (go == null) return;
            // The position comes from Input.mousePosition, so a "pointer X Y" issued beforehand
            // decides where the event lands.
            var data = new PointerEventData { position = Input.mousePosition };
            bool handled = false;
            // "press" sends only down, "release" sends only up, and "click" sends down, up, then
            // click. Mouse button 0 is set to match each phase.
            if (command != "release")
            {
                Input.SetMouseButton(0, true);
                foreach (var h in Handlers<IPointerDownHandler>(go)) { h.OnPointerDown(data); handled = true; }
            }
            if (command != "press")
            {
                Input.SetMouseButton(0, false);
                foreach (var h in Handlers<IPointerUpHandler>(go)) { h.OnPointerUp(data); handled = true; }
            }
            if (command == "click")
                foreach (var h in Handlers<IPointerClickHandler>(go)) { h.OnPointerClick(data); handled = true; }
            // Reported only when no phase found a handler anywhere up the chain.
            if (!handled) m_Out.WriteLine("nothing on " + path + " handles " + command);
        }

        /// <summary>The enabled handlers of the nearest object, from go up through its parents, that has any (as the event system bubbles).</summary>
        static T[] Handlers<T>(GameObject go) where T : class
        {
            // Walks from go toward the root. The first object with any usable handler wins, and
            // its parents are not consulted.
            for (var t = go.transform; t != null; t = t.parent)
            {
                // Handlers that are not Behaviours always count. Behaviours count only while
                // active and enabled.
                var list = Array.FindAll(t.gameObject.GetComponents<T>(), h => !(h is Behaviour) || ((Behaviour)(object)h).isActiveAndEnabled);
                if (list.Length > 0) return list;
            }
            return new T[0];
        }
    }
}
