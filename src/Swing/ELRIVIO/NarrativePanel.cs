using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Text.RegularExpressions;

namespace Swing.ELRIVIO
{
    public class NarrativePanel : MonoBehaviour
    {
        [Header("Narrative text")]
        /// <summary>
        /// canvas containing narrative panel.
        /// </summary>
        public Canvas canvas;
        /// <summary>
        /// UI panel containing texts, etc.
        /// </summary>
        public RectTransform narrativePanel;
        /// <summary>
        /// material for text gradual appearance effect.
        /// </summary>
        public Material textAppearMat;
        /// <summary>
        /// secondary material for text gradual appearance effect.
        /// </summary>
        public Material textAppearMat2;
        /// <summary>
        /// material for fading out vertical numbers.
        /// </summary>
        public Material textVFadeMat;
        /// <summary>
        /// text prefab.
        /// </summary>
        [Space]
        public Text textPrefab;
        /// <summary>
        /// text box for normal text.
        /// </summary>
        public GameObject textBoxPrefab;
        /// <summary>
        /// text box for dialogue text.
        /// </summary>
        public GameObject textBoxCharPrefab;
        /// <summary>
        /// empty text object for normal text.
        /// </summary>
        public GameObject textBoxContentPrefab;
        /// <summary>
        /// vertical space between text boxes.
        /// </summary>
        public LayoutElement textBoxSpacingPrefab;
        /// <summary>
        /// animation curve for fading in panel.
        /// </summary>
        [Space]
        public AnimationCurve fadeCurve;
        /// <summary>
        /// animation curve for sliding fresh contents in narrative panel.
        /// </summary>
        public AnimationCurve slideCurve;
        /// <summary>
        /// time it takes for each character to be displayed.
        /// </summary>
        public float textAppearTime = 0.01f;
        /// <summary>
        /// time before erasing the current narrative panel.
        /// </summary>
        public float wipeCleanDelay = 0.4f;
        /// <summary>
        /// duration of narrative panel fade out.
        /// </summary>
        public float wipeFadeOutDuration = 0.2f;
        /// <summary>
        /// duration of narrative panel fade in.
        /// </summary>
        public float wipeFadeInDuration = 0.6f;
        /// <summary>
        /// delay before starting the fade in.
        /// </summary>
        public float wipePreAppearDelay = 0.2f;
        /// <summary>
        /// vertical spacing between elements of the panel.
        /// </summary>
        public float narrativeSpacing;
        /// <summary>
        /// background image of panel.
        /// </summary>
        Image narrativePanelImage;
        /// <summary>
        /// color of background image of panel.
        /// </summary>
        Color narrativePanelColor;
        /// <summary>
        /// canvas group of narrative panel.
        /// </summary>
        public CanvasGroup narrativePanelGroup;
        /// <summary>
        /// distance between front and back when revealing text appearance.
        /// </summary>
        float textAppearSpread;
        /// <summary>
        /// TextWithEvents object that most recently displayed some text.
        /// </summary>
        TextWithEvents lastTextInstance;
        /// <summary>
        /// most recently-created box that can contain text (instantiated from textBoxPrefab).
        /// </summary>
        TextBox currentTextBox;
        /// <summary>
        /// the last character that spoke.
        /// </summary>
        Character lastCharacter;
        /// <summary>
        /// current level of the bottom of the panel.
        /// </summary>
        float narrativePanelY;
        /// <summary>
        /// height of all the panel's new content, combined.
        /// </summary>
        float newContentHeight;
        /// <summary>
        /// character-level text appear instructions.
        /// </summary>
        Queue<TextAppearInstruction> textAppearInstructions = new Queue<TextAppearInstruction>();
        /// <summary>
        /// coroutine commanding the slide of content.
        /// </summary>
        Coroutine slideCoroutine;
        /// <summary>
        /// coroutine commanding the text display effect.
        /// </summary>
        Coroutine textAppearCoroutine;
        /// <summary>
        /// coroutine to play text-appear-type sound effect.
        /// </summary>
        Coroutine textSoundCoroutine;
        /// <summary>
        /// action that stop text display sound effect.
        /// </summary>
        Action textAppearSFXStopAction;
        /// <summary>
        /// number of characters handled by the text appearance shader.
        /// </summary>
        int shaderCharCount = 0;
        /// <summary>
        /// characters whose visibility didn't change.
        /// </summary>
        int skippedCharCount = 0;
        /// <summary>
        /// list of all the text boxes created.
        /// </summary>
        List<TextBox> textBoxes = new List<TextBox>();
        /// <summary>
        /// new contents that added new text to a text element.
        /// </summary>
        List<TextWithEvents> enlargingTextContents = new List<TextWithEvents>();
        /// <summary>
        /// number of text boxes created since the last refresh.
        /// </summary>
        int newTextBoxesCount = 0;

