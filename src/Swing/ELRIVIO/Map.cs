/*
 * Streams an isometric tile map around a moving trailer from a terrain texture whose red, green
 * and blue channels, weighted by alpha, stand for mountains, forest and water. Init rebuilds two
 * fixed grids of cell records: a fine map grid and a coarse event grid, each event cell spanning
 * eventGridStep map cells. It then copies the generated texture and loads the window around the
 * user. Each unpaused frame UpdateMap advances the trailer, moves the camera onto it, and calls
 * RefreshMapLoading once the user nears the loaded window's edge. That spawns water tiles, trees
 * and mountains per map cell, plus at most one hashed-position location and some embellishments
 * per event cell, and destroys whatever left the window. Event-cell locations keep a minimum
 * separation, enforced by making the neighbour at higher coordinates move, and callbacks report
 * elapsed time, encounters, clicks and arrivals.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Swing.ELRIVIO
{
    public partial class Map : MonoBehaviour
    {
        public float distanceTraveled;
        public float cellWidth;
        public float cellHeight;

        /// <summary>
        /// Per-cell record of the fine grid, keyed by map coordinates. LoadMapCell sets loaded and
        /// fills objects and tileset, and UnloadMapCell clears them. noSpawn survives unloading, so
        /// a killed cell reloads without trees or mountains.
        /// </summary>
        private class MapCell
        {
            public Tileset tileset;
            public int x;
            public int y;
            public List<SpriteRenderer> objects = new List<SpriteRenderer>();
            public bool loaded = false;
            public bool noSpawn = false;

            public MapCell(int _x, int _y)
            {
                x = _x;
                y = _y;
            }

            public override string ToString()
            {
                return ("Valid Map Cell");
            }
        }

        /// <summary>
        /// Per-cell record of the coarse grid, each placing one main location near map cell ((x +
        /// 0.5) * eventGridStep, (y + 0.5) * eventGridStep). The chosen template, iteration
        /// counter, kill and disable flags and persistent deck persist across unloads, while
        /// locationGraphic and embelishments exist only while spawned.
        /// </summary>
        private class EventCell
        {
            public int x;
            public int y;
            public Location location;
            public LocationGraphic locationGraphic;
            public LocationTemplate locationTemplate;
            public Deck persistentPickMemory;
            public bool loaded = false;
            public bool killed = false;
            public bool initialized = false;
            public bool visitedLocation = false;
            public bool disabledLocation = false;
            /// <summary>
            /// Counts and seeds the candidate positions tried by SpawnEventCell. Only
            /// UnloadEventCell resets it, so a respawn after being displaced continues from the
            /// next candidate.
            /// </summary>
            public int randomIterationMainLocation = 0;
            public List<LocationGraphic> embelishments = new List<LocationGraphic>();

            public EventCell(int _x, int _y)
            {
                x = _x;
                y = _y;
            }
        }

        /// <summary>
        /// Terrain amounts at a position, each an alpha-weighted texture channel, plus whether the
        /// position is passable.
        /// </summary>
        public class ZoneInfo
        {
            public bool practicable;
            public float forest, water, mountains;

            public ZoneInfo()
            {

            }

            /// <summary>
            /// Subtracts weighted penalties from 1 and floors the result at 0.1. Example: forest 1,
            /// mountains 0.5 and water 0 give 1 - 0.35 - 0.35 = 0.3, while full water and mountains
            /// go negative and so give 0.1.
            /// </summary>
            public float GetTravelSpeedModifier()
            {
                return Mathf.Max(0.1f, 1f - 0.4f * water - mountains * 0.7f - forest * 0.35f);
            }
        }

        /// <summary>
        /// Fixed-size grids indexed by coordinate minus origin, so map coordinates run from -800 to
        /// 799 and event coordinates from -80 to 79. GetMapCell and GetEventCell throw outside
        /// those ranges, and Init fills every slot before any lookup.
        /// </summary>
        MapCell[,] mapGrid = new MapCell[1600, 1600];
        EventCell[,] eventGrid = new EventCell[160, 160];

        int mapGridOriginX = -800;
        int mapGridOriginY = -800;
        int eventGridOriginX = -80;
        int eventGridOriginY = -80;
        /// <summary>
        /// Map cells per event cell along each axis. It is used both to place an event cell's
        /// centre and to pick the event cells around the user.
        /// </summary>
        int eventGridStep = 8;


        [Header("Main Settings")]
        public float encounterMinInterval;
        public float encounterMaxInterval;
        /// <summary>
        /// Travel time the trailer must log before the next encounter, redrawn between the min and
        /// max by RefreshIntervalTime.
        /// </summary>
        float encounterCurrentInterval;

        public float minimumTimeAfterLocation = 2;

        public Camera mapCamera;
        public GameObject mapHolder;
        public GameObject mapFolder;
        public MapCreator mapCreator;
        public Trailer trailer;
        /// <summary>
        /// Map cell under the camera, rounded to whole cells. loadedZonePosition holds the
        /// userPosition of the last reload and is compared against it to decide when to reload
        /// again.
        /// </summary>
        [ReadOnly] public Vector2 userPosition;
        [ReadOnly] public Vector2 loadedZonePosition;
        [ReadOnly] public Vector2 pixelPos;


        [Header("Advanced Settings")]
        public float eventGridSpread = 2f;
        /// <summary>
        /// Event cells loaded along each axis run from -width/2 to +width/2 around the user's event
        /// cell, so 4 loads 5 x 5 cells, and an odd width of 5 also gives 5.
        /// </summary>
        public int eventZoneWidth = 4;
        public float eventMinSeparationDistance = 3;
        public float embelishmentMinSeparationDistance = 5;

        /// <summary>
        /// The loaded zone holds the streamed map cells, and the visible zone is the margin that
        /// must stay inside it. Both are halved with integer division, so with 5 and 5, moving a
        /// single cell already triggers a reload.
        /// </summary>
        public int loadedZoneWidth = 5;
        public int loadedZoneHeight = 5;
        public int visibleZoneWidth = 5;
        public int visibleZoneHeight = 5;

        /// <summary>
        /// Texture pixels per map cell along each axis; every pixel/map conversion multiplies or
        /// divides by it.
        /// </summary>
        public int pixelPerTile = 4;
        public int embelishmentPerEventCell = 3;

        public SpriteRenderer mountainPrefab, treePrefab;
        public List<LocationTemplate> locationTemplates, embelishmentTemplates;
        public Tileset waterPrefab;

        /// <summary>
        /// CPU-readable copy of the terrain render texture, which must be at least as large as the
        /// render texture for ReadPixels. Red, green and blue weighted by alpha give mountains,
        /// forest and water.
        /// </summary>
        public Texture2D currentTexture;

        /// <summary>
        /// Map coordinate of texture pixel (0,0); a cell's first pixel is (cell - origin) *
        /// pixelPerTile.
        /// </summary>
        int currentTextureOriginX;
        int currentTextureOriginY;

        /// <summary>
        /// When set, each location spawned afterwards is revealed as it is created.
        /// </summary>
        bool revealLocations = false;
        public bool paused = true;

        /// <summary>
        /// Listeners for location clicks and arrivals, encounters, and time reported by the
        /// trailer; each is null-checked before use.
        /// </summary>
        public System.Action<LocationGraphic> onReachLocation, onClickLocation;
        public System.Action onEncounter;
        public System.Action<float> onTimeHasPassed;

        /// <summary>
        /// Sprites with this tag keep their prefab sorting order instead of the depth computed from
        /// their position.
        /// </summary>
        private const string doNotSortTag = "Do Not Sort";


        /// <summary>
        /// Bookkeeping for spawned content: tilesets to re-resolve, loaded cells to diff during
        /// reloads, and locations updated each frame. locationsToDisable waits for OnHide.
        /// </summary>
        List<Tileset> allTilesets = new List<Tileset>();
        List<MapCell> allLoadedMapCells = new List<MapCell>();
        List<EventCell> allLoadedEventCells = new List<EventCell>();
        List<SpriteRenderer> allMapInstances = new List<SpriteRenderer>();
        List<LocationGraphic> allLocations = new List<LocationGraphic>();
        List<LocationGraphic> locationsToDisable = new List<LocationGraphic>();

        /// <summary>
        /// Last location reached, the target of DisableLastLocation.
        /// </summary>
        LocationGraphic lastLocation = null;



        private void Awake()
        {

        }

        private void Start()
        {
        }

        /// <summary>
        /// Every cell record is recreated, so killed, noSpawn, chosen templates and persistent
        /// decks from the previous map are dropped. The map stays paused until a caller sets paused
        /// to false.
        /// </summary>
        public void Init()
        {
            paused = true;
            revealLocations = false;

            RefreshIntervalTime();
            ClearMap();

            for (int x = 0; x < mapGrid.GetLength(0); x++)
            {
                for (int y = 0; y < mapGrid.GetLength(1); y++)
                {
                    mapGrid[x, y] = new MapCell(x + mapGridOriginX, y + mapGridOriginY);
                }
            }

            for (int x = 0; x < eventGrid.GetLength(0); x++)
            {
                for (int y = 0; y < eventGrid.GetLength(1); y++)
                {
                    eventGrid[x, y] = new EventCell(x + eventGridOriginX, y + eventGridOriginY);
                }
            }

            mapCreator.Randomize();
            // Anchors the texture's pixel (0,0) at map cell (-64,-64); LoadMapTexture then loads
            // the window around the current userPosition.
            LoadMapTexture(mapCreator.outputTexture, -64, -64);
        }

        private void ClearMap()
        {
            LocationGraphic.ClearLocationGraphics();

            // Each unload removes the cell from its list, which is what lets these loops
            // terminate.
            while (allLoadedEventCells.Count > 0)
            {
                UnloadEventCell(allLoadedEventCells[0]);
            }

            while (allLoadedMapCells.Count > 0)
            {
                UnloadMapCell(allLoadedMapCells[0]);
            }

            // Destroy is deferred to the end of the frame, so childCount stays fixed and every
            // child is reached by index.
            for (int i = 0; i < mapFolder.transform.childCount; i++)
            {
                Destroy(mapFolder.transform.GetChild(i).gameObject);
            }
        }

        private void Update()
        {
            if (!paused)
            {
                UpdateMap();
            }
        }

        /// <summary>
        /// Order matters: the camera is moved onto the trailer before userPosition is read from it,
        /// so loading centres on the trailer's new position.
        /// </summary>
        public void UpdateMap()
        {
            #region Trailer and position

            float time;
            // The trailer reports elapsed time through time, and listeners are called only when it
            // is non-zero. The trailer's sorting order follows its height, so it draws in front of
            // things higher on screen.
            trailer.UpdateTrailer(out time);
            trailer.GetComponent<SpriteRenderer>().sortingOrder = GetDepth(trailer.transform.position);

            if (onTimeHasPassed != null && time != 0)
            {
                onTimeHasPassed(time);
            }

            #region Refreshing Information for each location

            for (int i = 0; i < allLocations.Count; i++)
            {
                // Each location receives the trailer's map position before the camera and loading
                // catch up.
                allLocations[i].UpdateLocation(trailer.mapPosition);
            }

            #endregion

            mapCamera.transform.localPosition = trailer.transform.localPosition;
            mapCamera.transform.localPosition = new Vector3(mapCamera.transform.localPosition.x, mapCamera.transform.localPosition.y, this.mapCamera.transform.localPosition.z);

            userPosition = WorldToMapCoordinates(mapCamera.transform.localPosition);
            userPosition.x = Mathf.RoundToInt(userPosition.x);
            userPosition.y = Mathf.RoundToInt(userPosition.y);

            #endregion

            #region Updating the map

            // Reloads when the visible half-extent around the user pokes past the loaded
            // half-extent around the last reload centre. Example: loaded width 9 and visible width
            // 5 give 4 and 2, so the user may drift 2 cells from loadedZonePosition before x + 2 >
            // centre + 4 fires.
            if (((userPosition.x + visibleZoneWidth/2) > (loadedZonePosition.x + loadedZoneWidth / 2))
                || ((userPosition.x - visibleZoneWidth/2) < (loadedZonePosition.x - loadedZoneWidth / 2))
                || ((userPosition.y + visibleZoneHeight/2) > (loadedZonePosition.y + loadedZoneHeight / 2))
                || ((userPosition.y - visibleZoneHeight/2) < (loadedZonePosition.y - loadedZoneHeight / 2)))
            {
                RefreshMapLoading(userPosition);
            }
            #endregion

            #region Encounter

            // An encounter needs enough travel since the last one, a grace period after the last
            // location, and no imminent arrival. Firing it resets the trailer's counters and draws
            // a new interval.
            if(trailer.TravelTimeSinceLastEncounter > this.encounterCurrentInterval 
                && trailer.TravelTimeSinceLastLocation > minimumTimeAfterLocation
                && !trailer.soonArriving)
            {
                OnEncounter();
                trailer.ResetTravelTime();
                RefreshIntervalTime();
            }

            #endregion
        }

        #region Coordinate transforms

        /// <summary>
        /// Isometric basis: +1 in map x steps half a cell right and up on screen, and +1 in map y
        /// steps half a cell left and up. Down and left are the negatives of up and right, and the
        /// origin lifts the grid by half a cell height.
        /// </summary>
        public Vector2 GetOrigin()
        {
            return (transform.localPosition + Vector3.up * cellHeight / 2);
        }

        public Vector2 GetMapUp()
        {
            return (Vector3.up * cellHeight / 2 + Vector3.left * cellWidth / 2);
        }

        public Vector2 GetMapDown()
        {
            return (Vector3.up * -cellHeight / 2 + Vector3.right * cellWidth / 2);
        }

        public Vector2 GetMapLeft()
        {
            return (Vector3.up * -cellHeight / 2 + Vector3.left * cellWidth / 2);
        }

        public Vector2 GetMapRight()
        {
            return (Vector3.up * cellHeight / 2 + Vector3.right * cellWidth / 2);
        }

        /// <summary>
        /// Example with cellWidth 2 and cellHeight 1: cell (1,1) is origin + (1,0.5) + (-1,0.5),
        /// one unit straight above the origin.
        /// </summary>
        public Vector2 GetCellCenter(int x, int y)
        {
            return GetOrigin() + GetMapUp() * y + GetMapRight() * x;
        }

        /// <summary>
        /// Returns the map cell at the middle of an event cell. With step 8, event cell (2,-1)
        /// gives (20,-4), since 2.5 * 8 = 20 and -0.5 * 8 = -4.
        /// </summary>
        public Vector2 GetEventCellCentralCell(int x, int y)
        {
            Vector2 v;
            v.x = Mathf.Round((x + 0.5f) * eventGridStep);
            v.y = Mathf.Round((y + 0.5f) * eventGridStep);

            return v;
        }

        /// <summary>
        /// Example with 4 pixels per tile: pixel (10,6) is map (2.5,1.5), and MapToPixelCoordinates
        /// reverses this.
        /// </summary>
        public Vector2 PixelToMapCoordinates(int _x, int _y)
        {
            Vector2 v;
            v.x = (((float)_x) / (float)pixelPerTile);
            v.y = (((float)_y) / (float)pixelPerTile);

            return v;
        }

        public Vector2 MapToPixelCoordinates(float _x, float _y)
        {
            Vector2 v;
            v.x = (_x * pixelPerTile);
            v.y = (_y * pixelPerTile);

            return v;
        }

        /// <summary>
        /// Works on fractional map coordinates, which is how trees and mountains land between cell
        /// centres.
        /// </summary>
        public Vector2 MapToWorldCoordinates(Vector2 mapCoord)
        {
            return (Vector2)transform.localPosition + GetOrigin() + GetMapUp() * mapCoord.y + GetMapRight() * mapCoord.x;
        }

        /// <summary>
        /// Solves offset = alpha * right + beta * up by eliminating alpha, which needs a non-zero
        /// cellWidth. Example with cellWidth 2, cellHeight 1 and offset (0,1): beta = (1 - 0) /
        /// (0.5 + 0.5) = 1 and alpha = (0 + 1) / 1 = 1, giving cell (1,1) and inverting
        /// GetCellCenter.
        /// </summary>
        public Vector2 WorldToMapCoordinates(Vector2 worldPos)
        {
            worldPos -= GetOrigin();

            float x = worldPos.x;
            float y = worldPos.y;

            float cx = GetMapRight().x;
            float cy = GetMapRight().y;
            float dx = GetMapUp().x;
            float dy = GetMapUp().y;

            float beta = (y - x * cy / cx) / (dy - dx * cy / cx);
            float alpha = (x - beta * dx) / cx;

            return new Vector2(alpha, beta);
        }

        /// <summary>
        /// Lower screen positions get higher sorting orders and draw in front. Example: y = 2.34
        /// gives 10000 - 23.4, rounded to 9977.
        /// </summary>
        public int GetDepth(Vector2 worldPos)
        {
            return Mathf.RoundToInt(10000 - 10 * worldPos.y);
        }
        #endregion

        #region Load / spawn elements

        /// <summary>
        /// ReadPixels copies from whichever render texture is active, hence the swap, and Apply
        /// pushes the copy back to the GPU. The stored origin takes effect for the reload that
        /// follows.
        /// </summary>
        public void LoadMapTexture(RenderTexture _mapTex, int _textureOriginX, int _textureOriginY)
        {
            RenderTexture oldRT = RenderTexture.active;
            RenderTexture.active = _mapTex;

            currentTexture.ReadPixels(new Rect(0, 0, _mapTex.width, _mapTex.height), 0, 0);
            currentTexture.Apply();

            RenderTexture.active = null;

            currentTextureOriginX = _textureOriginX;
            currentTextureOriginY = _textureOriginY;
            
            RefreshMapLoading(userPosition);
        }

        /// <summary>
        /// Event cells are indexed around the new user position divided by eventGridStep, and map
        /// cells around the user position itself. loadedZonePosition takes that position at the end.
        /// </summary>
        void RefreshMapLoading(Vector2 userPosition)
        {
            #region EventCells

            // Starts by assuming every loaded cell leaves, then strikes each cell of the new
            // window off that list.
            List<EventCell> toUnloadEventCells = new List<EventCell>();
            List<EventCell> toKeepEventCells = new List<EventCell>();

            toUnloadEventCells.AddRange(allLoadedEventCells);

            for (int x = -eventZoneWidth / 2; x <= eventZoneWidth / 2; x++)
            {
                for (int y = -eventZoneWidth / 2; y <= eventZoneWidth / 2; y++)
                {
                    // Integer division truncates toward zero, so user x of -3 maps to event column
                    // 0, not -1.
                    EventCell c = GetEventCell(x + (int)userPosition.x /eventGridStep, y + (int)userPosition.y / eventGridStep);

                    toKeepEventCells.Add(c);
                    toUnloadEventCells.Remove(c);
                }
            }
            
            // Unloading first removes departed cells from allLoadedEventCells, so their locations
            // no longer count in the separation checks made while new cells spawn.
            for (int i = 0; i < toUnloadEventCells.Count; i++)
            {
                UnloadEventCell(toUnloadEventCells[i]);
            }
            
            for (int i = 0; i < toKeepEventCells.Count; i++)
            {
                // LoadEventCell skips cells already loaded, so only newcomers spawn.
                LoadEventCell(toKeepEventCells[i]);
            }

            #endregion
            
            #region MapCells

            List<MapCell> toUnloadMapCells = new List<MapCell>();
            List<MapCell> toKeepMapCells = new List<MapCell>();

            toUnloadMapCells.AddRange(allLoadedMapCells);

            for (int x = -loadedZoneWidth / 2; x <= loadedZoneWidth / 2; x++)
            {
                for (int y = -loadedZoneHeight / 2; y <= loadedZoneHeight / 2; y++)
                {
                    // With width 5 the window covers x - 2 to x + 2, and an even width of 4 covers
                    // the same five columns.
                    MapCell c = GetMapCell(x + (int)userPosition.x, y + (int)userPosition.y);

                    toKeepMapCells.Add(c);
                    toUnloadMapCells.Remove(c);
                }
            }



            for (int i = 0; i < toUnloadMapCells.Count; i++)
            {
                UnloadMapCell(toUnloadMapCells[i]);
            }

            for (int i = 0; i < toKeepMapCells.Count; i++)
            {
                LoadMapCell(toKeepMapCells[i]);
            }

            #endregion

            loadedZonePosition = userPosition;

            // Re-resolves every tileset so edge tiles pick up neighbours that appeared or vanished
            // with this reload.
            UpdateAllTilesets();
        }

        /// <summary>
        /// Skips cells already loaded. Otherwise it adds a water tile when the cell's first texel
        /// is mostly blue, then trees and mountains from a coarser, jittered pixel lattice.
        /// </summary>
        void LoadMapCell(MapCell _mapCell)
        {
            if (_mapCell.loaded) return;

            int pixelX = (_mapCell.x - currentTextureOriginX) * pixelPerTile;
            int pixelY = (_mapCell.y - currentTextureOriginY) * pixelPerTile;

            Color pixel = currentTexture.GetPixel(pixelX, pixelY);
            if (pixel.b > 0.5f && pixel.a > 0.1f)
            {
                InstantiateTile(waterPrefab, _mapCell.x, _mapCell.y);
            }

            #region Forest / mountains

            // Trees and mountains are sampled on a 5 x 4 pixel lattice aligned to multiples of the
            // steps, with each point shifted by a hashed offset between -1 and 1 pixel.
            int xxStep = 5; // Mountain X spawn interval
            int yyStep = 4; // Mountain Y spawn interval

            int xrStep = 1;
            int yrStep = 1;

            float xRand = 0.04f;//0.04
            float yRand = 0.08f;//0.08

            // The lattice starts at the multiple of the step at or below the cell's first pixel
            // and stops before the next cell's first pixel. Example with 4 pixels per tile and a
            // cell 3 columns past the origin: pixels 12-15, startX = floor(12/5)*5 = 10, so
            // columns 10 and 15 are sampled.
            int startX = Mathf.FloorToInt((float)((_mapCell.x - currentTextureOriginX) * pixelPerTile) / (float)xxStep) * xxStep;
            int startY = Mathf.FloorToInt((float)((_mapCell.y - currentTextureOriginY) * pixelPerTile) / (float)yyStep) * yyStep;

            Vector2 origin = new Vector2(currentTextureOriginX, currentTextureOriginY);

            for (int x = startX; x < (_mapCell.x - currentTextureOriginX + 1) * pixelPerTile; x += xxStep)
            {
                for (int y = startY; y < (_mapCell.y - currentTextureOriginY + 1) * pixelPerTile; y += yyStep)
                {
                    // Jitter is seeded by the lattice point, the prefab's hash code and an axis
                    // index, so the two axes draw different values.
                    int rX = x + Toolkit.xxHashRandom.Range(-xrStep, xrStep, x, y, mountainPrefab.GetHashCode(), 0);
                    int rY = y + Toolkit.xxHashRandom.Range(-yrStep, yrStep, x, y, mountainPrefab.GetHashCode(), 1);

                    Color pp = currentTexture.GetPixel(rX, rY);

                    // Red over 0.5 with alpha over 0.5 spawns a mountain, and green over 0.1
                    // spawns a tree; both can come from the same sample. noSpawn blocks both but
                    // not the water tile placed above.
                    if (pp.r > 0.5f && pp.a > 0.5f && !_mapCell.noSpawn)
                    {
                        xRand = 0.04f;
                        yRand = 0.08f;

                        Vector2 random = new Vector2(xRand, yRand);

                        // Sub-cell scatter of up to 0.04 map cells in x and 0.08 in y. It is added
                        // after the jittered pixel is converted to map coordinates, along with the
                        // texture origin.
                        random.x *= Toolkit.xxHashRandom.Range(-1f, 1f, x, y, mountainPrefab.GetHashCode(), 0);
                        random.y *= Toolkit.xxHashRandom.Range(-1f, 1f, x, y, mountainPrefab.GetHashCode(), 1);

                        SpriteRenderer mnt = InstantiateSprite(mountainPrefab, MapToWorldCoordinates(PixelToMapCoordinates(rX, rY) + random + origin));
                        _mapCell.objects.Add(mnt);
                    }

                    if (pp.g > 0.1f && pp.a > 0.1f && !_mapCell.noSpawn)
                    {
                        xRand = 0.04f;
                        yRand = 0.08f;

                        Vector2 random = new Vector2(xRand, yRand);

                        random.x *= Toolkit.xxHashRandom.Range(-1f, 1f, x, y, treePrefab.GetHashCode(), 0);
                        random.y *= Toolkit.xxHashRandom.Range(-1f, 1f, x, y, treePrefab.GetHashCode(), 1);

                        SpriteRenderer tree = InstantiateSprite(treePrefab, MapToWorldCoordinates(PixelToMapCoordinates(rX, rY) + random + origin));
                        _mapCell.objects.Add(tree);
                    }
                }
            }

            #endregion

            // The cell is listed only once fully spawned; UnloadMapCell and ClearMap work from
            // this list.
            _mapCell.loaded = true;
            allLoadedMapCells.Add(_mapCell);
        }

        void UnloadMapCell(MapCell _mapCell)
        {
            if (!_mapCell.loaded) return;

            // Iterates a copy so the cell's list can be cleared before the objects are destroyed.
            List<SpriteRenderer> sprites = new List<SpriteRenderer>(_mapCell.objects);
            _mapCell.objects.Clear();
            foreach (SpriteRenderer item in sprites)
            {
                Destroy(item.gameObject);
            }

            // The water tile is also dropped from allTilesets so UpdateAllTilesets stops resolving
            // it.
            Tileset tileset = _mapCell.tileset;
            _mapCell.tileset = null;

            if (tileset != null)
            {
                allTilesets.Remove(tileset);
                Destroy(tileset.gameObject);
            }

            _mapCell.loaded = false;
            allLoadedMapCells.Remove(_mapCell);
        }

        /// <summary>
        /// Clears the cell's spawned objects and marks it noSpawn. When the cell loads again it
        /// gets no trees or mountains, and GetPositionInfo reports it as passable with no terrain.
        /// </summary>
        public void KillMapCell(int _x, int _y)
        {
            MapCell mapCell = GetMapCell(_x, _y);

            UnloadMapCell(mapCell);

            mapCell.noSpawn = true;
        }

        void InitializeEventCell(EventCell _eventCell)
        {
            // Weighted pick seeded by the event cell's coordinates. The initialized flag keeps the
            // choice across unloads for the life of the grid.
            _eventCell.locationTemplate = Toolkit.WeightedRandom(locationTemplates, (a) => a.weight, _eventCell.x, _eventCell.y);

            _eventCell.initialized = true;
        }

        void LoadEventCell(EventCell _eventCell)
        {
            // A killed cell is never loaded again until Init recreates the grid.
            if (_eventCell.loaded || _eventCell.killed) return;

            if (!_eventCell.initialized)
            {
                InitializeEventCell(_eventCell);
            }

            #region Main location

            SpawnEventCell(_eventCell);

            #endregion


            _eventCell.loaded = true;
            allLoadedEventCells.Add(_eventCell);
        }

        void UnloadEventCell(EventCell _eventCell)
        {
            if (!_eventCell.loaded) return;
            
            UnspawnEventCell(_eventCell);

            // Reset so the next load passes the same seed sequence to the position hash as the
            // first.
            _eventCell.randomIterationMainLocation = 0;
            _eventCell.loaded = false;
            allLoadedEventCells.Remove(_eventCell);
        }

        /// <summary>
        /// worldPos only picks the map cell and depth. The sprite is parented to mapFolder without
        /// keeping its world position, so worldPos becomes its local position there. Returns null
        /// with a warning when the cell slot is empty.
        /// </summary>
        public SpriteRenderer InstantiateSprite(SpriteRenderer prefab, Vector2 worldPos)
        {
            Vector2 v = WorldToMapCoordinates(worldPos);

            MapCell mc = GetMapCell(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));

            if (mc != null)
            {
                SpriteRenderer spr = Instantiate(prefab, worldPos, Quaternion.identity) as SpriteRenderer;
                spr.transform.SetParent(mapFolder.transform, false);
                spr.sortingOrder = GetDepth(worldPos);

                return spr;
            }
            else
            {
                Debug.LogWarning("No cell at " + Mathf.RoundToInt(v.x) + "-" + Mathf.RoundToInt(v.y));
                return null;
            }            
        }


        /// <summary>
        /// Indexes mapGrid directly, so x and y must lie inside the grid. The tile becomes the
        /// cell's tileset, which GetPositionInfo treats as impassable and FillSidesArray reads as a
        /// neighbour.
        /// </summary>
        public void InstantiateTile(Tileset prefab, int x, int y)
        {
            Tileset til = Instantiate(prefab, GetCellCenter(x, y), Quaternion.identity) as Tileset;
            til.transform.SetParent(mapFolder.transform, false);

            til.spriteRenderer.sortingOrder = GetDepth(til.transform.position);

            til.x = x;
            til.y = y;

            mapGrid[x - mapGridOriginX, y - mapGridOriginY].tileset = til;
            allTilesets.Add(til);
        }

        /// <summary>
        /// Places a location without an event cell in one attempt, returning its id, or -1 when
        /// terrain or separation rejects the cell. Such locations are invisible to separation
        /// checks, which only look at event cells.
        /// </summary>
        public int CreateLocation(LocationTemplate template, int spawnCellX, int spawnCellY)
        {
            int locationId;
            TryInstantiateLocation(template, spawnCellX, spawnCellY, null, out locationId);

            return locationId;
        }

        public int CreateLocationAtDistance(LocationTemplate template, int originX, int originY, float distance, out Vector2 mapPosition)
        {
            int locationId;
            int spawnCellX;
            int spawnCellY;

            // Retries at hashed random angles and at 95-105% of the distance until placement
            // succeeds. Placement without an event cell never displaces neighbours, so on crowded or
            // invalid terrain the loop gives up after 100 tries and the id is -1.
            int tries = 0;
            do
            {
                float angle = Toolkit.xxHashRandom.Value(Toolkit.GetRandomIterator(), originX, originY) * 360;
                Vector2 newPosition = new Vector2(originX, originY) + Toolkit.RotateAboutOrigin(Vector2.up, Vector2.zero, angle) * distance * Toolkit.xxHashRandom.Range(0.95f, 1.05f, Toolkit.GetRandomIterator(), originX, originY);

                // Truncation toward zero turns (-2.7, 3.9) into cell (-2, 3).
                spawnCellX = (int)newPosition.x;
                spawnCellY = (int)newPosition.y;
            }
            while (!TryInstantiateLocation(template, spawnCellX, spawnCellY, null, out locationId) && ++tries < 100);

            // On failure locationId is -1 and mapPosition is zero, so callers must check the id.
            if (locationId >= 0)
            {
                mapPosition = LocationGraphic.GetLocationGraphic(locationId).mapPosition;
            }
            else
            {
                mapPosition = Vector2.zero;
            }

            return locationId;
        }

        /// <summary>
        /// Turns the map-space offset from trailer to location into a world-space direction through
        /// the isometric basis, with no origin added. Example: a location one map cell along +x
        /// gives GetMapRight().
        /// </summary>
        public Vector2 GetLocationDirection(LocationGraphic _location)
        {
            Vector2 mapDirection = (_location.mapPosition - trailer.mapPosition);
            return GetMapUp() * mapDirection.y + GetMapRight() * mapDirection.x;
        }


        /// <summary>
        /// Checks terrain and separation before placing. For event cells, conflicts are settled by
        /// position: a neighbour with larger x, or the same x and larger y, yields and respawns at
        /// its next candidate, then the loop rechecks; otherwise this placement fails. Example:
        /// placing for (3,5) against neighbour (4,2) moves the neighbour, and against (2,9) fails.
        /// </summary>
        bool TryInstantiateLocation(LocationTemplate template, int spawnCellX, int spawnCellY, EventCell eventCell, out int locationId)
        {
            
            
            if (CheckLocationValidity(template, spawnCellX, spawnCellY))
            {
                EventCell neighbor;
                while (!CheckSeparationDistance(spawnCellX, spawnCellY, eventCell, template.separationDistance, out neighbor))
                {
                    if (eventCell == null)
                    {
                        locationId = -1;
                        return false;
                    }
                    else
                    {
                        bool neighborYields;
                        if (eventCell.x != neighbor.x)
                        {
                            neighborYields = neighbor.x > eventCell.x;
                        }
                        else if (eventCell.y != neighbor.y)
                        {
                            neighborYields = neighbor.y > eventCell.y;
                        }
                        else
                        {
                            throw new System.Exception("Same event cell check ?????");                            
                        }

                        if (neighborYields)
                        {
                            // Respawning the neighbour may itself displace further neighbours, or
                            // kill it after 12 candidates.
                            UnspawnEventCell(neighbor);
                            SpawnEventCell(neighbor);
                        }
                        else
                        {
                            locationId = -1;
                            return false;
                        }
                    }
                }

                LocationGraphic locationGraphic;
                MapIcon icon;
                SpawnLocationTemplate(template, spawnCellX, spawnCellY, out locationGraphic, out icon);

                // Event-backed locations pass their event cell coordinates and true, while free
                // locations pass (0,0) and false. OnClickLocation becomes the click callback.
                locationId = locationGraphic.Init(template, icon, OnClickLocation, new Vector2(spawnCellX, spawnCellY), this, eventCell != null ? eventCell.x : 0, eventCell != null ? eventCell.y : 0, eventCell != null);

                if (eventCell != null)
                {
                    // A deck stored by SetPersistentEvent goes to each graphic spawned for this
                    // cell, so it outlives unloads.
                    if (eventCell.persistentPickMemory != null)
                    {
                        locationGraphic.monoDeck = eventCell.persistentPickMemory;
                    }
                    // Recording the graphic makes this location visible to later separation checks
                    // and to UnspawnEventCell.
                    eventCell.locationGraphic = locationGraphic;
                }

                allLocations.Add(locationGraphic);
                if (revealLocations)
                    locationGraphic.Reveal();
                return true;
            }

            locationId = -1;
            return false;
        }

        /// <summary>
        /// Places a decorative location for an event cell when the terrain fits. It must clear
        /// other event cells' main locations by the template distance, and this cell's own
        /// embellishments and main location by embelishmentMinSeparationDistance. eventCell is
        /// dereferenced, so it must not be null, and the result is null on every path;
        /// eventCell.embelishments tracks the graphic.
        /// </summary>
        GameObject TryInstantiateEmbelishment(LocationTemplate template, int spawnCellX, int spawnCellY, EventCell eventCell = null)
        {
            if (CheckLocationValidity(template, spawnCellX, spawnCellY))
            {
                EventCell neighbor;
                if (CheckSeparationDistance(spawnCellX, spawnCellY, eventCell, template.separationDistance, out neighbor))
                {
                    if (CheckEmbelishmentSeparationDistance(spawnCellX, spawnCellY, eventCell.embelishments, eventCell))
                    {
                        LocationGraphic locationGraphic;
                        MapIcon icon;
                        SpawnLocationTemplate(template, spawnCellX, spawnCellY, out locationGraphic, out icon);

                        locationGraphic.Init(template, null, null, new Vector2(spawnCellX, spawnCellY), this, eventCell.x, eventCell.y, true);

                        eventCell.embelishments.Add(locationGraphic);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// With an icon prefab the LocationGraphic lives on the icon child, otherwise on the prefab
        /// root. UnspawnEventCell and UnspawnEmbelishment rely on that layout to destroy the root.
        /// Finally the template's SpawnConsequences receives the map and cell.
        /// </summary>
        GameObject SpawnLocationTemplate(LocationTemplate template, int spawnCellX, int spawnCellY, out LocationGraphic location, out MapIcon icon)
        {
            GameObject go = Instantiate(template.GetPrefab(spawnCellX, spawnCellY), GetCellCenter(spawnCellX, spawnCellY), Quaternion.identity) as GameObject;
            if (template.iconPrefab)
            {
                icon = Instantiate(template.iconPrefab, go.transform, false).GetComponent<MapIcon>();
                location = icon.gameObject.AddComponent<LocationGraphic>();
            }
            else
            {
                icon = null;
                location = go.AddComponent<LocationGraphic>();
            }
            // Parented without keeping world position, so the cell centre becomes the local
            // position under mapFolder.
            go.transform.SetParent(mapFolder.transform, false);

            SpriteRenderer[] sprs = go.GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer item in sprs)
            {
                if (item.tag != doNotSortTag)
                {
                    item.sortingOrder = GetDepth(item.transform.position);
                }
            }

            template.SpawnConsequences(this, spawnCellX, spawnCellY);

            return go;
        }

        /// <summary>
        /// Checks every cell of the (2 * emptySpread + 1)-wide square around (x,y) by sampling each
        /// cell's first texel. Alpha-weighted red, green and blue must each sit within the
        /// template's mountain, forest and water bounds. Example: a texel with r 0.8 and a 0.5
        /// gives mountains 0.4, which maxMountains 0.3 rejects.
        /// </summary>
        public bool CheckLocationValidity(LocationTemplate template, int x, int y)
        {
            for (int i = -template.emptySpread; i <= template.emptySpread; i++)
            {
                for (int j = -template.emptySpread; j <= template.emptySpread; j++)
                {
                    Vector2 pixelPos = MapToPixelCoordinates(x - currentTextureOriginX + i, y - currentTextureOriginY + j);
                    Color c = currentTexture.GetPixel((int)pixelPos.x, (int)pixelPos.y);

                    bool waterValid = (c.b * c.a) >= template.minWater && (c.b * c.a) <= template.maxWater;
                    bool forestValid = (c.g * c.a) >= template.minForest && (c.g * c.a) <= template.maxForest;
                    bool mountainValid = (c.r * c.a) >= template.minMountains && (c.r * c.a) <= template.maxMountains;

                    if (!waterValid || !forestValid || !mountainValid)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false with the first loaded event cell other than eventCell whose spawned main
        /// location lies closer than the minimum. Unloaded cells and cells without a location never
        /// block.
        /// </summary>
        bool CheckSeparationDistance(int x, int y, EventCell eventCell, float separationDistanceMin, out EventCell closeNeighbor)
        {
            foreach (EventCell ecs in allLoadedEventCells)
            {
                if (eventCell == ecs || ecs.locationGraphic == null) continue;
                if (Vector2.Distance(ecs.locationGraphic.mapPosition, Vector2.right * x + Vector2.up * y) < separationDistanceMin)
                {
                    closeNeighbor = ecs;
                    return false;
                }
            }

            closeNeighbor = null;
            return true;
        }

        /// <summary>
        /// Uses the fixed embelishmentMinSeparationDistance rather than the template's distance,
        /// against the given list and eventCell's main location.
        /// </summary>
        bool CheckEmbelishmentSeparationDistance(int x, int y, List<LocationGraphic> embelishments, EventCell eventCell)
        {
            foreach (LocationGraphic embelishment in embelishments)
            {
                if (Vector2.Distance(embelishment.mapPosition, new Vector2(x, y)) < embelishmentMinSeparationDistance)
                {
                    return false;
                }
            }

            if (eventCell != null)
            {
                if (eventCell.locationGraphic != null)
                {
                    if (Vector2.Distance(eventCell.locationGraphic.mapPosition, new Vector2(x, y)) < embelishmentMinSeparationDistance)
                    {
                        return false;
                    }
                }
            }

            return true;

        }

        /// <summary>
        /// Tries hashed candidates within eventGridStep * eventGridSpread of the centre until one
        /// places. The check follows the increment, so candidates 1 to 12 are tried and the 13th
        /// kills the cell, which returns without embellishments. Example with step 8, spread 2 and
        /// event cell (2,-1): centre (20,-4), with candidates up to 16 cells away. Disabled cells
        /// skip the main location but still get embellishments.
        /// </summary>
        void SpawnEventCell(EventCell eventCell)
        {
            if (!eventCell.disabledLocation)
            {
                Vector2 centerCell = GetEventCellCentralCell(eventCell.x, eventCell.y);
                while (true)
                {
                    eventCell.randomIterationMainLocation++;
                    Vector2 random;
                    random.x = Toolkit.xxHashRandom.Range(-eventGridStep * eventGridSpread, eventGridStep * eventGridSpread, eventCell.x, eventCell.y, eventCell.randomIterationMainLocation, 0);
                    random.y = Toolkit.xxHashRandom.Range(-eventGridStep * eventGridSpread, eventGridStep * eventGridSpread, eventCell.x, eventCell.y, eventCell.randomIterationMainLocation, 1);

                    Vector2 finalPos = centerCell + random;

                    if (eventCell.randomIterationMainLocation > 12)
                    {
                        eventCell.killed = true;
                        UnloadEventCell(eventCell);
                        return;
                    }

                    // Truncation toward zero turns the offset position into a cell.
                    int finalPosX = (int)finalPos.x;
                    int finalPosY = (int)finalPos.y;
                    int locationId;
                    if (TryInstantiateLocation(eventCell.locationTemplate, finalPosX, finalPosY, eventCell, out locationId))
                    {
                        break;
                    }
                }
            }


            SpawnEmbelishment(eventCell);
        }

        void UnspawnEventCell(EventCell _eventCell)
        {
            if (_eventCell.locationGraphic != null)
            {
                // With an icon the graphic sits on the icon, a child of the spawned prefab.
                Destroy(_eventCell.locationGraphic.transform.parent == mapFolder.transform ? _eventCell.locationGraphic.gameObject : _eventCell.locationGraphic.transform.parent.gameObject);
                allLocations.Remove(_eventCell.locationGraphic);
                // Clearing the reference drops this location from separation checks at once,
                // although Destroy only takes effect at the end of the frame.
                _eventCell.locationGraphic = null;
            }

            UnspawnEmbelishment(_eventCell);
        }

        /// <summary>
        /// x and y are event-grid coordinates, not map coordinates.
        /// </summary>
        public void VisitEventCell(int x, int y)
        {
            EventCell eventCell = GetEventCell(x, y);
            eventCell.visitedLocation = true;
        }



        /// <summary>
        /// Takes effect at the cell's next spawn; a location already spawned stays.
        /// </summary>
        public void DisableEventCell(int x, int y)
        {
            EventCell eventCell = GetEventCell(x, y);
            eventCell.disabledLocation = true;
        }

        /// <summary>
        /// Makes embelishmentPerEventCell attempts, each at a hashed offset within half an event
        /// cell of the centre, with a template picked from that position. Failed attempts are not
        /// retried, and the counter restarts each spawn, so every spawn reuses the same seeds.
        /// </summary>
        void SpawnEmbelishment(EventCell eventCell)
        {
            int iterForEach = 0;
            int j = embelishmentPerEventCell;
            Vector2 centerCell = GetEventCellCentralCell(eventCell.x, eventCell.y);
            while (j > 0)
            {
                iterForEach++;
                Vector2 random;
                random.x = Toolkit.xxHashRandom.Range(-eventGridStep * 0.5f, eventGridStep * 0.5f, eventCell.x, eventCell.y, iterForEach, 0);
                random.y = Toolkit.xxHashRandom.Range(-eventGridStep * 0.5f, eventGridStep * 0.5f, eventCell.x, eventCell.y, iterForEach, 1);

                Vector2 finalPos = centerCell + random;

                LocationTemplate lt = Toolkit.WeightedRandom(embelishmentTemplates, (a) => a.weight, (int)finalPos.x, (int)finalPos.y);
                TryInstantiateEmbelishment(lt, (int)finalPos.x, (int)finalPos.y, eventCell);

                j--;
            }
        }

        /// <summary>
        /// Destroys each embellishment's prefab root, following the layout from
        /// SpawnLocationTemplate, then empties the list.
        /// </summary>
        void UnspawnEmbelishment(EventCell eventCell)
        {
            foreach (LocationGraphic lg in eventCell.embelishments)
            {
                Destroy(lg.transform.parent == mapFolder.transform ? lg.gameObject : lg.transform.parent.gameObject);
            }
            eventCell.embelishments.Clear();
        }

        /// <summary>
        /// Applies from the cell's next spawned location; a graphic already spawned keeps its deck.
        /// </summary>
        public void SetPersistentEvent(int x, int y, Deck persistentDeck)
        {
            EventCell eventCell = GetEventCell(x, y);
            eventCell.persistentPickMemory = persistentDeck;
        }
        #endregion

        #region Map Tileset

        /// <summary>
        /// Resolves the tile at (x,y) against its four neighbours' terrain ids, then sets every
        /// child sprite's sorting order from its position.
        /// </summary>
        public void UpdateTileset(int x, int y)
        {
            Tileset t = GetTerrainTileset(x, y);
            int[] sides = FillSidesArray(x, y);

            if (t != null)
                t.Resolve(sides, null);

            SpriteRenderer[] spr = t.GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer item in spr)
            {
                item.sortingOrder = GetDepth(item.transform.position);
            }
        }

        public void UpdateAllTilesets()
        {
            foreach (Tileset item in allTilesets)
            {
                UpdateTileset(item.x, item.y);
            }
        }

        /// <summary>
        /// Returns null when the cell has no tile, which covers unloaded cells and cells without
        /// water.
        /// </summary>
        public Tileset GetTerrainTileset(int x, int y)
        {
            MapCell mc = GetMapCell(x, y);

            if (mc == null) Debug.LogWarning("no cell at " + x + " " + y);

            return GetMapCell(x, y).tileset;
        }

        /// <summary>
        /// Translates map coordinates into array indices and rethrows out-of-range indices as an
        /// exception naming them. Example: x = 800 reports X = 1600.
        /// </summary>
        MapCell GetMapCell(int x, int y)
        {
            try
            {
                return mapGrid[x - mapGridOriginX, y - mapGridOriginY];
            }
            catch
            {
                throw new System.Exception("Out of bounds : X = " + (x - mapGridOriginX) + " Y = " + (y - mapGridOriginY));
            }
        }

        /// <summary>
        /// Same translation for the 160 x 160 event grid, valid from -80 to 79.
        /// </summary>
        EventCell GetEventCell(int x, int y)
        {
            try
            {
                return eventGrid[x - eventGridOriginX, y - eventGridOriginY];
            }
            catch
            {
                throw new System.Exception("Out of bounds : X = " + (x - eventGridOriginX) + " Y = " + (y - eventGridOriginY));
            }
        }

        /// <summary>
        /// Terrain ids of the neighbours in the order +y, +x, -y, -x, with a missing tile counting
        /// as 0. A neighbour outside the grid throws through GetMapCell.
        /// </summary>
        public int[] FillSidesArray(int x, int y)
        {
            int[] ints = new int[4];

            Tileset[] tss = new Tileset[4];

            tss[0] = GetTerrainTileset(x, y + 1);
            tss[1] = GetTerrainTileset(x + 1, y);
            tss[2] = GetTerrainTileset(x, y - 1);
            tss[3] = GetTerrainTileset(x - 1, y);

            for (int i = 0; i < ints.Length; i++)
            {
                if (tss[i] != null)
                {
                    ints[i] = tss[i].terrainId;
                }
                else
                {
                    ints[i] = 0;
                }
            }

            return ints;
        }
        #endregion

        /// <summary>
        /// Fills terrain amounts for a map position and returns whether it is passable. Killed
        /// cells report no terrain and are passable. Otherwise the texture is sampled bilinearly,
        /// and only a tile on the nearest cell makes the position impassable.
        /// </summary>
        public bool GetPositionInfo(Vector2 mapPos, out ZoneInfo posInfo)
        {
            posInfo = new ZoneInfo();

            MapCell mapCell = GetMapCell(Mathf.RoundToInt(mapPos.x), Mathf.RoundToInt(mapPos.y));

            if (mapCell.noSpawn)
            {
                posInfo.forest = 0;
                posInfo.mountains = 0;
                posInfo.water = 0;

                posInfo.practicable = true;

                return posInfo.practicable;
            }
            else
            {
                // Example with origin -64, 4 pixels per tile and a 512-pixel texture: map (10.5,3)
                // gives pixel (298,268) and UV (0.582,0.523). The pixel result is also kept in the
                // pixelPos field.
                pixelPos = MapToPixelCoordinates(mapPos.x - currentTextureOriginX, mapPos.y - currentTextureOriginY);
                pixelPos.x /= currentTexture.width;
                pixelPos.y /= currentTexture.height;

                Color c = currentTexture.GetPixelBilinear(pixelPos.x, pixelPos.y);

                posInfo.forest = c.g * c.a;
                posInfo.mountains = c.r * c.a;
                posInfo.water = c.b * c.a;

                posInfo.practicable = mapCell.tileset == null;

                return posInfo.practicable;
            }
        }

        /// <summary>
        /// Passed to each main location as its click callback; the trailer heads for the location
        /// before listeners hear about it.
        /// </summary>
        public void OnClickLocation(LocationGraphic _location)
        {
            trailer.SetDestination(_location);
            if (onClickLocation != null)
            {
                onClickLocation(_location);
            }
        }

        /// <summary>
        /// Remembers the location for DisableLastLocation before marking it visited and notifying
        /// listeners.
        /// </summary>
        public void OnReachLocation(LocationGraphic _location)
        {
            lastLocation = _location;

            _location.Visit();
            if (onReachLocation != null)
            {
                onReachLocation(_location);
            }

            AudioManager.PlaySFX("mapReachedPlace", false);
        }

        public void OnEncounter()
        {
            if (onEncounter != null)
            {
                onEncounter();
            }

            AudioManager.PlaySFX("mapRandomEvent", false);
        }


        private void OnMouseDown()
        {
            Click(Input.mousePosition);
        }

        /// <summary>
        /// Converts a screen point through the main camera's viewport into the map camera's world
        /// space. A hit collider with a LocationGraphic becomes the destination, and a collider
        /// without one is ignored. Empty ground becomes a point destination in map coordinates,
        /// measured from the map's world position.
        /// </summary>
        public void Click(Vector2 v)
        {
            if (paused)
                return;
            v = Camera.main.ScreenToViewportPoint(v);
            Collider2D c = Physics2D.OverlapPoint(mapCamera.ViewportToWorldPoint(v));
            if (c != null)
            {
                LocationGraphic l = c.GetComponent<LocationGraphic>();
                if (l != null)
                {
                    AudioManager.PlaySFX("mapSetDestination", false);
                    trailer.SetDestination(l);
                }
            }
            else
            {
                AudioManager.PlaySFX("mapPointDestination", false);
                trailer.SetDestination(WorldToMapCoordinates(mapCamera.ViewportToWorldPoint(v) - transform.position));
            }
        }

        public void DisableLastLocation()
        {
            if (lastLocation != null)
            {
                lastLocation.Disable();
            }
        }

        /// <summary>
        /// Only queues the location; OnHide disables the queued ones and empties the queue.
        /// </summary>
        public void DisableLocation(LocationGraphic l)
        {
            locationsToDisable.Add(l);
        }

        public void OnShow()
        {

        }

        /// <summary>
        /// Clears the trailer's target and applies the disables queued by DisableLocation.
        /// </summary>
        public void OnHide()
        {
            trailer.ResetTarget();
            if (locationsToDisable.Count > 0)
            {
                foreach (LocationGraphic item in locationsToDisable)
                {
                    item.Disable();
                }
            }
            locationsToDisable.Clear();
        }

        void RefreshIntervalTime()
        {
            // Unity's float Random.Range includes both min and max.
            encounterCurrentInterval = Random.Range(encounterMinInterval, encounterMaxInterval);
        }

        /// <summary>
        /// Reveals existing locations and, through revealLocations, ones spawned later;
        /// UnrevealLocations reverses both.
        /// </summary>
        public void RevealLocations()
        {
            revealLocations = true;

            foreach (LocationGraphic l in allLocations)
            {
                l.Reveal();
            }
        }

        public void UnrevealLocations()
        {
            revealLocations = false;
            foreach (LocationGraphic l in allLocations)
            {
                l.Unreveal();
            }
        }
    }
}
