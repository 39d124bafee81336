/*
 * Represents a falling rune that plays a hit sound on fast collisions, swaps to an accepted or
 * refused sprite with a matching sound, removes itself, or switches to a non-bouncing physics
 * material. Start caches the Rigidbody2D and SpriteRenderer that every other method relies on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Swing.ELRIVIO
{
    public class FallingRune : MonoBehaviour
    {
        private Rigidbody2D rigidBody2D;
        public PhysicsMaterial2D noBounceMaterial;
        public Sprite goodSprite;
        public Sprite badSprite;
        private SpriteRenderer spriteRenderer;

        void Start()
        {
            rigidBody2D = GetComponent<Rigidbody2D>();
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        void OnCollisionEnter2D(Collision2D col)
        {
            // Only impacts faster than 1 unit per second play the sound, so slow settling contacts
            // stay silent.
            if(rigidBody2D.velocity.magnitude > 1)
                AudioManager.PlaySFX("rune_falls_hit_alt");
        }

        public void TurnToBadRune()
        {
            spriteRenderer.sprite = badSprite;
            AudioManager.PlaySFX("hourglass_rune_refused");
        }
        
        public void TurnToGoodRune()
        {
            AudioManager.PlaySFX("hourglass_rune_accepted");
            spriteRenderer.sprite = goodSprite;
        }
        
        public void TurnToWeirdRune()
        {
            // Destroys the whole game object rather than swapping the sprite.
            Destroy(gameObject);
        }

        public void NoBounce()
        {
            rigidBody2D.sharedMaterial = noBounceMaterial;
        }
    }

}
