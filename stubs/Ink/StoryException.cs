// Stand-in for the ink runtime (Ink.Runtime): every call is handed on to inkjs run in a Jint engine.

using System;

namespace Ink.Runtime
{
    /// <summary>An error raised by ink (or inkjs), carrying ink's message.</summary>
    public class StoryException : Exception
    {
        #region Construction

        public StoryException(string _message) : base(_message)
        {
        }

        public StoryException(string _message, Exception _inner) : base(_message, _inner)
        {
        }

        #endregion
    }
}
