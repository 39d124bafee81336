/*
 * A serializable bundle of font, material, colour and scale, with scale defaulting to 1.
 */
using System;
using UnityEngine;

namespace Swing.ELRIVIO
{
	[Serializable]
	public class CharacterFontStyle
	{
		public Font font;
		public Material fontMaterial;
		public Color fontColor;
		public float fontScale = 1;
	}
}
