// Stand-in for the ink runtime (Ink.Runtime): every call is handed on to inkjs run in a Jint engine.

using Jint.Native;

namespace Ink.Runtime
{
    /// <summary>The story's global variables, read and written by name.</summary>
    public class VariablesState
    {
        #region Fields

        readonly InkJs _js;
        readonly JsValue _story;

        #endregion

        #region Access

        internal VariablesState(InkJs _js, JsValue _story)
        {
            this._js = _js;
            this._story = _story;
        }

        /// <summary>
        /// Gets a global as int, float, string, bool or Path (null if there is none). Setting one
        /// the story never declared throws; an int stays an ink int and a float an ink float.
        /// </summary>
        public object this[string _variableName]
        {
            get
            {
                return _js.ToClr(_js.Call(_js.getFn, JsValue.Undefined, _story, new JsString(_variableName)));
            }
            set
            {
                if (value == null)
                    throw new StoryException("Cannot pass null to VariableState");
                JsValue inkValue = _js.ToInk(value) ?? throw new StoryException("Invalid value passed to VariableState: " + value);
                _js.Call(_js.setFn, JsValue.Undefined, _story, new JsString(_variableName), inkValue);
            }
        }

        #endregion
    }
}
