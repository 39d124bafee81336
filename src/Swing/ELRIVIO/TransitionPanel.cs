/*
 * Plays full-screen transitions: each TransitionType value picks a TransitionDescriptor by its
 * index. The descriptor sets the panel's sprite, colour, text and draw order. A callback handed to
 * Schedule with clearTiming runs the middle actions, and a coroutine fades the CanvasGroup along
 * fadeCurve before calling onFinish. SetupTransitions keeps each slot's type and name matched to
 * its index, which the enum-to-index lookup depends on.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Swing.ELRIVIO
{
    public class TransitionPanel : MonoBehaviour
    {
        /// <summary>
        /// Set by SetupTransitions on Awake or OnValidate, so Instance is null before then.
        /// </summary>
        static TransitionPanel instance;
        public TransitionDescriptor[] transitions;
        public AnimationCurve fadeCurve;
        public SceneManager sceneManager;

        public static TransitionPanel Instance { get { return instance; } }

        Image image;
        Text text;
        CanvasGroup canvasGroup;

        public void DoTransition(TransitionType type, Action onClear, Action onMiddle, Action onFinish)
        {
            // The enum value is used directly as an array index, so any value at or past
            // transitions.Length throws.
            var id = (int) type;

            image.sprite = transitions[id].sprite;
            image.color = transitions[id].color;
            text.text = transitions[id].text;
            // Descriptors with clearText are moved to sibling index 5, and all others to index 0.
            gameObject.transform.SetSiblingIndex(transitions[id].clearText ? 5 : 0);

            this.Schedule(() =>
            {
                // onClear and GC.Collect run only for descriptors whose clearText is set, while
                // onMiddle runs for every transition.
                if (transitions[id].clearText)
                    GC.Collect();
                if (transitions[id].clearText)
                    if (onClear != null)
                        onClear();
                if (onMiddle != null)
                    onMiddle();
            }, transitions[id].clearTiming);

            StartCoroutine(Transition(transitions[id].duration, onFinish));

            if (transitions[id].prezoom)
                sceneManager.Prezoom(transitions[id].clearTiming, transitions[id].zoomCurve);
        }

        IEnumerator Transition(float _duration, Action onFinish)
        {
            var startTime = Time.time;
            var t = 0f;

            canvasGroup.blocksRaycasts = true;
            while (t < 1)
            {
                // With a duration of 2, one second in gives t = 0.5; the loop exits once t reaches
                // 1.
                t = (Time.time - startTime) / _duration;
                canvasGroup.alpha = fadeCurve.Evaluate(t);
                yield return null;
            }
            // Input blocking is turned off and the panel hidden before onFinish, whatever alpha
            // the curve's last sample gave.
            canvasGroup.blocksRaycasts = false;
            canvasGroup.alpha = 0f;

            if (onFinish != null)
                onFinish();
        }

        void SetupTransitions()
        {
            instance = this;
            image = GetComponentInChildren<Image>();
            text = GetComponentInChildren<Text>();
            canvasGroup = GetComponentInChildren<CanvasGroup>();

            for (var i = 0; i < transitions.Length; i++)
            {
                var slotType = (TransitionType) i;
                var slotName = slotType.ToString();
                // Slot 2, for example, is rewritten to type (TransitionType)2 and that value's
                // ToString name.
                if (slotType != transitions[i].type || transitions[i].name != slotName)
                {
                    transitions[i].type = slotType;
                    transitions[i].name = slotName;
                }
            }
        }

        void Awake()
        {
            SetupTransitions();
        }

        void OnValidate()
        {
            SetupTransitions();
        }

        [Serializable]
        public class TransitionDescriptor
        {
            [ReadOnly]
            public string name;
            [ReadOnly]
            public TransitionType type;
            public Sprite sprite;
            public Color color;
            public string text;
            public float duration;
            public float clearTiming;
            public bool prezoom;
            public AnimationCurve zoomCurve;
            public bool clearText = true;
        }
    }
}
