/*
 * On wake, optionally flips the object's scale on X and/or Y by a sign drawn from a hash of its
 * position, so placement decides the mirroring, then removes this component.
 */
using UnityEngine;

namespace Swing.ELRIVIO
{
    public class RandomMirrorSprite : MonoBehaviour
    {
        public bool mirrorX, mirrorY;


        private void Awake()
        {
            Vector3 newScale = transform.localScale;
            // Position times 200, rounded, is the seed; the last argument, 0 or 1, keeps the two
            // axes' draws apart, and *2-1 maps a draw of 0 to -1 and 1 to +1.
            if (mirrorX)
                newScale.x *= Toolkit.xxHashRandom.Range(0, 2,
                    Mathf.RoundToInt(transform.position.x * 200f), Mathf.RoundToInt(transform.position.y * 200f), 0) *
                              2 - 1;
            if (mirrorY)
                newScale.y *= Toolkit.xxHashRandom.Range(0, 2,
                    Mathf.RoundToInt(transform.position.x * 200f), Mathf.RoundToInt(transform.position.y * 200f), 1) *
                              2 - 1;

            transform.localScale = newScale;
            Destroy(this);
        }
    }
}
