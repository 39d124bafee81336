using System.Collections.Generic;
using UnityEngine;
using System;

namespace Swing.ELRIVIO
{
    /// <summary>
    /// Holds the list of attribute types that make up one attribute set.
    /// </summary>
    [Serializable]
    [CreateAssetMenu(fileName = "NewAttributeSet", menuName = "ELRIVIO/Attributes/AttributeSet", order = 20)]
    public class AttributeSet : ScriptableObject
    {
        [SerializeField]
        List<AttributeType> attributeTypes;

        /// <summary>
        /// Note : needs to init each type as the system suppose that every time this method is called every type has been written down
        /// </summary>
        public List<AttributeType> GetAttributeTypes()
        {
            foreach(AttributeType _type in attributeTypes)
            {
                _type.Init();
            }
            return attributeTypes;
        }
        public abstract class AttributeType : ScriptableObject
        {
            public string description = "default";
            public Constraint<object> constraint = null;
            public abstract Attribute Instantiate();
            public abstract void Init();
        }
        /// <summary>
        /// This constraint hides the base object-typed field of the same name, and subclasses set
        /// this typed one.
        /// </summary>
        public abstract class AttributeType<T> : AttributeType
        {
            [HideInInspector]
            public T defaultValue;
            protected Constraint<T> constraint = null;
        }

        /// <summary>
        /// Returns whether the value was valid, and writes the corrected value to _correct.
        /// </summary>
        public delegate bool Constraint<T>(T _val, out T _correct);
    }
}
