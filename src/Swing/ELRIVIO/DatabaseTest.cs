/*
 * Test scene script that builds an inventory database and runs one query against it. It fills one
 * attribute table per start template, wraps each table in an Item, adds the items to the inventory
 * and then logs the count returned by a text query.
 */
using UnityEngine;

namespace Swing.ELRIVIO
{
    public class DatabaseTest : MonoBehaviour
    {
        public ItemTemplate[] startItems;

        public AttributeSet itemAttributeSet;

        public FloatAttributeType testAtt;

        public boolValue hello;

        [RangeContainer(0f, 4f)]
        public intValue lol;
        [RangeContainer(0f, 4f), Header("gogol")]
        public floatValue gogol = 2f;
        public stringValue esssayyy;
        public float mouef;

        void Start()
        {
            EnumerableDatabase inventory = new EnumerableDatabase("inventory", null);
            EnumerableDatabase characters = new EnumerableDatabase("characterLibrary", null);

            foreach(ItemTemplate t in startItems)
            {
                // Each item gets its own table built from the shared attribute set, so the
                // templates do not write into one table.
                AttributeTable data = new AttributeTable("attributes", itemAttributeSet);
                t.FillAttributes(data);
                Item item = new Item(t.name, data, t);
                inventory.AddInstance(item);                
            }

            int count;
            // The query id is not used after this call; only the count that comes back through the
            // out parameter is logged.
            int queryId = Queries.NewQuery(inventory, "wooden", out count);

            Debug.Log(count);
        }
    }
}
