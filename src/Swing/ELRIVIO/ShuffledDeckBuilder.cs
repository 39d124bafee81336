/*
 * Asset describing a shuffled deck: its quests, nested shuffled and weighted decks, and a weight
 * that defaults to 1. Build passes the builder itself to the ShuffledDeck constructor, and the
 * read-only properties expose its serialized lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.ELRIVIO
{
	[Serializable]
	[CreateAssetMenu(fileName = "Shuffle-deck", menuName = "ELRIVIO/Decks/Shuffle-deck", order = 4)]
	public class ShuffledDeckBuilder : Builder<ShuffledDeck>
	{
		[SerializeField]
		private List<QuestBuilder> quests;
		[SerializeField]
		private List<ShuffledDeckBuilder> shuffledDecks;
		[SerializeField]
		private List<WeightedDeckBuilder> weightedDecks;
		[SerializeField]
		private float weight = 1f;

		public List<QuestBuilder> Quests { get { return quests; } }
		public List<ShuffledDeckBuilder> ShuffledDecks { get { return shuffledDecks; } }
		public List<WeightedDeckBuilder> WeightedDecks { get { return weightedDecks; } }
		public float Weight { get { return weight; } }

		public override ShuffledDeck Build()
		{
			return new ShuffledDeck(this);
		}
	}
}
