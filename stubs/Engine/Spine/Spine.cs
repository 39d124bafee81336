// Stand-in for the Spine animation runtime (Spine, Spine.Unity): an animation renderer. It plays
// nothing; it keeps the animation set on each track so that the game's calls run.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    /// <summary>An animation placed on a track, with the times it starts and ends.</summary>
    public class TrackEntry
    {
        public string animationName;
        public bool loop;
        public float AnimationStart;
        public float AnimationEnd = 1f;
    }

    /// <summary>The animations set on each track, latest last.</summary>
    public class AnimationState
    {
        public readonly Dictionary<int, List<TrackEntry>> tracks = new Dictionary<int, List<TrackEntry>>();

        public TrackEntry SetAnimation(int _track, string _name, bool _loop)
        {
            var entry = new TrackEntry { animationName = _name, loop = _loop };
            tracks[_track] = new List<TrackEntry> { entry };
            return entry;
        }

        public TrackEntry AddAnimation(int _track, string _name, bool _loop, float _delay)
        {
            var entry = new TrackEntry { animationName = _name, loop = _loop };
            if (!tracks.ContainsKey(_track))
            {
                tracks[_track] = new List<TrackEntry>();
            }
            tracks[_track].Add(entry);
            return entry;
        }

        public TrackEntry SetEmptyAnimation(int _track, float _mixDuration)
        {
            tracks.Remove(_track);
            return new TrackEntry();
        }
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        public Spine.AnimationState AnimationState = new Spine.AnimationState();

        public Spine.AnimationState state
        {
            get { return AnimationState; }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAnimation : PropertyAttribute
    {
    }
}
