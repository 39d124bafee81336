namespace Swing.ELRIVIO
{
    /// <summary>
    /// Screen transitions. The order is the index into TransitionPanel.transitions.
    /// </summary>
    public enum TransitionType
    {
        NONE,
        WIPE,
        TRAVEL,
        NIGHT,
        QUICK
    }
}
