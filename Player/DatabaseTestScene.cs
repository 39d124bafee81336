namespace Player
{
    /// <summary>The DatabaseTest scene.</summary>
    public static class DatabaseTestScene
    {
        public static void Build()
        {
        }
    }
}