        [Space]
        /// <summary>
        /// prefab object for a link to be instantiated inline with text.
        /// </summary>
        [Header("Inline choices")]
        public TextButton linkButtonPrefab;
        /// <summary>
        /// list of current inline choices.
        /// </summary>
        List<TextButton> currentLinks = new List<TextButton>();

        /// <summary>
        /// dealboard prefab.
        /// </summary>
        [Header("Deal mode")]
        public Dealboard dealboardPrefab;

        /// <summary>
        /// provides text of last narrative content creation.
        /// </summary>
        public TextWithEvents LastTextInstance
        {
            get
            {
                return lastTextInstance;
            }
        }

        public TextBox CurrentTextBox
        {
            get
            {
                return currentTextBox;
            }
        }

        /// <summary>
        /// queue of pending content view creations.
        /// </summary>
        Queue<Func<TextWithEvents>> contentCreations = new Queue<Func<TextWithEvents>>();

        /// <summary>
        /// side margin of the panel when switching sides.
        /// </summary>
        public float margin = 0.0625f;

        /// <summary>
        /// caches the panel's components.
        /// </summary>
        public void Awake()
        {
            narrativePanelImage = narrativePanel.GetComponent<Image>();
            narrativePanelColor = narrativePanelImage.color;
            narrativePanelGroup = narrativePanel.GetComponent<CanvasGroup>();
            textAppearSpread = textAppearMat.GetFloat("_CrossFadeSpread");
        }

        /// <summary>
        /// refreshes UI.
        /// </summary>
        public void OnRefreshView()
        {
            // This resets all per-pass counters, and the bottom of the panel is recorded before
            // new content is added. OnDisplayedAllText measures growth against that recorded
            // bottom.
            textAppearInstructions.Clear();
            enlargingTextContents.Clear();
            shaderCharCount = 0;
            skippedCharCount = 0;
            narrativePanelY = narrativePanel.rect.yMax;
            newTextBoxesCount = 0;

            foreach (TextBox tb in textBoxes)
            {
                // The regular material replaces the reveal material on all existing text, so
                // earlier text no longer follows the cross-fade offset.
                foreach (TextWithEvents textContent in tb.GetComponentsInChildren<TextWithEvents>())
                {
                    textContent.material = tb.regularMat;
                }
            }

            // Links from the previous pass are made non-interactive, and their text goes back to
            // the version without anchors.
            if (currentLinks.Count > 0)
            {
                lastTextInstance.onlyColorChanged = false;
                lastTextInstance.text = lastTextInstance.soberText;

                foreach (TextButton tbt in currentLinks)
                {
                    tbt.interactable = false;
                    tbt.Init();
                }
            }
            currentLinks.Clear();
        }

