/*
 * Holds the player's accumulated upgrade state as serialized fields and turns caller-supplied base
 * values into upgraded ones. The Multiply*, Add*, Unlock* and Enable* methods change that state,
 * while the properties and Get* methods read it. Multiplicative upgrades stack by product after
 * each factor is floored at 0.01, and flat integer bonuses add to their own fields. Most Get*
 * results are clamped to a floor so they stay non-negative or above a small minimum. A single
 * instance is published through the static Instance property in Awake.
 */
using UnityEngine;

public class PlayerUpgradeStats : MonoBehaviour
{
    /// <summary>
    /// Every multiplier starts at 1 and every bonus at 0, so a fresh component leaves base values
    /// unchanged; values set in the inspector become the starting point that upgrades then stack
    /// onto.
    /// </summary>
    [Header("Movement")]
    [SerializeField] private float headSpeedMultiplier = 1f;
    [SerializeField] private float headDashSpeedMultiplier = 1f;
    [SerializeField] private float headDashCooldownMultiplier = 1f;
    [SerializeField] private float bindCooldownMultiplier = 1f;
    [SerializeField] private float bindMaxDistanceMultiplier = 1f;
    [SerializeField] private float carryMoveSpeedMultiplier = 1f;
    [SerializeField] private float rocketDashTimeMultiplier = 1f;
    /// <summary>
    /// Flat integer bonuses are added to the base before the matching multiplier is applied in the
    /// Get* method, so the bonus is scaled too: base 10, bonus 2, multiplier 1.5 gives 18.
    /// </summary>
    [SerializeField] private int rocketDashDamageBonus;
    [SerializeField] private float rocketDashDamageMultiplier = 1f;
    [SerializeField] private float rocketDashDamageRadiusMultiplier = 1f;
    [SerializeField] private bool rocketDashFireTrailUnlocked;
    [SerializeField] private bool rocketDashEndExplosionUnlocked;
    [SerializeField] private bool rocketDashSideBurstsUnlocked;
    [SerializeField] private bool rocketDashAfterShieldUnlocked;
    [SerializeField] private bool headDashRocketDashUpgradesUnlocked;
    [SerializeField] private float bodyRotationMaxSpeedMultiplier = 1f;

    [Header("Survival")]
    [SerializeField] private float healthRegenPerSecond;

    [Header("Bullets")]
    [SerializeField] private int bulletDamageBonus;
    [SerializeField] private float bulletDamageMultiplier = 1f;
    [SerializeField] private float bulletSpeedMultiplier = 1f;
    [SerializeField] private float bulletLifetimeMultiplier = 1f;
    [SerializeField] private float shootCooldownMultiplier = 1f;
    [SerializeField] private float recoilMultiplier = 1f;
    [SerializeField] private int bulletPierceBonus;
    /// <summary>
    /// Once this is anything other than Normal, SetBasicAttackMode leaves it unchanged, so the
    /// first Fan or Burst unlock wins and a later one is ignored.
    /// </summary>
    [SerializeField] private BasicAttackMode basicAttackMode = BasicAttackMode.Normal;

    [Header("Frost Wave")]
    [SerializeField] private bool frostWaveUnlocked;
    [SerializeField] private int frostWaveDamageBonus;
    [SerializeField] private float frostWaveDamageMultiplier = 1f;
    [SerializeField] private float frostWaveRadiusMultiplier = 1f;
    [SerializeField] private float frostWaveSpeedMultiplier = 1f;
    [SerializeField] private float frostWaveCooldownMultiplier = 1f;
    [SerializeField] private float frostWaveSlowMultiplier = 1f;
    [SerializeField] private float frostWaveSlowDurationMultiplier = 1f;

    [Header("Head Contact Damage")]
    [SerializeField] private bool headContactDamageUnlocked;
    [SerializeField] private int headContactDamageBonus;
    [SerializeField] private float headContactDamageMultiplier = 1f;
    [SerializeField] private float headContactCooldownMultiplier = 1f;
    [SerializeField] private float headContactKnockbackMultiplier = 1f;
    [SerializeField] private bool headContactSlowsEnemies;
    /// <summary>
    /// Unlike the other multipliers this one starts at 0.65 and is kept within 0.05 to 1 both when
    /// upgraded and when read.
    /// </summary>
    [SerializeField] private float headContactSlowMultiplier = 0.65f;
    [SerializeField] private float headContactSlowDuration = 1f;

