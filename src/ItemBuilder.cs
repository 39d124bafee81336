/*
 * Holds a string-to-string property table on a ScriptableObject and mirrors it into two parallel
 * lists, because Unity serializes lists but not dictionaries. Before saving, the lists are rebuilt
 * from the dictionary; after loading, the dictionary is rebuilt from the lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Swing.ELRIVIO;

[Serializable]
public class ItemBuilder : ScriptableObject, ISerializationCallbackReceiver
{
	public Sprite image;
	public List<string> _properties = new List<string> ();
	public List<string> _values = new List<string> ();
	public Dictionary<string, string> _myDictionary = new Dictionary<string, string> ();

	public static Dictionary<string, ItemBuilder> finder = new Dictionary<string, ItemBuilder>();

	public void OnBeforeSerialize(){
		_properties.Clear ();
		_values.Clear ();
		foreach (KeyValuePair<string, string> pair in _myDictionary) {
			_properties.Add (pair.Key);
			_values.Add (pair.Value);
		}
	}

	public void OnAfterDeserialize(){
		_myDictionary = new Dictionary<string,string> ();
		// A missing value repeats the last value, or is an empty string if there are no values.
		while (_values.Count < _properties.Count) {
			_values.Add (_values.Count > 0 ? _values [_values.Count - 1] : "");
		}
		string extraAddition = "";
		for (int i = 0; i != Math.Min( _properties.Count,_values.Count); i++) {
			if (!_myDictionary.ContainsKey (_properties [i])) {
				_myDictionary.Add (_properties [i], _values [i]);
			} else {
				// A duplicate key gains asterisks. The suffix is never reset, so keys a, a, a
				// become a, a*, a**.
				while (_myDictionary.ContainsKey (_properties [i] + extraAddition)) {
					extraAddition += "*";
				}
				_myDictionary.Add (_properties [i] + extraAddition, _values [i]);
			}
		}
	}
}
