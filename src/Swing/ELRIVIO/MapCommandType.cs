namespace Swing.ELRIVIO
{
    /// <summary>
    /// Map panel commands from the story tags show_map, hide_map, stow_map and panorama.
    /// </summary>
    public enum MapCommandType
    {
        SHOW,
        HIDE,
        STOW,
        PANORAMA
    }
}
