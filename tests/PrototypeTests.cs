/*
 * Tests the prototype scene, whose InkHandler runs the prototype story. The jobs are played
 * through the screen with clicks, drags and waits. The rules are checked by calling the handler's
 * private methods through reflection, as its bound ink functions do: property paths, object
 * choices, queries and deck events. Session.Prototype clears the static item and rune finders, so
 * each test starts from the story's first line with fresh state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Ink.Runtime;
using Swing.ELRIVIO;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Job 11: the prototype scene (InkHandler) with its story, then the rules it rests on.</summary>
    public class PrototypeTests
    {
        #region Helpers

        /// <summary>Calls one of the handler's private methods, as its bound ink functions do.</summary>
        private static object Call(Session _s, string _method, params object[] _args)
        {
            // The method is picked by name and argument count only, so the arguments must fit that
            // method's parameter types.
            MethodInfo m = typeof(InkHandler).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .First(x => x.Name == _method && x.GetParameters().Length == _args.Length);
            try
            {
                return m.Invoke(_s.prototype.handler, _args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrowing the inner exception lets Assert.Throws see the method's own exception
                // type, such as InvalidCastException.
                throw e.InnerException;
            }
        }

        /// <summary>The number of the pointer target or button whose line holds that text.</summary>
        private static string N(Session _s, string _label)
        {
            // A target line is "(n) label" and a button line is "(n) button: label". The label is
            // escaped so its characters match literally.
            Match m = Regex.Match(_s.host.Look(), @"^\((\d+)\) (button: )?" + Regex.Escape(_label), RegexOptions.Multiline);
            Assert.True(m.Success, "no target " + _label + " in:\n" + _s.host.Look());
            return m.Groups[1].Value;
        }

        private static string[] Buttons(string _screen)
        {
            // The optional \r keeps a carriage return out of each captured label.
            return Regex.Matches(_screen, @"^\(\d+\) button: (.*?)\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>The deck as the next frame's OnGUI shows it.</summary>
        private static string DeckLog(Session _s)
        {
            // The deck line is printed by OnGUI, so one frame must run before the screen holds the
            // current deck.
            PlayerLoop.Frame();
            return _s.host.Look().Split('\n').First(l => l.StartsWith("[gui] DECK"));
        }

        #endregion

        #region Jobs

        [Fact]
        public void FunctionsFillTheLinesTheAtSignPausesAndTheInlineLinkChooses()
        {
            Session s = Session.Prototype();
            string screen = s.host.Look();
            // The story's functions fill in the purse and bag counts on the first line. The GUI
            // shows 10 crowns on day 1 and one fire rune, and the Owl button is not offered yet.
            Assert.Contains("Your purse holds 10 crowns, and the bag at your belt 3 old coins.", screen);
            Assert.DoesNotContain("wooden things", screen);
            Assert.Contains("[gui] $ : 10 | DAY :1", screen);
            Assert.Contains("fire : 1", screen);
            Assert.DoesNotContain("button: Owl", screen);

            screen = s.Choose("Continue");
            Assert.Contains("You own 3 wooden things; the axe is now worth 6 crowns. The old coins are gone.", screen);
            Assert.Contains("button: Walk on", screen);
            Assert.Contains("A wooden door lies", screen);
            // The inline link is stored as rich text, with the word door wrapped in a white colour
            // tag. Choosing "door" follows it.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<TextWithEvents>(), t => t.text.Contains("A wooden <color=#ffffffff>door</color> lies"));

            Assert.Contains("You lift the door.", s.Choose("door"));
        }

        [Fact]
        public void ARuneIsDroppedInTheTextAndAnotherGrabbedOutOfIt()
        {
            Session s = Session.Prototype();
            s.Choose("Continue");
            s.Choose("door");
            s.Choose("Owl");
            Assert.Contains("Drop rune : fire", s.Do("hover " + N(s, "RunePicto")));
            // Dragging the fire rune onto the narrative panel and dropping it there uses the rune,
            // which then leaves the rune list.
            s.Do("drag " + N(s, "RunePicto"), "hover " + N(s, "NarrativePanel"), "drop " + N(s, "NarrativePanel"));
            string screen = s.Do("wait 6");
            Assert.Contains("The blue fire dies.", screen);
            Assert.DoesNotContain("fire : ", screen);

            // Released inside the text, the grab is undone; released outside, the rune is taken.
            s.Choose("Owl");
            // A drop while still over the panel undoes the grab. Leaving the panel first makes the
            // drop take the rune, which adds wind.
            s.Do("drag " + N(s, "gust"), "hover " + N(s, "NarrativePanel"), "drop");
            Assert.Contains("The blue fire dies.", s.Do("wait 3"));
            s.Do("leave " + N(s, "NarrativePanel"), "drag " + N(s, "gust"), "drop");
            screen = s.Do("wait 3");
            Assert.Contains("The gust folds into a new rune in your hand.", screen);
            Assert.Contains("wind : 1", screen);
        }

        [Fact]
        public void TheRoadDrawsAnEventAddsTwoAndTheObjectChoiceGivesThePickedItem()
        {
            Session s = Session.Prototype();
            s.Choose("Continue");
            string screen = s.Choose("Walk on");
            Assert.Contains("The caravan takes the road again.", screen);
            Assert.Matches("sandstorm|Ruins stand", screen);
            // The road adds a ticket (T:) to the deck and two storm entries.
            Assert.Contains("T:", DeckLog(s));
            Assert.Equal(2, Regex.Matches(DeckLog(s), "storm").Count);
            Assert.Contains(Debug.lines, l => l.StartsWith("Error: COULD NOT REMOVE EVENT"));

            Assert.Equal(new[] { "axe", "bow", "Close" }, Buttons(s.Choose("Give")));
            screen = s.Choose("bow");
            Assert.Contains("You hand over the bow. The trader pays three crowns.", screen);
            // Paying three crowns takes the purse from 10 to 13, shown on day 3.
            Assert.Contains("[gui] $ : 13 | DAY :3", screen);
            // After the bow is handed over, its price reads as false, the result for a missing
            // key.
            Assert.Equal(false, Call(s, "GetProperty", "bow.price"));
        }

        #endregion

        #region Rules

        /// <summary>After the first line: the story made bag.coins; the items came from their assets.</summary>
        [Theory]
        [InlineData("bag.coins", 3)]
        [InlineData("bag", "bag")]
        [InlineData("bag.gold", false)]
        [InlineData("chest.coins", false)]
        [InlineData("axe.price", 5f)]
        [InlineData("lantern.colour", "blue")]
        public void PropertyPathsReadValuesFoldersAndMissingKeys(string _path, object _expected)
        {
            Session s = Session.Prototype();
            // GetProperty returns a stored value, a folder's own name for a folder, and false for
            // a missing key or an unknown folder.
            Assert.Equal(_expected, Call(s, "GetProperty", _path));
        }

        [Fact]
        public void PropertiesAreSetInFoldersAndRemoved()
        {
            Session s = Session.Prototype();
            // "@folder" makes bag.pouch a folder, so the pearl can be stored under it. chest is
            // not a folder, so chest.gold reads false.
            Call(s, "SetProperty", "bag.pouch", "@folder");
            Call(s, "SetProperty", "bag.pouch.pearl", 2f);
            Call(s, "SetProperty", "chest.gold", 9);
            Assert.Equal(2f, Call(s, "GetProperty", "bag.pouch.pearl"));
            Assert.Equal(false, Call(s, "GetProperty", "chest.gold"));
            Call(s, "RemoveProperty", "bag.pouch.pearl");
            Assert.Equal(false, Call(s, "GetProperty", "bag.pouch.pearl"));
        }

        /// <summary>An object choice offers the items that meet every condition, or no button at all.</summary>
        [Theory]
        [InlineData("wooden&price>=2", "axe bow")]
        [InlineData("price<3", "stick")]
        [InlineData("price<=4&metallic", "lantern")]
        [InlineData("price!=5&wooden", "bow stick")]
        [InlineData("price=3", "bow")]
        [InlineData("price>5", "")]
        public void ObjectChoiceConditionsUseEachComparator(string _conditions, string _offered)
        {
            Session s = Session.Prototype();
            // Builds an ink Choice through its non-public constructor, with the text "Offer
            // OBJ:<conditions>:" and index 0. Every &-joined condition must hold. So
            // "price!=5&wooden" offers bow and stick but not the axe, whose price is 5.
            var choice = (Choice)Activator.CreateInstance(typeof(Choice), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { "Offer OBJ:" + _conditions + ":", 0 }, null);
            Call(s, "ObjectChoice", choice);
            if (_offered == "")
            {
                Assert.DoesNotContain("button: Offer", s.Do("look"));
                return;
            }
            Assert.Equal(_offered.Split(' ').Append("Close"), Buttons(s.Choose("Offer")));
        }

        [Fact]
        public void QueryResultsAreCountedReadAndWrittenById()
        {
            Session s = Session.Prototype();
            // QueryProperty matches items whose "name" key equals "lantern" and returns a query id
            // for later calls.
            var byName = (int)Call(s, "QueryProperty", "lantern", "name", "");
            Assert.Equal(1, Call(s, "QueryCount", byName));
            Assert.Equal("lantern", Call(s, "GetQueryResultProperty", byName, 0, "name"));
            // The test expects 1 when the result already has the key (price) and 2 when the key is
            // added (lit). Either way, the value is written to the item.
            Assert.Equal(1, Call(s, "SetQueryResultProperty", new object[] { new object[] { byName, 0, "price", 7f } }));
            Assert.Equal(2, Call(s, "SetQueryResultProperty", new object[] { new object[] { byName, 0, "lit", 1 } }));
            Assert.Equal(7f, Call(s, "GetProperty", "lantern.price"));
            Assert.Equal(1, Call(s, "GetProperty", "lantern.lit"));

            // A query with no match, a folder that holds nothing, and an unknown query id all give
            // -1.
            Assert.Equal(-1, Call(s, "QueryProperty", 2f, "edible", ""));
            Assert.Equal(-1, Call(s, "QueryProperty", 1f, "wooden", "chest"));
            Assert.Equal(-1, Call(s, "QueryCount", -1));
            Assert.Equal(-1, Call(s, "GetQueryResultProperty", 99, 0, "name"));
        }

        /// <summary>addEventExt makes a token (float weight), schedEventExt a ticket (int priority); the other number kind throws.</summary>
        [Theory]
        [InlineData(true, 2f, " O:")]
        [InlineData(false, 1, " T:")]
        [InlineData(true, 1, null)]
        [InlineData(false, 2f, null)]
        public void EventsArePreparedAfterADraw(bool _token, object _weight, string _mark)
        {
            Session s = Session.Prototype();
            // DrawEvent runs first, because events are prepared after a draw.
            Call(s, "DrawEvent");
            var args = new object[] { new Path("night"), _weight, 1, 2, -1, 0 };
            if (_mark == null)
            {
                // A token needs a float weight and a ticket an int priority. The other number kind
                // throws InvalidCastException.
                Assert.Throws<InvalidCastException>(() => Call(s, "PrepareEvent", args, _token));
                return;
            }
            Assert.Equal(true, Call(s, "PrepareEvent", args, _token));
            Assert.Contains(_mark + "  2|   night", DeckLog(s));

            // The new entry is the deck's last; removing it by id takes it out of the deck.
            var deck = (Deck)typeof(InkHandler).GetField("deck", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s.prototype.handler);
            // The deck's inactive entry list is read by reflection to get the id of the entry just
            // added.
            var entries = (List<EntryPoint>)typeof(Deck).GetField("inactiveEntryPoints", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(deck);
            Call(s, "RemEvent", entries.Last().id);
            Assert.DoesNotContain("night", DeckLog(s));
        }

        #endregion
    }
}