        /// <summary>
        /// displays the panel.
        /// </summary>
        /// <param name="_textAppearTotalTime">total time needed for the new text to appear.</param>
        public void OnDisplayedAllText(out float _textAppearTotalTime)
        {
            ExecuteContentCreationQueue();
            Canvas.ForceUpdateCanvases();

            // This is how far the panel top has grown since OnRefreshView recorded
            // narrativePanelY. Clamping at zero keeps a smaller panel from producing a negative
            // slide.
            newContentHeight = Mathf.Max(0f, narrativePanel.rect.yMax - narrativePanelY);
            float enlargingTextContentsSize = 0f;
            foreach (TextWithEvents twe in enlargingTextContents)
            {
                enlargingTextContentsSize += twe.rectTransform.rect.height;
            }
            // Text added to existing boxes is animated by resizing rather than sliding, so its
            // height is removed from the slide distance.
            newContentHeight -= enlargingTextContentsSize;

            // Once the panel is taller than 1.5 screen heights, the oldest box is destroyed. Only
            // one box is removed per call; if it was new in this pass, it no longer counts as new.
            if (newContentHeight > 0f && narrativePanel.rect.yMax > Screen.height * 1.5f)
            {
                TextBox tb = textBoxes[0];
                textBoxes.Remove(tb);
                newTextBoxesCount = Mathf.Min(newTextBoxesCount, textBoxes.Count);
                Destroy(tb.gameObject);
            }

            float slideDuration = 0.33f;
            // Resize time scales with the added height, at 0.004 s per unit. For example, 150
            // units of added text gives 0.2*150*0.02 = 0.6 s. The minimum comes from three
            // spacings.
            float resizeDuration = 0.2f*Mathf.Max(enlargingTextContentsSize, narrativeSpacing*3.0f)*0.02f; //a 3-row paragraph should resize in 0.2 second

            if (enlargingTextContents.Count > 0)
            {
                StartCoroutine(NewEnlargingContent_Step(resizeDuration, 0f));
            }
            else if (newContentHeight > 0f)
            {
                if (slideCoroutine != null) StopCoroutine(slideCoroutine);
                slideCoroutine = StartCoroutine(NewContentSlide_Step(slideDuration, 0f, newContentHeight));
            }

            TextAppearStopCoroutines();
            if (shaderCharCount > 0)
            {
                TextAppearStartCoroutines();
            }

            // The newest newTextBoxesCount entries are the boxes created since the last refresh.
            // These are the boxes that fade in.
            List<CanvasGroup> newTextBoxesCanvas = textBoxes.GetRange(textBoxes.Count - newTextBoxesCount, newTextBoxesCount).ConvertAll(a => a.GetComponent<CanvasGroup>());
            this.Process(slideDuration, 0f, NewContentFade_Step, this.fadeCurve, newTextBoxesCanvas);

            // Links are shown by swapping in rawText, which carries the anchor markup added by
            // CreateLink. OnRefreshView swaps soberText back in.
            if (currentLinks.Count > 0)
            {
                lastTextInstance.onlyColorChanged = false;
                lastTextInstance.text = lastTextInstance.rawText;

                foreach (TextButton tbt in currentLinks)
                {
                    tbt.Init();
                }
            }

            foreach (TextBox tb in textBoxes)
            {
                tb.OnDisplayedAllText();
            }

            // Tag characters count toward shaderCharCount but are not timed. Only visible
            // characters take textAppearTime each.
            _textAppearTotalTime = textAppearTime * (shaderCharCount - skippedCharCount);
        }

        public void OnFastForward()
        {
            foreach (TextBox tb in textBoxes)
            {
                foreach (TextWithEvents textContent in tb.GetComponentsInChildren<TextWithEvents>())
                {
                    textContent.material = tb.regularMat;
                }
            }

            TextAppearStopCoroutines();
        }

        /// <summary>
        /// changes the fade value of narrative panel relatively to its value.
        /// </summary>
        /// <param name="_onOff">if true, fade in, else fade out.</param>
        /// <param name="_duration">duration of the process.</param>
        /// <param name="_delay">delay before starting the process.</param>
        IEnumerator ShowNarrativePanel(bool _onOff, float _duration, float _delay)
        {
            yield return this.Process<float>(_duration, _delay, (float t, float[] args) => { narrativePanelGroup.alpha = (_onOff ? t : (1f - t)); }, null);
        }

        public void CleanNarrativePanel()
        {
            // The list and the current box are cleared at once. The objects themselves are
            // destroyed at the end of the frame.
            textBoxes.Clear();
            currentTextBox = null;
            RemoveChildren(narrativePanel.gameObject);
        }

