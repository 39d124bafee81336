using System.Collections.Generic;
using System.Linq;
using Swing.ELRIVIO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Player.SceneKit;

namespace Player
{
    /// <summary>
    /// The prototype scene, as its scene and asset files would hold it: the InkHandler driver with
    /// its own story, its panels, prefabs, items, runes and deck, built under an inactive root and
    /// then turned on.
    /// </summary>
    public class PrototypeScene
    {
        public GameObject root;
        public InkHandler handler;

        /// <summary>Builds the scene with the compiled story and turns it on.</summary>
        public static PrototypeScene Build(string _storyJson)
        {
            var scene = new PrototypeScene();
            scene.BuildScene(_storyJson);
            return scene;
        }

        private void BuildScene(string _storyJson)
        {
            root = SceneRoot("Prototype", out Canvas canvas);

            handler = Node("InkHandler", root.transform).AddComponent<InkHandler>();
            GameScene.Set(handler, "inkJSONAsset", new TextAsset(_storyJson) { name = "prototype" });
            GameScene.Set(handler, "canvas", canvas);

            // The narrative panel is the canvas's direct child and the zone that a dragged rune
            // is dropped in: its pointer enter and exit are the scene's listeners.
            RectTransform narrativePanel = UINode("NarrativePanel", canvas.transform);
            Add<Image>(narrativePanel).color = new Color(1f, 1f, 1f, 0.8f);
            Add<VerticalLayoutGroup>(narrativePanel);
            UIZone zone = Add<UIZone>(narrativePanel);
            zone.onPointerEnter = () => handler.SetInsideNarrativeZone(true);
            zone.onPointerExit = () => handler.SetInsideNarrativeZone(false);
            GameScene.Set(handler, "narrativePanel", narrativePanel);
            GameScene.Set(handler, "narrativePanelRuneStateAnchorMin", new Vector2(0.2f, 0.4f));
            GameScene.Set(handler, "narrativePanelRuneStateAnchorMax", new Vector2(0.8f, 0.9f));
            GameScene.Set(handler, "narrativePanelGlowColor", new Color(1f, 0.9f, 0.5f));
            handler.narrativePanelMoveCurve = Linear();

            RectTransform choices = UINode("ChoicePanel", canvas.transform);
            Add<Image>(choices);
            Add<VerticalLayoutGroup>(choices);
            GameScene.Set(handler, "choicePanel", choices);

            // A line ending in '@' waits for this button.
            NewButton("ContinueButton", canvas.transform, "Continue").onClick.AddListener(handler.ManualRefresh);

            Button owlButton = NewButton("OwlButton", canvas.transform, "Owl");
            owlButton.onClick.AddListener(handler.ToggleRunePanel);
            handler.owlButton = owlButton;

            // The inventory panel lies over the whole screen while an item is picked.
            RectTransform inventory = UINode("InventoryPanel", canvas.transform);
            inventory.anchorMin = Vector2.zero;
            inventory.anchorMax = Vector2.one;
            Add<Image>(inventory).color = new Color(0f, 0f, 0f, 0.8f);
            RectTransform subpanel = UINode("InventorySubpanel", inventory);
            Add<GridLayoutGroup>(subpanel);
            GameScene.Set(handler, "inventoryPanel", inventory);
            GameScene.Set(handler, "inventorySubpanel", subpanel);
            GameScene.Set(handler, "inventoryExit", NewButton("InventoryExit", inventory, "Close"));
            inventory.gameObject.SetActive(false);

            RectTransform runeLayer = UINode("RuneLayer", canvas.transform);
            RectTransform runePanel = UINode("RunePanel", runeLayer);
            handler.runePictoHoverText = Label("RuneHoverText", runeLayer);
            runeLayer.gameObject.SetActive(false);
            GameScene.Set(handler, "runePanel", runePanel);
            GameScene.Set(handler, "writtenRunesPanel", UINode("WrittenRunesPanel", canvas.transform));

            BuildPrefabs(root.GetComponentInChildren<Camera>(true));
            BuildAssets();

            root.SetActive(true);
        }

