/*
 * Stages the view: it slides the camera stand between two interior focus x positions or onto the
 * outside image, closes and opens the trailer hinge around those moves, swaps the outside backdrop
 * with a fade, and zooms the map camera. Awake registers the camera moves by lowercased name.
 * Focus looks a move up, dispatches to FocusInside or FocusOutside, and returns the combined
 * durations to its caller. The isOutside flag and currentTarget decide which transition runs, so
 * they must change only through Focus, FocusInside and FocusOutside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.ELRIVIO
{
	public class SceneManager : MonoBehaviour
	{
		[Serializable]
		public class CameraMove
		{
			public string name;
			public AnimationCurve curve;
			public float duration;
			public bool cut = false;
		}
		public AnimationCurve fadeCurve;
		public AnimationCurve panoramaCurve;
		public float switchDuration;

		public CameraMove[] cameraMoves;
		/// <summary>
		/// Keys are lowercased names, so lookups are case-insensitive.
		/// </summary>
		private Dictionary<string, CameraMove> moveFinder = new Dictionary<string, CameraMove>();

		/// <summary>
		/// Map camera orthographic size from Awake. The zoom effects divide it and ResetMapZoom
		/// restores it.
		/// </summary>
		private float baseMapCamSize;

		public float cameraFocusRightX;
		public float cameraFocusLeftX;
		public float backgroundFocusLeftX;
		public float backgroundFocusRightX;

		public GameObject cameraStand;
		public GameObject cameraZoom;
		public RectTransform mapPanel;
		public Camera mapCam;
		public SpriteRenderer backgroundImage;
		public SpriteRenderer foregroundImage;
		public SpriteRenderer outsideImage;
		public SpriteRenderer outsideForegroundImage;

		private int extAmbSourceId = -1;

		public GameObject exterior;
		public GameObject interior;

		public TrailerDoorHinge trailerHinge;

		public NarrativePanel narrativePanel;
		public ChoicePanel choicePanel;

		[ReadOnly]
		[SerializeField]
		private bool isOutside = false;
		[ReadOnly]
		[SerializeField]
		private FocusTarget currentTarget = FocusTarget.NONE;

		[SerializeField]
		private Background currentBackground;

		public CameraNoise cameraNoise;
		public AmplifyColorEffect amplifyColor;
		public Texture defaultLut;

		public Capsule capsule;

		public void SwitchBackground(Background _background)
		{
			if (currentBackground != _background)
			{
				// The fade-out and the sprite swap share the first half of switchDuration. The
				// fade-in gets that same half as its second argument, matching the swap's
				// scheduled delay.
				this.Process<bool>(switchDuration * 0.5f, 0, FadeOut, fadeCurve);

				Extensions.Schedule(this, () =>
				{
					outsideImage.sprite = _background.sprite;
				}, switchDuration * 0.5f);

				this.Process<bool>(switchDuration * 0.5f, switchDuration * 0.5f, FadeIn, fadeCurve);
				// currentBackground changes at once, before the sprite swap runs. Unlike
				// SwitchBackgroundImmediate, this path leaves the LUT, camera noise and hinge
				// unchanged.
				currentBackground = _background;
			}
		}

		public void SwitchBackgroundImmediate(Background _background)
		{
			// A null background is ignored here.
			if (currentBackground != _background && _background != null)
			{
				outsideImage.sprite = _background.sprite;
				currentBackground = _background;
				amplifyColor.LutTexture = _background.lutTexture;
				cameraNoise.enabled = _background.realtimeScene;
				trailerHinge.gameObject.SetActive(currentBackground.realtimeScene);
			}
		}

		private void FadeIn(float t, params bool[] args)
		{
			// As t goes from 0 to 1, the colour goes from black to white, and FadeOut runs the
			// reverse.
			outsideImage.color = Color.Lerp(Color.black, Color.white, t);
		}

		private void FadeOut(float t, params bool[] args)
		{
			outsideImage.color = Color.Lerp(Color.white, Color.black, t);
		}

		private void Awake()
		{
			//register moves by name
			foreach (CameraMove move in cameraMoves)
			{
				// Add throws on a duplicate key, so two moves whose names differ only in case (for
				// example "Slow" and "slow") fail here.
				moveFinder.Add(move.name.ToLower(), move);
			}

			baseMapCamSize = mapCam.orthographicSize;
		}

		private void Start()
		{
			float focusDuration;
			float prefocusDuration;
			// Needs a move named "immediate" in cameraMoves. Without it, Focus returns zero
			// durations and does nothing.
			Focus(FocusTarget.ADAMA, "immediate", 0, out focusDuration, out prefocusDuration);
		}

		//temp input for testing
		void Update()
		{
			float prefocusDuration;
			if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				// The arrow keys use cameraMoves[0], so the array must hold at least one move.
				FocusInside(false, cameraMoves[0], out prefocusDuration);
				narrativePanel.SwitchSide(false, cameraMoves[0]);
				choicePanel.SwitchSide(false, cameraMoves[0]);
			}
			else if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				FocusInside(true, cameraMoves[0], out prefocusDuration);
				narrativePanel.SwitchSide(true, cameraMoves[0]);
				choicePanel.SwitchSide(true, cameraMoves[0]);
			}
			else if (Input.GetKeyDown(KeyCode.UpArrow))
			{
				Prezoom(1, null);
			}
		}

		public void Focus(FocusTarget _target, string _move, float waitBeforeOpen, out float _focusDuration, out float _prefocusDuration)
		{
			if (_move == null) { _move = "immediate"; }

			CameraMove selectedMove;
			// If the move name is unknown, both durations are zero and no camera, panel or state
			// change happens.
			if (moveFinder.TryGetValue(_move.ToLower(), out selectedMove))
			{
				_focusDuration = selectedMove.duration;
				_prefocusDuration = 0;

				//first, handle camera
				//focus right unless the target is adama
				bool focusRight = _target != FocusTarget.ADAMA;

				//if target is outside and we're currently inside, open
				if (_target == FocusTarget.OUTSIDE && !isOutside)
				{
					// Example: move duration 1, going outside from inside, a realtime background
					// without a cut, openDuration 0.5 and waitBeforeOpen 0.2. This adds 0.7, so
					// _focusDuration is 1.7.
					float additionalDuration;
					FocusOutside(selectedMove, waitBeforeOpen, out additionalDuration);
					_focusDuration += additionalDuration;
				}
				//otherwise, if the target is inside and we're not currently on it, switch to it
				else if (_target != FocusTarget.OUTSIDE && _target != currentTarget)
				{
					// Going inside from outside yields the hinge close time as _prefocusDuration.
					// Switching between the two interior targets yields 0.
					FocusInside(focusRight, selectedMove, out _prefocusDuration);
				}

				currentTarget = _target;

				// Prefocus is added after both branches, so the total covers the close time plus
				// the move.
				_focusDuration += _prefocusDuration;

				//then, handle text positions
				narrativePanel.SwitchSide(focusRight, selectedMove);
				choicePanel.SwitchSide(focusRight, selectedMove);
			}
			else
			{
				_focusDuration = 0;
				_prefocusDuration = 0;
			}
		}

		private void FocusInside(bool _focusRight, CameraMove _move, out float _prefocusDuration)
		{
			Vector3 camPos = cameraStand.transform.position;
			Vector3 camPosFocus = camPos;

			Vector3 backPos = backgroundImage.transform.position;
			Vector3 backPosFocus = backPos;

			//if we're currently on the outside, close
			if (isOutside)
			{
				// The exterior ambience started by FocusOutside is stopped through the id it
				// stored.
				AudioManager.StopSFX(extAmbSourceId, 2);
				if (currentBackground.realtimeScene && !_move.cut)
				{
					trailerHinge.Close(false);
					// The camera move below is given this close time as its second argument, so it
					// follows the closing hinge.
					_prefocusDuration = trailerHinge.closeDuration;
				}
				else
				{
					_prefocusDuration = 0;
				}
			}
			else
			{
				_prefocusDuration = 0;
			}
			// The capsule is stowed on every inside focus, whether or not the camera was outside.
			capsule.Stow();

			// This uses the same "CameraMove" key as FocusOutside.
			this.ExclusiveProcess<int>(_move.duration, _prefocusDuration, (t, args) =>
			{
				camPosFocus.x = Mathf.Lerp(camPos.x, _focusRight ? cameraFocusRightX : cameraFocusLeftX, t);
				cameraStand.transform.position = camPosFocus;

				backPosFocus.x = Mathf.Lerp(backPos.x, _focusRight ? backgroundFocusRightX : backgroundFocusLeftX, t);
				backgroundImage.transform.position = backPosFocus;
			}, _move.curve, "CameraMove");

			// Noise and the default LUT come back only once the close time and the move have both
			// elapsed.
			Extensions.Schedule(this, () =>
			{
				cameraNoise.enabled = true;
				amplifyColor.LutTexture = defaultLut;
			}, _prefocusDuration + _move.duration);

			isOutside = false;
		}



		private void FocusOutside(CameraMove _move, float waitBeforeOpen, out float _postFocusDuration)
		{
			if (currentBackground != null)
			{
				extAmbSourceId = AudioManager.PlaySFX(currentBackground.ambiance, true, 2);

				if (!currentBackground.realtimeScene)
				{
					// Backgrounds that are not realtime open right after the camera move.
					waitBeforeOpen = 0;
				}
			}

			isOutside = true;
			Vector3 camPos = cameraStand.transform.position;
			Vector3 camPosFocus = camPos;

			// The hinge's Close method is called here before the move and Open after it.
			// FocusInside calls Close with false.
			trailerHinge.Close(true);

			this.ExclusiveProcess<int>(_move.duration, 0, (t, args) =>
			{
				camPosFocus.x = Mathf.Lerp(camPos.x, outsideImage.transform.position.x, t);
				cameraStand.transform.position = camPosFocus;
			}, _move.curve, "CameraMove");

			narrativePanel.SwitchSide(true, _move);
			choicePanel.SwitchSide(true, _move);

			// Background-specific LUT, noise, foreground and hinge visibility are applied when the
			// camera arrives.
			Extensions.Schedule(this, () =>
			{
				amplifyColor.LutTexture = currentBackground.lutTexture;
				cameraNoise.enabled = currentBackground.realtimeScene;
				outsideForegroundImage.enabled = currentBackground.realtimeScene;
				trailerHinge.gameObject.SetActive(currentBackground.realtimeScene);
			}, _move.duration);

			Extensions.Schedule(this, () =>
			{
				trailerHinge.Open(_move.cut);
			}, _move.duration + waitBeforeOpen);

			// The hinge open time counts only for a realtime background and a move that is not a
			// cut. The wait always counts, which is already 0 for backgrounds that are not
			// realtime.
			_postFocusDuration = (currentBackground.realtimeScene && !_move.cut ? trailerHinge.openDuration : 0) + waitBeforeOpen;
		}

		public void Prezoom(float _duration, AnimationCurve _curve)
		{
			StartCoroutine(PrezoomCoroutine(_duration, _curve));
		}

		public void Panorama()
		{
			StartCoroutine(PanoramaCoroutine(3, panoramaCurve)); //3 secs
		}

		IEnumerator PrezoomCoroutine(float _duration, AnimationCurve _curve)
		{
			Vector3 posAtStart = cameraZoom.transform.localPosition;
			yield return this.Process<bool>(_duration, 0, (t, args) =>
			{
				cameraZoom.transform.localPosition = Vector3.Lerp(posAtStart, posAtStart + Vector3.forward * 2, t);

				// At t=1 the map panel is scaled by 1.3 and the orthographic size becomes
				// base/1.3.
				float mapZoom = Mathf.Lerp(1, 1.3f, t);
				mapPanel.localScale = Vector3.one * mapZoom;
				mapCam.orthographicSize = baseMapCamSize / mapZoom;
			}, _curve);
			// After the zoom, the camera, panel and map size snap back to their starting values.
			cameraZoom.transform.localPosition = posAtStart;
			mapPanel.localScale = Vector3.one;
			mapCam.orthographicSize = baseMapCamSize;
		}

		IEnumerator PanoramaCoroutine(float _duration, AnimationCurve _curve)
		{
			yield return this.Process<bool>(_duration, 0, (t, args) =>
			{
				// At t=1 the size is base/0.4, which is 2.5× base. Nothing resets it afterwards
				// except ResetMapZoom.
				float mapZoom = Mathf.Lerp(1, 0.4f, t);
				mapCam.orthographicSize = baseMapCamSize / mapZoom;
			}, _curve);
		}

		public void ResetMapZoom()
		{
			mapPanel.localScale = Vector3.one;
			mapCam.orthographicSize = baseMapCamSize;
		}
	}
}
