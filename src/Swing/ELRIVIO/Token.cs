/*
 * Holds a weighted entry point whose pick weight grows with how long it has waited. The
 * constructor stores its data and cooldown and obsolescence bounds, then draws timers via
 * RandomizeTimers. Weight() combines the base weight with delay and overtime multipliers.
 */
using UnityEngine;

namespace Swing.ELRIVIO
{
    [System.Serializable]
    public class Token : EntryPoint
    {
        // Some tokens are more likely to be picked than others
        private float weight = 1;
        public float delayWeight = 0;
        public float overtimeWeight = 100;

        public Token(EntryPointData _data, int _turn, float _weight, int _minCooldown = 3, int _maxCooldown = 10, int _minObso = -1, int _maxObso = -1, float _delayWeight = 0, bool _oneTime = false)
        {
            data = _data;

            creationTurn = _turn;

            minCooldown = _minCooldown;
            maxCooldown = _maxCooldown;
            minObso = _minObso;
            maxObso = _maxObso;
            RandomizeTimers();

            weight = _weight;
            delayWeight = _delayWeight;
            oneTime = _oneTime;
        }

        public float Weight()
        {
            // An empty Deck yields zero weight regardless of the multipliers.
            if (data is Deck && ((Deck)data).IsEmpty())
                return 0;

            // Grows linearly per turn past activation. For example, delayWeight 0.5, turn 7 and
            // ActivationTurn 4 give 1 + 0.5*3 = 2.5. Earlier turns clamp to 1.
            float delayMultiplier = 1 + delayWeight * Mathf.Max(turn - ActivationTurn, 0);
            // An obsolescence of -1 disables this. Otherwise two turns past ObsoleteTurn with
            // overtimeWeight 100 gives 201.
            float obsolescenceMultiplier = obsolescence > -1 ? 1 + overtimeWeight * Mathf.Max(turn - ObsoleteTurn, 0) : 1;

            return weight * delayMultiplier * obsolescenceMultiplier;
        }
    }
}
