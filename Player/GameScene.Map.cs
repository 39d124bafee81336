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

        private static SpriteRenderer SpritePrefab(string _name)
        {
            GameObject g = Prefab(_name);
            SpriteRenderer sr = Add<SpriteRenderer>(g.transform);
            sr.sprite = BlankSprite(_name);
            return sr;
        }

        private static LocationTemplate Location(string _name, float _weight, float _separation)
        {
            return Asset<LocationTemplate>(_name, t =>
            {
                t.weight = _weight;
                t.label = new stringValue(_name);
                t.template = new stringValue(_name);
                t.separationDistance = _separation;
                t.prefabs = new[] { SpritePrefab(_name + " sprite").gameObject };
                t.weights = new List<float> { 1f };
                t.persistentPick = false;
                t.appearAtRange = false;
                GameObject icon = Prefab(_name + " icon");
                MapIcon mapIcon = Add<MapIcon>(icon.transform);
                mapIcon.appearDuration = 0.3f;
                mapIcon.disappearDuration = 0.3f;
                mapIcon.appearCurve = Linear();
                mapIcon.disappearCurve = Linear();
                Add<BoxCollider2D>(icon.transform).size = new Vector2(2f, 2f);
                t.iconPrefab = icon;
            });
        }

        private void BuildMap()
        {
            GameObject holder = Node("Map", root.transform);
            map = holder.AddComponent<Map>();
            map.cellWidth = 1f;
            map.cellHeight = 1f;
            map.mapHolder = holder;
            map.mapFolder = Node("MapFolder", holder.transform);
            map.mapCamera = Add<Camera>(Node("MapCamera", holder.transform).transform);
            map.mapCamera.orthographicSize = 10f;
            map.mapCamera.targetTexture = new RenderTexture(Screen.width, Screen.height, 0);
            sceneManager.mapCam = map.mapCamera;

            MapCreator creator = Node("MapCreator", holder.transform).AddComponent<MapCreator>();
            creator.mapCreatorMat = Mat("Map creator");
            creator.outputTexture = new RenderTexture(512, 512, 0);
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
            GameObject water = Prefab("Water");
            Tileset tiles = Add<Tileset>(water.transform);
            tiles.spriteRenderer = Add<SpriteRenderer>(water.transform);
            tiles.tilesetName = "water";
            Tileset.Tile Tile(string _n) => new Tileset.Tile { sprite = BlankSprite("water " + _n) };
            tiles.vTurn = new[] { Tile("v") };
            tiles.hTurn = new[] { Tile("h") };
            tiles.sideTile = Tile("side");
            tiles.fullTile = Tile("full");
            tiles.extremity = Tile("end");
            tiles.solitary = Tile("solo");
            tiles.doublesided = Tile("double");
            AnimatedWaves waves = Add<AnimatedWaves>(water.transform);
            waves.offset = new Vector3(0f, 0.05f, 0f);
            waves.speedMin = 0.5f;
            waves.speedMax = 1f;
            map.waterPrefab = tiles;

            map.locationTemplates = new List<LocationTemplate> { Location("Oasis", 1f, 6f), Location("Ruins", 1f, 6f) };
            map.embelishmentTemplates = new List<LocationTemplate>();
            map.embelishmentPerEventCell = 0;
            library.SetReferenceList("locationDecks", map.locationTemplates.ToArray(), t => t.name);

            GameObject trailerObject = Node("Trailer", holder.transform);
            Add<SpriteRenderer>(trailerObject.transform).sprite = BlankSprite("caravan");
            Trailer trailer = trailerObject.AddComponent<Trailer>();
            trailer.map = map;
            trailer.crossTarget = Add<SpriteRenderer>(Node("CrossTarget", holder.transform).transform);
            MapPath path = Node("MapPath", holder.transform).AddComponent<MapPath>();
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
            mapPanel.background = UI<Image>("Background", mapPanel.panel.transform);
            mapPanel.leftSide = UI<Image>("LeftSide", panel);
            mapPanel.rightSide = UI<Image>("RightSide", panel);
            mapPanel.screen = UI<MapPanelScreen>("Screen", mapPanel.panel.transform);
            Add<Image>(mapPanel.screen);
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
