using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Swing.ELRIVIO
{
  /// <summary>
  /// An enumerable is a database that lets you access instances by iterating the ids from 0 to itemCount
  /// </summary>
  /// <remarks>
  /// example : charactersInMap as enumerable. 
  /// </remarks>
  public class EnumerableDatabase : Database
  {
    /// <summary>
    /// Each item type in the enumerable has a corresponding id list, this is for fast retreival.
    /// </summary>
    Dictionary<string, List<DataElement>> finder;

    public EnumerableDatabase(string _name, object _value = null) : base(_name, _value) { }

    public int GetInstanceId(string _attribute, int _number = 0)
    {
      // Returns 0 both for an unknown name and for an index past the end, so 0 cannot tell failure
      // from a real id.
      var instances = GetInstances(_attribute);
      if (instances == null) {
        return 0;
      } else if (instances.Count > _number) {
        return instances[_number].id;
      }
      return 0;
    }

    public int GetInstanceCount(string _attribute)
    {
      var instances = GetInstances(_attribute);
      if (instances != null)
      {
        return instances.Count;
      }
      return 0;
    }
    
    /// <summary>
    /// Add a new item to the inventory.
    /// </summary>
    public int AddInstance(DataElement _data)
    {
      return AddInternal(_data);
    }

    public bool RemoveInstance(DataElement _data)
    {
      // The element also leaves finder, so the counts and ids by name no longer include it.
      var result = RemoveInternal(_data);
      if (result)
      {
        GetInstances(_data.name)?.Remove(_data);
      }
      return result;
    }

    private List<DataElement> GetInstances(string _attribute)
    {
      if (finder == null)
      {
        return null;
      }
      List<DataElement> dataList;
      if (finder.TryGetValue(_attribute, out dataList))
      {
        return dataList;
      }
      return null;
    }

    protected override int AddInternal(DataElement _data)
    {
      // The element goes into finder even when the base rejects a duplicate, so one element can be
      // counted twice.
      var result = base.AddInternal(_data);
      
        if(finder == null)
        {
            finder = new Dictionary<string, List<DataElement>>();
        }

      var instances = GetInstances(_data.name);
      if (instances != null)
      {
        instances.Add(_data);
      }
      else
      {
        List<DataElement> list = new List<DataElement>();
        list.Add(_data);
        finder.Add(_data.name, list);
      }

      return result;
    }
  }
}
