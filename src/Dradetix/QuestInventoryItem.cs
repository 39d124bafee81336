/*
 * An inventory item type that adds no members to InventoryItem.
 */
using UnityEngine;

namespace Dradetix
{
	public class QuestInventoryItem : InventoryItem
	{		
	
	}
}