    [Header("Mana Orb")]
    [SerializeField] private bool bibleUnlocked;
    [SerializeField] private int bibleCountBonus;
    [SerializeField] private int bibleDamageBonus;
    [SerializeField] private float bibleDamageMultiplier = 1f;
    [SerializeField] private float bibleRadiusMultiplier = 1f;
    [SerializeField] private float bibleRotationSpeedMultiplier = 1f;
    [SerializeField] private float bibleActiveTimeMultiplier = 1f;
    [SerializeField] private float bibleCooldownMultiplier = 1f;
    [SerializeField] private float bibleHitCooldownMultiplier = 1f;

    [Header("Area Projectile")]
    [SerializeField] private bool areaProjectileUnlocked;
    [SerializeField] private int areaProjectileDamageBonus;
    [SerializeField] private float areaProjectileDamageMultiplier = 1f;
    [SerializeField] private float areaProjectileRadiusMultiplier = 1f;
    [SerializeField] private float areaProjectileCooldownMultiplier = 1f;
    [SerializeField] private float areaProjectileSpeedMultiplier = 1f;
    [SerializeField] private float areaProjectileRangeMultiplier = 1f;

    [Header("Lightning")]
    [SerializeField] private bool lightningUnlocked;
    [SerializeField] private int lightningDamageBonus;
    [SerializeField] private float lightningDamageMultiplier = 1f;
    [SerializeField] private int lightningTargetCountBonus;
    [SerializeField] private float lightningRangeMultiplier = 1f;
    [SerializeField] private float lightningChainRangeMultiplier = 1f;
    [SerializeField] private float lightningCooldownMultiplier = 1f;

    [Header("Experience")]
    [SerializeField] private float xpGainMultiplier = 1f;

    [Header("Critical Hits")]
    [SerializeField] private float criticalChanceMultiplier = 1f;
    [SerializeField] private float criticalDamageMultiplier = 1f;

    /// <summary>
    /// Set in Awake to the first instance that wakes; a later duplicate destroys itself and does
    /// not replace it.
    /// </summary>
    public static PlayerUpgradeStats Instance { get; private set; }

    public float HeadSpeedMultiplier => headSpeedMultiplier;
    public float HeadDashSpeedMultiplier => headDashSpeedMultiplier;
    public float HeadDashCooldownMultiplier => headDashCooldownMultiplier;
    public float BindCooldownMultiplier => bindCooldownMultiplier;
    public float BindMaxDistanceMultiplier => bindMaxDistanceMultiplier;
    public float CarryMoveSpeedMultiplier => carryMoveSpeedMultiplier;
    public float RocketDashTimeMultiplier => rocketDashTimeMultiplier;
    public bool RocketDashFireTrailUnlocked => rocketDashFireTrailUnlocked;
    public bool RocketDashEndExplosionUnlocked => rocketDashEndExplosionUnlocked;
    public bool RocketDashSideBurstsUnlocked => rocketDashSideBurstsUnlocked;
    public bool RocketDashAfterShieldUnlocked => rocketDashAfterShieldUnlocked;
    public bool HeadDashRocketDashUpgradesUnlocked => headDashRocketDashUpgradesUnlocked;
    public float BodyRotationMaxSpeedMultiplier => bodyRotationMaxSpeedMultiplier;
    public float XPGainMultiplier => xpGainMultiplier;
    /// <summary>
    /// Clamped on read as well as on add, because a negative value typed in the inspector would
    /// otherwise reach callers.
    /// </summary>
    public float HealthRegenPerSecond => Mathf.Max(0f, healthRegenPerSecond);
    public float CriticalChanceMultiplier => criticalChanceMultiplier;
    public float CriticalDamageMultiplier => criticalDamageMultiplier;
    public bool FrostWaveUnlocked => frostWaveUnlocked;
    public bool HeadContactDamageUnlocked => headContactDamageUnlocked;
    public bool BibleUnlocked => bibleUnlocked;
    public bool AreaProjectileUnlocked => areaProjectileUnlocked;
    public bool LightningUnlocked => lightningUnlocked;
    public BasicAttackMode BasicAttackMode => basicAttackMode;
    /// <summary>
    /// True for Fan and Burst alike, false only for Normal.
    /// </summary>
    public bool HasBasicAttackModifier => basicAttackMode != BasicAttackMode.Normal;
    public bool HeadContactSlowsEnemies => headContactSlowsEnemies;
    /// <summary>
    /// Read through a clamp to 0.05..1 so an out-of-range inspector value is corrected even before
    /// any MultiplyHeadContactSlow call.
    /// </summary>
    public float HeadContactSlowMultiplier => Mathf.Clamp(headContactSlowMultiplier, 0.05f, 1f);
    public float HeadContactSlowDuration => Mathf.Max(0f, headContactSlowDuration);

