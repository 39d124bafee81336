/*
 * Checks the game's data rules with only a few fixtures: queries over a three-item inventory,
 * attribute paths, character requests parsed against a two-character pool, deck draws, and how
 * choice texts are sorted into kinds. Items builds a new inventory from the shared library on each
 * call, so changes made by one test stay out of the others. Private InkBridge functions are
 * reached through Bridge by reflection. Only the draw-event test starts a game Session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ink.Runtime;
using Player;
using Swing.ELRIVIO;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The rules under jobs 4 and 5: queries, attribute paths, character requests, deck draws, choice parsing.</summary>
    public class DataRuleTests
    {
        #region Helpers

        /// <summary>
        /// Built once and shared by every test in the class, since Items instantiates its templates
        /// from it.
        /// </summary>
        private static readonly ReferenceLibrary library = Library();

        private static ReferenceLibrary Library()
        {
            ReferenceLibrary l = ScriptableObject.CreateInstance<ReferenceLibrary>();
            l.itemAttributeSet = GameScene.ItemAttributeSet();
            return l;
        }

        /// <summary>axe {price 5, wooden, metallic}, banana {price 2, edible 10}, rope {price 3}.</summary>
        private static EnumerableDatabase Items()
        {
            var inventory = new EnumerableDatabase("inventory");
            inventory.AddInstance(library.InstantiateTemplate(GameScene.Item("axe", 5, t => { t.wooden = new boolValue(true); t.metallic = new boolValue(true); })));
            inventory.AddInstance(library.InstantiateTemplate(GameScene.Item("banana", 2, t => t.edible = new floatValue(10))));
            inventory.AddInstance(library.InstantiateTemplate(GameScene.Item("rope", 3)));
            return inventory;
        }

        private static Item Find(EnumerableDatabase _inventory, string _name)
        {
            return (Item)_inventory.GetData(_inventory.GetInstanceId("itm_" + _name));
        }

        private static string Names(IEnumerable<AttributeDatabase> _items)
        {
            // Names are sorted and joined with commas, so the expected strings are alphabetical
            // whatever order a query returns; an empty list gives "".
            return string.Join(",", _items.Select(i => (string)i.GetValueFromPath("attributes.name")).OrderBy(n => n));
        }

        private static object Bridge(string _function, params object[] _args)
        {
            // Calls a private static InkBridge function by name, so the argument count and types
            // must match it exactly.
            return typeof(InkBridge).GetMethod(_function, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, _args);
        }

        private static Quest Q(string _name)
        {
            return new Quest(new Path(_name), 1f);
        }

        private static string Draws(Deck _deck, int _count)
        {
            // Draws the given number of times, writing "-" for a draw that gives no quest and
            // ignoring the entry point.
            return string.Join(",", Enumerable.Range(0, _count).Select(i => _deck.DrawQuest(out _)?.Name() ?? "-"));
        }

        #endregion

        #region Queries

        [Theory]
        [InlineData("price>2.5&wooden", "axe")]
        [InlineData("price>=3", "axe,rope")]
        [InlineData("price<=3", "banana,rope")]
        [InlineData("price<3", "banana")]
        [InlineData("price=5", "axe")]
        [InlineData("price!=5", "banana,rope")]
        [InlineData("wooden", "axe")]
        [InlineData("wooden=1", "axe")]
        [InlineData("wooden=", "axe")]
        [InlineData("name=rope", "rope")]
        [InlineData("all", "axe,banana,rope")]
        [InlineData("wooden=0", "banana,rope")]
        [InlineData("rusty=NULL", "axe,banana,rope")]
        [InlineData("rusty", "")]
        [InlineData("id={rope}&price>2", "rope")]
        [InlineData("request={costly}&wooden", "axe")]
        [InlineData("price>9&inappropriate=1", "")]
        public void QueryRequestsKeepTheItemsThatMatchEveryClause(string _request, string _expected)
        {
            EnumerableDatabase inventory = Items();
            // The costly query is made first so that its id can be placed into a request clause.
            int costly = Queries.NewQuery(inventory, "price>2.5", out _);
            // Ids are known only at run time, so the placeholders are filled in here.
            string request = _request.Replace("{rope}", Find(inventory, "rope").id.ToString()).Replace("{costly}", costly.ToString());
            int id = Queries.NewQuery_Advanced(inventory, request, out List<AttributeDatabase> results, out List<AttributeDatabase> inappropriate);
            Assert.Equal(_expected, Names(results));
            // The count stored under the returned id equals the result count.
            Assert.Equal(results.Count, Queries.GetQueryCount(id));
            // Even with inappropriate=1, no inappropriate list is made when nothing matches.
            Assert.Null(inappropriate);
        }

        [Fact]
        public void QueriesReadDecimalsTheSameUnderACommaDecimalCulture()
        {
            // Under de-DE a comma is the decimal mark, yet "2.5" in a query still means two and a
            // half.
            Session.UnderCulture("de-DE", () =>
            {
                Queries.NewQuery_Advanced(Items(), "price>2.5&wooden", out List<AttributeDatabase> results, out _);
                Assert.Equal("axe", Names(results));
            });
        }

        [Fact]
        public void ARemovedItemLeavesTheCountsAndIdsByName()
        {
            EnumerableDatabase inventory = Items();
            // Removal returns true, and afterwards both the count and the id looked up by name are
            // 0.
            Assert.True(inventory.RemoveInstance(Find(inventory, "rope")));
            Assert.Equal(0, inventory.GetInstanceCount("itm_rope"));
            Assert.Equal(0, inventory.GetInstanceId("itm_rope"));
        }

        [Fact]
        public void InappropriateItemsAreAddedFromTheOthersAsFarAsThereAreAny()
        {
            EnumerableDatabase inventory = Items();
            // Only the banana is edible, and inappropriate=1 adds one of the other two items, so
            // two results come back, one of them odd.
            Queries.NewQuery_Advanced(inventory, "edible>0&inappropriate=1", out List<AttributeDatabase> one, out List<AttributeDatabase> odd);
            Assert.Equal(2, one.Count);
            Assert.Single(odd);
            Assert.Equal("banana", Names(one.Except(odd)));
            // Asking for five inappropriate items adds only as many as there are, the axe and the
            // rope.
            Queries.NewQuery_Advanced(inventory, "edible>0&inappropriate=5", out List<AttributeDatabase> all, out odd);
            Assert.Equal("axe,banana,rope", Names(all));
            Assert.Equal("axe,rope", Names(odd));
        }

        #endregion

        #region Attribute paths

        [Fact]
        public void AttributePathsGetSetAndAddValues()
        {
            Item axe = Find(Items(), "axe");
            Assert.Equal("axe", AttributeDatabase.GetAttributeValueFromPath(axe.id, "name"));
            // Price reads as the float 5, and edible, which the axe never set, reads as 0. Rusty
            // reads as null, and an unknown id gives the string "ERROR_NOT_FOUND".
            Assert.Equal(5f, AttributeDatabase.GetAttributeValueFromPath(axe.id, "price"));
            Assert.Equal(0f, AttributeDatabase.GetAttributeValueFromPath(axe.id, "edible"));
            Assert.Null(AttributeDatabase.GetAttributeValueFromPath(axe.id, "rusty"));
            Assert.Equal("ERROR_NOT_FOUND", AttributeDatabase.GetAttributeValueFromPath(-1, "price"));

            AttributeDatabase.SetAttributeValueFromPath(axe.id, "wooden", 0);
            Assert.Equal(false, AttributeDatabase.GetAttributeValueFromPath(axe.id, "wooden"));
            // Setting rusty or adding to an unknown path changes nothing and returns
            // "ERROR_NOT_FOUND".
            Assert.Equal("ERROR_NOT_FOUND", AttributeDatabase.SetAttributeValueFromPath(axe.id, "rusty", 1));
            Assert.Equal("ERROR_NOT_FOUND", AttributeDatabase.AddAttributeValueFromPath(axe.id, "bag.coins", 1));

            // An unset special value reads as false. After two sets, the last one, 3, is kept.
            Assert.Equal(false, Bridge("ink_GetSpecialValue", axe.id, "rusty"));
            Bridge("ink_SetSpecialValue", axe.id, "rusty", 2);
            Bridge("ink_SetSpecialValue", axe.id, "rusty", 3);
            Assert.Equal(3, Bridge("ink_GetSpecialValue", axe.id, "rusty"));
            Assert.Null(axe.GetValueFromPath("attributes"));
        }

        [Theory]
        [InlineData("price", 2, 7f)]
        [InlineData("price", 0.5f, 5.5f)]
        [InlineData("price", "2", 5f)]
        [InlineData("art_material", 2, 5)]
        [InlineData("art_material", 0.5f, 3)]
        [InlineData("wooden", 1, true)]
        public void IncrementAddsByTheTypeOfTheAttribute(string _path, object _by, object _expected)
        {
            Item axe = Find(Items(), "axe");
            // art_material is set before each row so that the int cases start from 3.
            Bridge("ink_SetValue", axe.id, "art_material", 3);
            Bridge("ink_IncrementValue", axe.id, _path, _by);
            Assert.Equal(_expected, Bridge("ink_GetValue", axe.id, _path));
        }

        #endregion

        #region Character requests

        [Theory]
        [InlineData("bob", "bob")]
        [InlineData("stranger", null)]
        [InlineData("=not bob", "ada")]
        [InlineData("pal=not bob", "ada")]
        [InlineData("=notlast 1", "bob")]
        [InlineData("=nochoice 1", "ada")]
        [InlineData("=nochoice 2", null)]
        [InlineData("=friendly,not ada", "bob")]
        [InlineData("=nochoice 2,?", "any")]
        public void CharacterRequestsPickFromThePoolWhatTheConstraintsLeave(string _request, string _expected)
        {
            // The character set has a single attribute, "label".
            AttributeSet set = GameScene.AttributeSetOf("characters", new[] { "label" }, new string[0], new string[0], new string[0]);
            var aliases = new CharacterAliases();
            var pool = new EnumerableDatabase("companions");
            foreach (string name in new[] { "bob", "ada" })
            {
                // Each character gets its own empty inventory and is registered under its alias,
                // as a dialog speaker and as a choice speaker, bob first.
                var c = new Character("chr_" + name, new AttributeTable("attributes", set), new EnumerableDatabase("inventory"), ScriptableObject.CreateInstance<CharacterTemplate>(), false);
                pool.AddInstance(c);
                aliases.AddCharacter(name, c, false);
                aliases.RegisterCharacterDialog(c);
                aliases.RegisterCharacterChoice(c);
            }

            Assert.True(InkParser.ParseAndExtractCharacter("<" + _request + ">Hello", aliases, pool, out Character speaker));
            // The speaker is mapped back to its alias so that rows can name it.
            string alias = speaker == null ? null : speaker == aliases.GetCharacter("bob") ? "bob" : "ada";
            Assert.Equal(_expected, _expected == "any" && speaker != null ? "any" : alias);
            if (_request.StartsWith("pal"))
            {
                // A name before "=" also binds that alias to the character picked.
                Assert.Same(speaker, aliases.GetCharacter("pal"));
            }
        }

        #endregion

        #region Decks

        [Fact]
        public void TicketsComeBeforeTokensByPriorityAndOneTimeTicketsLeave()
        {
            var deck = new WeightedDeck("deck");
            deck.AddNewToken(Q("token"), 1, -1, -1);
            deck.AddNewTicket(Q("low"), 1, 0, 0, true);
            deck.AddNewTicket(Q("high"), 5, 0, 0, true);
            // Tickets come before the token, the one with priority 5 first. One-time tickets are
            // gone after their draw, so only the token is left.
            Assert.Equal("high,low,token,token", Draws(deck, 4));
        }

        [Fact]
        public void ADrawnEntryWaitsOutItsCooldownAndAnObsoleteOneLeaves()
        {
            var deck = new WeightedDeck("deck");
            deck.AddNewTicket(Q("rested"), 10, 2, 2);
            deck.AddNewTicket(Q("filler"), 1, 0, 0);
            deck.AddNewTicket(Q("stale"), 0, 0, 0, false, 2, 2);
            Assert.Contains("stale", deck.GetLog());
            // Filler comes first, then the two alternate: rested is drawn only every other time
            // despite its higher priority. Stale is in the log before the draws and gone after
            // four.
            Assert.Equal("filler,rested,filler,rested", Draws(deck, 4));
            Assert.DoesNotContain("stale", deck.GetLog());
        }

        [Fact]
        public void WeightsSetTheOddsAndEmptyOrWeightlessEntriesAreNeverDrawn()
        {
            var deck = new WeightedDeck("deck");
            deck.AddNewToken(Q("never"), 0, -1, -1);
            deck.AddNewToken(Q("often"), 3, -1, -1);
            deck.AddNewToken(Q("seldom"), 1, -1, -1);
            // The entry point leads to an empty deck, so despite its weight it is never drawn.
            deck.AddEntryPoint(new Token(new WeightedDeck("empty"), 0, 50, -1, -1));
            var counts = Draws(deck, 400).Split(',').GroupBy(n => n).ToDictionary(g => g.Key, g => g.Count());
            Assert.Equal(new[] { "often", "seldom" }, counts.Keys.OrderBy(k => k));
            // With weights 3 and 1, "often" should take about 300 of 400 draws, and 250 to 350
            // allows for chance.
            Assert.InRange(counts["often"], 250, 350);
        }

        [Theory]
        [InlineData(true, "zero")]
        [InlineData(false, "-")]
        public void AShuffledDeckDrawsItsFrontTokenWhateverItsWeight(bool _shuffled, string _expected)
        {
            // A shuffled deck draws its one zero-weight token, while a weighted deck gives
            // nothing.
            Deck deck = _shuffled ? new ShuffledDeck("deck") : new WeightedDeck("deck");
            deck.AddNewToken(Q("zero"), 0, -1, -1);
            Assert.Equal(_expected, Draws(deck, 1));
        }

        [Fact]
        public void ADrawnEntryPointWithoutAQuestGivesNoEventAndNoDuration()
        {
            // A game is started first for the bridge's draw function, and an entry point with no
            // container gives null.
            Session.Game().Choose("Start");
            var deck = new WeightedDeck("deck");
            deck.AddEntryPoint(new Token(null, 0, 1, -1, -1));
            Assert.Null(Bridge("ink_DrawEvent", deck.id));
        }

        [Fact]
        public void RandomWithoutArgumentsGivesANewValueEachCall()
        {
            Toolkit.InitXXHash(7);
            // The cast passes the empty array as the single argument instead of letting it become
            // the argument list.
            Assert.NotEqual(Bridge("ink_RandomHash", (object)new object[0]), Bridge("ink_RandomHash", (object)new object[0]));
        }

        [Fact]
        public void ReferenceListSetAgainUnderItsNameIsRefilledBeforeTheFindersAreBuilt()
        {
            ReferenceLibrary l = Library();
            Background a = ScriptableObject.CreateInstance<Background>(), b = ScriptableObject.CreateInstance<Background>();
            (a.name, b.name) = ("Oasis", "Ruins");
            l.SetReferenceList("decks", new[] { a }, o => o.name);
            // The second call under "decks" replaces the first list, and the key is kept in lower
            // case.
            l.SetReferenceList("decks", new[] { b }, o => o.name);
            l.BuildFinders();
            Assert.Equal("ruins", l.GetReferenceList("decks").Single().key);
        }

        [Fact]
        public void DrawsGoDownSubDecksAndGiveTheInnermostEntryPoint()
        {
            var root = new WeightedDeck("root");
            var sub = new ShuffledDeck("sub");
            root.AddEntryPoint(new Token(sub, 0, 1, -1, -1));
            sub.AddNewTicket(Q("deep"), 1, 0, 0, true);
            // The draw goes through the token into the sub deck, and the entry it reports belongs
            // to the sub deck.
            Assert.Equal("deep", root.DrawQuest(out EntryPoint entry).Name());
            Assert.Same(sub, entry.Container);
            // The sub deck's only ticket was one-time, so a second draw gives no quest and no
            // entry.
            Assert.Null(root.DrawQuest(out entry));
            Assert.Null(entry);
        }

        #endregion

        #region Choice parsing

        /// <summary>The choice as RefreshChoices sorts it, checking the kinds in its order.</summary>
        private static string Kind(string _text)
        {
            // The constructor is non-public, so the Choice is made by reflection from the text and
            // index 0.
            var c = (Choice)Activator.CreateInstance(typeof(Choice), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { _text, 0 }, null);
            // The character tag is removed before any check, as the "<bob>" rows show.
            c.text = InkParser.RemoveCharacterTag(c.text);
            // The checks run in this order, and the first that matches decides the kind.
            if (InkParser.ParseInlineChoice(c, out string visible)) return "inline " + visible;
            if (InkParser.ParseItemChoice(c, out visible, out string request, out int from)) return "item " + request + " " + from + " [" + visible + "]";
            if (InkParser.ParseCompanionChoice(c, out visible, out request, out from)) return "companion " + request + " [" + visible + "]";
            if (InkParser.ParseRuneChoice(c, out string rune, out string word)) return "rune " + rune + " " + (word ?? "-");
            if (InkParser.ParseFallbackChoice(c, out visible)) return "fallback [" + visible + "]";
            if (InkParser.ParseChoiceDependentChoice(c, out visible, out int min, out int max)) return "conditional " + min + " " + max + " [" + visible + "]";
            return "regular [" + c.text + "]";
        }

        [Theory]
        [InlineData("@door", "inline door")]
        [InlineData("<bob>@door", "inline door")]
        [InlineData("Give OBJ:sword,FROM 2: now", "item sword 2 [Give  now]")]
        [InlineData("<ada>Feed OBJ:edible>0&inappropriate=1:", "item edible>0&inappropriate=1 -1 [Feed ]")]
        [InlineData("OBJ:a,b:", "item b -1 []")]
        [InlineData("COMPANION:ada:Ask", "companion ada [Ask]")]
        [InlineData("OWL DROP fire", "rune fire -")]
        [InlineData("OWL GRAB fire=flame", "rune fire flame")]
        [InlineData("OWL hoot", "rune  -")]
        [InlineData("FALLBACK", "fallback []")]
        [InlineData("  FALLBACK later", "fallback [ later]")]
        [InlineData("CONDITIONAL:MIN=1,MAX=3:Go", "conditional 1 3 [Go]")]
        [InlineData("CONDITIONAL::Go", "conditional 0 1000 [Go]")]
        [InlineData("<bob>Leave", "regular [Leave]")]
        public void ChoiceTextsAreSortedIntoTheirKinds(string _text, string _expected)
        {
            Assert.Equal(_expected, Kind(_text));
        }

        [Theory]
        [InlineData("Give OBJ:sword")]
        [InlineData("Give OBJ:FROM x:")]
        [InlineData("OWL GRAB fire")]
        [InlineData("CONDITIONAL:MIN=x:Go")]
        public void MalformedChoicesThrowWithTheirText(string _text)
        {
            // An item tag with no closing colon, a FROM that is not a number, a GRAB with no "=",
            // or a MIN that is not a number must throw, and the message must contain the whole
            // choice text.
            Assert.Contains(_text, Assert.ThrowsAny<Exception>(() => Kind(_text)).Message);
        }

        #endregion
    }
}