        public IEnumerator Wipe(Coroutine onWipeStart, Action onWipeMiddle)
        {
            // The fade out is fully awaited before anything else happens. The panel is then
            // cleared while invisible, before onWipeMiddle runs and the fade in starts.
            yield return StartCoroutine(ShowNarrativePanel(false, wipeFadeOutDuration, 0f));
            yield return new WaitForSeconds(wipeCleanDelay);

            CleanNarrativePanel();
            if (onWipeMiddle != null) onWipeMiddle();

            yield return new WaitForSeconds(wipePreAppearDelay);

            yield return StartCoroutine(ShowNarrativePanel(true, wipeFadeInDuration, 0.02f));
        }

        /// <summary>
        /// animates the new contents slide at the bottom of panel.
        /// </summary>
        IEnumerator NewContentSlide_Step(float _duration, float _delay, float _newContentHeight)
        {
            float startDate = Time.time;
            float t = 0f;

            // Only boxes older than this pass are checked. New boxes are excluded by their count
            // at the end of the list.
            foreach (TextBox tb in textBoxes.GetRange(0, textBoxes.Count - newTextBoxesCount))
            {
                tb.CheckDisappearance(_newContentHeight);
            }

            Vector3 targetPosition = narrativePanel.anchoredPosition3D;
            // The panel starts lowered by the new height and eases back to zero. LerpUnclamped
            // lets a slideCurve that overshoots 1 carry the panel past its resting place.
            float startPosition = targetPosition.y - _newContentHeight;
            while (t < 1f)
            {
                t = (Time.time - startDate) / _duration;
                targetPosition.y = Mathf.LerpUnclamped(startPosition, 0f, slideCurve.Evaluate(t));
                narrativePanel.anchoredPosition3D = targetPosition;

                yield return null;
            }
        }

        /// <summary>
        /// enlarges new content (within a same textbox) after their addition.
        /// </summary>
        IEnumerator NewEnlargingContent_Step(float _duration, float _delay)
        {
            List<GameObject> textboxes = new List<GameObject>();
            List<LayoutElement> sizingLayoutElements = new List<LayoutElement>();
            List<LayoutElement> spacingLayoutElements = new List<LayoutElement>();

            List<float> minheights = new List<float>();

            foreach (TextWithEvents twe in enlargingTextContents)
            {
                GameObject textBox = twe.transform.parent.gameObject;
                // The sibling just before each content is the spacer added in CreateContentView.
                // That spacer's min height is animated to open room for the hidden content.
                LayoutElement spacing = textBox.transform.GetChild(twe.transform.GetSiblingIndex() - 1).GetComponent<LayoutElement>();

                spacing.minHeight = 0f;
                twe.gameObject.SetActive(false);

                // The first enlarging content in a box drives a sizing spacer that grows to the
                // spacing plus the box's total added height. Later contents in the same box only
                // grow back their own spacing.
                if (textboxes.Contains(textBox) == false)
                {
                    textboxes.Add(textBox);
                    minheights.Add(twe.rectTransform.rect.height);

                    if (spacing != null)
                    {
                        sizingLayoutElements.Add(spacing);
                    }
                }
                else
                {
                    minheights[textboxes.IndexOf(textBox)] += twe.rectTransform.rect.height;
                    spacingLayoutElements.Add(spacing);
                }
            }

            float t = 0f;
            float startDate = Time.time;

            // A zero duration skips the animation and jumps straight to the final layout.
            if (_duration > 0f)
            {
                while (t < 1f)
                {
                    t = (Time.time - startDate) / _duration;

                    for (int i = 0; i < sizingLayoutElements.Count; i++)
                    {
                        sizingLayoutElements[i].minHeight = (narrativeSpacing + minheights[i]) * slideCurve.Evaluate(t);
                    }
                    for (int i = 0; i < spacingLayoutElements.Count; i++)
                    {
                        spacingLayoutElements[i].minHeight = narrativeSpacing * slideCurve.Evaluate(t);
                    }

                    yield return null;
                }
            }
            // Contents stay inactive while their room opens. They are shown again only after the
            // spacers reach their size.
            foreach (TextWithEvents twe in enlargingTextContents)
            {
                twe.gameObject.SetActive(true);
            }
            for (int i = 0; i < textboxes.Count; i++)
            {
                sizingLayoutElements[i].minHeight = narrativeSpacing;
            }
            for (int i = 0; i < spacingLayoutElements.Count; i++)
            {
                spacingLayoutElements[i].minHeight = narrativeSpacing;
            }
        }

