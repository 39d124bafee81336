/*
 * On start, sets the SpriteRenderer's sprite to an entry of sprites picked by
 * Toolkit.WeightedRandomId from weights, seeded by the position scaled by 2000 and rounded;
 * weights are indexed in step with sprites.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Swing.ELRIVIO
{
    public class RandomSprite : MonoBehaviour
    {
        public Sprite[] sprites;
        public List<float> weights;

        void Start()
        {
            SpriteRenderer renderer = GetComponent<SpriteRenderer>();
            renderer.sprite = sprites[
                Toolkit.WeightedRandomId(weights,
                    new int[]
                    {
                        Mathf.RoundToInt(transform.position.x * 2000f), Mathf.RoundToInt(transform.position.y * 2000f), 0
                    }
                )];
        }
    }
}
