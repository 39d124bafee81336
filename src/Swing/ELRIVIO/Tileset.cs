using UnityEngine;

namespace Swing.ELRIVIO
{
	public class Tileset : MonoBehaviour
	{
		[System.Serializable]
		public class Tile
		{
			public bool symmetricX;
			public bool symmetricY;
			public bool invertY;
			public bool invertX;
			public Sprite sprite;
			public GameObject prefab;
		}

		public int terrainId = 1;
		public string tilesetName;
		public SpriteRenderer spriteRenderer;

		public Tile[] vTurn;
		public Tile[] hTurn;
		public Tile sideTile;
		public Tile fullTile;
		public Tile extremity;
		public Tile solitary;
		public Tile doublesided;

		[ReadOnly]
		public int x;
		[ReadOnly]
		public int y;

		/// <summary>
		/// Picks a tile and its flips from the four side values; a side counts as present when
		/// above zero.
		/// </summary>
		public void Resolve(int[] sides, int[] corners)
		{
			bool invertX = false;
			bool invertY = false;

			Tile resultTile = null;

			// Each comparison treats matching values as present or absent together; which one it
			// is comes from the checks on sides[0] below.
			bool parallelVert = (sides[0] == sides[1]);
			bool parallelHoriz = (sides[2] == sides[3]);
			bool diagonal1 = (sides[0] == sides[3]);
			bool diagonal2 = (sides[1] == sides[2]);
			int sideCount = 0;
			for (int i = 0; i < sides.Length; i++)
			{
				if (sides[i] > 0)
				{
					sideCount++;
				}
			}

			if (sideCount == 4)
			{
				resultTile = fullTile;
				//nothing to change
			}
			else if (sideCount == 3)
			{
				resultTile = sideTile;
				//inverts depending on which side is missing

				if (sides[0] == 0) //down side is missing
				{
					//no inversions
				}
				else if (sides[1] == 0) //up side is missing
				{
					invertX = true;
				}
				else if (sides[2] == 0) //left side is missing
				{
					invertY = true;
					invertX = true;
				}
				else if (sides[3] == 0) //right side is missing
				{
					invertY = true;
					//no inversion on X
				}
			}
			else if (sideCount == 2)
			{
				if (parallelVert)
				{
					// Random choice seeded by position and tileset name, so the same cell always
					// gets the same variant.
					resultTile = ArrayExtensions.GetRandom(hTurn, GetHashBase());

					if (sides[0] == 0)
					{
						//no inversion
					}
					else
					{
						invertY = true;
					}
				}
				else if (diagonal1)
				{
					resultTile = ArrayExtensions.GetRandom(vTurn, GetHashBase());

					if (sides[0] == 0)
					{
						//no inversion
					}
					else
					{
						invertX = true;
					}
				}
				else
				{
					resultTile = doublesided;

					if (sides[0] == 0) //if bottom is missing
					{
						//no inversion
					}
					else //otherwise
					{
						invertX = true;
					}
					

					//depending on position
					if (Toolkit.xxHashRandom.Value(x, y) > 0.5f)
					{
						invertX = !invertX;
						invertY = !invertY;
					}
				}
			}
			else if (sideCount == 1)
			{
				resultTile = extremity;
				//inverts depending on which side is present

				if (sides[0] > 0) //bottom has the side
				{
					invertY = true;
				}
				else if (sides[1] > 0) //top has the side
				{
					invertY = true;
					invertX = true;
				}
				else if (sides[2] > 0) //left has the side
				{
					invertX = true;
				}
				else if (sides[3] > 0) //right has the side
				{
					//no inversion
				}
			}
			else
			{
				resultTile = solitary;
			}

			if (resultTile != null)
			{
				ApplyTile(resultTile, invertX, invertY);
			}
		}

		private void ApplyTile(Tile _tile, bool _invertX, bool _invertY)
		{
			//delete all children
			for (int i = transform.childCount - 1; i >= 0; i--)
			{
				Destroy(transform.GetChild(i).gameObject);
			}

			spriteRenderer.sprite = _tile.sprite;
			if (_tile.prefab != null)
			{
				Instantiate(_tile.prefab, transform, false);
			}

			//apply flip scaling
			float flipX = (_invertX ^ _tile.invertX) ? -1 : 1;
			float flipY = (_invertY ^ _tile.invertY) ? -1 : 1;

			//if symmetric, add some randomness
			if (_tile.symmetricX)
			{
				// Range gives 0 or 1, mapped to -1 or +1, which flips symmetric tiles at random
				// but the same way each time for a given position.
				flipX *= (Toolkit.xxHashRandom.Range(0, 2, GetHashBase()) * 2 - 1);
			}
			if (_tile.symmetricY)
			{
				flipY *= (Toolkit.xxHashRandom.Range(0, 2, GetHashBase()) * 2 - 1);
			}

			// Z scale becomes 0, which is fine for flat sprites.
			transform.localScale = (Vector3.right * flipX) + (Vector3.up * flipY);
		}

		private int[] GetHashBase()
		{
			return new int[3] { x, y, tilesetName.GetHashCode() };
		}
	}
}
