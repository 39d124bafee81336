/*
 * Runs a compiled Ink story inside a Unity UI and gives the story external functions for a nested
 * inventory, stored query results, a deck of quest entry points, and runes. Awake caches UI state
 * in InitInterface and then StartStory binds the functions and calls RefreshView. RefreshView
 * rebuilds the narrative, choice and rune panels from the story's output, and every choice handler
 * picks a choice index and calls RefreshView again. Deck, inventory, runes and variable observers
 * are set up only when the story itself calls initUnity. Inventory data is a tree of string-keyed
 * dictionaries reached by dot-separated paths, and query results are kept in a list whose indices
 * the story passes back as ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Ink.Runtime;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

namespace Swing.ELRIVIO
{
    public class InkHandler : MonoBehaviour
    {
        [SerializeField]
        private TextAsset inkJSONAsset;
        /// <summary>
        /// Created in StartStory, so it stays null if Awake ran while the component was inactive.
        /// </summary>
        private Story story;

        [Header("UI Panels")]
        [SerializeField]
        private Canvas canvas;
        [SerializeField]
        private RectTransform narrativePanel;
        [SerializeField]
        private RectTransform choicePanel;
        [SerializeField]
        private RectTransform inventoryPanel;
        [SerializeField]
        private RectTransform inventorySubpanel;
        [SerializeField]
        private RectTransform runePanel;
        [SerializeField]
        private RectTransform writtenRunesPanel;

        /// <summary>
        /// Cached in InitInterface; the colour's alpha is the target when the choice panel fades
        /// back in.
        /// </summary>
        private Image choicePanelImage;
        private Color choicePanelColor;
        [SerializeField]
        private Button inventoryExit;

        /// <summary>
        /// Captured from the panel's initial anchors in InitInterface so MoveNarrativePanel can
        /// slide the panel back to its starting layout.
        /// </summary>
        private Vector2 narrativePanelDefaultStateAnchorMin;
        private Vector2 narrativePanelDefaultStateAnchorMax;
        [SerializeField]
        private Vector2 narrativePanelRuneStateAnchorMin;
        [SerializeField]
        private Vector2 narrativePanelRuneStateAnchorMax;

        [Header("UI Prefabs")]
        [SerializeField]
        private Text textPrefab;
        [SerializeField]
        private Button buttonPrefab;
        [SerializeField]
        private Button objectButtonPrefab;
        [SerializeField]
        private TextButton linkButtonPrefab;
        [SerializeField]
        private TextButton runeLinkPrefab;
        [SerializeField]
        private RunePicto runedropPrefab;
        /// <summary>
        /// The paragraph most recently made by CreateContentView. CreateLink injects link markup
        /// into its rawText, so inline and grab links can only land in the last paragraph of the
        /// current view.
        /// </summary>
        private TextWithEvents lastTextInstance;
        public Material textAppearMat;
        /// <summary>
        /// Read from the material's _CrossFadeSpread and added to the final crossfade offset so the
        /// fade runs past the last character.
        /// </summary>
        float textAppearSpread;

        /// <summary>
        /// A story line ending with this character pauses continuation until ManualRefresh. A
        /// choice starting with it becomes a link inside the text.
        /// </summary>
        const char INLINE_TAG = '@';

        int money;
        int day;

        [Header("Inventory")] [SerializeField]
        List<ItemBuilder> startInventory;
        /// <summary>
        /// A choice holding "OBJ:" lists inventory conditions up to the next ":", for example "Open
        /// OBJ:key: door".
        /// </summary>
        const string OBJ_TAG = "OBJ:";
        const string OBJ_ENDTAG = ":";

        [Header("Runes")] [SerializeField]
        List<RuneBuilder> startRunes;
        [SerializeField]
        List<RuneBuilder> allRunes;

        public Button owlButton;
        const string RUNE_TAG = "OWL";
        const string DROP_TAG = "DROP";
        const string GRAB_TAG = "GRAB";
        /// <summary>
        /// Length of DROP or GRAB. RuneChoice skips the first RUNE_TAG.Length + 4 + 1 = 8
        /// characters, so it expects the choice text to start with the rune tag, a four-letter
        /// action and one separator.
        /// </summary>
        const int ACTIONTAG_LENGTH = 4;

        const string RUNE_ENDTAG = "";
        public Text runePictoHoverText;
        public AnimationCurve narrativePanelMoveCurve;
        /// <summary>
        /// Set when a drop picto starts dragging and cleared on drop. While it is set,
        /// SetInsideNarrativeZone tints the narrative panel.
        /// </summary>
        RunePicto droppingPicto;
        Image narrativePanelImage;
        Color narrativePanelColor;
        [SerializeField]
        Color narrativePanelGlowColor;

        [Header("Deck")] [SerializeField]
        ScriptableObject mainDeck;
        /// <summary>
        /// Built in InitDecks. DrawQuestFromDeck records the last drawn quest and entry point, and
        /// PrepareEvent reads both, so addEventExt and schedEventExt need an earlier drawEventExt.
        /// </summary>
        Deck deck;
        Quest lastDrawnQuest;
        EntryPoint lastDrawnEntryPoint;

        CharacterAliases characterPool;

        Path debugDivert;

        [Header("Debug")]
        public bool debugRunes;
        public bool debugTickets;
        public bool debugDeck;

        static Comparator lc;

        /// <summary>
        /// Views made during the current RefreshView. The sum of their text lengths sets the
        /// duration of the text-appear effect.
        /// </summary>
        List<TextWithEvents> currentNarrativeContent = new List<TextWithEvents>();
        int narrativeCharCount = 0;
        /// <summary>
        /// True after a line ending in INLINE_TAG. It stops the continue loop until ManualRefresh
        /// clears it.
        /// </summary>
        bool manualPause = false;
        /// <summary>
        /// Inline and grab links made for the current choice set. They get Init only after the
        /// paragraph's markup has been replaced.
        /// </summary>
        List<TextButton> currentLinks = new List<TextButton>();

        /// <summary>
        /// Root of the inventory tree. Values are floats, strings or nested dictionaries that act
        /// as items or folders.
        /// </summary>
        Dictionary<string, object> inventory = new Dictionary<string, object>();
        /// <summary>
        /// Held runes keyed by trimmed lower-case name; each Rune's count is how many are held.
        /// </summary>
        Dictionary<string, Rune> runes = new Dictionary<string,Rune>();
        /// <summary>
        /// Updated from outside through SetInsideNarrativeZone. Drop and grab handlers read it to
        /// decide whether a release counts.
        /// </summary>
        bool insideNarrativeZone = false;
        public float showRunePanelDuration = 0.3f;

        /// <summary>
        /// Each successful QueryProperty appends its matches here and returns the index. Nothing in
        /// this class removes entries, so an id stays valid for later qget, qset and count calls.
        /// </summary>
        private List<List<object>> queries = new List<List<object>>();

        void Awake() {
            // InitInterface must run before StartStory because StartStory's first RefreshView uses
            // the cached images and anchors.
            if(isActiveAndEnabled) {
                InitInterface();
                StartStory();
            }
        }

        void StartStory() {
            // All bindings are registered before RefreshView first calls Continue, so story code
            // that calls them at the start finds them bound.
            story = new Story(inkJSONAsset.text);

            story.BindExternalFunction("initUnity", InkInitialize);
            story.BindExternalFunction<string>("get", GetProperty);
            story.BindExternalFunction<object, object>("set", SetProperty);
            story.BindExternalFunction<string>("rem", RemoveProperty);
            story.BindExternalFunction<object,string,string>("query",QueryProperty);
            story.BindExternalFunction<int>("count", QueryCount);
            story.BindExternalFunction<int, int, string>("qget", GetQueryResultProperty);
            // Bound through the general form because it takes four arguments, which
            // SetQueryResultProperty unpacks from one array.
            story.BindExternalFunctionGeneral("qset", SetQueryResultProperty);

            story.BindExternalFunction("drawEventExt", DrawEvent);
            // Both take six arguments, unpacked by position in PrepareEvent.
            story.BindExternalFunctionGeneral("addEventExt", AddEvent);
            story.BindExternalFunctionGeneral("schedEventExt", ScheduleEvent);
            story.BindExternalFunction<int>("remEventExt", RemEvent);

            story.BindExternalFunction<string,string,bool>("newChar", NewCharacterInCharacterPool);

            RefreshView();
        }

        void InitInterface() {
            // The inventory exit button only hides the panel; the object picker's buttons are
            // cleared when a candidate is chosen.
            inventoryExit.onClick.AddListener(() => ShowInventoryPanel(false));
            owlButton.interactable = false;

            narrativePanelImage = narrativePanel.GetComponent<Image>();
            narrativePanelColor = narrativePanelImage.color;
            choicePanelImage = choicePanel.GetComponent<Image>();
            choicePanelColor = choicePanelImage.color;

            narrativePanelDefaultStateAnchorMin = narrativePanel.anchorMin;
            narrativePanelDefaultStateAnchorMax = narrativePanel.anchorMax;
            textAppearSpread = textAppearMat.GetFloat("_CrossFadeSpread");
        }

        void InkInitialize() {
            InitVariableObserver();
            InitDecks();
            InitInventory();
            InitRunes();
            InitCharacterPool();
        }

        void InitVariableObserver() {
            SetVariableObserver<int> ( "money", SetMoneyUI );
            SetVariableObserver<int> ( "day", SetDay );
        }

        /// <summary>
        /// Pushes the current value once so the UI starts in sync, then forwards every later
        /// change. The cast throws if the Ink variable doesn't hold a T.
        /// </summary>
        void SetVariableObserver<T> ( string var, InkCallback<T> method ) {
            method ( ( T ) story.variablesState[var] );
            story.ObserveVariable ( var, ( string varName, object newValue ) => method ( ( T ) newValue ) );
        }

        void InitInventory() {
            foreach(var io in startInventory) {
                Dictionary<string, object> item = new Dictionary<string, object>();

                // Dictionary.Add throws on a duplicate item name. The static ItemBuilder.finder
                // would also throw if this method ran a second time.
                inventory.Add(io.name, item);

                foreach(var kvp in io._myDictionary) {
                    float n;
                    // Text that parses as an invariant-culture number is stored as a float, so
                    // "3.5" becomes 3.5f and "red" stays a string. ObjectChoice compares against
                    // float values.
                    if(float.TryParse(kvp.Value, CultureInfo.InvariantCulture, out n))
                        item.Add(kvp.Key, n);
                    else
                        item.Add(kvp.Key, kvp.Value);
                }
                ItemBuilder.finder.Add(io.name, io);
            }
        }

        void InitRunes() {
            foreach(var r in allRunes) {
                Rune r2 = r.Build();
                // Every builder in allRunes is built, but only those also listed in startRunes are
                // added to the held runes.
                if(startRunes.Contains(r)) {
                    GainRune(r2);
                }
            }
        }

        void InitCharacterPool() {
        }

        /// <summary>
        /// Only stores the value; OnGUI draws it each frame.
        /// </summary>
        void SetMoneyUI(int value) {
            money = value;
        }
        void SetDay ( int d ) {
            day = d;
        }

        /// <summary>
        /// Debug overlay: money and day always, deck and rune logs only when their debug flags are
        /// set.
        /// </summary>
        void OnGUI() {
            GUI.color = Color.black;
            GUI.Label(new Rect(0, 0, 200, 100), "$ : "+money+"\nDAY :"+day);
            if(debugDeck) {
                GUI.Label(new Rect(0, 50, 200, 800), "DECK : \n" + GetDeckLog());
            }
            if(debugRunes) {
                GUI.Label(new Rect(0, 300, 200, 800), "RUNES : " + GetRuneLog());
            }
        }

        string GetDeckLog() {
            string s = "";
            s += deck.GetLog("");
            return s;
        }
        string GetRuneLog() {
            string s = "";
            foreach(var r in runes) {
                s += "\n" + r.Key + " : " + r.Value.count;
            }
            return s;
        }


        void InitDecks() {

            // Only these two builder types are recognized; for any other mainDeck the field isn't
            // assigned.
            if(mainDeck is WeightedDeckBuilder) {
                deck = (mainDeck as WeightedDeckBuilder).Build();
            } else if(mainDeck is ShuffledDeckBuilder) {
                deck = (mainDeck as ShuffledDeckBuilder).Build();
            }
            
            Debug.Log("Decks initialized");
        }

        void CreateTicketForQuest(Quest quest, float weight, int minCooldown, int maxCooldown, int minObso, int maxObso, Deck container) {
            // The ticket's creation turn is the deck's current turn, and it is added to whatever
            // container is passed in.
            Ticket t0 = new Ticket(quest, deck.turn, minCooldown, maxCooldown, minObso, maxObso, 1, 1, false);
            container.AddEntryPoint(t0);
        }
         void CreateTokenForQuest(Quest quest, float weight, int minCooldown, int maxCooldown, int minObso, int maxObso, Deck container) {
             // Tokens, unlike tickets here, carry the caller's weight.
             Token t0 = new Token(quest, deck.turn, weight, minCooldown, maxCooldown, minObso, maxObso, 0, false);
             container.AddEntryPoint(t0);
         }
        /// <summary>
        /// Walks nested decks: it picks from each deck until the picked data is a Quest. For
        /// example, the main deck picks sub-deck D and D picks quest Q, so the recorded entry point
        /// is Q's entry inside D. If e is already a Quest, no pick happens and the recorded entry
        /// point is null.
        /// </summary>
        Quest DrawQuestFromDeck(EntryPointData e) {
            EntryPoint ep = null;
            while(!(e is Quest)) {
                Deck d = e as Deck;
                ep = d.Pick();
                e = ep.GetData();
            }

            lastDrawnEntryPoint = ep;
            lastDrawnQuest = e as Quest;
            return e as Quest;
        }
        void ResetTicket(EntryPoint t) {
            t.creationTurn = day;
        }
        /// <summary>
        /// Returns the drawn quest's path to Ink, which can use it as a divert target.
        /// </summary>
        object DrawEvent() {
            Quest q = DrawQuestFromDeck(deck);
            return q.path;
        }

        object AddEvent ( params object[] parameters ) {
            return PrepareEvent(parameters, true);
        }
        object ScheduleEvent(params object[] parameters ) {
            return PrepareEvent(parameters, false);
        }
        /// <summary>
        /// Argument layout: [0] path, [1] weight, [2] and [3] cooldown bounds, [4] and [5]
        /// obsolescence bounds. The new quest takes the root source of the last drawn quest, so
        /// chained events all point back to the first quest. Scheduled events become tickets in the
        /// main deck and need an int weight. Added events become tokens in the drawn entry point's
        /// container and need a float weight, because unboxing any other type throws.
        /// </summary>
        object PrepareEvent(object[] parameters, bool isToken) {
			var pt = (Path)parameters[0];

			var minCD = (int)parameters[2];
			var maxCD = (int)parameters[3];
			var minObso = (int)parameters[4];
			var maxObso = (int)parameters[5];

			Quest quest = new Quest(pt, 1);
			if(lastDrawnQuest.SourceQuest != null) {
                quest.SetSourceQuest(lastDrawnQuest.SourceQuest);
            } else {
                quest.SetSourceQuest(lastDrawnQuest);
			}
            if(!isToken) {
                var weight = (int)parameters[1];
                CreateTicketForQuest(quest, weight, minCD, maxCD, minObso, maxObso, deck);
            } else {
				var weight = (float)parameters[1];
                CreateTokenForQuest(quest, weight, minCD, maxCD, minObso, maxObso, lastDrawnEntryPoint.Container);
            }
            return true;
        }
        void RemEvent(int id) {
            // Looks up the entry point by id across all instances and removes it from whichever
            // container holds it.
            var entry = UniqueObject<EntryPoint>.FindById(id);
            if(entry != null)  {
                entry.Container.RemEntryPoint(entry);
            } else {
                Debug.LogError("COULD NOT REMOVE EVENT " + name + " !!!");
            }
        }

        /// <summary>
        /// The first gain stores this Rune instance. Later gains only increment the stored rune's
        /// count and drop the passed instance.
        /// </summary>
        void GainRune(Rune r) {
            var key = r.name.Trim().ToLower();
            if(runes.ContainsKey(key)) {
                var r2 = runes[key];
                r2.count++;
            } else {
                runes.Add(key, r);
            }
        }

        void LoseRune(Rune rune) {
            // A count going from 2 to 1 keeps the rune; only reaching exactly 0 removes its entry.
            rune.count--;
            if(rune.count == 0) {
                runes.Remove(rune.name.Trim().ToLower());
            }
        }

        /// <summary>
        /// For "bag.coins", walks into "bag" and reads "coins". It returns false when any part is
        /// missing.
        /// </summary>
        object GetProperty(string rawPath) {
            string key;
            var container = GetContainer(ExtractPathAndKey(rawPath, out key), inventory);
            return GetValueFromContainer(container, key);
        }

        void SetProperty(object rawPath, object val) {
            if(val is string) {
                // The value "@folder" creates an empty sub-dictionary, so set("bag", "@folder")
                // followed by set("bag.coin", 3) builds a nested entry.
                if((string)val == "@folder") {
                    val = new Dictionary<string, object>();
                }
            }

            string key;
            // When the parent path doesn't exist, the container is null and nothing is written;
            // intermediate folders are not created.
            var container = GetContainer(ExtractPathAndKey((string)rawPath, out key), inventory);
            if(container != null) {
                if(container.ContainsKey(key)) {
                    container[key] = val;
                } else {
                    container.Add(key, val);
                }
            }
        }

        /// <summary>
        /// Missing paths and missing keys are ignored without error.
        /// </summary>
        void RemoveProperty(string rawPath) {
            string key;
            var container = GetContainer(ExtractPathAndKey(rawPath, out key), inventory);
            if(container != null) {
                if(container.ContainsKey(key)) {
                    container.Remove(key);
                }
            }
        }

        object QueryProperty(object queriedVal, string queriedKey, string rawPath) {
            return QueryProperty(queriedVal, queriedKey, rawPath, ComparatorsOp.Equality);
        }

        /// <summary>
        /// Only dictionary-valued entries in the container are candidates. With key "name", an
        /// entry's own key is matched by Equals against queriedVal. Otherwise the candidate's field
        /// queriedKey is tested with comparator(field, queriedVal), and entries lacking that field
        /// are skipped. An empty rawPath searches the root. The result is -1 for a missing
        /// container or no matches, otherwise the new query id.
        /// </summary>
        object QueryProperty(object queriedVal, string queriedKey, string rawPath, Comparator comparator) {
            var container = inventory;
            List<object> results = new List<object>();

            bool byName = queriedKey == "name";
            if(rawPath != "") {
                container = GetContainer(SplitPath(rawPath), inventory);
            }

            if(container == null) {
                return -1;
            }

            foreach(var val in container) {
                if(val.Value is Dictionary<string, object>) {
                    if(byName) {
                        if(val.Key.Equals(queriedVal)) {
                            results.Add(val);
                        }
                    } else {
                        object o;
                        if((val.Value as Dictionary<string, object>).TryGetValue(queriedKey, out o)) {
                            if(comparator(o, queriedVal)) {
                                results.Add(val);
                            }
                        }
                    }
                }
            }
            if(results.Count > 0) {
                queries.Add(results);
                return queries.Count - 1;
            } else {
                return -1;
            }
        }

        object QueryCount(int id) {
            // -1 signals an unknown id, which includes the -1 that QueryProperty returns when
            // nothing matches.
            return (queries.Count > id && id >= 0) ? queries[id].Count : -1;
        }

        /// <summary>
        /// rawPath is resolved inside the matched entry's dictionary. A final key of "name" returns
        /// the entry's own key whatever the path.
        /// </summary>
        object GetQueryResultProperty(int queryId, int resultId, string rawPath) {
            if(queryId >= 0 && queryId < queries.Count) {
                var query = queries[queryId];
                var val = (KeyValuePair<string, object>)query[resultId];
                string key;

                var container = GetContainer(ExtractPathAndKey(rawPath, out key), val.Value as Dictionary<string, object>);
                if(key == "name") {
                    return val.Key;
                } else {
                    return GetValueFromContainer(container, key);
                }
            }
            return -1;
        }

        /// <summary>
        /// Values are written into the matched entry's dictionary. That dictionary is the same
        /// object stored in the inventory, so the change shows up in later get and query calls.
        /// </summary>
        object SetQueryResultProperty(object[] args ) {
            var queryId = (int)args[0];
            var resultId = (int)args[1];
            var rawPath = (string)args[2];
            var val = args[3];

            var query = queries[queryId];
            var q = (KeyValuePair<string, object>)query[resultId];
            string key;

            var container = GetContainer(ExtractPathAndKey(rawPath, out key), q.Value as Dictionary<string, object>);
            if(container != null) {
                if(container.ContainsKey(key)) {
                    container[key] = val;
                    return 1;// "modified existing object";
                } else {
                    container.Add(key, val);
                    return 2;// "created new object";
                }
            }
            return 0;// "unable to find container";
        }

        /// <summary>
        /// bool, float, string and int values go back to Ink as they are. Any other value, such as
        /// a folder dictionary, returns its key instead, and a missing location or key returns
        /// false.
        /// </summary>
        object GetValueFromContainer(Dictionary<string, object> location, string key) {
            if(location!=null) {
                object val;
                if(location.TryGetValue(key, out val)) {
                    if(IsInkCompliant(val)) {
                        return val;
                    } else {
                        return key; // allows for items to be strings
                    }
                } else {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Each path segment must name a nested dictionary: a missing segment returns null, and a
        /// segment holding a plain value fails the assertion. A null path returns baseLocation
        /// itself.
        /// </summary>
        Dictionary<string, object> GetContainer(string[] path, Dictionary<string, object> baseLocation) {
            object loc;
            Dictionary<string, object> location = baseLocation;
            if(path != null) {
                for(int i = 0; i < path.Length; i++) {
                    if(location.TryGetValue(path[i], out loc)) {
                        if(loc is Dictionary<string, object>) {
                            location = (Dictionary<string, object>)loc;
                        }
                        Assert.IsTrue(loc is Dictionary<string, object>, "Path does not exist");
                    } else {
                        return null;
                    }
                }
            }
            return location;
        }

        void NewCharacterInCharacterPool(string templateName, string instanceName, bool temp) {
        }

        /// <summary>
        /// "bag.coins.gold" gives key "gold" and path ["bag", "coins"]. "gold" gives key "gold" and
        /// a null path, which GetContainer treats as the base.
        /// </summary>
        string[] ExtractPathAndKey(string rawPath, out string key) {
            var lastDotId = rawPath.LastIndexOf('.');
            string[] path;
            if(lastDotId>=0) {
                key = rawPath.Substring(lastDotId+1);
                path = SplitPath(rawPath.Substring(0, lastDotId));
            } else {
                key = rawPath;
                path = null;
            }
            return path;
        }

        string[] SplitPath(string rawPath) {
            return rawPath.Split('.');
        }

        /// <summary>
        /// The value types that this class passes back to Ink as they are.
        /// </summary>
        bool IsInkCompliant(object val) {
            return val is bool || val is float || val is string || val is int;
        }

        /// <summary>
        /// Rebuilds the view from the story's current position. Old panel children are destroyed,
        /// story lines are read until the story can't continue or a line ends with INLINE_TAG, and
        /// then the choices are laid out. Every choice handler ends by coming back here.
        /// </summary>
        void RefreshView() {
            Debug.Log("--- Refresh view");
            RemoveChildren(narrativePanel.gameObject);
            RemoveChildren(choicePanel.gameObject);
            RemoveChildren(runePanel.gameObject);
            RemoveChildren(writtenRunesPanel.gameObject);
            owlButton.interactable = false;

            currentNarrativeContent.Clear();
            narrativeCharCount = 0;
            textAppearMat.SetFloat("_CrossFadeOffset", 0);
            while(story.canContinue && !manualPause) {
                Character character = null;
                string text = story.Continue().Trim();
                // The pause marker is checked on the trimmed line and then stripped, so it never
                // shows on screen.
                if(text.EndsWith(INLINE_TAG.ToString())) {
                    manualPause = true;
                }
                text = text.TrimEnd(INLINE_TAG);
                // A leading "<name>" tag is removed from the shown text.
                if(text.StartsWith("<") && text.IndexOf(">") > 0) {
                    var endTag = text.IndexOf(">");
                    var characterName = text.Substring(1, endTag - 1);
                    text = text.Substring(endTag + 1);
                }
                currentNarrativeContent.Add(CreateContentView(text, character));
                // Each line adds its length plus 20. Lines of 30 and 50 characters give 120, so
                // the appear effect lasts 1.2 s and its offset goes from 0 to 120 plus the
                // material spread.
                narrativeCharCount += text.Length + 20;
            }

                this.ExclusiveProcess(0.01f * narrativeCharCount, 0, delegate(float i, float[] j) {
                    textAppearMat.SetFloat("_CrossFadeOffset", Mathf.Lerp(0, narrativeCharCount + textAppearSpread, i));
                }, null, "textAppear");

            // Display all the choices, if there are any!
            if(story.currentChoices.Count > 0) {
                // Classification order matters: a leading INLINE_TAG wins, then RUNE_TAG anywhere
                // in the text, then OBJ_TAG, so a choice with both OWL and OBJ: is treated as a
                // rune choice.
                choicePanelImage.CrossFadeAlpha(choicePanelColor.a, .2f, true);
                currentLinks.Clear();
                bool runeChoicePresent = false;
                for(int i = 0; i < story.currentChoices.Count; i++) {
                    Choice choice = story.currentChoices[i];
                    if(choice.text.StartsWith(INLINE_TAG.ToString())) {
                        currentLinks.Add(InlineChoice(choice));
                    } else if(choice.text.Contains(RUNE_TAG)) {
                        RuneChoice(choice);
                        runeChoicePresent = true;
                    } else if(choice.text.Contains(OBJ_TAG)) {
                        ObjectChoice(choice);
                    } else {
                        RegularChoice(choice);
                    }
                }

                if(currentLinks.Count > 0) {
                    // Links only added markup to rawText; copying it into the shown text puts that
                    // markup on screen before each link is initialized.
                    lastTextInstance.onlyColorChanged = false;
                    lastTextInstance.text = lastTextInstance.rawText;
                    foreach(var link in currentLinks) {
                        link.Init();
                    }
                }

                if(runeChoicePresent) {
                    // The owl button is re-enabled only when this choice set has a rune choice; it
                    // was disabled at the top of RefreshView.
                    owlButton.interactable = true;
                }
            } else {
                choicePanelImage.CrossFadeAlpha(0f, .2f, true);
            }

        }

        /// <summary>
        /// Public entry point for resuming after a pause marker; it does nothing unless a pause is
        /// active.
        /// </summary>
        public void ManualRefresh() {
            if(manualPause) {
                manualPause = false;
                RefreshView();
            }
        }

        TextButton InlineChoice(Choice choice) {
            // The text after the tag must appear as a whole word in the last paragraph to become a
            // link.
            var text = choice.text.Trim().TrimStart(INLINE_TAG);
            TextButton link = CreateLink(text, linkButtonPrefab);
            link.onClick.AddListener(() => OnClickChoiceButton(choice));
            return link;
        }

        /// <summary>
        /// Conditions between "OBJ:" and the next ":" are split on "&amp;". Each uses the first
        /// operator key from ComparatorsOp.comparators found in it, or "=" when none is. The value
        /// is parsed as a float and defaults to 1, so "OBJ:sharp:" asks for sharp == 1. Every
        /// condition queries the inventory root. If any condition has no match, no button is made;
        /// otherwise the match lists are combined with IntersectMany.
        /// </summary>
        void ObjectChoice(Choice choice) {
            var objResults = new List<List<object>>();
            var markeTagBeg = choice.text.IndexOf(OBJ_TAG);
            var markeArgBeg = markeTagBeg + OBJ_TAG.Length;
            var markeArgEnd = choice.text.IndexOf(OBJ_ENDTAG, markeArgBeg);
            if(markeArgEnd == -1) { markeArgEnd = choice.text.Length; }
            // For "Open OBJ:key: door", the tag starts at 5 and the closing ":" is at 12, so
            // characters 5 to 12 are removed and the label becomes "Open  door".
            var choiceText = choice.text.Remove(markeTagBeg, Math.Min(markeArgEnd + 1, choice.text.Length) - markeTagBeg);
            var args = choice.text.Substring(markeArgBeg, markeArgEnd - markeArgBeg).Trim().Split('&');

            bool failed = false;
            foreach(var arg in args) {
                string op = null;
                foreach(var opKVP in ComparatorsOp.comparators) {
                    if(arg.Contains(opKVP.Key)) {
                        op = opKVP.Key;
                        break;
                    }
                }
                if(op == null) {
                    op = "=";
                }
                var kvp = arg.Trim().Split(new string[] {op}, StringSplitOptions.RemoveEmptyEntries);
                var key = kvp[0];
                object val = 1f;
                if(kvp.Length >= 2) { 
                    // float.Parse throws if the value after the operator isn't an
                    // invariant-culture number.
                    val = float.Parse(kvp[1], CultureInfo.InvariantCulture);
                }

                int results = (int)QueryProperty(val, key, "", ComparatorsOp.comparators[op]);
                if(results>= 0) {
                    objResults.Add(queries[results]);
                } else {
                    failed = true;
                    break;
                }
            }

            if(!failed) {
                var objResult = objResults.IntersectMany();
                var button = CreateChoiceView(choiceText);
                button.onClick.AddListener(() => OnClickObjectChoiceButton(choice, objResult));
            }
        }

        /// <summary>
        /// The text after the first 8 characters is split on "=": the first part is the rune
        /// symbol, and for grabs the second part is the word to link. Choices with DROP need the
        /// rune to be held and make a draggable picto. Any other rune choice is treated as a grab
        /// from a word in the text. An unknown symbol is only logged.
        /// </summary>
        void RuneChoice(Choice choice) {
            var text = choice.text.Substring(RUNE_TAG.Length + ACTIONTAG_LENGTH + 1).Trim();
            var arguments = text.Split('=');
            var runeSymbol = arguments[0].ToLower();

            if(Rune.finder.ContainsKey(runeSymbol)) {
                var s = Rune.finder[runeSymbol].name.Trim().ToLower();
                if(choice.text.Contains(DROP_TAG)) {
                    Rune rune;
                    if(runes.TryGetValue(s, out rune)) {
                        var picto = CreateRuneDropView(runeSymbol);
                        // A drop counts only inside the narrative zone. The rune panel closes
                        // after 0.5 s, and the choice is taken and the rune spent after 5 +
                        // showRunePanelDuration seconds. Any drop clears the drag state and panel
                        // tint.
                        picto.OnDrop += () => {
                            if(insideNarrativeZone) {
                                Destroy(picto.gameObject);
                                this.Schedule(() => ShowRunePanel(false), 0.5f);
                                this.Schedule(() => {
                                    Debug.Log("select choice");
                                    OnClickChoiceButton(choice);
                                    LoseRune(rune);
                                }, 5 + showRunePanelDuration);
                            }
                            droppingPicto = null;
                            narrativePanelImage.color = narrativePanelColor;
                        };
                        picto.ActionOnBeginDrag += () => {
                            droppingPicto = picto;
                        };
                    }
                } else {
                    if(arguments.Length < 2) {
                        Debug.LogError("No word specified for Grabbing Rune");
                        return;
                    }
                    var word = CreateRuneGrabView(arguments[1]);
                    // Kept non-interactable until ShowRunePanel enables the last paragraph's
                    // links.
                    word.interactable = false;
                    word.Init();
                    currentLinks.Add(word);

                    // A grab counts when released outside the narrative zone: the picto is
                    // released, the panel closes, and after 1 + showRunePanelDuration seconds the
                    // choice is taken and the rune gained. Releasing inside the zone destroys the
                    // picto and restores the prefab link colours.
                    word.ActionOnEndDrag += () => {
                        Debug.Log("end drag");
                        if(!insideNarrativeZone) {
                            word.grabbedPicto.OnPointerUp();
                            this.Schedule(() => ShowRunePanel( false ), .5f);
                            this.Schedule(() => {
                                OnClickChoiceButton(choice);
                                GainRune(Rune.finder[runeSymbol]);
                            }, 1f + showRunePanelDuration);
                        } else {
                            Destroy(word.grabbedPicto.gameObject);
                            word.grabbedPicto = null;
                            ColorBlock c = word.colors;
                            c.normalColor = runeLinkPrefab.colors.normalColor;
                            c.highlightedColor = runeLinkPrefab.colors.highlightedColor;
                            word.colors = c;
                        }
                    };
                    // The word is made invisible and a new picto is created and put straight into
                    // a drag, so it appears to lift out of the text.
                    word.ActionOnBeginDrag += () => {
                        Debug.Log("begin drag");
                        ColorBlock c = word.colors;
                        Color t = Color.clear;
                        c.highlightedColor = t;
                        c.normalColor = t;
                        word.colors = c;
                        var p = CreateRuneDropView(runeSymbol);
                        p.OnPointerDown();
                        p.OnBeginDrag(null);
                        word.grabbedPicto = p;
                        word.Init();
                    };
                    // The hover label changes only when the mouse button is up. A picto already
                    // grabbed from this word is hidden while the pointer is back over the word.
                    word.ActionOnEnter += () => {
                        if(!Input.GetMouseButton(0)) {
                            var s2 = "Grab rune : " + arguments[0];
                            Debug.Log(s2);
                            runePictoHoverText.text = s2;
                        }
                        if(word.grabbedPicto != null) {
                            word.grabbedPicto.gameObject.SetActive(false);
                        }
                    };
                    word.ActionOnExit += () => {
                        if(!Input.GetMouseButton(0)) {
                            runePictoHoverText.text = "";
                        }
                        if(word.grabbedPicto != null) {
                            word.grabbedPicto.gameObject.SetActive(true);
                        }
                    };
                }
            } else {
                Debug.Log("unknown rune : " + string.Join("=", arguments));
            }
        }

        void RegularChoice(Choice choice) {
            var button = CreateChoiceView(choice.text.Trim());
            button.onClick.AddListener(() => OnClickChoiceButton(choice));
        }

        /// <summary>
        /// Every choice path ends here: the story advances by the choice's index and the whole view
        /// is rebuilt.
        /// </summary>
        void OnClickChoiceButton(Choice choice) {
            story.ChooseChoiceIndex(choice.index);
            RefreshView();
        }

        /// <summary>
        /// Opens a picker with one button per matching item. The chosen key is written to the Ink
        /// variable choiceObject before the choice is taken, so the story can read which object was
        /// used.
        /// </summary>
        void OnClickObjectChoiceButton(Choice choice, List<object> candidates) {
            RemoveChildren(inventorySubpanel.gameObject);
            ShowInventoryPanel(true);
            foreach(KeyValuePair<string, object> obj in candidates) {
                var button = CreateObjectView(obj);
                var s = obj.Key;
                button.onClick.AddListener(() => {
                    ShowInventoryPanel(false);
                    RemoveChildren(inventorySubpanel.gameObject);
                    story.variablesState["choiceObject"] = s;
                    Debug.Log("Choose " + s + " text :" + button.name);

                    OnClickChoiceButton(choice);
                });
            }
        }

        void ShowInventoryPanel(bool onOff) {
            inventoryPanel.gameObject.SetActive(onOff);
        }

        public void ToggleRunePanel() {
            // The rune panel parent's active state is used as the current state.
            ShowRunePanel(!runePanel.transform.parent.gameObject.activeSelf);
        }
        /// <summary>
        /// Showing reparents the narrative panel immediately; hiding waits showRunePanelDuration so
        /// the panel finishes sliding back first. SetAsFirstSibling puts it behind its siblings.
        /// Links in the last paragraph are clickable only while the panel is shown, and pictos are
        /// scattered each time.
        /// </summary>
        public void ShowRunePanel(bool onOff) {
            this.Schedule(() => {
                narrativePanel.transform.SetParent(onOff ? runePanel.transform.parent : canvas.transform);
                narrativePanel.transform.SetAsFirstSibling();

                runePanel.transform.parent.gameObject.SetActive(onOff);
                lastTextInstance.onlyColorChanged = false;
                lastTextInstance.BuildLinkTable();
                foreach(var link in lastTextInstance.allTextButtons) {
                    link.interactable = onOff;
                    link.Init();
                }
                ScatterRunePictos();
            }, onOff ? 0 : showRunePanelDuration);
            MoveNarrativePanel(onOff, showRunePanelDuration);
        }

        /// <summary>
        /// Anchors are interpolated from where they are now, so a move started mid-slide continues
        /// smoothly. The argument order matches how MoveNarrativePanel_Step indexes them.
        /// </summary>
        void MoveNarrativePanel(bool onOff, float duration) {
            var min0 = narrativePanel.anchorMin;
            var max0 = narrativePanel.anchorMax;
            var min1 = onOff ? narrativePanelRuneStateAnchorMin : narrativePanelDefaultStateAnchorMin;
            var max1 = onOff ? narrativePanelRuneStateAnchorMax : narrativePanelDefaultStateAnchorMax;

            this.Process(duration, 0, MoveNarrativePanel_Step, narrativePanelMoveCurve, min0, max0, min1, max1);
        }

        void MoveNarrativePanel_Step(float t, params Vector2[] args) {
            narrativePanel.anchorMin = Vector2.Lerp(args[0], args[2], t);
            narrativePanel.anchorMax = Vector2.Lerp(args[1], args[3], t);
        }

        void ScatterRunePictos() {
            // Each child gets a random screen position in pixels on both axes.
            for(int i = 0; i < runePanel.transform.childCount; i++) {
                var pict = runePanel.transform.GetChild(i);
                pict.transform.position = Screen.width * UnityEngine.Random.value * Vector2.right + Screen.height * UnityEngine.Random.value * Vector2.up;
            }
        }

        /// <summary>
        /// Called with null when the pointer leaves a picto, which clears the label.
        /// </summary>
        public void RunePictoHover(RunePicto r) {
            if(r != null) {
                runePictoHoverText.text = "Drop rune : " + r.GetSymbol();
            } else {
                runePictoHoverText.text = "";
            }
        }

        /// <summary>
        /// The glow shows only while a drop picto is being dragged.
        /// </summary>
        public void SetInsideNarrativeZone(bool onOff) {
            insideNarrativeZone = onOff;
            if(droppingPicto != null) {
                narrativePanelImage.color = onOff ? narrativePanelGlowColor : narrativePanelColor;
            }
        }

        //CREATION METHODS
        Button CreateObjectView(KeyValuePair<string, object> obj) {
            // Uses the item's sprite when its builder has one, otherwise its key as the label.
            // Items not in ItemBuilder.finder keep the prefab's look.
            var button = GameObject.Instantiate(objectButtonPrefab);
            button.name = obj.Key;
            button.transform.SetParent(inventorySubpanel.transform, false);
            ItemBuilder io = null;
            if(ItemBuilder.finder.TryGetValue(obj.Key, out io)) {
                if(io.image != null) {
                    button.image.sprite = io.image;
                } else {
                    button.GetComponentInChildren<Text>().text = obj.Key;
                }
            }
            return button;
        }

        /// <summary>
        /// Every whole-word occurrence of text in the paragraph, outside tags and earlier links, is
        /// wrapped, and the href equals the text. Two links with the same text share markup.
        /// </summary>
        TextButton CreateLink(string text, TextButton prefab, string prefix="", string suffix="") {
            var button = GameObject.Instantiate(prefab);
            button.name = text;
            // Only rawText changes here; the shown text is updated later, when RefreshView copies
            // rawText over.
            var s = Toolkit.ReplaceWholeWord(lastTextInstance.rawText, text, prefix + "<color=#ffffffff><a href=" + button.name + ">" + text + "</a></color>" + suffix);
            
            lastTextInstance.rawText = s;
            button.transform.SetParent(lastTextInstance.transform, false);
            button.gameObject.SetActive(true);
            return button;
        }

        /// <summary>
        /// Sets both text and rawText, makes this paragraph the target of later links, and styles
        /// it only when a character is given.
        /// </summary>
        TextWithEvents CreateContentView(string text, Character character = null) {
            TextWithEvents drawText = GameObject.Instantiate(textPrefab) as TextWithEvents;
            drawText.text = text;
            drawText.rawText = text;
            drawText.transform.SetParent(narrativePanel.transform, false);
            if(character != null) {
                drawText.ApplyFontStyle(character.template.fontStyle);
                drawText.color = character.template.fontColor;
            }

            lastTextInstance = drawText;
            return drawText;
        }

        public Button CreateChoiceView(string text) {
            var button = GameObject.Instantiate(buttonPrefab);
            button.transform.SetParent(choicePanel.transform, false);
            
            var buttonText = button.GetComponentInChildren<Text>();
            buttonText.text = text;

            var layout = button.GetComponent<HorizontalLayoutGroup>();
            // Lets each choice button keep its own height instead of stretching to fill the row.
            layout.childForceExpandHeight = false;

            return button;
        }

        RunePicto CreateRuneDropView(string symbol) {
            var button = GameObject.Instantiate(runedropPrefab);
            button.transform.SetParent(runePanel.transform, false);
            // The picto is placed in the rune panel and labelled with its symbol, so
            // ScatterRunePictos moves it with the others.
            button.Init(symbol);
            return button;
        }

        TextButton CreateRuneGrabView(string word) {
            // Grab words are linked like inline choices but wrapped in italics.
            return CreateLink(word, runeLinkPrefab, "<i>", "</i>");
        }

        void RemoveChildren(GameObject gameObject) {
            int childCount = gameObject.transform.childCount;
            // Goes backwards so indices stay valid. Static children are kept across refreshes, and
            // Destroy only takes effect later in the frame.
            for(int i = childCount - 1; i >= 0; --i) {
                var item = gameObject.transform.GetChild(i).gameObject;
                if(!item.isStatic)
                    GameObject.Destroy(item);
            }
        }
        /// <summary>
        /// Callback type for SetVariableObserver, receiving the variable's value already cast to T.
        /// </summary>
        private delegate void InkCallback<T> ( T value );
    }
}
