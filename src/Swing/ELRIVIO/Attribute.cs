using UnityEngine;

namespace Swing.ELRIVIO
{
  /// <summary>
  /// A series of attributes that instantiate a character.
  /// </summary>
  /// <remarks>
  /// If there is a list of possible attributes per character,
  /// those could be defined here.
  /// This is where the stuff with constraints goes.
  /// </remarks>
  public abstract class Attribute : DataElement
  {
    public AttributeSet.AttributeType attributeType;
    
    public Attribute(string _name, object _value, AttributeSet.AttributeType _attributeType) : base(_name, _value)
    {
      attributeType = _attributeType;
    }

    /// <summary>
    /// Edit an attribute if it passes the constraints. Otherwise fails silently.
    /// </summary>
    /// <param name="_value">The new value to edit the attribute with.</param>
    public abstract void Edit(object _value);

    /// <summary>
    /// Converts an object to the an object with the correct type according to this attribute type.
    /// </summary>
    /// <param name="_value"></param>
    /// <returns></returns>
    public abstract object CoerceToAttributeType(object _value);
  }

  public class FloatAttribute : Attribute
  {
    public FloatAttribute(string _name, object _value, AttributeSet.AttributeType _attributeType) : base(_name, _value, _attributeType) {}

    /// <summary>
    /// With a constraint the constraint writes value through its out parameter; without one the raw
    /// object is stored even if it isn't a float.
    /// </summary>
    public override void Edit(object _newValue)
    {
      var valid = true;
      if (attributeType.constraint != null)
      {
        // A non-float input reaches the constraint as null.
        valid = attributeType.constraint(_newValue as float?, out value);
      }
      else
      {
        value = _newValue;
      }
      if (!valid)
      {
        Debug.LogError("Unvalid value");
      }
    }
    
    public override object CoerceToAttributeType(object _value)
    {
      return Toolkit.TryCoerce<float>(_value);
    }
  }

  public class BoolAttribute : Attribute
  {
    public BoolAttribute(string _name, object _value, AttributeSet.AttributeType _attributeType) : base(_name, _value, _attributeType) {}
        
    public override void Edit(object _newValue)
    {
      // A non-bool input is stored as null rather than rejected.
      value = _newValue as bool?;
    }

    public override object CoerceToAttributeType(object _value)
    {
      return Toolkit.TryCoerce<bool>(_value);
    }
  }
  
  public class IntAttribute : Attribute
  {
    public IntAttribute(string _name, object _value, AttributeSet.AttributeType _attributeType) : base(_name, _value, _attributeType) {}
        
    public override void Edit(object _newValue)
    {
      // A non-int input, including a boxed long or float, is stored as null.
      value = _newValue as int?;
    }

    public override object CoerceToAttributeType(object _value)
    {
      return Toolkit.TryCoerce<int>(_value);
    }
  }
  
  public class StringAttribute : Attribute
  {
    public StringAttribute(string _name, object _value, AttributeSet.AttributeType _attributeType) : base(_name, _value, _attributeType) {}
        
    public override void Edit(object _newValue)
    {
      // A non-string input is stored as null.
      value = _newValue as string;
    }

    public override object CoerceToAttributeType(object _value)
    {
      return Toolkit.TryCoerce<string>(_value);
    }
  }

  /// <summary>
  /// A 'free' attribute is a custom attribute that is not defined by the character template.
  /// Free attributes are not tied to any attribute set and as such bypass type checking.
  /// </summary>
  public class FreeAttribute : Attribute
  {
    /// <summary>
    /// Passes a null attribute type, so nothing here may read attributeType.
    /// </summary>
    public FreeAttribute(string _name, object _value) : base(_name, _value, null) {}

    public override void Edit(object _newValue)
    {
      value = _newValue;
    }

    public override object CoerceToAttributeType(object _value)
    {
      return _value;
    }
  }
}
