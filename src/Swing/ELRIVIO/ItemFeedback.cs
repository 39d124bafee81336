/*
 * Shows a popup for an item that rises to a set height, pauses, then shrinks and fades out before
 * destroying its own game object. Activate resets the position and opacity, fills in the item's
 * sprite and label, and starts the sequence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Swing.ELRIVIO
{
    public class ItemFeedback : MonoBehaviour
    {
        public Image itemImage;
        public Text itemText;
        public CanvasGroup canvasGroup;
        public RectTransform rectTransform;
        public Vector2 startPos;
        public float targetY;
        public float targetScale;
        public float appearTime, pauseTime, fadeTime;
        public float feedbackDuration;
        public AnimationCurve appearCurve, fadeCurve;
        public string sfx;


        public void Activate(Item _item)
        {
            rectTransform.anchoredPosition = startPos;

            // With a null item, the prefab's current image and text are shown unchanged.
            if(_item!=null)
            {
                itemImage.sprite = _item.template.sprite;
                itemText.text = (string)_item.GetItemAttributeFromPath("label");
            }

            canvasGroup.alpha = 1f;


            StartCoroutine(Feedback());
        }

        IEnumerator Feedback()
        {
            AudioManager.PlaySFX(sfx, false);

            // Only the y coordinate moves; x stays where Activate placed it.
            Vector2 posAtStart = rectTransform.anchoredPosition;
            Vector2 targetPos = posAtStart;
            targetPos.y = targetY;

            // Each phase runs through Process over its duration, and the curve shapes the t that
            // is used as the blend factor.
            yield return this.Process<bool>(appearTime, 0, (t, args) =>
            {
                rectTransform.anchoredPosition = Vector2.Lerp(posAtStart, targetPos, t);

            }, appearCurve);

            yield return new WaitForSeconds(pauseTime);

            yield return this.Process<bool>(fadeTime, 0, (t, args) =>
            {
                //reduce scale and opacity
                rectTransform.localScale = Vector2.Lerp(Vector2.one, targetScale * Vector2.one, t);
                canvasGroup.alpha = 1 - t;

            }, fadeCurve);

            // Destroying the object here ends the popup, so each instance plays only once.
            Destroy(gameObject);
        }

        /// <summary>
        /// Returns the configured field, not the sum of the appear, pause and fade times.
        /// </summary>
        public float GetDuration()
        {
            return feedbackDuration;
        }
    }
}
