/*
 * Holds a value that may be marked empty, and a character template asset that pushes some of its
 * values by name into an attribute table. Value<T> keeps an empty flag beside the value, and
 * GetValue turns an empty entry into null. CharacterTemplate.FillAttributes sends five of its
 * fields through GetValue, so an empty one reaches the table as null rather than as a default.
 */
using UnityEngine;

namespace Swing.ELRIVIO
{
    public abstract class Value<T>
    {
        public T value;
        public bool empty;
        public Value(T _value , bool _empty)
        {
            value = _value;
            empty = _empty;
        }
        public Value(bool _empty)
        {
            // The value is still set to default(T) when empty, so readers should check empty or
            // call GetValue instead of reading value directly.
            value = default(T);
            empty = _empty;
        }
        public Value(T _value)
        {
            value = _value;
            empty = false;
        }
        public override string ToString()
        {
            // The empty check runs before value.ToString, so an empty entry holding a null
            // reference is never dereferenced; base.ToString appends the runtime type name, e.g.
            // "null (TypeName)".
            return (empty ? "null" : value.ToString()) + " (" + base.ToString() + ")";
        }
        /// <summary>
        /// The result is typed object, so value types such as float come back boxed.
        /// </summary>
        public  object GetValue()
        {
            if (empty)
            {
                return null;
            }
            else
            {
                return value;
            }
        }
    }

    #region CLASS ATTRIBUTE

    [CreateAssetMenu(fileName = "CharacterTemplate", menuName = "ELRIVIO/Templates/CharacterTemplate", order = 4)]
    public class CharacterTemplate : InstantiableTemplate
    {
        [Header("Specific fields")]
        [SubHeader("Graphics", 4)] public Color fontColor;
        public Color boxTint;
        public GameObject graphicPrefab;
        public CharacterFontStyle fontStyle;
        public GameObject textBoxPrefab;
        public GameObject textBoxContentPrefab;
        [RangeContainer(-100 , 100)]
        [Tooltip("default")] public floatValue playerAppreciation = new floatValue(0f, true);
        [Tooltip("default")] public stringValue label = new stringValue("CharacterName", false);
        [Tooltip("default")][RangeContainer(0, 100)] public floatValue intelligence = new floatValue(50f, true);
        [Tooltip("default")][RangeContainer(0, 100)] public floatValue strength = new floatValue(50f, true);
        [Tooltip("original template name")] public stringValue template = new stringValue("TemplateName", false);
        public bool alignDialogLeft = false;
        [SubHeader("Dealing", 4)]
        public System.Collections.Generic.List<ItemTemplate> inventoryAtStart;
        public System.Collections.Generic.List<DealModifier> buyModifiers;
        public System.Collections.Generic.List<DealModifier> sellModifiers;
        /// <summary>
        /// Only these five fields are written; colours, prefabs, alignment and the dealing lists
        /// are not. Keys are literal strings, so renaming a field does not rename its attribute.
        /// </summary>
        public override void FillAttributes(AttributeTable _table)
        {
            _table.EditAttribute("playerAppreciation", playerAppreciation.GetValue());
            _table.EditAttribute("label", label.GetValue());
            _table.EditAttribute("intelligence", intelligence.GetValue());
            _table.EditAttribute("strength", strength.GetValue());
            _table.EditAttribute("template", template.GetValue());
        }

    }
    #endregion
}
