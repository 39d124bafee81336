using System;
using UnityEngine;

namespace Dradetix
{
	[Serializable]
	public abstract class ItemAttribute<T>
	{
		/// <summary>
		/// Flags are plain serialized data; nothing in these types reads them.
		/// </summary>
		public bool exists; //whether this class is used or left null
		public bool hasValue;
		public T value;
	}

	[Serializable]
	public class IntAttribute : ItemAttribute<int> {
		public IntAttribute() {
		}
	}

	[Serializable]
	public class FloatAttribute : ItemAttribute<float> {
		public FloatAttribute() {
		}
	}

	/// <summary>
	/// Not marked Serializable, so Unity won't serialize it in its own right.
	/// </summary>
	public class WoodAttribute : FloatAttribute {
		public WoodAttribute() {
		}

		
	}

	public class WoodAttributeDescriptor //descriptor of Wood attribute. Exports min & max of wood attribute
	{
		public float min;
		public float max;
	}

	public class ItemDatabase
	{
		public const int fieldId_myFloat = 1;

		/// <summary>
		/// Maps a field id back to its name; any id other than fieldId_myFloat throws.
		/// </summary>
		public string idToString(int id) {
			switch (id)
			{
			case fieldId_myFloat:
				return "myFloat";
			}
			throw new Exception("unknoz id!!");
		}
	}
}
