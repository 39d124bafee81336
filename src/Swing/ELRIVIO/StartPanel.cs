/*
 * Start screen panel. FadeOff and Loading disable input on the start group and return the fade
 * coroutine so a caller can yield on it. FadeIn restores full visibility and input in one step.
 * Any left click hides the disclaimer image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Swing.ELRIVIO
{
	public class StartPanel : MonoBehaviour
	{
		public Button startButton;

		public CanvasGroup startGroup;
		public CanvasGroup loadingScreen;

		public Image logo;
		public Image disclaimer;

		private bool hidDisclaimer = false;

		void Awake()
		{
			startGroup.alpha = 1;
		}

		void Update()
		{
			if (Input.GetMouseButtonDown(0) && !hidDisclaimer)
			{
				disclaimer.gameObject.SetActive(false);
			}
		}

		public Coroutine FadeOff()
		{
			startGroup.interactable = false;
			startGroup.blocksRaycasts = false;
			return this.Process<bool>(0.1f, 0, (t, args) =>
			{
				startGroup.alpha = 1 - t;
				loadingScreen.alpha = 1 - t;
			});
		}

		public Coroutine Loading()
		{
			startGroup.interactable = false;
			startGroup.blocksRaycasts = false;
			return this.Process<bool>(0.1f, 0, (t, args) =>
			{
				loadingScreen.alpha = t;
			});
		}

		public void FadeIn()
		{
			loadingScreen.alpha = 0;
			startGroup.alpha = 1;
			startGroup.interactable = true;
			startGroup.blocksRaycasts = true;
		}
	}
}