        /// <summary>
        /// chains many coroutines that need to chain end-to-end.
        /// </summary>
        void TextAppearStartCoroutines()
        {
            textAppearMat.SetFloat("_CrossFadeOffset", 0f);
            textAppearMat2.SetFloat("_CrossFadeOffset", 0f);

            float duration = textAppearTime * (shaderCharCount - skippedCharCount);
            float delay = 0.33f;

            // The loop sound is stopped up to 0.1 s before the reveal ends. For short reveals it
            // is stopped at the start of the reveal.
            float soundStopLead = Mathf.Min(0.100f, duration);
            textAppearCoroutine = StartCoroutine(TextAppearSFX(delay, duration, shaderCharCount, skippedCharCount));

            textSoundCoroutine = this.Schedule(delegate
            {
                TextAppearStopSound();
            }, delay + duration - soundStopLead);
        }

        /// <summary>
        /// Interrupts text appearing effect (and sound).
        /// </summary>
        void TextAppearStopCoroutines()
        {
            if (textAppearCoroutine != null)
            {
                StopCoroutine(textAppearCoroutine);

                // Setting the offset well past the character count makes every character fully
                // visible at once when the reveal is interrupted.
                textAppearMat.SetFloat("_CrossFadeOffset", shaderCharCount*2);
                textAppearMat2.SetFloat("_CrossFadeOffset", shaderCharCount*2);
            }
            if (textSoundCoroutine != null)
            {
                StopCoroutine(textSoundCoroutine);
            }

            TextAppearStopSound();
        }

        /// <summary>
        /// animates text titling allowing individual character to appear one-by-one from left to right.
        /// </summary>
        /// <param name="duration">duration of this effect</param>
        IEnumerator TextAppearSFX(float delay, float duration, int _shaderCharCount, int _skippedCharCount)
        {
            yield return new WaitForSeconds(delay);

            int voice = AudioManager.PlaySFX("dialogLoop", true);
            TextAppearInstruction tai = new TextAppearInstruction(-1, true);
            // This closure holds the voice of this reveal only. TextAppearStopSound clears it, so
            // it runs at most once.
            textAppearSFXStopAction = delegate
            {
                AudioManager.StopSFX(voice, 0.2f);
            };

            float startDate = Time.time;
            float t = 0f;
            float shaderCharExpected = 0f;
            int skippedCharProgress = 0;
            int charProgress = 0;

            while (t < 1f)
            {
                t = (Time.time - startDate) / duration;
                shaderCharExpected = Mathf.Lerp(0f, _shaderCharCount - _skippedCharCount, t);

                // Instructions are consumed until the characters dequeued catch up with the
                // visible progress plus the hidden characters already passed. Hidden runs then
                // shift the shader offset forward so they take no time.
                while (skippedCharProgress + shaderCharExpected > charProgress && textAppearInstructions.Count > 0)
                {
                    tai = textAppearInstructions.Dequeue();
                    charProgress += tai.charCount;

                    if (tai.isVisibleText == false)
                    {
                        skippedCharProgress += tai.charCount;
                    }
                }

                textAppearMat.SetFloat("_CrossFadeOffset", shaderCharExpected + skippedCharProgress);
                textAppearMat2.SetFloat("_CrossFadeOffset", shaderCharExpected + skippedCharProgress);

                yield return null;
            }

            // The extra 10 pushes the cross-fade front past the last character, so that character
            // fully appears.
            textAppearMat.SetFloat("_CrossFadeOffset", shaderCharExpected + skippedCharProgress + 10f);
            textAppearMat2.SetFloat("_CrossFadeOffset", shaderCharExpected + skippedCharProgress + 10f);
        }

