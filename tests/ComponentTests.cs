/*
 * Checks the DatabaseTest scene and small components of the game scene and its prefabs by driving
 * PlayerLoop frames and time and reading private state through reflection. The cursor, map
 * creator, tree, camera noise, door, emote and hover tests start a game Session and fetch their
 * component from it. Steps turns a matrix into a count of rotation steps, and Pointer sends
 * pointer events through ExecuteEvents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dradetix;
using Player;
using Swing.ELRIVIO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    /// <summary>Job 12, the DatabaseTest scene, and job 13, the small components where the game scene or its prefabs hold them.</summary>
    public class ComponentTests
    {
        private static T Private<T>(object _target, string _field)
        {
            // Only non-public instance fields are found.
            return (T)_target.GetType().GetField(_field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_target);
        }

        /// <summary>The matrix's turn counted in steps of that many degrees.</summary>
        private static double Steps(object _matrix, float _step)
        {
            // The matrix is applied to the x axis, and atan2 gives the turn in degrees, which is
            // then divided by the step size. For example, a 90° turn maps right to (0,1), giving
            // 90 / 90 = 1 step.
            Vector3 x = ((Matrix4x4)_matrix).MultiplyVector(Vector3.right);
            return Math.Atan2(x.y, x.x) * 180.0 / Math.PI / _step;
        }

        private static void Pointer<T>(Component _on, Action<T, PointerEventData> _call) where T : IEventSystemHandler
        {
            // Execute returns true only when the object has a handler of type T, so the assertion
            // also checks that the handler is there.
            Assert.True(ExecuteEvents.Execute(_on.gameObject, new PointerEventData(), _call));
        }

        [Fact]
        public void DatabaseTestLogsTheCountOfWoodenItems()
        {
            // Resetting and turning off echo first leaves the log holding only the scene's own
            // output after one frame.
            PlayerLoop.Reset();
            Debug.echo = false;
            DatabaseTestScene.Build();
            PlayerLoop.Frame();
            Assert.Equal("2", Debug.lines.Single());
        }

        [Fact]
        public void DradetixFloatsAreReadAndWrittenByFieldAndByName()
        {
            PlayerLoop.Reset();
            FruitItem item = new GameObject("fig").AddComponent<FruitItem>();
            item.ink_setFloat("myFloat", 2.5f);
            Assert.Equal(2.5f, item.ink_getFloat(InventoryItem.Field.myFloat));
            Assert.Equal(2.5f, item.ink_getFloat("myFloat"));
            // Assert.Throws matches only the exact type, so unknown names and the enum value 2
            // must throw a plain Exception.
            Assert.Throws<Exception>(() => item.ink_getFloat("wood"));
            Assert.Throws<Exception>(() => item.ink_getFloat((InventoryItem.Field)2));
            Assert.Throws<Exception>(() => item.ink_setFloat("wood", 1f));
            Assert.Equal("myFloat", new ItemDatabase().idToString(ItemDatabase.fieldId_myFloat));
            Assert.Throws<Exception>(() => new ItemDatabase().idToString(2));
        }

        [Fact]
        public void ItemBuilderFlattensItsPropertiesAndRebuildsThemPaddedAndStarred()
        {
            var item = ScriptableObject.CreateInstance<ItemBuilder>();
            item._myDictionary = new Dictionary<string, string> { { "wooden", "1" }, { "price", "5" } };
            // Flattening keeps the dictionary's order, putting keys in _properties and values in
            // _values.
            item.OnBeforeSerialize();
            Assert.Equal(new[] { "wooden", "price" }, item._properties);
            Assert.Equal(new[] { "1", "5" }, item._values);

            item._properties = new List<string> { "a", "a", "a", "b", "b" };
            item._values = new List<string> { "1", "2", "3" };
            item.OnAfterDeserialize();
            // Repeated keys gain stars, and once the three values run out, the last value "3" is
            // reused for each remaining key. The second "b" gets two stars, as this dictionary
            // pins.
            var expected = new Dictionary<string, string> { { "a", "1" }, { "a*", "2" }, { "a**", "3" }, { "b", "3" }, { "b**", "3" } };
            Assert.Equal(expected, item._myDictionary);
        }

        [Fact]
        public void CursorHidesOnFocusAndIsDrawnAroundTheMouse()
        {
            Session s = Session.Game();
            CursorMove cursor = s.game.manager.cursor;
            cursor.scale = 2f;
            cursor.cursorSizeOffsetX = 4;
            cursor.cursorSizeOffsetY = -2;
            Cursor.visible = true;
            // Focus is broadcast like an engine message, and gaining focus hides the system
            // cursor.
            PlayerLoop.Broadcast("OnApplicationFocus", true);
            Assert.False(Cursor.visible);
            Input.mousePosition = new Vector3(100f, 200f);
            PlayerLoop.Frame();
            Rect pos = Private<Rect>(cursor, "pos");
            // With scale 2, the rect is 64 wide, half of which is 32. x = 100 − 32 + 4×2 = 76, and
            // y = 520 − 32 + (−2×2) = 484.
            Assert.Equal((100f - 32f + 8f, 520f - 32f - 4f, 64f, 64f), (pos.x, pos.y, pos.width, pos.height));
        }

        [Fact]
        public void MapCreatorTurnsWaterByQuartersAndTheRestBySmallSteps()
        {
            Session s = Session.Game();
            MapCreator creator = s.game.map.mapCreator;
            for (int i = 0; i < 10; i++)
            {
                creator.Randomize();
                // The material's private "others" dictionary holds the values set on it, keyed by
                // property name.
                var set = Private<Dictionary<string, object>>(creator.mapCreatorMat, "others");
                // Water turns only by whole quarter turns, and trees only by whole steps of
                // 2.8125°, to three decimals. The mountain offset and the water brush's y stay
                // within their ranges.
                Assert.Equal(Math.Round(Steps(set["_WaterMatrix"], 90f)), Steps(set["_WaterMatrix"], 90f), 3);
                Assert.Equal(Math.Round(Steps(set["_TreeMatrix"], 2.8125f)), Steps(set["_TreeMatrix"], 2.8125f), 3);
                Assert.InRange(((Matrix4x4)set["_MountainMatrix"]).MultiplyPoint(Vector3.zero).x, 0f, 1000f);
                Assert.InRange(((Vector2)set["_WaterBrush_ST"]).y, 0f, 1f);
            }
        }

        [Fact]
        public void TreesPickSpriteAndMirrorFromTheirPlace()
        {
            Session s = Session.Game();
            SpriteRenderer prefab = s.game.map.treePrefab;
            var trees = new List<(SpriteRenderer a, SpriteRenderer b)>();
            for (int i = 0; i < 24; i++)
            {
                // The positions differ from each other, and two trees are made at each one.
                var at = new Vector3(i * 1.37f, i * -0.61f, 0f);
                trees.Add((UnityEngine.Object.Instantiate(prefab, at, Quaternion.identity), UnityEngine.Object.Instantiate(prefab, at, Quaternion.identity)));
            }
            PlayerLoop.Frame();
            foreach ((SpriteRenderer a, SpriteRenderer b) in trees)
            {
                // Trees placed at the same spot get the same sprite and the same mirroring, so
                // both follow from the position.
                Assert.Same(a.sprite, b.sprite);
                Assert.Equal(a.transform.localScale, b.transform.localScale);
                // After one frame, the mirroring component is no longer on the tree.
                Assert.Null(a.GetComponent<RandomMirrorSprite>());
            }
            // Together, the 24 places use every sprite of the prefab and both mirror directions.
            Assert.Equal(prefab.GetComponent<RandomSprite>().sprites.OrderBy(x => x.name), trees.Select(t => t.a.sprite).Distinct().OrderBy(x => x.name));
            Assert.Equal(new[] { -1f, 1f }, trees.Select(t => t.a.transform.localScale.x).Distinct().OrderBy(x => x));
        }

        [Fact]
        public void CameraNoiseSwaysWithinItsScaleAndRestsWhenDisabled()
        {
            Session s = Session.Game();
            CameraNoise noise = UnityEngine.Object.FindObjectOfType<CameraNoise>();
            noise.enabled = true;
            PlayerLoop.Run(2f);
            Vector3 offset = noise.transform.localPosition - noise.startPosition;
            // After two seconds the camera has moved, but on each axis by no more than its noise
            // scaling.
            Assert.NotEqual(Vector3.zero, offset);
            Assert.InRange(Mathf.Abs(offset.x), 0f, noise.noiseScaling.x);
            Assert.InRange(Mathf.Abs(offset.y), 0f, noise.noiseScaling.y);
            noise.enabled = false;
            // Disabling the noise puts the camera back at once, with no frame run in between.
            Assert.Equal(noise.startPosition, noise.transform.localPosition);
        }

        [Fact]
        public void TrailerDoorSwingsOpenAndShutAndIgnoresCallsWhileHidden()
        {
            Session s = Session.Game();
            // The door is found even while inactive because the search includes inactive objects.
            TrailerDoorHinge door = s.game.root.GetComponentInChildren<TrailerDoorHinge>(true);
            door.gameObject.SetActive(true);
            // Opening with true sets the open angle at once.
            door.Open(true);
            Assert.Equal(door.openAngle, door.transform.localEulerAngles.x, 2);
            door.Close();
            PlayerLoop.Run(door.closeDuration / 2f);
            // Halfway through closing, the angle is at least a degree away from both ends. Opening
            // from there then reaches the open angle within its duration.
            Assert.InRange(door.transform.localEulerAngles.x, door.closedAngle + 1f, door.openAngle - 1f);
            door.Open();
            PlayerLoop.Run(door.openDuration + 0.1f);
            Assert.Equal(door.openAngle, door.transform.localEulerAngles.x, 2);
            door.gameObject.SetActive(false);
            // While the door is inactive, a call to close it right away leaves the angle
            // unchanged.
            door.Close(true);
            Assert.Equal(door.openAngle, door.transform.localEulerAngles.x, 2);
        }

        [Fact]
        public void SurpriseEmotePulsesThenGoes()
        {
            Session s = Session.Game();
            GameObject prefab = s.game.characters["bob"].graphicPrefab.GetComponent<CharacterGraphic>().surprisePrefab;
            Emote_Surprise emote = UnityEngine.Object.Instantiate(prefab).GetComponent<Emote_Surprise>();
            PlayerLoop.Run(0.1f);
            // A tenth of a second in, the emote is scaled up between 2 and 3.5 and is still
            // visible.
            Assert.InRange(emote.transform.localScale.x, 2f, 3.5f);
            Assert.InRange(emote.GetComponent<SpriteRenderer>().color.a, 0.01f, 1f);
            PlayerLoop.Run(emote.totalDuration);
            // Unity equality makes a destroyed emote compare equal to null.
            Assert.True(emote == null);
        }

        /// <summary>Hovered, a choice button and an inventory item grow by a tenth; a button of the inventory insert does not.</summary>
        [Theory]
        [InlineData("choice", 1.1f)]
        [InlineData("object choice", 1f)]
        [InlineData("inventory item", 1.1f)]
        public void ButtonsGrowWhileHovered(string _kind, float _hovered)
        {
            Session s = Session.Game();
            ChoicePanel panel = s.game.manager.choicePanel;
            // The choice button, the object choice button and the inventory insert's item button
            // are each spawned from their prefab.
            Component prefab = _kind == "choice" ? panel.choiceButtonPrefab : _kind == "object choice" ? (Component)panel.objectChoiceButtonPrefab : panel.inventoryInsertPrefab.objectButtonPrefab;
            Transform button = UnityEngine.Object.Instantiate(prefab, s.game.canvasPanel).transform;
            // A second of frames settles the button at scale 1 before the pointer enters.
            PlayerLoop.Run(1f);
            Assert.Equal(1f, button.localScale.x, 2);
            Pointer<IPointerEnterHandler>(button, (h, d) => h.OnPointerEnter(d));
            PlayerLoop.Run(1f);
            Assert.Equal(_hovered, button.localScale.x, 2);
            Pointer<IPointerExitHandler>(button, (h, d) => h.OnPointerExit(d));
            PlayerLoop.Run(1f);
            // After the pointer leaves, the scale only has to return to 1 to one decimal place.
            Assert.Equal(1f, button.localScale.x, 1);
        }
    }
}
