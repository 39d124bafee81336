/*
 * Location is a named attribute database holding its template and three internal elements:
 * attributes, inventory and characters. The inventory and the characters are read back by path
 * through the two getters.
 */
using Newtonsoft.Json;

namespace Swing.ELRIVIO
{
    public class Location : AttributeDatabase
    {
        LocationTemplate template;
        public Location(string _name, AttributeTable _attributes, EnumerableDatabase _inventory, EnumerableDatabase _characters, LocationTemplate _template, bool _temp)
            : base(_name, null)
        {
            template = _template;
            AddInternal(_attributes);
            AddInternal(_inventory);
            AddInternal(_characters);
        }

        /// <summary>
        /// Because 'as' is used, the result is null when the element found is not an
        /// EnumerableDatabase.
        /// </summary>
        public EnumerableDatabase GetInventory()
        {
            return GetElementFromPath("inventory") as EnumerableDatabase;
        }

        public EnumerableDatabase GetCharacters()
        {
            return GetElementFromPath("characters") as EnumerableDatabase;
        }
    }
}
