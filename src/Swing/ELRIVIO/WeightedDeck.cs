/*
 * Builds a deck from a builder by wrapping each quest and each nested deck builder in a token that
 * carries the builder's weight. DeckPick passes each token's Weight() to Toolkit.WeightedRandom.
 */
using System;
using UnityEngine;

namespace Swing.ELRIVIO
{
	[Serializable]
	public class WeightedDeck : Deck
	{
		public WeightedDeck (string _name)
		{
			name = _name;
		}

		/// <summary>
		/// Nested builders are built recursively, so a tree of builders becomes a tree of decks for
		/// DrawQuest to descend.
		/// </summary>
		public WeightedDeck (WeightedDeckBuilder builder)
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
			UpdateEntryPoints(turn);
		}


		protected override EntryPoint DeckPick ()
		{
			return Toolkit.WeightedRandom(tokens, a => a.Weight(), Toolkit.GetRandomIterator());
		}
	}
}
