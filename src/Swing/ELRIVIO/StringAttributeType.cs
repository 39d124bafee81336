/*
 * String attribute type: Init copies def into defaultValue and clears the constraint. Instantiate
 * builds a StringAttribute from the asset name and that default, so Init must come first.
 */
using System;
using UnityEngine;
namespace Swing.ELRIVIO
{
    #region Attributes types
    [Serializable]
    [CreateAssetMenu(fileName = "String Attribute", menuName = "ELRIVIO/Attributes/String Attribute", order = 10)]
    public class StringAttributeType : AttributeSet.AttributeType<string>
    {
        public string def;
        public override void Init()
        {
            defaultValue = def;
            constraint = null;
        }

        public override Attribute Instantiate()
        {
            return new StringAttribute(name, defaultValue, this);
        }
    }
    #endregion
}