        void TextAppearStopSound()
        {
            if (textAppearSFXStopAction != null)
            {
                textAppearSFXStopAction();
            }
            textAppearSFXStopAction = null;
        }


        /// <summary>
        /// animates new components' fade in.
        /// </summary>
        public void NewContentFade_Step(float t, List<CanvasGroup>[] args)
        {
            foreach (CanvasGroup cg in args[0])
            {
                // A destroyed or missing group ends the whole update for this frame. Groups after
                // it keep their previous alpha.
                if (cg == null) return;

                cg.alpha = t;
            }
        }




        /// <summary>
        /// virtually creates a view then enqueues it so that it can be created when all other views are created.
        /// </summary>
        /// <param name="_text">text to display</param>
        /// <param name="_character">character that takes enunciate the text</param>
        /// <param name="forceNewBox">if true, forces a new box to be letted</param>
        public void AddContentViewCreation(string _text, Character _character = null, bool forceNewBox = false)
        {
            // Reveal instructions are queued now, but the view is only built later in
            // ExecuteContentCreationQueue. This lets the character counts for every queued text
            // build up before the reveal starts.
            TextAppearInstructions(_text);
            contentCreations.Enqueue(delegate
             {
                 return CreateContentView(_text.Trim(), _character, forceNewBox);
             });
        }

        public void ExecuteContentCreationQueue()
        {
            while (contentCreations.Count > 0)
            {
                Func<TextWithEvents> contentCreation = contentCreations.Dequeue();
                contentCreation();
            }
        }

        /// <summary>
        /// identify and store virtual-style character reveal.
        /// </summary>
        void TextAppearInstructions(string _text)
        {
            // Splitting after every '<' or '>' gives pieces that end with '<' (visible text
            // followed by the opening bracket of a tag) or with '>' (the rest of a tag). For "Hi
            // <b>yo</b>" the pieces are "Hi <", "b>", "yo<", "/b>" and "". That enqueues visible
            // 3, hidden 3, visible 2 and hidden 4, so 7 of the 12 characters are skipped.
            string[] customVirtualCharacters = Regex.Split(_text, @"(?<=[<>])");
            int index = 0;

            // The last piece is never enqueued, because it has no trailing bracket. Text after the
            // final tag, or text with no tag at all, therefore produces no instruction. It is
            // still counted in shaderCharCount.
            for (int i = 0; i < customVirtualCharacters.Length - 1; i++)
            {
                if (customVirtualCharacters[i][customVirtualCharacters[i].Length - 1] == '<')
                {
                    // Length-1 leaves out the '<'. That bracket is counted with the next, hidden
                    // piece instead.
                    index += customVirtualCharacters[i].Length-1;

                    // A visible instruction is skipped only while index is still zero, which
                    // happens when the text opens directly with a tag.
                    if (index != 0)
                    {
                        textAppearInstructions.Enqueue(new TextAppearInstruction(customVirtualCharacters[i].Length - 1, true));
                    }
                }
                else
                {
                    // +1 puts back the '<' that was left off the previous piece, so the whole tag
                    // "<b>" is counted as hidden.
                    textAppearInstructions.Enqueue(new TextAppearInstruction(customVirtualCharacters[i].Length + 1, false));
                    index += customVirtualCharacters[i].Length + 1;
                    skippedCharCount += customVirtualCharacters[i].Length + 1;
                }
            }

            // The untrimmed length is counted here, while CreateContentView receives the trimmed
            // text. Leading or trailing whitespace therefore still adds reveal time.
            shaderCharCount += _text.Length;
        }
        

