/// <summary>
/// Names every sound the game plays, so scripts ask GameAudioController for a sound by id and the
/// clips themselves are assigned in one place.
/// </summary>
public enum GameSoundId
{
    HeadDash,
    RocketDash,
    HeadDashHit,
    RocketDashHit,
    Bind,
    Unbind,
    BasicProjectileAttack,
    EnemyDamage,
    EnemyDeath,
    MageShoot,
    MageProjectileHitEnemy,
    MageProjectileHitBody,
    MageProjectileReflect,
    HeadContactHit,
    ManaOrbAppear,
    ManaOrbHit,
    FrostWaveCast,
    AreaProjectileLaunch,
    AreaProjectileExplosion,
    LightningCast,
    LightningHit,
    RerollPickup,
    PlayerLanding,
    UiClick,
    UiHover,
    PlayerHurt,
    Footsteps,
    UpgradeTyping
}
