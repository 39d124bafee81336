using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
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

        private readonly TextWriter output;
        private List<GameObject> targets = new List<GameObject>();

        public Host(TextWriter _output)
        {
            output = _output;
        }

        #region Commands

        /// <summary>Runs one command line; false once the player quits.</summary>
        public bool Run(string _line)
        {
            string[] words = _line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return true;
            }
            switch (words[0])
            {
                case "quit":
                    PlayerLoop.Broadcast("OnApplicationQuit");
                    return false;
                case "look":
                    output.Write(Look());
                    return true;
                case "press":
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
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                    break;
                case "map":
                    var screen = UnityEngine.Object.FindObjectOfType<MapPanelScreen>();
                    Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]));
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
                    Send<IBeginDragHandler>(words, (h, d) => h.OnBeginDrag(d));
                    break;
                case "drop":
                    Send<IEndDragHandler>(words, (h, d) => h.OnEndDrag(d));
                    break;
                case "wait":
                    PlayerLoop.Run(Number(words[1]));
                    output.Write(Look());
                    return true;
                default:
                    output.WriteLine("commands: look, press N, click, key X, map X Y, hover N, leave N, drag N, drop N, wait S, quit");
                    return true;
            }
            Settle();
            output.Write(Look());
            return true;
        }

        private static float Number(string _word)
        {
            return float.Parse(_word, CultureInfo.InvariantCulture);
        }

        private GameObject Target(string[] _words, int _index)
        {
            if (_words.Length <= _index || !int.TryParse(_words[_index], out int n) || n < 1 || n > targets.Count)
            {
                return null;
            }
            return targets[n - 1];
        }

        private PointerEventData Pointer()
        {
            return new PointerEventData { position = Input.mousePosition };
        }

        private void Send<T>(string[] _words, Action<T, PointerEventData> _call) where T : IEventSystemHandler
        {
            GameObject target = Target(_words, 1);
            if (target == null || !ExecuteEvents.Execute(target, Pointer(), _call))
            {
                output.WriteLine("(nothing there takes that)");
            }
        }

        /// <summary>Runs frames until what the player sees has stayed the same for a second.</summary>
        public void Settle()
        {
            string last = null;
            float still = 0f;
            float start = Time.time;
            PlayerLoop.Frame();
            while (Time.time - start < settleLimit)
            {
                PlayerLoop.Run(0.25f);
                string now = Look();
                still = now == last ? still + 0.25f : 0f;
                last = now;
                if (still >= 1f)
                {
                    break;
                }
            }
        }

        #endregion

        #region Look

        /// <summary>The visible texts, the GUI labels and the numbered things a player can use.</summary>
        public string Look()
        {
            var sb = new StringBuilder();
            targets = new List<GameObject>();
            foreach (GameObject root in Roots())
            {
                Visit(root.transform, sb);
            }
            foreach (string label in GUI.labels)
            {
                sb.AppendLine("[gui] " + label.Replace("\n", " | "));
            }
            return sb.ToString();
        }

        private static IEnumerable<GameObject> Roots()
        {
            return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).Select(t => t.gameObject);
        }

        private static bool Visible(Transform _t)
        {
            for (Transform t = _t; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && g.alpha <= 0.01f)
                {
                    return false;
                }
            }
            return true;
        }

        private void Visit(Transform _t, StringBuilder _sb)
        {
            if (!_t.gameObject.activeInHierarchy || !Visible(_t))
            {
                return;
            }
            Button button = _t.GetComponent<Button>();
            bool pointer = _t.GetComponents<IEventSystemHandler>().Any(h => !(h is Button) && (!(h is Behaviour b) || b.enabled));
            if (button != null && button.Pressable)
            {
                targets.Add(_t.gameObject);
                _sb.AppendLine("(" + targets.Count + ") button: " + ButtonLabel(button));
            }
            else if (pointer && button == null)
            {
                targets.Add(_t.gameObject);
                _sb.AppendLine("(" + targets.Count + ") " + _t.name);
            }
            Text text = _t.GetComponent<Text>();
            if (text != null && text.enabled && !string.IsNullOrWhiteSpace(text.text) && (button == null || !_t.IsChildOf(button.transform)) && !InsideButton(_t))
            {
                _sb.AppendLine(text.text.Trim());
            }
            foreach (Transform child in _t)
            {
                Visit(child, _sb);
            }
        }

        private static bool InsideButton(Transform _t)
        {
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
            string label = string.Join(" ", _button.GetComponentsInChildren<Text>().Select(t => t.text.Trim()).Where(s => s.Length > 0));
            return label.Length > 0 ? label.Replace("\n", " | ") : _button.name;
        }

        #endregion
    }
}
