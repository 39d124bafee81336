/*
 * Builds a deck from a builder by wrapping each quest and each nested deck builder in a token that
 * carries its weight, then activates the tokens. DeckPick takes the front token and moves it to
 * the back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.ELRIVIO
{
	[Serializable]
	public class ShuffledDeck : Deck
	{
	
		public ShuffledDeck (string _name)
		{
			name = _name;
		}

		public ShuffledDeck (ShuffledDeckBuilder builder)
		{
			foreach (QuestBuilder questBuilder in builder.Quests)
			{
				Quest _quest = new Quest(questBuilder);
				AddEntryPoint(new Token(_quest, turn, questBuilder.weight, -1, -1, -1, -1, 0, false));
			}
			foreach (ShuffledDeckBuilder shuffled in builder.ShuffledDecks)
			{
				ShuffledDeck _shuffledDeck = new ShuffledDeck(shuffled);
				AddEntryPoint(new Token(_shuffledDeck, turn, shuffled.Weight, -1, -1, -1, -1, 0, false));
			}
			foreach (WeightedDeckBuilder weighted in builder.WeightedDecks)
			{
				WeightedDeck _weightedDeck = new WeightedDeck(weighted);
				AddEntryPoint(new Token(_weightedDeck, turn, weighted.Weight, -1, -1, -1, -1, 0, false));
			}
			name = builder.name;
			ShuffleDeck();
			// Tokens enter the tokens list only here, each at a random index.
			UpdateEntryPoints(turn);
		}

		protected override EntryPoint DeckPick ()
		{
			// Pick calls this only when tokens is non-empty; [A,B,C] yields A and leaves [B,C,A].
			Token target = tokens[0];
			tokens.Remove(target);
			tokens.Add(target);
			return target;
		}

		public void ShuffleDeck()
		{
			Debug.Log("Shuffle");
			Toolkit.Shuffle(tokens);
		}
	}
}
