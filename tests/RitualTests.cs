/*
 * Drives the rune ritual from the camp through a Session and checks the text the game prints after
 * each command. The first test reads the runes after sleeping on it, counts the runes that fall
 * and checks that the camp comes back. The theory pins the rune spawn point with no spread, so a
 * single rune lands in a chosen zone. Both tests reach the camp through TradeTests.Camp.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Job 8: the rune ritual in the capsule, from the camp.</summary>
    public class RitualTests
    {
        [Fact]
        public void TwoDayRitualDropsTwoRunesAndCountsThem()
        {
            Session s = TradeTests.Camp();
            s.Choose("Read the runes");
            s.Choose("Sleep on it first");
            // G_CONSISTENCY is 2 from the intro and 1 more now; the needle turns 10 degrees a point.
            Assert.Contains("[capsule] needle -30 deg, 12 rune lights", s.Choose("Read them now"));

            s.Do("click");
            // Waiting 12 seconds lets the clicked runes fall and the ritual end.
            string end = s.Do("wait 12");
            Assert.Contains("Many runes have spoken at once.", end);
            Match counts = Regex.Match(end, @"Good runes: (\d+)\. Bad runes: (\d+)\.");
            // Which zone each rune lands in is not fixed here, so only the total of good and bad
            // runes, two, is checked.
            Assert.Equal(2, int.Parse(counts.Groups[1].Value) + int.Parse(counts.Groups[2].Value));
            // Two runes dropped take the lights from the 12 shown above to 10.
            Assert.Contains("10 rune lights, runes: " + counts.Groups[1].Value + " good, " + counts.Groups[2].Value + " bad, 0 blank", end);

            string camp = s.Do("click");
            Assert.Contains("button: Read the runes", camp);
            Assert.DoesNotContain("[capsule]", camp);
        }

        /// <summary>The spawn point is set over the good zone, the bad zone, or neither.</summary>
        [Theory]
        [InlineData(-1.25f, "a good omen", 1, 0)]
        [InlineData(1.25f, "a bad omen", 0, 1)]
        [InlineData(5f, "rolls away", 0, 0)]
        public void RuneOutcomeFollowsTheZoneItLandsIn(float _x, string _omen, int _good, int _bad)
        {
            Session s = TradeTests.Camp();
            // With zero spread the rune falls from the spawn point itself, so the x offset alone
            // picks the zone; at x 5 the rune lands in neither zone and counts as neither.
            s.game.capsule.spawnSpread = 0f;
            s.game.capsule.runeSpawnPoint.transform.localPosition = new Vector3(_x, 4f, 0f);
            s.Choose("Read the runes");
            s.Choose("Read them now");
            s.Do("click");
            string end = s.Do("wait 12");

            Assert.Contains(_omen, end);
            Assert.Contains("Good runes: " + _good + ". Bad runes: " + _bad + ".", end);
            Assert.Contains("11 rune lights, runes: " + _good + " good, " + _bad + " bad, 0 blank", end);
        }
    }
}
