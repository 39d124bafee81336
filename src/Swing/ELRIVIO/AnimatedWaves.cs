/*
 * Bobs each active SpriteRenderer under this object, itself included, by starting one endless
 * coroutine per sprite in Start. Each coroutine alternately adds and removes offset on the
 * sprite's world position, with its own random period in [speedMin, speedMax], so the waves move
 * out of step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.ELRIVIO {
    public class AnimatedWaves : MonoBehaviour
    {
        private SpriteRenderer[] waves;
        public Vector3 offset = Vector3.right * 0.1f;
        public float speedMin = 0.3f, speedMax = 0.6f;

        // Start is called before the first frame update
        void Start()
        {
            waves = GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer wave in waves)
            {
                StartCoroutine(WaveAnim(wave.gameObject, Random.value, Random.Range(speedMin, speedMax)));
            }
        }
        IEnumerator WaveAnim(GameObject wave, float phase, float frequency)
        {
            // The start delay is a random phase in [0,1] times the period: with period 0.5 and
            // phase 0.4, the first shift comes after 0.2 s.
            yield return new WaitForSeconds(phase * frequency);

            while (true)
            {
                wave.transform.position += offset;
                yield return new WaitForSeconds(frequency);
                wave.transform.position -= offset;
                yield return new WaitForSeconds(frequency);
            }
        }
    }

}
