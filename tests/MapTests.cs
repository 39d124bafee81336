/*
 * Tests map travel in the game scene. A Session is played through the camp onto the map, and each
 * test then checks the Map, its caravan (trailer) and the ink story's variables. AtCamp seeds
 * Unity's random generator after the scene is built and lets a test change map settings before
 * Start, when the map is made. OnMap goes on to the point where the caravan waits for a
 * destination. The story object and InkBridge's external functions are private, so tests reach
 * them by reflection.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Ink.Runtime;
using Swing.ELRIVIO;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Job 6: map travel, from the camp's "Open the map" to the four ways a drive ends.</summary>
    public class MapTests
    {
        #region Helpers

        /// <summary>A game started (so the map is made) and played to the camp; _setup runs before the start.</summary>
        private static Session AtCamp(System.Action<Session> _setup = null)
        {
            // Session.Game resets the player loop and builds the scene. Seeding with 7 here,
            // before Start, makes the random draws from the start button onward repeat from run to
            // run.
            Session s = Session.Game();
            UnityEngine.Random.InitState(7);
            // The setup runs before Start, so settings such as encounter intervals are already in
            // place when the map is created.
            _setup?.Invoke(s);
            s.Choose("Start");
            // The loop gives up silently after 40 clicks. A caller that then chooses a camp button
            // fails inside Choose, which puts the screen in its message.
            for (int i = 0; i < 40 && !s.host.Look().Contains("Open the map"); i++)
            {
                s.Do("click");
            }
            return s;
        }

        /// <summary>At camp, then on the map with the caravan waiting for a destination.</summary>
        private static Session OnMap(System.Action<Session> _setup = null)
        {
            Session s = AtCamp(_setup);
            // Opening the map and choosing "Drive on" leaves the caravan waiting for a
            // destination, which the map and wait commands in the tests need.
            s.Choose("Open the map");
            s.Choose("Drive on");
            return s;
        }

        private static Story Story(Session _s)
        {
            // Reads GameManager's non-public story field, so tests can read and set ink variables
            // through variablesState.
            return (Story)typeof(GameManager).GetField("story", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_s.game.manager);
        }

        /// <summary>A story call (ext_...) as the story makes it.</summary>
        private static object Ext(string _name, params object[] _args)
        {
            // Invokes InkBridge's non-public static ink_<name> method, giving the value the
            // story's external call would get. An exception inside it arrives wrapped in
            // TargetInvocationException.
            return typeof(InkBridge).GetMethod("ink_" + _name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, _args);
        }

        private static float Float(Session _s, string _var)
        {
            // Unboxing to float throws InvalidCastException if the variable holds an int.
            return (float)Story(_s).variablesState[_var];
        }

        private static void Paint(Map _map, Color _c)
        {
            // Sets every pixel of the current terrain texture to one colour, so any terrain lookup
            // anywhere on the map gives the same answer.
            for (int x = 0; x < _map.currentTexture.width; x++)
            {
                for (int y = 0; y < _map.currentTexture.height; y++)
                {
                    _map.currentTexture.SetPixel(x, y, _c);
                }
            }
        }

        private static LocationGraphic[] Places()
        {
            // FindObjectsOfType returns only active objects, so places that have been unloaded or
            // hidden are not in the result.
            return Object.FindObjectsOfType<LocationGraphic>();
        }

        #endregion

        #region The job

        [Fact]
        public void ClickingBesideAPlaceDrivesTheCaravanThereAndTakesTheReachBranch()
        {
            Session s = OnMap();
            // The screen lists each place as "[map] name #id at pixel x y". The groups are the
            // first listed place's name, id and pixel coordinates.
            Match place = Regex.Match(s.host.Look(), @"\[map\] (\w+) #(\d+) at pixel (\d+) (\d+)");
            Assert.True(place.Success, s.host.Look());

            // The click is 20 pixels off the place in both x and y, so the test shows that a
            // nearby click still selects the place.
            string screen = s.Do("map " + (int.Parse(place.Groups[3].Value) + 20) + " " + (int.Parse(place.Groups[4].Value) - 20));

            Assert.Contains("The caravan stops at the " + place.Groups[1].Value + ".", screen);
            Assert.DoesNotContain("[map]", screen);
            // Reaching the place writes its id to LOCATION_ID and its deck id to LOCATION_DECK. It
            // also sets the caravan on the place and pauses the map while the reach branch plays.
            Assert.Equal(int.Parse(place.Groups[2].Value), Story(s).variablesState["LOCATION_ID"]);
            LocationGraphic reached = LocationGraphic.GetLocationGraphic(int.Parse(place.Groups[2].Value));
            Assert.Equal(reached.DeckId(), Story(s).variablesState["LOCATION_DECK"]);
            Assert.Equal(reached.mapPosition, s.game.map.trailer.mapPosition);
            Assert.True(s.game.map.paused);
        }

        #endregion

        #region Outcomes: day end, encounters, exit and keys

        [Fact]
        public void TimePassesWhileDrivingAndPastHour19TheNightBringsTheMapStraightBack()
        {
            Session s = OnMap();
            // At 18.5 the drive has half an hour left before the hour-19 limit.
            Story(s).variablesState["TIME_HOUR"] = 18.5f;
            int day = (int)Story(s).variablesState["DAYS_ELAPSED"];

            string screen = s.Do("map 1270 700");

            // Half an hour of driving at 2 s an hour and 5 units a second: 5 units, then the night.
            Assert.InRange(s.game.map.trailer.mapPosition.magnitude, 4.7f, 5.3f);
            // Night moves the clock to 8 the next morning and adds one day. The map then comes
            // straight back, unpaused, with the day-end callback set.
            Assert.Equal(8f, Float(s, "TIME_HOUR"));
            Assert.Equal(day + 1, Story(s).variablesState["DAYS_ELAPSED"]);
            Assert.Contains("8 AM", screen);
            Assert.Contains("click a place to drive there", screen);
            Assert.False(s.game.map.paused);
            Assert.NotNull(s.game.manager.storyteller.onDayEnd);

            // Waiting with no drive under way leaves the clock at 8, so only driving moves time.
            s.Do("wait 2");
            Assert.Equal(8f, Float(s, "TIME_HOUR"));
            s.Do("map 1270 700");
            Assert.InRange(Float(s, "TIME_HOUR"), 8.5f, 9.5f);
        }

        [Fact]
        public void AnEncounterStopsTheDriveAndTheNextOneBringsTheMapStraightBack()
        {
            Session s = OnMap(g =>
            {
                // A fixed encounter interval of 1 and a grace of 0.5 after leaving a place make an
                // encounter come up inside a wait of 3.
                g.game.map.encounterMinInterval = g.game.map.encounterMaxInterval = 1f;
                g.game.map.minimumTimeAfterLocation = 0.5f;
            });
            // At 5 units a second, 3 seconds cover 15 units, so a target 40 units away cannot be
            // reached during the wait.
            s.game.map.trailer.SetDestination(new Vector2(0f, -40f));

            string screen = s.Do("wait 3");
            Assert.Contains("A rider crosses our road", screen);
            Assert.True(s.game.map.paused);

            s.Choose("Drive on");
            // The hour is read after the first encounter, so the next check measures only the
            // second drive.
            float hour = Float(s, "TIME_HOUR");
            s.game.map.trailer.SetDestination(new Vector2(0f, -40f));
            s.Do("wait 3");

            Assert.False(s.game.map.paused);
            Assert.NotNull(s.game.manager.storyteller.onDayEnd);
            // 3 seconds at 2 seconds an hour is 1.5 hours, which the range 1.4 to 1.8 allows for.
            Assert.InRange(Float(s, "TIME_HOUR") - hour, 1.4f, 1.8f);
        }

        [Fact]
        public void TheKeysStowAndShowTheMapAndTheExitButtonLeavesIt()
        {
            Session s = OnMap();
            // "key B" stows the map, so no "[map]" lines appear. "key A" shows it again.
            Assert.DoesNotContain("[map]", s.Do("key B"));
            Assert.Contains("[map]", s.Do("key A"));

            string screen = s.Choose("Leave the map");

            Assert.Contains("The caravan rests by the road.", screen);
            Assert.DoesNotContain("[map]", screen);
            Assert.True(s.game.map.paused);
        }

        #endregion

        #region Story calls and tags

        [Fact]
        public void TheStoryPlacesItsWellAndRuinsTheWellDriesUpAndTheOldTrackLeadsBack()
        {
            Session s = AtCamp();
            s.Choose("Open the map");
            Story story = Story(s);
            // WELL_ID and RUINS_ID hold the ids of the places the story created through the map.
            // Their distances from the origin fall in the story's ranges.
            var well = LocationGraphic.GetLocationGraphic((int)story.variablesState["WELL_ID"]);
            var ruins = LocationGraphic.GetLocationGraphic((int)story.variablesState["RUINS_ID"]);
            Assert.InRange(well.mapPosition.magnitude, 4f, 6.5f);
            Assert.InRange(ruins.mapPosition.magnitude, 17.5f, 21.5f);
            // LOCATION_X, LOCATION_Y and LOCATION_DISTANCE describe the ruins. The distance equals
            // the ruins' magnitude because the caravan is still at the origin.
            Assert.Equal(new[] { (int)ruins.mapPosition.x, (int)ruins.mapPosition.y }, new[] { (int)story.variablesState["LOCATION_X"], (int)story.variablesState["LOCATION_Y"] });
            Assert.Equal(ruins.mapPosition.magnitude, Float(s, "LOCATION_DISTANCE"), 3);
            Assert.Equal(story.variablesState["oasis"], Ext("GetLocationTemplateDeck", well.id));
            Assert.Equal(story.variablesState["ruins"], Ext("GetLocationTemplateDeck", ruins.id));

            s.Choose("Drive on");
            s.game.map.trailer.SetDestination(well);
            Assert.Contains("it has run dry", s.Do("wait 3"));
            // Reaching the dry well plays its story, which hides the well's icon.
            Assert.False(well.icon.gameObject.activeSelf);

            Assert.NotEqual(Vector2.zero, s.game.map.trailer.mapPosition);
            // The old track puts the caravan back at map (0,0), and its transform is moved to the
            // matching world position.
            s.Choose("Take the old track back");
            Assert.Equal(Vector2.zero, s.game.map.trailer.mapPosition);
            Assert.Equal(s.game.map.MapToWorldCoordinates(Vector2.zero), (Vector2)s.game.map.trailer.transform.localPosition);
            s.Choose("Drive on");
            // After "Drive on" with no destination set, two seconds of waiting leave the caravan
            // where it is.
            s.Do("wait 2");
            Assert.Equal(Vector2.zero, s.game.map.trailer.mapPosition);
        }

        [Fact]
        public void TheWellLeavesTheMapsOwnPlacesAloneAndTheOldTrackBackFindsThemWhole()
        {
            // An interval of 100 keeps encounters out of the long drives below.
            Session s = AtCamp(g => g.game.map.encounterMinInterval = g.game.map.encounterMaxInterval = 100f);
            s.game.map.locationTemplates[0].persistentPick = true;
            s.game.map.locationTemplates[0].GetDeck().AddEntryPoint(new Token(new ShuffledDeck("spring"), 0, 1, -1, -1));
            s.Choose("Open the map");
            var well = LocationGraphic.GetLocationGraphic((int)Story(s).variablesState["WELL_ID"]);
            // "home" is the place the map put in event cell (0,0), checked here while the caravan
            // is still nearby.
            LocationGraphic home = Places().Single(l => l.hasEventCell && l.eventCellX == 0 && l.eventCellY == 0);
            s.Choose("Drive on");
            s.game.map.trailer.SetDestination(well);
            Assert.Contains("it has run dry", s.Do("wait 3"));

            s.Choose("Drive on");
            s.game.map.trailer.SetDestination(new Vector2(40f, 0f));
            s.Do("wait 9");
            // After driving far to the east, the home place is no longer among the active places.
            Assert.DoesNotContain(home, Places());
            s.Choose("Leave the map");
            s.Choose("Open the map");
            s.Choose("Take the old track back");
            s.Choose("Drive on");

            // Back at the origin the cell (0,0) place is found again at the same position, with no
            // deck of its own. Every place sprite is still under a LocationGraphic.
            LocationGraphic back = Places().Single(l => l.hasEventCell && l.eventCellX == 0 && l.eventCellY == 0);
            Assert.Equal(home.mapPosition, back.mapPosition);
            Assert.Null(back.monoDeck);
            Assert.All(s.game.map.mapFolder.GetComponentsInChildren<SpriteRenderer>(true).Where(r => r.name.Contains(" sprite")), r => Assert.NotNull(r.GetComponentInChildren<LocationGraphic>(true)));
        }

        [Theory]
        [InlineData(4, 0, 26.565f)]
        [InlineData(0, 4, 153.435f)]
        [InlineData(-3, -3, 270f)]
        public void TheDirectionOfAPlaceIsItsAngleOnTheMapScreen(int _dx, int _dy, float _angle)
        {
            Session s = AtCamp();
            // The caravan is moved to (200,200), and the new place sits at the given offset from
            // it.
            s.game.map.trailer.mapPosition = new Vector2(200f, 200f);
            int id = s.game.map.CreateLocation(s.game.map.locationTemplates[0], 200 + _dx, 200 + _dy);

            // A map offset (dx,dy) turns into the screen offset (dx-dy, (dx+dy)/2). So (4,0)
            // becomes (4,2), whose angle is atan2(2,4) = 26.565 degrees. Likewise (0,4) becomes
            // (-4,2), giving 153.435, and (-3,-3) becomes (0,-3), giving 270.
            Assert.Equal(_angle, (float)Ext("GetLocationDirection", id), 2);
            Assert.Equal(new Vector2(_dx, _dy).magnitude, Float(s, "LOCATION_DISTANCE"), 3);
            // An unknown id gives a direction of -1.
            Assert.Equal(-1f, (float)Ext("GetLocationDirection", 9999));
        }

        [Fact]
        public void AfterThePanoramaPlacesThatLoadLaterShowAtOnce()
        {
            Session s = AtCamp(g => g.game.map.encounterMinInterval = g.game.map.encounterMaxInterval = 100f);
            s.Choose("Open the map");
            // The panorama shows every loaded place at full size.
            s.Choose("Look out over the land");
            Assert.All(Places(), l => Assert.True(l.icon.transform.localScale.x > 0.9f));

            s.Do("click");
            s.game.map.trailer.SetDestination(new Vector2(0f, -40f));
            s.Do("wait 9");

            // Ruins more than 12 units from the caravan loaded during the drive. They must also
            // appear at full size, not grow in.
            LocationGraphic[] far = Places().Where(l => l.hasEventCell && l.deck.name == "ruins" && (l.mapPosition - s.game.map.trailer.mapPosition).magnitude > 12f).ToArray();
            Assert.NotEmpty(far);
            Assert.All(far, l => Assert.True(l.icon.transform.localScale.x > 0.9f));
        }

        #endregion

        #region Rules: coordinates, terrain, placement

        [Theory]
        [InlineData(0f, 0f, 0f, 0.5f)]
        [InlineData(3f, 1f, 2f, 2.5f)]
        [InlineData(-2f, 4f, -6f, 1.5f)]
        public void MapAndWorldCoordinatesConvertBothWays(float _mx, float _my, float _wx, float _wy)
        {
            Map map = Session.Game().game.map;
            // World x is mx - my and world y is (mx + my) / 2 + 0.5. For example, (3,1) gives (2,
            // 2.5) and (-2,4) gives (-6, 1.5). The reverse conversion is compared to four decimal
            // places.
            Vector2 world = map.MapToWorldCoordinates(new Vector2(_mx, _my));
            Vector2 back = map.WorldToMapCoordinates(new Vector2(_wx, _wy));

            Assert.Equal(new[] { _wx, _wy }, new[] { world.x, world.y });
            Assert.Equal(_mx, back.x, 4);
            Assert.Equal(_my, back.y, 4);
        }

        [Fact]
        public void PixelsAreAQuarterCellAndEventCellsEightCells()
        {
            Map map = Session.Game().game.map;
            // A pixel is a quarter of a cell, so pixel (10,6) is cell (2.5,1.5).
            Assert.Equal(new Vector2(2.5f, 1.5f), map.PixelToMapCoordinates(10, 6));
            Assert.Equal(new Vector2(10f, 6f), map.MapToPixelCoordinates(2.5f, 1.5f));
            // The central cell of an event cell is 8 times its index plus 4. So (1,2) gives
            // (12,20) and (-1,-1) gives (-4,-4).
            Assert.Equal(new Vector2(12f, 20f), map.GetEventCellCentralCell(1, 2));
            Assert.Equal(new Vector2(-4f, -4f), map.GetEventCellCentralCell(-1, -1));
        }

        [Theory]
        [InlineData(0f, 0f, 0f, 0f, false, 5, 1f)]
        [InlineData(0f, 0f, 1f, 1f, false, 1, 0.6f)]
        [InlineData(0.9f, 0f, 0.3f, 1f, false, 2, 0.25f)]
        [InlineData(0.5f, 0f, 0f, 1f, false, 3, 0.65f)]
        [InlineData(0f, 1f, 0f, 0.5f, false, 4, 0.825f)]
        [InlineData(1f, 1f, 1f, 1f, false, 1, 0.1f)]
        [InlineData(0f, 1f, 0f, 1f, true, 5, 1f)]
        public void TerrainColoursGiveTheTerrainCodeAndTheCaravanSpeed(float _r, float _g, float _b, float _a, bool _killed, int _code, float _speed)
        {
            Session s = AtCamp();
            Map map = s.game.map;
            Paint(map, new Color(_r, _g, _b, _a));
            if (_killed)
            {
                // A killed cell reads as code 5 with speed 1, the same as a fully transparent
                // pixel, whatever its colour.
                map.KillMapCell(3, 3);
                map.KillMapCell(0, 0);
            }

            Assert.Equal(_code, Ext("GetTerrainType", 3, 3));
            // The expected speed is 4 times the caravan modifier times the terrain factor. For the
            // blue row, 4 × 1.25 × 0.6 = 3.
            map.trailer.SetDestination(new Vector2(10f, 0f));
            map.UpdateMap();
            map.UpdateMap();
            // G_CARAVAN_SPEED 1 makes the caravan's own modifier 1.25.
            Assert.Equal(4f * 1.25f * _speed, map.trailer.TrailerSpeed(), 3);
        }

        [Fact]
        public void WaterAndForestPixelsGrowWaterTilesWithMovingWavesAndTrees()
        {
            Session s = OnMap();
            Paint(s.game.map, new Color(0f, 1f, 1f, 1f));
            s.game.map.trailer.SetDestination(new Vector2(20f, 0f));
            s.Do("wait 8");
            // Pausing stops the drive, so the frames below only animate the scene.
            s.game.map.paused = true;

            Assert.NotEmpty(Object.FindObjectsOfType<Tileset>());
            SpriteRenderer[] trees = Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.name.StartsWith("Tree")).ToArray();
            Assert.NotEmpty(trees);
            // Trees use sprites named "Tree ..." and carry no RandomMirrorSprite.
            Assert.All(trees, t => Assert.StartsWith("Tree ", t.sprite.name));
            Assert.All(trees, t => Assert.Null(t.GetComponent<RandomMirrorSprite>()));

            Transform wave = Object.FindObjectsOfType<AnimatedWaves>().First().GetComponentInChildren<SpriteRenderer>().transform;
            // Over 40 frames one wave sprite's x position is recorded. More than one distinct
            // value means the waves move.
            var seen = Enumerable.Range(0, 40).Select(i => { PlayerLoop.Frame(); return wave.position.x; }).Distinct();
            Assert.True(seen.Count() > 1);
        }

        [Theory]
        [InlineData("beside a place of the map", false)]
        [InlineData("far off on open ground", true)]
        [InlineData("far off on water", false)]
        public void APlaceNeedsRoomAndFittingGround(string _where, bool _placed)
        {
            Session s = AtCamp();
            Map map = s.game.map;
            Vector2 at = new Vector2(200f, 200f);
            if (_where == "beside a place of the map")
            {
                // The map's own places keep the separation between them.
                LocationGraphic[] placed = Places().Where(l => l.hasEventCell).ToArray();
                // The map's own places are at least 4 units apart, so a spot 3 units from one of
                // them is too close.
                Assert.All(placed, a => Assert.All(placed.Where(b => b != a), b => Assert.True((a.mapPosition - b.mapPosition).magnitude >= 4f)));
                at = placed[0].mapPosition + Vector2.right * 3f;
            }
            if (_where == "far off on water")
            {
                Paint(map, Color.blue);
            }

            // CreateLocation returns a non-negative id when it places the location and a negative
            // value when it refuses.
            Assert.Equal(_placed, map.CreateLocation(map.locationTemplates[0], (int)at.x, (int)at.y) >= 0);
        }

        [Fact]
        public void OnAllWaterTheStoryPlacesNoWellAndTheMapStillOpens()
        {
            Session s = AtCamp();
            Paint(s.game.map, Color.blue);

            // Choose runs on a worker thread and is given 30 seconds. A search for room on
            // all-water ground that does not finish therefore fails the test instead of hanging
            // it.
            Assert.True(System.Threading.Tasks.Task.Run(() => s.Choose("Open the map")).Wait(30000));
            // A WELL_ID of -1 means the story placed no well.
            Assert.Equal(-1, Story(s).variablesState["WELL_ID"]);
            Assert.Contains("Drive on", s.host.Look());
        }

        #endregion
    }
}
