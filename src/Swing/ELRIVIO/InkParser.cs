/*
 * Turns Ink story lines, tag lists and choice texts into typed game commands and values, without
 * keeping any state of its own. Callers test a line with the boolean Parse methods and receive
 * extracted values through out parameters. ParseAllTags folds a line's tags into one set of
 * outputs: single-value commands take the last matching tag, while emotes and music commands pile
 * up in order. Speaker lines in angle brackets resolve a Character through CharacterAliases,
 * either by alias lookup or by a constrained pick from a pool, and may register a new alias.
 * Choice parsers cut their markers out of the choice text and return the visible remainder with
 * requests, database ids or count limits. The only side effects are alias registration and custom
 * functions run through InkBridge.
 */
using Ink.Runtime;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Swing.ELRIVIO
{
    public static class InkParser
    {
        #region Private Variables
        /// <summary>
        /// A speaker line opens with '&lt;alias&gt;' or '&lt;name=constraints&gt;'. These two
        /// characters bound that prefix for ParseCharacterDialog and RemoveCharacterTag.
        /// </summary>
        const char CHARACTER_DIALOG_BEGIN_TAG = '<';
        const char CHARACTER_DIALOG_END_TAG = '>';
        /// <summary>
        /// ParseManualPause compares the whole text, so the ellipsis must be followed by one
        /// newline and nothing else.
        /// </summary>
        const string MANUAL_PAUSE_CHAR = "...\n";

        /// <summary>
        /// Choice markers are found with IndexOf or StartsWith on Choice.text. The item and
        /// conditional end markers are both ':' and are searched for only after their begin tag.
        /// </summary>
        const char INLINE_CHOICE_TAG = '@';
        const string ITEM_CHOICE_BEGIN_TAG = "OBJ:";
        const string ITEM_CHOICE_END_TAG = ":";
        const string OBJECT_DEPENDENT_CHOICE_TAG = "CONDITIONAL:";
        const string OBJECT_DEPENDENT_CHOICE_END_TAG = ":";
        const string FALLBACK_CHOICE_TAG = "FALLBACK";
        const string COMPANION_CHOICE_TAG = "COMPANION:";
        const string DATABASEID_TAG = "FROM";

        /// <summary>
        /// Lines that start with '$=' are dropped before the '$' check runs, since they would also
        /// match '$'.
        /// </summary>
        const string CUSTOMFUNCTIONS_TAG = "$";
        const string CUSTOMFUNCTIONSRESULT_TAG = "$=";

        /// <summary>
        /// The trailing space is part of the prefix, so 'OWL DROP x' matches but 'OWLDROP x' does
        /// not.
        /// </summary>
        const string RUNE_CHOICE_TAG = "OWL ";
        const string RUNE_DROP_TAG = "DROP";
        const string RUNE_GRAB_TAG = "GRAB";

        /// <summary>
        /// Tag names are compared with the part before the first ':' of each Ink tag in
        /// ParseAllTags.
        /// </summary>
        const string TAG_WIPE = "wipe";
        const string TAG_WIPECHAR = "wipechar";
        const string TAG_WAIT = "wait";
        const string TAG_TRANSITION = "transition";
        const string TAG_BACKGROUND = "background";
        const string TAG_FOCUS = "focus";
        const string TAG_EMOTE = "emote";
        const string TAG_MUSIC = "music";
        const string TAG_MUSIC_OFF = "off";
        const string TAG_MUSIC_NOLOOP = "noloop";
        const string TAG_STOWMAP = "stow_map";
        const string TAG_HIDEMAP = "hide_map";
        const string TAG_SHOWMAP = "show_map";
        const string TAG_PANORAMA = "panorama";
        const string TAG_DELETELOCATION = "delete_location";
        const string TAG_END = "end";
        const string TAG_CAPSULE = "capsule";
        const string TAG_HIDECAPSULE = "hide_capsule";
        const string TAG_SHOWCAPSULE = "show_capsule";

        const string TAG_CAPSULE_INSERT_SHOW = "capsule_insert";
        const string TAG_CAPSULE_INSERT_HIDE = "capsule_insert_hide";

        /// <summary>
        /// Emote keywords are matched against the part before '=' in an emote tag's argument.
        /// </summary>
        const string EMOTE_SHOW = "show";
        const string EMOTE_HIDE = "hide";
        const string EMOTE_SURPRISE = "surprised";
        const string EMOTE_SUSPICIOUS = "suspicious";
        const string EMOTE_EMBARASSED = "embarassed";
        const string EMOTE_IDLE = "idle";
        const string EMOTE_LAUGH = "laugh";
        const string EMOTE_SPIN = "spin";
        const string EMOTE_SMILE = "smile";
        const string EMOTE_INSIDE = "inside";
        const string EMOTE_OUTSIDE = "outside";

        /// <summary>
        /// DEAL_START and MAPACTION_START must equal the whole trimmed line.
        /// </summary>
        const string DEAL_START = "<DEAL>";
        const char DEAL_PARAMETER_SEPARATOR = ':';
        const char DEAL_MODIFIER_SEPARATOR = ',';

        const string DEAL_SELLER = "dealer";
        const string DEAL_SELLS = "sells";
        const string DEAL_BUYS = "buys";
        const string DEAL_BALANCE = "balance";
        const string DEAL_MAXBUY = "maxBuy";
        const string DEAL_MAXSELL = "maxSell";

        const string MAPACTION_START = "<MAP>";

        /// <summary>
        /// A feedback line starts with this prefix, and what follows, up to a closing '&gt;', is
        /// the variable name.
        /// </summary>
        private const string FEEDBACK = "<FEEDBACK:";
        #endregion

        #region Parse Specials
        public static bool ParseManualPause(string _text)
        {
            return (_text == MANUAL_PAUSE_CHAR);
        }

        /// <summary>
        /// Every out value starts at a neutral default, so a list with no known tags yields nulls,
        /// false, zero and empty lists. Each tag picks its command by the piece before ':', and
        /// unknown tags are ignored. For single-value outputs the last matching tag wins, while
        /// emotes and music commands are appended in list order.
        /// </summary>
        public static void ParseAllTags
            (
                List<string> _tags,
                out string _backgroundChange,
                out List<EmoteCommand> _emoteTypes,
                out FocusCommand? _focusCommand,
                out TransitionType? _transition,
                out List<MusicCommand> _musicCommand,
                out float _waitingTime,
                out MapCommandType? _currentMapPanelCommand,
                out bool _deleteLocationCommand,
                out bool _endCommand,
                out CapsuleCommandType? _capsuleCommand,
                out bool _wipeCharCommand
            )
        {
            _backgroundChange = null;
            _focusCommand = null;
            _musicCommand = new List<MusicCommand>();
            _waitingTime = 0;
            _transition = null;
            _emoteTypes = new List<EmoteCommand>();
            _currentMapPanelCommand = null;
            _deleteLocationCommand = false;
            _endCommand = false;
            _capsuleCommand = null;
            _wipeCharCommand = false;

            foreach (var tag in _tags)
            {
                // Only the first two pieces are read, so 'background:a:b' sets the background to
                // 'a'. Tags that take an argument need the ':' part.
                var tagSplit = tag.Split(':');
                switch (tagSplit[0])
                {
                    case TAG_BACKGROUND:
                        _backgroundChange = tagSplit[1];
                        break;

                    case TAG_EMOTE:
                        _emoteTypes.Add(StringToEmoteCommand(tagSplit[1]));
                        break;

                    case TAG_FOCUS:
                        // The focus argument is 'target[,extra]'. An unknown target gives
                        // FocusTarget.NONE and passes the raw string as the key. For example,
                        // 'focus:door,1' gives (NONE, '1', 'door'), and 'focus:adama' gives
                        // (ADAMA, null, null).
                        var arguments = tagSplit[1].Split(',');
                        var focusTgt = StringToFocusTarget(arguments[0]);
                        var focusKey = focusTgt == FocusTarget.NONE ? arguments[0] : null;
                        _focusCommand = new FocusCommand(focusTgt, arguments.Length>1?arguments[1]:null, focusKey);
                        break;

                    case TAG_TRANSITION:
                        _transition = StringToTransition(tagSplit[1]);
                        break;

                    case TAG_WIPE:
                        // A later 'transition:' tag still overwrites this, so 'wipe' followed by
                        // 'transition:night' ends as NIGHT, while 'transition:quick' followed by
                        // 'wipe' stays QUICK.
                        if (_transition == null)
                        {
                            _transition = TransitionType.WIPE;
                        }
                        break;

                    case TAG_WIPECHAR:
                        _wipeCharCommand = true;
                        break;

                    case TAG_STOWMAP:
                        // The four map tags share one output, so only the last map tag in the list
                        // applies.
                        _currentMapPanelCommand = MapCommandType.STOW;
                        break;

                    case TAG_HIDEMAP:
                        _currentMapPanelCommand = MapCommandType.HIDE;
                        break;

                    case TAG_SHOWMAP:
                        _currentMapPanelCommand = MapCommandType.SHOW;
                        break;

                    case TAG_PANORAMA:
                        _currentMapPanelCommand = MapCommandType.PANORAMA;
                        break;

                    case TAG_WAIT:
                        // The number is read the same under every culture. Note that "wait:0.5,x"
                        // is never split on commas here.
                        _waitingTime = float.Parse(tagSplit[1], CultureInfo.InvariantCulture);
                        break;

                    case TAG_MUSIC:
                        // The music form is "path|off[,noloop][,fadeDuration]". "off" leaves path
                        // null, which presumably stops the music.
                        var musicArguments = tagSplit[1].Split(',');

                        // These are the defaults. For example, 'music:theme' gives ('theme', 0.1,
                        // true).
                        string path = null;
                        bool loop = true;
                        float fadeDuration = 0.1f;

                        // A first argument of 'off' leaves path null, so 'music:off,2' gives
                        // (null, 2, true).
                        if (musicArguments[0] != TAG_MUSIC_OFF)
                        {
                            path = musicArguments[0];
                        }
                        // Every argument, including the path and "noloop", goes through TryParse.
                        // A failed parse leaves fadeDuration as it was, so "music:a,0.5,noloop" and
                        // "music:a,noloop,0.5" both end with 0.5.
                        foreach (var a in musicArguments)
                        {
                            if (a == TAG_MUSIC_NOLOOP)
                            {
                                loop = false;
                            }

                            if(float.TryParse(a, CultureInfo.InvariantCulture, out float value))
                            {
                                fadeDuration = value;
                            }
                        }

                        _musicCommand.Add(new MusicCommand(path, fadeDuration, loop));
                        break;

                    case TAG_DELETELOCATION:
                        _deleteLocationCommand = true;
                        break;

                    case TAG_END:
                        _endCommand = true;
                        break;

                    case TAG_CAPSULE:
                        // The capsule tags also share one output, and the last one in the list
                        // wins.
                        _capsuleCommand = CapsuleCommandType.RITUAL;
                        break;

                    case TAG_HIDECAPSULE:
                        _capsuleCommand = CapsuleCommandType.HIDE;
                        break;

                    case TAG_SHOWCAPSULE:
                        _capsuleCommand = CapsuleCommandType.SHOW;
                        break;

                    case TAG_CAPSULE_INSERT_HIDE:
                        _capsuleCommand = CapsuleCommandType.HIDE_INSERT;
                        break;

                    case TAG_CAPSULE_INSERT_SHOW:
                        _capsuleCommand = CapsuleCommandType.SHOW_INSERT;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The part after '=' is read only by spin, as the HEAD_BUMP argument, so 'spin=left' gives
        /// (HEAD_BUMP, 'left'). Listed emotes get a null argument. Any other word becomes ANIM,
        /// with the whole original string, including any '=' part, as its argument.
        /// </summary>
        private static EmoteCommand StringToEmoteCommand(string _emote)
        {
            string argument = null;
            var fragment = _emote.Split('=');

            EmoteType type;
            switch (fragment[0])
            {
                case EMOTE_SHOW:
                    type = EmoteType.SHOW;
                    break;
                case EMOTE_HIDE:
                    type = EmoteType.HIDE;
                    break;
                case EMOTE_INSIDE:
                    type = EmoteType.INSIDE;
                    break;
                case EMOTE_OUTSIDE:
                    type = EmoteType.OUTSIDE;
                    break;
                case EMOTE_SURPRISE:
                    type = EmoteType.SURPRISE;
                    break;
                case EMOTE_SUSPICIOUS:
                    type = EmoteType.DOUBT;
                    break;
                case EMOTE_SMILE:
                    type = EmoteType.SMILE;
                    break;
                case EMOTE_EMBARASSED:
                    type = EmoteType.SMILE_EMBARASSED;
                    break;
                case EMOTE_IDLE:
                    type = EmoteType.IDLE;
                    break;
                case EMOTE_LAUGH:
                    type = EmoteType.LAUGH;
                    break;
                case EMOTE_SPIN:
                    type = EmoteType.HEAD_BUMP;
                    argument = fragment[1];
                    break;
                default:
                    type = EmoteType.ANIM;
                    argument = _emote;
                    break;
            }

            return new EmoteCommand()
            {
                type = type,
                argument = argument
            };
        }

        /// <summary>
        /// An unknown name maps to NONE rather than null, so 'transition:foo' still counts as a set
        /// transition and keeps a later 'wipe' from applying.
        /// </summary>
        private static TransitionType StringToTransition(string _type)
        {
            switch (_type)
            {
                case "travel":
                    return TransitionType.TRAVEL;

                case "night":
                    return TransitionType.NIGHT;

                case "quick":
                    return TransitionType.QUICK;

                default:
                    return TransitionType.NONE;
            }
        }

        /// <summary>
        /// Matching goes through ToLower, so 'Adama' also matches. 'other' maps to COMPANION, and
        /// 'outside' (EMOTE_OUTSIDE) maps to OUTSIDE.
        /// </summary>
        private static FocusTarget StringToFocusTarget(string _target)
        {
            switch (_target.ToLower())
            {
                case "adama":
                    return FocusTarget.ADAMA;

                case "other":
                    return FocusTarget.COMPANION;

                case EMOTE_OUTSIDE:
                    return FocusTarget.OUTSIDE;

                default:
                    return FocusTarget.NONE;
            }
        }

        /// <summary>
        /// Splits the text on '\n', drops '$=' lines, runs '$' lines through
        /// InkBridge.RunCustomFunction and rejoins the remaining lines. For '$give:sword,2' the
        /// call gets the name '$give', with '$' kept, and the parameters ['sword', '2']. Without
        /// ':', parameters is null.
        /// </summary>
        public static string ParseCustomFunctions(string _text)
        {
            string[] lines = _text.Split('\n');
            string result = "";

            for (int i = 0; i < lines.Length; i++)
            {
                if(lines[i].StartsWith(CUSTOMFUNCTIONSRESULT_TAG))
                {
                    continue;
                }

                if(lines[i].StartsWith(CUSTOMFUNCTIONS_TAG))
                {
                    var split = lines[i].Split(':');
                    string[] parameters = null;
                    if(split.Length > 1)
                        parameters = split[1].Split(',');
                    InkBridge.RunCustomFunction(split[0], parameters);
                }
                else
                {
                    // The separator depends on the index, not on whether text is already kept. So
                    // 'A\n$f\nB' gives 'A\nB', but '$f\nHello' gives '\nHello'.
                    if (i > 0)
                        result += "\n";

                    result += lines[i];
                }
            }

            return result;
        }
        #endregion

        #region Deals
        public static bool ParseDealStart(string _text)
        {
            return _text.Trim() == DEAL_START;
        }

        /// <summary>
        /// Splits 'key:value' on ':' and returns only the second piece as value. The key match is
        /// case-sensitive ('maxBuy', not 'maxbuy'). An unknown key returns NONE but still sets
        /// value.
        /// </summary>
        public static DealParameter ParseDealParameter(string _parameter, out string value)
        {
            var split = _parameter.Split(DEAL_PARAMETER_SEPARATOR);
            value = split[1];

            switch (split[0])
            {
                case DEAL_SELLER:
                    return DealParameter.SELLER;
                case DEAL_SELLS:
                    return DealParameter.SELLS;
                case DEAL_BUYS:
                    return DealParameter.BUYS;
                case DEAL_BALANCE:
                    return DealParameter.BALANCE;
                case DEAL_MAXBUY:
                    return DealParameter.MAXBUY;
                case DEAL_MAXSELL:
                    return DealParameter.MAXSELL;
                default:
                    return DealParameter.NONE;
            }
        }

        public static DealModifier ParseDealModifier(string _modifier)
        {
            // Pieces after the second are ignored, so 'gold,1.5,x' also gives ('gold', 1.5).
            var split = _modifier.Split(DEAL_MODIFIER_SEPARATOR);
            // The form is "name[,multiplier]", and the multiplier defaults to 1. For example,
            // "gold,1.5" gives ("gold", 1.5), under every culture.
            var multi = split.Length > 1 ? float.Parse(split[1], CultureInfo.InvariantCulture) : 1;
            return new DealModifier(split[0], multi);
        }

        #endregion

        #region Map Specials
        public static bool ParseMapAction(string _text)
        {
            return _text.Trim() == MAPACTION_START;
        }
        #endregion

        #region Feedback Specials
        /// <summary>
        /// For '&lt;FEEDBACK: trust&gt;' the variable is 'trust': the prefix is removed, trailing
        /// '&gt;' characters are trimmed, then whitespace is trimmed. Because TrimEnd runs before
        /// Trim, '&lt;FEEDBACK:trust&gt; ' keeps the '&gt;' and gives 'trust&gt;'.
        /// </summary>
        public static bool ParseFeedback(string _text, out string _variable)
        {
            if (_text.StartsWith(FEEDBACK))
            {
                _variable = _text.Substring(FEEDBACK.Length).TrimEnd('>').Trim();
                return true;
            } else
            {
                _variable = null;
                return false;
            }
        }
        #endregion

        #region Parse Character
        /// <summary>
        /// Removes everything from the first '&lt;' through the first '&gt;' anywhere in the text,
        /// so 'Hi &lt;bob&gt; there' becomes 'Hi  there'. With no '&gt;', IndexOf gives -1,
        /// charEndPos becomes 0 and the text is returned unchanged.
        /// </summary>
        public static string RemoveCharacterTag(string text)
        {
            int charBeginPos = text.IndexOf(CHARACTER_DIALOG_BEGIN_TAG);
            if (charBeginPos >= 0)
            {
                int charEndPos = text.IndexOf(CHARACTER_DIALOG_END_TAG) + 1;
                if (charEndPos > 0)
                {
                    return text.Remove(charBeginPos, charEndPos - charBeginPos);
                }
            }

            return text;
        }
        /// <summary>
        /// Only text whose first character is '&lt;' counts as a speaker line. The alias is the
        /// text between that character and the next '&gt;', so '&lt;bob&gt;Hi' gives 'bob'. Empty
        /// text and other lines give an empty alias and false.
        /// </summary>
        private static bool ParseCharacterDialog(string _text, out string _alias)
        {
            if (_text.Length > 0)
            {
                if (_text[0] == CHARACTER_DIALOG_BEGIN_TAG)
                {
                    int endPos = _text.IndexOf(CHARACTER_DIALOG_END_TAG, 1);
                    _alias = _text.Substring(1, endPos - 1);

                    return true;
                }
            }

            _alias = "";
            return false;
        }

        /// <summary>
        /// '&lt;name=constraints&gt;' picks a character through ExtractCharacter and registers it
        /// under name through AddCharacter; '&lt;=constraints&gt;' picks without registering.
        /// '&lt;alias&gt;' is looked up in the aliases. Any '&lt;...&gt;' line returns true, even
        /// when the resolved character is null.
        /// </summary>
        public static bool ParseAndExtractCharacter(string _text, CharacterAliases _characterAliases, EnumerableDatabase _characterPool, out Character _character)
        {
            string alias;
            if (ParseCharacterDialog(_text, out alias))
            {
                string[] fragments = alias.Split('=');
                if (fragments.Length > 1)
                {
                    _character = ExtractCharacter(fragments[1], _characterAliases, _characterPool);

                    if (fragments[0].Length > 0)
                    {
                        _characterAliases.AddCharacter(fragments[0], _character, true);
                    }
                }
                else
                {
                    _character = _characterAliases.GetCharacter(alias);
                }


                return true;

            }
            else
            {
                _character = null;
                return false;
            }
        }

        /// <summary>
        /// Starts from every pool entry cast with 'as' (entries that are not Characters become
        /// null) and removes candidates for each comma-separated constraint. 'not alias' removes
        /// that alias's character, 'notlast n' and 'nochoice n' remove the first n of LastSpeakers
        /// or ChoiceSpeakers, and '?' allows a pick from the whole pool when nothing is left. With
        /// pool {bob}, 'not bob,?' picks from {bob} again, and 'not bob' returns null.
        /// </summary>
        private static Character ExtractCharacter(string _request, CharacterAliases _characterAliases, EnumerableDatabase _characterPool)
        {
            var constraints = _request.Split(',');
            bool joker = false;
            List<Character> characterList = _characterPool.GetContent()?.ConvertAll<Character>(a => a as Character);
            if(characterList == null)
            {
                return null;
            }
            // Works on a copy, so removals leave characterList whole for the '?' fallback.
            var result = new List<Character>(characterList);

            for (int i = 0; i < constraints.Length; i++)
            {
                // constraints split
                var content = constraints[i].Split(' ');

                switch (content[0])
                {
                    case "not":
                        var excludedCharacter = _characterAliases.GetCharacter(content[1].Trim());
                        result.Remove(excludedCharacter);
                        break;
                    case "notlast":
                        // The bound also stops at the list's length, so 'notlast 5' with two
                        // recorded speakers removes two. int.Parse is evaluated again on each
                        // pass.
                        for (int j = 0; j < int.Parse(content[1].Trim()) && j < _characterAliases.LastSpeakers.Count; j++)
                        {
                            result.Remove(_characterAliases.LastSpeakers[j]);
                        }
                        break;
                    case "?":
                        joker = true;
                        break;
                    case "nochoice":
                        for (int j = 0; j < int.Parse(content[1].Trim()) && j < _characterAliases.ChoiceSpeakers.Count; j++)
                        {
                            result.Remove(_characterAliases.ChoiceSpeakers[j]);
                        }
                        break;
                }
            }

            if(result.Count > 0)
            {
                return result.ToArray().GetRandom(Toolkit.GetRandomIterator());
            }
            else if(joker)
            {
                return characterList.ToArray().GetRandom(Toolkit.GetRandomIterator());
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region Parse Choice
        public static bool ParseInlineChoice(Choice _choice, out string _visibleText)
        {
            _visibleText = "";
            if (_choice.text[0] == INLINE_CHOICE_TAG)
            {
                _visibleText = _choice.text.TrimStart(INLINE_CHOICE_TAG);
                return true;
            } else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the text between the begin tag and the next end tag after it and splits it on ','.
        /// A piece starting with 'FROM' sets the database number, and any other piece becomes the
        /// request (the last such piece wins). For 'Give OBJ:sword,FROM 2: now' the request is
        /// 'sword', the database is 2 and the visible text is 'Give  now'. Without a begin tag it
        /// returns false with -1 and empty strings. Any parse error, including a missing end tag,
        /// is rethrown as one Exception naming the tag and the text.
        /// </summary>
        static bool ParseDatabaseChoice(Choice _choice, string _beginTag, string _endTag, out string _visibleText, out string _request, out int _specifyDatabase)
        {
            try
            {
                _specifyDatabase = -1;
                _visibleText = "";
                _request = "";
                int beginTagPos = _choice.text.IndexOf(_beginTag);
                if (beginTagPos >= 0)
                {
                    // len runs from the begin tag to just before the end tag. So len minus the
                    // begin tag length is the content length, and len plus the end tag length is
                    // the whole marker.
                    int len = _choice.text.IndexOf(_endTag, beginTagPos + _beginTag.Length) - beginTagPos;
                    var content = _choice.text.Substring(beginTagPos + _beginTag.Length, len - _beginTag.Length).Split(',');
                    for(int i=0;i<content.Length;i++)
                    {
                        if (content[i].StartsWith(DATABASEID_TAG))
                        {
                            _specifyDatabase = int.Parse(content[i].Remove(0, DATABASEID_TAG.Length).Trim());
                        }
                        else
                        {
                            _request = content[i];
                        }
                    }

                    _visibleText = _choice.text.Remove(beginTagPos, len + _endTag.Length);
                    
                    return true;
                }

                return false;
            }
            catch
            {
                throw new System.Exception("Couldn't parse choice of type :" + _beginTag + " with content : " + _choice.text);
            }
        }

        public static bool ParseItemChoice(Choice _choice, out string _visibleText, out string _request, out int _specifyDatabase)
        {
            return ParseDatabaseChoice(_choice, ITEM_CHOICE_BEGIN_TAG, ITEM_CHOICE_END_TAG, out _visibleText, out _request, out _specifyDatabase);
        }

        /// <summary>
        /// A companion marker 'COMPANION:...:' uses the same layout and ends at the next ':'.
        /// </summary>
        public static bool ParseCompanionChoice(Choice _choice, out string _visibleText, out string _request, out int _specifyDatabase)
        {
            return ParseDatabaseChoice(_choice, COMPANION_CHOICE_TAG, OBJECT_DEPENDENT_CHOICE_END_TAG, out _visibleText, out _request, out _specifyDatabase);
        }

        /// <summary>
        /// Reads 'CONDITIONAL:MIN=a,MAX=b:'. A missing key keeps its default, 0 for MIN and 1000
        /// for MAX, and unknown keys are ignored. For example, 'CONDITIONAL:MIN=2: Ask' gives min
        /// 2, max 1000 and visible text ' Ask'. Errors are rethrown as one Exception holding the
        /// choice text.
        /// </summary>
        public static bool ParseChoiceDependentChoice(Choice _choice, out string _visibleText, out int _minChoiceCount, out int _maxChoiceCount)
        {
            try
            {
                _visibleText = "";
                _minChoiceCount = 0;
                _maxChoiceCount = 1000;
                int beginTagPos = _choice.text.IndexOf(OBJECT_DEPENDENT_CHOICE_TAG);
                if (beginTagPos >= 0)
                {
                    int len = _choice.text.IndexOf(OBJECT_DEPENDENT_CHOICE_END_TAG, beginTagPos + OBJECT_DEPENDENT_CHOICE_TAG.Length) - beginTagPos;
                    var content = _choice.text.Substring(beginTagPos + OBJECT_DEPENDENT_CHOICE_TAG.Length, len - OBJECT_DEPENDENT_CHOICE_TAG.Length).Split(',');
                    foreach (var keyVal in content)
                    {
                        var kv = keyVal.Split('=');
                        switch (kv[0])
                        {
                            case "MIN":
                                _minChoiceCount = int.Parse(kv[1]);
                                break;
                            case "MAX":
                                _maxChoiceCount = int.Parse(kv[1]);
                                break;

                        }
                    }

                    // len + 1 covers the single-character ':' end marker.
                    _visibleText = _choice.text.Remove(beginTagPos, len + 1);
                    return true;
                }
                return false;
            }
            catch
            {
                throw new System.Exception("Couldn't parse object-dependent choice : " + _choice.text);
            }
        }

        /// <summary>
        /// On a match the visible text is what follows 'FALLBACK' in the trimmed text, so '
        /// FALLBACK Leave' gives ' Leave' with its inner space kept. Otherwise the untrimmed text
        /// comes back unchanged.
        /// </summary>
        public static bool ParseFallbackChoice(Choice _choice, out string _visibleText)
        {
            if (_choice.text.Trim().StartsWith(FALLBACK_CHOICE_TAG))
            {
                _visibleText = _choice.text.Trim().Substring(FALLBACK_CHOICE_TAG.Length);
                return true;
            } else
            {
                _visibleText = _choice.text;
                return false;
            }
        }

        /// <summary>
        /// 'OWL DROP name' gives the trimmed name and a null word. 'OWL GRAB fire = flame' gives
        /// ('fire', 'flame'). Any text starting with 'OWL ' returns true, even when neither DROP
        /// nor GRAB follows, and then the rune name stays empty. Errors such as GRAB without '='
        /// are rethrown as one Exception holding the choice text.
        /// </summary>
        public static bool ParseRuneChoice(Choice _choice, out string _runeName, out string _grabbedWord)
        {
            try
            {
                _runeName = "";
                _grabbedWord = null;
                if (_choice.text.StartsWith(RUNE_CHOICE_TAG))
                {
                    string content = _choice.text.Substring(RUNE_CHOICE_TAG.Length);
                    if (content.StartsWith(RUNE_DROP_TAG))
                    {
                        _runeName = content.Substring(RUNE_DROP_TAG.Length).Trim();
                        return true;
                    }
                    else if (content.StartsWith(RUNE_GRAB_TAG))
                    {
                        var split = content.Substring(RUNE_GRAB_TAG.Length).Split('=');
                        _runeName = split[0].Trim();
                        _grabbedWord = split[1].Trim();
                    }
                    return true;
                }
            }
            catch
            {
                throw new System.Exception("Wrong rune choice : " + _choice.text);
            }
            return false;
        }

        #endregion
    }
}
