/*
 * Holds run state: time of day, rune counts, consistency, and the encounter and interlude decks.
 * The On… methods receive new values, store them and forward them to the action listeners. Init
 * must run before RegisterQuests, because it builds the encounter deck that quests are added to.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Swing.ELRIVIO
{
	public class Storyteller : MonoBehaviour
	{
		[SerializeField]
		[ReadOnly]
		private float timeOfDay = 0;

		public int lastGainedItem = -1;
		public int lastLostItem = -1;

		public WeightedDeckBuilder encountersAtStart;
		public WeightedDeckBuilder interludesAtStart;

		public Action<float> onTimeOfDayChanged;
		public Action onDayEnd;

		private int runesLeft;
		private int runesGood;
		private int runesBad;

		private float consistency;
		public Action<float> onConsistencyChanged;

		public float TimeOfDay { get { return timeOfDay; } }
		public int RunesLeft { get { return runesLeft; } }
		public int RunesGood { get { return runesGood; } }
		public int RunesBad { get { return runesBad; } }
		public float Consistency { get { return consistency; } }

		public Deck Encounters { get { return encounters; } }
		public Deck Interludes { get { return interludes; } }

		private Deck encounters;
		private Deck interludes;

		public void Init()
		{
			encounters = encountersAtStart.Build();
			interludes = interludesAtStart.Build();
		}

		public void RegisterQuests(List<QuestBuilder> questDescriptions)
		{
			foreach (var questDesc in questDescriptions)
			{
				var quest = questDesc.Build();
				// Each quest enters the encounter deck with its builder's weight.
				encounters.AddNewToken(quest, questDesc.weight, -1, -1);
			}
		}

		public void OnTimeOfDayChanged(float _timeOfDay, bool silent)
		{
			float delta = _timeOfDay - timeOfDay;
			timeOfDay = _timeOfDay;

			if (onTimeOfDayChanged != null)
			{
				onTimeOfDayChanged.Invoke(_timeOfDay);
			}

			if (!silent)
			{
				AudioManager.PlaySFX("hoursPass", false);
				// "##.##" drops leading zeros. A delta of 1.25 shows "Time +1.25", and a delta of
				// -0.5 shows "Time -.5".
				Debugger.Feedback("Time " + (delta >= 0 ? "+" : "") + delta.ToString("##.##"), Color.blue, null, 2);
			}

			// onDayEnd fires on every time update while the time is past 19, not only on the first
			// crossing.
			if (timeOfDay > 19)
			{
				if (onDayEnd != null)
				{
					onDayEnd.Invoke();
				}
			}
		}

		public void OnConsistencyChanged(float _consistency, bool silent)
		{
			float delta = _consistency - consistency;
			consistency = _consistency;

			if (onConsistencyChanged != null)
			{
				onConsistencyChanged.Invoke(_consistency);
			}
		}

		public void OnRunesLeftChange(int _runesLeft, bool silent)
		{
			int delta = _runesLeft - runesLeft;

			// Feedback is shown only for a real change. The new value is stored either way.
			if (delta != 0)
			{
				Debugger.NumericFeedback("Runes left", delta);
			}

			runesLeft = _runesLeft;
		}

		public void OnRunesGoodChange(int _runesGood, bool silent)
		{
			int delta = _runesGood - runesGood;

			if (delta != 0)
			{
				Debugger.NumericFeedback("Runes good", delta);
			}

			runesGood = _runesGood;
		}

		public void OnRunesBadChange(int _runesBad, bool silent)
		{
			int delta = _runesBad - runesBad;

			if (delta != 0)
			{
				Debugger.NumericFeedback("Runes bad", delta);
			}

			runesBad = _runesBad;
		}
	}
}
