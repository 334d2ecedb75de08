public class HitscanShooter
{
    public struct FireInput
    {
        public bool fire;
    }

    public struct HitscanState
    {
        /// <summary>Seconds left before the shooter may fire again.</summary>
        public float cooldown;
    }
}
