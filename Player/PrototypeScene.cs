namespace Player
{
    /// <summary>The prototype scene: the InkHandler driver with its own story.</summary>
    public static class PrototypeScene
    {
        public static void Build(string _storyJson)
        {
        }
    }
}
