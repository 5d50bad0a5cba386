using UnityEngine;

/// <summary>
/// Members take implicit ints in declaration order, Common = 0 up to Legendary = 4. Unity
/// serializes enum fields by that int, so reordering or inserting tiers silently remaps rarities
/// already saved in assets or scenes.
/// </summary>
public enum PlayerUpgradeRarity
{
    Common,
    Uncommon,
    Rare,
    Epic,
    Legendary
}

/// <summary>
/// Each member's value is its position, MaxHealthFlat = 0 through HealthRegenFlat = 76. Unity
/// stores enum fields as these ints, so add new kinds only at the end. Inserting or removing one
/// mid-list shifts every later value and changes what saved upgrade assets grant.
/// </summary>
public enum PlayerUpgradeModifierType
{
    MaxHealthFlat,
    HealFlat,
    HeadSpeedMultiplier,
    HeadDashSpeedMultiplier,
    HeadDashCooldownMultiplier,
    BindCooldownMultiplier,
    BindMaxDistanceMultiplier,
    CarryMoveSpeedMultiplier,
    RocketDashTimeMultiplier,
    RocketDashDamageFlat,
    RocketDashDamageMultiplier,
    RocketDashDamageRadiusMultiplier,
    BodyRotationMaxSpeedMultiplier,
    XPGainMultiplier,
    CriticalChanceMultiplier,
    CriticalDamageMultiplier,
    BulletDamageFlat,
    BulletDamageMultiplier,
    BulletSpeedMultiplier,
    BulletLifetimeMultiplier,
    ShootCooldownMultiplier,
    RecoilMultiplier,
    UnlockBulletFan,
    UnlockBulletBurst,
    UnlockFrostWave,
    FrostWaveDamageFlat,
    FrostWaveDamageMultiplier,
    FrostWaveRadiusMultiplier,
    FrostWaveSpeedMultiplier,
    FrostWaveCooldownMultiplier,
    FrostWaveSlowMultiplier,
    FrostWaveSlowDurationMultiplier,
    UnlockHeadContactDamage,
    HeadContactDamageFlat,
    HeadContactDamageMultiplier,
    HeadContactCooldownMultiplier,
    HeadContactKnockbackMultiplier,
    EnableHeadContactSlow,
    HeadContactSlowMultiplier,
    HeadContactSlowDurationMultiplier,
    UnlockBible,
    BibleCountFlat,
    BibleDamageFlat,
    BibleDamageMultiplier,
    BibleRadiusMultiplier,
    BibleRotationSpeedMultiplier,
    BibleActiveTimeMultiplier,
    BibleCooldownMultiplier,
    BibleHitCooldownMultiplier,
    UnlockAreaProjectile,
    AreaProjectileDamageFlat,
    AreaProjectileDamageMultiplier,
    AreaProjectileRadiusMultiplier,
    AreaProjectileCooldownMultiplier,
    AreaProjectileSpeedMultiplier,
    AreaProjectileRangeMultiplier,
    UnlockLightning,
    LightningDamageFlat,
    LightningDamageMultiplier,
    LightningTargetCountFlat,
    LightningRangeMultiplier,
    LightningChainRangeMultiplier,
    LightningCooldownMultiplier,
    BulletPierceFlat,
    UnlockRocketDashFireTrail,
    UnlockRocketDashEndExplosion,
    UnlockRocketDashSideBursts,
    UnlockRocketDashAfterShield,
    UnlockHeadDashRocketDashUpgrades,
    UpgradeBasicAttackLevel,
    UpgradeRocketDashLevel,
    UpgradeFrostWaveLevel,
    UpgradeHeadContactLevel,
    UpgradeBibleLevel,
    UpgradeAreaProjectileLevel,
    UpgradeLightningLevel,
    HealthRegenFlat
}

/// <summary>
/// The player's basic shot: one bullet, a fan of bullets or a burst in a row. Only one of the
/// two unlocks can be taken, so Normal means neither card has been picked yet.
/// </summary>
public enum BasicAttackMode
{
    Normal,
    Fan,
    Burst
}

/// <summary>
/// The group of upgrades a card belongs to, one per weapon plus the general stats; the modifier
/// types above fall into these groups.
/// </summary>
public enum PlayerUpgradeCategory
{
    General,
    BasicAttack,
    RocketDash,
    FrostWave,
    HeadContact,
    Bible,
    AreaProjectile,
    Lightning
}
