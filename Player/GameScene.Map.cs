using System.Collections.Generic;
using System.Linq;
using Swing.ELRIVIO;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneKit;

namespace Player
{
    /// <summary>The map of the game scene: the terrain, the caravan, the locations and the map panel.</summary>
    public partial class GameScene
    {
        public Map map;
        public MapPanel mapPanel;

        private static SpriteRenderer SpritePrefab(string _name, Transform _parent = null)
        {
            GameObject g = Node(_name, _parent ?? Prefabs);
            SpriteRenderer sr = Add<SpriteRenderer>(g.transform);
            sr.sprite = BlankSprite(_name);
            return sr;
        }

        /// <summary>A location template: its map sprite, its icon (a MapIcon with a collider) and its terrain bounds.</summary>
        private static LocationTemplate Location(string _name, float _maxForest, float _maxMountains, bool _appearAtRange)
        {
            return Asset<LocationTemplate>(_name, t =>
            {
                t.weight = 1f;
                t.label = new stringValue(_name);
                t.template = new stringValue(_name);
                t.separationDistance = 4f;
                t.prefabs = new[] { SpritePrefab(_name + " sprite").gameObject };
                t.weights = new List<float> { 1f };
                t.maxWater = 0.3f;
                t.maxForest = _maxForest;
                t.maxMountains = _maxMountains;
                t.persistentPick = false;
                t.appearAtRange = _appearAtRange;
                t.activeRange = 10f;
                GameObject icon = Prefab(_name + " icon");
                MapIcon mapIcon = Add<MapIcon>(icon.transform);
                mapIcon.appearDuration = 0.3f;
                mapIcon.disappearDuration = 0.3f;
                mapIcon.appearCurve = Linear();
                mapIcon.disappearCurve = Linear();
                Add<BoxCollider2D>(icon.transform).size = new Vector2(1.5f, 1.5f);
                t.iconPrefab = icon;
            });
        }

        /// <summary>The water tileset: one tile per neighbour pattern, the full and side tiles carrying animated waves.</summary>
        private static Tileset WaterPrefab()
        {
            GameObject waves = Prefab("Waves");
            AnimatedWaves animated = Add<AnimatedWaves>(waves.transform);
            animated.offset = new Vector3(0.05f, 0f, 0f);
            SpritePrefab("Wave 1", waves.transform).transform.localPosition = new Vector3(-0.3f, 0.1f, 0f);
            SpritePrefab("Wave 2", waves.transform).transform.localPosition = new Vector3(0.3f, -0.1f, 0f);

            GameObject water = Prefab("Water");
            Tileset tiles = Add<Tileset>(water.transform);
            tiles.spriteRenderer = Add<SpriteRenderer>(water.transform);
            tiles.tilesetName = "water";
            Tileset.Tile Tile(string _n, GameObject _prefab = null) => new Tileset.Tile { sprite = BlankSprite("water " + _n), prefab = _prefab, symmetricX = _prefab != null };
            tiles.vTurn = new[] { Tile("v 1"), Tile("v 2") };
            tiles.hTurn = new[] { Tile("h 1"), Tile("h 2") };
            tiles.sideTile = Tile("side", waves);
            tiles.fullTile = Tile("full", waves);
            tiles.extremity = Tile("end");
            tiles.solitary = Tile("solo");
            tiles.doublesided = Tile("double");
            return tiles;
        }

