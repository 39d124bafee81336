/*
 * Shows in-game debug output through IMGUI, along with key shortcuts. Static Feedback calls can
 * come from anywhere and fill a static queue. A coroutine started in Awake takes one entry at a
 * time, runs its action and holds it as the current feedback, which OnGUI draws at the top of the
 * screen. Init hands over the story, databases, storyteller, map and game manager and sets the
 * initialized flag. Until then OnGUI draws only feedback, and the debug panels appear afterwards
 * according to their flags. Ink lines are kept in a short list that is logged when the application
 * quits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Ink.Runtime;
using UnityEngine.UI;

namespace Swing.ELRIVIO
{
    /// <summary>
    /// This class is made to display debug logs, warnings and errors while the game is played.
    /// </summary>
    public class Debugger : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, and the static DebugGameLoop property reads through it, so that property
        /// needs a Debugger that has woken.
        /// </summary>
        static Debugger instance;

        /// <summary>
        /// Static, so Feedback can queue messages before any Debugger exists; they are shown once
        /// Awake starts the coroutine.
        /// </summary>
        static Queue<DebugFeedback> feedbackQueue = new Queue<DebugFeedback>();

        static bool initialized = false;

        public bool debugNoEncounters = false;

        public bool debugEncounters;
        public bool debugInterludes;
        public bool debugInventory;
        public bool debugCompanions;
        public bool debugNextClick;
        public bool debugConsistency;
        public bool debugTimeRunes;
        public bool debugGameLoop;
        public bool debugFeedbacks;
        public static bool DebugGameLoop { get { return instance.debugGameLoop; } }
        public GUIStyle debugGUIStyle;
        public GUIStyle feedbackGUIStyle;
        public Canvas canvas;

        public ItemFeedback gainFeedback;
        public ItemFeedback lossFeedback;
        
        public List<string> lastInkLines = new List<string>();

        Story story;

        GameManager gameManager;

        EnumerableDatabase inventory;
        EnumerableDatabase companions;

        Storyteller storyteller;
        Map map;

        public void AddInkLine(string s)
        {
            // Newest lines go first, and only the 20 most recent are kept.
            lastInkLines.Insert(0, s);
            if (lastInkLines.Count > 20)
                lastInkLines.RemoveAt(lastInkLines.Count - 1);
        }

        void Awake()
        {
            instance = this;
            StartCoroutine(ManageFeedbackQueue());
        }

        public void Init(Story _story, EnumerableDatabase _inventory, EnumerableDatabase _companions, Storyteller _storyteller, Map _map, GameManager _gameManager)
        {
            initialized = true;
            inventory = _inventory;
            story = _story;
            companions = _companions;
            storyteller = _storyteller;
            map = _map;
            gameManager = _gameManager;


            if(debugNoEncounters)
            {
                // Sets both encounter intervals on the map to 2000.
                map.encounterMinInterval = 2000f;
                map.encounterMaxInterval = 2000f;
            }
        }

        public void Update()
        {
            // P turns click pausing on and off, C logs the canvas scale factor, T sets the ink
            // time-of-day variable to 24, and R ends the story.
            if(Input.GetMouseButtonDown(0) && debugNextClick )
            {
                Pause();
            }

            if(Input.GetKeyDown(KeyCode.P))
            {
                debugNextClick = !debugNextClick;
            }

            if(Input.GetKeyDown(KeyCode.C))
            {
                Debug.Log(canvas.scaleFactor);
            }

            if(Input.GetKeyDown(KeyCode.T))
            {
                story.variablesState[InkBridge.INKVAR_TIMEOFDAY] = 24f;
            }

            if(Input.GetKeyDown(KeyCode.R))
            {
                gameManager.EndStory();
            }
        }

        public static void Pause()
        {
        }

        struct DebugFeedback
        {
            public string message;
            public Color color;
            public System.Action action;
            public float duration;
        }

        static DebugFeedback? currentFeedback;

        public static void Feedback(string s, Color c, System.Action _action = null, float duration = 2f)
        {
            DebugFeedback fb = new DebugFeedback();
            fb.message = s;
            fb.color = c;
            fb.action = _action;
            fb.duration = duration;
            feedbackQueue.Enqueue(fb);
        }

        public static void NumericFeedback(string label, float change, Color positive = default(Color), Color negative = default(Color))
        {
            // default(Color) is transparent black, so passing that color also picks green or red.
            if (positive == default(Color))
                positive = Color.green;
            if (negative == default(Color))
                negative = Color.red;
            // The sign is written by hand and the magnitude uses the format ".##": a change of
            // -3.456 reads "label -3.46" in the negative color.
            Debugger.Feedback(label + " " + (change >= 0 ? "+" : "-") + Mathf.Abs(change).ToString(".##"), change >= 0? positive : negative);
        }

        IEnumerator ManageFeedbackQueue()
        {
            while (true)
            {
                if(feedbackQueue.Count > 0)
                {
                    // When debugFeedbacks is off, an entry with no action is cleared in the same
                    // frame it is taken, so OnGUI never draws it. An entry with an action is held
                    // for its duration either way.
                    currentFeedback = feedbackQueue.Dequeue();
                    if (currentFeedback.Value.action != null)
                        currentFeedback.Value.action();
                    if (debugFeedbacks || currentFeedback.Value.action != null)
                        yield return new WaitForSeconds(currentFeedback.Value.duration);
                    currentFeedback = null;
                }
                else
                {
                    // Waits a frame only when the queue is empty, so several silent entries can be
                    // taken in one frame.
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Draws the current feedback message, then the logs whose debug flags are on.
        /// </summary>
        void OnGUI()
        {
            // The feedback label is drawn even before Init, and the GUI color is reset so later
            // labels are not tinted.
            if (currentFeedback != null)
            {
                GUI.color = currentFeedback.Value.color;
                GUI.Label(new Rect(Screen.width / 2 - 150, 20, 300, 40), currentFeedback.Value.message, feedbackGUIStyle);
                GUI.color = Color.white;
            }
            if (!initialized)
            {
                return;
            }
            if (debugEncounters)
            {
                GUILayout.Label("ENCOUNTERS\n" + GetDeckLog(storyteller.Encounters), debugGUIStyle);
                DebugGUISpacing();
            }
            if (debugInterludes)
            {
                GUILayout.Label("INTERLUDES\n" + GetDeckLog(storyteller.Interludes), debugGUIStyle);
                DebugGUISpacing();
            }
            if (debugInventory)
            {
                GUILayout.Label("INVENTORY\n" + GetEnumerableDatabaseLog(inventory), debugGUIStyle);
                DebugGUISpacing();
            }
            if (debugCompanions)
            {
                GUILayout.Label("COMPANIONS\n" + GetEnumerableDatabaseLog(companions), debugGUIStyle);
                DebugGUISpacing();
            }
            if (debugConsistency)
            {
                GUILayout.Label("CONSISTENCY " + storyteller.Consistency, debugGUIStyle);
            }
            if (debugTimeRunes)
            {
                GUILayout.Label("TIME " + storyteller.TimeOfDay + "\nRUNES left " + storyteller.RunesLeft + " good " + storyteller.RunesGood + " bad " + storyteller.RunesBad, debugGUIStyle);
            }
        }

        void DebugGUISpacing()
        {
            GUILayout.Space(20f);
        }

        string GetDeckLog(Deck d)
        {
            string toBeWritten = "";
            toBeWritten += d.GetLog("");
            return toBeWritten;
        }

        string GetEnumerableDatabaseLog(EnumerableDatabase database)
        {
            string result = "";
            
            // A null content list prints "EMPTY"; otherwise each entry's name goes on its own
            // line.
            if (database.GetContent() == null)
                return "EMPTY";
            else
                database.GetContent().ForEach(a => { result += a.name + '\n'; });
            return result;
        }

        private void OnApplicationQuit()
        {
            // The stored ink lines are written newest first and joined as they are, with nothing
            // added between them.
            string lastLines = "Last lines : \n";
            foreach (string s in lastInkLines)
            {
                lastLines += s;
            }
            Debug.Log(lastLines);
        }

    }
}
