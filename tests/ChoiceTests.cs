/*
 * Plays the choices tour through a Session and checks how each kind of choice is shown and what it
 * changes, using the screen text that Choose, Do and Look return and private fields read by
 * reflection. Tour presses Start, clicks on through the intro with Camp, and opens the fire's
 * choices with Pick, so every test built on it begins at the same view. Camp and Through repeat
 * click-and-wait until a marker label is on screen, and a cap on rounds makes them return even
 * when it never appears. Var reads ink globals from the Story kept in the manager's private
 * "story" field.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Swing.ELRIVIO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 4 and 5: the choice kinds and the bound functions, by the fire of the choices tour.</summary>
    public class ChoiceTests
    {
        #region Helpers

        /// <summary>A fresh game played through the intro to the fire.</summary>
        private static Session Tour()
        {
            Session s = Session.Game();
            // Start must be pressed before Camp's clicks can carry the story on to the camp.
            s.Choose("Start");
            Camp(s);
            Pick(s, "Talk with the others");
            return s;
        }

        /// <summary>Clicks on to the camp; returns all that was shown.</summary>
        private static string Camp(Session _s)
        {
            // Seeding screen with the current view lets the loop stop at once when the camp's
            // button is already up; all gathers every screen so that text clicked past can still
            // be searched.
            string screen = _s.host.Look(), all = screen;
            // At most 20 rounds: if the label never comes, the loop ends and the caller's
            // assertions fail on the returned text.
            for (int i = 0; i < 20 && !screen.Contains("Talk with the others"); i++)
            {
                // The inner assignment updates screen for the loop test and appends the same text
                // to all in one step.
                all += screen = _s.Do("click", "wait 2");
            }
            return all;
        }

        /// <summary>Presses the button, then lets a long text finish so that its choices are shown.</summary>
        private static string Pick(Session _s, string _label)
        {
            _s.Choose(_label);
            // The two-second wait lets a long text finish, so the returned screen also shows the
            // choices that follow it.
            return _s.Do("wait 2");
        }

        /// <summary>Takes the choice, then clicks until the fire's choices are back; returns all that was shown.</summary>
        private static string Through(Session _s, string _label)
        {
            // Pick's screen starts the collection, so the text shown right after the choice is
            // kept too.
            string screen = Pick(_s, _label), all = screen;
            // Stops once the fire's "Back to the caravan" button is listed again, after at most 30
            // rounds.
            for (int i = 0; i < 30 && !screen.Contains("button: Back to the caravan"); i++)
            {
                all += screen = _s.Do("click", "wait 2");
            }
            return all;
        }

        private static T Field<T>(object _target, string _name)
        {
            // Only non-public instance fields are looked up, so the name must match such a field
            // exactly; any other name gives no FieldInfo and the call throws.
            return (T)_target.GetType().GetField(_name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_target);
        }

        private static object Var(Session _s, string _name)
        {
            // Goes through the VariablesState indexer, so the value comes back as int, float,
            // string, bool or Path, or null for a global that is not there.
            return Field<Ink.Runtime.Story>(_s.game.manager, "story").variablesState[_name];
        }

        /// <summary>The labels of the insert's item buttons, shown after the item choice's own button.</summary>
        private static string[] Items(string _screen, string _choice)
        {
            // Skips to the first line holding the choice's label, then keeps only the following
            // lines that start with "(" and takes each one's text after the first ": ". The scroll
            // arrows "<" and ">" and the Owl button are dropped, so only item names are left.
            return _screen.Split('\n').SkipWhile(l => !l.Contains(_choice)).Skip(1)
                .Where(l => l.StartsWith("(")).Select(l => l.Substring(l.IndexOf(": ") + 2)).Where(l => l != "<" && l != ">" && l != "Owl").ToArray();
        }

        /// <summary>The texts on screen whose word is marked as a link.</summary>
        private static string[] Marked(string _word)
        {
            // Searches every TextWithEvents in the scene; a word counts as a link only when
            // wrapped in exactly this white colour tag.
            return Object.FindObjectsOfType<TextWithEvents>().Select(t => t.text).Where(t => t.Contains("<color=#ffffffff>" + _word + "</color>")).ToArray();
        }

        #endregion

        [Fact]
        public void InlineLinkIsMadeInTheLastParagraphOfItsOwnView()
        {
            Session s = Tour();
            string first = s.host.Look();
            Assert.Contains("button: well", first);
            // Single also asserts that exactly one text on screen carries the marked word.
            Assert.Contains("the old <color=#ffffffff>well</color> by the road.", Marked("well").Single());

            string second = Pick(s, "button: well");
            Assert.Contains("The shaft is dry.", second);
            // Taking the inline choice adds its text to the same view, and the word stays marked
            // in only that one text.
            Assert.Single(Marked("well"));
            // The answer follows the linked paragraph on the next line, so it went into the same
            // view.
            Assert.Contains("the old well by the road.\nThe shaft is dry.", second);
            // Splitting on the sentence gives one more piece than it has occurrences: three
            // pieces, so the sentence shows twice after a second press.
            Assert.Equal(2, Pick(s, "button: well").Split("The shaft is dry.").Length - 1);
        }

        /// <summary>"the" stands alone three times in the fire's text, and inside "others".</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ALinkWrapsOnlyItsWholeWord(bool _grab)
        {
            Session s = Tour();
            TextWithEvents text = s.game.manager.narrativePanel.LastTextInstance;
            // Both paths are checked: the rune panel's grab picto and the choice panel's inline
            // choice mark words the same way.
            if (_grab)
            {
                s.game.manager.runePanel.NewGrabPicto("fire", "the", () => { });
            }
            else
            {
                s.game.manager.choicePanel.NewInlineChoice("the", () => { });
            }
            Assert.StartsWith("The others sit", text.rawText);
            // The match is case-sensitive on the href, so the leading "The" is not counted. A
            // match inside "others" would make the count four.
            Assert.Equal(3, Regex.Matches(text.rawText, "<a href=the>").Count);
        }

        [Fact]
        public void ItemChoiceListsTheMatchesWithAnInappropriateOneAndSetsTheChoiceVariables()
        {
            Session s = Tour();
            // The well choice is taken first, so the item choice is opened from the fire's second
            // view.
            Pick(s, "button: well");
            string insert = s.Choose("Give Ada something to eat");
            string[] items = Items(insert, "Give Ada something to eat");
            Assert.Equal(new[] { "Banana", "Bread" }, items.Where(i => i == "Banana" || i == "Bread").OrderBy(i => i));
            Assert.Equal(3, items.Length);
            // While the insert is open, the other choices of the view are not listed.
            Assert.DoesNotContain("Ask Bob for a story", insert);

            // Closing the insert in this second view fades back this view's choices only.
            Assert.Contains("button: Ask Bob for a story", s.Choose("Give Ada something to eat"));
            // CanvasGroup uses Unity's equality, so a destroyed group compares equal to null here;
            // every kept group must still be alive.
            Assert.All(Field<List<CanvasGroup>>(s.game.manager.choicePanel, "currentChoicesCanvasGroups"), g => Assert.True(g != null));

            // The inappropriate item is whichever entry is neither Banana nor Bread.
            string odd = items.Single(i => i != "Banana" && i != "Bread");
            // The previous press closed the insert, so it is opened again before the odd item is
            // picked.
            s.Choose("Give Ada something to eat");
            string after = Pick(s, "button: " + odd);
            Assert.Contains("You hand Ada the " + odd.ToLower() + ".", after);
            // The ink globals hold the item's name in lower case and its id, which FindById turns
            // back into the same item.
            Assert.Equal(odd.ToLower(), Var(s, "CHOICE_NAME_RAW"));
            Assert.Equal(true, Var(s, "CHOICE_INAPPROPRIATE"));
            Assert.Equal(odd.ToLower(), UniqueObject<DataElement>.FindById<Item>((int)Var(s, "CHOICE_OBJECT")).GetItemAttributeFromPath("name"));
            Assert.Contains("This is not food!", s.Do("click", "wait 2"));
            // The inappropriate gift's follow-up text leaves Consistency at 1.
            Assert.Equal(1f, s.game.manager.storyteller.Consistency);
        }

        /// <summary>Both presses come before the blink ends, quicker than the Player's press, which lets the scene settle.</summary>
        [Fact]
        public void AnItemClickedTwiceDuringItsBlinkIsGivenOnce()
        {
            Session s = Tour();
            s.Choose("Give Ada something to eat");
            Button bread = s.game.manager.choicePanel.GetComponentsInChildren<ObjectButton>().First(b => b.name == "Bread").button;
            Debug.lines.Clear();
            bread.Press();
            bread.Press();
            // The presses come one after the other without a wait, and the gift's text must show
            // only once.
            Assert.Single(Regex.Matches(s.Do("wait 2", "click", "wait 2"), "You hand Ada the bread."));
            Assert.DoesNotContain(Debug.lines, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void ItemChoiceFromAnotherInventoryScrollsWithItsArrows()
        {
            Session s = Tour();
            string insert = s.Choose("Rummage in the peddler's pack");
            // Nine items come from the peddler's pack, and no left arrow shows while the list is
            // at its start.
            Assert.Equal(9, Items(insert, "Rummage").Length);
            Assert.DoesNotContain("button: <", insert);
            ScrollRect scroll = s.game.manager.choicePanel.GetComponentInChildren<InventoryInsert>().scroll;

            // One press on the right arrow reaches the end, where the right arrow is hidden.
            Assert.DoesNotContain("button: >", s.Choose("button: >"));
            float right = scroll.horizontalNormalizedPosition;
            Assert.True(right > 0.5f);
            // Going back to the start hides the left arrow, and the scroll position drops below
            // the value read at the right end.
            Assert.DoesNotContain("button: <", s.Choose("button: <"));
            Assert.True(scroll.horizontalNormalizedPosition < right);

            Assert.Contains("You find a lamp in the pack", Pick(s, "button: Lamp"));
            // An item from this list is not marked inappropriate.
            Assert.Equal(false, Var(s, "CHOICE_INAPPROPRIATE"));
        }

        [Fact]
        public void CompanionChoiceShowsItsTextAndItsStoryChangesTheCaravanSpeed()
        {
            Session s = Tour();
            // The raw COMPANION marker never reaches the screen; only the choice's visible text
            // does.
            Assert.DoesNotContain("COMPANION", s.host.Look());
            Assert.Contains("Ada:\nThe wheels will run smoother now.", Through(s, "Ask Ada to grease the wheels"));
            // The companion's story leaves the trailer's private speed modifier at 1.3125.
            Assert.Equal(1.3125f, Field<float>(s.game.manager.map.trailer, "caravanSpeedModifier"));
        }

        [Fact]
        public void FallbackIsTakenByItselfWhenNoOtherChoiceShows()
        {
            Session s = Tour();
            string sniff = Pick(s, "Let the cat sniff the bags");
            Assert.Contains("Ada's cat sniffs at your bags.", sniff);
            // When a choice is offered but none of its options can show, the fallback runs by
            // itself: no button appears, and neither does its FALLBACK marker.
            Assert.DoesNotContain("Offer it a mouse", sniff);
            Assert.DoesNotContain("FALLBACK", sniff);
            Assert.Contains("The cat finds nothing it likes and walks off.", s.Do("click", "wait 2"));
        }

        [Fact]
        public void ConditionalChoicesShowByTheCountOfTheChoicesShownBeforeThem()
        {
            Session s = Tour();
            string dark = Pick(s, "Ask for a light");
            // Before the supplies are counted, only the no-light answer is offered.
            Assert.Contains("button: Tell him you have no light", dark);
            Assert.DoesNotContain("Keep your light", dark);
            Assert.DoesNotContain("Lend him", dark);
            Assert.Contains("He burns an old rune to read by.", Pick(s, "Tell him you have no light"));
            // Burning a rune in that answer leaves 11 runes.
            Assert.Equal(11, s.game.manager.storyteller.RunesLeft);

            // Counting the supplies changes what shows before Ask for a light, so its conditional
            // choices now differ.
            Through(s, "Count the supplies");
            string lit = Pick(s, "Ask for a light");
            Assert.Contains("button: Lend him something bright", lit);
            Assert.Contains("button: Keep your light for yourself", lit);
            Assert.DoesNotContain("no light", lit);
        }

        [Fact]
        public void RuneChoiceShowsTheOwlWhoseToggleOpensAndClosesTheFakeRunePanel()
        {
            Session s = Tour();
            FakeRunePanel owl = s.game.manager.fakeRunePanel;
            // The OWL marker of the rune choice is not shown as text, and the owl button is usable
            // with its image fully white.
            Assert.DoesNotContain("OWL", s.host.Look());
            Assert.True(owl.owlButton.interactable);
            Assert.Equal(Color.white, owl.owlImage.color);

            // Pressed directly: the Player lists the owl only while the panel shows.
            Assert.True(owl.owlButton.Press());
            // Each wait lets the panel's fade finish before its alpha is read.
            s.Do("wait 1");
            Assert.Equal(1f, owl.canvasGroup.alpha);
            Assert.True(owl.canvasGroup.blocksRaycasts);
            Assert.True(owl.owlButton.Press());
            s.Do("wait 1");
            Assert.Equal(0f, owl.canvasGroup.alpha);

            // Leaving the fire turns the owl off: the button becomes unusable and its image is
            // cleared.
            Pick(s, "Back to the caravan");
            Assert.False(owl.owlButton.interactable);
            Assert.Equal(Color.clear, owl.owlImage.color);
        }

        [Fact]
        public void ChoiceCharactersAreKeptForNochoiceUntilTheNextChoices()
        {
            Session s = Tour();
            CharacterAliases aliases = Field<CharacterAliases>(s.game.manager, "characterAliases");
            Character bob = aliases.GetCharacter("bob"), ada = aliases.GetCharacter("ada");
            // Both speakers of the fire's choices are recorded, in the order bob, then ada.
            Assert.Equal(new[] { bob, ada }, aliases.ChoiceSpeakers);

            string told = Through(s, "Ask Bob for a story");
            Assert.Contains("Ada:\nLet someone else tell it, Bob.", told);
            Assert.Contains("Bob:\nFine. Once, the caravan drove all night", told);
            // Bob's story uses nochoice requests, and the recorded choice speakers are still the
            // same afterwards.
            Assert.Equal(new[] { bob, ada }, aliases.ChoiceSpeakers);
            Assert.Equal(9.5f, s.game.manager.storyteller.TimeOfDay);
        }

        [Fact]
        public void SuppliesRunEachBoundFunctionAsAnExternalAndAsADollarLine()
        {
            Session s = Tour();
            string all = Through(s, "Count the supplies");
            // Every dollar line was run and removed, so no "$" reaches the screen.
            Assert.DoesNotContain("$", all);
            foreach (string line in new[]
            {
                "A new lamp costs 10.5.", "The second one is a dented lamp worth 5.5; the spare rope is frayed: yes.",
                "You have 1 axe (true) and 1 banana.", "The lamp is yours (true); the peddler takes his bread back (true).",
                "The wooden tool is the axe; 3 things are tools or food, 2 of them food.",
                "The costly metal thing is the lamp; 1 tool is not food.", "Peddler:\nI carry 1 lamp, the hermit 1 cat.",
                "The dice say true; 2.7 floors to 2 and -2.5 to -3.", "Bob hums a song from his village.",
                "Once, a river ran backwards for a whole day.\nAda:\nThe stars over the dunes are older than the road.",
                "A fox once stole our kettle.", "An owl reads the runes better than any of us.", "The fire burns low: every tale is told."
            })
            {
                Assert.Contains(line, all);
            }
            // Either of two branches may come up, so the test accepts either.
            Assert.True(all.Contains("Wolves howl") || all.Contains("A peddler waves"));
            // The peddler's line names the hermit, yet no character alias is made for the hermit.
            Assert.Null(Field<CharacterAliases>(s.game.manager, "characterAliases").GetCharacter("hermit"));
        }

        [Fact]
        public void InitializationCallbackGivesTheIdsAndItsObserversFollowTheStoryVariables()
        {
            Session s = Tour();
            GameManager m = s.game.manager;
            // The story globals hold the ids of the game's inventory, companions and decks, as
            // given by the initialization callback.
            Assert.Equal(Field<EnumerableDatabase>(m, "inventory").id, Var(s, "INVENTORY"));
            Assert.Equal(Field<EnumerableDatabase>(m, "companions").id, Var(s, "COMPANIONS"));
            Assert.Equal((m.storyteller.Encounters.id, m.storyteller.Interludes.id), (Var(s, "ENCOUNTERS_DECK"), Var(s, "INTERLUDES_DECK")));
            Assert.Equal("oasis", UniqueObject<Deck>.FindById((int)Var(s, "oasis")).Name());

            Ink.Runtime.VariablesState vars = Field<Ink.Runtime.Story>(m, "story").variablesState;
            foreach ((string name, object value) in new (string, object)[] { ("TIME_HOUR", 13.5f), ("RUNES_LEFT", 5), ("RUNES_GOOD", 2), ("RUNES_BAD", 1), ("G_CARAVAN_SPEED", -4f), ("G_CONSISTENCY", -3f) })
            {
                // The indexer keeps an int as an ink int and a float as an ink float, so observers
                // get the matching type.
                vars[name] = value;
            }
            // Each observer copies its global into the storyteller: hour 13.5, runes 5, 2 and 1,
            // and consistency -3.
            Assert.Equal((13.5f, 5, 2, 1, -3f), (m.storyteller.TimeOfDay, m.storyteller.RunesLeft, m.storyteller.RunesGood, m.storyteller.RunesBad, m.storyteller.Consistency));
            // An hour of 13.5 is shown as "1 PM".
            Assert.Equal("1 PM", m.mapPanel.timeOfDay.text);
            // A caravan speed global of -4 gives a trailer modifier of 0.5.
            Assert.Equal(0.5f, Field<float>(m.map.trailer, "caravanSpeedModifier"));
            Assert.Equal(-3f, m.capsule.consistency);
        }

        [Fact]
        public void ChoicesQueuedWhileThePanelIsDisabledGoWithTheirView()
        {
            Session s = Session.Game();
            s.Choose("Start");
            // As the map's and the deal's choices are queued, before any choice was ever shown.
            ChoicePanel panel = s.game.manager.choicePanel;
            // The panel is disabled, a choice is queued, the queue is told that all text is shown,
            // and then the panel is enabled again.
            panel.Disable();
            panel.NewRegularChoice("REACH", () => { });
            panel.OnDisplayedAllText();
            panel.Enable();
            string camp = Camp(s);
            Assert.Contains("button: Look around", camp);
            // The queued REACH choice went with the view it was queued for, and it does not show
            // up among the camp's choices.
            Assert.DoesNotContain("REACH", camp);
        }
    }
}
