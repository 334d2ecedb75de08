namespace PurrNet
{
    /// <summary>
    /// Engine calls made through one place, so the networking code does not call the engine
    /// directly.
    /// </summary>
    public static class UnityProxy
    {
        public static void DontDestroyOnLoad(UnityEngine.Object target) => UnityEngine.Object.DontDestroyOnLoad(target);
    }
}
