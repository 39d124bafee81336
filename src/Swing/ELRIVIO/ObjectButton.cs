/*
 * Animates a UI button on hover and selection: pointer events and Select/Unselect set two flags,
 * Update eases the shared bloating value toward 1 while either flag is set and toward 0 otherwise,
 * and UpdateGraphics turns that value into scale and image alpha. Select and Unselect also tint
 * the button's own image directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Swing.ELRIVIO
{
    public class ObjectButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private float bloating = 0;
        private bool hovering;
        private bool selected;
        public Text text;
        public Image image;
        public Button button;
        public float minAlpha, maxAlpha;
        public Color selectColor;

        void Start()
        {
            UpdateGraphics();
        }

        private void Update()
        {
            bloating = Toolkit.Damp(bloating, (hovering || selected ? 1 : 0), 0.999f, Time.deltaTime * 10);
            // Below 0.05 the graphics are no longer refreshed, so the last applied scale and alpha
            // stay until the value rises again.
            if (bloating > 0.05f)
            {
                UpdateGraphics();
            }
        }

        private void UpdateGraphics()
        {
            // At bloating 1 the scale is 1.1 and the alpha equals maxAlpha; at 0 they are 1 and
            // minAlpha.
            transform.localScale = Vector3.one * (1 + 0.1f * bloating);
            image.color = new Color(1, 1, 1, Mathf.Lerp(minAlpha, maxAlpha, bloating));
        }

        public void Select()
        {
            button.image.color = selectColor;
            selected = true;
        }

        public void Unselect()
        {
            button.image.color = Color.white;
            selected = false;
        }

        public void OnPointerEnter(PointerEventData e)
        {
            hovering = true;
            AudioManager.PlaySFX("hover", false);
        }

        public void OnPointerExit(PointerEventData e)
        {
            hovering = false;
        }
    }
}
