/*
 * Shows and hides a map marker by animating its uniform local scale, with an isVisible flag so
 * repeated Appear or Disappear calls do nothing.
 */
using UnityEngine;

namespace Swing.ELRIVIO
{
    public class MapIcon : MonoBehaviour
    {
        private Coroutine appearCoroutine;
        public float appearDuration;
        public float disappearDuration;
        public AnimationCurve appearCurve;
        public AnimationCurve disappearCurve;

        /// <summary>
        /// Starts true, so Appear does nothing until Disappear or SetInvisible has run.
        /// </summary>
        private bool isVisible = true;

        public void Appear(bool silent=false)
        {
            if (!isVisible)
            {
                if (!silent) AudioManager.PlaySFX("mapSpotAppears", false);
                transform.localScale = transform.parent.lossyScale;
                isVisible = true;
                // Stops any running scale animation first, so an interrupted Disappear can't keep
                // shrinking the icon while it grows.
                if (appearCoroutine != null) StopCoroutine(appearCoroutine);
                appearCoroutine = this.Process<bool>(appearDuration, 0f, (t, args) =>
                {
                    // Each step sets all three axes to the same curve-shaped value t.
                    transform.localScale = Vector3.one * t;
                }, appearCurve, new bool[0]);
            }
        }

        public void Disappear()
        {
            if (isVisible)
            {
                isVisible = false;
                if (appearCoroutine != null) StopCoroutine(appearCoroutine);
                appearCoroutine = this.Process<bool>(disappearDuration, 0f, (t, args) =>
                {
                    transform.localScale = Vector3.one * t;
                }, disappearCurve, new bool[0]);
            }
        }

        public void SetInvisible()
        {
            isVisible = false;
            if (appearCoroutine != null) StopCoroutine(appearCoroutine);
            // Zero scale at once, with no animation or sound, unlike Disappear.
            transform.localScale = Vector3.zero;
        }
    }
}
