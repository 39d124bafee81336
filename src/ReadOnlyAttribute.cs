/*
 * A Unity property attribute with no data, used only as a marker on serialized fields.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute
{
}