        /// <summary>
        /// Creation of a view (containing text).
        /// </summary>
        /// <param name="_text">text displayed</param>
        /// <param name="_character">character that enunciate the text (null if not from a character).</param>
        public TextWithEvents CreateContentView(string _text, Character _character = null, bool forceNewBox = false)
        {
            // Empty text creates no view. The queued delegate then returns null, and
            // lastTextInstance keeps its previous value.
            if (_text.Length == 0)
            {
                return null;
            }

            GameObject boxPrefab = textBoxPrefab;
            GameObject boxContentPrefab = textBoxContentPrefab;

            if (_character != null)
            {
                boxPrefab = textBoxCharPrefab;
                boxContentPrefab = _character.template.textBoxContentPrefab;
            }

            // A speaking character always gets a new box. Narration joins the current box only
            // when the previous text was also narration, a box exists and no new box is forced.
            bool createNewBox = _character != null || _character != lastCharacter || currentTextBox == null || forceNewBox == true;
            if (createNewBox == true)
            {
                GameObject newTextBoxObject = Instantiate(boxPrefab, Vector3.zero, Quaternion.identity);
                newTextBoxObject.transform.SetParent(narrativePanel.transform, false);

                if (_character != null)
                {
                    GameObject characterBoxObject = Instantiate(_character.template.textBoxPrefab);
                    characterBoxObject.transform.SetParent(newTextBoxObject.transform, false);
                    if (_character.template.alignDialogLeft == true)
                    {
                        characterBoxObject.transform.SetAsFirstSibling();
                    }
                    newTextBoxObject = characterBoxObject;
                }

                // For dialogue this is the character's inner box. The outer row holds it next to
                // any other children, and its order depends on alignDialogLeft.
                currentTextBox = newTextBoxObject.GetComponentInChildren<Image>().GetComponent<TextBox>();

                if (_character != null)
                {
                    List<Image> imageRenderers = currentTextBox.GetComponentsInChildren<Image>().ToList();
                    imageRenderers.ForEach(a => a.color = _character.template.boxTint);
                }

                textBoxes.Add(newTextBoxObject.GetComponent<TextBox>());

                newTextBoxesCount++;
            }

            if (currentTextBox.transform.childCount > 0)
            {
                // A spacer goes before the new content unless the box's only child is the bubble
                // tail. The first text in a dialogue bubble therefore has no gap above it.
                if (currentTextBox.transform.GetChild(0).tag != "BubbleTail" || currentTextBox.transform.childCount != 1)
                {
                    LayoutElement spacing = Instantiate(textBoxSpacingPrefab, currentTextBox.transform);
                    spacing.name = "Spacing";
                    spacing.minHeight = narrativeSpacing;
                }
            }
            GameObject contentObject = Instantiate(boxContentPrefab);
            contentObject.name = "TextContent";
            contentObject.transform.SetParent(currentTextBox.transform, false);
            contentObject.transform.localScale = Vector3.one;

            TextWithEvents textContent = contentObject.GetComponent<TextWithEvents>();
            textContent.text = _text;
            textContent.rawText = _text;
            textContent.material.SetFloat("_CrossFadeOffset", 0f);

            if (_character != null)
            {
                textContent.ApplyFontStyle(_character.template.fontStyle);
                textContent.color = _character.template.fontColor;
            }

            lastTextInstance = textContent;
            lastCharacter = _character;

            // Only text appended to a box from an earlier refresh counts as enlarging. Text in a
            // box created during this pass is revealed by the fade instead of the resize.
            if (createNewBox == false)
            {
                if (currentTextBox != null)
                {
                    if (currentTextBox.NewlyCreated == false)
                    {
                        enlargingTextContents.Add(textContent);
                    }
                }
            }

            return textContent;
        }




        ///<summary>
        /// Create an inline choice.
        /// </summary>
        /// <param name="text">text displayed</param>
        /// <param name="prefab">prefab of the link button</param>
        /// <param name="prefix">text inserted before the link</param>
        /// <param name="suffix">text inserted after the link</param>
        public TextButton CreateLink(string text, TextButton prefab, string prefix = "", string suffix = "")
        {
            // The views queued in this pass are built first, so the link goes into this pass's
            // last paragraph.
            ExecuteContentCreationQueue();
            TextButton tb = Instantiate(prefab);
            tb.name = text;

            // The current text is saved so OnRefreshView can restore it without the link markup
            // once the choice is gone.
            lastTextInstance.soberText = lastTextInstance.text;
            // Every whole-word occurrence of the link text in rawText, outside tags and earlier
            // links, is wrapped. The button's name doubles as the href, so the markup and the
            // button stay tied together.
            string newText = Toolkit.ReplaceWholeWord(lastTextInstance.rawText, text, prefix + "<color=#ffffffff><a href=" + tb.name + ">" + text + "</a></color>" + suffix);
            lastTextInstance.rawText = newText;

            tb.transform.SetParent(lastTextInstance.transform, false);
            tb.gameObject.SetActive(true);

            currentLinks.Add(tb);

            return tb;
        }

