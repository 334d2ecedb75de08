public class ProjectileShooter
{
    public struct ShooterInput
    {
        public bool shoot;
    }

    public struct ShooterState
    {
        /// <summary>Seconds left before the shooter may shoot again.</summary>
        public float cooldown;
    }
}
