/*
 * One selectable item cell on the deal board. Init reads the name and price from the item's
 * attributes and stores the owner side and the board. A button click runs Toggle, which asks the
 * board to take the item and marks the cell selected only if the board agrees. Unselecting always
 * goes through, and the board's side lists and totals are updated first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Swing.ELRIVIO
{
    public class DealItem : MonoBehaviour
    {
        public Color selectColor = Color.cyan;
        public Text dealContent;
        public Image dealContentImage;
        public ObjectButton objectButton;

        [ReadOnly, SerializeField] string itemName;
        [ReadOnly, SerializeField] float itemValue;

        public float ItemValue
        {
            get
            {
                return itemValue;
            }
        }

        [ReadOnly, SerializeField] bool mine;

        public bool Mine
        {
            get
            {
                return mine;
            }
        }

        public Item item;

        bool selected = false;

        Button button;
        Dealboard dealboard;


        /// <summary>
        /// The listener is added on the first enable only, so disabling and re-enabling the cell
        /// keeps one click to one Toggle.
        /// </summary>
        private void OnEnable()
        {
            if (button != null)
                return;
            button = GetComponent<Button>();
            button.onClick.AddListener(Toggle);
        }

        public void Init(ValuedItem _item, bool _mine, Dealboard _dealboard)
        {
            // The name attribute is cast straight to string, so the item must carry a string at
            // that path.
            itemName = (string)_item.item.GetItemAttributeFromPath("name");

            // The price is scaled by the valued item's multiplier: a price of 20 with a multiplier
            // of 0.5 gives 10. An item with no price is worth 1e9, which swamps either side's
            // total.
            if (_item.item.GetItemAttributeFromPath("price") != null)
                itemValue = (float)_item.item.GetItemAttributeFromPath("price") * _item.valueMultiplier;
            else
                itemValue = 1e9f;

            item = _item.item;
            mine = _mine;
            dealboard = _dealboard;

            if (item.template.sprite != null)
                dealContentImage.sprite = item.template.sprite;
            dealContent.text = Toolkit.FirstLetterToCapital(itemName);
        }

        public void Toggle()
        {
            if (!selected)
            {
                // The selected flag changes only when the board accepts the item, so a refused
                // click leaves the cell unselected.
                if (dealboard.SelectItem(this))
                {
                    objectButton.Select();
                    selected = !selected;
                }
                else
                {
                }
            }
            else
            {
                // The board removes the cell from its list and subtracts its value before the
                // button goes back to the unselected look.
                dealboard.UnselectItem(this);
                objectButton.Unselect();
                selected = !selected;
            }
        }

    }
}
