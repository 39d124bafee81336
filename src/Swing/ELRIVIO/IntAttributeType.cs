/*
 * Int attribute type matching the float one: Init installs Clamp as the typed constraint, and
 * Instantiate builds an IntAttribute from name and defaultValue.
 */
using System;
using UnityEngine;

namespace Swing.ELRIVIO
{
    #region Attributes types
    [Serializable]
    [CreateAssetMenu(fileName = "Int Attribute", menuName = "ELRIVIO/Attributes/Int Attribute", order = 0)]
    public class IntAttributeType : AttributeSet.AttributeType<int?>
    {
        public int def;
        [SerializeField]
        bool noValue;
        [SerializeField]
        int min;
        [SerializeField]
        int max;
        [SerializeField]
        bool useRange;
        public override void Init()
        {
            constraint = Clamp;
        }
        public override Attribute Instantiate()
        {
            return new IntAttribute(name, defaultValue, this);
        }
        /// <summary>
        /// With useRange set, it outputs the value clamped to [min, max] and returns whether no
        /// change was needed. With min 1 and max 5, 0 gives 1 and false, and 3 gives 3 and true.
        /// Null gives null and false. Without useRange, the value passes unchanged with true.
        /// </summary>
        protected bool Clamp(int? _value, out int? _clamped)
        {
            if (useRange)
            {
                if(_value != null)
                {
                    _clamped = Mathf.Clamp((int)_value, min, max);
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
