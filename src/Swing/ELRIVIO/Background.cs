/*
 * Data asset, created from the asset menu, that groups a sprite, a cosmetics prefab, an ambience
 * clip, a texture and a realtime-scene flag.
 */
using UnityEngine;

namespace Swing.ELRIVIO {
    [CreateAssetMenu(fileName = "New Background", menuName = "ELRIVIO/Graphic/Background", order = 10)]
    public class Background : ScriptableObject
    {
        public Sprite sprite;
        public GameObject cosmeticsPrefab;
        public AudioClip ambiance;
        public Texture lutTexture;
        public bool realtimeScene = false;
    }
}
