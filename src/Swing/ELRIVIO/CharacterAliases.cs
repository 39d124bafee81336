using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Swing.ELRIVIO
{
  /// <summary>
  /// Holds all the characters currently in an episode, including temporary and permanent characters.
  /// </summary>
  [Serializable]
  public class CharacterAliases
  {
    [SerializeField] private List<string> aliases = new List<string>();
    [SerializeField][ReadOnly] private List<Character> characterData = new List<Character>();
    /// <summary>
    /// Temporary and permanent maps are separate, so one alias can appear in both; GetCharacter
    /// checks the temporary one first.
    /// </summary>
    Dictionary<string, Character> characters = new Dictionary<string, Character>(); // references for the characters in the episodes
    Dictionary<string, Character> permanentCharacters = new Dictionary<string, Character>(); // references for the characters in the application 
    [SerializeField][ReadOnly] List<Character> lastSpeakingCharacters = new List<Character>();
    [SerializeField][ReadOnly] List<Character> currentChoiceCharacters = new List<Character>();

    public List<Character> LastSpeakers { get { return lastSpeakingCharacters; } }
    public List<Character> ChoiceSpeakers { get { return currentChoiceCharacters; } }

    /// <summary>
    /// Store the character that made a dialog line.
    /// If it's the same character as the last one to speak nothing is added.
    /// </summary>
    /// <param name="_character"></param>
    public void RegisterCharacterDialog(Character _character)
    {
      // Newest speaker sits at index 0; only consecutive repeats are skipped, so A, B, A gives
      // three entries and the list is never trimmed.
      if (lastSpeakingCharacters.Count == 0 || lastSpeakingCharacters[0] != _character)
      {
        lastSpeakingCharacters.Insert(0, _character);
      }
    }

    /// <summary>
    /// Keep track of all the characters that have offered a choice for the player.
    /// They will all leave their choice box in case one of them is selected by the player.
    /// </summary>
    /// <param name="_character"></param>
    public void RegisterCharacterChoice(Character _character)
    {
      // Duplicates are allowed; the list grows until EmptyChoiceCharacters is called.
      currentChoiceCharacters.Add(_character);
    }

    /// <summary>
    /// Empty the current choice characters buffer.
    /// </summary>
    public void EmptyChoiceCharacters()
    {
      currentChoiceCharacters.Clear();
    }
    
    /// <summary>
    /// Add a character to the set of known characters for this block.
    /// </summary>
    /// <param name="_alias">The key to register the character with.</param>
    /// <param name="_character">The reference to the actual character data.</param>
    /// <param name="_temp">Used for dialog blocks only. Whether the character data is a temporary object.</param>
    public void AddCharacter(string _alias, Character _character, bool _temp)
    {
      // Temporary aliases may be rebound; a permanent alias, once set, is kept and a repeat is
      // only logged.
      var setToUse = _temp ? characters : permanentCharacters;
      Character registered;
      if (!setToUse.TryGetValue(_alias, out registered))
      {
        aliases.Add(_alias);
        characterData.Add(_character);
        setToUse.Add(_alias, _character);
      }
      else if (_temp)
      {
        // The old character stays in characterData when an alias is rebound, so the list can hold
        // more entries than there are aliases.
        if (!characterData.Contains(_character))
        {
          characterData.Add(_character);
        }
        setToUse[_alias] = _character;
      }
      else
      {
        Debug.Log(string.Format("Permanent character {0} has already been registered", _alias));
      }
    }

    /// <summary>
    /// Bind a character to an existing id.
    /// </summary>
    public void UseCharacter(string _alias, int _id)
    {
      // Only the temporary map is checked, so an alias held only as permanent gets a second,
      // temporary entry.
      var character = UniqueObject<DataElement>.FindById<Character>(_id);
      if (characters.ContainsKey(_alias))
      {
        characters[_alias] = character;
      }
      else
      {
        AddCharacter(_alias, character, true);
      }
    }

    /// <summary>
    /// Remove all non-permanent characters.
    /// </summary>
    public void Purge()
    {
      // Removes one matching entry per temporary alias from the serialized lists; permanent
      // entries are kept.
      foreach (var elem in characters)
      {
        aliases.Remove(elem.Key);
        characterData.Remove(elem.Value);
      }
      characters.Clear();
    }

    /// <summary>
    /// Gets direct reference for a character to be able to read its Attributes. Not as dictionary doesn't provide a direct access it is much faster than iterating on the ids succesively.
    /// </summary>
    public Character GetCharacter(string _alias)
    {
      Character character;
      if (characters.TryGetValue(_alias, out character))
      {
        return character;
      }
      if (permanentCharacters.TryGetValue(_alias, out character))
      {
        return character;
      }

      return null;
    }
  }

  /// <summary>
  /// Utility class enabling to retrieve comparators without matching strings.
  /// </summary>
  public static class ComparatorsOp
  {
    public static readonly Dictionary<string, Comparator>
      comparators = new Dictionary<string, Comparator>
      {
        { ">=", SuperiorOrEqual },
        { "<=", InferiorOrEqual },
        { "!=", Different },
        { "<", Inferior },
        { ">", Superior },
        { "=", Equality }
      };

    /// <summary>
    /// Not referenced by the comparators table; Equality does the same comparison.
    /// </summary>
    static Comparator equal = (a, b) => a.Equals(b);

    /// <summary>
    /// Throws if a is null; boxed values of different types are never equal, so int 1 and float 1
    /// differ.
    /// </summary>
    public static bool Equality(object a, object b)
    {
      return a.Equals(b);
    }

    /// <summary>
    /// Unboxing casts need a boxed float; a boxed int or double throws an InvalidCastException.
    /// </summary>
    public static bool SuperiorOrEqual(object a, object b)
    {
      return ((float)a >= (float)b);
    }

    public static bool InferiorOrEqual(object a, object b)
    {
      return ((float)a <= (float)b);
    }
    public static bool Superior(object a, object b)
    {
      return ((float)a > (float)b);
    }
    public static bool Inferior(object a, object b)
    {
      return ((float)a < (float)b);
    }

    public static bool Different(object a, object b)
    {
      return !a.Equals(b);
    }
  }
}
