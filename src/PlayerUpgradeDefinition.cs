/*
 * Holds one upgrade's authored data and decides, through CanAppear, whether that upgrade may be
 * offered, given the player's unlock state and how many times each upgrade id has been applied.
 * CanAppear runs a fixed chain of rejection checks and returns false at the first one that
 * matches. The private Has* helpers all reduce to HasModifier, a linear scan of the modifier list.
 * An upgrade that passes every check is still rejected unless it carries at least one modifier.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerUpgradeDefinition
{
    /// <summary>
    /// May be left blank. Id then falls back to displayName, so two definitions with blank ids and
    /// the same display name share one entry in the applied-count dictionary.
    /// </summary>
    [SerializeField] private string id;
    [SerializeField] private string displayName;
    [TextArea(2, 5)]
    [SerializeField] private string description;
    [SerializeField] private Sprite icon;
    [SerializeField] private PlayerUpgradeRarity rarity;
    [SerializeField] private PlayerUpgradeCategory category;
    [SerializeField] private Material cardMaterial;
    /// <summary>
    /// Min only limits inspector input. DropChancePercent clamps again, so a negative value that
    /// reaches the field by another path still reads as 0.
    /// </summary>
    [Min(0f)]
    [SerializeField] private float dropChancePercent = 100f;
    /// <summary>
    /// A value of 0 means no cap, because CanAppear checks the cap only when maxStacks is above 0.
    /// </summary>
    [Min(0)]
    [SerializeField] private int maxStacks;
    /// <summary>
    /// When one of these flags is set, CanAppear rejects the upgrade unless stats is non-null and
    /// its matching unlock flag is true.
    /// </summary>
    [SerializeField] private bool requiresFrostWaveUnlocked;
    [SerializeField] private bool requiresHeadContactDamageUnlocked;
    [SerializeField] private bool requiresBibleUnlocked;
    /// <summary>
    /// HasModifier tolerates a null list or null entries, but CanAppear rejects a definition whose
    /// list is null or empty.
    /// </summary>
    [SerializeField] private List<PlayerUpgradeModifier> modifiers = new List<PlayerUpgradeModifier>();

    /// <summary>
    /// This is the key looked up in appliedCounts. For example, id "  " and displayName "Haste"
    /// give "Haste".
    /// </summary>
    public string Id => string.IsNullOrWhiteSpace(id) ? displayName : id;
    public string DisplayName => displayName;
    public string Description => description;
    public Sprite Icon => icon;
    public PlayerUpgradeRarity Rarity => rarity;
    public PlayerUpgradeCategory Category => category;
    public Material CardMaterial => cardMaterial;
    public float DropChancePercent => Mathf.Max(0f, dropChancePercent);
    public int MaxStacks => maxStacks;
    /// <summary>
    /// Returns the backing list itself through a read-only interface, so later changes to that list
    /// show through here.
    /// </summary>
    public IReadOnlyList<PlayerUpgradeModifier> Modifiers => modifiers;

    /// <summary>
    /// Leaves every field at its declared default: dropChancePercent 100, maxStacks 0 and an empty
    /// modifier list.
    /// </summary>
    public PlayerUpgradeDefinition()
    {
    }

    /// <summary>
    /// Sets no icon or card material, and always sets the drop chance to 100. The modifiers
    /// argument is stored by reference and may be null, in which case CanAppear always returns
    /// false.
    /// </summary>
    public PlayerUpgradeDefinition(
        string id,
        string displayName,
        string description,
        PlayerUpgradeRarity rarity,
        PlayerUpgradeCategory category,
        int maxStacks,
        bool requiresFrostWaveUnlocked,
        bool requiresHeadContactDamageUnlocked,
        bool requiresBibleUnlocked,
        List<PlayerUpgradeModifier> modifiers)
    {
        this.id = id;
        this.displayName = displayName;
        this.description = description;
        this.rarity = rarity;
        this.category = category;
        this.dropChancePercent = 100f;
        this.maxStacks = maxStacks;
        this.requiresFrostWaveUnlocked = requiresFrostWaveUnlocked;
        this.requiresHeadContactDamageUnlocked = requiresHeadContactDamageUnlocked;
        this.requiresBibleUnlocked = requiresBibleUnlocked;
        this.modifiers = modifiers;
    }

    /// <summary>
    /// appliedCounts must be non-null whenever maxStacks is above 0, because TryGetValue is called
    /// on it. stats may be null: any required-unlock flag then rejects the upgrade, and every
    /// "already unlocked" check is skipped.
    /// </summary>
    public bool CanAppear(PlayerUpgradeStats stats, Dictionary<string, int> appliedCounts)
    {
        if (string.IsNullOrWhiteSpace(DisplayName))
        {
            return false;
        }

        // Example: with maxStacks 3 and appliedCounts[Id] of 3, this rejects. An Id missing from
        // the dictionary counts as never applied and passes.
        if (maxStacks > 0 && appliedCounts.TryGetValue(Id, out int appliedCount) && appliedCount >= maxStacks)
        {
            return false;
        }

        if (requiresFrostWaveUnlocked && (stats == null || !stats.FrostWaveUnlocked))
        {
            return false;
        }

        if (requiresHeadContactDamageUnlocked && (stats == null || !stats.HeadContactDamageUnlocked))
        {
            return false;
        }

        if (requiresBibleUnlocked && (stats == null || !stats.BibleUnlocked))
        {
            return false;
        }

        // Each of these checks hides an upgrade that grants an unlock once stats already reports
        // that unlock, so a granted ability is not offered again.
        if (stats != null && stats.FrostWaveUnlocked && HasModifier(PlayerUpgradeModifierType.UnlockFrostWave))
        {
            return false;
        }

        if (stats != null && stats.HeadContactDamageUnlocked && HasModifier(PlayerUpgradeModifierType.UnlockHeadContactDamage))
        {
            return false;
        }

        if (stats != null && stats.BibleUnlocked && HasModifier(PlayerUpgradeModifierType.UnlockBible))
        {
            return false;
        }

        if (stats != null && stats.AreaProjectileUnlocked && HasModifier(PlayerUpgradeModifierType.UnlockAreaProjectile))
        {
            return false;
        }

        if (stats != null && stats.LightningUnlocked && HasModifier(PlayerUpgradeModifierType.UnlockLightning))
        {
            return false;
        }

        if (stats != null && stats.RocketDashFireTrailUnlocked && HasModifier(PlayerUpgradeModifierType.UnlockRocketDashFireTrail))
        {
            return false;
        }

        if (stats != null && stats.RocketDashEndExplosionUnlocked && HasModifier(PlayerUpgradeModifierType.UnlockRocketDashEndExplosion))
        {
            return false;
        }

        if (stats != null && stats.RocketDashSideBurstsUnlocked && HasModifier(PlayerUpgradeModifierType.UnlockRocketDashSideBursts))
        {
            return false;
        }

        if (stats != null && stats.RocketDashAfterShieldUnlocked && HasModifier(PlayerUpgradeModifierType.UnlockRocketDashAfterShield))
        {
            return false;
        }

        if (stats != null && stats.HeadDashRocketDashUpgradesUnlocked && HasModifier(PlayerUpgradeModifierType.UnlockHeadDashRocketDashUpgrades))
        {
            return false;
        }

        // Area projectile stat or level modifiers need the unlock, either already in stats or
        // granted by this same upgrade. Example: UpgradeAreaProjectileLevel alone, with
        // AreaProjectileUnlocked false, is rejected. Paired with UnlockAreaProjectile it passes
        // here, though the earlier check rejects it once the unlock exists.
        if (HasAreaProjectileModifier() && !HasModifier(PlayerUpgradeModifierType.UnlockAreaProjectile))
        {
            if (stats == null || !stats.AreaProjectileUnlocked)
            {
                return false;
            }
        }

        // Same rule as above for lightning modifiers and UnlockLightning.
        if (HasLightningModifier() && !HasModifier(PlayerUpgradeModifierType.UnlockLightning))
        {
            if (stats == null || !stats.LightningUnlocked)
            {
                return false;
            }
        }

        // Once stats reports a basic attack modifier, upgrades that unlock the bullet fan or
        // bullet burst are no longer offered.
        if (stats != null && stats.HasBasicAttackModifier)
        {
            if (HasModifier(PlayerUpgradeModifierType.UnlockBulletFan) || HasModifier(PlayerUpgradeModifierType.UnlockBulletBurst))
            {
                return false;
            }
        }

        // Rejects upgrades made only of stat modifiers. Example: BulletDamageFlat alone gives stat
        // true, unlock false and level false, so it is rejected. BulletDamageFlat plus
        // UpgradeBasicAttackLevel passes.
        if (HasDeprecatedWeaponStatModifier())
        {
            return false;
        }

        // Reached only after every rejection check has failed to match, so the final answer
        // depends on the modifier list being non-null and non-empty.
        return modifiers != null && modifiers.Count > 0;
    }

    /// <summary>
    /// True when the upgrade has some stat modifier but no unlock or level modifier to go with it.
    /// </summary>
    private bool HasDeprecatedWeaponStatModifier()
    {
        return HasWeaponStatModifier() && !HasWeaponUnlockModifier() && !HasWeaponLevelModifier();
    }

    /// <summary>
    /// EnableHeadContactSlow counts as an unlock here, which exempts its stat companions from the
    /// stat-only rejection. No "already unlocked" check in CanAppear hides it.
    /// </summary>
    private bool HasWeaponUnlockModifier()
    {
        return HasModifier(PlayerUpgradeModifierType.UnlockBulletFan) ||
            HasModifier(PlayerUpgradeModifierType.UnlockBulletBurst) ||
            HasModifier(PlayerUpgradeModifierType.UnlockFrostWave) ||
            HasModifier(PlayerUpgradeModifierType.UnlockHeadContactDamage) ||
            HasModifier(PlayerUpgradeModifierType.EnableHeadContactSlow) ||
            HasModifier(PlayerUpgradeModifierType.UnlockBible) ||
            HasModifier(PlayerUpgradeModifierType.UnlockAreaProjectile) ||
            HasModifier(PlayerUpgradeModifierType.UnlockLightning) ||
            HasModifier(PlayerUpgradeModifierType.UnlockRocketDashFireTrail) ||
            HasModifier(PlayerUpgradeModifierType.UnlockRocketDashEndExplosion) ||
            HasModifier(PlayerUpgradeModifierType.UnlockRocketDashSideBursts) ||
            HasModifier(PlayerUpgradeModifierType.UnlockRocketDashAfterShield) ||
            HasModifier(PlayerUpgradeModifierType.UnlockHeadDashRocketDashUpgrades);
    }

    /// <summary>
    /// Any one of these level modifiers is enough to keep stat modifiers that sit beside it in the
    /// same upgrade.
    /// </summary>
    private bool HasWeaponLevelModifier()
    {
        return HasModifier(PlayerUpgradeModifierType.UpgradeBasicAttackLevel) ||
            HasModifier(PlayerUpgradeModifierType.UpgradeRocketDashLevel) ||
            HasModifier(PlayerUpgradeModifierType.UpgradeFrostWaveLevel) ||
            HasModifier(PlayerUpgradeModifierType.UpgradeHeadContactLevel) ||
            HasModifier(PlayerUpgradeModifierType.UpgradeBibleLevel) ||
            HasModifier(PlayerUpgradeModifierType.UpgradeAreaProjectileLevel) ||
            HasModifier(PlayerUpgradeModifierType.UpgradeLightningLevel);
    }

    /// <summary>
    /// Lists the stat modifier types that trigger the stat-only rejection when no unlock or level
    /// modifier is present. A stat type left out of this list is never rejected on those grounds.
    /// </summary>
    private bool HasWeaponStatModifier()
    {
        return HasModifier(PlayerUpgradeModifierType.RocketDashTimeMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.RocketDashDamageFlat) ||
            HasModifier(PlayerUpgradeModifierType.RocketDashDamageMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.RocketDashDamageRadiusMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.BulletDamageFlat) ||
            HasModifier(PlayerUpgradeModifierType.BulletDamageMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.BulletSpeedMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.BulletLifetimeMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.ShootCooldownMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.RecoilMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.BulletPierceFlat) ||
            HasModifier(PlayerUpgradeModifierType.FrostWaveDamageFlat) ||
            HasModifier(PlayerUpgradeModifierType.FrostWaveDamageMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.FrostWaveRadiusMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.FrostWaveSpeedMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.FrostWaveCooldownMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.FrostWaveSlowMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.FrostWaveSlowDurationMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.HeadContactDamageFlat) ||
            HasModifier(PlayerUpgradeModifierType.HeadContactDamageMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.HeadContactCooldownMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.HeadContactKnockbackMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.HeadContactSlowMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.HeadContactSlowDurationMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.BibleCountFlat) ||
            HasModifier(PlayerUpgradeModifierType.BibleDamageFlat) ||
            HasModifier(PlayerUpgradeModifierType.BibleDamageMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.BibleRadiusMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.BibleRotationSpeedMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.BibleActiveTimeMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.BibleCooldownMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.BibleHitCooldownMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.AreaProjectileDamageFlat) ||
            HasModifier(PlayerUpgradeModifierType.AreaProjectileDamageMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.AreaProjectileRadiusMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.AreaProjectileCooldownMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.AreaProjectileSpeedMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.AreaProjectileRangeMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.LightningDamageFlat) ||
            HasModifier(PlayerUpgradeModifierType.LightningDamageMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.LightningTargetCountFlat) ||
            HasModifier(PlayerUpgradeModifierType.LightningRangeMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.LightningChainRangeMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.LightningCooldownMultiplier);
    }

    /// <summary>
    /// Includes UpgradeAreaProjectileLevel as well as the stat types, so a pure level upgrade also
    /// needs the area projectile unlock.
    /// </summary>
    private bool HasAreaProjectileModifier()
    {
        return HasModifier(PlayerUpgradeModifierType.AreaProjectileDamageFlat) ||
            HasModifier(PlayerUpgradeModifierType.AreaProjectileDamageMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.AreaProjectileRadiusMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.AreaProjectileCooldownMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.AreaProjectileSpeedMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.AreaProjectileRangeMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.UpgradeAreaProjectileLevel);
    }

    /// <summary>
    /// Includes UpgradeLightningLevel, so a level-only lightning upgrade is gated by the lightning
    /// unlock in CanAppear as well.
    /// </summary>
    private bool HasLightningModifier()
    {
        return HasModifier(PlayerUpgradeModifierType.LightningDamageFlat) ||
            HasModifier(PlayerUpgradeModifierType.LightningDamageMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.LightningTargetCountFlat) ||
            HasModifier(PlayerUpgradeModifierType.LightningRangeMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.LightningChainRangeMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.LightningCooldownMultiplier) ||
            HasModifier(PlayerUpgradeModifierType.UpgradeLightningLevel);
    }

    /// <summary>
    /// Skips null entries and returns at the first entry whose Type matches. Duplicate entries make
    /// no difference to the result.
    /// </summary>
    private bool HasModifier(PlayerUpgradeModifierType type)
    {
        if (modifiers == null)
        {
            return false;
        }

        foreach (PlayerUpgradeModifier modifier in modifiers)
        {
            if (modifier != null && modifier.Type == type)
            {
                return true;
            }
        }

        return false;
    }
}
