/*
 * Bool attribute type: Init copies def into the nullable defaultValue and clears the constraint.
 * Instantiate builds a BoolAttribute from that default, so Init must run first.
 */
using System;
using UnityEngine;

namespace Swing.ELRIVIO
{ 
    #region Attributes types
    [Serializable]
    [CreateAssetMenu(fileName = "Bool Attribute", menuName = "ELRIVIO/Attributes/Bool Attribute", order = 30)]
    public class BoolAttributeType : AttributeSet.AttributeType<bool?>
    {
        public bool def;
        public override void Init()
        {
            defaultValue = def;
            constraint = null;
        }

        public override Attribute Instantiate()
        {
            return new BoolAttribute(name, defaultValue, this);
        }
    }
    #endregion
}
