/*
 * Item wraps an attribute table in a named attribute database, keeps its template, and reads
 * attributes through paths under 'attributes.'.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Swing.ELRIVIO
{
    public class Item : AttributeDatabase//store item template here
    {
        public ItemTemplate template;
      

        public Item(string _name, AttributeTable _attributes, ItemTemplate _template)
            : base(_name, null)
        {
            template = _template;
            AddInternal(_attributes);
        }

      
        /// <summary>
        /// A path such as 'weight' becomes 'attributes.weight' before the base lookup.
        /// </summary>
        public object GetItemAttributeFromPath(string _path)
        {
            return GetValueFromPath("attributes." + _path);
        }
    }
}