        private void BuildMap()
        {
            // The map world lies far from the other 2D objects (the capsule's zones), so that a
            // click on the map finds only the map's colliders. The Map itself sits at the holder's
            // origin: its conversions work in the holder's space.
            GameObject holder = Node("MapWorld", root.transform);
            holder.transform.position = new Vector3(0f, 1000f, 0f);
            map = Node("Map", holder.transform).AddComponent<Map>();
            map.cellWidth = 2f;
            map.cellHeight = 1f;
            map.encounterMinInterval = 8f;
            map.encounterMaxInterval = 14f;
            map.loadedZoneWidth = 13;
            map.loadedZoneHeight = 13;
            map.visibleZoneWidth = 9;
            map.visibleZoneHeight = 9;
            map.mapHolder = holder;
            map.mapFolder = Node("MapFolder", map.transform);
            map.mapCamera = Add<Camera>(Node("MapCamera", map.transform).transform);
            map.mapCamera.orthographicSize = 5f;
            map.mapCamera.targetTexture = new RenderTexture(Screen.width, Screen.height, 0) { name = "map view" };
            sceneManager.mapCam = map.mapCamera;

            MapCreator creator = Node("MapCreator", holder.transform).AddComponent<MapCreator>();
            creator.mapCreatorMat = Mat("Map creator");
            creator.outputTexture = new RenderTexture(512, 512, 0) { name = "map terrain" };
            map.mapCreator = creator;
            map.currentTexture = new Texture2D(512, 512) { name = "map" };

            map.mountainPrefab = SpritePrefab("Mountain");
            map.treePrefab = SpritePrefab("Tree");
            foreach (SpriteRenderer sr in new[] { map.mountainPrefab, map.treePrefab })
            {
                RandomSprite random = Add<RandomSprite>(sr);
                random.sprites = new[] { BlankSprite(sr.name + " 1"), BlankSprite(sr.name + " 2") };
                random.weights = new List<float> { 1f, 1f };
                Add<RandomMirrorSprite>(sr).mirrorX = true;
            }
            map.waterPrefab = WaterPrefab();

            map.locationTemplates = new List<LocationTemplate> { Location("Oasis", 0.6f, 0.2f, false), Location("Ruins", 0.3f, 0.6f, true) };
            map.embelishmentTemplates = new List<LocationTemplate>();
            map.embelishmentPerEventCell = 0;
            library.SetReferenceList("locationDecks", map.locationTemplates.ToArray(), t => t.name);

            GameObject trailerObject = Node("Trailer", map.transform);
            Add<SpriteRenderer>(trailerObject.transform).sprite = BlankSprite("caravan");
            Trailer trailer = trailerObject.AddComponent<Trailer>();
            trailer.map = map;
            trailer.crossTarget = SpritePrefab("CrossTarget", map.transform);
            MapPath path = Node("MapPath", map.transform).AddComponent<MapPath>();
            path.map = map;
            path.pointPrefab = SpritePrefab("PathPoint");
            path.spacing = 1f;
            trailer.mapPath = path;
            trailer.baseTrailerSpeed = 4f;
            trailer.realtimeHourDuration = 2f;
            map.trailer = trailer;
            manager.map = map;

            RectTransform panel = Stretch(UINode("MapPanel", canvasPanel));
            mapPanel = panel.gameObject.AddComponent<MapPanel>();
            mapPanel.map = map;
            mapPanel.panel = UI<Image>("Panel", panel);
            Stretch(mapPanel.panel.rectTransform);
            mapPanel.background = UI<Image>("Background", mapPanel.panel.transform);
            mapPanel.leftSide = UI<Image>("LeftSide", panel);
            mapPanel.rightSide = UI<Image>("RightSide", panel);
            mapPanel.screen = UI<MapPanelScreen>("Screen", mapPanel.panel.transform);
            Add<RawImage>(Stretch((RectTransform)mapPanel.screen.transform)).texture = map.mapCamera.targetTexture;
            mapPanel.exitButton = NewButton("ExitMap", mapPanel.panel.transform, "Leave the map");
            mapPanel.timeOfDay = Label("TimeOfDay", mapPanel.panel.transform);
            mapPanel.showMove1 = Linear();
            mapPanel.showMove2 = Linear();
            mapPanel.hideMove1 = Linear();
            mapPanel.hideMove2 = Linear();
            sceneManager.mapPanel = panel;
            manager.mapPanel = mapPanel;
        }
    }
}
