/*
 * A Unity component that holds item attributes and reads or writes the float field by enum member
 * or name; any other field throws.
 */
using System;
using UnityEngine;

namespace Dradetix
{
	public class InventoryItem : MonoBehaviour
	{
		public enum Field
		{
			/// <summary>
			/// The value 1 matches ItemDatabase.fieldId_myFloat.
			/// </summary>
			myFloat = 1,
		}
		public IntAttribute myInt;
		public FloatAttribute myFloat;
		public Vector3 vector3;

		public float ink_getFloat(Field field) {
			switch (field) {
			case Field.myFloat:
				return myFloat.value;
			default:
				throw new Exception("bouuu");
			}
		}

		public float ink_getFloat(string field) {
			switch (field) {
			case "myFloat":
				return myFloat.value;
			default:
				throw new Exception("bouuu");
			}
		}

		public void ink_setFloat(string field, float value) {
			switch (field) {
			case "myFloat":
				myFloat.value = value;
				return;
			}
			throw new Exception("bouuu");
		}
	}
}
