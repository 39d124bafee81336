/*
 * Turns a door about its local X axis between closedAngle and openAngle, either snapping there at
 * once or animating through a coroutine that feeds a curve-shaped progress t into an unclamped
 * lerp. Open and Close share one coroutine handle, so each call stops any animation still running
 * before it snaps or starts its own.
 */
using UnityEngine;

namespace Swing.ELRIVIO
{
    public class TrailerDoorHinge : MonoBehaviour
    {
        public              AnimationCurve openCurve;
        public              AnimationCurve closeCurve;
        private             Coroutine      openingCoroutine;
        
        private             bool           open          = false;
        public              float          closedAngle   = 0.0f;
        public              float          openAngle     = 120.0f;
        
        public              float          closeDuration = 0.3f;
        public              float          openDuration  = 0.8f;

        public void Open(bool immediate = false)
        {
            if (!gameObject.activeSelf) return;
        
            if (immediate)
            {
                // Stopping the pending animation first keeps it from overwriting the snapped angle
                // on later frames.
                if (openingCoroutine != null) StopCoroutine(openingCoroutine);
                // Writing the whole Euler vector sets the Y and Z angles to zero, so only the X
                // rotation is kept.
                transform.localEulerAngles = Vector3.right * openAngle;
            }
            else
            {
                if (openingCoroutine != null) StopCoroutine(openingCoroutine);

                AudioManager.PlaySFX("caravan_door_open");

                openingCoroutine = this.Process<bool>
                (
                    openDuration,
                    0.0f,
                    (t, args) =>
                    {
                        // The unclamped lerp lets the curve overshoot: with angles 0 and 120, a
                        // curve value of 1.1 gives 132 degrees.
                        transform.localEulerAngles = Vector3.right * Mathf.LerpUnclamped(closedAngle, openAngle, t);
                    },
                    openCurve
                );
            }
        }

        public void Close(bool immediate = false)
        {
            if (!gameObject.activeSelf) return;
        
            if (immediate)
            {
                if (openingCoroutine != null) StopCoroutine(openingCoroutine);
                transform.localEulerAngles = Vector3.right * closedAngle;
            }
            else
            {
                if (openingCoroutine != null) StopCoroutine(openingCoroutine);

                AudioManager.PlaySFX("caravan_door_close");
                
                openingCoroutine = this.Process<bool>
                (
                    closeDuration,
                    0.0f,
                    (t, args) =>
                    {
                        // Passing 1 - t runs the same lerp backwards, so at t = 0 the door sits at
                        // openAngle and at t = 1 at closedAngle.
                        transform.localEulerAngles = Vector3.right * Mathf.LerpUnclamped(closedAngle, openAngle, 1.0f - t);
                    },
                    closeCurve
                );
            }
        }
    }
}
