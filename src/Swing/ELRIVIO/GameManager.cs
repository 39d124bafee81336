/*
 * Drives an Ink story on screen. A start button loads the story. Each RefreshView then continues
 * the story line by line, turns tags into background, focus, emote, music, map and capsule
 * commands, and shows the text before building choice buttons. Three flags steer the flow: locked
 * blocks refreshes while a transition, map action or ritual runs; paused stops the line loop until
 * a click resumes it; available is false while text is still appearing. Lines that must wait, such
 * as a screen transition, a speaker change or a deal start, are kept in holdedText and replayed by
 * a later loop turn or refresh. Deals and map actions consume the remaining lines and choices of
 * the story and bind them to callbacks that pick a choice and refresh again.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

namespace Swing.ELRIVIO {
    /// <summary>
    /// Unity component that owns the Ink story, the player's inventory and companions, and every
    /// scene panel, and keeps story and view in step.
    /// </summary>
    public class GameManager : MonoBehaviour {
        /// <summary>
        /// Sent to the story as the intro variable by StartStory, which then sets it to false, so a
        /// restart after EndStory skips the intro.
        /// </summary>
        public bool doIntro = true;

        /// <summary>
        /// Templates instantiated into the inventory and companions databases on every StartStory.
        /// </summary>
        public List<ItemTemplate> itemsAtStart;
        public List<CharacterTemplate> companionsAtStart;

        /// <summary>
        /// Each rune is built again on every StartStory.
        /// </summary>
        public List<RuneBuilder> runes;
        /// <summary>
        /// Compiled Ink story in JSON form; StartStory makes a fresh Story from its text each run.
        /// </summary>
        public TextAsset inkJSONAsset;

        public Storyteller storyteller;
        public ChoicePanel choicePanel;
        public NarrativePanel narrativePanel;
        public RunePanel runePanel;
        public FakeRunePanel fakeRunePanel;
        public TransitionPanel transitionPanel;
        public SceneManager sceneManager;
        public MusicManager musicManager;
        public Map map;
        public MapPanel mapPanel;
        public StartPanel startPanel;
        public Capsule capsule;
        public ReferenceLibrary referenceLibrary;
        public RectTransform canvasPanel;
        public CursorMove cursor;

        [Space]
        public ItemFeedback itemGainPrefab;
        public ItemFeedback itemLossPrefab;
        public Debugger debugger;

        /// <summary>
        /// The running Ink story; it stays null until StartStory, and RefreshView and the choice
        /// callbacks read it without a check.
        /// </summary>
        private Ink.Runtime.Story story;
        /// <summary>
        /// Extra seconds from a wait tag, added after the longest emote in
        /// WaitAndApplyCharacterCommands.
        /// </summary>
        private float currentWaitingTime = 0f;

        /// <summary>
        /// Results of the tag parse of the latest story line. They stay set until the next line is
        /// parsed, so a held line still applies its own tag commands when it is replayed.
        /// </summary>
        private string currentBackgroundChange = null;
        private List<EmoteCommand> currentEmoteCommands = new List<EmoteCommand>();
        private List<Emote> currentEmotes = new List<Emote>();
        private TransitionType? currentTransition = null;
        private FocusCommand? currentFocusCommand = null;
        private MapCommandType? currentMapPanelCommand = null;
        private List<MusicCommand> currentMusicCommands = new List<MusicCommand>();
        private bool deleteLocationCommand = false;
        private bool endCommand = false;
        private CapsuleCommandType? capsuleCommand = null;
        private bool wipeCharCommand = false;

        /// <summary>
        /// Set by HandleFocusCommand; WaitAndApplyCharacterCommands waits for it, so emotes start
        /// only after the camera focus ends.
        /// </summary>
        private Coroutine focusCoroutine = null;
        /// <summary>
        /// Set at the end of each RefreshNarrativeContent; WaitAndShowNarrativeContent waits on it
        /// before the choices appear.
        /// </summary>
        private Coroutine emoteCoroutine = null;
        private Coroutine showTextCoroutine = null;
        private bool firstRefresh = true;
        /// <summary>
        /// True when the line loop stopped at a pause point; the next left click clears it and
        /// refreshes to continue.
        /// </summary>
        private bool paused = false;

        /// <summary>
        /// holdText makes the loop replay holdedText instead of continuing the story; holdChar does
        /// the same for holdedChar, so a held line keeps its speaker.
        /// </summary>
        private bool holdText = false;
        private bool holdChar = false;
        private string holdedText = "";
        private Character holdedChar = null;

        /// <summary>
        /// While true, RefreshView does nothing. Only RefreshView(true) clears it, and the
        /// transition, map and ritual callbacks call that when they end.
        /// </summary>
        private bool locked = false;
        /// <summary>
        /// False while shown text is still appearing; a click then skips to the end of the text
        /// instead of advancing the story.
        /// </summary>
        private bool available = true;
        /// <summary>
        /// Delayed steps started by WaitAndShowNarrativeContent; RefreshView stops them when a
        /// click skips the text, so they cannot fire twice.
        /// </summary>
        private Coroutine showChoicesDelayed = null;
        private Coroutine setAvailableDelayed = null;
        private Coroutine setupRunePanel = null;
        
        /// <summary>
        /// Player items and companions, built again from the start lists on each StartStory.
        /// </summary>
        private EnumerableDatabase inventory;
        private EnumerableDatabase companions;

        private Deck deck;
        /// <summary>
        /// Maps speaker names in lines and choices to characters; a new instance is made on each
        /// StartStory.
        /// </summary>
        [SerializeField, ReadOnly] private CharacterAliases characterAliases;
        /// <summary>
        /// Kept so a new refresh can stop the previous wait before starting its own.
        /// </summary>
        public Coroutine showNarrativeContentDelayed = null;
        /// <summary>
        /// True while a dealboard is open. RefreshChoices builds no buttons then, because DealStart
        /// binds the choices itself.
        /// </summary>
        private bool isDealing = false;
        /// <summary>
        /// Set by HandleTransitions so the replayed line does not apply background, focus and map
        /// commands a second time after the transition already applied them. It is cleared after
        /// each loop turn.
        /// </summary>
        private bool didScreenTransition = false;

        /// <summary>
        /// Seeds the hash and registers the reference library in Awake, which Unity runs before any
        /// Start, so other components can use the instance from their Start.
        /// </summary>
        void Awake() {
            Toolkit.InitXXHash(UnityEngine.Random.Range(0, 1000000));
            ReferenceLibrary.SetInstance(referenceLibrary);
        }

        // Start is called before the first frame update
        void Start() {
            // The story starts only from the start button, through the Loading coroutine.
            startPanel.startButton.onClick.AddListener(() => {
                StartCoroutine(Loading());
            });
        }

        // Update is called once per frame
        void Update() {
            // A left click either resumes a paused line loop, or, while text is still appearing,
            // makes RefreshView jump to the end of the text. paused is cleared after that refresh
            // because RefreshView sets it in that case.
            if (Input.GetMouseButtonDown(0)) {
                if (paused) {
                    paused = false;
                    RefreshView();
                } else if (available == false) {
                    RefreshView();
                    paused = false;
                }
            }
        } 

        /// <summary>
        /// Hides the cursor while the loading animation runs, then starts the story before fading
        /// the start panel out.
        /// </summary>
        private IEnumerator Loading() {
            Coroutine loadingAnimation = startPanel.Loading();
            cursor.Disable();
            yield return loadingAnimation;
            cursor.Enable();
            StartStory();
            startPanel.FadeOff();
        }

        // Creates a new Story object with the compiled story which we can then play!
        void StartStory() {
            // Reseeded on every run, so a restart does not reuse the seed of the previous run.
            Toolkit.InitXXHash(UnityEngine.Random.Range(0, 1000000));
            locked = false;
            paused = false;

            referenceLibrary.BuildFinders();
            story = new Ink.Runtime.Story(inkJSONAsset.text);

            inventory = new EnumerableDatabase("inventory");
            itemsAtStart.ForEach(t => inventory.AddInstance(referenceLibrary.InstantiateTemplate(t)));

            companions = new EnumerableDatabase("companions");
            companionsAtStart.ForEach(t => companions.AddInstance(referenceLibrary.InstantiateTemplate(t)));

            runes.ForEach(r => r.Build());

            storyteller.Init();
            // The handler is taken off before it is added, so a restart registers it only once.
            storyteller.onTimeOfDayChanged -= mapPanel.OnTimeOfDayChanged;
            storyteller.onTimeOfDayChanged += mapPanel.OnTimeOfDayChanged;
            // Written before InkBridge.Init and the first RefreshView, so the story's opening
            // lines already see it.
            story.variablesState[InkBridge.INKVAR_DOINTRO] = doIntro;
            doIntro = false;
            
            // The map panel starts stowed; a map tag or a map action shows it later.
            mapPanel.Stow();

            capsule.Init();
            characterAliases = new CharacterAliases();

            // Both receive the story, databases and aliases built above, so this must come after
            // them and before the first refresh.
            debugger.Init(story, inventory, companions, storyteller, map, this);
            InkBridge.Init(story, inventory, companions, storyteller, characterAliases, map, capsule);
            // First refresh: shows the opening lines and then the choices.
            RefreshView();
        }

        /// <summary>
        /// Returns to the start panel and resets the flow fields so the start button can run
        /// StartStory again. The panels are enabled again because a deal or a map action may have
        /// disabled them.
        /// </summary>
        public void EndStory () {
            startPanel.FadeIn();
            narrativePanel.CleanNarrativePanel();

            locked = true;
            paused = true;
            holdChar = false;
            focusCoroutine = null;
            emoteCoroutine = null;
            showTextCoroutine = null;
            firstRefresh = true;
            paused = false;
            holdText = false;
            holdedText = "";
            holdedChar = null;
            locked = false;
            available = true;
            showChoicesDelayed = null;
            setAvailableDelayed = null;
            setupRunePanel = null;
            isDealing = false;
            didScreenTransition = false;

            narrativePanel.Enable();
            choicePanel.Enable();
        }

        /// <summary>
        /// Central step, called after a click, a choice or the end of a transition. When available,
        /// it continues the story and, unless a transition or the end took over, builds the choices
        /// and schedules the rest of the display. When not available, the text is still appearing,
        /// so it jumps to the end and shows the choices and the rune panel at once.
        /// </summary>
        void RefreshView(bool unlock = false) {
            if (unlock) {
                locked = false;
            }
            if (locked) {
                return;
            }

            if (available) {

                UpdateInkVariables();

                narrativePanel.OnRefreshView();
                choicePanel.OnRefreshView();
                fakeRunePanel.OnRefreshView();

                // RefreshNarrativeContent returns true only when a transition started or the story
                // ended; those paths handle the rest of this refresh.
                bool showingText = RefreshNarrativeContent();
                if(!showingText) {
                    // While paused, lines are still waiting, so no choices are built yet.
                    if (paused == false) {
                        RefreshChoices();
                    }
                    narrativePanel.OnFastForward();
                    if (showNarrativeContentDelayed != null) {
                        StopCoroutine(showNarrativeContentDelayed);
                    }
                    // Replaces any earlier pending wait, so only one set of delayed choice and
                    // availability steps runs.
                    showNarrativeContentDelayed = StartCoroutine(WaitAndShowNarrativeContent());
                } else {
                    return;
                }

            } else { // if(!available)
                // Marked paused so that Update clears it after this refresh. The pending delayed
                // steps are stopped and their work is done here at once.
                paused = true;
                narrativePanel.OnFastForward();
                if(showChoicesDelayed != null) {
                    StopCoroutine(showChoicesDelayed);
                }
                if(setAvailableDelayed != null) {
                    StopCoroutine(setAvailableDelayed);
                }
                if(setupRunePanel != null) {
                    StopCoroutine(setupRunePanel);
                }

                choicePanel.OnDisplayedAllText();
                fakeRunePanel.OnDisplayedAllText();
                available = true;
            }

            // Ink errors raised during this refresh are written to the log.
            if (story.currentErrors != null) {
                foreach (var t in story.currentErrors) {
                    Debug.LogError(t);
                }
            }
        }

        /// <summary>
        /// Waits for this refresh's emotes, then asks the narrative panel how long the text will
        /// take and delays the rune panel, the choices and availability by that time. Example:
        /// emotes lasting 1.5 s and text lasting 2 s make the choices appear about 3.5 s after the
        /// refresh.
        /// </summary>
        IEnumerator WaitAndShowNarrativeContent() {
            if (emoteCoroutine != null) {
                yield return emoteCoroutine;
            }

            narrativePanel.OnDisplayedAllText(out float displayDuration);
            setupRunePanel = StartCoroutine(WaitAndSetupRunePanel(displayDuration));
            showChoicesDelayed = StartCoroutine(WaitAndShowChoices(displayDuration));
            setAvailableDelayed = StartCoroutine(WaitAndSetAvailable(displayDuration));
        }

        IEnumerator WaitAndShowChoices(float _waitTime) {
            yield return new WaitForSeconds(_waitTime);
            choicePanel.OnDisplayedAllText();
        }

        IEnumerator WaitAndSetupRunePanel(float _waitTime) {
            yield return new WaitForSeconds(_waitTime);
            fakeRunePanel.OnDisplayedAllText();
        }

        IEnumerator WaitAndSetAvailable(float _waitTime) {
            yield return new WaitForSeconds(_waitTime);
            available = true;
        }

        /// <summary>
        /// Continues the story line by line until it can't, until a pause point, or until a line
        /// must wait, gathering the shown text into one block with its speaker. Returns true only
        /// when a transition or the end of the story took over. Otherwise it starts the emotes,
        /// hands the block to the narrative panel and returns false.
        /// </summary>
        bool RefreshNarrativeContent() {
            Character lastSpoke = null;
            bool isSpeaking = false;
            // Starts true, so the first text line of a refresh never pauses for a speaker change.
            bool lastNarrative = true;
            bool hasDealBoard = false;
            string resultText = "";
            currentEmotes.Clear();
            // holdText lets the loop run once more for a held line even when the story cannot
            // continue.
            while ((story.canContinue || holdText) && !paused) {
                bool newCharacter = false;
                string text;

                if (!holdText) {
                    text = story.Continue();
                    debugger.AddInkLine(text);

                    // A deal start line is held for one turn, so any text before it is shown
                    // first, and DealStart runs when the line is replayed.
                    if (InkParser.ParseDealStart(text)) {
                        hasDealBoard = true;
                        holdText = true;
                    }

                    // custom functions, currently just user input
                    text = InkParser.ParseCustomFunctions(text);

                    InkParser.ParseAllTags(
                        story.currentTags,
                        out currentBackgroundChange,
                        out currentEmoteCommands,
                        out currentFocusCommand,
                        out currentTransition,
                        out currentMusicCommands,
                        out currentWaitingTime,
                        out currentMapPanelCommand,
                        out deleteLocationCommand,
                        out endCommand,
                        out capsuleCommand,
                        out wipeCharCommand
                    );

                    // Kept so the line can be replayed if it is held below.
                    holdedText = text;
                    if (currentTransition != null) { // on screen transition, letting new screen settle before showing new text
                        HandleTransitions((TransitionType)currentTransition, currentBackgroundChange, currentFocusCommand);
                        // The held line is replayed by the RefreshView(true) that the transition
                        // calls when it ends.
                        holdText = true;
                        return true;
                    }

                } else {
                    // Replays the held line; the tag fields still hold the commands parsed from
                    // it.
                    text = holdedText;
                    holdedText = "";
                    holdText = false;
                }

                // A manual pause drops its own text. It stops the loop only when this refresh
                // already has text or the line carries tags, so a pause with neither is passed
                // over.
                if (InkParser.ParseManualPause(text)) {
                    text = "";
                    if (resultText != "" || story.currentTags.Count > 0) {
                        paused = true;
                    }

                } else if (hasDealBoard && holdText) {
                    text = "";
                    if (resultText != "" || story.currentTags.Count > 0) {
                        paused = true;
                    }

                } else {
                    text = text.Trim();

                    // Replayed deal start: DealStart consumes the remaining story lines as deal
                    // parameters.
                    if (InkParser.ParseDealStart(text)) {
                        DealStart();
                        text = "";

                    } else if (InkParser.ParseMapAction(text)) {
                        // MapActionStart drains the remaining lines and locks. SHOW is set so that
                        // the map panel opens when this turn's commands run.
                        MapActionStart();
                        currentMapPanelCommand = MapCommandType.SHOW;
                        text = "";

                    } else if (InkParser.ParseFeedback(text, out string statName)) {
                        switch (statName) {
                            case InkBridge.INKVAR_CONSISTENCY:
                                storyteller.OnConsistencyChanged((float)Toolkit.TryCoerce<float>(story.variablesState[InkBridge.INKVAR_CONSISTENCY]), false);
                                break;
                            case InkBridge.INKVAR_TIMEOFDAY:
                                storyteller.OnTimeOfDayChanged((float)Toolkit.TryCoerce<float>(story.variablesState[InkBridge.INKVAR_TIMEOFDAY]), false);
                                break;
                            case InkBridge.INKACTION_GAINITEM:
                                var gainedItem = UniqueObject<DataElement>.FindById<Item>(storyteller.lastGainedItem);
                                Debugger.Feedback("Gain item", Color.white, itemGainFeedback(gainedItem), itemGainPrefab.GetDuration());
                                
                                break;
                            case InkBridge.INKACTION_LOOSEITEM:
                                var lostItem = UniqueObject<DataElement>.FindById<Item>(storyteller.lastLostItem);
                                Debugger.Feedback("Loose item", Color.white, itemLossFeedback(lostItem), itemLossPrefab.GetDuration());
                                break;
                            default:
                                Debug.LogError("UNKNOW FEEDBACK :" + statName);
                                break;
                        }
                        
                        text = "";

                    } else {
                        // Untagged lines keep the speaker of the previous line, so they join that
                        // line's block.
                        Character currentSpeaker = lastSpoke;

                        // After a pause for a speaker change, the held speaker is reused, because
                        // the tag was already removed from the held text.
                        if(!holdChar) {
                            if (InkParser.ParseAndExtractCharacter(text, characterAliases, companions, out Character speaker)) {
                                currentSpeaker = speaker;
                                // id of current speaker
                                isSpeaking = true;

                                newCharacter = true;
                                text = InkParser.RemoveCharacterTag(text);
                                holdedText = text;
                            }

                            characterAliases.RegisterCharacterDialog(speaker);
                        } else {
                            currentSpeaker = holdedChar;
                            holdChar = false;
                        }

                        // new character in dialog
                        if (text.Length > 0) {
                            // A tagged line, or a different speaker, after text in this refresh
                            // ends the block: the line and its speaker are held and the loop
                            // pauses, so each click shows one speaker's block. Example: narration
                            // followed by a tagged line shows the narration, and the tagged line
                            // waits for the next click.
                            if ((currentSpeaker != lastSpoke || newCharacter) && lastNarrative == false) {
                                paused = true;
                                holdText = true;
                                holdChar = true;
                                holdedChar = currentSpeaker;

                                lastNarrative = true;
                            } else {
                                lastNarrative = false;
                            }

                            // lastSpoke is the speaker of the block being built and is passed to
                            // the narrative panel at the end.
                            if (!holdText) { lastSpoke = currentSpeaker; }
                        }

                        // handle applications of emotes
                        if (!holdText) {
                            // Emotes need a speaker; with no speaker, the emote tags of the line
                            // are dropped.
                            if (currentEmoteCommands.Count > 0 && currentSpeaker != null) {
                                foreach (var command in currentEmoteCommands) {
                                    Emote emote = new Emote(command.type, currentSpeaker, command.argument);
                                    currentEmotes.Add(emote);
                                    
                                    if (currentSpeaker != null) {
                                        if (emote.type == EmoteType.INSIDE) {
                                            currentSpeaker.SetInside();

                                        } else if (emote.type == EmoteType.OUTSIDE) {
                                            currentSpeaker.SetOutside();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Commands of a held line wait for its replay.
                if(!holdText) {
                    if (!didScreenTransition) {
                        HandleGraphicCommands();
                    }
                    HandleGenericCommands();

                    if (endCommand) {
                        EndStory();
                        return true;
                    }
                }
                didScreenTransition = false;

                // assemble result text
                if (!holdText && text.Length > 0) {
                    // Lines are joined with one newline, and none is added after text that already
                    // ends with one. Example: "A" then "B" gives "A\nB".
                    resultText += (resultText.Length > 0 && !resultText.EndsWith("\n") ? "\n" + text : text);
                }
            }

            // Started even with no emotes, so WaitAndShowNarrativeContent always waits for this
            // refresh's focus and wait time.
            emoteCoroutine = StartCoroutine(WaitAndApplyCharacterCommands(currentEmotes));

            // anything to print?
            if (resultText.Length > 0) {
                narrativePanel.AddContentViewCreation(resultText, lastSpoke, isSpeaking);
                // Marks the text as still appearing until WaitAndSetAvailable or a click sets the
                // flag back.
                available = false;
            }

            return false;
        }

        /// <summary>
        /// Builds buttons for the current choices, according to the kind each choice's text parses
        /// as. specificChoiceQuantity counts offered choices, leaving out inline and fallback ones.
        /// A choice-dependent choice is offered only when the count so far lies in its range; when
        /// nothing was counted, the last fallback choice is taken at once. Example: a range of 0 to
        /// 0 offers the choice only if no earlier choice in the list was counted.
        /// </summary>
        void RefreshChoices() {
            List<Ink.Runtime.Choice> choices = story.currentChoices;
            int specificChoiceQuantity = 0;

            if (choices.Count > 0 && !isDealing) {
                Ink.Runtime.Choice previousChoice = null;
                // The characters of the choices taken before are forgotten; those of these
                // choices are kept for the nochoice requests of the lines that follow.
                characterAliases.EmptyChoiceCharacters();

                for (int i = 0; i < choices.Count; i++) {
                    debugger.AddInkLine(choices[i].text + "\n");

                    if (InkParser.ParseAndExtractCharacter(choices[i].text, characterAliases, companions, out Character choiceCharacter)) {
                        characterAliases.RegisterCharacterChoice(choiceCharacter);
                    }
                    // The speaker tag is removed before the kind parsers see the text.
                    choices[i].text = InkParser.RemoveCharacterTag(choices[i].text);
                    if (InkParser.ParseInlineChoice(choices[i], out string visibleText)) {
                        InlineChoice(choices[i], visibleText);

                    } else if (InkParser.ParseItemChoice(choices[i], out visibleText, out string request, out int specifyInventory)) {
                        // An item choice counts only when its query found at least one item.
                        if(ObjectChoice(choices[i], visibleText, request, specifyInventory)) {
                            specificChoiceQuantity++;
                        }

                    } else if(InkParser.ParseCompanionChoice(choices[i], out visibleText, out request, out specifyInventory)) {
                        choices[i].text = visibleText;
                        CompanionChoice(choices[i]);
                        specificChoiceQuantity++;

                    } else if(InkParser.ParseRuneChoice(choices[i], out visibleText, out request)) {
                        // completely replace node
                        fakeRunePanel.Activate();

                        specificChoiceQuantity++;

                    } else if(InkParser.ParseFallbackChoice(choices[i], out visibleText)) {
                        // Fallback choices get no button; the last one in the list is kept as the
                        // backup.
                        previousChoice = choices[i];
                        choices[i].text = visibleText;

                    } else if(InkParser.ParseChoiceDependentChoice(choices[i], out visibleText, out int fromChoice, out int toChoice)) {
                        if(specificChoiceQuantity >= fromChoice && specificChoiceQuantity <= toChoice) {
                            choices[i].text = visibleText;
                            RegularChoice(choices[i]);
                            specificChoiceQuantity++;
                        }

                    } else {
                        RegularChoice(choices[i]);
                        specificChoiceQuantity++;
                    }
                }

                // no conditional choice worked, we choose backup option
                if(specificChoiceQuantity <= 0 && previousChoice != null) {
                    story.ChooseChoiceIndex(previousChoice.index);
                    // Taking the backup continues the story through a new refresh right away.
                    RefreshView();
                }

            }
        }

        /// <summary>
        /// Writes the trailer's map position into the story before lines are continued, so story
        /// conditions see the trailer's current position.
        /// </summary>
        void UpdateInkVariables() {
            story.variablesState[InkBridge.INKVAR_COORDINATES_X] = map.trailer.mapPosition.x;
            story.variablesState[InkBridge.INKVAR_COORDINATES_Y] = map.trailer.mapPosition.y;
        }

        /**
         * returns true if a transition was started, false if currently locked
         */
        bool HandleTransitions(TransitionType _transition, string _backgroundChange, FocusCommand? _focusCommand) {
            float onWipeFocusDelay = 0;

            if (locked) {
                return false;
            }

            // Copied now, like wipeChar below, so the delayed callbacks use this line's commands.
            var panCommand = currentMapPanelCommand;
            switch (_transition) {
                // wipes are processed differently
                case TransitionType.WIPE:
                    didScreenTransition = true;
                    bool wipeChar = wipeCharCommand;
                    StartCoroutine(narrativePanel.Wipe(null, () => {
                        // we prepare backgound on half transition
                        if (_backgroundChange != null) {
                            sceneManager.SwitchBackgroundImmediate(referenceLibrary.GetBackground(_backgroundChange));
                        }
                        HandleFocusCommand(_focusCommand, out onWipeFocusDelay);
                        // The refresh and the map command wait for the prefocus delay that the
                        // focus returned.
                        this.Schedule(() => {
                            if (wipeChar) {
                                CharacterGraphic.ClearAllCharacters();
                            }
                            RefreshView(true);
                            if(panCommand != null) {
                                HandleMapPanelCommand(panCommand);
                            }
                        }, onWipeFocusDelay);
                    }));
                    // Locked at once so clicks during the wipe do nothing; RefreshView(true) in
                    // the callback unlocks it.
                    locked = true;
                    return true;

                default:
                    didScreenTransition = true;
                    transitionPanel.DoTransition(_transition,
                        () => { //onHalfTransition
                            // The narrative panel is cleared halfway through, while the screen is
                            // covered.
                            narrativePanel.CleanNarrativePanel();
                        },
                        () => { //onDone
                            // we prepare background on half transition
                            CharacterGraphic.ClearAllCharacters();
                            // Characters are cleared, then the targets of emotes gathered before
                            // the transition line are shown at once, except for HIDE emotes.
                            foreach (var emote in currentEmotes) {
                                if(emote.type != EmoteType.HIDE) {
                                    emote.target.GetCharacterGraphic().ShowInstant();
                                }
                            }
                            if (_backgroundChange != null) {
                                sceneManager.SwitchBackgroundImmediate(referenceLibrary.GetBackground(_backgroundChange));
                            }
                            HandleFocusCommand(_focusCommand, out float _);
                            if(panCommand != null) {
                                HandleMapPanelCommand(panCommand);
                            }
                        },
                        () => { //afterTransition
                            // The held line is replayed only after the transition has fully ended.
                            RefreshView(true);
                        });
                    locked = true;
                    return true;
            }
        }

        /// <summary>
        /// Applies the background, focus and map panel commands of a line that is not being
        /// replayed after a screen transition.
        /// </summary>
        void HandleGraphicCommands() {
            if (currentBackgroundChange != null) {
                sceneManager.SwitchBackgroundImmediate(referenceLibrary.GetBackground(currentBackgroundChange));
            }

            // we wait for sceneManager to end if necessary
            HandleFocusCommand(currentFocusCommand, out float onWipeFocusDelay);
            
            // careful, those need to be handled after scenemanager in case of focus command from scene and map
            if (currentMapPanelCommand != null) {
                // The map panel command waits for the prefocus delay of the focus.
                StartCoroutine(WaitAndHandleMapPanelCommand(currentMapPanelCommand, onWipeFocusDelay));
            }
        }

        /// <summary>
        /// Gives focusCoroutine a length equal to the focus duration, for
        /// WaitAndApplyCharacterCommands to wait on.
        /// </summary>
        IEnumerator WaitForFocusEnd(float _duration) {
            if (_duration > 0) {
                yield return new WaitForSeconds(_duration);
            }
        }

        // we hope focus will not need to be called in the tiny [_preFocusDuration] window between end of wipe and completion of focus
        void HandleFocusCommand(FocusCommand? _focusCommand, out float prefocusDuration) {
            // When the current line also hides the map panel, the hide time is passed to the
            // focus. This is read from the currentMapPanelCommand field, whatever focus command is
            // passed in.
            float panOutDuration = 0f;
            if(currentMapPanelCommand == MapCommandType.HIDE) {
                panOutDuration = mapPanel.GetHideDuration();
            }

            if (_focusCommand != null) {
                var target = ((FocusCommand)_focusCommand).target;
                if(((FocusCommand)_focusCommand).characterTarget != null) {
                    // A character target replaces the plain target with that character's scene
                    // location when the alias resolves; otherwise the plain target is kept.
                    var characterTarget = characterAliases.GetCharacter(((FocusCommand)_focusCommand).characterTarget);
                    if(characterTarget != null) {
                        target = characterTarget.GetSceneLocation();
                    }
                }
                sceneManager.Focus(target, ((FocusCommand)_focusCommand).type, panOutDuration, out float focusDuration, out prefocusDuration);
                focusCoroutine = StartCoroutine(WaitForFocusEnd(focusDuration));
            } else {
                // No focus means no delay, and focusCoroutine keeps its earlier value.
                prefocusDuration = 0f;
            }
        }

        void HandleMapPanelCommand(MapCommandType? command) {
            if (command != null) {
                switch (command) {
                    case MapCommandType.SHOW:
                        mapPanel.Show();
                        sceneManager.ResetMapZoom();
                        break;
                    // HIDE and STOW enable the choice and narrative panels again, because
                    // MapActionStart disabled them.
                    case MapCommandType.HIDE:
                        mapPanel.Hide();
                        mapPanel.Deactivate();
                        choicePanel.Enable();
                        narrativePanel.Enable();
                        break;
                    case MapCommandType.STOW:
                        mapPanel.Stow();
                        mapPanel.Deactivate();
                        choicePanel.Enable();
                        narrativePanel.Enable();
                        break;
                    case MapCommandType.PANORAMA:
                        sceneManager.ResetMapZoom();
                        mapPanel.Show();
                        map.RevealLocations();
                        sceneManager.Panorama();
                        break;
                }
            }
        }

        IEnumerator WaitAndHandleMapPanelCommand(MapCommandType? command, float duration) {
            // With no positive duration there is no yield, so the command runs during
            // StartCoroutine itself.
            if(duration > 0) {
                yield return new WaitForSeconds(duration);
            }
            HandleMapPanelCommand(command);
        }

        /// <summary>
        /// Music, location and capsule commands run for every line that is not held, even one
        /// replayed after a screen transition.
        /// </summary>
        void HandleGenericCommands() {
            foreach(var c in currentMusicCommands) {
                musicManager.Command(c);
            }

            if (deleteLocationCommand) {
                map.DisableLastLocation();
            }
            if (capsuleCommand != null) {
                switch(capsuleCommand) {
                    case CapsuleCommandType.RITUAL:
                        // The ritual locks and pauses the flow until its callback resumes it with
                        // RefreshView(true). The story's days-elapsed value is cast to int, so it
                        // must hold an int.
                        locked = true;
                        paused = true;
                        capsule.RuneRitual((int)story.variablesState[InkBridge.INKVAR_DAYS_ELAPSED], () => {
                            paused = false;
                            RefreshView(true);
                        });
                        break;
                    case CapsuleCommandType.SHOW:
                        capsule.Show();
                        break;
                    case CapsuleCommandType.HIDE:
                        capsule.Hide();
                        break;
                    case CapsuleCommandType.HIDE_INSERT:
                        capsule.HideInsert();
                        break;
                    case CapsuleCommandType.SHOW_INSERT:
                        capsule.FeedbackInsert(null);
                        break;
                }
            }
        }

        /// <summary>
        /// Starts after the focus ends and finishes after the longest emote plus the wait tag.
        /// Example: emotes of 0.5 s and 1.2 s with a 0.3 s wait tag make it last 1.5 s after the
        /// focus.
        /// </summary>
        IEnumerator WaitAndApplyCharacterCommands(List<Emote> _emotes) {
            if(focusCoroutine != null) {
                yield return focusCoroutine;
            }

            // The wait lasts as long as the longest emote, so emotes run in parallel and a
            // follow-up starts only after all of them end, plus the time of a wait tag.
            float longestDuration = 0;

            foreach (var emote in _emotes) {

                // who needs to emote?
                if (emote.target != null) {
                    ApplyCharacterCommand(emote.target, emote, out float duration);
                    longestDuration = Mathf.Max(duration, longestDuration);
                }
            }

            yield return new WaitForSeconds(longestDuration + currentWaitingTime);
        }

        void ApplyCharacterCommand(Character _character, Emote _emote, out float _duration) {
            _character.ApplyEmote(_emote, out _duration);
        }

        /// <summary>
        /// Regular and companion choices differ only in the panel method used; both pick the choice
        /// on click.
        /// </summary>
        void RegularChoice(Ink.Runtime.Choice c) {
            choicePanel.NewRegularChoice(c.text, choiceCallback(c));
        }

        void CompanionChoice(Ink.Runtime.Choice c) {
            choicePanel.NewCompanionChoice(c.text, choiceCallback(c));
        }

        /// <summary>
        /// Queries the player's inventory with the choice's request, or the database with the given
        /// id when specifyInventory is zero or more. The button lists the matching items and passes
        /// the inappropriate ones on to the callback. Returns whether a button was made.
        /// </summary>
        bool ObjectChoice(Ink.Runtime.Choice choice, string visibleText, string request, int specifyInventory) {
            EnumerableDatabase availableInventory = inventory;
            if(specifyInventory >= 0) {
                availableInventory = UniqueObject<DataElement>.FindById<EnumerableDatabase>(specifyInventory);
            }

            int id = Queries.NewQuery_Advanced(availableInventory, request, out List<AttributeDatabase> newChoices, out List<AttributeDatabase> inappropriateChoices);
            if(newChoices.Count > 0) {
                choicePanel.NewObjectChoice(visibleText, newChoices, objectChoiceCallback(choice, inappropriateChoices));
            }

            return newChoices.Count > 0;
        }

        /// <summary>
        /// A null grabbed word gives a drop picto; otherwise a grab picto is queued. Both pick the
        /// choice when used.
        /// </summary>
        void RuneChoice(Ink.Runtime.Choice choice, string runeName, string grabbedWord) {
            if(grabbedWord == null) {
                runePanel.NewDropPicto(runeName, dropRuneCallback(choice, runeName));

            } else {
                runePanel.AddNewGrabPictoCreationToQueue(runeName, grabbedWord, grabRuneCallback(choice, runeName));
            }
        }

        /// <summary>
        /// Inline choices show their link text and pick the choice like a regular button.
        /// </summary>
        void InlineChoice(Ink.Runtime.Choice c, string linkText) {
            choicePanel.NewInlineChoice(linkText, choiceCallback(c));
        }

        /// <summary>
        /// Reads every remaining story line as a deal parameter, prices both inventories with the
        /// modifiers, binds the SUCCESS and FAIL choices and opens the dealboard. While the
        /// dealboard is open, isDealing keeps RefreshChoices from building buttons, and the choice
        /// and narrative panels are disabled.
        /// </summary>
        void DealStart() {
            Dealboard dealboard = narrativePanel.CreateDealboard();
            
            Character speaker = null;
            EnumerableDatabase sellerInventory = null;

            // -1 is kept for both caps unless a MAXBUY or MAXSELL line sets them.
            int maxGain = -1;
            int maxPay = -1;
            float leftToPay = 0f;
            float moneyExpected = 0f;

            List<DealModifier> buyModifiers = new List<DealModifier>();
            List<DealModifier> sellModifiers = new List<DealModifier>();

            while(story.canContinue) {
                string text = story.Continue();
                DealParameter parameter = InkParser.ParseDealParameter(text, out text);
                text = text.Trim();

                switch (parameter) {
                    case DealParameter.SELLER:
                        speaker = characterAliases.GetCharacter(text);
                        sellerInventory = speaker.GetInventory();
                        // Modifiers apply in list order, with later ones winning, so the order of
                        // the SELLER line and the SELLS or BUYS lines decides which multiplier an
                        // item keeps.
                        buyModifiers.AddRange(speaker.template.buyModifiers);
                        sellModifiers.AddRange(speaker.template.sellModifiers);
                        break;

                    case DealParameter.BALANCE:
                        // A zero or positive balance adds to moneyExpected; a negative one adds
                        // its size to leftToPay. Example: -20 raises leftToPay by 20. The
                        // invariant culture makes the dot the decimal mark.
                        float diff = float.Parse(text, CultureInfo.InvariantCulture);
                        if(diff >= 0) {
                            moneyExpected += diff;
                        } else {
                            leftToPay -= diff;
                        }
                        break;

                    case DealParameter.SELLS:
                        sellModifiers.Add(InkParser.ParseDealModifier(text));
                        break;

                    case DealParameter.BUYS:
                        buyModifiers.Add(InkParser.ParseDealModifier(text));
                        break;

                    case DealParameter.MAXBUY:
                        maxPay = int.Parse(text);
                        break;

                    case DealParameter.MAXSELL:
                        maxGain = int.Parse(text);
                        break;
                }
            }

            // A null content gives an empty list.
            var contentSelf = inventory.GetContent() != null ? inventory.GetContent().ConvertAll( a => {
                return new ValuedItem(a as Item);
                }) : new List<ValuedItem>();
            var contentSeller = sellerInventory.GetContent() != null ? sellerInventory.GetContent().ConvertAll( a => {
                return new ValuedItem(a as Item);
                }) : new List<ValuedItem>();
            
            // The player's items take the buy modifiers and the seller's items the sell modifiers.
            DealApplyModifiers(contentSelf, inventory, buyModifiers);
            DealApplyModifiers(contentSeller, sellerInventory, sellModifiers);

            Action successCallback = null;
            Action failCallback = null;
            // Each callback picks its choice and then enables the panels again; choices with any
            // other text are ignored.
            foreach (var choice in story.currentChoices) {
                switch(choice.text) {
                    case "SUCCESS":
                        successCallback += choiceCallback(choice);
                        successCallback += choicePanel.Enable;
                        successCallback += narrativePanel.Enable;
                        break;

                    case "FAIL":
                        failCallback += choiceCallback(choice);
                        failCallback += choicePanel.Enable;
                        failCallback += narrativePanel.Enable;
                        break;
                }
            }

            dealboard.InitDeal( 
                speaker, contentSelf, contentSeller,
                onDealSuccess(sellerInventory, successCallback),
                onDealFail(dealboard, failCallback),
                moneyExpected, leftToPay, null, null, maxPay, maxGain
            );

            isDealing = true;
            choicePanel.Disable();
            narrativePanel.Disable();
        }

        /// <summary>
        /// Sets each item's multiplier from the modifiers in order, with a later match winning. The
        /// request "all" sets every item; any other request is run as a query on the container and
        /// matched by item id. Items left with a negative multiplier are then removed.
        /// </summary>
        void DealApplyModifiers(List<ValuedItem> _items, EnumerableDatabase _container, List<DealModifier> _dealModifiers) {
            foreach(var mod in _dealModifiers) {
                if(mod.request == "all") {
                    for(int i = 0; i < _items.Count; i++) {
                        _items[i].valueMultiplier = mod.multiplier;
                    }
                    continue;
                }
                int query = Queries.NewQuery(_container, mod.request, out int elements);
                for(int i = 0; i < elements; i++) {
                    int element = Queries.GetQueryElement(query, i);
                    for(int j = 0; j < _items.Count; j++) {
                        if(_items[j].item.id == element) {
                            _items[j].valueMultiplier = mod.multiplier;
                        }
                    }
                }
            }

            // by default, items that aren't modified at all are unsellable
            for(int i = 0; i < _items.Count; i++) {
                if(_items[i].valueMultiplier < 0) {
                    _items.RemoveAt(i);
                    // Steps back so the item that moved into this slot is checked too.
                    i--;
                }
            }
        }

        /// <summary>
        /// Moves the traded items between the player's and the seller's inventories, then ends the
        /// deal state and removes the dealboard.
        /// </summary>
        void DealEnd(List<Item> himToMe, List<Item> meToHim, Dealboard _dealboard, EnumerableDatabase _sellerInventory) {
            foreach(Item i in himToMe) {
                inventory.AddInstance(i);
                _sellerInventory.RemoveInstance(i);
            }
            foreach(Item i in meToHim) {
                inventory.RemoveInstance(i);
                _sellerInventory.AddInstance(i);
            }

            isDealing = false;

            narrativePanel.CleanDealboard(_dealboard);
        }

        // map action with reached location, encounter, day end or exit callbacks
        void MapActionStart() {
            // The text and tags of the remaining lines are dropped; only the choices matter here.
            while (story.canContinue) {
                story.Continue();
            }

            // Each named choice becomes a map, storyteller or map panel callback; choices with
            // other names are ignored.
            foreach (var choice in story.currentChoices) {
                switch (choice.text) {
                    case "REACH":
                        map.onReachLocation = reachLocationCallback(choice);
                        break;
                    case "ENCOUNTER":
                        map.onEncounter = encounterCallback(choice);
                        break;
                    case "DAY END":
                        storyteller.onDayEnd = dayEndCallback(choice);
                        break;
                    case "EXIT":
                        mapPanel.onExit = exitMapCallback(choice);
                        break;
                }
            }

            // user clicks on map now, lock
            locked = true;
            // The callbacks unlock the flow again through RefreshView(true).
            mapPanel.Activate();
            choicePanel.Disable();
            narrativePanel.Disable();
        }

        /// <summary>
        /// Picks the choice and refreshes; every button callback comes through here.
        /// </summary>
        void OnClickChoiceButton(Ink.Runtime.Choice choice) {
            story.ChooseChoiceIndex(choice.index);
            RefreshView();
        }

        void OnReachLocation(Ink.Runtime.Choice choice, LocationGraphic location) {
            // Written before the choice is picked, so the branch can read the deck and id of the
            // reached location.
            story.variablesState[InkBridge.INKVAR_DECK_LOCATION] = location.DeckId();
            story.variablesState[InkBridge.INKVAR_DECK_LOCATIONID] = location.id;

            story.ChooseChoiceIndex(choice.index);
            // RefreshView(true) undoes the lock set by MapActionStart; the encounter, day end and
            // exit handlers below do the same.
            RefreshView(true);
        }

        void OnEncounter(Ink.Runtime.Choice choice) {
            story.ChooseChoiceIndex(choice.index);
            RefreshView(true);
        }

        void OnDayEnd(Ink.Runtime.Choice choice) {
            story.ChooseChoiceIndex(choice.index);
            RefreshView(true);
        }

        void OnExitMap(Ink.Runtime.Choice choice) {
            story.ChooseChoiceIndex(choice.index);
            RefreshView(true);
        }

        /// <summary>
        /// Stores the picked object's id and name attribute, and whether it was among the
        /// inappropriate results, before picking the choice. With no list, the flag is false.
        /// </summary>
        void OnObjectChoose(Ink.Runtime.Choice choice, AttributeDatabase choiceObj, List<AttributeDatabase> inappropriateObjects) {
            story.variablesState[InkBridge.INKVAR_CHOICE_OBJECT] = choiceObj.id;
            story.variablesState[InkBridge.INKVAR_CHOICE_NAME] = choiceObj.GetValueFromPath("attributes.name");
            if(inappropriateObjects != null) {
                story.variablesState[InkBridge.INKVAR_CHOICE_INAPPROPRIATE] = inappropriateObjects.Contains(choiceObj);
            } else {
                story.variablesState[InkBridge.INKVAR_CHOICE_INAPPROPRIATE] = false;
            }

            story.ChooseChoiceIndex(choice.index);
            RefreshView();
        }

        /// <summary>
        /// Each callback factory captures its choice, so the button picks that exact choice later.
        /// </summary>
        Action choiceCallback(Ink.Runtime.Choice c) {
            return () => {
                OnClickChoiceButton(c);
            };
        }

        Action<AttributeDatabase> objectChoiceCallback(Ink.Runtime.Choice c, List<AttributeDatabase> inappropriates) {
            return (AttributeDatabase obj) => {
                OnObjectChoose(c, obj, inappropriates);
            };
        }

        Action dropRuneCallback(Ink.Runtime.Choice c, string runeName) {
            return () => {
                OnClickChoiceButton(c);
            };
        }

        Action grabRuneCallback(Ink.Runtime.Choice c, string runeName) {
            return () => {
                OnClickChoiceButton(c);
            };
        }

        Action encounterCallback(Ink.Runtime.Choice c) {
            return () => {
                // Once one map outcome fires, the day end callback is cleared so it cannot also
                // advance the story; both are done first, as a branch may come straight back to
                // the map.
                storyteller.onDayEnd = null;
                mapPanel.Deactivate();
                OnEncounter(c);
            };
        }

        Action<LocationGraphic> reachLocationCallback(Ink.Runtime.Choice c) {
            return (LocationGraphic l) => {
                storyteller.onDayEnd = null;
                mapPanel.Deactivate();
                OnReachLocation(c, l);
            };
        }

        Action dayEndCallback(Ink.Runtime.Choice c) {
            return () => {
                storyteller.onDayEnd = null;
                mapPanel.Deactivate();
                OnDayEnd(c);
            };
        }

        /// <summary>
        /// Clears only the day end callback before picking the exit choice.
        /// </summary>
        Action exitMapCallback(Ink.Runtime.Choice c) {
            return () => {
                storyteller.onDayEnd = null;
                OnExitMap(c);
            };
        }
        
        /// <summary>
        /// Returns the popup action rather than running it, so Debugger.Feedback decides when it
        /// runs. The popup is placed relative to canvasPanel.
        /// </summary>
        Action itemGainFeedback(Item _item) {
            return () => {
                ItemFeedback feedback = Instantiate(itemGainPrefab, canvasPanel, false);
                feedback.Activate(_item);
            };
        }

        Action itemLossFeedback(Item _item) {
            return () => {
                ItemFeedback feedback = Instantiate(itemLossPrefab, canvasPanel, false);
                feedback.Activate(_item);
            };
        }

        /// <summary>
        /// On success, a gain or loss popup is sent for each traded item, the items move between
        /// inventories, and then the SUCCESS callback picks its choice and enables the panels.
        /// </summary>
        Dealboard.DealValidationCallback onDealSuccess(EnumerableDatabase _sellerInventory, Action _onSuccess) {
            return (List<Item> himToMe, List<Item> meToHim, Dealboard _dealboard) => {
                foreach(Item i in himToMe) {
                    Debugger.Feedback("dealItemGained", Color.white, itemGainFeedback(i), itemGainPrefab.feedbackDuration);
                }
                foreach(Item i in meToHim) {
                    Debugger.Feedback("dealItemLost", Color.white, itemLossFeedback(i), itemLossPrefab.feedbackDuration);
                }

                DealEnd(himToMe, meToHim, _dealboard, _sellerInventory);

                _onSuccess.Invoke();
            };
        }

        /// <summary>
        /// Ends the deal state before the FAIL callback picks its choice, then removes the
        /// dealboard.
        /// </summary>
        Action onDealFail(Dealboard _dealboard, Action _onFail) {
            return () => {
                isDealing = false;
                _onFail.Invoke();
                narrativePanel.CleanDealboard(_dealboard);
            };
        }
    }
}
