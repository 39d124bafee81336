using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Swing.ELRIVIO;

/// <summary>
/// A button laid over a link of its parent TextWithEvents. Its name is the link's href. Dragging
/// and hovering are passed on through the Action fields, so the owner can grab a rune from the
/// word.
/// </summary>
public class TextButton : Button, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Scale of the canvas: link areas are measured in canvas pixels and divided by it to get
    /// local units.
    /// </summary>
    public float canvasScale = 1f;

    /// <summary>
    /// The rune picto taken out of the word while it is dragged.
    /// </summary>
    public RunePicto grabbedPicto;

    public Action ActionOnBeginDrag;
    public Action ActionOnEndDrag;
    public Action ActionOnEnter;
    public Action ActionOnExit;

    /// <summary>
    /// Hit areas for the lines and occurrences of the link after the first.
    /// </summary>
    List<RectTransform> extraAreas;
    bool dragging;

    #region Placement

    /// <summary>
    /// Matches the button to its link in the parent's current text. A link absent from the text
    /// hides the button; a link with no measured area yet leaves it where it is. Otherwise the
    /// button covers the link's first area and a transparent hit area covers each other one.
    /// </summary>
    public void Init()
    {
        TextWithEvents parentText = GetComponentInParent<TextWithEvents>();
        if (parentText == null)
        {
            return;
        }

        if (!parentText.charsIdForClass.ContainsKey(name))
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);

        // Link areas are measured when the text mesh is rebuilt, so pending rebuilds run first.
        Canvas.ForceUpdateCanvases();

        List<Rect> areas = new List<Rect>();
        List<HashSet<Rect>> occurrences;
        if (parentText.areaForClass.TryGetValue(name, out occurrences))
        {
            foreach (HashSet<Rect> lines in occurrences)
            {
                areas.AddRange(lines);
            }
        }
        if (areas.Count == 0)
        {
            return;
        }

        // Areas are in the parent's local space around its pivot, so the anchors sit on that
        // pivot and the button's own pivot on its bottom-left corner, where an area starts.
        RectTransform rect = (RectTransform)transform;
        rect.anchorMin = parentText.rectTransform.pivot;
        rect.anchorMax = parentText.rectTransform.pivot;
        rect.pivot = Vector2.zero;
        rect.anchoredPosition = areas[0].position / canvasScale;
        rect.sizeDelta = areas[0].size / canvasScale;

        if (extraAreas == null)
        {
            extraAreas = new List<RectTransform>();
        }
        for (int i = 1; i < areas.Count; i++)
        {
            if (extraAreas.Count < i)
            {
                GameObject area = new GameObject("LinkArea", typeof(RectTransform));
                area.transform.SetParent(transform, false);
                area.AddComponent<Image>().color = Color.clear;
                extraAreas.Add((RectTransform)area.transform);
            }
            RectTransform extra = extraAreas[i - 1];
            extra.gameObject.SetActive(true);
            extra.anchorMin = Vector2.zero;
            extra.anchorMax = Vector2.zero;
            extra.pivot = Vector2.zero;
            extra.anchoredPosition = (areas[i].position - areas[0].position) / canvasScale;
            extra.sizeDelta = areas[i].size / canvasScale;
        }
        for (int i = areas.Count - 1; i < extraAreas.Count; i++)
        {
            extraAreas[i].gameObject.SetActive(false);
        }
    }

    #endregion

    #region Pointer events

    /// <summary>
    /// A drag starts only on an interactable button.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!interactable)
        {
            return;
        }
        dragging = true;
        if (ActionOnBeginDrag != null)
        {
            ActionOnBeginDrag();
        }
    }

    /// <summary>
    /// Needed for drag events to reach this button; the grabbed picto follows the mouse by itself.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Ends only a drag that OnBeginDrag started.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (!dragging)
        {
            return;
        }
        dragging = false;
        if (ActionOnEndDrag != null)
        {
            ActionOnEndDrag();
        }
    }

    /// <summary>
    /// The hover action runs only on an interactable button.
    /// </summary>
    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        if (interactable && ActionOnEnter != null)
        {
            ActionOnEnter();
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (ActionOnExit != null)
        {
            ActionOnExit();
        }
    }

    #endregion
}
