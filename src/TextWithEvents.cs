/*
 * Unity UI text component that strips anchor-style link markup from assigned text and turns each
 * link into rectangles over its glyphs. Setting text parses out links, records each link's
 * character range under its href value, and marks the graphic dirty. On the following mesh
 * rebuild, OnPopulateMesh reads those ranges and the text generator's vertices to fill
 * areaForClass. Both dictionaries share keys, and their lists run in the same order, so the n-th
 * rect set in one belongs to the n-th range in the other.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

[AddComponentMenu("UI/TextWithEvents", 12)]
[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(CanvasRenderer))]
[Serializable]
public class TextWithEvents : Text
{
	public string rawText;

	public String soberText;

	public static Texture debugSprite;

	public static Image linkBoxPrefab;
	List<Image> linkBoxes;

	public TextButton[] allTextButtons;

	/// <summary>
	/// Group 1 is the unquoted href value, group 2 the lazily matched link text, and group 3 the
	/// closing tag, so Split returns prefix, href, text, "&lt;/a&gt;", rest for each link.
	/// </summary>
	static  Regex _regex = new Regex(@"<a href=([^>\n\s]+)>(.*?)(</a>)", RegexOptions.Singleline);
	string[] splittedStr;

	/// <summary>
	/// When set, the setter stores the value without parsing, and OnPopulateMesh keeps the existing
	/// rectangles once and then clears the flag.
	/// </summary>
	public bool onlyColorChanged = false;

	/// <summary>
	/// Per href, one set of rectangles for each occurrence, with one rectangle per line the
	/// occurrence covers.
	/// </summary>
	public Dictionary<string, List<HashSet<Rect>>> areaForClass = new Dictionary<string, List<HashSet<Rect>>>();
	/// <summary>
	/// Per href, an inclusive start and end character index for each occurrence within the stripped
	/// text.
	/// </summary>
	public Dictionary<string, List<int[] >> charsIdForClass = new  Dictionary<string, List<int[] >>();

	public new string text {
		get
		{
			return base.text;
		}
		set
		{
			// Null and empty are treated alike, and link data is cleared only when the current
			// text is non-empty.
			if (String.IsNullOrEmpty(value))
			{
				if (String.IsNullOrEmpty(this.text))
				{
					
				}
				else
				{
					base.text = string.Empty;
					charsIdForClass.Clear();
					areaForClass.Clear();
					SetVerticesDirty ();
				}
			}
			else if (base.text != value)
			{
				if (!onlyColorChanged) {
					base.text = OnBeforeValueChange (value);
					SetAllDirty ();
				} else {
					base.text = value;
				}
			}
		}
	}

	StringBuilder sb = new StringBuilder();

	private string OnBeforeValueChange(string strToParse)
	{
		splittedStr = _regex.Split(strToParse);

		int i = 0;
		sb.Length = 0;
		sb.EnsureCapacity(strToParse.Length);
		charsIdForClass.Clear();
		areaForClass.Clear();
		foreach (string str in splittedStr)
		{
			// str is an href when the element two ahead is the closing tag. Its link text comes
			// next and is appended on the following pass, so sb.Length here is that text's start.
			// Example: "Go <a href=x>here</a>!" splits into "Go ", "x", "here", "</a>", "!". This
			// gives x the range {3, 6} and the displayed text "Go here!".
			if (i + 2 < splittedStr.Length && splittedStr[i + 2] == "</a>")
			{
				int[] ids = { sb.Length, sb.Length + splittedStr[i + 1].Length - 1 };
				if (charsIdForClass.ContainsKey(str))
				{
					charsIdForClass[str].Add(ids);
				}
				else
				{
					charsIdForClass.Add(str, new List<int[]>() {ids});

					// A child named like the href is activated on that href's first occurrence.
					var t = transform.FindChild(str);
					if (t != null)
						t.gameObject.SetActive(true);
				}
			}
			else if (str != "</a>" && str != string.Empty)
			{
				sb.Append(str);
			}
			i += 1;
		}
		return sb.ToString();
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		base.OnPopulateMesh(vh);

		// With no links there is nothing to measure, and with only a color change the earlier
		// rectangles still match the layout.
		if (charsIdForClass.Count == 0)
		{
		}
		else
		if (onlyColorChanged && areaForClass.Count > 0)
		{
			onlyColorChanged = false;
		}
		else
		{
			// Each character owns four vertices starting at index*4. This code uses offset 0 x for
			// the left edge, offset 1 x for the right edge, and offset 3 y for the bottom.
			TextGenerator gen = cachedTextGenerator ?? cachedTextGeneratorForLayout;

			foreach(KeyValuePair<string, List<int[]>> kp in charsIdForClass)
			{
				if (areaForClass.ContainsKey(kp.Key))
				{
					areaForClass[kp.Key].Clear();
				}
				else
				{
					areaForClass.Add(kp.Key, new List<HashSet<Rect>>());
				}
					
				int i = 0;
				foreach(int[] iarr in kp.Value)
				{
					areaForClass[kp.Key].Add(new HashSet<Rect>());

					// The link spans lines when its first glyph sits above its last. An end index
					// beyond the vertex buffer falls back to the last glyph.
					if (gen.lineCount > 1 && gen.verts[iarr[0] * 4 + 2].position.y > gen.verts[(iarr[1] * 4 + 3) > gen.vertexCount-1 ? gen.vertexCount - 4 : iarr[1] * 4].position.y)
					{
						#region Text is multilined
						// For each line, the line holding the start gets a rectangle from the
						// start to the line end, and the line holding the end gets one from the
						// line start to the end, then stops. Lines in between get a full-width
						// rectangle.
						for (int z = 0; z < gen.lineCount - 1; z++)
						{
							if (iarr[0] > gen.lines[z].startCharIdx && iarr[0] < gen.lines[z + 1].startCharIdx)
							{
								areaForClass[kp.Key][i].Add(new Rect(	gen.verts[iarr[0] * 4    ].position.x,
																		gen.verts[iarr[0] * 4 + 3].position.y,
																		gen.verts[(gen.lines[z + 1].startCharIdx - 1) * 4 + 1].position.x - gen.verts[iarr[0] * 4].position.x,
																		gen.lines[z].height));
							}
							else if (iarr[1] >= gen.lines[z].startCharIdx && iarr[1] < gen.lines[z + 1].startCharIdx)
							{
								areaForClass[kp.Key][i].Add(new Rect(	gen.verts[gen.lines[z].startCharIdx * 4].position.x,
						                                      			gen.verts[iarr[1] * 4 + 3].position.y,
						                                      			gen.verts[iarr[1] * 4 + 1].position.x - gen.verts[gen.lines[z].startCharIdx * 4].position.x,
						                                      			gen.lines[z].height));
								break;
							}
							else if (iarr[0] < gen.lines[z + 1].startCharIdx)
							{
								areaForClass[kp.Key][i].Add(new Rect(	gen.verts[gen.lines[z].startCharIdx * 4].position.x,
								                                      	gen.verts[gen.lines[z].startCharIdx * 4 + 3].position.y,
								                                      	gen.verts[(gen.lines[z + 1].startCharIdx - 1) * 4 + 1].position.x - gen.verts[gen.lines[z].startCharIdx * 4].position.x,
								                                      	gen.lines[z].height));
							}
							// The last line is not a loop index, so it is handled on the
							// second-to-last pass.
							if (z == gen.lineCount - 2)
							{
								if ((iarr[1] * 4 + 3) > gen.vertexCount-1)
								{
									areaForClass[kp.Key][i].Add(new Rect(	gen.verts[gen.lines[z + 1].startCharIdx * 4].position.x,
									                                      	gen.verts[gen.vertexCount - 5].position.y,
									                                      	gen.verts[gen.vertexCount - 3].position.x - gen.verts[gen.lines[z + 1].startCharIdx * 4].position.x,
									                                      	gen.lines[z + 1].height));

								}
								else
								{
									areaForClass[kp.Key][i].Add(new Rect(	gen.verts[gen.lines[z + 1].startCharIdx * 4].position.x,
									                                      	gen.verts[iarr[1] * 4 + 3].position.y,
									                                      	gen.verts[iarr[1] * 4 + 1].position.x - gen.verts[gen.lines[z + 1].startCharIdx * 4].position.x,
									                                      	gen.lines[z + 1].height));
								}
							}
						}
						#endregion
					}
					else
					{
						// Height comes from the first glyph's top minus its bottom.
						if ((iarr[1] * 4 + 3) > gen.vertexCount-1)
						{
							areaForClass[kp.Key][i].Add(new Rect(	gen.verts[iarr[0] * 4].position.x,
			                                     		 			gen.verts[iarr[0] * 4 + 3].position.y,
			                                      					gen.verts[gen.vertexCount - 3].position.x - gen.verts[iarr[0] * 4].position.x,
			                                     					gen.verts[iarr[0] * 4].position.y - gen.verts[iarr[0] * 4 + 3].position.y));
						}
						else
						{
							areaForClass[kp.Key][i].Add(new Rect(	gen.verts[iarr[0] * 4].position.x,
								                             		gen.verts[iarr[0] * 4 + 3].position.y,
								                             		gen.verts[iarr[1] * 4 + 1].position.x - gen.verts[iarr[0] * 4].position.x,
								                             		gen.verts[iarr[0] * 4].position.y - gen.verts[iarr[0] * 4 + 3].position.y));
						}
					}
					// Keeps the rect set index aligned with the range index.
					i += 1;
				}
			}
		}
	}

	/// <summary>
	/// Takes the font, material, colour and size scale of a character's style; an unset font or
	/// material keeps the current one.
	/// </summary>
	public void ApplyFontStyle(Swing.ELRIVIO.CharacterFontStyle _style)
	{
		if (_style == null)
			return;
		if (_style.font != null)
			font = _style.font;
		if (_style.fontMaterial != null)
			material = _style.fontMaterial;
		color = _style.fontColor;
		// The scale compounds on the current size, so applying 1.5 to 20 gives 30, and applying it
		// again gives 45.
		fontSize = Mathf.RoundToInt(fontSize * _style.fontScale);
	}

	public void BuildLinkTable()
	{
		// Includes TextButtons on this object and on active children.
		allTextButtons = GetComponentsInChildren<TextButton>();
	}
}
