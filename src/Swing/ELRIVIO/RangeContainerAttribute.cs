/*
 * Marks a serialized field with a min and max bound, which the constructor stores as given.
 */
using UnityEngine;

namespace Swing.ELRIVIO
{
    public class RangeContainerAttribute : PropertyAttribute
    {
        public float min, max;

        public RangeContainerAttribute(float _min, float _max)
        {
            min = _min;
            max = _max;
        }
    }
}
