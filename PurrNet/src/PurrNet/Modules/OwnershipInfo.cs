namespace PurrNet.Modules
{
    /// <summary>Who owns an object.</summary>
    public struct OwnershipInfo
    {
        public PlayerID owner;
    }
}
