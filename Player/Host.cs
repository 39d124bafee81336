/*
 * Turns the running scene into text and text commands back into input. Run parses one command and
 * acts through Input or the event system. Commands that change the scene then call Settle, which
 * runs frames until the rendered text stops changing, and Look prints the result. Look also
 * rebuilds the numbered target list that press, hover, leave, drag and drop index into, so each of
 * those commands calls Look first to match the numbers the player last saw. Lines that appear and
 * vanish during settling are kept as flashes, and a drag begun by drag is held in a field until
 * drop ends it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// The player's side of the game: runs the frame loop, takes one command a line and prints
    /// what a player would see once the scene has settled.
    /// </summary>
    public class Host
    {
        /// <summary>Simulated seconds a command may run before the screen is printed anyway.</summary>
        public float settleLimit = 60f;

        /// <summary>
        /// Every command's output goes here; Look itself only returns a string.
        /// </summary>
        private readonly TextWriter output;
        /// <summary>
        /// Replaced on every Look; the object printed as "(n)" is at index n-1.
        /// </summary>
        private List<GameObject> targets = new List<GameObject>();
        /// <summary>
        /// Lines seen during the last Settle but absent from its final screen; only commands that
        /// settle print them.
        /// </summary>
        private List<string> flashes = new List<string>();
        /// <summary>
        /// Set only when the drag command's target took a press or a drag start; the next drag or
        /// drop clears it.
        /// </summary>
        private GameObject dragged;

        public Host(TextWriter _output)
        {
            output = _output;
        }

        #region Commands

        /// <summary>Runs one command line; false once the player quits.</summary>
        public bool Run(string _line)
        {
            // Empty entries are removed, so "press  2" still yields the two words "press" and "2".
            string[] words = _line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines starting with '#' do nothing and keep the loop running.
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return true;
            }
            switch (words[0])
            {
                case "quit":
                    // The quit broadcast goes out before false is returned, so the caller's read
                    // loop stops afterwards.
                    PlayerLoop.Broadcast("OnApplicationQuit");
                    return false;
                case "look":
                    output.Write(Look());
                    return true;
                case "press":
                    // Refreshes the targets so N refers to the numbering of the current screen.
                    Look();
                    Button button = Target(words, 1)?.GetComponent<Button>();
                    if (button == null || !button.Press())
                    {
                        output.WriteLine("(nothing to press there)");
                    }
                    break;
                case "click":
                    Input.PressMouse(0);
                    break;
                case "key":
                    // Parsing ignores case, so "key space" works. A missing word is null, which
                    // fails the parse and falls through to the usage line.
                    if (!Enum.TryParse(words.ElementAtOrDefault(1), true, out KeyCode key))
                    {
                        goto default;
                    }
                    Input.PressKey(key);
                    break;
                case "map":
                    if (!Number(words, 1, out float x) || !Number(words, 2, out float y))
                    {
                        goto default;
                    }
                    var screen = UnityEngine.Object.FindObjectOfType<MapPanelScreen>();
                    // The mouse position is set first because Pointer() copies it into the event
                    // data that OnPointerDown receives.
                    Input.mousePosition = new Vector3(x, y);
                    if (screen == null || !ExecuteEvents.Execute<IPointerDownHandler>(screen.gameObject, Pointer(), (h, d) => h.OnPointerDown(d)))
                    {
                        output.WriteLine("(the map does not take clicks now)");
                    }
                    break;
                case "hover":
                    Send<IPointerEnterHandler>(words, (h, d) => h.OnPointerEnter(d));
                    break;
                case "leave":
                    Send<IPointerExitHandler>(words, (h, d) => h.OnPointerExit(d));
                    break;
                case "drag":
                    Drag(words);
                    break;
                case "drop":
                    Drop(words);
                    break;
                case "wait":
                    if (!Number(words, 1, out float seconds))
                    {
                        goto default;
                    }
                    // Skips Settle, so the screen is printed after exactly S seconds and no
                    // flashes are listed.
                    PlayerLoop.Run(seconds);
                    output.Write(Look());
                    return true;
                default:
                    output.WriteLine("commands: look, press N, click, key X, map X Y, hover N, leave N, drag N, drop [N], wait S, quit");
                    return true;
            }
            // Only the cases that break out of the switch reach here; those that return never
            // settle.
            Settle();
            output.Write(Look());
            flashes.ForEach(l => output.WriteLine("[briefly] " + l));
            return true;
        }

        /// <summary>Reads word N as a number; false when it is missing or no number.</summary>
        private static bool Number(string[] _words, int _index, out float _value)
        {
            // The invariant culture makes "1.5" parse whatever the machine's locale is. A missing
            // word gives null, so the parse returns false.
            return float.TryParse(_words.ElementAtOrDefault(_index), NumberStyles.Float, CultureInfo.InvariantCulture, out _value);
        }

        private GameObject Target(string[] _words, int _index)
        {
            // N is one-based: "press 0", a non-number, or a number past the target count all give
            // null.
            if (_words.Length <= _index || !int.TryParse(_words[_index], out int n) || n < 1 || n > targets.Count)
            {
                return null;
            }
            return targets[n - 1];
        }

        private PointerEventData Pointer()
        {
            // The position is whatever Input.mousePosition holds now; only the map command sets it
            // here.
            return new PointerEventData { position = Input.mousePosition };
        }

        private void Send<T>(string[] _words, Action<T, PointerEventData> _call) where T : IEventSystemHandler
        {
            Look();
            GameObject target = Target(_words, 1);
            if (target == null || !ExecuteEvents.Execute(target, Pointer(), _call))
            {
                output.WriteLine("(nothing there takes that)");
            }
        }

        /// <summary>A drag begins on target N, as the event system begins one: the press, then the start of the drag.</summary>
        private void Drag(string[] _words)
        {
            Look();
            GameObject target = Target(_words, 1);
            dragged = null;
            if (target != null && ExecuteEvents.CanReceive(target))
            {
                PointerEventData data = Pointer();
                // The single '|' makes both events go out even when the first is taken. An object
                // with only a begin-drag handler still becomes the dragged one.
                if (ExecuteEvents.Send<IPointerDownHandler>(target, data, (h, d) => h.OnPointerDown(d)) | ExecuteEvents.Send<IBeginDragHandler>(target, data, (h, d) => h.OnBeginDrag(d)))
                {
                    dragged = target;
                }
            }
            if (dragged == null)
            {
                output.WriteLine("(nothing there takes that)");
            }
        }

        /// <summary>
        /// The drag ends over target N (if given): the dragged object gets the release and the end
        /// of the drag without a new raycast (a dragged rune stops blocking raycasts once pressed),
        /// and target N gets the drop. With no drag begun, target N gets the release.
        /// </summary>
        private void Drop(string[] _words)
        {
            Look();
            GameObject over = Target(_words, 1);
            // With no drag begun, the release goes to target N itself.
            GameObject released = dragged != null ? dragged : over;
            dragged = null;
            PointerEventData data = Pointer();
            // The release is sent only to an object still active in the hierarchy.
            bool taken = released != null && released.activeInHierarchy && ExecuteEvents.Send<IPointerUpHandler>(released, data, (h, d) => h.OnPointerUp(d));
            if (over != null)
            {
                // The drop is sent after the release and before the end of the drag.
                taken |= ExecuteEvents.Execute<IDropHandler>(over, data, (h, d) => h.OnDrop(d));
            }
            // Activity is checked again because the release and drop handlers have run since the
            // first check.
            if (released != null && released.activeInHierarchy)
            {
                taken |= ExecuteEvents.Send<IEndDragHandler>(released, data, (h, d) => h.OnEndDrag(d));
            }
            if (!taken)
            {
                output.WriteLine("(nothing there takes that)");
            }
        }

        /// <summary>
        /// Runs frames until what the player sees has stayed the same for a second and no long
        /// wait is pending; texts that came and went meanwhile (popups, feedback) are kept.
        /// </summary>
        public void Settle()
        {
            string last = null;
            float still = 0f;
            float start = Time.time;
            // These are the lines on screen before settling. The count lets Skip later keep only
            // lines added while settling.
            var seen = new List<string>(Look().Split('\n'));
            int before = seen.Count;
            PlayerLoop.Frame();
            while (Time.time - start < settleLimit)
            {
                // Time advances in quarter-second steps until settleLimit simulated seconds have
                // passed.
                PlayerLoop.Run(0.25f);
                string now = Look();
                // Keeps new, non-empty lines. Numbered targets and messages starting with "(" are
                // dropped, and of the "[...]" lines only "[gui]" ones are kept.
                seen.AddRange(now.Split('\n').Where(l => l.Length > 0 && !l.StartsWith("(") && (!l.StartsWith("[") || l.StartsWith("[gui]")) && !seen.Contains(l)));
                // The stillness count grows only when this screen equals the previous one and
                // PlayerLoop.LongWaitsEnd has passed; any change resets it. Four unchanged steps
                // in a row reach 1 second and end the loop.
                still = now == last && Time.time >= PlayerLoop.LongWaitsEnd ? still + 0.25f : 0f;
                last = now;
                if (still >= 1f)
                {
                    break;
                }
            }
            // Lines that came up while settling, minus those still on the final screen.
            flashes = seen.Skip(before).Except(last.Split('\n')).ToList();
        }

        #endregion

        #region Look

        /// <summary>The visible texts, the GUI labels and the numbered things a player can use.</summary>
        public string Look()
        {
            // Entries are added in depth-first hierarchy order, which sets both the print order
            // and the numbering.
            var seen = new List<(string text, GameObject target)>();
            foreach (GameObject root in Roots())
            {
                Visit(root.transform, seen);
            }
            // Targets are numbered in order of first appearance, so the first target printed is
            // (1).
            targets = seen.Where(e => e.target != null).Select(e => e.target).ToList();
            var sb = new StringBuilder();
            foreach ((string text, GameObject target) in seen)
            {
                sb.AppendLine(target == null ? text : "(" + (targets.IndexOf(target) + 1) + ") " + text);
            }
            foreach (string label in GUI.labels)
            {
                // Newlines inside a GUI label become " | " so each label stays on one printed
                // line.
                sb.AppendLine("[gui] " + label.Replace("\n", " | "));
            }
            MapState(sb);
            return sb.ToString();
        }

        /// <summary>The map while its panel shows: the caravan, and the places on screen with the pixels to click.</summary>
        private static void MapState(StringBuilder _sb)
        {
            Swing.ELRIVIO.MapPanel panel = UnityEngine.Object.FindObjectOfType<Swing.ELRIVIO.MapPanel>();
            // Nothing is printed while there is no map panel or its panel object is inactive.
            if (panel == null || !panel.panel.gameObject.activeInHierarchy)
            {
                return;
            }
            Vector2 at = panel.map.trailer.mapPosition;
            _sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "[map] caravan at {0:0.0} {1:0.0}{2}", at.x, at.y, panel.map.paused ? "" : ", click a place to drive there"));
            // Icons scaled to almost nothing are left out.
            foreach (Swing.ELRIVIO.LocationGraphic l in UnityEngine.Object.FindObjectsOfType<Swing.ELRIVIO.LocationGraphic>().Where(l => l.icon != null && l.icon.transform.localScale.x > 0.01f))
            {
                // Maps the place from the map camera's world space through viewport space to
                // main-camera screen pixels, the units that "map X Y" takes.
                Vector3 px = Camera.main.ViewportToScreenPoint(panel.map.mapCamera.WorldToViewportPoint(l.transform.position));
                // Places outside the screen are left out.
                if (px.x >= 0 && px.y >= 0 && px.x < Screen.width && px.y < Screen.height)
                {
                    _sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "[map] {0} #{1} at pixel {2:0} {3:0}", l.deck.name, l.id, px.x, px.y));
                }
            }
        }

        /// <summary>The rich-text markup that a text draws as colour or style, not as letters.</summary>
        private static readonly Regex RichText = new Regex("</?(color|b|i|size|a)\\b[^>]*>");

        private static IEnumerable<GameObject> Roots()
        {
            // Every parentless transform, in the order FindObjectsOfType returns them.
            return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject);
        }

        /// <summary>The product of the canvas groups' alphas above, and whether they all let the pointer through.</summary>
        private static float Alpha(Transform _t, out bool _blocks)
        {
            // Alphas multiply up the parent chain: groups at 0.5 and 0.4 give 0.2. One group with
            // blocksRaycasts off makes _blocks false.
            float alpha = 1f;
            _blocks = true;
            for (Transform t = _t; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null)
                {
                    alpha *= g.alpha;
                    _blocks &= g.blocksRaycasts;
                }
            }
            return alpha;
        }

        /// <summary>A full-screen image drawn over what came before it: opaque, it hides it; see-through, it still takes the clicks.</summary>
        private static void Cover(Transform _t, List<(string text, GameObject target)> _seen)
        {
            Image image = _t.GetComponent<Image>();
            // Only a raycast-target Image whose anchors stretch over its whole parent counts as a
            // cover.
            if (image == null || !image.raycastTarget || !(_t is RectTransform rt) || rt.anchorMin != Vector2.zero || rt.anchorMax != Vector2.one)
            {
                return;
            }
            float alpha = Alpha(_t, out bool blocks);
            // An opaque cover clears everything listed so far. A see-through cover that blocks
            // keeps the texts but removes their target numbers.
            if (alpha >= 0.99f && image.color.a >= 0.99f)
            {
                _seen.Clear();
            }
            else if (blocks)
            {
                for (int i = 0; i < _seen.Count; i++)
                {
                    _seen[i] = (_seen[i].text, null);
                }
            }
        }

        private void Visit(Transform _t, List<(string text, GameObject target)> _seen)
        {
            // Hidden or nearly transparent objects (alpha 0.01 or less) are skipped together with
            // all their children.
            if (!_t.gameObject.activeInHierarchy || Alpha(_t, out bool blocks) <= 0.01f)
            {
                return;
            }
            // The cover check runs before this object adds anything, so it hides what came earlier
            // but not its own contents.
            Cover(_t, _seen);
            Button button = _t.GetComponent<Button>();
            // True when the object has any event handler besides a Button; a handler that is a
            // Behaviour must also be enabled.
            bool pointer = _t.GetComponents<IEventSystemHandler>().Any(h => !(h is Button) && (!(h is Behaviour b) || b.enabled));
            // A button that isn't Pressable is not listed, and the branch below excludes it as a
            // target too.
            if (button != null && button.Pressable)
            {
                _seen.Add(("button: " + ButtonLabel(button), _t.gameObject));
            }
            else if (pointer && button == null && blocks)
            {
                _seen.Add((_t.name, _t.gameObject));
            }
            Text text = _t.GetComponent<Text>();
            // IsChildOf is also true for the object itself, so text on the button's own object is
            // skipped. So is text under any pressable button, because ButtonLabel already shows
            // it.
            if (text != null && text.enabled && !string.IsNullOrWhiteSpace(text.text) && (button == null || !_t.IsChildOf(button.transform)) && !InsideButton(_t))
            {
                // Colour, bold, italic, size and link tags are stripped, leaving only the letters.
                _seen.Add((RichText.Replace(text.text, "").Trim(), null));
            }
            foreach (Transform child in _t)
            {
                Visit(child, _seen);
            }
        }

        private static bool InsideButton(Transform _t)
        {
            // The search starts at the parent, so the object's own button does not count.
            for (Transform t = _t.parent; t != null; t = t.parent)
            {
                Button b = t.GetComponent<Button>();
                if (b != null && b.Pressable)
                {
                    return true;
                }
            }
            return false;
        }

        private static string ButtonLabel(Button _button)
        {
            // Joins the non-empty child texts with spaces. With none, the button's object name is
            // used instead.
            string label = string.Join(" ", _button.GetComponentsInChildren<Text>().Select(t => t.text.Trim()).Where(s => s.Length > 0));
            return label.Length > 0 ? label.Replace("\n", " | ") : _button.name;
        }

        #endregion
    }
}
