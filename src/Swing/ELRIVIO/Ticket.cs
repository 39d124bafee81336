using UnityEngine;

namespace Swing.ELRIVIO
{
    /// <summary>
    /// Standard entry points which input one encounter into the randomizer
    /// </summary>
    [System.Serializable]
    public class Ticket : EntryPoint
    {
        #region Accessors

        public int priority = 0;
        public int delayPriority = 10;
        public int overtimePriority = 100;

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_data">EntryPoint data.</param>
        /// <param name="_turn">Emission turn.</param>
        /// <param name="_minCooldown">Minimum cooldown : how many turns before becoming triable if no obsolescence flag.</param>
        /// <param name="_maxCooldown">Maximum cooldown.</param>
        /// <param name="_minObso">Minimum Obsolescence flag : at the end, encounter is deleted.</param>
        /// <param name="_maxObso">Maximum Obsolescence flag.</param>
        public Ticket(EntryPointData _data, int _turn, int _minCooldown = 3, int _maxCooldown = 10, int _minObso = -1, int _maxObso = -1, int _prio = 1, int _delayPrio = 1, bool _oneTime = false)
        {
            data = _data;
            creationTurn = _turn;
            minCooldown = _minCooldown;
            maxCooldown = _maxCooldown;
            minObso = _minObso;
            maxObso = _maxObso;
            // Uses the bounds just set, so timers must be randomized after them.
            RandomizeTimers();

            priority = _prio;
            delayPriority = _delayPrio;

            oneTime = _oneTime;
        }

        /// <summary>
        /// The higher the priority is, the most chance this encounter HAS to appear.
        /// </summary>
        /// <param name="turn">Current turn.</param>
        /// <returns>Priority of the encounter.</returns>
        public int Priority(int turn) // higher is better
        {
            int delayedPriority = delayPriority * Mathf.Max(turn - ActivationTurn, 0);
            int overtimedPriority = obsolescence > -1 ? overtimePriority * Mathf.Max(turn - ObsoleteTurn, 0) : 0;

            return priority + delayedPriority + overtimedPriority;
        }
    }
}
