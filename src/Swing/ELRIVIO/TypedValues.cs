using System;

namespace Swing.ELRIVIO
{
    #region Typed values
    /// <summary>
    /// Value closed on one type each, so the inspector can serialize them.
    /// </summary>
    [Serializable]
    public class boolValue : Value<bool>
    {
        // Value<bool> has two (bool) constructors, so the value goes through the two-argument one.
        public boolValue(bool _value) : base(_value, false) { }
        public boolValue(bool _value, bool _empty) : base(_value, _empty) { }
    }

    [Serializable]
    public class intValue : Value<int>
    {
        public intValue(int _value) : base(_value) { }
        public intValue(int _value, bool _empty) : base(_value, _empty) { }
    }

    [Serializable]
    public class floatValue : Value<float>
    {
        public floatValue(float _value) : base(_value) { }
        public floatValue(float _value, bool _empty) : base(_value, _empty) { }

        /// <summary>
        /// A plain float gives a set value.
        /// </summary>
        public static implicit operator floatValue(float _value)
        {
            return new floatValue(_value);
        }
    }

    [Serializable]
    public class stringValue : Value<string>
    {
        public stringValue(string _value) : base(_value) { }
        public stringValue(string _value, bool _empty) : base(_value, _empty) { }
    }
    #endregion
}
