using UnityEngine;

namespace Swing.ELRIVIO
{
  /// <summary>
  /// Represents the set of all the Attibutes of a character at a certain time.
  /// </summary>
  public class AttributeTable : AttributeDatabase
  {
    /// <summary>
    /// Passes a null value to the base, then adds one fresh instance per attribute type of the base
    /// set, so every table starts with the whole set.
    /// </summary>
    public AttributeTable(string _name, AttributeSet _baseSet) : base(_name, null)
    {
      foreach (var element in _baseSet.GetAttributeTypes())
      {
        var attribute = element.Instantiate();
        AddInternal(attribute);
      }
    }
    
    /// <summary>
    /// Edits an attribute of this character
    /// </summary>
    /// <param name="_attribute">The attribute to edit</param>
    /// <param name="_newVal">The value to give this attribute</param>
    public void EditAttribute(string _attribute, object _newVal)
    {
      // The cast yields null both for an unknown name and for an element that isn't an Attribute;
      // both only log an error.
      var attribute = GetInstance(_attribute) as Attribute;
      if (attribute != null)
      {
        attribute.Edit(_newVal);
      }
      else
      {
        Debug.LogError("Attribute does not exist in attribute table");
      }
    }
    
    /// <summary>
    /// Gets the current value of an attribute. 
    /// PS: This returns usually an object casted to the attribute type.
    /// Use Toolkit.VersatileCompare methods to get the value.
    /// </summary>
    /// <param name="_path"></param>
    /// <returns></returns>
    public object GetAttribute(string _path)
    {
      // Returns the element found at the path, not its value; callers unwrap it.
      return GetElementFromPath(_path);
    }
    
    /// <summary>
    /// Adds an attribute, only actually used when a new freeAttribute gets edited to fit the NodeGraph
    /// </summary>
    /// <param name="_attribute"></param>
    public void AddAttribute(Attribute _attribute)
    {
      AddInternal(_attribute);
    }
  }
}
