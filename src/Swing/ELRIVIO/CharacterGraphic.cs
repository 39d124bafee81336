/*
 * Drives one character's on-screen visuals. In Awake it registers the instance in a shared static
 * list, indexes its symbol sprites by lower-cased name, collects its renderers and parents itself
 * under the scene panel's interior or exterior. ApplyEmote is the entry point: it maps an emote
 * type onto a fade, a reparent, a spawned surprise prefab or Spine animations on track 0, and
 * reports through its out parameter how long the caller should wait. Blinking is a coroutine that
 * plays an additive clip on track 1; laugh and generic emotes stop it, and idle or laugh restart
 * it when blink is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine;

namespace Swing.ELRIVIO
{
    public class CharacterGraphic : MonoBehaviour
    {
        /// <summary>
        /// Every instance adds itself in Awake and removes itself in OnDestroy; ClearAllCharacters
        /// empties the list at once.
        /// </summary>
        public static List<CharacterGraphic> activeCharacterGraphics = new List<CharacterGraphic>();

        /// <summary>
        /// Null while no blink loop runs; ResumeBlink starts a loop only when it is null, and
        /// StopBlink nulls it after stopping.
        /// </summary>
        private Coroutine eyeblinkCoroutine;

        /// <summary>
        /// Filled in Awake from symbols and read by HeadBump's scheduled sprite swap.
        /// </summary>
        private Dictionary<string, Sprite> symbolFinder = new Dictionary<string, Sprite>();
        public Spine.Unity.SkeletonAnimation skeletonAnimation;
        public GameObject surprisePrefab;
        [Spine.Unity.SpineAnimation]
        public string suspiciousAnim, smileAnim, idleAnim;
        public bool defaultIsInside;
        [HideInInspector]
        public bool isInside;
        public bool isSpineAsset;

        /// <summary>
        /// Show and Hide fade only when this flag actually changes, so a repeated call returns a
        /// zero duration.
        /// </summary>
        public bool hidden = true;
        public bool blink;
        public float showHideDuration = 0.5f;
        public AnimationCurve fadeCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        public float surpriseDuration = 1f;
        public SpriteRenderer symbolRenderer;
        public Sprite[] symbols;

        /// <summary>
        /// For Spine assets this holds every child renderer; otherwise it holds only this object's
        /// SpriteRenderer.
        /// </summary>
        private Renderer[] rend;

        private SceneManager scenePanel;

        private void Awake()
        {
            activeCharacterGraphics.Add(this);
            foreach(Sprite symbol in symbols)
            {
                // Keys are lower-cased, and HeadBump lower-cases its symbol name too; two sprites
                // whose names differ only by case make Add throw.
                symbolFinder.Add(symbol.name.ToLower(), symbol);
            }
            
            rend = isSpineAsset ? GetComponentsInChildren<Renderer>() : new Renderer[] { GetComponent<SpriteRenderer>() };
            scenePanel = GameObject.FindGameObjectWithTag("ScenePanel").GetComponent<SceneManager>();
            isInside = defaultIsInside;
            // worldPositionStays is false, so the local transform is kept under the new parent;
            // SetSiblingIndex(1) then makes it the second child.
            transform.SetParent((isInside ? scenePanel.interior : scenePanel.exterior).transform, false);
            transform.SetSiblingIndex(1);

            foreach(var r in rend)
            {
                // Non-sprite (Spine mesh) renderers get alpha zero on the shared material, which
                // also changes every other renderer using that material.
                if(r != null && !(r is SpriteRenderer))
                {
                    if(r.sharedMaterial != null)
                        r.sharedMaterial.color = new Color(1, 1, 1, 0);
                }
                else if(r is SpriteRenderer)
                {
                    // Sprite renderers reset the shared material to white, then clear a
                    // per-instance material copy if the asset is Spine or starts hidden.
                    r.sharedMaterial.color = Color.white;

                    if(isSpineAsset || hidden)
                        ((SpriteRenderer)r).material.color = Color.clear;
                }
            }
        }

        private void Start()
        {
            if(blink)
            {
                eyeblinkCoroutine = StartCoroutine(Eyeblink());
            }
        }

        private void OnDestroy()
        {
            activeCharacterGraphics.Remove(this);
        }

        private IEnumerator Eyeblink(float _delay = 0)
        {
            if(_delay > 0)
            {
                yield return new WaitForSeconds(_delay);
            }

            // Loops until the coroutine is stopped or the object is destroyed: it waits 2 to 4 s,
            // then plays the non-looping blink_add on track 1, over track 0.
            while(true)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 4f));

                skeletonAnimation.state.SetAnimation(1, "blink_add", false);                
            }
        }


        // Utility
        public static void ClearAllCharacters()
        {
            // Destroy is deferred to the end of the frame, so OnDestroy's Remove runs after the
            // Clear below and never changes the list during this loop.
            foreach(var cg in activeCharacterGraphics)
            {
                Destroy(cg.gameObject);
            }
            activeCharacterGraphics.Clear();
        }

        public void ApplyEmote(Emote emote, out float _duration)
        {
            // Zeroed first, so every branch leaves a value for the caller to wait on.
            _duration = 0;

            switch(emote.type)
            {
                case EmoteType.SHOW:
                    Show(out _duration);
                    break;
                case EmoteType.HIDE:
                    Hide(out _duration);
                    break;
                case EmoteType.INSIDE:
                    Location(true, out _duration);
                    break;
                case EmoteType.OUTSIDE:
                    Location(false, out _duration);
                    break;
                case EmoteType.SURPRISE:
                    Surprise(out _duration);
                    break;
                case EmoteType.IDLE:
                    Idle(out _duration);
                    break;

                case EmoteType.SMILE_EMBARASSED:
                    GenericAnimationEmote("smile_embarassed", true, out _duration);
                    break;
                case EmoteType.SMILE:
                    GenericAnimationEmote("smile", true, out _duration);
                    break;
                case EmoteType.LAUGH:
                    Laugh(out _duration);
                    break;
                case EmoteType.HEAD_BUMP:
                    HeadBump(emote.argument, out _duration);
                    break;
                case EmoteType.ANIM:
                    GenericAnimationEmote(emote.argument, true, out _duration);
                    break;

                default: 
                    // The lower-cased enum name becomes the animation prefix, so
                    // GenericAnimationEmote plays name_start and then loops name_idle.
                    GenericAnimationEmote(emote.type.ToString().ToLower(), true, out _duration);
                    break;
            }


        }

        void Show(out float _duration)
        {
            if(hidden)
            {
                hidden = false;
                // Show_Step is the per-step callback; with showHideDuration 0.5, the caller waits
                // 0.5 s while the alpha rises.
                this.Process<bool>(showHideDuration, 0, Show_Step, fadeCurve);
                _duration = showHideDuration;
            }
            else
                _duration = 0;
        }

        public void ShowInstant()
        {
            hidden = false;
            // Calling the step directly with t = 1 sets full alpha at once; args can be null
            // because Show_Step ignores it.
            Show_Step(1, null);
        }
        
        void Hide(out float _duration)
        {
            if(!hidden)
            {
                hidden = true;
                this.Process<bool>(showHideDuration, 0, Hide_Step, fadeCurve);
                _duration = showHideDuration;
            }
            else
                _duration = 0;
        }

        void Surprise(out float _duration)
        {
            Instantiate(surprisePrefab, transform, false);
            // The prefab is spawned as a child, and the wait is the fixed surpriseDuration.
            _duration = surpriseDuration;
        }

        void Idle(out float _duration)
        {
            if(blink)
                ResumeBlink(0);
            this.skeletonAnimation.AnimationState.SetAnimation(0, "idle", true);
            _duration = 0.2f;
        }

        void StopBlink()
        {
            if(eyeblinkCoroutine != null)
            {
                StopCoroutine(eyeblinkCoroutine);
                eyeblinkCoroutine = null;
            }
            // Clearing track 1 with zero mix ends any blink already playing.
            this.skeletonAnimation.AnimationState.SetEmptyAnimation(1, 0f);
        }

        void ResumeBlink(float _delay)
        {
            if(eyeblinkCoroutine == null)
            {
                eyeblinkCoroutine = StartCoroutine(Eyeblink(_delay));
            }
        }

        void Laugh(out float _duration)
        {
            StopBlink();

            var laughStart = this.skeletonAnimation.AnimationState.SetAnimation(0, "laugh_start", false);
            // The caller waits only 0.2 s, not the whole clip.
            _duration = 0.2f;
            // The queue delay is the clip length, so idle starts right as laugh_start ends.
            // A blinking character resumes after the same delay, for example 1.5 s for a 1.5 s clip.
            this.skeletonAnimation.AnimationState.AddAnimation(0, "idle", true, laughStart.AnimationEnd - laughStart.AnimationStart);

            if(blink)
                ResumeBlink(laughStart.AnimationEnd - laughStart.AnimationStart);
        }

        void HeadBump(string symbol, out float _duration)
        {
            var headbump = this.skeletonAnimation.AnimationState.SetAnimation(0, "head bump", false);
            _duration = 0.2f;
            this.skeletonAnimation.AnimationState.AddAnimation(0, "idle", true, headbump.AnimationEnd - headbump.AnimationStart);

            // The symbol fades out over 0.2 s (alpha 1 - t). The sprite is swapped at 0.8 s, and
            // it fades back in over 0.2 s from 1.2 s. A name missing from symbolFinder throws when
            // the swap runs.
            this.Process<bool>(0.2f, 0, (t, args) => symbolRenderer.color = Color.Lerp(Color.clear, Color.white, 1 - t));
            this.Schedule(() => symbolRenderer.sprite = symbolFinder[symbol.ToLower()], 0.8f);
            this.Process<bool>(0.2f, 1.2f, (t, args) => symbolRenderer.color = Color.Lerp(Color.clear, Color.white, t));
        }

        void GenericAnimationEmote(string anim, bool noBlink, out float _duration)
        {
            var idle_anim = anim + "_idle";
            var start_anim = anim + "_start";

            var animStart = this.skeletonAnimation.AnimationState.SetAnimation(0, start_anim, false);
            this.skeletonAnimation.AnimationState.AddAnimation(0, idle_anim, true, animStart.AnimationEnd - animStart.AnimationStart);
            
            // Every call in ApplyEmote passes true, which stops blinking; false would restart it
            // at once.
            if(noBlink)
                StopBlink();
            else
                ResumeBlink(0);

            _duration = 0.2f;
        }

        void Location(bool inside, out float _duration)
        {
            isInside = inside;
            // Unlike Awake, this reparent leaves the sibling index unchanged.
            transform.SetParent(inside ? scenePanel.interior.transform : scenePanel.exterior.transform, false);
            _duration = 0f;
        }


        // The actual steps lets do it
        private void Show_Step(float t, bool[] args)
        {
            foreach(var r in rend)
            {
                // Mesh renderers change the shared material, and the rest change their own
                // material copy; t = 0.5 gives alpha 0.5.
                if(r is MeshRenderer)
                {
                    if(r.sharedMaterial != null)
                        r.sharedMaterial.color = new Color(1, 1, 1, t);
                }
                else
                    r.material.color = new Color(1, 1, 1, t);
            }
        }

        private void Hide_Step(float t, bool[] args)
        {
            foreach(var r in rend)
            {
                // This branches on isSpineAsset, not on the renderer type, and uses alpha 1 - t,
                // so t = 0.25 gives 0.75.
                if(isSpineAsset)
                {
                    if(r.sharedMaterial != null)
                        r.sharedMaterial.color = new Color(1, 1, 1, 1 - t);
                }
                else
                    r.material.color = new Color(1, 1, 1, 1 - t);
            }
        }
    }
}
