/*
 * Shows an owl button only when it has been activated for the current view, and fades a panel in
 * or out each time that button is clicked. OnRefreshView clears the flag, Activate sets it, and
 * OnDisplayedAllText applies it to the button, so Activate must run between those two calls for
 * the owl to appear. Each click flips isHidden, plays a sound and restarts a fade coroutine that
 * writes the canvas group's alpha.
 */
namespace Swing.ELRIVIO
{
    using UnityEngine;
    using UnityEngine.UI;

    public class FakeRunePanel : MonoBehaviour
    {
        public Button owlButton;
        public Image owlImage;
        public bool activateOwl;

        public CanvasGroup canvasGroup;
        Coroutine hideShowCoroutine;
        /// <summary>
        /// Starts true to match the zero alpha set in Start, so the first click opens the panel.
        /// </summary>
        public bool isHidden = true;

        void Start()
        {
            canvasGroup.alpha = 0;
            owlButton.onClick.AddListener(() =>
            {
                ToggleFakeRunePanel();
            });
        }

        public void OnRefreshView()
        {
            activateOwl = false;
        }

        public void OnDisplayedAllText()
        {
            if (activateOwl)
            {
                owlButton.interactable = true;
                owlImage.color = Color.white;
                owlButton.image.raycastTarget = true;
            }
            else
            {
                owlButton.interactable = false;
                // Clearing the colour and turning off raycasts makes the owl invisible and
                // unclickable, not just greyed out.
                owlImage.color = Color.clear;
                owlButton.image.raycastTarget = false;
            }
        }

        public void Activate()
        {
            activateOwl = true;
        }

        void ToggleFakeRunePanel()
        {
            if (isHidden)
            {
                canvasGroup.blocksRaycasts = true;
                AudioManager.PlaySFX("owlOpen", false);
                isHidden = false;
                // Stopping the running fade keeps two coroutines from writing alpha at once when
                // the button is clicked mid-fade.
                if (hideShowCoroutine != null)
                {
                    StopCoroutine(hideShowCoroutine);
                }
                hideShowCoroutine = this.Process<bool>(0.5f, 0f, (t, args) =>
                {
                    canvasGroup.alpha = t;
                }, null, new bool[0]);
            }
            else
            {
                canvasGroup.blocksRaycasts = false;
                AudioManager.PlaySFX("owlClose", false);
                isHidden = true;
                if (hideShowCoroutine != null)
                {
                    StopCoroutine(hideShowCoroutine);
                }
                hideShowCoroutine = this.Process<bool>(0.5f, 0f, (t, args) =>
                {
                    // Using 1 - t mirrors the opening fade, so alpha falls as t rises.
                    canvasGroup.alpha = 1 - t;
                }, null, new bool[0]);
            }
        }
    }
}
