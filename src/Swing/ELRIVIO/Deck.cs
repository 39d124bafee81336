/*
 * Schedules entry points that wrap quests or nested decks. Each Pick advances the turn.
 * UpdateEntryPoints then moves every registered entry point whose activation turn has come into
 * the active tickets or tokens lists, and drops any whose obsolete turn has passed. The
 * highest-priority active ticket wins; without tickets, the subclass's DeckPick chooses among
 * tokens. DrawQuest repeats Pick down through nested decks until it reaches a Quest.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Swing.ELRIVIO
{
	/// <summary>
	/// Deck.
	/// </summary>
	public abstract class Deck : UniqueObject<Deck>, EntryPointData
	{
		public string name;

		public int turn = 0;
		protected List<Token> tokens = new List<Token>();
		protected List<Ticket> tickets = new List<Ticket>();
		/// <summary>
		/// Holds every registered entry point, active or not; tokens and tickets are the active
		/// subsets.
		/// </summary>
		protected List<EntryPoint> inactiveEntryPoints = new List<EntryPoint>();
		/// <summary>
		/// Scratch list, so removal happens after the foreach instead of while enumerating.
		/// </summary>
		protected List<EntryPoint> toDel = new List<EntryPoint>();

		protected abstract EntryPoint DeckPick();
		
		#region general
		/// <summary>
		/// Get the name of the entryPointData.
		/// Useful for debugging.
		/// </summary>
		/// <returns>The name.</returns>
		public string Name ()
		{
			return name;
		}
		#endregion


		#region core
		/// <summary>
		/// Pick an entry point.
		/// </summary>
		/// <returns>The pick.</returns>
		public EntryPoint Pick ()
		{
			turn++;
			UpdateEntryPoints(turn);
			EntryPoint result;
			Ticket ticket;
			// Tickets always take precedence over tokens.
			if (SchedulePick(out ticket))
			{
				result = ticket;
			}
			else if (tokens.Count > 0)
			{
				result = DeckPick();
			}
			else
			{
				result = null;
			}
			if (result != null)
			{
				ConsumeEntryPoint(result);
			}
			return result;
		}

		protected bool SchedulePick (out Ticket t)
		{
			if (tickets.Count > 0)
			{
				// Keeps the maximum Priority(turn); because the comparison is strict, a tie keeps
				// the later ticket. The Count check guards Aggregate, which throws on an empty
				// list.
				t = tickets.Aggregate((i, j) => i.Priority(turn) > j.Priority(turn) ? i : j);
				return true;
			}
			t = null;
			return false;
		}


		/// <summary>
		/// A non-one-time entry point stays in inactiveEntryPoints, so a later update can activate
		/// it again.
		/// </summary>
		private void ConsumeEntryPoint (EntryPoint e)
		{
			// cooldown
			tickets.Remove(e as Ticket);
			// The other `as` cast gives null, and removing null from these lists changes nothing.
			tokens.Remove(e as Token);
			// obsolescence
			if (e.oneTime)
			{
				inactiveEntryPoints.Remove(e);
			}
			else
			{
				e.Consume();
			}
		}
		#endregion


		#region update
		public void UpdateEntryPoints (int _turn)
		{
			turn = _turn;
			toDel.Clear();
			foreach (EntryPoint inactive in inactiveEntryPoints)
			{
				inactive.turn = turn;
				if (inactive is Ticket)
				{
					Ticket t = inactive as Ticket;
					if (inactive.ActivationTurn <= turn && !tickets.Contains(t))
					{
						tickets.Add(t);
					}
					if (t.ObsoleteTurn <= turn && t.obsolescence >= 0)
					{
						toDel.Add(inactive);
						tickets.Remove(t);
					}
				}
				else
				{
					Token token = inactive as Token;
					if (inactive.ActivationTurn <= turn && !tokens.Contains(token))
					{
						// The integer Range excludes its maximum, so with 3 tokens the index is 0,
						// 1 or 2; with 0 tokens it is 0.
						tokens.Insert(UnityEngine.Random.Range(0, tokens.Count), token);
					}
					// A negative obsolescence keeps the entry point from ever being dropped here.
					if (token.ObsoleteTurn <= turn && token.obsolescence >= 0)
					{
						toDel.Add(token);
						tokens.Remove(token);
					}
				}
			}
			toDel.ForEach(delegate(EntryPoint a)
			{
				inactiveEntryPoints.Remove(a);
				a.Unregister();
			});
		}
		#endregion

		#region EntryPoints Management
		public void AddEntryPoint (EntryPoint e)
		{
			inactiveEntryPoints.Add(e);
			// New entry points join only the inactive pool and become active on the next
			// UpdateEntryPoints.
			e.Register(this);
		}

		public void RemEntryPoint (EntryPoint e)
		{
			inactiveEntryPoints.Remove(e);
			tokens.Remove(e as Token);
			tickets.Remove(e as Ticket);
			e.Unregister();
		}

		public void AddNewTicket (Quest quest, int prio, int _minCooldown, int _maxCooldown, bool oneTime = false, int _minObso = -1, int _maxObso = -1)
		{
			Ticket t = new Ticket(quest, turn, _minCooldown, _maxCooldown, _minObso, _maxObso, prio, 1, oneTime);
			AddEntryPoint(t);
		}

		public void AddNewToken (Quest quest, float weight, int minCooldown, int maxCooldown, bool oneTime = false, int minObso = -1, int maxObso = -1)
		{
			Token t = new Token(quest, -100, weight, minCooldown, maxCooldown, minObso, maxObso, 0f, oneTime);
			AddEntryPoint(t);
		}
		#endregion

		/// <summary>
		/// Draw a quest from the deck after excluding invalid choices.
		/// </summary>
		/// <returns>The quest.</returns>
		public Quest DrawQuest (out EntryPoint _entryPoint)
		{
			// If any deck on the way yields nothing, both the quest and _entryPoint come back
			// null; otherwise _entryPoint is the one whose data is the quest.
			EntryPointData entryPointData = this;
			Deck deck;
			EntryPoint entryPoint = null;
			while (!(entryPointData is Quest) && entryPointData != null)
			{
				deck = entryPointData as Deck;
				entryPoint = deck.Pick();
				if (entryPoint != null)
				{
					entryPointData = entryPoint.GetData();
				}
				else
				{
					entryPointData = null;
				}
			}
			_entryPoint = entryPoint;
			return entryPointData as Quest;
		}

		public bool IsEmpty ()
		{
			// Refreshes activation without advancing the turn, so entry points due now are
			// counted.
			UpdateEntryPoints(turn);
			return ((tokens.Count + tickets.Count) == 0);
		}

		public override string ToString ()
		{
			return Name();
		}

		public string GetLog (string prefix = "")
		{
			// Marks active entry points with "*", then "T" or "O", then the activation turn padded
			// to 3 characters (7 becomes "  7"), then the nested log indented 3 more spaces.
			string log = prefix + Name() + "\n";
			log += "currentTurn = " + turn;
			foreach (EntryPoint entryPoint in inactiveEntryPoints)
			{
				if (tickets.Contains(entryPoint as Ticket) || tokens.Contains(entryPoint as Token))
				{
					log += "*";
				}
				else
				{
					log += " ";
				}
				if (entryPoint is Ticket)
				{
					log += "T";
				}
				else if (entryPoint is Token)
				{
					log += "O";
				}
				string digit = entryPoint.ActivationTurn.ToString();
				while (digit.Length < 3)
				{
					digit = " " + digit;
				}
				log += ":" + digit + "|";
				log += entryPoint.GetData().GetLog(prefix + "   ");
			}
			return log;
		}
	}
}