        /// <summary>
        /// Creates dealboard to interact with in deal mode.
        /// </summary>
        public Dealboard CreateDealboard()
        {
            return Instantiate(dealboardPrefab, canvas.transform, false);
        }

        /// <summary>
        /// destroys dealboard.
        /// </summary>
        public void CleanDealboard(Dealboard _d)
        {
            Destroy(_d.gameObject);
        }



        /// <summary>
        /// switches narrative panel's side.
        /// </summary>
        /// <param name="_leftSide">if true switches panel to left</param>
        /// <param name="_move">duration and curve of the sliding process</param>
        public void SwitchSide(bool _leftSide, SceneManager.CameraMove _move)
        {
            Vector2 minAnchorAtStart = narrativePanel.anchorMin;
            Vector2 maxAnchorAtStart = narrativePanel.anchorMax;
            Vector2 minAnchor = minAnchorAtStart;
            Vector2 maxAnchor = maxAnchorAtStart;
            // The margin is divided by 1280 to turn it into an anchor fraction. Each side takes
            // half the width, minus the margin at the outer edge.
            float minAnchorTargetX = (_leftSide ? margin / 1280f : 0.5f);
            float maxAnchorTargetX = (_leftSide ? 0.5f : 1f - margin / 1280f);

            Vector2 offsetMin = narrativePanel.offsetMin;
            Vector2 offsetMax = narrativePanel.offsetMax;

            this.ExclusiveProcess(_move.duration, 0f, delegate (float t, int[] args)
            {
                minAnchor.x = Mathf.Lerp(minAnchorAtStart.x, minAnchorTargetX, t);
                maxAnchor.x = Mathf.Lerp(maxAnchorAtStart.x, maxAnchorTargetX, t);
                // Vertical anchors are read again every frame, so vertical changes made during the
                // move are kept.
                minAnchor.y = narrativePanel.anchorMin.y;
                maxAnchor.y = narrativePanel.anchorMax.y;


                narrativePanel.anchorMin = minAnchor;
                narrativePanel.anchorMax = maxAnchor;
            }, _move.curve, "SwitchUISide");
        }




        /// <summary>
        /// empties a narrative object.
        /// </summary>
        /// <param name="g">GameObject to empty</param>
        void RemoveChildren(GameObject g)
        {
            int childCount = g.transform.childCount;
            // Children are removed from the last to the first. Static children are kept.
            for (int i = childCount - 1; i >= 0; i--)
            {
                GameObject child = g.transform.GetChild(i).gameObject;
                if (!child.isStatic)
                {
                    Destroy(child);
                }
            }
        }

        /// <summary>
        /// disables interaction with panel.
        /// </summary>
        public void Disable()
        {
            narrativePanelGroup.interactable = false;
            narrativePanelGroup.blocksRaycasts = false;
            narrativePanelGroup.alpha = 0f;
        }

        /// <summary>
        /// enables interaction with panel.
        /// </summary>
        public void Enable()
        {
            narrativePanelGroup.interactable = true;
            narrativePanelGroup.blocksRaycasts = true;
            narrativePanelGroup.alpha = 1f;
        }

        struct TextAppearInstruction
        {
            public int charCount;
            public bool isVisibleText;

            /// <summary>
            /// The first argument is stored as the number of characters in the run.
            /// </summary>
            public TextAppearInstruction(int _charCount, bool _isVisibleText)
            {
                charCount = _charCount;
                isVisibleText = _isVisibleText;
            }
        }
    }
}