    private void Awake()
    {
        // If another instance is already registered, only this component is destroyed (its
        // GameObject and other components stay), and the early return keeps Instance pointing at
        // the first one.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }

        Instance = this;
    }

    /// <summary>
    /// Multiplies the caller's base cooldown and floors it at 0.02: base 0.3 with two 0.9 upgrades
    /// gives 0.3 × 0.81 = 0.243, while a stacked multiplier of 0.05 would give 0.015 and is raised
    /// to 0.02.
    /// </summary>
    public float GetShootCooldown(float baseCooldown)
    {
        return Mathf.Max(0.02f, baseCooldown * shootCooldownMultiplier);
    }

    public float GetRecoil(float baseRecoil)
    {
        return Mathf.Max(0f, baseRecoil * recoilMultiplier);
    }

    /// <summary>
    /// Adds the flat bonus, scales, rounds with Mathf.RoundToInt (halfway values go to the even
    /// integer, so 2.5 becomes 2) and floors at 0, which also absorbs a negative total bonus. The
    /// other int *Damage getters below follow the same formula with their own fields.
    /// </summary>
    public int GetBulletDamage(int baseDamage)
    {
        return Mathf.Max(0, Mathf.RoundToInt((baseDamage + bulletDamageBonus) * bulletDamageMultiplier));
    }

    /// <summary>
    /// Applies a per-shot factor on top of the already rounded upgraded damage, so rounding happens
    /// twice: base 10, bonus 2, multiplier 1.5 gives 18, and a factor of 0.65 turns that into 11.7,
    /// rounded to 12. A negative shot factor is treated as 0.
    /// </summary>
    public int GetBulletDamage(int baseDamage, float shotDamageMultiplier)
    {
        return Mathf.Max(0, Mathf.RoundToInt(GetBulletDamage(baseDamage) * Mathf.Max(0f, shotDamageMultiplier)));
    }

    public float GetBulletSpeed(float baseSpeed)
    {
        return Mathf.Max(0f, baseSpeed * bulletSpeedMultiplier);
    }

    public float GetBulletLifetime(float baseLifetime)
    {
        return Mathf.Max(0.05f, baseLifetime * bulletLifetimeMultiplier);
    }

    /// <summary>
    /// A negative total from AddBulletPierce is reported as 0 pierces.
    /// </summary>
    public int GetBulletPierceCount()
    {
        return Mathf.Max(0, bulletPierceBonus);
    }

    /// <summary>
    /// The fan and burst getters return fixed constants; no field or upgrade method in this class
    /// changes them.
    /// </summary>
    public int GetFanShotCount()
    {
        return 5;
    }

    public float GetFanShotAngle()
    {
        return 40f;
    }

    public float GetFanShotDamageMultiplier()
    {
        return 0.65f;
    }

    public int GetBurstShotCount()
    {
        return 3;
    }

    public float GetBurstShotDelay()
    {
        return 0.06f;
    }

    public float GetBurstShotDamageMultiplier()
    {
        return 0.8f;
    }

    public int GetFrostWaveDamage(int baseDamage)
    {
        return Mathf.Max(0, Mathf.RoundToInt((baseDamage + frostWaveDamageBonus) * frostWaveDamageMultiplier));
    }

    public float GetFrostWaveRadius(float baseRadius)
    {
        return Mathf.Max(0f, baseRadius * frostWaveRadiusMultiplier);
    }

    public float GetFrostWaveSpeed(float baseSpeed)
    {
        return Mathf.Max(0f, baseSpeed * frostWaveSpeedMultiplier);
    }

    /// <summary>
    /// Floored at 0.05 rather than 0 so a cooldown cannot shrink to zero however many reductions
    /// stack; the other ability cooldowns, active time and bullet lifetime use 0.05 too, while
    /// shoot, contact and hit cooldowns use 0.02.
    /// </summary>
    public float GetFrostWaveCooldown(float baseCooldown)
    {
        return Mathf.Max(0.05f, baseCooldown * frostWaveCooldownMultiplier);
    }

    /// <summary>
    /// Clamps the product, not the stored factor, to 0.05..1: base 0.5 with a stored factor of 1.2
    /// gives 0.6, while base 0.9 with 1.2 gives 1.08 and is capped to 1.
    /// </summary>
    public float GetFrostWaveSlowMultiplier(float baseSlowMultiplier)
    {
        return Mathf.Clamp(baseSlowMultiplier * frostWaveSlowMultiplier, 0.05f, 1f);
    }

