using UnityEngine;

public class SubHeaderAttribute : PropertyAttribute {


	// The name of the header
	public string title;

	// The height of the line.   Most of the time this will be 17 for an 
	// empty header, 21 for a regular header
	public float space;

	/// <summary>
	/// The title is stored as given; space defaults to 4.
	/// </summary>
	public SubHeaderAttribute(string _title, float _space = 4){
		title = _title;
		space = _space;

	}


}
