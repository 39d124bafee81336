/*
 * Builds a grid of item buttons for an inventory panel and pages it horizontally with left and
 * right arrows. Callers add each button through NewInventoryChoice, which counts it, and then call
 * Init once so the shift limit and the arrow listeners match the final count. Every frame, the
 * scroll position eases toward the columns chosen by the current shift.
 */
using UnityEngine;
using Swing.ELRIVIO;
using UnityEngine.UI;

namespace Swing.ELRIVIO
{
    public class InventoryInsert : MonoBehaviour {
        public RectTransform grid;
        public ObjectButton objectButtonPrefab;

        public Button leftArrow;
        public Button rightArrow;

        public ScrollRect scroll;

        public Material singleHsvSelectMaterial;
		public Material doubleHsvSelectMaterial;
		public Material tripleHsvSelectMaterial;

        private int columnCount = 0;
        private int objectCount = 0;
        private int maxColumnShift = 0;
        private int columnShift = 0;

        /// <summary>
        /// The object must be an Item, because its template sprite is read through a cast. A null
        /// sprite leaves the prefab's image as it is.
        /// </summary>
        public Button NewInventoryChoice(AttributeDatabase obj)
        {
            ObjectButton newObjectButton = Instantiate(objectButtonPrefab);
            
            newObjectButton.name = (string)obj.GetValueFromPath("attributes.name");
            newObjectButton.name = Toolkit.FirstLetterToCapital (newObjectButton.name);
            newObjectButton.text.text = newObjectButton.name;
            ItemTemplate itemTemplate = ((Item)obj).template;
            Sprite itemSprite = itemTemplate.sprite;
            if (itemSprite != null)
            {
                newObjectButton.image.sprite = itemSprite;
            }

            newObjectButton.transform.SetParent(grid.transform, false);
            objectCount++;
            return newObjectButton.button;
        }

        public void Init()
        {
            // One shift step per eight objects past the first eight, so 8 objects give 0 steps
            // and 17 give 2.
            maxColumnShift = Mathf.Max(0, objectCount - 1) / 8;
            scroll.horizontalNormalizedPosition = 0;
            UpdateArrowButtons();

            // set button functionalities
            leftArrow.onClick.AddListener(() => ColumnShift(-1));
            rightArrow.onClick.AddListener(() => ColumnShift(+1));
        }

        private void Update()
        {
            UpdateScrolls();
        }

        public void ColumnShift(int amount)
        {
            columnShift += amount;
            columnShift = Mathf.Clamp(columnShift, 0, maxColumnShift);
            UpdateArrowButtons();

        }

        private void UpdateScrolls()
        {
            // Buttons fill two per column, so 7 objects give 4 columns, which stay at scroll
            // position 0.
            int columnCount = Mathf.CeilToInt(objectCount / 2f);
            // Each shift step moves four columns, expressed as a fraction of the columns beyond
            // the first four.
            float scrollTarget = columnCount <= 4 ? 0f : (columnShift * 4) / (float)(columnCount - 4);

            // Moves 5% of the remaining distance each frame, so the easing speed depends on the
            // frame rate.
            scroll.horizontalNormalizedPosition = Mathf.Lerp(scroll.horizontalNormalizedPosition, scrollTarget, 0.05f);
        }

        private void UpdateArrowButtons()
        {
            // Each arrow is disabled when the shift sits at its end of the clamped range.
            if (columnShift >= maxColumnShift)
            {
                rightArrow.interactable = false;
            }
            else
            {
                rightArrow.interactable = true;
            }

            if (columnShift <= 0)
            {
                leftArrow.interactable = false;
            }
            else
            {
                leftArrow.interactable = true;
            }
        }
    }
}