    public float GetFrostWaveSlowDuration(float baseDuration)
    {
        return Mathf.Max(0f, baseDuration * frostWaveSlowDurationMultiplier);
    }

    public int GetHeadContactDamage(int baseDamage)
    {
        return Mathf.Max(0, Mathf.RoundToInt((baseDamage + headContactDamageBonus) * headContactDamageMultiplier));
    }

    public float GetHeadContactCooldown(float baseCooldown)
    {
        return Mathf.Max(0.02f, baseCooldown * headContactCooldownMultiplier);
    }

    public float GetHeadContactKnockback(float baseKnockback)
    {
        return Mathf.Max(0f, baseKnockback * headContactKnockbackMultiplier);
    }

    public int GetRocketDashDamage(int baseDamage)
    {
        return Mathf.Max(0, Mathf.RoundToInt((baseDamage + rocketDashDamageBonus) * rocketDashDamageMultiplier));
    }

    public float GetRocketDashDamageRadius(float baseRadius)
    {
        return Mathf.Max(0f, baseRadius * rocketDashDamageRadiusMultiplier);
    }

    /// <summary>
    /// Floored at 1, unlike the other counts, so a negative bonus can reduce the count but not to
    /// zero: base 3 with bonus -5 gives 1.
    /// </summary>
    public int GetBibleCount(int baseCount)
    {
        return Mathf.Max(1, baseCount + bibleCountBonus);
    }

    public int GetBibleDamage(int baseDamage)
    {
        return Mathf.Max(0, Mathf.RoundToInt((baseDamage + bibleDamageBonus) * bibleDamageMultiplier));
    }

    public float GetBibleRadius(float baseRadius)
    {
        return Mathf.Max(0f, baseRadius * bibleRadiusMultiplier);
    }

    /// <summary>
    /// Unlike the other scaling getters this result is not clamped, so a negative or zero baseSpeed
    /// passes through with its sign.
    /// </summary>
    public float GetBibleRotationSpeed(float baseSpeed)
    {
        return baseSpeed * bibleRotationSpeedMultiplier;
    }

    public float GetBibleActiveTime(float baseTime)
    {
        return Mathf.Max(0.05f, baseTime * bibleActiveTimeMultiplier);
    }

    public float GetBibleCooldown(float baseCooldown)
    {
        return Mathf.Max(0.05f, baseCooldown * bibleCooldownMultiplier);
    }

    public float GetBibleHitCooldown(float baseCooldown)
    {
        return Mathf.Max(0.02f, baseCooldown * bibleHitCooldownMultiplier);
    }

    public int GetAreaProjectileDamage(int baseDamage)
    {
        return Mathf.Max(0, Mathf.RoundToInt((baseDamage + areaProjectileDamageBonus) * areaProjectileDamageMultiplier));
    }

    public float GetAreaProjectileRadius(float baseRadius)
    {
        return Mathf.Max(0f, baseRadius * areaProjectileRadiusMultiplier);
    }

    public float GetAreaProjectileCooldown(float baseCooldown)
    {
        return Mathf.Max(0.05f, baseCooldown * areaProjectileCooldownMultiplier);
    }

    public float GetAreaProjectileSpeed(float baseSpeed)
    {
        return Mathf.Max(0f, baseSpeed * areaProjectileSpeedMultiplier);
    }

    public float GetAreaProjectileRange(float baseRange)
    {
        return Mathf.Max(0f, baseRange * areaProjectileRangeMultiplier);
    }

    public int GetLightningDamage(int baseDamage)
    {
        return Mathf.Max(0, Mathf.RoundToInt((baseDamage + lightningDamageBonus) * lightningDamageMultiplier));
    }

    public int GetLightningTargetCount(int baseCount)
    {
        // A count of 0 is allowed here, unlike GetBibleCount, which keeps at least 1.
        return Mathf.Max(0, baseCount + lightningTargetCountBonus);
    }

    public float GetLightningRange(float baseRange)
    {
        return Mathf.Max(0f, baseRange * lightningRangeMultiplier);
    }

    public float GetLightningChainRange(float baseRange)
    {
        return Mathf.Max(0f, baseRange * lightningChainRangeMultiplier);
    }

    public float GetLightningCooldown(float baseCooldown)
    {
        return Mathf.Max(0.05f, baseCooldown * lightningCooldownMultiplier);
    }

