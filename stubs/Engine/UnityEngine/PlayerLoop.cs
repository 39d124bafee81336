// Stand-in for the Unity engine (UnityEngine): the player's frame loop, coroutines, simulated time,
// input set by the host, the console log, the screen and the cursor. Nothing sleeps: a frame
// advances Time.time by a fixed Time.deltaTime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float _seconds)
        {
            seconds = _seconds;
        }
    }

    /// <summary>A running routine of a behaviour, resumed by the frame loop.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly long order;
        internal bool done;
        internal int resumeFrame;
        internal float resumeTime;
        internal float waitStart;
        internal Coroutine waitingFor;

        internal Coroutine(MonoBehaviour _owner, IEnumerator _routine, long _order)
        {
            owner = _owner;
            routine = _routine;
            order = _order;
        }

        internal void Stop()
        {
            done = true;
            PlayerLoop.coroutines.Remove(this);
        }

        /// <summary>Runs the routine up to its next yield and reads what it waits for.</summary>
        internal void Step()
        {
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || done)
            {
                Stop();
                return;
            }
            object current = routine.Current;
            waitingFor = null;
            resumeTime = 0f;
            resumeFrame = Time.frameCount + 1;
            waitStart = Time.time;
            if (current is WaitForSeconds wait)
            {
                resumeTime = Time.time + wait.seconds;
            }
            else if (current is Coroutine other)
            {
                if (!other.done && other.owner == owner)
                {
                    waitingFor = other;
                }
            }
            else if (current is IEnumerator nested)
            {
                waitingFor = owner.StartCoroutine(nested);
            }
        }

        internal bool Due
        {
            get
            {
                if (waitingFor != null)
                {
                    return waitingFor.done;
                }
                return Time.frameCount >= resumeFrame && Time.time >= resumeTime - 1e-4f;
            }
        }
    }

    /// <summary>Runs frames as the player would: Start, Update, coroutines, LateUpdate, OnGUI, then destruction.</summary>
    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<(float time, Action action)> delayed = new List<(float, Action)>();
        private static long nextOrder;

        /// <summary>When the last coroutine that waits longer than a second resumes; the host waits for it.</summary>
        public static float LongWaitsEnd
        {
            get { return coroutines.Where(c => !c.done && c.waitingFor == null && c.resumeTime - c.waitStart > 1f).Select(c => c.resumeTime).DefaultIfEmpty(0f).Max(); }
        }

        internal static Coroutine Start(MonoBehaviour _owner, IEnumerator _routine)
        {
            var c = new Coroutine(_owner, _routine, nextOrder++);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        internal static void QueueDestroy(Object _o)
        {
            destroyQueue.Add(_o);
        }

        internal static void Delay(float _seconds, Action _action)
        {
            delayed.Add((Time.time + _seconds, _action));
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            Time.frameCount++;
            Time.time += Time.deltaTime;
            List<MonoBehaviour> live = behaviours.ToList();
            foreach (MonoBehaviour b in live)
            {
                if (!b.started && !b.destroyed && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Messages.Send(b, "Start");
                }
            }
            SendToActive(live, "Update");
            Physics2D.Step();
            foreach ((float time, Action action) in delayed.Where(d => d.time <= Time.time).ToList())
            {
                delayed.Remove((time, action));
                action();
            }
            foreach (Coroutine c in coroutines.OrderBy(c => c.order).ToList())
            {
                if (!c.done && c.Due)
                {
                    c.Step();
                }
            }
            SendToActive(live, "LateUpdate");
            GUI.labels.Clear();
            SendToActive(live, "OnGUI");
            foreach (Object o in destroyQueue.ToList())
            {
                o.DestroyNow();
            }
            destroyQueue.Clear();
            Input.EndFrame();
        }

        private static void SendToActive(List<MonoBehaviour> _live, string _message)
        {
            foreach (MonoBehaviour b in _live)
            {
                if (b.started && !b.destroyed && b.isActiveAndEnabled && Messages.Has(b, _message))
                {
                    Messages.Send(b, _message);
                }
            }
        }

        /// <summary>Runs frames for that many simulated seconds.</summary>
        public static void Run(float _seconds)
        {
            float end = Time.time + _seconds - 1e-4f;
            do
            {
                Frame();
            }
            while (Time.time < end);
        }

        /// <summary>Sends a message (OnApplicationFocus, OnApplicationQuit, ...) to every active script.</summary>
        public static void Broadcast(string _message, object _argument = null)
        {
            foreach (MonoBehaviour b in behaviours.ToList())
            {
                if (!b.destroyed && b.isActiveAndEnabled)
                {
                    Messages.Send(b, _message, _argument);
                }
            }
        }

        /// <summary>Unloads the scene: every object is destroyed at once and the clock starts again.</summary>
        public static void Reset()
        {
            foreach (GameObject g in GameObject.all.Where(g => g.transform.parent == null).ToList())
            {
                g.DestroyNow();
            }
            GameObject.all.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            delayed.Clear();
            Time.time = 0f;
            Time.frameCount = 0;
            GUI.labels.Clear();
            Debug.lines.Clear();
            Input.EndFrame();
        }
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime = 1f / 30f;
        public static int frameCount;
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Mouse0, Mouse1, Mouse2
    }

    /// <summary>Input that the host sets: a key or button down lasts one frame.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly bool[] buttonsDown = new bool[3];

        public static Vector3 mousePosition;

        public static bool GetKeyDown(KeyCode _key)
        {
            return keysDown.Contains(_key);
        }

        public static bool GetMouseButtonDown(int _button)
        {
            return buttonsDown[_button];
        }

        public static bool GetMouseButton(int _button)
        {
            return buttonsDown[_button];
        }

        /// <summary>The host presses a key for the next frame.</summary>
        public static void PressKey(KeyCode _key)
        {
            keysDown.Add(_key);
        }

        /// <summary>The host clicks a mouse button for the next frame.</summary>
        public static void PressMouse(int _button)
        {
            buttonsDown[_button] = true;
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            Array.Clear(buttonsDown, 0, buttonsDown.Length);
        }
    }

    /// <summary>The GUI event of OnGUI: the mouse in GUI coordinates (y from the top).</summary>
    public sealed class Event
    {
        public static Event current
        {
            get { return new Event(); }
        }

        public Vector2 mousePosition
        {
            get { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); }
        }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    /// <summary>The console: every log goes to standard error, and the host may read the last lines.</summary>
    public static class Debug
    {
        /// <summary>Every line logged since the host last cleared it.</summary>
        public static readonly List<string> lines = new List<string>();

        /// <summary>Whether logs are written to the console as well as kept.</summary>
        public static bool echo = true;

        private static void Write(string _kind, object _message)
        {
            string line = _kind + (_message == null ? "Null" : _message.ToString());
            lines.Add(line);
            if (echo)
            {
                Console.Error.WriteLine(line);
            }
        }

        public static void Log(object _message)
        {
            Write("", _message);
        }

        public static void LogWarning(object _message)
        {
            Write("Warning: ", _message);
        }

        public static void LogError(object _message)
        {
            Write("Error: ", _message);
        }

        public static void LogException(Exception _e)
        {
            Write("Exception: ", _e.GetType().Name + ": " + _e.Message + "\n" + _e.StackTrace);
        }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool _condition, string _message = null)
        {
            if (!_condition)
            {
                Debug.LogError("Assertion failed. " + _message);
            }
        }
    }
}
