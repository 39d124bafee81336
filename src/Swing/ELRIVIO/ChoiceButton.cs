/*
 * Animates a choice button. Start reveals its text with a shader cross-fade and scales the button
 * in from near zero, and Update eases a hover swell toward one while the pointer is over it
 * (unless inventoryInsert is set). Awake gives the text its own material copy so the reveal does
 * not change other buttons.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Swing.ELRIVIO
{
    public class ChoiceButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        bool hovering = false;
        private float bloating = 0f;

        public bool inventoryInsert = false;
        public Text text;
        public float textAppearTime = 0.01f;

        private CanvasGroup canvasGroup;
        /// <summary>
        /// ScaleIn's Process drives this from 0 to 1, and it multiplies the whole localScale.
        /// </summary>
        private float scaling = 0.01f;

        public Material fixedMaterial;
        public AnimationCurve scaleCurve;

        private RectTransform rectTransform;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            text.material = Instantiate(text.material);

            canvasGroup = GetComponent<CanvasGroup>();
        }

        // Start is called before the first frame update
        protected void Start()
        {
            StartCoroutine(TextAppear());
            ScaleIn();
        }

        // Update is called once per frame
        protected void Update()
        {
            bloating = Toolkit.Damp(bloating, (hovering && !inventoryInsert) ? 1f : 0f, 0.999f, Time.deltaTime * 10);
            // At full bloating the scale is 1.1 times scaling.
            transform.localScale = Vector3.one * (1 + 0.1f * bloating) * scaling;
        }

        public void OnPointerEnter(PointerEventData e)
        {
            hovering = true;
            AudioManager.PlaySFX("hover");
        }

        public void OnPointerExit(PointerEventData e)
        {
            hovering = false;
        }
        
        IEnumerator TextAppear()
        {
            text.materialForRendering.SetFloat("_CrossFadeOffset", -5);
            // The offset is set to -5 before the 0.3 s delay, then swept from 0 to length + 5; 20
            // characters at 0.01 s each take 0.2 s.
            yield return this.Process<float>(textAppearTime * text.text.Length, 0.3f, (t, a) => {
                text.materialForRendering.SetFloat("_CrossFadeOffset", t * (text.text.Length + 5));
            });
            // After the reveal, the shared fixed material replaces the per-button copy, which
            // is destroyed.
            Destroy(text.material);
            text.material = fixedMaterial;
        }

        void ScaleIn() => StartCoroutine(ScaleIn(0.5f));
        IEnumerator ScaleIn(float duration)
        {
            canvasGroup.alpha = 0f;
            // The button stays invisible for one frame. After that the layout group stops sizing
            // its children, which keep their current size.
            yield return null;
            canvasGroup.alpha = 1f;
            GetComponent<HorizontalLayoutGroup>().childControlHeight = false;
            GetComponent<HorizontalLayoutGroup>().childControlWidth = false;

            this.Process<float>(duration, 0, (t, b) => scaling = t, scaleCurve);
        }
    }
}
