/*
 * Runs attribute queries over the records of a database and stores each result set as a numbered
 * QueryResult in the shared Queries.global store. A query string is parsed into '&'-joined
 * clauses. The first clause seeds the result list and each later clause is intersected with it, so
 * clauses combine as AND. Clauses filter by attribute value, by element id or by an earlier stored
 * result, and an "inappropriate" clause mixes in random non-matching records. Stored results can
 * then be united, subtracted, counted or read element by element through their ids.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Swing.ELRIVIO
{
	public class Queries : EnumerableDatabase
	{
		public Queries(string _name) : base(_name, null)
		{}

		public static Queries global = new Queries("queries");

		#region static creation methods

		/// <summary>
		/// Returns the id of the stored result together with its size. The random extra records
		/// count toward _queryCount, but their separate list is dropped.
		/// </summary>
		public static int NewQuery (Database _location, string _request, out int _queryCount)
		{
			int result;
			List<AttributeDatabase> inapropriateResults;
			var results = NewQuery_Internal(_location, Request.ParseRequestsFromString(_request), out result, out inapropriateResults);
			_queryCount = results.Count;
			return result;
		}

		/// <summary>
		/// Also hands back the full result list and, separately, the random records added by an
		/// "inappropriate" clause; that second list stays null when none were added.
		/// </summary>
		public static int NewQuery_Advanced (Database _location, string _request, out List<AttributeDatabase> _results, out List<AttributeDatabase> _inappropriateResults)
		{
			int result;
			_results = NewQuery_Internal(_location, Request.ParseRequestsFromString(_request), out result, out _inappropriateResults);
			return result;
		}

		#region query storing static methods

		/// <summary>
		/// Union keeps each record once, so a record present in both results counts once. A result
		/// with no content counts as empty, and the combined list is stored as a new query whose id
		/// is returned.
		/// </summary>
		public static int CombineQueries (int _queryA, int _queryB, out int _queryCount)
		{
			var queryA = FindById<QueryResult<AttributeDatabase>>(_queryA);
			var queryB = FindById<QueryResult<AttributeDatabase>>(_queryB);
			var listA = queryA.GetContent();
			var listB = queryB.GetContent();
			List<AttributeDatabase> resultsA = (listA != null) ? listA.ConvertAll<AttributeDatabase>(a => a as AttributeDatabase) : new List<AttributeDatabase>(),
									resultsB = (listB != null) ? listB.ConvertAll<AttributeDatabase>(a => a as AttributeDatabase) : new List<AttributeDatabase>();
			var finalList = resultsA.Union(resultsB).ToList();
			_queryCount = finalList.Count;
			return global.AddNewQueryResult(finalList);
		}

		/// <summary>
		/// Keeps the records of A that are absent from B and stores them as a new query.
		/// </summary>
		public static int SubtractQueries (int _queryA, int _queryB, out int _queryCount)
		{
			var queryA = FindById<QueryResult<AttributeDatabase>>(_queryA);
			var queryB = FindById<QueryResult<AttributeDatabase>>(_queryB);
			var listA = queryA.GetContent();
			var listB = queryB.GetContent();
			List<AttributeDatabase> resultsA = (listA != null) ? listA.ConvertAll<AttributeDatabase>(a => a as AttributeDatabase) : new List<AttributeDatabase>(),
			resultsB = (listB != null) ? listB.ConvertAll<AttributeDatabase>(a => a as AttributeDatabase) : new List<AttributeDatabase>();
			var finalList = resultsA.Except(resultsB).ToList();
			_queryCount = finalList.Count;
			return global.AddNewQueryResult(finalList);
		}


		public static int GetQueryCount (int _queryId)
		{
			return global.GetResultCount(_queryId);
		}


		public static int GetQueryElement (int _queryId, int _iterator)
		{
			return global.GetResultElement(_queryId, _iterator);
		}
		#endregion

		#endregion

		#region internals

		private static List<AttributeDatabase> NewQuery_Internal (Database _location, List<Request> _requests, out int _queryId, out List<AttributeDatabase> _inappropriateResults)
		{
			var results = QueryRequestList(_location, _requests, out _inappropriateResults);
			_queryId = global.AddNewQueryResult(results);
			return results;
		}

		private static List<AttributeDatabase> QueryRequestList (Database _location, List<Request> _requests, out List<AttributeDatabase> _inappropriateResults)
		{
			List<AttributeDatabase> results = null;
			_inappropriateResults = null;
			int inapropriateAmount = 0;
			// Tag clauses are matched by exact, case-sensitive path and ignore the parsed
			// comparator.
			foreach (Request r in _requests)
			{
				// inapropriate set
				if (r.path == INAPPROPRIATE_TAG)
				{
					// Only the last "inappropriate" clause takes effect, and it never narrows the
					// results.
					inapropriateAmount = int.Parse((string)r.value);
				}
				// request(s)
				else if (r.path == REQUEST_TAG)
				{
					var query = FindById<QueryResult<AttributeDatabase>>(int.Parse((string)r.value));
					var queryResults = query.GetContent();
					var matches = new List<AttributeDatabase>();
					if (queryResults != null)
					{
						matches = queryResults.ConvertAll<AttributeDatabase>(a => a as AttributeDatabase);
					}
					if (results == null)
					{
						results = matches;
					}
					else
					{
						// Intersect also drops duplicates and keeps the order of the earlier
						// results.
						results = results.Intersect(matches).ToList();
					}
				}
				// id
				else if (r.path == ID_TAG)
				{
					var matches = new List<AttributeDatabase>();
					var attDB = FindById<AttributeDatabase>(int.Parse((string)r.value));
					if (attDB != null) matches.Add(attDB);
					if (results == null)
					{
						results = new List<AttributeDatabase>(matches);
					}
					else
					{
						results = results.Intersect(matches).ToList();
					}
				}
				// single request
				else
				{
					var matches = QueryAttribute(_location, r.value, r.path, r.comparator);
					if (results == null)
					{
						results = matches;
					}
					else
					{
						results = results.Intersect(matches).ToList();
					}
				}

			}

			// A request list without any matching clause matches nothing.
			results = results ?? new List<AttributeDatabase>();
			// add inapropriate
			if (inapropriateAmount > 0 && results.Count > 0)
			{
				// Extra records are drawn only when something matched. Each draw removes the pick
				// from randomBag, so the loop stops after inapropriateAmount additions or when the
				// bag runs out; asking for 3 when only 2 records fall outside the results adds 2.
				int maxIterator = inapropriateAmount;
				_inappropriateResults = new List<AttributeDatabase>();
				List<AttributeDatabase> randomBag = QueryAttribute(_location, "", ALL_TAG, null);
				while (maxIterator > 0 && randomBag.Count > 0)
				{
					var element = randomBag[UnityEngine.Random.Range(0, randomBag.Count)];
					if (!results.Contains(element))
					{
						results.Add(element);
						_inappropriateResults.Add(element);
						maxIterator--;
					}
					randomBag.Remove(element);
				}
			}

			// Without shuffling, the inappropriate records would sit at the end of the list, after
			// the genuine matches.
			results.Shuffle();
			return results;
		}

		/// <summary>
		/// Treats every item of _location's content as an AttributeDatabase and compares its value
		/// at "attributes." + _path with the request through _comparator. The ALL_TAG path matches
		/// every record.
		/// </summary>
		private static List<AttributeDatabase> QueryAttribute (Database _location, object _value, string _path, Comparator _comparator)
		{
			try
			{
				List<AttributeDatabase> results = new List<AttributeDatabase>();
				if (_location.GetContent() == null) return results;

				object request = _value;
				foreach (AttributeDatabase database in _location.GetContent())
				{
					_value = request;
					if (_path == ALL_TAG)
					{
						results.Add(database);
						continue;
					}
					
					object attValue = database.GetValueFromPath(ATTRIBUTE_PATH + _path);
					
					if (attValue != null)
					{
						// Clause values arrive as strings and are converted to the attribute's
						// type: floats use the invariant culture and ints the current culture.
						// Bools accept a number, where anything positive is true ("0.5" gives
						// true), or else go through bool.Parse.
						if (_value is string)
						{
							if (attValue is float)
							{
								// _value is converted for this record alone; each record starts again
								// from the original string.
								_value = float.Parse((string)_value, CultureInfo.InvariantCulture);
							}
							else if (attValue is int)
							{
								_value = int.Parse((string)_value);
							}
							else if (attValue is bool)
							{
								float f;
								if (float.TryParse((string)_value, CultureInfo.InvariantCulture, out f))
								{
									_value = f > 0;
								}
								else
								{
									_value = bool.Parse((string)_value);
								}
							}
						}
						else if (_value is bool)
						{
							// A clause with no operator carries the bool true, so the attribute is
							// reduced to a bool instead: a positive number or a non-empty string
							// counts as true.
							if (attValue is float)
							{
								attValue = (float)attValue > 0;
							}
							else if (attValue is int)
							{
								attValue = (int)attValue > 0;
							}
							else if (attValue is string)
							{
								attValue = ((string)attValue).Length > 0;
							}
						}
						
						if (_comparator(attValue, _value))
						{
							results.Add(database);
						}
					}
					else
					{
						// A record lacking the attribute matches only the literal request "NULL"
						// under the Equality comparator. GetValueFromPath has already logged the
						// missing segment for that record.
						if (_value is string)
						{
							if ((string)_value == "NULL") {
								if(_comparator == (Comparator)ComparatorsOp.Equality) {
									results.Add(database);
								}
							}
						}
					}
				}
				return results;
			}
			catch
			{
				// Any failure while walking or converting, such as "abc" against an int attribute,
				// is rethrown as a plain Exception that names the path and the current value; the
				// original exception is not kept.
				throw new Exception("Unvalid query : Attribute " + _path + " with Value " + _value.ToString());
			}
		}

		/// <summary>
		/// Wraps the list in a QueryResult and registers it in this store, returning the id the
		/// result carries after AddInternal.
		/// </summary>
		public int AddNewQueryResult<T> (List<T> _list) where T : DataElement
		{
			var queryResult = new QueryResult<T>(_list);
			AddInternal(queryResult);
			return queryResult.id;
		}

		public int GetResultCount (int _id)
		{
			var queryResult = GetData(_id) as QueryResult;
			if (queryResult != null)
			{
				return queryResult.GetElementCount();
			}
			// -1 marks an id that does not name a QueryResult in this store.
			return -1;
		}

		public int GetResultElement (int _id, int _iterator)
		{
			// Here _iterator is a position within the result, and the value returned is the Key of
			// the entry Iterate gives for that position.
			return ((QueryResult)GetData(_id)).GetElementId(_iterator);
		}

		#endregion

		#region Locals

		public class QueryResult : EnumerableDatabase
		{
			public QueryResult() : base("queryResult", null) {}

			public int GetElementCount() 
			{
				return GetCount();
			}

			public int GetElementId (int _iterator) 
			{
				return Iterate(_iterator).Key;
			}

		}

		public class QueryResult<T> : QueryResult  where T : DataElement
		{
			public QueryResult(List<T> _elements)
			{
				foreach (T element in _elements)
				{
					AddElement(element);
				}
			}

			public void AddElement (T _element)
			{
				AddInternal(_element);
			}
		}

		private class Request
		{
			public string				path;
			public object				value;
			public Comparator			comparator;

			public Request(string _path, object _value, Comparator _comparator)
			{
				path = _path;
				value = _value;
				comparator = _comparator;
			}

			public static List<Request> ParseRequestsFromString (string _request)
			{
				// Example: "color=red&alive" yields two clauses. For each clause, the comparator
				// is the first key of ComparatorsOp.comparators found in its text, with "=" as the
				// default.
				string[] splittedReq = _request.Split('&');
				List<Request> requests = new List<Request>(splittedReq.Length);
				string comp = null;

				for (int i = 0; i < splittedReq.Length; i++)
				{
					comp = null;
					foreach (var c in ComparatorsOp.comparators)
					{
						if (splittedReq[i].Contains(c.Key))
						{
							comp = c.Key;
							break;
						}
					}
					if (comp == null)
					{
						comp = "=";
					}
					// Only the whole clause is trimmed, so spaces around the operator stay in the
					// path and the value. Empty pieces are dropped, and a clause with no value
					// part gets the bool true.
					var splittedAtt = splittedReq[i].Trim().Split(new [] { comp }, StringSplitOptions.RemoveEmptyEntries);
					requests.Add(new Request(splittedAtt[0], ((splittedAtt.Length > 1) ? (object)splittedAtt[1] : (object)true), ComparatorsOp.comparators[comp]));
				}
				return requests;
			}
		}

		#endregion

		//fixe tag query
		private const string INAPPROPRIATE_TAG = "inappropriate";
		private const string REQUEST_TAG 	  = "request";
		private const string ID_TAG 	  	  = "id";
		private const string ALL_TAG		  = "all";
		/// <summary>
		/// QueryAttribute prepends this to every value path, the same prefix the static
		/// AttributeDatabase accessors add.
		/// </summary>
		private const string ATTRIBUTE_PATH   = "attributes.";
	}
}