        #region Prefabs

        private void BuildPrefabs(Camera _camera)
        {
            handler.textAppearMat = Mat("Text appear");
            RectTransform text = UIPrefab("Text");
            TextWithEvents twe = Add<TextWithEvents>(text);
            twe.material = handler.textAppearMat;
            GameScene.Set(handler, "textPrefab", twe);

            Button button = NewButton("ChoiceButton", Prefabs, "");
            Add<HorizontalLayoutGroup>(button);
            GameScene.Set(handler, "buttonPrefab", button);
            GameScene.Set(handler, "objectButtonPrefab", NewButton("ObjectButton", Prefabs, ""));
            GameScene.Set(handler, "linkButtonPrefab", LinkPrefab("LinkButton"));
            GameScene.Set(handler, "runeLinkPrefab", LinkPrefab("RuneLink"));

            // The picto's manager only takes its hover text, its camera and its dragging flag: it
            // is kept on an inactive object, so that the rune panel of the game never wakes here.
            RunePanel manager = Node("RunePictoManager", Prefabs).AddComponent<RunePanel>();
            manager.runeScreenInfoText = handler.runePictoHoverText;
            manager.UICamera = _camera;

            RectTransform picto = UIPrefab("RunePicto");
            Add<CanvasGroup>(picto);
            UI<Image>("Symbol", picto);
            RunePicto runePicto = Add<RunePicto>(picto);
            runePicto.manager = manager;
            Add<RunePictoTrigger>(picto);
            GameScene.Set(handler, "runedropPrefab", runePicto);
        }

        #endregion

        #region Assets: items, runes, deck

        /// <summary>An item asset as Unity loads it: the two serialized lists, then OnAfterDeserialize.</summary>
        private static ItemBuilder ItemAsset(string _name, params (string property, string value)[] _properties)
        {
            return Asset<ItemBuilder>(_name, b =>
            {
                b.image = BlankSprite(_name);
                b._properties = _properties.Select(p => p.property).ToList();
                b._values = _properties.Select(p => p.value).ToList();
                b.OnAfterDeserialize();
            });
        }

        private static RuneBuilder RuneAsset(string _name, params string[] _meanings)
        {
            return Asset<RuneBuilder>(_name, r =>
            {
                r.meanings = _meanings;
                r.sprite = BlankSprite(_name);
            });
        }

        private void BuildAssets()
        {
            GameScene.Set(handler, "startInventory", new List<ItemBuilder>
            {
                ItemAsset("axe", ("wooden", "1"), ("metallic", "1"), ("price", "5")),
                ItemAsset("bow", ("wooden", "1"), ("price", "3")),
                ItemAsset("stick", ("wooden", "1"), ("price", "1")),
                ItemAsset("lantern", ("metallic", "1"), ("price", "4"), ("colour", "blue"))
            });

            RuneBuilder fire = RuneAsset("Fire", "fire", "flame");
            RuneBuilder wind = RuneAsset("Wind", "wind", "breath", "gust", "storm");
            GameScene.Set(handler, "allRunes", new List<RuneBuilder> { fire, wind });
            GameScene.Set(handler, "startRunes", new List<RuneBuilder> { fire });

            GameScene.Set(handler, "mainDeck", GameScene.Deck("Road deck", ("storm", 1f, 1f), ("ruins", 1f, 1f)));
            handler.debugRunes = true;
            handler.debugDeck = true;
        }

        #endregion
    }

    /// <summary>
    /// The rune picto prefab's event trigger: the press and the release of the pointer call the
    /// picto's OnPointerDown and OnPointerUp, as the trigger's entries in the prefab would.
    /// </summary>
    public class RunePictoTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public void OnPointerDown(PointerEventData _eventData)
        {
            GetComponent<RunePicto>().OnPointerDown();
        }

        public void OnPointerUp(PointerEventData _eventData)
        {
            GetComponent<RunePicto>().OnPointerUp();
        }
    }
}
