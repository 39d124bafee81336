/*
 * Keeps a pool of AudioSources on its own object and plays sounds through static calls that go to
 * the last instance to run Awake. Awake builds the pool and the name lookups. Each play takes the
 * next free source round-robin and returns its pool index, and StopSFX later uses that index to
 * fade and stop the slot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Swing.ELRIVIO {
    public class AudioManager : MonoBehaviour
    {
        [System.Serializable]
        public class SFX
        {
            public string name;
            public List<AudioClip> clips = new List<AudioClip>();
            public float volume = 0.5f;
        }
        /// <summary>
        /// Pool size. It must be at least 1, because GetNewSource takes indices modulo this count.
        /// </summary>
        public int sourceCount;
        AudioSource[] sources;
        int currentSource = 0;

        static AudioManager instance;

        public List<SFX> sfxList, ambList;
        Dictionary<string, SFX> sfxFinder = new Dictionary<string, SFX>();
        Dictionary<string, SFX> ambFinder = new Dictionary<string, SFX>();

        void Awake()
        {
            // The static methods reach this object through instance, so they fail until an
            // AudioManager has run Awake.
            instance = this;

            sources = new AudioSource[sourceCount];

            for (int i = 0; i < sourceCount; i++)
                sources[i] = gameObject.AddComponent<AudioSource>();

            sfxFinder.Clear();
            // Dictionary.Add throws on a repeated name, so each entry needs a distinct name.
            foreach (SFX s in sfxList)
                sfxFinder.Add(s.name, s);

            ambFinder.Clear();
            foreach (SFX s in ambList)
                ambFinder.Add(s.name, s);
        }

        public static int PlaySFX(string s, bool loop = false)
        {
            return instance.PlaySFX_Internal(s, loop);
        }

        public static int PlaySFX(AudioClip _clip, bool loop = false, float fadeDuration = 0)
        {
            return instance.PlaySFX_Internal(_clip, loop, fadeDuration);
        }

        public static void StopSFX(int id, float duration)
        {
            instance.StopSFX_Internal(id, duration);
        }

        private int PlaySFX_Internal(string s, bool loop)
        {
            int id;

            AudioSource source = GetNewSource(out id);

            try
            {
                source.loop = loop;
                // Stored volumes are doubled, so the default 0.5 plays at 1.0.
                source.volume = sfxFinder[s].volume * 2f;
                source.clip = sfxFinder[s].clips.ToArray().GetRandom(Toolkit.GetRandomIterator());
                source.Play();
                return id;
            }
            catch
            {
                // Any failure above, including an unknown name, is rethrown naming the requested
                // SFX.
                throw new System.Exception("SFX does not exist : " + s);
            }

        }
        private int PlaySFX_Internal(AudioClip _clip, bool loop = false, float fadeDuration = 0)
        {
            int id;

            AudioSource source = GetNewSource(out id);

            source.loop = loop;
            source.volume = 0.5f;
            source.clip = _clip;
            source.Play();

            return id;
        }
        /// <summary>
        /// The fade scales the volume captured at the start, so it falls linearly to silence. Stop
        /// is then called after the duration.
        /// </summary>
        private void StopSFX_Internal(int id, float duration)
        {
            float vol = sources[id].volume;

            // vol is read once, so each step scales the starting level: with vol 0.8 and i at 0.5,
            // the volume becomes 0.4.
            this.Process<bool>(duration, 0, (i, j) => { sources[id].volume = (1 - i) * vol; });

            this.Schedule(() => { sources[id].Stop(); }, duration);
        }

        AudioSource GetNewSource(out int id)
        {
            AudioSource source;
            int iterator = sourceCount;
            // Starts one past the last used index and skips playing sources, trying at most
            // sourceCount + 1 slots. If all are busy, the counter ends below zero, the error is
            // logged and the last busy source checked is returned anyway.
            do
            {
                source = sources[(++currentSource) % sourceCount];
            } while (source.isPlaying && iterator-- > 0);



            if (iterator <= 0)
                Debug.LogError("Sound sources overload");

            id = currentSource % sourceCount;
            return source;
        }
    }
}
