/*
 * An inventory item that carries a float-based wood attribute beside the inherited fields.
 */
using UnityEngine;

namespace Dradetix
{
	public class FruitItem : InventoryItem
	{
		public WoodAttribute wood;
		public FruitItem()
		{
		}
	
	}
}
