/*
 * Dialog bubble: it plays a pop sound on Start and can scale in from 0 to 1. It fades out once
 * when new content would push it near the top of the screen. NewlyCreated stays true until
 * OnDisplayedAllText is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Swing.ELRIVIO
{
	public class TextBox : MonoBehaviour
	{
		public Material appearMat;
		public Material regularMat;
		public float scaleDuration = 0.8f;
		public bool scaleInAtStart;
		public AnimationCurve scaleCurve;

		private RectTransform rectTransform;
		private CanvasGroup canvasGroup;

		private bool disappeared = false;
		private bool newlyCreated = true;
		public bool NewlyCreated { get { return newlyCreated; } }

		void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
			canvasGroup = GetComponent<CanvasGroup>();
		}

		void Start()
		{
			AudioManager.PlaySFX("dialogPop", false);
			if (scaleInAtStart)
			{
				StartCoroutine(ScaleIn());
			}
		}

		public void CheckDisappearance(float _newContentHeight)
		{
			if (!disappeared)
			{
				var corners = new Vector3[4];
				rectTransform.GetWorldCorners(corners);
				// corners[0] is the bottom-left corner. Example: on a 1000-pixel-high screen, a
				// bottom at y 800 plus 200 of new content gives 1000, which exceeds 950, so the
				// bubble fades.
				if (Camera.main.WorldToScreenPoint(corners[0]).y + _newContentHeight > Screen.height * 0.95f)
				{
					StartCoroutine(Disappear());
				}
			}
		}

		IEnumerator ScaleIn()
		{
			// The layout group stops sizing its children while the scale animates. Both flags are
			// restored once the scale finishes.
			GetComponent<HorizontalOrVerticalLayoutGroup>().childControlHeight = false;
			GetComponent<HorizontalOrVerticalLayoutGroup>().childControlWidth = false;
			yield return this.Process<float>(scaleDuration, 0, (t, b) =>
			{
				rectTransform.localScale = Vector3.one * t;
			}, scaleCurve);
			GetComponent<HorizontalOrVerticalLayoutGroup>().childControlHeight = true;
			GetComponent<HorizontalOrVerticalLayoutGroup>().childControlWidth = true;
		}

		IEnumerator Disappear()
		{
			// Set before fading, so later CheckDisappearance calls do not start a second fade.
			disappeared = true;
			yield return this.Process<float>(1, 0, (t, args) =>
			{
				canvasGroup.alpha = 1 - t;
			});
		}

		public void OnDisplayedAllText()
		{
			newlyCreated = false;
		}
	}
}
