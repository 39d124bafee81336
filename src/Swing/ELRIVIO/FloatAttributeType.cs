/*
 * Float attribute type whose Init installs Clamp as the typed constraint, so values are limited to
 * [min, max] when useRange is set.
 */
using System;
using UnityEngine;

namespace Swing.ELRIVIO
{
    #region Attributes types
    [Serializable]
    [CreateAssetMenu(fileName = "Float Attribute", menuName = "ELRIVIO/Attributes/Float Attribute", order = 10)]
    public class FloatAttributeType : AttributeSet.AttributeType<float?>
    {
        public float def;
        public bool noValue;
        public float min;
        public float max;
        public bool useRange;
        public override void Init()
        {
            constraint = Clamp;
        }
        public override Attribute Instantiate()
        {
            return new FloatAttribute(name, defaultValue, this);
        }
        /// <summary>
        /// Outputs the corrected value and returns whether the input was already valid. With min 0
        /// and max 10, 12 gives 10 and false. With useRange set, null gives null and false. Without
        /// useRange, any value passes through with true.
        /// </summary>
        protected bool Clamp(float? _value, out float? _clamped)
        {
            if (useRange)
            {
                if (_value != null)
                {
                    _clamped = Mathf.Clamp((float)_value, min, max);
                    return (_value >= min && _value <= max);
                }
                _clamped = null;
                return false;
            }
            else
            {
                _clamped = _value;
                return true;
            }
        }
    }
    #endregion
}