    /// <summary>
    /// Each Multiply* call stacks by product, so two calls with 1.1 give 1.21. The factor passes
    /// through SanitizeMultiplier first, so 0 or a negative value becomes 0.01 rather than zeroing
    /// or flipping the stat.
    /// </summary>
    public void MultiplyHeadSpeed(float value)
    {
        headSpeedMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyHeadDashSpeed(float value)
    {
        headDashSpeedMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyHeadDashCooldown(float value)
    {
        headDashCooldownMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyBindCooldown(float value)
    {
        bindCooldownMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyBindMaxDistance(float value)
    {
        bindMaxDistanceMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyCarryMoveSpeed(float value)
    {
        carryMoveSpeedMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyRocketDashTime(float value)
    {
        rocketDashTimeMultiplier *= SanitizeMultiplier(value);
    }

    /// <summary>
    /// Flat bonuses accept any int, including negatives, and are not clamped here; the matching
    /// getter's floor is what keeps the result in range.
    /// </summary>
    public void AddRocketDashDamage(int value)
    {
        rocketDashDamageBonus += value;
    }

    public void MultiplyRocketDashDamage(float value)
    {
        rocketDashDamageMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyRocketDashDamageRadius(float value)
    {
        rocketDashDamageRadiusMultiplier *= SanitizeMultiplier(value);
    }

    /// <summary>
    /// Unlocks are one-way: no method in this class clears these flags, and calling again has no
    /// further effect.
    /// </summary>
    public void UnlockRocketDashFireTrail()
    {
        rocketDashFireTrailUnlocked = true;
    }

    public void UnlockRocketDashEndExplosion()
    {
        rocketDashEndExplosionUnlocked = true;
    }

    public void UnlockRocketDashSideBursts()
    {
        rocketDashSideBurstsUnlocked = true;
    }

    public void UnlockRocketDashAfterShield()
    {
        rocketDashAfterShieldUnlocked = true;
    }

    public void UnlockHeadDashRocketDashUpgrades()
    {
        headDashRocketDashUpgradesUnlocked = true;
    }

    public void MultiplyBodyRotationMaxSpeed(float value)
    {
        bodyRotationMaxSpeedMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyXPGain(float value)
    {
        xpGainMultiplier *= SanitizeMultiplier(value);
    }

    /// <summary>
    /// Negative input is ignored rather than subtracted, so regen can only grow through this
    /// method: 0.5 plus -1 leaves 0.5.
    /// </summary>
    public void AddHealthRegenPerSecond(float value)
    {
        healthRegenPerSecond = Mathf.Max(0f, healthRegenPerSecond + Mathf.Max(0f, value));
    }

    public void MultiplyCriticalChance(float value)
    {
        criticalChanceMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyCriticalDamage(float value)
    {
        criticalDamageMultiplier *= SanitizeMultiplier(value);
    }

    public void AddBulletDamage(int value)
    {
        bulletDamageBonus += value;
    }

    public void MultiplyBulletDamage(float value)
    {
        bulletDamageMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyBulletSpeed(float value)
    {
        bulletSpeedMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyBulletLifetime(float value)
    {
        bulletLifetimeMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyShootCooldown(float value)
    {
        shootCooldownMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyRecoil(float value)
    {
        recoilMultiplier *= SanitizeMultiplier(value);
    }

    public void AddBulletPierce(int value)
    {
        bulletPierceBonus += value;
    }

    /// <summary>
    /// Has no effect if Burst was unlocked first; see SetBasicAttackMode.
    /// </summary>
    public void UnlockBulletFan()
    {
        SetBasicAttackMode(BasicAttackMode.Fan);
    }

    public void UnlockBulletBurst()
    {
        SetBasicAttackMode(BasicAttackMode.Burst);
    }

    public void UnlockFrostWave()
    {
        frostWaveUnlocked = true;
    }

    public void AddFrostWaveDamage(int value)
    {
        frostWaveDamageBonus += value;
    }

    public void MultiplyFrostWaveDamage(float value)
    {
        frostWaveDamageMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyFrostWaveRadius(float value)
    {
        frostWaveRadiusMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyFrostWaveSpeed(float value)
    {
        frostWaveSpeedMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyFrostWaveCooldown(float value)
    {
        frostWaveCooldownMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyFrostWaveSlow(float value)
    {
        // Unlike most multipliers, the stored factor is clamped to 0.05..5 on each call, so
        // repeated increases stop at 5 and repeated decreases stop at 0.05;
        // GetFrostWaveSlowMultiplier clamps again after applying the base.
        frostWaveSlowMultiplier = Mathf.Clamp(frostWaveSlowMultiplier * SanitizeMultiplier(value), 0.05f, 5f);
    }

    public void MultiplyFrostWaveSlowDuration(float value)
    {
        frostWaveSlowDurationMultiplier *= SanitizeMultiplier(value);
    }

    public void UnlockHeadContactDamage()
    {
        headContactDamageUnlocked = true;
    }

    public void AddHeadContactDamage(int value)
    {
        headContactDamageBonus += value;
    }

    public void MultiplyHeadContactDamage(float value)
    {
        headContactDamageMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyHeadContactCooldown(float value)
    {
        headContactCooldownMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyHeadContactKnockback(float value)
    {
        headContactKnockbackMultiplier *= SanitizeMultiplier(value);
    }

    public void EnableHeadContactSlow()
    {
        headContactSlowsEnemies = true;
    }

    public void MultiplyHeadContactSlow(float value)
    {
        // Here the stored value itself is the slow factor, kept within 0.05..1 on every change:
        // 0.65 × 0.8 = 0.52, while 0.65 × 2 = 1.3 is capped to 1.
        headContactSlowMultiplier = Mathf.Clamp(headContactSlowMultiplier * SanitizeMultiplier(value), 0.05f, 1f);
    }

    public void MultiplyHeadContactSlowDuration(float value)
    {
        // The stored duration is multiplied directly, so it compounds from its default of 1; the
        // property floors it at 0 on read.
        headContactSlowDuration *= SanitizeMultiplier(value);
    }

    public void UnlockBible()
    {
        bibleUnlocked = true;
    }

    public void AddBibleCount(int value)
    {
        bibleCountBonus += value;
    }

    public void AddBibleDamage(int value)
    {
        bibleDamageBonus += value;
    }

    public void MultiplyBibleDamage(float value)
    {
        bibleDamageMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyBibleRadius(float value)
    {
        bibleRadiusMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyBibleRotationSpeed(float value)
    {
        bibleRotationSpeedMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyBibleActiveTime(float value)
    {
        bibleActiveTimeMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyBibleCooldown(float value)
    {
        bibleCooldownMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyBibleHitCooldown(float value)
    {
        bibleHitCooldownMultiplier *= SanitizeMultiplier(value);
    }

    public void UnlockAreaProjectile()
    {
        areaProjectileUnlocked = true;
    }

    public void AddAreaProjectileDamage(int value)
    {
        areaProjectileDamageBonus += value;
    }

    public void MultiplyAreaProjectileDamage(float value)
    {
        areaProjectileDamageMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyAreaProjectileRadius(float value)
    {
        areaProjectileRadiusMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyAreaProjectileCooldown(float value)
    {
        areaProjectileCooldownMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyAreaProjectileSpeed(float value)
    {
        areaProjectileSpeedMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyAreaProjectileRange(float value)
    {
        areaProjectileRangeMultiplier *= SanitizeMultiplier(value);
    }

    public void UnlockLightning()
    {
        lightningUnlocked = true;
    }

    public void AddLightningDamage(int value)
    {
        lightningDamageBonus += value;
    }

    public void MultiplyLightningDamage(float value)
    {
        lightningDamageMultiplier *= SanitizeMultiplier(value);
    }

    public void AddLightningTargetCount(int value)
    {
        lightningTargetCountBonus += value;
    }

    public void MultiplyLightningRange(float value)
    {
        lightningRangeMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyLightningChainRange(float value)
    {
        lightningChainRangeMultiplier *= SanitizeMultiplier(value);
    }

    public void MultiplyLightningCooldown(float value)
    {
        lightningCooldownMultiplier *= SanitizeMultiplier(value);
    }

    /// <summary>
    /// The 0.01 floor keeps every stacked multiplier positive, so a single zero or negative factor
    /// cannot permanently zero out or reverse a stat; values above 1 pass through with no cap.
    /// </summary>
    private float SanitizeMultiplier(float value)
    {
        return Mathf.Max(0.01f, value);
    }

    /// <summary>
    /// The first non-Normal mode wins: Fan then Burst leaves Fan, and no method in this class sets
    /// the mode back to Normal.
    /// </summary>
    private void SetBasicAttackMode(BasicAttackMode mode)
    {
        if (basicAttackMode != BasicAttackMode.Normal)
        {
            return;
        }

        basicAttackMode = mode;
    }
}
