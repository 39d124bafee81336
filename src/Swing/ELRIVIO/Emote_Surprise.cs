/*
 * Plays a short surprise pop and then removes its object. In each blink period, the scale grows
 * from 2 to 3.5 and the sprite fades in from clear to white, then both start over. With the
 * defaults of 0.2 and 1 that is five pops before the object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.ELRIVIO
{
    public class Emote_Surprise : MonoBehaviour {

        SpriteRenderer sprite;
        public float blinkDuration = 0.2f;
        public float totalDuration = 1f;
        bool onOff = false;

        void Start () {
            sprite = GetComponent<SpriteRenderer>();
            StartCoroutine(Surprise());
        }

        IEnumerator Surprise()
        {
            sprite.color = Color.clear;
            float beginTime = Time.time;
            float lerp;
            while (Time.time < beginTime + totalDuration)
            {
                lerp = ((Time.time - beginTime) % blinkDuration) / blinkDuration;
                transform.localScale = Vector3.one * Mathf.Lerp(2f, 3.5f, lerp);
                sprite.color = Color.Lerp(Color.clear, Color.white, lerp);
                yield return null;
            }
            Destroy(gameObject);
        }
    }
}
