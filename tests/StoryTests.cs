/*
 * Plays the opening story with clicks, choices, keys and waits, and checks both the printed screen
 * and the state of the scene, music, characters, debugger and narrative panel. StoryTests starts
 * most cases through Started. InkParserTests instead calls InkParser's static methods directly to
 * check tag parsing and special lines. Session.Game also resets the shared list of character
 * graphics, and one test relies on that.
 */
using System.Collections.Generic;
using System.Linq;
using Swing.ELRIVIO;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 2, 3, 9 and 10: story lines, tags, end and restart, debug keys.</summary>
    public class StoryTests
    {
        /// <summary>
        /// A new game with Start already pressed, so each test begins at the story's first line.
        /// </summary>
        private static Session Started()
        {
            Session s = Session.Game();
            s.Choose("Start");
            return s;
        }

        [Fact]
        public void LinesShowTheirSpeakerPauseOnAChangeOfSpeakerAndHideFunctionLines()
        {
            Session s = Started();
            // Carriage returns are removed so the speaker-then-newline assertions hold whatever
            // line ending is used.
            string screen = s.Do("click").Replace("\r", "");
            Assert.Contains("Bob:\nMorning! The kettle is on.", screen);
            // After one click only Bob's first line is shown; his next line has not appeared yet.
            Assert.DoesNotContain("Did you sleep", screen);
            // Two more clicks bring Ada's line, and the next line is held back after the change of
            // speaker.
            screen = s.Do("click", "click").Replace("\r", "");
            Assert.Contains("Ada:\nNot a wink.", screen);
            Assert.DoesNotContain("Someone was walking", screen);
            // The function line $NewObj is hidden, and its effect shows only as brief messages for
            // the item gained.
            screen = s.Do("click");
            Assert.Contains("The caravan rests by the road.", screen);
            Assert.DoesNotContain("$NewObj", screen);
            Assert.Contains("[briefly] bread", screen);
            Assert.Contains("[briefly] [gui] Gain item", screen);
            // The emote on Ada's line leaves doubt_start as the first animation on track 0.
            CharacterGraphic ada = Object.FindObjectsOfType<CharacterGraphic>().Single(g => g.name.StartsWith("ada"));
            Assert.Equal("doubt_start", ada.skeletonAnimation.AnimationState.tracks[0][0].animationName);
        }

        [Fact]
        public void TagsChangeBackgroundMusicAndCharacters()
        {
            Session s = Started();
            s.ClickUntil("Look around");
            s.Choose("Look around");
            SceneManager scene = s.game.manager.sceneManager;
            // The tags on the chosen branch set the background to Forest; later lines set Bob's
            // smile, start road_theme, and then return the background to Village Square, stop the
            // music and remove every character.
            Assert.Equal("Forest", scene.outsideImage.sprite.name);
            s.ClickUntil("Look at that!");
            CharacterGraphic bob = Object.FindObjectsOfType<CharacterGraphic>().Single(g => g.name.StartsWith("bob"));
            Assert.Equal("smile_start", bob.skeletonAnimation.AnimationState.tracks[0][0].animationName);
            AudioSource music = s.game.manager.musicManager.source;
            Assert.Equal("road_theme", music.clip.name);
            s.ClickUntil("The square is empty again.");
            Assert.Equal("Village Square", scene.outsideImage.sprite.name);
            Assert.False(music.isPlaying);
            Assert.Empty(Object.FindObjectsOfType<CharacterGraphic>());
            Assert.Contains("The caravan rests by the road.", s.host.Look());
        }

        [Fact]
        public void ATrackStartedWithoutFadeAfterAFadeOutPlaysAtFullVolume()
        {
            // The music manager is driven directly, with no story started.
            Session s = Session.Game();
            MusicManager music = s.game.manager.musicManager;
            music.Command(new MusicCommand("road_theme", 0.1f, true));
            music.Command(new MusicCommand(null, 0.1f, false));
            // A track starts, a null target fades it out over 0.1 s, and a new track follows with
            // no fade. After one second the new clip must play at volume 1 rather than at the
            // level the fade-out reached.
            music.Command(new MusicCommand("night_theme", 0f, true));
            s.Do("wait 1");
            Assert.Equal("night_theme", music.source.clip.name);
            Assert.Equal(1f, music.source.volume);
        }

        [Fact]
        public void ACharacterMadeHiddenIsUnseenLaughsWithoutBlinkingSpinsToAnyCaseOfSymbolAndLeavesWithItsScene()
        {
            Session s = Started();
            // Bob's prefab is instantiated outside the story, and the new graphic starts with
            // sprite alpha 0.
            CharacterGraphic bob = Object.Instantiate(s.game.characters["bob"].graphicPrefab).GetComponent<CharacterGraphic>();
            Assert.Equal(0f, bob.GetComponent<SpriteRenderer>().material.color.a);

            bob.ApplyEmote(new Emote(EmoteType.LAUGH, null, null), out _);
            bob.ApplyEmote(new Emote(EmoteType.HEAD_BUMP, null, "Star"), out _);
            s.Do("wait 6");
            // After six seconds the laugh has left no entry on track 1.
            Assert.False(bob.skeletonAnimation.AnimationState.tracks.ContainsKey(1));
            // The symbol sprite is found as lower-case star even though the argument was Star.
            Assert.Equal("star", bob.symbolRenderer.sprite.name);

            // Starting a new game empties activeCharacterGraphics, the static list that still held
            // this Bob.
            Session.Game();
            Assert.Empty(CharacterGraphic.activeCharacterGraphics);
        }

        [Fact]
        public void EndTagAndRestartKeyReturnToTheStartScreenAndTheStoryGoesOnWithoutIntro()
        {
            Session s = Started();
            s.ClickUntil("End the journey");
            string screen = s.Choose("End the journey");
            // The end tag brings back the start screen, and pressing Start again resumes at the
            // camp without the intro text.
            Assert.Contains("button: Start", screen);
            Assert.DoesNotContain("Look around", screen);
            screen = s.Choose("Start");
            Assert.Contains("The caravan rests by the road.", screen);
            Assert.DoesNotContain("The sun climbs", screen);
            // The R key restarts the game in the same way.
            screen = s.Do("key R");
            Assert.Contains("button: Start", screen);
            Assert.DoesNotContain("Look around", screen);
        }

        [Fact]
        public void RestartDuringASpeakerChangeStartsTheNextStoryWithItsOwnSpeaker()
        {
            Session s = Started();
            // Two clicks stop at the pause on Ada's change of speaker, and the restart comes
            // during that pause.
            s.Do("click", "click");
            s.Do("key R");
            string screen = s.Choose("Start");
            // The new story's first screen carries no Ada label from the interrupted pause.
            Assert.DoesNotContain("Ada:", screen);
            Assert.Contains("The caravan rests by the road.", screen);
        }

        [Fact]
        public void DebugKeysSetTheHourLogTheScaleAndArrowsMoveTheCamera()
        {
            Session s = Started();
            // The captured debug lines are cleared so that the line logged by key C can be found.
            Debug.lines.Clear();
            s.Do("key C");
            Assert.Contains("1", Debug.lines);
            s.Do("key T");
            Assert.Equal(24f, s.game.manager.storyteller.TimeOfDay);
            Transform stand = s.game.manager.sceneManager.cameraStand.transform;
            s.Do("key RightArrow");
            // The stand's x is compared to three decimal places: 2 after the right arrow and -2
            // after the left.
            Assert.Equal(2f, stand.position.x, 3);
            s.Do("key LeftArrow");
            Assert.Equal(-2f, stand.position.x, 3);
            Debugger debugger = s.game.manager.debugger;
            debugger.debugTimeRunes = true;
            debugger.debugInventory = true;
            // With both debug flags on, the next frame prints the TIME and INVENTORY lines, which
            // show the hour 24 set by key T and the axe.
            string screen = s.Do("wait 0.1");
            Assert.Contains("[gui] TIME 24", screen);
            Assert.Contains("[gui] INVENTORY | itm_axe", screen);
        }

        [Fact]
        public void WaitTagHoldsTheNextTextForItsSeconds()
        {
            Session s = Started();
            s.ClickUntil("Look around");
            s.Choose("Look around");
            // With settleLimit at 0.5, the screen for the click is read before the wait tag's hold
            // ends, so the held line appears only after waiting 2 seconds.
            s.host.settleLimit = 0.5f;
            s.Do("click");
            Assert.DoesNotContain("The wind drops.", s.host.Look());
            s.Do("wait 2");
            Assert.Contains("The wind drops.", s.host.Look());
        }

        /// <summary>The stand-in lays nothing out, so the panel's growth past 1.5 screens is set by hand.</summary>
        [Fact]
        public void APassWhoseOwnFirstBoxIsDroppedForHeightStillShowsItsText()
        {
            Session s = Started();
            NarrativePanel panel = s.game.manager.narrativePanel;
            // The panel is cleared and refreshed before two boxes are added; the second box is
            // passed true as its third argument.
            panel.CleanNarrativePanel();
            panel.OnRefreshView();
            panel.AddContentViewCreation("A long night.");
            panel.AddContentViewCreation("The wind drops.", null, true);
            // Adding 4000 to the height pushes the panel past the limit, so OnDisplayedAllText
            // drops boxes for height; the text of the second box must still appear within a
            // second.
            panel.narrativePanel.sizeDelta += new Vector2(0f, 4000f);
            panel.OnDisplayedAllText(out float _);
            Assert.Contains("The wind drops.", s.Do("wait 1"));
        }
    }

    /// <summary>InkParser's rules for tags and special lines.</summary>
    public class InkParserTests
    {
        /// <summary>
        /// Splits the tag string on spaces and passes it to ParseAllTags, keeping only the outputs
        /// these tests check.
        /// </summary>
        private static void Parse(string _tags, out string _background, out List<EmoteCommand> _emotes, out FocusCommand? _focus, out TransitionType? _transition, out List<MusicCommand> _music, out float _wait, out MapCommandType? _map, out bool _end)
        {
            InkParser.ParseAllTags(_tags.Split(' ').ToList(), out _background, out _emotes, out _focus, out _transition, out _music, out _wait, out _map, out bool _, out _end, out CapsuleCommandType? _, out bool _);
        }

        /// <summary>
        /// The wipe tag may come before or after the transition, and an unknown transition name
        /// gives NONE rather than null.
        /// </summary>
        [Theory]
        [InlineData("wipe transition:night", TransitionType.NIGHT)]
        [InlineData("transition:travel wipe", TransitionType.TRAVEL)]
        [InlineData("transition:quick", TransitionType.QUICK)]
        [InlineData("transition:whatever", TransitionType.NONE)]
        public void TransitionTagsAndWipe(string _tags, TransitionType _expected)
        {
            Parse(_tags, out _, out _, out _, out TransitionType? transition, out _, out _, out _, out _);
            Assert.Equal(_expected, transition);
        }

        /// <summary>
        /// Known emote words map to their types: spin keeps its argument after the equals sign,
        /// while an unknown word becomes ANIM with the whole text as its argument.
        /// </summary>
        [Theory]
        [InlineData("show", EmoteType.SHOW, null)]
        [InlineData("suspicious", EmoteType.DOUBT, null)]
        [InlineData("embarassed", EmoteType.SMILE_EMBARASSED, null)]
        [InlineData("spin=star", EmoteType.HEAD_BUMP, "star")]
        [InlineData("wave=big", EmoteType.ANIM, "wave=big")]
        public void EmoteTags(string _emote, EmoteType _type, string _argument)
        {
            Parse("emote:" + _emote, out _, out List<EmoteCommand> emotes, out _, out _, out _, out _, out _, out _);
            Assert.Equal(_type, emotes.Single().type);
            Assert.Equal(_argument, emotes.Single().argument);
        }

        /// <summary>
        /// Target names match in any case, other means the companion, and any other name gives NONE
        /// with that name kept as the character target.
        /// </summary>
        [Theory]
        [InlineData("focus:Adama,slow", FocusTarget.ADAMA, "slow", null)]
        [InlineData("focus:other", FocusTarget.COMPANION, null, null)]
        [InlineData("focus:outside,fast", FocusTarget.OUTSIDE, "fast", null)]
        [InlineData("focus:bob,fast", FocusTarget.NONE, "fast", "bob")]
        public void FocusTags(string _tag, FocusTarget _target, string _move, string _character)
        {
            Parse(_tag, out _, out _, out FocusCommand? focus, out _, out _, out _, out _, out _);
            Assert.Equal(_target, focus.Value.target);
            Assert.Equal(_move, focus.Value.type);
            Assert.Equal(_character, focus.Value.characterTarget);
        }

        /// <summary>
        /// off gives a null target; a track defaults to looping with a 0.1 s fade, and noloop and
        /// the fade time are read in either order.
        /// </summary>
        [Theory]
        [InlineData("music:theme", "theme", true, 0.1f)]
        [InlineData("music:off", null, true, 0.1f)]
        [InlineData("music:theme,noloop,0.5", "theme", false, 0.5f)]
        [InlineData("music:theme,0.5,noloop", "theme", false, 0.5f)]
        public void MusicTags(string _tag, string _track, bool _loop, float _fadeDuration)
        {
            Parse(_tag, out _, out _, out _, out _, out List<MusicCommand> music, out _, out _, out _);
            Assert.Equal(_track, music.Single().target);
            Assert.Equal(_loop, music.Single().loop);
            Assert.Equal(_fadeDuration, music.Single().duration, 3);
        }

        [Fact]
        public void WaitAndMusicNumbersReadTheSameUnderACommaDecimalCulture()
        {
            // Under de-DE the comma is the decimal separator, yet 1.5 and 0.5 must still read as
            // one and a half and one half.
            Session.UnderCulture("de-DE", () =>
            {
                Parse("wait:1.5 music:theme,noloop,0.5", out _, out _, out _, out _, out List<MusicCommand> music, out float wait, out _, out _);
                Assert.Equal(1.5f, wait);
                Assert.Equal(0.5f, music.Single().duration);
            });
        }

        [Fact]
        public void OtherTagsAndTheLastOfARepeatedTagWins()
        {
            // The second background wins, panorama after stow_map leaves PANORAMA, the unknown tag
            // is ignored, and with no transition tag the transition stays null.
            Parse("background:bgd_a background:bgd_b wait:1.5 stow_map panorama end unknown", out string background, out _, out _, out TransitionType? transition, out _, out float wait, out MapCommandType? map, out bool end);
            Assert.Equal("bgd_b", background);
            Assert.Equal(1.5f, wait);
            Assert.Equal(MapCommandType.PANORAMA, map);
            Assert.True(end);
            Assert.Null(transition);
        }

        [Fact]
        public void FunctionLinesAreDroppedAndSpecialLinesRecognised()
        {
            // A line starting with $= is removed but its newline is kept.
            Assert.Equal("\nkept", InkParser.ParseCustomFunctions("$=result\nkept"));
            Assert.True(InkParser.ParseManualPause("...\n"));
            // A space before the newline makes the line no longer a manual pause.
            Assert.False(InkParser.ParseManualPause("... \n"));
            Assert.True(InkParser.ParseFeedback("<FEEDBACK: TIME_HOUR >", out string stat));
            // The stat name is returned with the surrounding spaces trimmed.
            Assert.Equal("TIME_HOUR", stat);
            Assert.False(InkParser.ParseFeedback("FEEDBACK", out _));
            Assert.True(InkParser.ParseDealStart(" <DEAL> "));
            Assert.True(InkParser.ParseMapAction("<MAP>\n"));
            // The leading character tag, including text after the equals sign, is stripped and
            // only the spoken text is left.
            Assert.Equal("Hi there", InkParser.RemoveCharacterTag("<bob=not ada>Hi there"));
        }
    }
}
