namespace Swing.ELRIVIO
{
    /// <summary>
    /// Character emotes named by the emote tag; ANIM plays the animation named by the argument.
    /// </summary>
    public enum EmoteType
    {
        SHOW,
        HIDE,
        INSIDE,
        OUTSIDE,
        SURPRISE,
        DOUBT,
        SMILE,
        SMILE_EMBARASSED,
        IDLE,
        LAUGH,
        HEAD_BUMP,
        ANIM
    }

    /// <summary>
    /// An emote read from a tag, before it is given to the speaking character.
    /// </summary>
    public struct EmoteCommand
    {
        public EmoteType type;
        /// <summary>
        /// The spin value for HEAD_BUMP, the animation name for ANIM, otherwise null.
        /// </summary>
        public string argument;
    }
}
