/*
 * Base class for deck entries that count turns. An entry holds its data and the deck that
 * registered it. Its cooldown and obsolescence are rolled between their minimum and maximum. They
 * are added to the creation turn to give the activation and obsolete turns. Consume moves the
 * creation turn to the current turn and rolls again.
 */
using UnityEngine;

namespace Swing.ELRIVIO
{
    /// <summary>
    /// Abstract class for entry points.
    /// </summary>
    public abstract class EntryPoint : UniqueObject<EntryPoint>
    {
        #region Accessors

        protected EntryPointData data;
        private Deck container;

        public Deck Container { get { return container; } }
        public string Name { get { return data.Name(); } }

        public int turn;
        public int cooldown = -1;
        public int minCooldown = -1;
        public int maxCooldown = -1;

        public int obsolescence = -1;
        public int minObso = -1;
        public int maxObso = -1;

        public bool oneTime = false;
        public bool mandatory = false;

        public int creationTurn = -1;
        /// <summary>
        /// For example, creation turn 4 with cooldown 5 gives activation turn 9.
        /// </summary>
        public int ActivationTurn { get { return cooldown + creationTurn; } }
        public int ObsoleteTurn { get { return obsolescence + creationTurn; } }

        #endregion

        /// <summary>
        /// Reset the cooldown and the obsolesence buffers.
        /// </summary>
        public void RandomizeTimers()
        {
            // The integer Random.Range leaves out its maximum, so 3 and 10 give 3 to 9, and -1 and
            // -1 give -1.
            cooldown = Random.Range(minCooldown, maxCooldown);
            obsolescence = Random.Range(minObso, maxObso);
        }

        #region Call on New Turn

        public EntryPointData GetData()
        {
            return data;
        }

        public void Register(Deck deck)
        {
            container = deck;
        }

        public void Unregister()
        {
            container = null;
        }

        #endregion

        /// <summary>
        /// fired up when consumed : it updates its timers along the deck
        /// </summary>
        public void Consume()
        {
            // Uses the turn field, which must already hold the current turn for the new timers to
            // count from it.
            creationTurn = turn;
            RandomizeTimers();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
