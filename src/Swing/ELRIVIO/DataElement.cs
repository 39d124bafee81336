using UnityEngine;

namespace Swing.ELRIVIO
{
	/// <summary>
	/// A named unique object in the database.
	/// Each element may have a value.
	/// </summary>
	public abstract class DataElement : UniqueObject<DataElement>
	{
		public string name;
		public object value;

		public DataElement(string _name, object _value)
		{
			name = _name;
			value = _value;
		}
	}
}
