namespace Swing.ELRIVIO
{
    /// <summary>
    /// Capsule commands from the story tags capsule, show_capsule, hide_capsule,
    /// capsule_insert and capsule_insert_hide.
    /// </summary>
    public enum CapsuleCommandType
    {
        RITUAL,
        SHOW,
        HIDE,
        SHOW_INSERT,
        HIDE_INSERT
    }
}
