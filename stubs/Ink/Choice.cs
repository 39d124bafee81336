// Stand-in for the ink runtime (Ink.Runtime): every call is handed on to inkjs run in a Jint engine.

namespace Ink.Runtime
{
    /// <summary>One of the story's current choices; pass its index to Story.ChooseChoiceIndex.</summary>
    public class Choice
    {
        #region Members

        internal Choice(string _text, int _index)
        {
            text = _text;
            index = _index;
        }

        /// <summary>The choice text; the game may rewrite it before showing it.</summary>
        public string text { get; set; }

        /// <summary>Position among the current choices.</summary>
        public int index { get; set; }

        #endregion
    }
}
