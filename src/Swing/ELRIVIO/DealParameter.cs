namespace Swing.ELRIVIO
{
    /// <summary>
    /// Keys of the "key:value" lines of a deal; NONE for an unknown key.
    /// </summary>
    public enum DealParameter
    {
        NONE,
        SELLER,
        SELLS,
        BUYS,
        BALANCE,
        MAXBUY,
        MAXSELL
    }
}
