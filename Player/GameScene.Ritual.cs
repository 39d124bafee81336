using System.Linq;
using Swing.ELRIVIO;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneKit;

namespace Player
{
    /// <summary>The capsule of the rune ritual and the trade's dealboard prefab.</summary>
    public partial class GameScene
    {
        public Capsule capsule;

        /// <summary>
        /// A trigger zone at the capsule's bottom. The two zones are a rune's width apart, so a
        /// rune falls into one or the other, never both.
        /// </summary>
        private CapsuleZone Zone(string _name, Transform _parent, float _x)
        {
            GameObject zone = Node(_name, _parent);
            zone.transform.localPosition = new Vector3(_x, -4f, 0f);
            BoxCollider2D box = Add<BoxCollider2D>(zone.transform);
            box.isTrigger = true;
            box.size = new Vector2(2f, 1f);
            return Add<CapsuleZone>(zone.transform);
        }

        private void BuildCapsule()
        {
            GameObject holder = Node("Capsule", root.transform);
            GameObject capsuleV = Node("CapsuleV", holder.transform);
            capsule = capsuleV.AddComponent<Capsule>();
            capsule.capsuleV = capsuleV;
            capsule.needle = Node("Needle", capsuleV.transform);
            capsule.capsuleCam = Add<Camera>(Node("CapsuleCam", holder.transform).transform);
            capsule.runeSpawnPoint = Node("RuneSpawn", capsuleV.transform);
            capsule.runeSpawnPoint.transform.localPosition = new Vector3(0f, 4f, 0f);
            capsule.goodZone = Zone("GoodZone", capsuleV.transform, -1.25f);
            capsule.badZone = Zone("BadZone", capsuleV.transform, 1.25f);
            capsule.spawnSpread = 1.5f;
            capsule.runeLights = Enumerable.Range(0, 12).Select(i => Add<SpriteRenderer>(Node("RuneLight" + i, capsuleV.transform).transform)).ToArray();
            capsule.capsuleInsertMat = Mat("Capsule insert");
            capsule.minAlphaAdd = 0f;
            capsule.maxAlphaAdd = 1f;
            capsule.showCurve = Linear();
            capsule.hideCurve = Linear();
            capsule.showInsertCurve = Linear();
            capsule.hideInsertCurve = Linear();
            capsule.needleCurve = Linear();
            capsule.multiplier = 10f;
            capsule.hiddenY = -10f;

            GameObject rune = Prefab("FallingRune");
            Add<SpriteRenderer>(rune.transform);
            Add<Rigidbody2D>(rune.transform);
            Add<BoxCollider2D>(rune.transform).size = new Vector2(0.5f, 0.5f);
            FallingRune falling = Add<FallingRune>(rune.transform);
            falling.goodSprite = BlankSprite("good rune");
            falling.badSprite = BlankSprite("bad rune");
            falling.noBounceMaterial = new PhysicsMaterial2D { name = "no bounce" };
            capsule.runePrefab = rune;

            CapsuleReadout readout = Add<CapsuleReadout>(holder.transform);
            readout.capsule = capsule;
            readout.text = Add<Text>(holder.transform);

            manager.capsule = capsule;
            sceneManager.capsule = capsule;
        }

        private DealItem DealCellPrefab()
        {
            RectTransform cell = UIPrefab("DealItem");
            ObjectButton ob = Add<ObjectButton>(cell);
            ob.button = ImageButton<Button>(cell);
            // The tint of a selection goes on the cell, the hover fade on the item's picture.
            ob.image = UI<Image>("ItemImage", cell);
            ob.text = Label("Text", cell);
            ob.minAlpha = 0.5f;
            ob.maxAlpha = 1f;
            ob.selectColor = Color.cyan;
            DealItem item = Add<DealItem>(cell);
            item.dealContent = ob.text;
            item.dealContentImage = ob.image;
            item.objectButton = ob;
            DealCellReadout readout = Add<DealCellReadout>(cell);
            readout.cell = item;
            readout.text = Label("Value", cell);
            return item;
        }

