/*
 * Plays music clips on one AudioSource in response to queued commands. Awake builds a name lookup
 * from the tracklist, and Start launches a coroutine that drains the queue one command at a time,
 * playing the target clip and fading volume along fadeCurve. Command only enqueues, so callers
 * never wait on playback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Swing.ELRIVIO
{
	public class MusicManager : MonoBehaviour
	{
		[Serializable]
		public class Tracklist
		{
			public List<AudioClip> tracks;
		}

		public AudioSource source;
		public AnimationCurve fadeCurve;
		public UnityEngine.Object musicFolder;
		[ReadOnly] public Tracklist tracklist;

		private Dictionary<string, AudioClip> finder = new Dictionary<string, AudioClip>();
		private Queue<MusicCommand> commandQueue = new Queue<MusicCommand>();
		private MusicCommand currentCommand;
		private Coroutine currentCommandCoroutine;
		private string currentTrack;

		private void Awake()
		{
			BuildFinder();
		}

		private void Start()
		{
			StartCoroutine(ProcessQueue());
		}

		public void Command(MusicCommand cmd)
		{
			commandQueue.Enqueue(cmd);
		}

		private void BuildFinder()
		{
			finder.Clear();

			// Keys replace spaces with underscores, so "Main Theme" is found as "Main_Theme"; two
			// clips mapping to the same key make Add throw.
			foreach (var track in tracklist.tracks)
				finder.Add(track.name.Replace(' ', '_'), track);
		}

		private IEnumerator ProcessQueue()
		{
			while (true)
			{
				while (commandQueue.Count == 0)
					yield return null;

				while (commandQueue.Count > 0)
				{
					var peek = commandQueue.Peek();

					// Switching from one playing track to another first runs a fade-out command,
					// while the pending command stays queued for a later pass.
					if (peek.target != null && currentTrack != peek.target && currentTrack != null)
						currentCommand = MusicCommand.FadeOutCommand();
					else
						currentCommand = commandQueue.Dequeue();

					if (currentTrack != currentCommand.target)
					{
						currentTrack = currentCommand.target;

						var fadeIn = currentCommand.target != null;

						if (fadeIn)
						{
							source.loop = currentCommand.loop;

							AudioClip audioClip;
							if (finder.TryGetValue(currentCommand.target, out audioClip))
							{
								source.clip = finder[currentCommand.target];
								source.Play();
							}
							else
								Debug.LogError("Unable to find music " + currentCommand.target);
						}

						if (currentCommand.duration > 0)
							currentCommandCoroutine = StartCoroutine(Fade(source, fadeIn ? 0 : 1, fadeIn ? 1 : 0, currentCommand.duration));
						else
							if (!fadeIn)
								source.Stop();
							else
								source.volume = 1;

						// Waits for the fade so that a fade-out stops the source only after its
						// volume has reached zero.
						yield return currentCommandCoroutine;

						if (!fadeIn)
							source.Stop();
					}
				}
			}
		}

		private IEnumerator Fade(AudioSource _source, float _from, float _to, float _duration)
		{
			var start = Time.time;
			var t = 0f;

			// t is elapsed time over duration, so a 2-second fade is at 0.5 after 1 second; the
			// last frame may overshoot 1, hence the exact final assignment.
			while (t < 1)
			{
				t = (Time.time - start) / _duration;
				_source.volume = Mathf.Lerp(_from, _to, fadeCurve.Evaluate(t));

				yield return null;
			}

			_source.volume = _to;
		}
	}
}
