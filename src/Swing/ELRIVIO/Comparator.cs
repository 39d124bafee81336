namespace Swing.ELRIVIO
{
    /// <summary>
    /// Compares a stored value (a) with a requested one (b), as the query operators do.
    /// </summary>
    public delegate bool Comparator(object a, object b);
}
