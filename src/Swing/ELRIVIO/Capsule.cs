/*
 * Drives a capsule gauge whose needle angle shows a consistency value, plus a rune ritual that
 * drops runes into good and bad trigger zones. Outside code sets consistency. RuneRitual spawns
 * one rune per elapsed day and reports each landing through the rune callbacks. FeedbackInsert
 * fades in an inset view and swings the needle from the displayed value to a fresh snapshot. Three
 * values share the work: consistency is the target, fakeConsistency is its last snapshot, and
 * currentConsistency is what the needle is drawn at. Init resets the gauge, rune lights and zones,
 * while Show, Hide, Stow and Unstow move the capsule in and out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.ELRIVIO
{
    public class Capsule : MonoBehaviour
    {
        public GameObject needle;
        public GameObject runePrefab;
        public GameObject runeSpawnPoint;
        public GameObject capsuleV;
        public Camera capsuleCam;
        public SpriteRenderer[] runeLights;

        public CapsuleZone goodZone;
        public CapsuleZone badZone;

        public Material capsuleInsertMat;
        public float minAlphaAdd;
        public float maxAlphaAdd;

        public AnimationCurve showCurve;
        public AnimationCurve hideCurve;
        public AnimationCurve showInsertCurve;
        public AnimationCurve hideInsertCurve;
        public AnimationCurve needleCurve;

        public Coroutine hideCoroutine;

        public float spawnSpread;

        public float multiplier;

        public float consistency = 0f;
        public float fakeConsistency = 0f;
        public float currentConsistency = 0f;
        /// <summary>
        /// Signed difference recorded by the last snapshot; FeedbackInsertCoroutine uses its sign
        /// to pick a sound.
        /// </summary>
        private float lastConsistencyChange = 0f;

        [ReadOnly, SerializeField]
        private float smoothConsistency = 0f;
        public float smoothing = 0.7f;

        private int totalRuneCount;
        /// <summary>
        /// Index of the next rune light to switch off; Init resets it to zero and each
        /// ShutRuneLight advances it by one.
        /// </summary>
        private int currentRuneCount;

        public System.Action<int> onGoodRune;
        public System.Action<int> onBadRune;
        public System.Action onWeirdRune;
        public System.Action onManyRunes;

        public void SetConsistency(float _value, bool _silent)
        {
            consistency = _value;
        }

        /// <summary>
        /// Snapshots consistency and keeps the change since the previous snapshot; with consistency
        /// 5 and fakeConsistency 2, lastConsistencyChange becomes 3 and fakeConsistency becomes 5.
        /// </summary>
        private void RefreshFakeConsistency()
        {
            lastConsistencyChange = consistency - fakeConsistency;
            fakeConsistency = consistency;
        }

        /// <summary>
        /// Local y of the capsule when stowed; showedY is read in Awake from this object's placed
        /// position.
        /// </summary>
        public float hiddenY = -15f;
        private float showedY = 0f;

        public bool stowed = true;

        private void Awake()
        {
            showedY = transform.localPosition.y;
            // The insert material starts at its minimum alpha offset, matching the end state of
            // HideInsert.
            capsuleInsertMat.SetFloat("_AlphaAdd", minAlphaAdd);
        }

        /// <summary>
        /// Relights every rune light, resets the rune index, snaps the needle, destroys runes left
        /// in both zones and turns off the capsule camera; goodCount and badCount are not reset
        /// here.
        /// </summary>
        public void Init()
        {
            consistency = 0;
            fakeConsistency = 0;
            totalRuneCount = runeLights.Length;
            currentRuneCount = 0;
            foreach (SpriteRenderer sr in runeLights)
            {
                sr.enabled = true;
            }
            ForceUpdateNeedle();
            goodZone.Empty();
            badZone.Empty();
            capsuleCam.enabled = false;
        }

        [ContextMenu("Update Needle Position")]
        void ForceUpdateNeedle()
        {
            // The needle turns about z by consistency times -multiplier; with consistency 3 and
            // multiplier 10 it sits at -30 degrees.
            needle.transform.eulerAngles = Vector3.forward * currentConsistency * -multiplier;
        }

        /// <summary>
        /// Animates the needle from the displayed value to the snapshot along needleCurve, then
        /// records the snapshot as displayed; LerpUnclamped lets a curve that overshoots 0 or 1
        /// swing the needle past either end.
        /// </summary>
        IEnumerator NeedleAdjust()
        {
            ForceUpdateNeedle();
            float targetEuler = fakeConsistency * -multiplier;
            float baseEuler = currentConsistency * -multiplier;
            yield return this.Process<bool>(2f, 0f,
                (t, args) =>
                {
                    needle.transform.eulerAngles = Vector3.forward * Mathf.LerpUnclamped(baseEuler, targetEuler, t);
                }, needleCurve);

            currentConsistency = fakeConsistency;
        }

        public void RuneRitual(int daysElapsed, System.Action onFinish)
        {
            StartCoroutine(RuneRitualCoroutine(daysElapsed, onFinish));
        }

        IEnumerator RuneRitualCoroutine(int daysElapsed, System.Action onFinish)
        {
            // A zero day count still launches one rune.
            if(daysElapsed == 0)
            {
                daysElapsed = 1;
            }
            int i = daysElapsed;

            // Snapshots consistency and snaps the needle to it without animation before the
            // capsule slides in.
            RefreshFakeConsistency();
            currentConsistency = fakeConsistency;
            ForceUpdateNeedle();

            yield return Show();
            yield return new WaitForSeconds(2);
            Coroutine[] allRunes = new Coroutine[daysElapsed];
            // Clearing the zone callbacks drops handlers left by earlier rituals, since each rune
            // adds its own handlers with +=.
            goodZone.onTrigger = null;
            badZone.onTrigger = null;
            // The post-decrement fills allRunes from the end: with 3 days it starts runes into
            // slots 2, 1 and 0, half a second apart.
            while (i-- > 0)
            {
                allRunes[i] = StartCoroutine(LaunchAndWaitRune());
                yield return new WaitForSeconds(0.5f);
            }
            // Waits until every rune has resolved or timed out.
            for (int r = 0; r < allRunes.Length; r++)
            {
                yield return allRunes[r];
            }
            if(daysElapsed > 1)
            {
                onManyRunes?.Invoke();
            }
            yield return new WaitForSeconds(0.5f);

            // Consistency returns to zero, and the snapshot and displayed value follow it.
            consistency = 0;
            RefreshFakeConsistency();
            currentConsistency = fakeConsistency;

            onFinish();
        }

        /// <summary>
        /// Spawns one rune and waits up to 5 seconds for it to enter a zone; a rune that enters
        /// neither becomes a weird rune.
        /// </summary>
        IEnumerator LaunchAndWaitRune()
        {
            bool triggered = false;
            bool? isGood = null;
            ShutRuneLight();
            FallingRune fallingRune = InstantiateRune().GetComponent<FallingRune>();

            float timeOut = 5f;
            // Every rune in a ritual subscribes to both zones, so each handler checks that the
            // entering object is its own rune before counting it.
            goodZone.onTrigger += (g) =>
            {
                if(fallingRune.gameObject == g)
                {
                    // goodCount and badCount reach the callbacks as running totals across all
                    // runes.
                    goodCount++;
                    onGoodRune?.Invoke(goodCount);
                    triggered = true;
                    isGood = true;
                }
            };
            badZone.onTrigger += (g) =>
            {
                if (fallingRune.gameObject == g)
                {
                    badCount++;
                    onBadRune?.Invoke(badCount);
                    triggered = true;
                    isGood = false;
                }
            };
            while (!triggered && timeOut > 0f)
            {
                timeOut -= Time.deltaTime;
                yield return null;
            }

            fallingRune.NoBounce();
            yield return new WaitForSeconds(2);

            if(fallingRune != null)
            {
                if (isGood == null)
                {
                    fallingRune.TurnToWeirdRune();
                    onWeirdRune?.Invoke();
                }
                else if (isGood.Value == true)
                {
                    fallingRune.TurnToGoodRune();
                }
                else if (isGood.Value == false)
                {
                    fallingRune.TurnToBadRune();
                }
            }
        }

        /// <summary>
        /// Consumes the next rune light. runeId copies the index so the scheduled callbacks, which
        /// run after currentRuneCount has advanced, still toggle the same light; given 0.08 and
        /// 0.1, they re-enable it and then disable it again.
        /// </summary>
        public void ShutRuneLight()
        {
            totalRuneCount -= 1;
            int runeId = currentRuneCount;
            runeLights[runeId].enabled = false;
            this.Schedule(() =>
            {
                runeLights[runeId].enabled = true;
            }, 0.08f);
            this.Schedule(() =>
            {
                runeLights[runeId].enabled = false;
            }, 0.1f);
            currentRuneCount += 1;
        }

        int goodCount = 0;
        int badCount = 0;

        public void FeedbackInsert(System.Action onFinish)
        {
            StartCoroutine(FeedbackInsertCoroutine(onFinish));
        }

        /// <summary>
        /// Enables the capsule camera while the inset fades in, then animates the needle toward the
        /// new snapshot.
        /// </summary>
        IEnumerator FeedbackInsertCoroutine(System.Action onFinish)
        {
            capsuleCam.enabled = true;
            ForceUpdateNeedle();
            yield return ShowInsert();

            yield return new WaitForSeconds(0.3f);

            RefreshFakeConsistency();
            // NeedleAdjust is started but not awaited, so its 2-second swing plays during the
            // 3.5-second wait below.
            StartCoroutine(NeedleAdjust());

            // No sound plays when consistency is unchanged since the last snapshot.
            if (lastConsistencyChange != 0f)
            {
                Debugger.NumericFeedback("Consistency", lastConsistencyChange);
                if(lastConsistencyChange > 0f)
                {
                    AudioManager.PlaySFX("consistencyBonus");
                }
                else
                {
                    AudioManager.PlaySFX("consistencyMalus");
                }
            }

            yield return new WaitForSeconds(3.5f);

            yield return HideInsert();

            capsuleCam.enabled = false;

            onFinish?.Invoke();
        }

        [ContextMenu("Instantiate Rune")]
        GameObject InstantiateRune()
        {
            // Places the rune at the spawn point shifted along x by a random amount within plus or
            // minus spawnSpread, with a random z rotation, as a child of the spawn point.
            return Instantiate(runePrefab, runeSpawnPoint.transform.position + (Vector3.right * Random.Range(-spawnSpread, spawnSpread)), Quaternion.Euler(0, 0, Random.Range(0f, 360f)), runeSpawnPoint.transform);
        }

        [ContextMenu("Stow")]
        public void Stow()
        {
            stowed = true;
            if (hideCoroutine != null)
            {
                StopCoroutine(hideCoroutine);
            }
            capsuleV.transform.localPosition = Vector2.up * hiddenY;
        }

        [ContextMenu("Unstow")]
        public void Unstow()
        {
            stowed = false;
            capsuleV.transform.localPosition = Vector2.up * showedY;
        }

        /// <summary>
        /// Starts the slide to hiddenY only when the capsule is not already stowed; otherwise it
        /// returns null, and yielding null waits a single frame.
        /// </summary>
        public Coroutine Hide()
        {
            if (!stowed)
            {
                stowed = true;
                hideCoroutine = this.Process<bool>(1f, 0f, (t, args) =>
                {
                    capsuleV.transform.localPosition = Vector2.up * Mathf.Lerp(showedY, hiddenY, t);
                }, hideCurve);
                return hideCoroutine;
            }
            return null;
        }

        /// <summary>
        /// Mirrors Hide, but snaps the needle first so it already reads correctly as the capsule
        /// appears.
        /// </summary>
        public Coroutine Show()
        {
            if (stowed)
            {
                stowed = false;
                ForceUpdateNeedle();
                return this.Process<bool>(1f, 0f, (t, args) =>
                {
                    capsuleV.transform.localPosition = Vector2.up * Mathf.Lerp(hiddenY, showedY, t);
                }, showCurve);
            }
            return null;
        }

        /// <summary>
        /// Fades the material's _AlphaAdd from minAlphaAdd to maxAlphaAdd; HideInsert runs the same
        /// fade in reverse.
        /// </summary>
        public Coroutine ShowInsert()
        {
            return this.Process<bool>(1f, 0f, (t, args) =>
            {
                capsuleInsertMat.SetFloat("_AlphaAdd", Mathf.Lerp(minAlphaAdd, maxAlphaAdd, t));
            }, showInsertCurve);
        }

        public Coroutine HideInsert()
        {
            return this.Process<bool>(1f, 0f, (t, args) =>
            {
                capsuleInsertMat.SetFloat("_AlphaAdd", Mathf.Lerp(maxAlphaAdd, minAlphaAdd, t));
            }, hideInsertCurve);
        }
    }
}
