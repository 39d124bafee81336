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
            capsule.goodZone = Zone("GoodZone", capsuleV.transform, -1f);
            capsule.badZone = Zone("BadZone", capsuleV.transform, 1f);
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
            capsule.multiplier = 1f;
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

            manager.capsule = capsule;
            sceneManager.capsule = capsule;
        }

        private DealItem DealCellPrefab()
        {
            RectTransform cell = UIPrefab("DealItem");
            Image image = Add<Image>(cell);
            Button button = Add<Button>(cell);
            button.targetGraphic = image;
            ObjectButton ob = Add<ObjectButton>(cell);
            ob.button = button;
            ob.image = image;
            ob.text = Label("Text", cell);
            ob.minAlpha = 0.5f;
            ob.maxAlpha = 1f;
            DealItem item = Add<DealItem>(cell);
            item.dealContent = ob.text;
            item.dealContentImage = UI<Image>("ItemImage", cell);
            item.objectButton = ob;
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
            return deal;
        }
    }
}
