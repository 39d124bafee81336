using UnityEngine;
using System;
using System.Linq;
using Swing.ELRIVIO;

namespace Swing.ELRIVIO
{
	/// <summary>
	/// A character is a set of Attriutes. Those attributes can represent anything from stats to equipment or techniques.
	/// </summary>
	[Serializable]
	public class Character : AttributeDatabase
	{
		public CharacterTemplate template;
		public Color fontColor;
		public bool temp;
		public Location currentLocation;

		[ReadOnly][SerializeField]
		private CharacterGraphic graphicObject;

		public Character(string _name, AttributeTable _attributes, EnumerableDatabase _inventory, CharacterTemplate _template, bool _temp) : base(_name, null)
		{
			template = _template;
			temp = _temp;
			// Requires a non-null template; the font colour is copied once at construction.
			fontColor = template.fontColor;
			
			// Attributes are added before the inventory; a second add of the same instance is
			// refused by the id check in AddInternal.
			AddInternal(_attributes);
			AddInternal(_inventory);
		}
		
		/// <summary>
		/// Gets the graphic object for this character, instantiates it if it does not exist yet.
		/// </summary>
		/// <returns></returns>
		public CharacterGraphic GetCharacterGraphic()
		{
			// Uses Unity's object truth test, so a destroyed graphic also triggers
			// reinstantiation.
			if (graphicObject)
			{
				return graphicObject;
			}
			else
			{
				InstantiateGraphics();
				return graphicObject;
			}
		}

		/// <summary>
		/// Reading the location never creates graphics, unlike SetInside, SetOutside and
		/// ApplyEmote.
		/// </summary>
		public FocusTarget GetSceneLocation()
		{
			if (graphicObject != null)
			{
				if (graphicObject.isInside)
				{
					return FocusTarget.COMPANION;
				}
				else
				{
					return FocusTarget.OUTSIDE;
				}
			}
			else //if no graphic, character is outside
			{
				return FocusTarget.OUTSIDE;
			}
		}

		public void SetInside()
		{
			if (graphicObject == null)
			{
				InstantiateGraphics();
			}
			graphicObject.isInside = true;
		}

		public void SetOutside()
		{
			if (graphicObject == null)
			{
				InstantiateGraphics();
			}
			graphicObject.isInside = false;
		}
		
		public void ApplyEmote(Emote _emote, out float _duration)
		{
			if (graphicObject == null)
			{
				InstantiateGraphics();
			}
			graphicObject.ApplyEmote(_emote, out _duration);
		}

		/// <summary>
		/// Instantiate the graphic for this character
		/// </summary>
		private void InstantiateGraphics()
		{
			// Throws if the prefab has no CharacterGraphic component.
			graphicObject = GameObject.Instantiate(template.graphicPrefab).GetComponent<CharacterGraphic>();
		}

		public EnumerableDatabase GetInventory()
		{
			// Looks up the inventory by the path "inventory".
			return GetElementFromPath("inventory") as EnumerableDatabase;
		}
	}
}
