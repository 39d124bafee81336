/*
 * Resolves dotted paths such as "stats.hp" to named children inside nested attribute databases,
 * then reads, writes or adds values there. The static entry points look up a database by id in
 * globalFinder, prefix the path with "attributes." and pass it to the instance path walkers. The
 * walkers split the path and rename each "name" segment to "label". They then descend one segment
 * per level through each AttributeDatabase's name-keyed finder, which AddInternal fills as
 * children are registered. Outcomes come back as values, bools or status strings ("OK" or an error
 * code).
 */
namespace Swing.ELRIVIO
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
 
	public abstract class AttributeDatabase : Database
	{
		/// <summary>
		/// Maps each child's name to the child. It is created on the first AddInternal, so it stays
		/// null while there are no children, and GetInstance treats that as not found.
		/// </summary>
		private Dictionary<string, DataElement> 		finder;

		public AttributeDatabase (string _name, object _value) : base(_name, _value) {}

		#region Path

		/// <summary>
		/// Returns the attribute's value, or null when a segment is missing; an unknown id or a
		/// target that is not an AttributeDatabase yields an error string in place of a value.
		/// Example: id 7 with "stats.hp" walks "attributes", then "stats", then "hp".
		/// </summary>
		public static object GetAttributeValueFromPath (int _databaseId, string _path)
		{
			_path = "attributes." + _path;
			DataElement publicElement;
			if (globalFinder.TryGetValue(_databaseId, out publicElement))
			{
				var database = publicElement as AttributeDatabase;
				if (database != null)
				{
					return database.GetValueFromPath(_path);
				}
				else
				{
					Debug.LogError("Target \"" + publicElement.name + "\" is not a StrongNamedDatabase. Can't use this method.");
					return "ERROR_NOT_A_STRONGNAMEDDATABASE";
				}
			}
			return "ERROR_NOT_FOUND";
		}

		/// <summary>
		/// Does the same lookup but reports failure through the bool, with _value set to null on
		/// every failing branch; a missing segment is not logged on this path.
		/// </summary>
		public static bool TryGetAttributeValueFromPath (int _databaseId, string _path, out object _value)
		{
			_path = "attributes." + _path;
			DataElement publicElement;
			if (globalFinder.TryGetValue(_databaseId, out publicElement))
			{
				var database = publicElement as AttributeDatabase;
				if (database != null)
				{
					if (database.TryGetValueFromPath(_path, out _value))
					{
						return true;
					}
					else
					{
						_value = null;
						return false;
					}
				}
				else
				{
					Debug.LogError("Target \"" + publicElement.name + "\" is not a StrongNamedDatabase. Can't use this method.");
					_value = null;
					return false;
				}
			}
			_value = null;
			return false;
		}
		
		/// <summary>
		/// Replaces the value of an existing attribute. An int written over a bool value is
		/// converted with ToBool first, so storing 1 into a flag keeps it a bool.
		/// </summary>
		public static string SetAttributeValueFromPath (int _databaseId, string _path, object _value)
		{
			_path = "attributes." + _path;
			DataElement publicElement;
			if (globalFinder.TryGetValue(_databaseId, out publicElement))
			{
				var database = publicElement as AttributeDatabase;
				if (database != null)
				{
					var element = database.GetElementFromPath(_path);
					if (element == null)
					{
						return "ERROR_NOT_FOUND";
					}
					if (element.value is bool && _value is int)
					{
						_value = ((int)_value).ToBool();
					}
					element.value = _value;
					return "OK";
				}
				else
				{
					Debug.LogError("Target \"" + publicElement.name + "\" is not a StrongNamedDatabase. Can't use this method.");
					return "ERROR_NOT_A_STRONGNAMEDDATABASE";
				}
			}
			return "ERROR_NOT_FOUND";
		}
		
		/// <summary>
		/// Creates a FreeAttribute named after the last path segment and registers it under the
		/// parent named by the rest of the path. Example: "inventory.gold" gives the name "gold"
		/// and the parent path "attributes.inventory".
		/// </summary>
		public static string AddAttributeValueFromPath (int _databaseId, string _path, object _value)
		{
			_path = "attributes." + _path;
			DataElement publicElement;
			if (globalFinder.TryGetValue(_databaseId, out publicElement))
			{
				var database = publicElement as AttributeDatabase;
				if (database != null)
				{
					// The "attributes." prefix always holds a dot, so dotIndex is at least 10 and
					// the parent path is never empty.
					int dotIndex = _path.LastIndexOf('.');
					// The new name comes from the raw segment, so unlike the parent path it is not
					// renamed from "name" to "label".
					var name = _path.Substring(dotIndex + 1);
					if (dotIndex > 0)
					{
						_path = _path.Substring(0, dotIndex);
					}
					var element = database.GetElementFromPath(_path);
					if (element == null)
					{
						return "ERROR_NOT_FOUND";
					}
					var newAtt = new FreeAttribute(name, _value);
					((AttributeDatabase)element).AddInternal(newAtt);
					if (element.value is bool && _value is int)
					{
						_value = ((int)_value).ToBool();
					}
					newAtt.value = _value;
					return "OK";
				}
				else
				{
					Debug.LogError("Target \"" + publicElement.name + "\" is not a StrongNamedDatabase. Can't use this method.");
					return "ERROR_NOT_A_STRONGNAMEDDATABASE";
				}
			}
			return "ERROR_NOT_FOUND";
		}

		public bool TryGetValueFromPath (string _path, out object _value)
		{
			DataElement element;
			if (TryGetElementFromPath(_path, out element))
			{
				_value = element.value;
				return true;
			}
			else
			{
				_value = null;
				return false;
			}
		}

		public object GetValueFromPath (string _path)
		{
			var element = GetElementFromPath(_path);
			if (element != null)
			{
				return element.value;
			}
			return null;
		}

		protected bool TryGetElementFromPath (string _path, out DataElement _value)
		{
			// Splitting on '.' means attribute names cannot contain dots.
			var splittedPath = _path.Split('.');
			for (int i = 0; i < splittedPath.Length; i++)
			{
				if (splittedPath[i] == "name") splittedPath[i] = "label";
			}
			if (TryGetDataElementFromPath(splittedPath, 0, out _value)) 
				return true;
			return false;
		}

		protected DataElement GetElementFromPath (string _path)
		{
			var splittedPath = _path.Split('.');
			for (int i = 0; i < splittedPath.Length; i++)
			{
				if (splittedPath[i] == "name") splittedPath[i] = "label";
			}
			return GetDataElementFromPath(splittedPath, 0);
		}

		/// <summary>
		/// _recursionLvl indexes the segment resolved at this level. The final segment may be any
		/// DataElement, but every earlier one must be an AttributeDatabase to descend further.
		/// </summary>
		private bool TryGetDataElementFromPath (string[] _splittedPath, int _recursionLvl, out DataElement _value)
		{
			var element = GetInstance(_splittedPath[_recursionLvl]);
			if (element != null)
			{
				if (_recursionLvl == _splittedPath.Length-1)
				{
					_value = element;
					return true;
				}
				else
				{
					var attDatabase = element as AttributeDatabase;
					if (attDatabase != null)
					{
						if (attDatabase.TryGetDataElementFromPath(_splittedPath, _recursionLvl+1, out _value))
						{
							return true;
						}
						else
						{
							return false;
						}
					}
					else
					{
						Debug.LogError("ERROR : Child " + _splittedPath[_recursionLvl] + " is not A StrongNamedDatabase.");
						_value = null;
						return false;
					}
				}
			}
			else
			{
				_value = null;
				return false;
			}
		}

		/// <summary>
		/// Walks the path the same way, but a missing segment is logged with the database it was
		/// looked for in.
		/// </summary>
		private DataElement GetDataElementFromPath (string[] _splittedPath, int _recursionLvl)
		{
			var element = GetInstance(_splittedPath[_recursionLvl]);
			if (element != null)
			{
				if (_recursionLvl == _splittedPath.Length-1)
				{
					return element;
				}
				else
				{
					var attDatabase = element as AttributeDatabase;
					if (attDatabase != null)
					{
						return attDatabase.GetDataElementFromPath(_splittedPath, _recursionLvl+1);
					}
					else
					{
						Debug.LogError("ERROR : Child " + _splittedPath[_recursionLvl] + " is not A StrongNamedDatabase.");
						return null;
					}
				}
			}
			else
			{
				Debug.LogError("ERROR : Child " + _splittedPath[_recursionLvl] + " not found in " + name + ".");
				return null;
			}
		}

		#endregion

		#region Fast accessors

		/// <summary>
		/// Returns 0 when no child has that name.
		/// </summary>
		protected int GetInstanceId (string _attribute)
		{
			var inst = GetInstance(_attribute);
			if (inst != null)
			{
				return inst.id;
			}
			return 0;
		}

		protected DataElement GetInstance (string _attribute)
		{
			DataElement publicElement;
			if (finder != null && finder.TryGetValue(_attribute, out publicElement))
			{
				return publicElement;
			}
			return null;
		}

		#endregion

		#region internal methods

		/// <summary>
		/// The base AddInternal runs before the name check, so a duplicate is still added there
		/// while finder keeps only the first element with that name.
		/// </summary>
		protected override int AddInternal (DataElement data) {
			int result = base.AddInternal(data);
			if (finder == null) finder = new Dictionary<string, DataElement>();
			DataElement other;
			if (finder.TryGetValue(data.name, out other))
			{
				Debug.LogError("Entry " + data.name + " already present in the " + name + " StrongNamedDatabase.");
			}
			else
			{
				finder.Add(data.name, data);
			}
			return result;
		}

		#endregion
	}
}
