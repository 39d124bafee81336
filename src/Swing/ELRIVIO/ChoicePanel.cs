/*
 * Presents narrative choices as buttons that are built lazily: the New*Choice methods only queue
 * creator functions, and OnDisplayedAllText fades the panel in and runs those creators one every
 * 0.2 s. An object choice toggles an inventory insert under its own button. Opening the insert
 * fades the other choices out, swaps them for temporary spacings and grows the insert, while
 * cancelling plays the reverse. Picking an item blinks it, fades the panel out, clears its
 * children and then hands the item to the caller. Panel visibility, the insert's open state, the
 * running insert animation and its spacings are shared fields that these coroutines read and
 * reset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Swing.ELRIVIO
{

public class ChoicePanel : MonoBehaviour
{
    public ChoiceButton choiceButtonPrefab;
    public ChoiceButton companionChoiceButtonPrefab;
    public ChoiceButton objectChoiceButtonPrefab;
    public TextButton linkChoiceButtonPrefab;
    public InventoryInsert inventoryInsertPrefab;
    public LayoutElement spacingPrefab;
    /// <summary>
    /// Height that the chosen object button's LayoutElement grows to while its inventory insert is
    /// open.
    /// </summary>
    public int inventoryInsertSize = 240;
    public RectTransform scrollPanel;
    public VerticalLayoutGroup verticalLayoutGroup;
    /// <summary>
    /// Spacing read in Awake before any animation changes it. Each insert animation scales the live
    /// spacing from this value and later restores it.
    /// </summary>
    private float verticalLayoutGroupSpacing;
    public AnimationCurve inventorySlideCurve;
    public float fadeInTime;
    public float fadeOutTime;
    /// <summary>
    /// SwitchSide divides this by 1280 to get an anchor fraction. The default 0.0625 gives about
    /// 0.0000488.
    /// </summary>
    public float margin = 0.0625f;
    public NarrativePanel narrativePanel;

    RectTransform rectTransform;

    CanvasGroup canvasGroup;

    /// <summary>
    /// Deferred button builders. The New*Choice methods fill it, ShowChoicesStaggered drains it and
    /// OnRefreshView empties it.
    /// </summary>
    private Queue<System.Func<Button>> choiceCreations = new Queue<System.Func<Button>>();
    private Coroutine staggeredChoices;
    /// <summary>
    /// Handle of the latest insert show or cancel animation. It is never reset to null, so once any
    /// insert has opened, later inserts and item picks always run the stop-and-clean branch.
    /// </summary>
    private Coroutine inventoryInsertCoroutine;
    /// <summary>
    /// Filled in step with the next list by InstantiateButton, so index i in both lists refers to
    /// the same button.
    /// </summary>
    private List<Button> currentChoices = new List<Button>();
    private List<CanvasGroup> currentChoicesCanvasGroups = new List<CanvasGroup>();
    private RectTransform currentInventoryInsert;
    /// <summary>
    /// Assigned only inside UI_ShowInventoryInsert, before its first yield. So the list already
    /// exists by the time inventoryInsertCoroutine is non-null, which is the only condition under
    /// which the cleanup code reads it.
    /// </summary>
    private List<LayoutElement> transitionSpacings;
    /// <summary>
    /// Set when a fade starts and again when it ends, so a second OnDisplayedAllText during a fade
    /// does not start another one.
    /// </summary>
    private bool choicesAreShown = false;

    private bool inventoryInsertIsShown = false;

    public void Awake()
    {
        verticalLayoutGroupSpacing = verticalLayoutGroup.spacing;
        Init();
    }

    public void Init()
    {
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();

        // The panel starts invisible and only UI_ShowChoicePanel or HideThenValidateChoice change
        // its alpha afterwards.
        canvasGroup.alpha = 0;
    }

    /// <summary>
    /// Clears pending and shown choices for a new view. Children marked static survive
    /// RemoveChildren.
    /// </summary>
    public void OnRefreshView()
    {
        currentChoices.Clear();
        currentChoicesCanvasGroups.Clear();
        inventoryInsertIsShown = false;

        choiceCreations.Clear();
        // Stopping the coroutine keeps it from waking after its 0.2 s wait and dequeuing choices
        // queued for the new view.
        if (staggeredChoices != null)
        {
            StopCoroutine(staggeredChoices);
        }

        // Destroy is deferred to the end of the frame, so the old buttons remain in the hierarchy
        // until then.
        RemoveChildren(gameObject);
    }

    /// <summary>
    /// Shows queued choices only while the panel is interactable. Otherwise it fades the panel out
    /// once no buttons were created or interaction is disabled. With an empty queue, existing
    /// buttons and interaction enabled, it does nothing.
    /// </summary>
    public void OnDisplayedAllText()
    {
        if (choiceCreations.Count > 0 && canvasGroup.interactable == true)
        {
            if (choicesAreShown == false)
            {
                choicesAreShown = true;
                StartCoroutine(UI_ShowChoicePanel(true, fadeInTime, 0.2f));
            }

            // The handle is kept so that OnRefreshView can stop the stagger partway.
            staggeredChoices = StartCoroutine(ShowChoicesStaggered());
        }
        else if (choicesAreShown == true && (currentChoices.Count == 0 || canvasGroup.interactable == false))
        {
            choicesAreShown = false;
            StartCoroutine(UI_ShowChoicePanel(false, fadeOutTime, 0f));
        }
    }

    /// <summary>
    /// The first button appears at once and each further one 0.2 s later, so a three-choice queue
    /// finishes appearing after 0.4 s.
    /// </summary>
    private IEnumerator ShowChoicesStaggered()
    {
        while (choiceCreations.Count > 0)
        {
            var choiceCreation = choiceCreations.Dequeue();
            choiceCreation();
            yield return new WaitForSeconds(0.2f);
        }
    }

    public void NewObjectChoice(string _text, List<AttributeDatabase> _objects, System.Action<AttributeDatabase> _choiceCallback)
    {
        choiceCreations.Enqueue(() =>
        {
            // The button exists only when the creator runs, so the click handler captures it
            // through the closure.
            Button button = InstantiateButton(_text, objectChoiceButtonPrefab);
            ChoiceButton choiceBtn = button.GetComponent<ChoiceButton>();
            button.onClick.AddListener(() => { ClickObjectChoice(_objects, _choiceCallback, button, choiceBtn); });

            return button;
        });
    }

    public void NewRegularChoice(string _text, System.Action _choiceCallback)
    {

        choiceCreations.Enqueue(() =>
        {
            Button button = InstantiateButton(_text, choiceButtonPrefab);
            // Clicking plays a sound, blinks the label and the background, and calls the callback
            // only after the background blink ends, about 0.24 s later. Disabling the Button
            // component stops repeat clicks during that wait.
            button.onClick.AddListener(() =>
            {
                AudioManager.PlaySFX("clickChoice");
                StartCoroutine(Blink(button.GetComponentInChildren<Text>()));
                StartCoroutine(BlinkThenValidateChoice(button.image, _choiceCallback));
                button.enabled = false;
            });

            return button;
        });
    }

    /// <summary>
    /// Same behaviour as NewRegularChoice, differing only in the prefab.
    /// </summary>
    public void NewCompanionChoice(string _text, System.Action _choiceCallback)
    {
        choiceCreations.Enqueue(() =>
        {
            Button button = InstantiateButton(_text, companionChoiceButtonPrefab);
            button.onClick.AddListener(() =>
            {
                AudioManager.PlaySFX("clickChoice");
                StartCoroutine(Blink(button.GetComponentInChildren<Text>()));
                StartCoroutine(BlinkThenValidateChoice(button.image, _choiceCallback));
                button.enabled = false;
            });

            return button;
        });
    }

    /// <summary>
    /// Unlike the other choices, this link is created immediately inside the narrative panel, not
    /// queued here. Its callback runs on click with no blink or delay.
    /// </summary>
    public TextButton NewInlineChoice(string _text, System.Action _choiceCallback)
    {
        TextButton link = narrativePanel.CreateLink(_text, linkChoiceButtonPrefab, "", "");
        
        link.onClick.AddListener(() =>
        {
            _choiceCallback();
        });

        return link;
    }

    /// <summary>
    /// The prefab must carry Button, CanvasGroup and HorizontalLayoutGroup on its root, because
    /// each is fetched and used without a null check. Parenting with worldPositionStays false keeps
    /// the prefab's local layout values.
    /// </summary>
    private Button InstantiateButton(string _text, ChoiceButton _prefab)
    {
        ChoiceButton choiceButton = GameObject.Instantiate(_prefab);
        Button button = choiceButton.GetComponent<Button>();
        button.name = "Choice Button";
        button.transform.SetParent(transform, false);

        currentChoices.Add(button.GetComponent<Button>());
        currentChoicesCanvasGroups.Add(button.GetComponent<CanvasGroup>());

        Text theText = choiceButton.text;
        theText.text = _text;

        HorizontalLayoutGroup layout = button.GetComponent<HorizontalLayoutGroup>();
        // Children are no longer stretched to the row height, so the row can grow when an insert
        // opens without stretching its contents.
        layout.childForceExpandHeight = false;

        return button;
    }

    void ClickObjectChoice(List<AttributeDatabase> _objects, System.Action<AttributeDatabase> _choiceCallback, Button _choiceButton, ChoiceButton _visualButton)
    {

        // The toggle reads the panel-wide flag, not the clicked button's state, so whichever
        // object button is clicked while an insert is open runs the cancel path.
        if (inventoryInsertIsShown == false)
        {
            AudioManager.PlaySFX("openInventory");
            inventoryInsertIsShown = true;
            NewInventoryInsert(_choiceButton, _objects, _choiceCallback);
            _visualButton.inventoryInsert = true;
        }
        else 
        {
            AudioManager.PlaySFX("closeInventory");
            inventoryInsertIsShown = false;

            if (inventoryInsertCoroutine != null)
            {
                StopCoroutine(inventoryInsertCoroutine);
            }
            // Cancels against currentInventoryInsert, the most recently opened insert.
            inventoryInsertCoroutine = StartCoroutine (UI_CancelInventoryChoice(0.2f, currentInventoryInsert.GetComponent<RectTransform>(), _choiceButton));
            _visualButton.inventoryInsert = false;
        }
    }

    void NewInventoryInsert(Button _choice, List<AttributeDatabase> _objects, System.Action<AttributeDatabase> _choiceCallback)
    {
        // The insert is parented under the choice button itself. That is how RemoveChildren on the
        // panel and the button's growing minHeight take it along.
        InventoryInsert inventoryInsert = GameObject.Instantiate(inventoryInsertPrefab, _choice.transform, false);

        foreach (AttributeDatabase obj in _objects)
        {
            Button choice = inventoryInsert.NewInventoryChoice(obj);

            // listen for the click
            choice.onClick.AddListener(() => { 
                SpecificObjectSFX(obj);
                // The picked item blinks first, then the panel fades out before the callback
                // receives the item. Disabling the button blocks a second click meanwhile.
                StartCoroutine(BlinkThenValidateChoice(choice.image, () => ValidateInventoryChoice(obj, _choiceCallback)));
                choice.enabled = false; });
        }

        // Init runs after every item button has been added.
        inventoryInsert.Init();

        // Cleans up leftovers of a previous insert animation, which may have been stopped midway.
        // Unity's overloaded null test reads a destroyed object as null, so an insert already
        // destroyed by UI_CancelInventoryChoice is skipped.
        if (inventoryInsertCoroutine != null)
        {
            StopCoroutine(inventoryInsertCoroutine);
            if (transitionSpacings.Count > 0)
            {
                foreach (LayoutElement spacing in transitionSpacings)
                {
                    if (spacing != null)
                    {
                        Destroy(spacing.gameObject); 
                    }
                }
            }
            transitionSpacings.Clear();
            if (currentInventoryInsert != null)
            {
                Destroy(currentInventoryInsert.gameObject);
            }
        }
        currentInventoryInsert = inventoryInsert.GetComponent<RectTransform>();

        // Restores the full spacing, because a stopped animation can leave it partway.
        verticalLayoutGroup.spacing = verticalLayoutGroupSpacing;
        RectTransform insert = inventoryInsert.GetComponent<RectTransform>();
        inventoryInsertCoroutine = StartCoroutine (UI_ShowInventoryInsert(0.2f, _choice, insert));
    }

    private void SpecificObjectSFX(AttributeDatabase _obj)
    {
        // The first matching attribute wins, in this order: fauna, metallic, wooden. The unboxing
        // casts throw if a path yields null or a non-bool value.
        if ((bool)_obj.GetValueFromPath("attributes.fauna"))
        {
            AudioManager.PlaySFX("selectItemAnimal");
        }
        else if((bool)_obj.GetValueFromPath("attributes.metallic"))
        {
            AudioManager.PlaySFX("selectItemMetallic");
        }
        else if((bool)_obj.GetValueFromPath("attributes.wooden"))
        {
            AudioManager.PlaySFX("selectItemWooden");
        }
        else
        {
            AudioManager.PlaySFX("selectItemGeneric");
        }
    }

    void ValidateInventoryChoice(AttributeDatabase _obj, System.Action<AttributeDatabase> _choiceCallback)
    {
        StartCoroutine(HideThenValidateChoice(0.2f, _obj, _choiceCallback));
    }

    /// <summary>
    /// Alpha follows elapsed time linearly. For example, with a 0.5 s duration the alpha is 0.5 at
    /// 0.25 s. The last frame can overshoot 1, and the assignment after the loop sets the exact end
    /// value.
    /// </summary>
    private IEnumerator UI_ShowChoicePanel (bool onOff, float _duration, float _delay = 0)
    {
        if (_delay > 0)
        {
            yield return new WaitForSeconds(_delay);
        }

        float timer = 0;
        float t = 0;
        float animTime = Time.time;

        while (timer < 1)
        {
            timer = (Time.time - animTime) / _duration;
            t = timer;

            if (onOff)
            {
                canvasGroup.alpha = t;
            }
            else
            {
                canvasGroup.alpha = 1 - t;
            }

            yield return null;
        }

        canvasGroup.alpha = onOff ? 1 : 0;
        choicesAreShown = onOff;
    }

    /// <summary>
    /// Runs in two phases of _duration each. First the other choices fade out and are replaced by
    /// 50-unit inactive spacings, which keep the list height. Then the insert widens, the chosen
    /// button grows to inventoryInsertSize, and the group spacing and the spacings shrink, with all
    /// of these driven by inventorySlideCurve.
    /// </summary>
    private IEnumerator UI_ShowInventoryInsert(float _duration, Button _choice, RectTransform _insert)
    {
        LayoutElement choiceLayout = _choice.GetComponent<LayoutElement>();
        CanvasGroup insertCanvasGroup = _insert.GetComponentInChildren<CanvasGroup>();
        float width = rectTransform.rect.width + 20;
        _insert.localScale = Vector3.one;
        _insert.sizeDelta = new Vector2(width, 0);
        _insert.offsetMin = new Vector2(-40, 0);
        _insert.offsetMax = new Vector2(0, -40);
        // Setting the offsets also changes sizeDelta, so the width is zeroed afterwards to start
        // the insert collapsed.
        _insert.sizeDelta = new Vector2(0, _insert.sizeDelta.y);

        // Get to 0 alpha for choice & spacings
        insertCanvasGroup.alpha = 0;
        transitionSpacings = new List<LayoutElement>();

        // instantiate spacings
        foreach (Button b in currentChoices)
        {
            if (b != _choice)
            {
                LayoutElement newSpacing = Instantiate(spacingPrefab, rectTransform);
                newSpacing.minHeight = 50f;
                // Taking the other choice's sibling index places the spacing directly above that
                // choice.
                newSpacing.transform.SetSiblingIndex(b.transform.GetSiblingIndex());
                transitionSpacings.Add(newSpacing);
                newSpacing.gameObject.SetActive(false);
            }
        }


        List<CanvasGroup> choices = new List<CanvasGroup>();
        foreach (Button b in currentChoices)
        {
            if (b != _choice)
            {
                choices.Add(b.GetComponent<CanvasGroup>());
            }
        }

        float timer = 0;
        float t = 0;
        float animTime = Time.time;
        while (timer < 1)
        {
            timer = (Time.time - animTime) / _duration;

            t = 1 - inventorySlideCurve.Evaluate(timer);

            foreach (CanvasGroup c in choices)
            {
                c.alpha = 1 - timer;
            }

            yield return null;
        }

        // Hiding the faded choices and enabling the spacings in the same frame keeps the layout
        // height unchanged.
        foreach (CanvasGroup c in choices)
        {
            c.gameObject.SetActive(false);
        }

        foreach (LayoutElement l in transitionSpacings)
        {
            l.gameObject.SetActive(true);
        }

        animTime = Time.time;
        timer = 0;
        while (timer < 1)
        {
            timer = (Time.time - animTime) / _duration;

            t = inventorySlideCurve.Evaluate(timer);
            // start offset
            _insert.offsetMin = new Vector2(-40, 0);
            _insert.offsetMax = new Vector2(0, -40);

            _insert.sizeDelta = new Vector2(width * t, _insert.sizeDelta.y);

            choiceLayout.minHeight = inventoryInsertSize * t;
            verticalLayoutGroup.spacing = (1-t) * verticalLayoutGroupSpacing;

            // The insert stays transparent until t reaches 0.8, then ramps to opaque at t = 1. For
            // example, t = 0.9 gives an alpha of 0.5.
            insertCanvasGroup.alpha = (t - 0.8f) * 5f;
            
            foreach (LayoutElement l in transitionSpacings)
            {
                l.minHeight = (1-t) * 50f;
            }

            yield return null;
        }

        insertCanvasGroup.alpha = 1;
        choiceLayout.minHeight = inventoryInsertSize;
        verticalLayoutGroup.spacing = 0;
    }

    /// <summary>
    /// Reactivates every button under the panel, inactive ones included, and hides the spacings at
    /// once. It then shrinks the insert using 1 minus the curve value, fades every current choice
    /// in over a fixed 0.2 s, and finally destroys the spacings and the insert.
    /// </summary>
    private IEnumerator UI_CancelInventoryChoice(float _duration, RectTransform _insert, Button _choice)
    {
        LayoutElement choiceLayout = _choice.GetComponent<LayoutElement>();

        float timer = 0;
        float t = 0;
        float animTime = Time.time;
        float width = rectTransform.rect.width - 20;
        CanvasGroup insertCanvasGroup = _insert.GetComponentInChildren<CanvasGroup>();
        verticalLayoutGroup.spacing = verticalLayoutGroupSpacing;

        // The true argument includes inactive objects, which is how the choices hidden by
        // UI_ShowInventoryInsert are found again.
        Button[] choices = rectTransform.GetComponentsInChildren<Button>(true);
        foreach (Button b in choices)
        {
            b.gameObject.SetActive(true);
        }

        choiceLayout = _choice.GetComponent<LayoutElement>();

        foreach (LayoutElement l in transitionSpacings)
        {
            l.gameObject.SetActive(false);
        }

        timer = 0;

        animTime = Time.time;

        while (timer < 1)
        {
            timer = (Time.time - animTime) / _duration;

            t = 1 - inventorySlideCurve.Evaluate(timer);

            // start offset
            _insert.offsetMin = new Vector2(0, 0);
            _insert.offsetMax = new Vector2(0, -40);

            _insert.sizeDelta = new Vector2(width * t, _insert.sizeDelta.y);
            verticalLayoutGroup.spacing = t * verticalLayoutGroupSpacing;

            choiceLayout.minHeight = inventoryInsertSize * t;

            insertCanvasGroup.alpha = (t - 0.8f) * 5f;

            foreach (LayoutElement l in transitionSpacings)
            {
                l.minHeight = (1-t) * 50f;
            }

            yield return null;
        }

        timer = 0;
        animTime = Time.time;

        while (timer < 1)
        {
            timer = (Time.time - animTime) / 0.2f;

            // Alpha reaches 1 on the last pass, since timer only stops the loop once it is at
            // least 1.
            foreach (CanvasGroup c in currentChoicesCanvasGroups)
            {
                c.alpha = timer;
            }
            yield return null;
        }

        _insert.offsetMin = new Vector2(0, 0);
        _insert.offsetMax = new Vector2(0, -40);
        _insert.sizeDelta = new Vector2(0, _insert.sizeDelta.y);

        choiceLayout.minHeight = inventoryInsertSize;

        insertCanvasGroup.alpha = -1;
        foreach (LayoutElement l in transitionSpacings)
        {
            Destroy(l.gameObject);
        }
        transitionSpacings.Clear();

        choiceLayout.minHeight = 0;
        Destroy(_insert.gameObject);
        yield return null;
    }
    
    /// <summary>
    /// The panel fades out fully before its children are destroyed and the callback runs. The
    /// insert and its spacings are then removed in case an insert animation had been stopped.
    /// </summary>
    private IEnumerator HideThenValidateChoice(float _duration, AttributeDatabase _obj, System.Action<AttributeDatabase> _choiceCallback)
    {
        float timer = 0;
        float t = 0;
        float animTime = Time.time;

        while (timer < 1)
        {
            timer = (Time.time - animTime) / _duration;
            t = timer;

            canvasGroup.alpha = 1 - t;

            yield return null;
        }

        RemoveChildren(rectTransform.gameObject);
        choicesAreShown = false;
        // RemoveChildren has already run at this point, so anything the callback adds to the panel
        // is not removed by it.
        _choiceCallback(_obj);
        inventoryInsertIsShown = false;

        verticalLayoutGroup.spacing = verticalLayoutGroupSpacing;

        if (inventoryInsertCoroutine != null)
        {
            StopCoroutine(inventoryInsertCoroutine);
            if (transitionSpacings.Count > 0)
            {
                foreach (LayoutElement spacing in transitionSpacings)
                {
                    if (spacing != null)
                    {
                        Destroy(spacing.gameObject); 
                    }
                }
            }
            transitionSpacings.Clear();
            if (currentInventoryInsert != null)
            {
                Destroy(currentInventoryInsert.gameObject);
            }
        }
    }

    private IEnumerator BlinkThenValidateChoice(Graphic _graphic, System.Action _choiceCallback)
    {
        // Waiting on the nested coroutine delays the callback until both blink cycles finish.
        yield return StartCoroutine(Blink(_graphic));
        _choiceCallback();
    }

    /// <summary>
    /// Two cycles, each dimming to a third of the starting alpha for 0.06 s and then restoring it
    /// for 0.06 s. A starting alpha of 0.9 dips to 0.297 and ends back at 0.9.
    /// </summary>
    private IEnumerator Blink(Graphic _graphic)
    {
        int repeat = 2;
        Color color = _graphic.color;
        float init = color.a;
        while (repeat > 0)
        {
            color.a = 0.33f * init;
            _graphic.color = color;
            yield return new WaitForSeconds(0.06f);
            color.a = init;
            _graphic.color = color;
            yield return new WaitForSeconds(0.06f);
            repeat--;
        }
    }

    /// <summary>
    /// Moves the scroll panel's horizontal anchors to the left half (margin/1280 to 0.5) or the
    /// right half (0.5 to 1 − margin/1280). The steps use the camera move's duration and curve and
    /// the key "SwitchUIChoiceSide".
    /// </summary>
    public void SwitchSide(bool _leftSide, SceneManager.CameraMove _move)
    {
        Vector2 minAnchorAtStart = scrollPanel.anchorMin;
        Vector2 maxAnchorAtStart = scrollPanel.anchorMax;

        Vector2 minAnchor = minAnchorAtStart;
        Vector2 maxAnchor = maxAnchorAtStart;
        float minAnchorTargetX = _leftSide ? margin/1280f : 0.5f;
        float maxAnchorTargetX = _leftSide ? 0.5f :  1f - margin/1280f;

        Vector2 offsetMin = scrollPanel.offsetMin;
        Vector2 offsetMax = scrollPanel.offsetMax;

        this.ExclusiveProcess<int>(_move.duration, 0f, (t, args) => 
        {
            minAnchor.x = Mathf.Lerp(minAnchorAtStart.x, minAnchorTargetX, t);
            maxAnchor.x = Mathf.Lerp(maxAnchorAtStart.x, maxAnchorTargetX, t);
            scrollPanel.anchorMin = minAnchor;
            scrollPanel.anchorMax = maxAnchor;
            // The captured offsets are reapplied on each step, because changing the anchors alone
            // would shift the rect's edges.
            scrollPanel.offsetMin = offsetMin;
            scrollPanel.offsetMax = offsetMax;
        }, _move.curve, "SwitchUIChoiceSide");

    }

    void RemoveChildren(GameObject g)
    {
        int count = g.transform.childCount;
        // Children are visited from the last index down. Objects flagged static are kept.
        for (int i = count - 1; i >= 0; --i)
        {
            GameObject go = g.transform.GetChild(i).gameObject;

            if (!go.isStatic) GameObject.Destroy(go);
        }
    }

    public void Disable()
    {
        // While this is false, OnDisplayedAllText does not show queued choices. They stay queued,
        // and the panel fades out if it is currently shown.
        canvasGroup.interactable = false;
    }
    
    public void Enable()
    {
        canvasGroup.interactable = true;
    }

}

}