        private Dealboard DealboardPrefab()
        {
            RectTransform board = UIPrefab("Dealboard");
            Dealboard deal = Add<Dealboard>(board);
            deal.hisName = Label("HisName", board);
            deal.myScroll = Add<ScrollRect>(UINode("MyScroll", board));
            deal.myBoard = UINode("MyBoard", deal.myScroll.transform);
            deal.myScroll.content = deal.myBoard;
            deal.hisScroll = Add<ScrollRect>(UINode("HisScroll", board));
            deal.hisBoard = UINode("HisBoard", deal.hisScroll.transform);
            deal.hisScroll.content = deal.hisBoard;
            deal.myArrowLeft = NewButton("MyArrowLeft", board, "< mine");
            deal.myArrowRight = NewButton("MyArrowRight", board, "mine >");
            deal.hisArrowLeft = NewButton("HisArrowLeft", board, "< his");
            deal.hisArrowRight = NewButton("HisArrowRight", board, "his >");
            deal.gaugeNegative = UI<Image>("GaugeNegative", board);
            deal.gaugePositive = UI<Image>("GaugePositive", board);
            deal.gaugeNegative.type = Image.Type.Filled;
            deal.gaugePositive.type = Image.Type.Filled;
            deal.validDealSprite = BlankSprite("valid");
            deal.unvalidDealSprite = BlankSprite("unvalid");
            deal.validDealCheckSprite = BlankSprite("valid check");
            deal.unvalidDealCheckSprite = BlankSprite("unvalid check");
            deal.validDealColor = Color.green;
            deal.unvalidDealColor = Color.red;
            deal.validate = NewButton("Validate", board, "Deal");
            deal.validateCheck = UI<Image>("ValidateCheck", deal.validate.transform);
            deal.exit = NewButton("Exit", board, "Leave");
            deal.itemCellPrefab = DealCellPrefab();
            DealGaugeReadout readout = Add<DealGaugeReadout>(board);
            readout.board = deal;
            readout.text = Label("Gauge", board);
            return deal;
        }
    }

    #region Readouts: what the capsule and the dealboard show, as text for the console

    /// <summary>The capsule while it is out: the needle's angle, the rune lights still on, the runes that fell.</summary>
    public class CapsuleReadout : MonoBehaviour
    {
        public Capsule capsule;
        public Text text;

        private void LateUpdate()
        {
            if (capsule.stowed)
            {
                text.text = "";
                return;
            }
            float angle = capsule.needle.transform.eulerAngles.z;
            FallingRune[] runes = capsule.GetComponentsInChildren<FallingRune>();
            int good = runes.Count(r => r.GetComponent<SpriteRenderer>().sprite == r.goodSprite);
            int bad = runes.Count(r => r.GetComponent<SpriteRenderer>().sprite == r.badSprite);
            text.text = "[capsule] needle " + Mathf.RoundToInt(angle > 180f ? angle - 360f : angle) + " deg, "
                + capsule.runeLights.Count(l => l.enabled) + " rune lights, runes: " + good + " good, " + bad + " bad, " + (runes.Length - good - bad) + " blank";
        }
    }

    /// <summary>A dealboard cell's value after the modifiers, and whether its tint shows it selected.</summary>
    public class DealCellReadout : MonoBehaviour
    {
        public DealItem cell;
        public Text text;

        private void LateUpdate()
        {
            ObjectButton ob = cell.objectButton;
            text.text = cell.ItemValue.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + (ob.button.image.color == ob.selectColor ? " [selected]" : "");
        }
    }

    /// <summary>The dealboard's gauge: its positive side's fill, half when the two sides weigh the same.</summary>
    public class DealGaugeReadout : MonoBehaviour
    {
        public Dealboard board;
        public Text text;

        private void LateUpdate()
        {
            text.text = "[deal] gauge " + Mathf.RoundToInt(board.gaugePositive.fillAmount * 100f) + "%";
        }
    }

    #endregion
}
