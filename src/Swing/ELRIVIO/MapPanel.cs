/*
 * Animates a full-screen map panel in and out. To show it, two side images slide up from below the
 * screen to the centre. They then re-anchor to the screen edges while the panel and background
 * widen from a centre strip to full screen. Hiding plays these two steps in reverse. Each step is
 * a half-second this.Process call shaped by one of the four curves. Show, Hide and Stow also tell
 * the map; Activate and Deactivate only toggle map.paused.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Swing.ELRIVIO
{
	public class MapPanel : MonoBehaviour
	{
		//local
		public   MapPanelScreen screen;
		public   Button         exitButton;
		public   Image          leftSide;
		public   Image          rightSide;
		public   Image          panel;
		public   Image          background;
		/// <summary>
		/// showMove1 and showMove2 shape the two steps of ShowMap; hideMove1 and hideMove2 shape
		/// the two steps of HideMap.
		/// </summary>
		public   AnimationCurve showMove1;
		public   AnimationCurve showMove2;
		public   AnimationCurve hideMove1;
		public   AnimationCurve hideMove2;
		public   Text           timeOfDay;
		//refs
		public   Map            map;
		//events
		public   System.Action  onExit;

		
		//--
	    //mono
	    //--

	    void Start() {
		    // Clicks on the screen element reach map.Click with their screen position.
		    screen.onClick = OnClick;

		    exitButton.onClick.AddListener(() => {
			    if(onExit != null)
			    	{ onExit(); }
		    });
		    
		    // Starts in the stowed state: sides below the screen, and panel and background hidden.
		    StowMap();
	    }

	    void Update() {
		    // These keys run the animations directly, so the map's OnShow and OnHide are not
		    // called.
		    if(Input.GetKeyDown(KeyCode.A))
		    	{ StartCoroutine(ShowMap()); }
		    if(Input.GetKeyDown(KeyCode.B))
		    	{ StowMap(); }
	    }

	    void OnClick(Vector2 v) {
		    map.Click(v);
	    }
		
		//--
		//main
		//--
		
		public void OnTimeOfDayChanged(float t) {
			t    = Mathf.Floor(t);
			// Turns a 24-hour value into 12-hour form: 13 gives "1 PM", 12 gives "12 PM" and
			// 0 or 24 gives "12 AM".
			var text = ((t + 11)%12 + 1).ToString("#0");
			// Taking t % 24 makes 24 read as AM.
			text += t%24 < 12? " AM" : " PM";
			timeOfDay.text = text;
		}

		/// <summary>
		/// The map is told at once, while the animation plays over the following frames.
		/// </summary>
		public void Show() {
			StartCoroutine(ShowMap());
			map.OnShow();
			AudioManager.PlaySFX("mapOpen");
		}

		/// <summary>
		/// Stow is the instant form of Hide.
		/// </summary>
		public void Stow() {
			StowMap();
			map.OnHide();
		}
		
		public void Hide() {
			StartCoroutine(HideMap());
			map.OnHide();
		}

		public void Activate() {
			map.paused = false;
		}

		public void Deactivate() {
			map.paused = true;
		}
		
		IEnumerator HideMap() {
			Coroutine c;
			
			// Moves the left side's pivot and x anchors to the centre without visible movement.
			// localPosition is read before the anchor change and written back after it.
			// anchoredPosition is then re-read in the new anchor space as the lerp start.
			CanvasExtensions.SetPivot(leftSide.rectTransform, new Vector2(.65f, .5f));
			
			Vector2 startPosL = leftSide.rectTransform.localPosition;

			leftSide.rectTransform.anchorMin = new Vector2(.5f, leftSide.rectTransform.anchorMin.y);
			leftSide.rectTransform.anchorMax = new Vector2(.5f, leftSide.rectTransform.anchorMax.y);
			
			leftSide.rectTransform.localPosition = startPosL;

			startPosL = leftSide.rectTransform.anchoredPosition;
			
			
			
			CanvasExtensions.SetPivot(rightSide.rectTransform, new Vector2(.35f, .5f));

			Vector2 startPosR = rightSide.rectTransform.localPosition;

			rightSide.rectTransform.anchorMin = new Vector2(.5f, rightSide.rectTransform.anchorMin.y);
			rightSide.rectTransform.anchorMax = new Vector2(.5f, rightSide.rectTransform.anchorMax.y);
			
			rightSide.rectTransform.localPosition = startPosR;

			startPosR = rightSide.rectTransform.anchoredPosition;
			
			
			// The first step slides both sides to anchored zero at the centre. It also narrows
			// panel and background from the full screen to the strip between 0.45 and 0.55 of the
			// width.
			c = this.Process<bool>(.5f, 0, (t, args) => {
				rightSide.rectTransform.anchoredPosition = Vector2.Lerp(startPosR,           Vector2.zero, t);
				leftSide .rectTransform.anchoredPosition = Vector2.Lerp(startPosL,           Vector2.zero, t);
				panel    .rectTransform.anchorMin        = Vector2.Lerp(Vector2.zero,        Vector2.right * .45f                      , t);
				panel    .rectTransform.anchorMax        = Vector2.Lerp(Vector2.one,         Vector2.right * .55f + Vector2.up         , t);
				background.rectTransform.anchorMin       = Vector2.Lerp(Vector2.zero,        Vector2.right * .45f                      , t);
				background.rectTransform.anchorMax       = Vector2.Lerp(Vector2.one, Vector2.right * .55f + Vector2.up, t);
			}, hideMove1);
			
			yield return c;

			// The panel is turned off only after it has shrunk to the strip.
			background.enabled = false;
			panel.gameObject.SetActive(false);
			
			// Positions are re-read because the first step ended both sides at zero.
			startPosL = leftSide .rectTransform.anchoredPosition;
			startPosR = rightSide.rectTransform.anchoredPosition;
			
			c = this.Process<bool>(.5f, 0, (t, args) => {
				// Moves a side one canvas height down, in canvas units. For example, 1080 pixels
				// at scale factor 2 gives 540 units, which takes it off screen.
				leftSide .rectTransform.anchoredPosition = Vector2.Lerp(startPosL, Vector2.down * leftSide .canvas.pixelRect.height / leftSide .canvas.scaleFactor, t);
				rightSide.rectTransform.anchoredPosition = Vector2.Lerp(startPosR, Vector2.down * rightSide.canvas.pixelRect.height / rightSide.canvas.scaleFactor, t);
			}, hideMove2);
			
			// The second step is not waited on, so the coroutine ends a frame later while the
			// slide runs on by itself.
			yield return null;
		}

		/// <summary>
		/// This is the sum of the two .5 step lengths in HideMap and has to follow any change to
		/// them.
		/// </summary>
		public float GetHideDuration() {
			return .5f + .5f;
		}

		
	    /// <summary>
	    /// Sets the end state of HideMap without animation. Panel and background are set to the
	    /// centre strip and turned off. The sides use centre anchors with pivots .65 and .35 and
	    /// sit one canvas height below.
	    /// </summary>
	    [ContextMenu("Stow")]
	    void StowMap() {					
			panel     .rectTransform.anchorMin = Vector2.right * .45f;
			panel     .rectTransform.anchorMax = Vector2.right * .55f + Vector2.up;
			background.rectTransform.anchorMin = Vector2.right * .45f;
			background.rectTransform.anchorMax = Vector2.right * .55f + Vector2.up;
			
			background.enabled = false;
			panel.gameObject.SetActive(false);
			
			CanvasExtensions.SetPivot(leftSide.rectTransform, new Vector2(.65f, .5f));

			leftSide.rectTransform.anchorMin = new Vector2(.5f, leftSide.rectTransform.anchorMin.y);
			leftSide.rectTransform.anchorMax = new Vector2(.5f, leftSide.rectTransform.anchorMax.y);
			
			
			CanvasExtensions.SetPivot(rightSide.rectTransform, new Vector2(.35f, .5f));

			rightSide.rectTransform.anchorMin = new Vector2(.5f, rightSide.rectTransform.anchorMin.y);
			rightSide.rectTransform.anchorMax = new Vector2(.5f, rightSide.rectTransform.anchorMax.y);
			
			
			
			leftSide .rectTransform.anchoredPosition = Vector2.down * leftSide .canvas.pixelRect.height / leftSide .canvas.scaleFactor;
			rightSide.rectTransform.anchoredPosition = Vector2.down * rightSide.canvas.pixelRect.height / rightSide.canvas.scaleFactor;
		}
		
	    /// <summary>
	    /// Reverses HideMap. The sides rise from where they are to the centre first. Then the left
	    /// side is pinned to the left edge (pivot and anchor x 0) and the right side to the right
	    /// edge (x 1), keeping their positions. They slide to zero there while the panel grows.
	    /// </summary>
	    IEnumerator ShowMap() {
			//
			//left stuff
			//
			
			var startPosL = leftSide.rectTransform.anchoredPosition;
			var startPosR = rightSide.rectTransform.anchoredPosition;
			
			var c = this.Process<bool>(.5f, 0, (t, args) => {
				rightSide.rectTransform.anchoredPosition = Vector2.Lerp(startPosR, Vector2.zero, t);
				leftSide .rectTransform.anchoredPosition = Vector2.Lerp(startPosL, Vector2.zero, t);
			}, showMove1);
			
			yield return c;
			
			// The panel is turned on before it grows, so the growth can be seen.
			background.enabled = true;
			panel.gameObject.SetActive(true);
			
			CanvasExtensions.SetPivot(leftSide.rectTransform, new Vector2(0, .5f));
			
			startPosL = leftSide.rectTransform.localPosition;

			leftSide.rectTransform.anchorMin = new Vector2(0, leftSide.rectTransform.anchorMin.y);
			leftSide.rectTransform.anchorMax = new Vector2(0, leftSide.rectTransform.anchorMax.y);
			
			leftSide.rectTransform.localPosition = startPosL;

			startPosL = leftSide.rectTransform.anchoredPosition;
			
			//
			//right stuff
			//
			
			CanvasExtensions.SetPivot(rightSide.rectTransform, new Vector2(1, .5f));
			
			startPosR = rightSide.rectTransform.localPosition;

			rightSide.rectTransform.anchorMin = new Vector2(1, rightSide.rectTransform.anchorMin.y);
			rightSide.rectTransform.anchorMax = new Vector2(1, rightSide.rectTransform.anchorMax.y);
			
			rightSide.rectTransform.localPosition = startPosR;

			startPosR = rightSide.rectTransform.anchoredPosition;
			
			
			c = this.Process<bool>(.5f, 0, (t, args) => {
				leftSide .rectTransform.anchoredPosition = Vector2.Lerp(startPosL,      Vector2.zero, t);
				rightSide.rectTransform.anchoredPosition = Vector2.Lerp(startPosR,      Vector2.zero, t);
				
			    // Using 1 - t runs the hide lerp backwards. At t = 0 the anchors are the 0.45 to
			    // 0.55 strip, and at t = 1 they are the full screen, (0,0) to (1,1).
			    panel    .rectTransform.anchorMin        = Vector2.Lerp(Vector2.zero,         Vector2.right * .45f                      , 1 - t);
				panel    .rectTransform.anchorMax        = Vector2.Lerp(Vector2.one, Vector2.right * .55f + Vector2.up         , 1 - t);
				
			    background.rectTransform.anchorMin       = Vector2.Lerp(Vector2.zero,         Vector2.right * .45f                      , 1 - t);
				background.rectTransform.anchorMax       = Vector2.Lerp(Vector2.one, Vector2.right * .55f + Vector2.up         , 1 - t);
			}, showMove2);
		}
		
	    /// <summary>
	    /// Sets the end state of ShowMap without animation: full-screen panel and background, with
	    /// the sides pinned at the screen edges.
	    /// </summary>
	    [ContextMenu("Unstow")]
	    void UnstowMap() {
			panel     .rectTransform.anchorMin = Vector2.zero;
			panel     .rectTransform.anchorMax = Vector2.one;
			background.rectTransform.anchorMin = Vector2.zero;
			background.rectTransform.anchorMax = Vector2.one;
			
			background.enabled = true;
			panel.gameObject.SetActive(true);
			
			
			CanvasExtensions.SetPivot(leftSide.rectTransform, new Vector2(0, .5f));

			leftSide.rectTransform.anchorMin = new Vector2(0, leftSide.rectTransform.anchorMin.y);
			leftSide.rectTransform.anchorMax = new Vector2(0, leftSide.rectTransform.anchorMax.y);
			
			
			CanvasExtensions.SetPivot(rightSide.rectTransform, new Vector2(1, .5f));

			rightSide.rectTransform.anchorMin = new Vector2(1, rightSide.rectTransform.anchorMin.y);
			rightSide.rectTransform.anchorMax = new Vector2(1, rightSide.rectTransform.anchorMax.y);
			
			
			leftSide .rectTransform.anchoredPosition = Vector2.zero;
			rightSide.rectTransform.anchoredPosition = Vector2.zero;
		}
	}
}
