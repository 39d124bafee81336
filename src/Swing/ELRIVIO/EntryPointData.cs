namespace Swing.ELRIVIO
{
    /// <summary>
    /// What an entry point of a deck holds: a quest, or a nested deck to draw from.
    /// </summary>
    public interface EntryPointData
    {
        /// <summary>
        /// Name for debugging.
        /// </summary>
        string Name();

        /// <summary>
        /// Debug log of the content, each line starting with prefix.
        /// </summary>
        string GetLog(string prefix = "");

        /// <summary>
        /// The quest this data gives, with the entry point it was drawn through (null when none).
        /// </summary>
        Quest DrawQuest(out EntryPoint _entryPoint);
    }
}
