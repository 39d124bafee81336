/*
 * Runs a trade screen between the player and another party. InitDeal spawns one DealItem cell per
 * valued item on each board and takes the callbacks, caps and starting value offsets. Cells call
 * SelectItem and UnselectItem, which keep the two selection lists and the two running value
 * totals. Each of these calls refreshes the balance, which decides the look of the validate
 * button. Every frame, Update eases both scroll views toward their column shift and the gauge
 * toward the balance. Validating passes the items of both lists to the callback only when the
 * player's side is worth at least as much.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Swing.ELRIVIO
{
    /// <summary>
    /// Model for value returned by value changed events of DealModifierSlider
    /// </summary>
    [System.Serializable]
    public struct DealModifier
    {
        /// <summary>
        /// Value name (request)
        /// </summary>
        public string request;

        /// <summary>
        /// Multiplier (0<n=1)
        /// </summary>
        public float multiplier;

        /// <summary>
        /// Pairs a request name with a multiplier and just stores both values.
        /// </summary>
        public DealModifier(string _request, float _multiplier)
        {
            request = _request;
            multiplier = _multiplier;
        }
    }

    /// <summary>
    /// Wraps an item with a value multiplier that DealItem.Init applies to the item's price; it
    /// starts at 1, so the price is used as is.
    /// </summary>
    public class ValuedItem
    {
        public Item item;

        public float valueMultiplier = 1f;

        public ValuedItem(Item _item)
        {
            item = _item;
        }
    }

    public class Dealboard : MonoBehaviour
    {
        /// <summary>
        /// balance is myValue minus hisValue: the value of the player's selected items plus any
        /// start offset, minus the same for the other side.
        /// </summary>
        [SerializeField, ReadOnly] float balance;
        [SerializeField, ReadOnly] float hisValue, myValue;
        /// <summary>
        /// Follows balance over frames so the gauge eases toward the real value instead of jumping.
        /// </summary>
        float smoothBalance;

        /// <summary>
        /// Caps on selected items per side; a negative cap means no cap and zero blocks that side,
        /// as handled in SelectItem.
        /// </summary>
        [SerializeField, ReadOnly]
        int maxSell, maxBuy;

        List<DealItem> himToMe = new List<DealItem>();
        List<DealItem> meToHim = new List<DealItem>();

        /// <summary>
        /// Column shifts are the scroll steps, each kept between zero and its maximum by
        /// ColumnShift. The maxima are reset in InitDeal from the item counts.
        /// </summary>
        int hisColumnShift = 0;
        int myColumnShift = 0;
        int myItemCount = 0;
        int hisItemCount = 0;
        int hisMaxColumnShift = 3;
        int myMaxColumnShift = 3;

        public RectTransform myBoard;
        public RectTransform hisBoard;

        public ScrollRect myScroll;
        public ScrollRect hisScroll;

        public Button myArrowLeft;
        public Button myArrowRight;
        public Button hisArrowLeft;
        public Button hisArrowRight;

        public Image gaugeNegative;
        public Image gaugePositive;

        public Sprite validDealSprite;
        public Sprite unvalidDealSprite;

        public Sprite validDealCheckSprite;
        public Sprite unvalidDealCheckSprite;

        public Color validDealColor;
        public Color unvalidDealColor;

        public Button validate;
        public Text hisName;
        public Image validateCheck;

        public Button exit;

        public DealItem itemCellPrefab;

        public delegate void DealValidationCallback(List<Item> _himToMe, List<Item> _meToHim, Dealboard _origin);
        /// <summary>
        /// Set by InitDeal; ValidateDeal calls it only when it is not null.
        /// </summary>
        DealValidationCallback validationCallback;

        void Start()
        {
            // The buttons are wired once here, while InitDeal wires the exit button each time it
            // runs.
            validate.onClick.AddListener(ValidateDeal);

            hisArrowLeft.onClick.AddListener(() => ColumnShift(false, -1));
            hisArrowRight.onClick.AddListener(() => ColumnShift(false, 1));

            myArrowLeft.onClick.AddListener(() => ColumnShift(true, -1));
            myArrowRight.onClick.AddListener(() => ColumnShift(true, 1));

            // The debug path builds both inventories from templates and opens a deal with no
            // seller and no callbacks, so the exit button calls nothing.
            if (debug)
            {
                ReferenceLibrary library = ReferenceLibrary.Instance();

                foreach (ItemTemplate t in myItemsTemplatesDebug)
                    myItemsDebug.Add(library.InstantiateTemplate(t) as Item);

                foreach (ItemTemplate t in hisItemsTemplatesDebug)
                    hisItemsDebug.Add(library.InstantiateTemplate(t) as Item);

                InitDeal(null, myItemsDebug.ConvertAll(a => new ValuedItem(a)), hisItemsDebug.ConvertAll(a => new ValuedItem(a)), null, null);
            }
        }

        void Update()
        {
            // Both steps ease toward their targets a little each frame, so they must run every
            // frame to catch up.
            UpdateScrolls();
            UpdateGauge();
        }

        /// <summary>
        /// Init the deal.
        /// </summary>
        /// <param name="seller">Character you are selling/buying from/to. Let null if you don't want the seller's name to be shown.</param>
        /// <param name="_myItems">Your items</param>
        /// <param name="_hisItems">Seller's items</param>
        /// <param name="_validationCallback">Call back on deal validation</param>
        /// <param name="_failCallback">Call back on exit</param>
        /// <param name="_myValue">Start value offset for you.</param>
        /// <param name="_hisValue">Start value offset for him.</param>
        /// <param name="_hisLockedItems">Unmovable items from his inventory</param>
        /// <param name="_myLockedItems">Unmovable items from your inventory</param>
        public void InitDeal(Character seller, List<ValuedItem> _myItems, List<ValuedItem> _hisItems, DealValidationCallback _validationCallback, System.Action _failCallback,
            float _myValue = 0, float _hisValue = 0, List<Item> _hisLockedItems = null, List<Item> _myLockedItems = null, int _maxBuy = -1, int _maxSell = -1)
        {
            // The value offsets are added to the current totals rather than replacing them.
            validationCallback = _validationCallback;

            exit.onClick.AddListener(() => { _failCallback?.Invoke(); });

            hisValue += _hisValue;
            myValue += _myValue;

            maxSell = _maxSell;
            maxBuy = _maxBuy;

            if (seller != null)
                hisName.text = (string)seller.GetValueFromPath("attributes.label");

            if (_myItems != null)
            {
                myItemCount = _myItems.Count;

                foreach (ValuedItem it in _myItems)
                {
                    // Each cell is parented under its board without keeping world position, then
                    // told which side owns it.
                    DealItem cell = Instantiate(itemCellPrefab, myBoard.transform, false);
                    cell.name = it.item.name;
                    cell.Init(it, true, this);
                }
            }

            if (_hisItems != null)
            {
                hisItemCount = _hisItems.Count;

                foreach (ValuedItem it in _hisItems)
                {
                    DealItem cell = Instantiate(itemCellPrefab, hisBoard.transform, false);
                    cell.name = it.item.name;
                    cell.Init(it, false, this);
                }
            }

            // Runs the balance once at start so the validate button shows the right state before
            // any click.
            UpdateBalance();
            UpdateGauge();

            hisScroll.horizontalNormalizedPosition = 0f;
            myScroll.horizontalNormalizedPosition = 0f;

            // One shift step per six items, rounded down: 13 items allow shifts 0 to 2, and fewer
            // than 6 allow none.
            myMaxColumnShift = Mathf.FloorToInt(myItemCount / 6f);
            hisMaxColumnShift = Mathf.FloorToInt(hisItemCount / 6f);

            // Both boards start at shift zero, so their left arrows start disabled.
            UpdateArrowButtons(false);
            UpdateArrowButtons(true);
        }

        void ValidateDeal()
        {
            // The same test as UpdateBalance without the check on two zero totals; the callback
            // receives the items, not the cells.
            if (balance >= 0)
            {
                if (validationCallback != null)
                    validationCallback(himToMe.ConvertAll(a => a.item), meToHim.ConvertAll(a => a.item), this);
            }
            else
            {
                Debug.Log("No deal !");
            }
        }

        /// <summary>
        /// Called by DealItem objects when selected
        /// </summary>
        public bool SelectItem(DealItem _dealItem)
        {
            // Returns true when the item was added, which tells the cell to show itself as
            // selected.
            bool success = false;

            // A limit of zero takes no item on that side.
            if ((_dealItem.Mine ? maxBuy : maxSell) == 0)
                return success;

            if (_dealItem.Mine)
            {
                // A negative limit means no limit. When full, the oldest selection is dropped
                // through its own Toggle, which calls UnselectItem and removes it from the list,
                // so the loop ends.
                if (maxBuy >= 0 && meToHim.Count + 1 > maxBuy)
                    while (meToHim.Count + 1 > maxBuy)
                    {
                        ForceUnselectItem(meToHim[0]);
                    }

                myValue += _dealItem.ItemValue;
                meToHim.Add(_dealItem);
                success = true;
            }
            else
            {
                if (maxSell >= 0 && himToMe.Count + 1 > maxSell)
                {
                    while (himToMe.Count + 1 > maxSell)
                    {
                        ForceUnselectItem(himToMe[0]);
                    }
                }

                hisValue += _dealItem.ItemValue;
                himToMe.Add(_dealItem);
                success = true;
            }

            UpdateBalance();
            return success;
        }

        /// <summary>
        /// Called by DealItem objects when unselected
        /// </summary>
        public void UnselectItem(DealItem _dealItem)
        {
            // Subtracts the same ItemValue that SelectItem added, so each total returns to its
            // earlier value.
            if (_dealItem.Mine)
            {
                myValue -= _dealItem.ItemValue;
                meToHim.Remove(_dealItem);
            }
            else
            {
                hisValue -= _dealItem.ItemValue;
                himToMe.Remove(_dealItem);
            }

            UpdateBalance();
        }

        /// <summary>
        /// Called by Deal Item objects to unselect an item from an other dealitem
        /// </summary>
        /// <param name="_dealItem"></param>
        public void ForceUnselectItem(DealItem _dealItem)
        {
            // Goes through the cell's Toggle so the cell's flag, its button look and this board's
            // lists all change together.
            _dealItem.Toggle();
        }

        /// <summary>
        /// Column index 
        /// </summary>
        public void ColumnShift(bool mine, int amount)
        {
            // Only the shift counters change here; UpdateScrolls moves the views toward them over
            // the following frames.
            ScrollRect s = mine ? myScroll : hisScroll;
            int itemCount = Mathf.CeilToInt(mine ? myItemCount / 2f : hisItemCount / 2f);

            if (mine)
            {
                myColumnShift += amount;
                myColumnShift = Mathf.Clamp(myColumnShift, 0, myMaxColumnShift);
            }
            else
            {
                hisColumnShift += amount;
                hisColumnShift = Mathf.Clamp(hisColumnShift, 0, hisMaxColumnShift);
            }

            UpdateArrowButtons(mine);
        }

        /// <summary>
        /// Update the Right anf Left scroll positions
        /// </summary>
        void UpdateScrolls()
        {
            // The target position is the shift times 3 over the count of cells beyond three, where
            // the count is half the items rounded up. With 18 items that count is 9, so each shift
            // step adds 0.5, and 6 or fewer items keep the target at 0. The views then move 5
            // percent of the way each frame.
            int itemCount = Mathf.CeilToInt(myItemCount / 2f);
            float normShift = itemCount <= 3 ? 0 : myColumnShift * 3f / (itemCount - 3f);
            myScroll.horizontalNormalizedPosition = Mathf.Lerp(myScroll.horizontalNormalizedPosition, normShift, 0.05f);

            itemCount = Mathf.CeilToInt(hisItemCount / 2f);
            normShift = itemCount <= 3 ? 0 : hisColumnShift * 3f / (itemCount - 3f);
            hisScroll.horizontalNormalizedPosition = Mathf.Lerp(hisScroll.horizontalNormalizedPosition, normShift, 0.05f);
        }

        /// <summary>
        /// Called to update the visual state of scroll arrow buttons
        /// neutral/highlighted/disabled
        /// </summary>
        void UpdateArrowButtons(bool mine)
        {
            // The right arrow turns off at the maximum shift and the left arrow turns off at zero.
            if ((mine ? myColumnShift : hisColumnShift) >= (mine ? myMaxColumnShift : hisMaxColumnShift))
                (mine ? myArrowRight : hisArrowRight).interactable = false;
            else
                (mine ? myArrowRight : hisArrowRight).interactable = true;

            if ((mine ? myColumnShift : hisColumnShift) <= 0)
                (mine ? myArrowLeft : hisArrowLeft).interactable = false;
            else
                (mine ? myArrowLeft : hisArrowLeft).interactable = true;
        }

        /// <summary>
        /// Update the balance cursor visual
        /// </summary>
        void UpdateBalance()
        {
            // A deal counts as valid only when the player's side is worth at least as much and one
            // total is non-zero, so an empty deal stays invalid. Both branches reset the sprites
            // to native size because the two sprites may differ in size.
            balance = myValue - hisValue;

            if (myValue >= hisValue && (myValue != 0 || hisValue != 0))
            {
                validate.interactable = true;
                validate.image.sprite = validDealSprite;
                validate.image.color = validDealColor;
                validateCheck.color = validDealColor;
                validateCheck.sprite = validDealCheckSprite;
                validate.image.SetNativeSize();
                validateCheck.SetNativeSize();
            }
            else
            {
                validate.interactable = false;
                validate.image.sprite = unvalidDealSprite;
                validate.image.color = unvalidDealColor;
                validate.image.SetNativeSize();
                validateCheck.color = unvalidDealColor;
                validateCheck.sprite = unvalidDealCheckSprite;
                validateCheck.SetNativeSize();
            }
        }

        /// <summary>
        /// The two fills mirror each other around half: a balance of 20 fills the positive gauge to
        /// 0.7 and the negative one to 0.3.
        /// </summary>
        void UpdateGauge()
        {
            smoothBalance = Mathf.Lerp(smoothBalance, balance, 0.2f);
            gaugePositive.fillAmount = 0.5f + smoothBalance * 0.01f;
            gaugeNegative.fillAmount = 0.5f - smoothBalance * 0.01f;
        }

        /// <summary>
        /// Read only by Start when debug is on, to build both inventories from templates.
        /// </summary>
        [Header("Debug")]
        public List<ItemTemplate> myItemsTemplatesDebug;
        public List<ItemTemplate> hisItemsTemplatesDebug;
        List<Item> myItemsDebug = new List<Item>();
        List<Item> hisItemsDebug = new List<Item>();
        public bool debug;
    }
}
