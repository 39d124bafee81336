using System.Collections;
using System.Linq;
using System.Reflection;
using Swing.ELRIVIO;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Job 7: the merchant's deal on the dealboard, from the camp.</summary>
    public class TradeTests
    {
        #region Helpers

        /// <summary>A fresh game, played through the intro to the camp.</summary>
        internal static Session Camp()
        {
            Session s = Session.Game();
            s.Choose("Start");
            for (int i = 0; i < 20 && !s.host.Look().Contains("Trade with the merchant"); i++)
            {
                s.Do("click");
            }
            return s;
        }

        /// <summary>Goes to the merchant and on to the dealboard.</summary>
        private static string Board(Session _s)
        {
            _s.Choose("Trade with the merchant");
            return _s.Do("click");
        }

        private static string[] Lines(string _screen)
        {
            return _screen.Split('\n').Select(l => l.Trim()).ToArray();
        }

        private static string Inventory(Session _s, string _alias = null)
        {
            object manager = _s.game.manager;
            FieldInfo field = typeof(GameManager).GetField(_alias == null ? "inventory" : "characterAliases", BindingFlags.Instance | BindingFlags.NonPublic);
            EnumerableDatabase inventory = _alias == null ? (EnumerableDatabase)field.GetValue(manager) : ((CharacterAliases)field.GetValue(manager)).GetCharacter(_alias).GetInventory();
            return string.Join(",", inventory.GetContent().Select(e => (string)((Item)e).GetItemAttributeFromPath("name")).OrderBy(n => n));
        }

        #endregion

        [Fact]
        public void ValidatedDealMovesTheItemsBothWaysAndTakesSuccess()
        {
            Session s = Camp();
            Board(s);
            // SUCCESS and FAIL are taken through the board, never queued as choice buttons.
            var queued = (ICollection)typeof(ChoicePanel).GetField("choiceCreations", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s.game.manager.choicePanel);
            Assert.Empty(queued);

            s.Do("press 2", "press 5");
            string after = s.Choose("Deal");

            Assert.Equal("axe,bread,bread,rope", Inventory(s));
            Assert.Equal("axe,banana,bread,cat,lamp,lamp,rope", Inventory(s, "merchant"));
            Assert.Contains("A pleasure doing business.", after);
            Assert.Contains("button: Trade with the merchant", after);
        }

        [Fact]
        public void ACellOfABoardHiddenAndShownAgainIsSelectedByOneClick()
        {
            Session s = Camp();
            Board(s);
            Dealboard board = Object.FindObjectsOfType<Dealboard>().Single();
            board.gameObject.SetActive(false);
            board.gameObject.SetActive(true);
            Assert.Contains("(2) button: Banana 3 [selected]", s.Do("press 2"));
        }

        [Fact]
        public void LeavingTakesFailKeepsTheInventoriesAndGivesTheCampBack()
        {
            Session s = Camp();
            Board(s);
            s.Do("press 2", "press 5");
            string after = s.Choose("Leave");

            Assert.Contains("Another time, then.", after);
            Assert.Contains("button: Trade with the merchant", after);
            Assert.Equal("axe,banana,bread,rope", Inventory(s));
            Assert.Equal("axe,bread,bread,cat,lamp,lamp,rope", Inventory(s, "merchant"));
        }

        /// <summary>
        /// The merchant's template buys all at 0.5, then the story's "buys:edible>0,1.5" overrides
        /// that for food; "sells:fauna,-1" takes the cat off his side and his other items keep
        /// their price.
        /// </summary>
        [Fact]
        public void CellValuesFollowTheModifiersInTheirOrder()
        {
            string[] board = Lines(Board(Camp()));
            string[] cells = board.Where(l => l.StartsWith("(") && l.Contains("button: ")).Select(l => l.Substring(l.IndexOf(": ") + 2)).ToArray();

            Assert.Equal(new[] { "Axe 2.5", "Banana 3", "Rope 1.5", "Bread 6", "Bread 4", "Lamp 8", "Bread 4", "Lamp 8", "Rope 3", "Axe 5" }, cells.Take(10));
            Assert.DoesNotContain(board, l => l.Contains("Cat"));
        }

        /// <summary>
        /// Cells 1-4 are mine (axe 2.5, banana 3, rope 1.5, bread 6), 5-10 his (bread 4, lamp 8,
        /// ...). The merchant gives 2 on the first visit and asks 3 on later ones; maxBuy and
        /// maxSell are 2; the gauge is half plus one percent per unit of balance.
        /// </summary>
        [Theory]
        [InlineData(1, "", "", true, "52%")]
        [InlineData(1, "6", "6", false, "44%")]
        [InlineData(1, "1 2 4", "2 4", true, "61%")]
        [InlineData(1, "5 6 7", "6 7", false, "40%")]
        [InlineData(2, "", "", false, "47%")]
        [InlineData(2, "2", "2", true, "50%")]
        public void BalanceAndGaugeFollowTheLimitsAndTheMoneyOwedOrExpected(int _visit, string _presses, string _selected, bool _deal, string _gauge)
        {
            Session s = Camp();
            string screen = Board(s);
            if (_visit == 2)
            {
                s.Choose("Leave");
                screen = Board(s);
            }
            foreach (string n in _presses.Split(' ', System.StringSplitOptions.RemoveEmptyEntries))
            {
                screen = s.Do("press " + n);
            }

            string[] lines = Lines(screen);
            string selected = string.Join(" ", lines.Where(l => l.EndsWith("[selected]")).Select(l => l.Substring(1, l.IndexOf(')') - 1)));
            Assert.Equal(_selected, selected);
            Assert.Equal(_deal, lines.Any(l => l.EndsWith("button: Deal")));
            Assert.Contains("[deal] gauge " + _gauge, lines);
        }
    }
}
