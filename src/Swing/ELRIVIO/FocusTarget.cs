namespace Swing.ELRIVIO
{
    /// <summary>
    /// Where the camera looks: at Adama, at the companion's side, outside the trailer, or at no
    /// fixed place (a character's key then tells).
    /// </summary>
    public enum FocusTarget
    {
        NONE,
        ADAMA,
        COMPANION,
        OUTSIDE
    }
}
