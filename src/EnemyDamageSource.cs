/// <summary>
/// Tells EnemyHealth which weapon dealt a hit, so a kill can be coloured and counted by its source.
/// </summary>
public enum EnemyDamageSource
{
    Default,
    Bullet,
    RocketDash,
    HeadContact,
    Bible,
    FrostWave,
    AreaProjectile,
    Lightning
}
