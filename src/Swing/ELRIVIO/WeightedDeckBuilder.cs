/*
 * Holds a deck definition made as an editor asset, listing quests, shuffled decks, nested weighted
 * decks and a weight, which Build turns into a WeightedDeck by passing the builder itself to its
 * constructor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Swing.ELRIVIO
{
    [CreateAssetMenu(fileName = "Weighted-deck", menuName = "ELRIVIO/Decks/Weighted-deck", order = 5)]
    [System.Serializable]
    public class WeightedDeckBuilder : Builder<WeightedDeck>
    {
        [SerializeField] private List<QuestBuilder>            quests;
        [SerializeField] private List<ShuffledDeckBuilder>     shuffledDecks;
        /// <summary>
        /// A weighted deck can list other weighted deck builders, so decks may nest inside one
        /// another.
        /// </summary>
        [SerializeField] private List<WeightedDeckBuilder>     weightedDecks;
        [SerializeField] private float                         weight = 1.0f;
        
        public List<QuestBuilder>                              Quests        => quests;
        public List<ShuffledDeckBuilder>                       ShuffledDecks => shuffledDecks;
        public List<WeightedDeckBuilder>                       WeightedDecks => weightedDecks;
        public float                                           Weight        => weight;

        public override WeightedDeck Build()
        {
            return new WeightedDeck(this);
        }
    }
}
