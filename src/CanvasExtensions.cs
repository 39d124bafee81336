using UnityEngine;

/// <summary>
/// Extension methods on UI transforms.
/// </summary>
public static class CanvasExtensions
{
    /// <summary>
    /// Changes the pivot and moves the transform by the same amount, so the rect stays in place
    /// on screen.
    /// </summary>
    public static void SetPivot(this RectTransform _rectTransform, Vector2 _pivot)
    {
        Vector2 size = _rectTransform.rect.size;
        Vector2 deltaPivot = _rectTransform.pivot - _pivot;
        Vector3 scale = _rectTransform.localScale;
        _rectTransform.pivot = _pivot;
        _rectTransform.anchoredPosition -= new Vector2(deltaPivot.x * size.x * scale.x, deltaPivot.y * size.y * scale.y);
    }
}
