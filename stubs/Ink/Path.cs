// Stand-in for the ink runtime (Ink.Runtime): every call is handed on to inkjs run in a Jint engine.

namespace Ink.Runtime
{
    /// <summary>A path into the story such as "knot.stitch"; a divert target value in ink.</summary>
    public class Path
    {
        #region Path

        /// <summary>Builds the path from its dotted text, e.g. "knot.stitch" or "knot.0".</summary>
        public Path(string _componentsString)
        {
            componentsString = _componentsString ?? "";
            string first = componentsString.TrimStart('.');
            int dot = first.IndexOf('.');
            if (first.Length > 0)
                head = new Component(dot < 0 ? first : first.Substring(0, dot));
        }

        public string componentsString { get; }

        /// <summary>The first component, or null for an empty path.</summary>
        public Component head { get; }

        public override string ToString()
        {
            return componentsString;
        }

        public override bool Equals(object _other)
        {
            return _other is Path p && p.componentsString == componentsString;
        }

        public override int GetHashCode()
        {
            return componentsString.GetHashCode();
        }

        #endregion

        #region Component

        /// <summary>One step of a path: a name, or an index into a container.</summary>
        public class Component
        {
            internal Component(string _text)
            {
                index = int.TryParse(_text, out int i) && i >= 0 ? i : -1;
                name = index < 0 ? _text : null;
            }

            /// <summary>The index into a container, or -1 for a named component.</summary>
            public int index { get; }

            /// <summary>The name, or null when the component is an index.</summary>
            public string name { get; }
        }

        #endregion
    }
}
