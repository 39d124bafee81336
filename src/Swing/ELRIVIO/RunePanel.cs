/*
 * Runs a rune mode on top of the narrative panel. Callers first call OnRefreshView, then register
 * drop pictos and queued grab links, then call OnDisplayedAllText, which captures the last text,
 * builds the queued links and enables the owl button if anything was registered. Toggling the
 * panel moves the last text into writtenRunesPanel, swaps it to its linked raw text, centres it
 * and fades colours; closing reverses this after a delay. Dragging a picto onto the text, or
 * pulling a grab word's picto out of it, closes the panel and then runs the choice callback.
 */
using Swing.ELRIVIO;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Swing.ELRIVIO
{
    public class RunePanel : MonoBehaviour
    {
        [Header("Rune mode")]
        [Space]
        public Button owlButton;
        public Text runeScreenInfoText;
        public RectTransform pictoPanel;
        public RectTransform writtenRunesPanel;
        public Image writtenRulesBackground;
        [Space]
        public AnimationCurve narrativePanelMoveCurve;
        public Vector2 narrativePanelRuneStateAnchorMin;
        public Vector2 narrativePanelRuneStateAnchorMax;
        public float showRunePanelDuration = .3f;
        public Color narrativePanelGlowColor;
        public Color runeTextColor = Color.black;
        public Color runeBackgroundColor;
        [Space]
        public TextButton runeLinkPrefab;
        public RunePicto runedropPrefab;
        public NarrativePanel narrativePanel;
        public Canvas canvas;
        public Camera UICamera;
        /// <summary>
        /// Updated by the UIZone callbacks that exist only while the panel is open; read by the
        /// drop and end-drag handlers to decide what a release means.
        /// </summary>
        private bool insideNarrativeZone = false;
        private List<Button> currentLinks = new List<Button>();
        /// <summary>
        /// Grab-link creations wait here because CreateLink rewrites the last text instance, which
        /// must be fully displayed first; OnRefreshView discards any left over.
        /// </summary>
        private Queue<Action> linkCreations = new Queue<Action>();
 
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Set by RunePicto on pointer down and up; only while it is true does entering or leaving
        /// the text zone recolour the text.
        /// </summary>
        public bool dragging;
        bool isPanelActive;
        RunePicto droppingPicto;
        /// <summary>
        /// Saved by InitRunePanel so closing can restore the anchors that opening replaced with the
        /// centre.
        /// </summary>
        Vector2 currentNarrativeBlockAnchorMin;
        Vector2 currentNarrativeBlockAnchorMax;

        /// <summary>
        /// Becomes true when any drop picto or grab word is created since the last refresh; applied
        /// to the owl button in OnDisplayedAllText.
        /// </summary>
        bool activateOwl;

        private RectTransform currentNarrativeBlock;
        [SerializeField, ReadOnly]
        private Color currentNarrativeColor;
        private TextWithEvents currentNarrativeText;
        private TextBox currentNarrativeTextBox;
        /// <summary>
        /// Stored when opening; closing moves the block back to this anchored position.
        /// </summary>
        private Vector2 currentNarrativeBlockPosition;
        private Image narrativePanelImage;
        private Color narrativePanelColor;

        private void Awake()
        {
            // The owl stays unclickable and ignores raycasts until OnDisplayedAllText enables it.
            owlButton.interactable = false;
            owlButton.image.raycastTarget = false;
            narrativePanelImage = narrativePanel.GetComponent<Image>();
            narrativePanelColor = narrativePanelImage.color;
            canvasGroup = GetComponent<CanvasGroup>();
        }

        public void OnRefreshView()
        {
            activateOwl = false;
            linkCreations.Clear();
            runeScreenInfoText.text = "";
        }

        /// <summary>
        /// InitRunePanel must run before the queue, so the text block and its text box are captured
        /// before the queued links rewrite that text.
        /// </summary>
        public void OnDisplayedAllText()
        {
            InitRunePanel();
            ExecuteCreationQueue();
            owlButton.interactable = activateOwl;
            owlButton.image.raycastTarget = activateOwl;
        }

        public void ToggleRunePanel()
        {
            ShowRunePanel(!isPanelActive);
        }

        public void InitRunePanel()
        {
            // When there is no last text, the previously captured block, text box, anchors and
            // colour are kept.
            TextWithEvents last = narrativePanel.LastTextInstance;

            if (last != null)
            {
                currentNarrativeBlock = last.rectTransform;
                // The text box is read from the text's current parent; ShowRunePanel relies on
                // this value when it changes layout control.
                currentNarrativeTextBox = last.transform.parent.GetComponent<TextBox>();
                currentNarrativeText = last;
                currentNarrativeBlockAnchorMin = currentNarrativeBlock.anchorMin;
                currentNarrativeBlockAnchorMax = currentNarrativeBlock.anchorMax;
                // The original text colour, which the fades start from when opening and return to
                // when closing.
                currentNarrativeColor = last.color;
            }
        }

        /// <summary>
        /// Needs InitRunePanel to have run, since the delayed step uses the captured text box and
        /// closing uses the saved anchors.
        /// </summary>
        public void ShowRunePanel(bool onOff, Action onFinishShowing = null)
        {
            narrativePanel.narrativePanelGroup.blocksRaycasts = onOff;

            isPanelActive = onOff;

            TextWithEvents txt = narrativePanel.LastTextInstance;

            currentNarrativeBlock = txt.rectTransform;
            currentNarrativeText = txt;


            if (onOff)
            {
                // The zone is added on open and destroyed on close, so pointer tracking over the
                // text only happens while the panel is shown.
                UIZone zone = currentNarrativeBlock.gameObject.AddComponent<UIZone>();
                zone.onPointerEnter += () => SetInsideNarrativeZone(true);
                zone.onPointerExit += () => SetInsideNarrativeZone(false);

                AudioManager.PlaySFX("owlOpen");
            }
            else
            {
                Destroy(currentNarrativeBlock.gameObject.GetComponent<UIZone>());

                AudioManager.PlaySFX("owlClose");
            }


            // Both texts and the text box transform are read now, before the delayed step, so that
            // step uses the values from the moment of the call.
            string raw = narrativePanel.LastTextInstance.rawText;
            string sober = narrativePanel.LastTextInstance.soberText;
            Transform currentTextBoxTransform = narrativePanel.CurrentTextBox.transform;

            // Opening runs this at once; closing waits showRunePanelDuration + 0.5 (0.8 with the
            // default 0.3), which is the fades' 0.5 offset plus their duration.
            this.Schedule(() =>
            {
                // Layout groups stop sizing their children while the panel is open, so the moved
                // block keeps its size; closing gives control back.
                narrativePanel.GetComponent<VerticalLayoutGroup>().childControlHeight = !onOff;
                narrativePanel.GetComponent<VerticalLayoutGroup>().childControlWidth = !onOff;
                currentNarrativeTextBox.GetComponent<HorizontalOrVerticalLayoutGroup>().childControlHeight = !onOff;
                currentNarrativeTextBox.GetComponent<HorizontalOrVerticalLayoutGroup>().childControlWidth = !onOff;
                // worldPositionStays is true, so the block stays where it is on screen when it
                // changes parent.
                txt.transform.SetParent(onOff ? writtenRunesPanel.transform : currentTextBoxTransform, true);
                if (onOff)
                {
                    txt.transform.SetAsFirstSibling();
                }
                else
                {
                    txt.transform.SetAsLastSibling();
                }

                // The world position is saved before the anchors change and restored after;
                // otherwise anchoredPosition would be read against the new anchors and the block
                // would jump.
                Vector3 currentPos = currentNarrativeBlock.position;
                currentNarrativeBlock.anchorMin = onOff ? Vector2.one * .5f : currentNarrativeBlockAnchorMin;
                currentNarrativeBlock.anchorMax = onOff ? Vector2.one * .5f : currentNarrativeBlockAnchorMax;
                currentNarrativeBlock.position = currentPos;

                canvasGroup.alpha = onOff ? 1 : 0;
                canvasGroup.interactable = onOff;
                canvasGroup.blocksRaycasts = onOff;

                // The raw text carries the link tags added by CreateLink and the sober text does
                // not, so the link table is rebuilt and each link set up again after the swap.
                txt.text = onOff ? raw : sober;
                txt.onlyColorChanged = false;
                txt.BuildLinkTable();

                foreach (TextButton link in txt.allTextButtons)
                {
                    // Links are clickable only while the panel is open.
                    link.interactable = onOff;
                    link.Init();
                }

                ScatterRunePictos();
                if (onFinishShowing != null)
                    onFinishShowing();
            }, onOff ? 0 : showRunePanelDuration + .5f);

            // Saved before CenterNarrativePanel starts moving the block toward zero.
            if (onOff)
                currentNarrativeBlockPosition = currentNarrativeBlock.anchoredPosition;

            CenterNarrativePanel(onOff, showRunePanelDuration);
            FadeRunePanel(onOff, showRunePanelDuration);
        }

        /// <summary>
        /// Without a drag only the flag changes; during a drag the text glows while the pointer is
        /// inside and returns to runeTextColor when it leaves.
        /// </summary>
        public void SetInsideNarrativeZone(bool onOff)
        {
            insideNarrativeZone = onOff;
            if (dragging)
                currentNarrativeText.color = onOff ? narrativePanelGlowColor : runeTextColor;
        }

        private void CenterNarrativePanel(bool onOff, float duration)
        {
            Vector2 positionAtStart = currentNarrativeBlock.anchoredPosition;
            // Opening moves toward Vector2.zero, the centre of the block's centred anchors;
            // closing goes back to the stored position.
            Vector2 target = onOff ? Vector2.zero : currentNarrativeBlockPosition;

            this.Process(duration, onOff ? .5f : 0, CenterNarrativePanel_Step, narrativePanelMoveCurve, positionAtStart, target);
        }

        /// <summary>
        /// The background goes to runeBackgroundColor or clear; the text goes from its original
        /// colour to black on open and from black back to it on close.
        /// </summary>
        private void FadeRunePanel(bool onOff, float duration)
        {
            Color colAtStart = writtenRulesBackground.color;
            Color colTarget = onOff ? runeBackgroundColor : Color.clear;
            Color textColAtStart = onOff ? currentNarrativeColor : Color.black;
            Color textColTarget = onOff ? Color.black : currentNarrativeColor;

            this.Process<float>(duration, onOff ? 0 : .5f, (t, args) => { writtenRulesBackground.color = Color.Lerp(colAtStart, colTarget, t); });
            this.Process<float>(duration, onOff ? 0 : .5f, (t, args) => { currentNarrativeText.color = Color.Lerp(textColAtStart, textColTarget, t); });
        }

        void CenterNarrativePanel_Step(float t, params Vector2[] args)
        {
            // args[0] is the start position and args[1] the target, as passed by
            // CenterNarrativePanel.
            currentNarrativeBlock.anchoredPosition = Vector2.Lerp(args[0], args[1], t);
        }


        /// <summary>
        /// Each picto gets a random anchored position in 0..Screen.width by 0..Screen.height; on a
        /// 1920 by 1080 screen, random values 0.5 and 0.25 give (960, 270).
        /// </summary>
        void ScatterRunePictos()
        {
            for (int i = 0; i < pictoPanel.transform.childCount; i++)
            {
                pictoPanel.transform.GetChild(i).GetComponent<RectTransform>().anchoredPosition =
                    Screen.width * UnityEngine.Random.value * Vector2.right +
                    Screen.height * UnityEngine.Random.value * Vector2.up;
                // Copying the 2D position into anchoredPosition3D sets z to 0.
                pictoPanel.transform.GetChild(i).GetComponent<RectTransform>().anchoredPosition3D =
                    pictoPanel.transform.GetChild(i).GetComponent<RectTransform>().anchoredPosition;
            }
        }

        public void RunePictoHover(RunePicto r)
        {
            if (r != null)
            {
                runeScreenInfoText.text = "Drop rune : " + r.GetSymbol();
            }
            else
            {
                runeScreenInfoText.text = "";
            }
        }

        /// <summary>
        /// A release inside the text zone destroys the picto and closes the panel 0.1 later,
        /// passing the callback so it runs at the end of the closing step; a release elsewhere
        /// leaves the picto in place. In both cases the text colour goes back to runeTextColor.
        /// </summary>
        public void NewDropPicto(string _runeName, Action _choiceCallback)
        {
            activateOwl = true;
            RunePicto picto = CreateRuneDropView(_runeName);
            picto.OnDrop += () =>
            {
                if (insideNarrativeZone)
                {
                    GameObject.Destroy(picto.gameObject);
                    AudioManager.PlaySFX("runeDrop");
                    this.Schedule(() => ShowRunePanel(false, _choiceCallback), 0.1f);
                }
                droppingPicto = null;
                currentNarrativeText.color = runeTextColor;
            };

            picto.ActionOnBeginDrag += () =>
            {
                droppingPicto = picto;
            };
        }

        private RunePicto CreateRuneDropView(string symbol)
        {
            var picto  = Instantiate(runedropPrefab);
            picto.transform.SetParent(pictoPanel.transform, false);
            picto.Init(symbol);
            picto.manager = this;
            return picto;
        }

        public void AddNewGrabPictoCreationToQueue(string _runeName, string _grabbedWord, Action _choiceCallback)
        {
            linkCreations.Enqueue(() => NewGrabPicto(_runeName, _grabbedWord, _choiceCallback));
        }

        public void ExecuteCreationQueue()
        {
            while (linkCreations.Count > 0)
                linkCreations.Dequeue()();
        }

        /// <summary>
        /// The word starts non-interactive; ShowRunePanel turns it on while open. Starting a drag
        /// hides the word's colours and spawns a drop picto that is immediately put into drag mode.
        /// Ending the drag outside the text releases that picto and closes the panel with the
        /// callback; ending inside destroys it and restores the prefab colours, so the word can be
        /// grabbed again.
        /// </summary>
        public void NewGrabPicto(string _runeName, string _grabbedWord, Action _choiceCallback)
        {
            activateOwl = true;
            TextButton word = CreateRuneGrabView(_grabbedWord);
            word.interactable = false;
            word.Init();

            currentLinks.Add(word);
            word.ActionOnEndDrag += () =>
            {
                Debug.Log("end drag");
                if (!insideNarrativeZone)
                {
                    AudioManager.PlaySFX("runeGrab");
                    // The picto's drag start set its mode to dragged, and this picto has no OnDrop
                    // set, so releasing it only restores raycasts and clears the dragging flags.
                    word.grabbedPicto.OnPointerUp();
                    this.Schedule(() => ShowRunePanel(false, _choiceCallback), 0.1f);

                }
                else
                {
                    GameObject.Destroy(word.grabbedPicto.gameObject);
                    word.grabbedPicto = null;
                    ColorBlock block = word.colors;
                    block.normalColor = runeLinkPrefab.colors.normalColor;
                    block.highlightedColor = runeLinkPrefab.colors.highlightedColor;
                    word.colors = block;
                }
            };

            word.ActionOnBeginDrag += () =>
            {
                ColorBlock block = word.colors;
                Color col = Color.clear;
                block.highlightedColor = col;
                block.normalColor = col;
                word.colors = block;
                var picto = CreateRuneDropView(_runeName);
                picto.OnPointerDown();
                picto.OnBeginDrag(null);
                word.grabbedPicto = picto;
                word.Init();
            };

            word.ActionOnEnter += () =>
            {
                // While a button is held, hovering leaves the info text unchanged, so a drag in
                // progress does not overwrite it.
                if (!Input.GetMouseButton(0))
                {
                    runeScreenInfoText.text = "Grab rune : " + _runeName;
                }

                // The pulled picto is hidden while the pointer is over its word and shown again on
                // exit.
                if (word.grabbedPicto != null)
                {
                    word.grabbedPicto.gameObject.SetActive(false);
                }

            };

            word.ActionOnExit += () =>
            {
                if (!Input.GetMouseButton(0))
                {
                    runeScreenInfoText.text = "";
                }
                if (word.grabbedPicto != null)
                {
                    word.grabbedPicto.gameObject.SetActive(true);
                }
            };
        }

        private TextButton CreateRuneGrabView(string word)
        {
            // Grab words are wrapped in italics around the link markup.
            return CreateLink(word, runeLinkPrefab, prefix: "<i>", suffix: "</i>");
        }

        private TextButton CreateLink(string text, TextButton prefab, string prefix = "", string suffix = "")
        {
            Debug.Log("Create link");
            TextButton link = Instantiate(prefab);
            link.name = text;

            // Every whole-word occurrence outside tags and earlier links is wrapped, and the href
            // uses the link's name so the link table can match it.
            string newText = Toolkit.ReplaceWholeWord(narrativePanel.LastTextInstance.rawText, text, prefix + "<color=#ffffffff>" + "<a href=" + link.name + ">" + text + "</a></color>" + suffix);

            // soberText takes the text as it was just before this replacement, and rawText takes
            // the linked version.
            narrativePanel.LastTextInstance.soberText = narrativePanel.LastTextInstance.rawText;
            narrativePanel.LastTextInstance.rawText = newText;

            link.canvasScale = canvas.GetComponent<RectTransform>().lossyScale.x;

            // Parented under the text with its local transform kept, so it sits with the text it
            // links.
            link.transform.SetParent(narrativePanel.LastTextInstance.transform, false);

            link.gameObject.SetActive(true);

            return link;
        }

    }
}
