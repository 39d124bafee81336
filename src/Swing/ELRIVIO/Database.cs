using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Swing.ELRIVIO
{
  /// <summary>
  /// Contains random data in a dictionnary, using ids.
  /// This is the base class for databases having specific constraints depending on their concrete subclasses.
  /// </summary>
  public abstract class Database : DataElement
  {
    /// <summary>
    /// Contains all the instances registered after this database is created.
    /// </summary>
    protected Dictionary<int, DataElement> content;

    public Database(string _name, object _value) : base(_name, _value)
    {
    }

    /// <summary>
    /// Register any instances to this database.
    /// This method is agnostic, subclasses are responsible for checking restrictions.
    /// </summary>
    /// <remarks>
    /// One-way relationship. The instance can NOT use this method to attach itself.
    /// </remarks>
    /// <param name="_data">The data to add to the database.</param>
    protected virtual int AddInternal(DataElement _data)
    {
      if (content == null)
      {
        content = new Dictionary<int, DataElement>();
      }

      DataElement instance;
      int id;
      // The key is the element's own id, so the same instance cannot be added twice; a duplicate
      // is logged and gives -1.
      if (!content.TryGetValue(_data.id, out instance))
      {
        content.Add(_data.id, _data);
        id = _data.id;
      }
      //this forbid nesting databates inside databases or one same instance appearing in multiple places of the database
      else
      {
        Debug.LogError("This instance of " + _data.name + " is already registered in database " + name);
        id = -1;
      }
      
      return id;
    }
    
    /// <summary>
    /// Remove an instance from the database.
    /// This method is agnostic, subclasses are responsible for checking restrictions or raising events.
    /// </summary>
    /// <remarks>
    /// One-way relationship. The instance can NOT use this method to detach itself.
    /// </remarks>
    /// <param name="_data">The instance to remove from db.</param>
    protected virtual bool RemoveInternal(DataElement _data)
    {
      if (content == null)
      {
        return false;
      }
      
      // Matching is by id only, so any element with the same id is removed.
      if (content.ContainsKey(_data.id))
      {
        content.Remove(_data.id);
        return true;
      }
      
      
      return false;
    }

    /// <summary>
    /// Get a data with a certain id.
    /// </summary>
    public DataElement GetData(int _id)
    {
      if (content == null)
      {
        return null;
      }
      
      DataElement _instance;
      
      if (content.TryGetValue(_id, out _instance))
      {
        return _instance;
      }

      return null;
    }

    protected object GetValue(int _id)
    {
      // Throws when the id is absent, because GetData then returns null.
      return GetData(_id).value;
    }
    
    protected int GetCount()
    {
      return content != null ? content.Count : 0;
    }

    /// <summary>
    /// Order follows the dictionary's enumeration; with no content a default pair with key 0 and
    /// null value comes back.
    /// </summary>
    protected KeyValuePair<int, DataElement> Iterate(int _iterator)
    {
      if (content == null)
      {
        return new KeyValuePair<int, DataElement>();
      }
      else
      {
        return content.ElementAt(_iterator);
      }
    }

    /// <summary>
    /// Get all the data in the database and return it as a list.
    /// </summary>
    public List<DataElement> GetContent()
    {
      // Returns null rather than an empty list when nothing was ever added, so callers must check.
      if (content == null)
      {
        return null;
      }

      if (content.Values == null)
      {
        return null;
      }
      
      return content.Values.ToList();
    }
  }
}
