/*
 * Checks the game's rules against the live scene that GameTest provides through `session`,
 * `GameScene` and `Engine`. Each test sets private configuration with Engine.SetField, then calls
 * game methods directly or drives the UI with session.Execute("button …") and session.Wait, and
 * asserts on the state that results. Helpers build cards (Card, Mods, Default), set the upgrade
 * config (Configure, Weights), reroll offers, place stationary enemies with a chosen health, and
 * assemble spawn phases from private nested types of SpawnEnemies by reflection. Order matters:
 * offer tests let the scene run briefly before adding an upgrade point, and spawn tests wait until
 * gameplay has started before counting enemies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Mod = PlayerUpgradeModifierType;
using Object = UnityEngine.Object;
using Rarity = PlayerUpgradeRarity;

/// <summary>
/// The rules the jobs rest on: which cards may appear, how an offer is rolled, what a picked card
/// changes, the stat floors, the arena's clamps, spawn phases, bullet pierce, criticals and hit flashes.
/// </summary>
public class RuleTests : GameTest
{
    /// <summary>
    /// These accessors hold no cache: each read fetches the instance or component afresh, so a test
    /// always sees what the scene holds at that moment.
    /// </summary>
    private static PlayerUpgradeStats Stats => PlayerUpgradeStats.Instance;
    private static GameSettings Settings => GameSettings.Instance;
    private static PlayerUpgradeSystem Upgrades => GameScene.Player.GetComponent<PlayerUpgradeSystem>();
    private static SpawnEnemies Spawner => GameScene.Player.GetComponent<SpawnEnemies>();

    // ---- CanAppear ----

    [Theory]
    [InlineData("frost_wave", "frost_wave_level", true)]
    [InlineData("head_contact", "head_contact_level", true)]
    [InlineData("head_contact", "head_contact_slow", true)]
    [InlineData("mana_orbs", "mana_orbs_level", true)]
    [InlineData("area_projectile", "area_projectile_level", true)]
    [InlineData("lightning", "lightning_level", true)]
    [InlineData("dash_fire_trail", "rocket_dash_level", false)]
    [InlineData("dash_end_explosion", "rocket_dash_level", false)]
    [InlineData("dash_side_bursts", "rocket_dash_level", false)]
    [InlineData("dash_after_shield", "rocket_dash_level", false)]
    [InlineData("head_dash_rocket", "rocket_dash_level", false)]
    public void CanAppear_UnlockCardLeavesAndWeaponCardsWaitForIt(string unlockId, string weaponCardId, bool needsUnlock)
    {
        // Single throws if the built-in list has no card with this id or has more than one.
        PlayerUpgradeDefinition unlock = Default(unlockId);
        PlayerUpgradeDefinition weaponCard = Default(weaponCardId);
        // Before anything is unlocked, an unlock card is offered. A weapon card is offered only
        // when its row says it needs no unlock, as the rocket_dash_level rows do.
        Assert.True(Appears(unlock));
        Assert.Equal(!needsUnlock, Appears(weaponCard));
        // Without stats every requirement fails, but an unlock card is not withheld.
        Assert.True(unlock.CanAppear(null, new Dictionary<string, int>()));
        // With null stats the weapon card gives the same answer as with real ones, so a card
        // needing no unlock does not depend on stats being present.
        Assert.Equal(!needsUnlock, weaponCard.CanAppear(null, new Dictionary<string, int>()));

        // Applies the unlock by reflection. The first modifier's enum name is called as a
        // parameterless method of PlayerUpgradeStats, so each unlock card's first modifier must
        // match such a method by name, or GetMethod returns null and Invoke throws.
        typeof(PlayerUpgradeStats).GetMethod(unlock.Modifiers[0].Type.ToString()).Invoke(Stats, null);

        // Once unlocked, the unlock card is withheld and the weapon card becomes offerable, in
        // every row.
        Assert.False(Appears(unlock));
        Assert.True(Appears(weaponCard));
    }

    [Fact]
    public void CanAppear_StackLimitsAttackModeAndMalformedCards()
    {
        // max_health is still offered after 9 picks but not after 10, while heal has no such limit
        // and is still offered after 1000.
        Assert.True(Appears(Default("max_health"), 9));
        Assert.False(Appears(Default("max_health"), 10));
        Assert.True(Appears(Default("heal"), 1000));
        // A card without an id is counted under its name.
        PlayerUpgradeDefinition unnamedId = new PlayerUpgradeDefinition(null, "Named", "", Rarity.Common,
            PlayerUpgradeCategory.General, 1, false, false, false, Mods((Mod.MaxHealthFlat, 1f)));
        // The applied count is keyed by "Named" here, not by the id, and one recorded pick under
        // that name is enough to withhold the card.
        Assert.False(unnamedId.CanAppear(Stats, new Dictionary<string, int> { ["Named"] = 1 }));

        // Both attack-mode cards are offered until a mode is chosen. Unlocking the fan withholds
        // both, while the basic attack's level card stays offered.
        Assert.True(Appears(Default("bullet_fan")));
        Assert.True(Appears(Default("bullet_burst")));
        Stats.UnlockBulletFan();
        Assert.False(Appears(Default("bullet_fan")));
        Assert.False(Appears(Default("bullet_burst")));
        Assert.True(Appears(Default("basic_level")));

        // A card that only tunes the basic attack is withheld unless it also carries the level
        // modifier, as Level shows against Bare; BareOrbs is withheld as well.
        Assert.False(Appears(Card("Bare", Rarity.Common, (Mod.BulletDamageFlat, 2f))));
        Assert.False(Appears(Card("BareOrbs", Rarity.Common, (Mod.BibleCountFlat, 1f))));
        Assert.True(Appears(Card("Level", Rarity.Common, (Mod.BulletDamageFlat, 2f), (Mod.UpgradeBasicAttackLevel, 1f))));
        // Malformed cards are withheld rather than offered: no modifiers, a null modifier list, or
        // a blank id with a real modifier.
        Assert.False(Appears(Card("Empty", Rarity.Common)));
        Assert.False(Appears(new PlayerUpgradeDefinition("null", "Null", "", Rarity.Common, PlayerUpgradeCategory.General, 0, false, false, false, null)));
        Assert.False(Appears(Card(" ", Rarity.Common, (Mod.MaxHealthFlat, 1f))));
    }

    // ---- the offer ----

    [Fact]
    public void Offer_HoldsOnlyAppearableDistinctCards_AndNoCardMeansNoScreen()
    {
        // Lets the scene run for 0.05 seconds before the first upgrade point is added.
        session.Wait(0.05f);
        // Five choices per level: adding a point opens the screen and sets Time.timeScale to 0.
        // The five offered ids are distinct, and each one passes CanAppear on its own.
        Configure(("choicesPerLevel", 5));
        Upgrades.AddUpgradePoint();
        Assert.True(Upgrades.IsScreenOpen);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(5, Upgrades.CurrentChoices.Select(c => c.Id).Distinct().Count());
        Assert.All(Upgrades.CurrentChoices, c => Assert.True(Appears(c)));

        PlayerUpgradeDefinition alpha = Card("Alpha", Rarity.Common, (Mod.MaxHealthFlat, 5f));
        // The first true flag together with the FrostWave category is expected to keep this card
        // out of the offer.
        PlayerUpgradeDefinition locked = new PlayerUpgradeDefinition("locked", "Locked", "", Rarity.Common,
            PlayerUpgradeCategory.FrostWave, 0, true, false, false, Mods((Mod.MaxHealthFlat, 1f)));
        List<PlayerUpgradeDefinition> unofferable = new List<PlayerUpgradeDefinition>
        {
            locked, Card("Bare", Rarity.Common, (Mod.BulletSpeedMultiplier, 2f)), Card("Empty", Rarity.Common)
        };
        // The pool mixes three unofferable cards with alpha and two cards that share the id
        // "beta".
        List<PlayerUpgradeDefinition> pool = new List<PlayerUpgradeDefinition>(unofferable)
        {
            alpha,
            new PlayerUpgradeDefinition("beta", "Beta1", "", Rarity.Rare, PlayerUpgradeCategory.General, 0, false, false, false, Mods((Mod.HealFlat, 1f))),
            new PlayerUpgradeDefinition("beta", "Beta2", "", Rarity.Rare, PlayerUpgradeCategory.General, 0, false, false, false, Mods((Mod.HealFlat, 2f)))
        };
        Configure(("upgradePool", pool));
        Reroll();
        // Even with five choices per level, only two cards are offered: alpha and one of the
        // betas. Duplicate ids collapse into one slot, and the offer shrinks instead of padding
        // itself with unofferable cards.
        Assert.Equal(2, Upgrades.CurrentChoices.Count);
        Assert.Contains(alpha, Upgrades.CurrentChoices);
        Assert.Single(Upgrades.CurrentChoices, c => c.Id == "beta");

        // Alpha is still on screen from the last offer, so pressing it spends the point even
        // though the new pool has nothing offerable. These tests treat an empty reply from
        // session.Execute as a successful press.
        Configure(("upgradePool", unofferable));
        Assert.Equal("", session.Execute("button Alpha"));
        session.Wait(0.5f);
        Assert.False(Upgrades.IsScreenOpen);
        // With nothing offerable, new points neither open the screen nor stay pending, and time
        // runs at normal speed again.
        Upgrades.AddUpgradePoint();
        Upgrades.AddUpgradePoint();
        Assert.False(Upgrades.IsScreenOpen);
        Assert.Equal(0, Upgrades.PendingUpgradePoints);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void Offer_CardShowsItsIconAndMaterialOnlyWhenSet()
    {
        session.Wait(0.05f);
        PlayerUpgradeDefinition plain = Card("Plain", Rarity.Common, (Mod.MaxHealthFlat, 5f));
        PlayerUpgradeDefinition drawn = Card("Drawn", Rarity.Common, (Mod.MaxHealthFlat, 5f));
        // A blank 4×4 texture is enough, because the assertions compare only the sprite and
        // material references.
        Sprite icon = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
        Material material = new Material(Shader.Find("Sprites/Default"));
        Engine.SetField(drawn, "icon", icon);
        Engine.SetField(drawn, "cardMaterial", material);
        Configure(("upgradePool", new List<PlayerUpgradeDefinition> { plain, drawn }));
        Upgrades.AddUpgradePoint();

        // GameObject.Find by display name relies on each offered card's UI object being named
        // after the card.
        UnityEngine.UI.Image[] drawnImages = GameObject.Find("Drawn").GetComponentsInChildren<UnityEngine.UI.Image>();
        Assert.Contains(drawnImages, image => image.sprite == icon);
        Assert.Contains(drawnImages, image => image.material == material);
        // A card with no icon or material set leaves every Image under it with a null sprite and a
        // null material.
        Assert.DoesNotContain(GameObject.Find("Plain").GetComponentsInChildren<UnityEngine.UI.Image>(),
            image => image.sprite != null || image.material != null);
    }

    [Fact]
    public void Offer_RarityFollowsWeightsAndLevelAndRerollBonuses()
    {
        session.Wait(0.05f);
        Configure(("choicesPerLevel", 3));
        // Weights zeroes every weight except common 1, with 1000 added to rare per reroll. The
        // first offer, with no rerolls yet, is all common.
        Weights(common: 1f, perReroll: 1000f);
        Upgrades.AddUpgradePoint();
        AssertOffer(Rarity.Common);

        // After one reroll, rare carries the 1000 bonus against common's 1, so all three cards are
        // expected to be rare.
        Reroll();
        AssertOffer(Rarity.Rare);

        // An epic share moves the reroll bonus into epic, so the offer turns all epic.
        Weights(common: 1f, perReroll: 1000f, epicShare: 1000f);
        Reroll();
        AssertOffer(Rarity.Epic);

        Weights(common: 1f, perReroll: 1000f, legendaryShare: 1000f);
        Reroll();
        // For legendary the test only requires at least one legendary card among the three.
        Assert.Contains(Upgrades.CurrentChoices, c => c.Rarity == Rarity.Legendary);

        // The per-level bonus alone lifts rare the same way, with the per-reroll bonus now set to
        // zero.
        Weights(common: 1f, perLevel: 1000f);
        Reroll();
        AssertOffer(Rarity.Rare);
    }

    [Fact]
    public void Offer_CardsFollowDropChance_AndZeroWeightsFallBackToAnEvenPick()
    {
        session.Wait(0.05f);
        PlayerUpgradeDefinition never = Card("Never", Rarity.Common, (Mod.MaxHealthFlat, 1f));
        PlayerUpgradeDefinition rareA = Card("RareA", Rarity.Rare, (Mod.MaxHealthFlat, 1f));
        PlayerUpgradeDefinition rareB = Card("RareB", Rarity.Rare, (Mod.MaxHealthFlat, 1f));
        // A drop chance of zero should keep a card out, unless every card of its rarity has zero.
        foreach (PlayerUpgradeDefinition card in new[] { never, rareA, rareB })
            Engine.SetField(card, "dropChancePercent", 0f);
        Configure(("choicesPerLevel", 1), ("upgradePool", new List<PlayerUpgradeDefinition>
        {
            Card("Often", Rarity.Common, (Mod.MaxHealthFlat, 1f)), never, rareA, rareB
        }));
        Weights(common: 1f, rare: 1f);
        Upgrades.AddUpgradePoint();
        // Thirty single-card rolls. Never, a common with zero drop chance beside Often, never
        // shows up, while RareA and RareB do even though both are zero. When a whole rarity's drop
        // chances are zero, the pick within it falls back to even odds.
        List<string> seen = RollNames(30);
        Assert.DoesNotContain("Never", seen);
        Assert.Contains("Often", seen);
        Assert.Contains("RareA", seen);
        Assert.Contains("RareB", seen);

        // With every rarity weight at zero, the rarity pick also falls back to even odds, so both
        // a common and a rare appear. Like the rolls above, this check rests on chance over thirty
        // tries.
        Weights();
        seen = RollNames(30);
        Assert.Contains("Often", seen);
        Assert.Contains(seen, name => name.StartsWith("Rare"));
    }

    // ---- picking a card ----

    [Fact]
    public void PickedCards_ApplyEveryModifierGroup()
    {
        // Eight cards, one for each modifier group. Flat values are mostly +3 or +2, multipliers
        // are ×2, and cooldown-like multipliers are ×0.5, so the expected results below are easy
        // to trace.
        PlayerUpgradeDefinition[] cards =
        {
            Card("GroupGeneral", Rarity.Common, (Mod.MaxHealthFlat, 20f), (Mod.HealFlat, 30f), (Mod.HealthRegenFlat, 0.5f),
                (Mod.HeadSpeedMultiplier, 2f), (Mod.HeadDashSpeedMultiplier, 2f), (Mod.HeadDashCooldownMultiplier, 0.5f),
                (Mod.BindCooldownMultiplier, 0.5f), (Mod.BindMaxDistanceMultiplier, 2f), (Mod.CarryMoveSpeedMultiplier, 2f),
                (Mod.BodyRotationMaxSpeedMultiplier, 2f), (Mod.XPGainMultiplier, 2f), (Mod.CriticalChanceMultiplier, 2f),
                (Mod.CriticalDamageMultiplier, 2f)),
            Card("GroupBasic", Rarity.Common, (Mod.UpgradeBasicAttackLevel, 1f), (Mod.BulletDamageFlat, 2.6f),
                (Mod.BulletDamageMultiplier, 2f), (Mod.BulletSpeedMultiplier, 2f), (Mod.BulletLifetimeMultiplier, 2f),
                (Mod.ShootCooldownMultiplier, 0.5f), (Mod.RecoilMultiplier, 0.5f), (Mod.BulletPierceFlat, 2f), (Mod.UnlockBulletBurst, 1f)),
            Card("GroupRocket", Rarity.Common, (Mod.UpgradeRocketDashLevel, 1f), (Mod.RocketDashTimeMultiplier, 2f),
                (Mod.RocketDashDamageFlat, 5f), (Mod.RocketDashDamageMultiplier, 2f), (Mod.RocketDashDamageRadiusMultiplier, 2f),
                (Mod.UnlockRocketDashFireTrail, 1f), (Mod.UnlockRocketDashEndExplosion, 1f), (Mod.UnlockRocketDashSideBursts, 1f),
                (Mod.UnlockRocketDashAfterShield, 1f), (Mod.UnlockHeadDashRocketDashUpgrades, 1f)),
            Card("GroupFrost", Rarity.Common, (Mod.UnlockFrostWave, 1f), (Mod.FrostWaveDamageFlat, 3f), (Mod.FrostWaveDamageMultiplier, 2f),
                (Mod.FrostWaveRadiusMultiplier, 2f), (Mod.FrostWaveSpeedMultiplier, 2f), (Mod.FrostWaveCooldownMultiplier, 0.5f),
                (Mod.FrostWaveSlowMultiplier, 0.5f), (Mod.FrostWaveSlowDurationMultiplier, 2f)),
            Card("GroupHead", Rarity.Common, (Mod.UnlockHeadContactDamage, 1f), (Mod.HeadContactDamageFlat, 3f),
                (Mod.HeadContactDamageMultiplier, 2f), (Mod.HeadContactCooldownMultiplier, 0.5f), (Mod.HeadContactKnockbackMultiplier, 2f),
                (Mod.EnableHeadContactSlow, 1f), (Mod.HeadContactSlowMultiplier, 0.5f), (Mod.HeadContactSlowDurationMultiplier, 2f)),
            Card("GroupOrbs", Rarity.Common, (Mod.UnlockBible, 1f), (Mod.BibleCountFlat, 2f), (Mod.BibleDamageFlat, 3f),
                (Mod.BibleDamageMultiplier, 2f), (Mod.BibleRadiusMultiplier, 2f), (Mod.BibleRotationSpeedMultiplier, 2f),
                (Mod.BibleActiveTimeMultiplier, 2f), (Mod.BibleCooldownMultiplier, 0.5f), (Mod.BibleHitCooldownMultiplier, 0.5f)),
            Card("GroupArea", Rarity.Common, (Mod.UnlockAreaProjectile, 1f), (Mod.AreaProjectileDamageFlat, 3f),
                (Mod.AreaProjectileDamageMultiplier, 2f), (Mod.AreaProjectileRadiusMultiplier, 2f), (Mod.AreaProjectileCooldownMultiplier, 0.5f),
                (Mod.AreaProjectileSpeedMultiplier, 2f), (Mod.AreaProjectileRangeMultiplier, 2f)),
            Card("GroupLightning", Rarity.Common, (Mod.UnlockLightning, 1f), (Mod.LightningDamageFlat, 3f), (Mod.LightningDamageMultiplier, 2f),
                (Mod.LightningTargetCountFlat, 2f), (Mod.LightningRangeMultiplier, 2f), (Mod.LightningChainRangeMultiplier, 2f),
                (Mod.LightningCooldownMultiplier, 0.5f))
        };
        session.Wait(0.05f);
        // Eight choices per level, so all eight cards can be on screen and picked by name.
        Configure(("choicesPerLevel", 8), ("upgradePool", cards.ToList()));
        GameSettings gs = Settings;
        // Captures the base values of settings the multipliers scale directly, for comparison once
        // every card is picked.
        float[] before = { gs.HeadSpeed, gs.RocketDashSpeed, gs.RocketDashCooldown, gs.BindCooldown, gs.BindMaxDistance,
            gs.CarryMoveSpeed, gs.BodyRotationMaxSpeed, gs.RocketDashTime, gs.RocketDashDamageRadius };
        // TakeDamage returns an enumerator; a single MoveNext runs it to its first yield, which
        // already applies the 50 damage, taking health from 100 to 50.
        gs.TakeDamage(50).MoveNext();
        Assert.Equal(50, gs.CurrentHealth);

        // Queues eight points before any pick.
        foreach (PlayerUpgradeDefinition card in cards)
            Upgrades.AddUpgradePoint();
        foreach (PlayerUpgradeDefinition card in cards)
        {
            // Picks each card by display name, waiting 0.4 seconds after each press so the next
            // offer can appear.
            Assert.Equal("", session.Execute("button " + card.DisplayName));
            session.Wait(0.4f);
        }

        Assert.False(Upgrades.IsScreenOpen);
        Assert.Equal(8, Upgrades.SpentUpgradePoints);
        Assert.Equal(1, Upgrades.GetAppliedCount("GroupOrbs"));
        PlayerUpgradeStats s = Stats;

        // The expected 100 equals the 50 left after the damage, plus the card's 20 and 30.
        Assert.Equal((120, 100), (gs.MaxHealth, gs.CurrentHealth));
        Assert.Equal(0.5f, s.HealthRegenPerSecond, 4);
        // Undoes each expected factor (halve what ×2 raised, double what ×0.5 cut), so the result
        // must equal `before`. Multiplying and dividing by 2 is exact in floats, so exact equality
        // holds. By position, the head dash multipliers act on the RocketDash speed and cooldown
        // fields.
        float[] after = { gs.HeadSpeed / 2f, gs.RocketDashSpeed / 2f, gs.RocketDashCooldown * 2f, gs.BindCooldown * 2f,
            gs.BindMaxDistance / 2f, gs.CarryMoveSpeed / 2f, gs.BodyRotationMaxSpeed / 2f, gs.RocketDashTime / 2f, gs.RocketDashDamageRadius / 2f };
        Assert.Equal(before, after);
        Assert.Equal((2f, 2f, 2f), (s.XPGainMultiplier, s.CriticalChanceMultiplier, s.CriticalDamageMultiplier));

        // Bullet damage is (10 + 2.6) × 2 = 25.2, expected as 26. Speed, lifetime, cooldown and
        // recoil are the base times the card's factor, and pierce is the flat 2.
        Assert.Equal((26, 20f, 2f, 0.5f, 0.5f, 2), (s.GetBulletDamage(10), s.GetBulletSpeed(10f), s.GetBulletLifetime(1f),
            s.GetShootCooldown(1f), s.GetRecoil(1f), s.GetBulletPierceCount()));
        Assert.Equal(BasicAttackMode.Burst, s.BasicAttackMode);

        // Rocket dash damage is (10 + 5) × 2 = 30.
        Assert.Equal(30, s.GetRocketDashDamage(10));
        Assert.True(s.RocketDashFireTrailUnlocked && s.RocketDashEndExplosionUnlocked && s.RocketDashSideBurstsUnlocked
            && s.RocketDashAfterShieldUnlocked && s.HeadDashRocketDashUpgradesUnlocked);

        Assert.True(s.FrostWaveUnlocked);
        // Frost wave damage is (10 + 3) × 2 = 26; the same sum gives 26 for head contact, orbs,
        // area and lightning below.
        Assert.Equal((26, 2f, 2f, 0.5f, 0.5f, 2f), (s.GetFrostWaveDamage(10), s.GetFrostWaveRadius(1f), s.GetFrostWaveSpeed(1f),
            s.GetFrostWaveCooldown(1f), s.GetFrostWaveSlowMultiplier(1f), s.GetFrostWaveSlowDuration(1f)));

        Assert.True(s.HeadContactDamageUnlocked && s.HeadContactSlowsEnemies);
        Assert.Equal((26, 0.5f, 2f, 2f), (s.GetHeadContactDamage(10), s.GetHeadContactCooldown(1f), s.GetHeadContactKnockback(1f),
            s.HeadContactSlowDuration));
        // 0.325 is the starting slow halved by the card's 0.5, which puts the start at 0.65.
        Assert.Equal(0.325f, s.HeadContactSlowMultiplier, 4);

        // The orb ability never polls the stats, so only the pick itself can have woken it.
        Assert.True(s.BibleUnlocked && GameScene.Body.GetComponent<BibleOrbitAbility>().IsUnlocked);
        // Orb count is 1 + 2 = 3; lightning targets below are likewise 1 + 2 = 3.
        Assert.Equal((3, 26, 2f, 2f, 2f, 0.5f, 0.5f), (s.GetBibleCount(1), s.GetBibleDamage(10), s.GetBibleRadius(1f),
            s.GetBibleRotationSpeed(1f), s.GetBibleActiveTime(1f), s.GetBibleCooldown(1f), s.GetBibleHitCooldown(1f)));

        Assert.True(s.AreaProjectileUnlocked);
        Assert.Equal((26, 2f, 0.5f, 2f, 2f), (s.GetAreaProjectileDamage(10), s.GetAreaProjectileRadius(1f),
            s.GetAreaProjectileCooldown(1f), s.GetAreaProjectileSpeed(1f), s.GetAreaProjectileRange(1f)));

        Assert.True(s.LightningUnlocked);
        Assert.Equal((26, 3, 2f, 2f, 0.5f), (s.GetLightningDamage(10), s.GetLightningTargetCount(1), s.GetLightningRange(1f),
            s.GetLightningChainRange(1f), s.GetLightningCooldown(1f)));
    }

    // ---- stat floors ----

    [Theory]
    [InlineData("ShootCooldown", 0.02f)]
    [InlineData("BulletLifetime", 0.05f)]
    [InlineData("FrostWaveCooldown", 0.05f)]
    [InlineData("HeadContactCooldown", 0.02f)]
    [InlineData("BibleActiveTime", 0.05f)]
    [InlineData("BibleCooldown", 0.05f)]
    [InlineData("BibleHitCooldown", 0.02f)]
    [InlineData("AreaProjectileCooldown", 0.05f)]
    [InlineData("LightningCooldown", 0.05f)]
    public void Stats_MultipliersFloorAtOneHundredthAndTimesAtTheirMinimum(string stat, float floor)
    {
        // A multiplier of -2 must be floored at 0.01 rather than going negative. Get(1) then
        // returns the stat's minimum time, which is above 0.01, while Get(100) gives 100 × 0.01 =
        // 1.
        typeof(PlayerUpgradeStats).GetMethod("Multiply" + stat).Invoke(Stats, new object[] { -2f });
        MethodInfo get = typeof(PlayerUpgradeStats).GetMethod("Get" + stat);
        Assert.Equal(floor, (float)get.Invoke(Stats, new object[] { 1f }), 5);
        Assert.Equal(1f, (float)get.Invoke(Stats, new object[] { 100f }), 4);
    }

    [Fact]
    public void Stats_CountsDamageSlowsAndModesKeepTheirBounds()
    {
        PlayerUpgradeStats s = Stats;
        // A zero multiplier is floored at 0.01 as well, so 100 × 0.01 = 1.
        s.MultiplyBulletSpeed(0f);
        Assert.Equal(1f, s.GetBulletSpeed(100f), 4);

        // Counts never go below their floors: at least 1 orb, and at least 0 lightning targets and
        // pierces.
        s.AddBibleCount(-10);
        s.AddLightningTargetCount(-10);
        s.AddBulletPierce(-3);
        Assert.Equal((1, 0, 0), (s.GetBibleCount(1), s.GetLightningTargetCount(3), s.GetBulletPierceCount()));

        // Damage is (10 + 2) × 1.5 = 18. Scaling that by 0.65 gives 11.7, expected as 12, and a
        // negative factor gives 0.
        s.AddBulletDamage(2);
        s.MultiplyBulletDamage(1.5f);
        Assert.Equal((18, 12, 0), (s.GetBulletDamage(10), s.GetBulletDamage(10, 0.65f), s.GetBulletDamage(10, -1f)));
        // A large negative flat bonus stops damage at 0, not below.
        s.AddBulletDamage(-40);
        s.AddFrostWaveDamage(-40);
        Assert.Equal((0, 0), (s.GetBulletDamage(10), s.GetFrostWaveDamage(10)));

        // The stored frost slow stays within 0.05..5 and the final one within 0.05..1.
        for (int i = 0; i < 3; i++)
            s.MultiplyFrostWaveSlow(10f);
        // Three ×10 steps would give 1000, but the stored value is capped at 5, so 0.1 × 5 = 0.5.
        // For a base of 0.5, 2.5 is capped at 1. After ×0 the stored value becomes 0.05, and 0.5 ×
        // 0.05 = 0.025 is raised to 0.05.
        Assert.Equal(0.5f, s.GetFrostWaveSlowMultiplier(0.1f), 4);
        Assert.Equal(1f, s.GetFrostWaveSlowMultiplier(0.5f), 4);
        s.MultiplyFrostWaveSlow(0f);
        Assert.Equal(0.05f, s.GetFrostWaveSlowMultiplier(0.5f), 4);

        // Head contact slow is capped at 1, and halving it from there gives 0.5.
        s.MultiplyHeadContactSlow(10f);
        Assert.Equal(1f, s.HeadContactSlowMultiplier, 4);
        s.MultiplyHeadContactSlow(0.5f);
        Assert.Equal(0.5f, s.HeadContactSlowMultiplier, 4);

        // Regen starts at 0 here. Negative additions are ignored rather than subtracted: the first
        // -1 leaves 0, +0.5 gives 0.5, and the second -1 leaves 0.5.
        s.AddHealthRegenPerSecond(-1f);
        s.AddHealthRegenPerSecond(0.5f);
        s.AddHealthRegenPerSecond(-1f);
        Assert.Equal(0.5f, s.HealthRegenPerSecond, 4);

        // The first mode unlocked stays: Burst remains after the fan is also unlocked.
        s.UnlockBulletBurst();
        s.UnlockBulletFan();
        Assert.Equal(BasicAttackMode.Burst, s.BasicAttackMode);
    }

    // ---- arena ----

    [Fact]
    public void Arena_ClampsThePlayerAndSlidesEnemiesAlongWalls()
    {
        DragonArenaBounds b = DragonArenaBounds.Instance;
        Assert.Same(GameScene.Player.GetComponent<DragonArenaBounds>(), b);
        // The player is clamped to the ±30 by ±20 arena per axis. (45, 25) lands on the corner
        // (30, 20), and a move past the left edge keeps its new y and only pins x.
        Assert.Equal(new Vector2(30f, 20f), b.ClampPlayerMovement(Vector2.zero, new Vector2(45f, 25f)));
        Assert.Equal(new Vector2(-30f, 7f), b.ClampPlayerMovement(new Vector2(-30f, 5f), new Vector2(-31f, 7f)));
        Assert.Equal(new Vector2(3f, -4f), b.ClampPlayerMovement(Vector2.zero, new Vector2(3f, -4f)));

        // The forbidden square covers x 0..4 and y 0..4.
        Engine.SetField(b, "forbiddenAreas", new[] { new Rect(0f, 0f, 4f, 4f) });
        Assert.Equal(new Vector2(-4f, -4f), b.ClampEnemyMovement(new Vector2(-5f, -5f), new Vector2(-4f, -4f)));
        // Blocked moves slide along the wall. From (-1, 5) toward (1, 3) the x step is kept and
        // the y step into the square is dropped; from (-1, 1) toward (1, 2) the y step is kept
        // instead.
        Assert.Equal(new Vector2(1f, 5f), b.ClampEnemyMovement(new Vector2(-1f, 5f), new Vector2(1f, 3f)));
        Assert.Equal(new Vector2(-1f, 2f), b.ClampEnemyMovement(new Vector2(-1f, 1f), new Vector2(1f, 2f)));
        // Unlike the player, an enemy moving out past the arena edge is not clamped to the edge;
        // it stays where it was.
        Assert.Equal(new Vector2(29f, 19f), b.ClampEnemyMovement(new Vector2(29f, 19f), new Vector2(31f, 21f)));
        // One that already stands on forbidden ground walks freely, so it can get out.
        Assert.Equal(new Vector2(2f, 2f), b.ClampEnemyMovement(new Vector2(1f, 1f), new Vector2(2f, 2f)));

        // A chasing enemy stops at the wall between it and the dragon, and one pushed in is put back.
        Engine.SetField(b, "forbiddenAreas", new[] { new Rect(-5f, -1f, 1f, 2f), new Rect(6f, 6f, 4f, 4f) });
        // The chaser walks toward the dragon, and a 1×2 wall at x -5..-4 stands between them. The
        // pushed enemy stands still until it is set inside the 6..10 square.
        GameObject chaser = Object.Instantiate(GameScene.MeleeEnemyPrefab, new Vector3(-8f, 0f, 0f), Quaternion.identity);
        GameObject pushed = Enemy(new Vector3(5f, 8f, 0f), 20);
        session.Wait(0.1f);
        pushed.transform.position = new Vector3(7f, 8f, 0f);
        session.Wait(2f);
        // The chaser is expected to stop just left of the wall, within half a unit, and the pushed
        // enemy to return to its last position outside.
        Assert.InRange(chaser.transform.position.x, -5.5f, -5.001f);
        Assert.Equal(new Vector2(5f, 8f), (Vector2)pushed.transform.position);
    }

    [Fact]
    public void Arena_SpawnsOnlyOnAllowedGroundAndTellsWhatTheCameraSees()
    {
        DragonArenaBounds b = DragonArenaBounds.Instance;
        // By default, spawns are allowed inside the arena and refused outside it, as at x = 31.
        Assert.True(b.IsSpawnAllowed(new Vector2(25f, 15f)));
        Assert.False(b.IsSpawnAllowed(new Vector2(31f, 0f)));

        // Path areas limit spawning to a band with y between -5 and 5, and the forbidden square
        // covers -2..2.
        Engine.SetField(b, "enemyPathAreas", new[] { new Rect(-40f, -5f, 80f, 10f) });
        Engine.SetField(b, "forbiddenAreas", new[] { new Rect(-2f, -2f, 4f, 4f) });
        Assert.True(b.IsSpawnAllowed(new Vector2(10f, 0f)));
        Assert.False(b.IsSpawnAllowed(new Vector2(10f, 8f)));
        Assert.False(b.IsSpawnAllowed(new Vector2(35f, 0f)));
        Assert.False(b.IsSpawnAllowed(new Vector2(0f, 0f)));
        // A point on the forbidden square's edge is refused too, so the edge counts as inside.
        Assert.False(b.IsSpawnAllowed(new Vector2(2f, 0f)));

        // Clamping keeps z. A point above the band drops to y = 5, and one past the arena comes
        // back to x = 30.
        Assert.Equal(new Vector3(10f, 5f, 3f), b.ClampSpawnPosition(new Vector3(10f, 8f, 3f)));
        Assert.Equal(new Vector3(30f, 0f, 0f), b.ClampSpawnPosition(new Vector3(35f, 0f, 0f)));
        // (0.5, 0) lies inside the square. The nearest side is x = 2, 1.5 away, against 2 to the
        // top or bottom and 2.5 to the left, so it is pushed out there with a 0.01 margin, to
        // 2.01.
        Vector3 pushedOut = b.ClampSpawnPosition(new Vector3(0.5f, 0f, 0f));
        Assert.Equal(2.01f, pushedOut.x, 4);
        Assert.Equal(0f, pushedOut.y, 4);
        // Fifty random spawn points must all pass the same check.
        for (int i = 0; i < 50; i++)
            Assert.True(b.IsSpawnAllowed(b.GetRandomSpawnPoint()));

        Camera camera = Camera.main;
        // A positive margin shrinks the area counted as visible and a negative one widens it: (11,
        // 0) is outside with 0 but inside with -1. A null camera sees nothing.
        Assert.True(b.IsInsideCamera(new Vector2(10f, 5.5f), camera, 0f));
        Assert.False(b.IsInsideCamera(new Vector2(10f, 0f), camera, 1f));
        Assert.False(b.IsInsideCamera(new Vector2(0f, 5.5f), camera, 1f));
        Assert.False(b.IsInsideCamera(new Vector2(11f, 0f), camera, 0f));
        Assert.True(b.IsInsideCamera(new Vector2(11f, 0f), camera, -1f));
        Assert.False(b.IsInsideCamera(Vector2.zero, null, 0f));

        // Without bounds in the scene a default arena takes their place.
        Object.Destroy(b);
        // Destroy takes effect only at the end of the frame, so the wait is needed before asking
        // for the instance again.
        session.Wait(0.02f);
        DragonArenaBounds fresh = DragonArenaBounds.Instance;
        // Instance creates a new object when none is left, and the new one allows the origin.
        Assert.NotSame(b, fresh);
        Assert.True(fresh.IsSpawnAllowed(Vector2.zero));
    }

    // ---- spawning ----

    [Fact]
    public void Spawn_UsesTheLatestStartedPhase_LastOfEqualStarts()
    {
        GameObject melee = GameScene.MeleeEnemyPrefab, mage = GameScene.MagePrefab;
        // Phases: from 0 s no spawning with a cap of 5; two phases both start at 1 s, one of melee
        // capped at 1 and one of mages capped at 2; one more starts at 1000 s.
        SetSpawner(0f, 0, 0f, Phase(0f, 0f, 5, melee), Phase(1f, 60f, 1, melee), Phase(1f, 60f, 2, mage), Phase(1000f, 60f, 9, melee));
        StartRun();
        session.Wait(0.8f);
        // At 0.8 s only the zero-rate phase is running, so nothing has spawned.
        Assert.Empty(Object.FindObjectsOfType<EnemyHealth>());
        session.Wait(0.5f);
        // By 1.3 s, of the two phases starting at 1 s, the one listed last is used. It fills its
        // cap of two mages, no melee enemy appears, and the 1000 s phase has not started.
        Assert.Equal(2, Object.FindObjectsOfType<MageEnemy>().Length);
        Assert.Empty(Object.FindObjectsOfType<enemyAI>());
        Assert.Equal(2, Spawner.nowTheEnemies);
    }

    /// <summary>
    /// Growth values are per minute, so 60 adds one a second. Row one grows the spawn rate, row two
    /// grows a starting cap of 0, and row three grows health. Health is capped by the 2.5
    /// multiplier set below, so an enemy of base 20 ends at 50.
    /// </summary>
    [Theory]
    [InlineData(1f, 100, 60f, 0, 0f, 2.2f, 4, 20)]
    [InlineData(60f, 0, 0f, 60, 0f, 2.5f, 2, 20)]
    [InlineData(0.5f, 100, 0f, 0, 60f, 2.5f, 1, 50)]
    public void Spawn_RateCapAndHealthGrowPerMinute(float rate, int cap, float rateGrowth, int capGrowth, float healthGrowth,
        float seconds, int expectedCount, int expectedHealth)
    {
        SetSpawner(rateGrowth, capGrowth, healthGrowth, Phase(0f, rate, cap, GameScene.MeleeEnemyPrefab));
        Engine.SetField(Spawner, "maxEnemyHealthMultiplier", 2.5f);
        StartRun();
        session.Wait(seconds);

        // Every spawned enemy must stand where spawning is allowed.
        EnemyHealth[] enemies = Object.FindObjectsOfType<EnemyHealth>();
        Assert.Equal(expectedCount, enemies.Length);
        Assert.All(enemies, e => Assert.True(DragonArenaBounds.Instance.IsSpawnAllowed(e.transform.position)));
        int kills = Settings.KillCount;
        // Dealing health − 1 damage must not kill, and 1 more must, which pins the exact health.
        enemies[0].TakeDamage(expectedHealth - 1);
        Assert.Equal(kills, Settings.KillCount);
        enemies[0].TakeDamage(1);
        Assert.Equal(kills + 1, Settings.KillCount);
    }

    // ---- bullets and criticals ----

    [Fact]
    public void Bullet_PiercesItsCountHittingEachEnemyOnceThenEnds()
    {
        // The spawner is off so only the placed enemies exist, and crits are off so each hit does
        // fixed damage.
        Spawner.enabled = false;
        Engine.SetField(Settings, "criticalChance", 0f);
        Stats.AddBulletPierce(1);
        // The first enemy has 15 health and an extra child collider; the others have 10.
        GameObject first = Enemy(new Vector3(4f, -8f, 0f), 15);
        GameObject part = new GameObject("Second Collider");
        part.transform.SetParent(first.transform, false);
        part.AddComponent<CircleCollider2D>().radius = 0.45f;
        GameObject second = Enemy(new Vector3(6f, -8f, 0f), 10);
        GameObject third = Enemy(new Vector3(8f, -8f, 0f), 10);

        GameObject bullet = Object.Instantiate(GameScene.BulletPrefab, new Vector3(2f, -8f, 0f), Quaternion.identity);
        bullet.GetComponent<Bullet>().SetDirection(Vector2.right);
        session.Wait(1.5f);

        // After Destroy, a Unity object compares equal to null. With pierce 1 the bullet hits two
        // enemies and is then gone. The first survives, so its two colliders counted as one hit;
        // the second dies; the third is never reached.
        Assert.True(bullet == null);
        Assert.Equal(1, Settings.KillCount);
        Assert.True(first != null);
        Assert.True(second == null);
        Assert.True(third != null);
    }

    [Fact]
    public void Critical_RollFollowsChanceAndFactor_AndDefaultDamageNeverCrits()
    {
        GameSettings gs = Settings;
        // A zero chance never crits and leaves the damage at 10.
        Engine.SetField(gs, "criticalChance", 0f);
        for (int i = 0; i < 20; i++)
            Assert.Equal((false, 10), Roll(10));

        Engine.SetField(gs, "criticalChance", 1f);
        // A certain crit doubles 10 to 20. A ×1.5 critical-damage multiplier makes the factor 3,
        // so 30.
        Assert.Equal((true, 20), Roll(10));
        Stats.MultiplyCriticalDamage(1.5f);
        Assert.Equal((true, 30), Roll(10));
        Engine.SetField(gs, "criticalDamageFactor", 0.25f);
        // A factor of 0.25 × 1.5 would give 3.75, but the damage stays 10, so a critical is
        // expected never to lower damage.
        Assert.Equal((true, 10), Roll(10));

        Engine.SetField(gs, "criticalChance", 0.5f);
        // A chance of 0.5 doubled reaches 1, so every roll must crit.
        Stats.MultiplyCriticalChance(2f);
        for (int i = 0; i < 20; i++)
            Assert.True(Roll(10).Item1);

        // Each hit flashes the enemy: white, or the critical colour; then its own colour returns.
        Engine.SetField(gs, "criticalDamageFactor", 2f);
        SpriteRenderer survivor = Enemy(new Vector3(-6f, -8f, 0f), 20).GetComponent<SpriteRenderer>();
        survivor.color = Color.cyan;
        // Without a source the 15 damage does not crit, so the 20-health survivor lives and
        // flashes white.
        survivor.GetComponent<EnemyHealth>().TakeDamage(15);
        Assert.Equal(0, gs.KillCount);
        Assert.Equal(Color.white, survivor.color);
        SpriteRenderer killed = Enemy(new Vector3(6f, -8f, 0f), 20).GetComponent<SpriteRenderer>();
        // Bullet damage with a certain crit and factor 2 becomes 30, which kills the 20-health
        // enemy; it shows the critical flash colour.
        killed.GetComponent<EnemyHealth>().TakeDamage(15, EnemyDamageSource.Bullet);
        Assert.Equal(1, gs.KillCount);
        Assert.Equal(gs.CriticalDamageFlashColor, killed.color);
        // After 0.2 seconds the survivor's cyan has come back.
        session.Execute("wait 0.2");
        Assert.Equal(Color.cyan, survivor.color);
    }

    // ---- helpers ----

    private static (bool, int) Roll(int damage)
    {
        // RollPlayerCritical rewrites the damage through ref and reports whether it was a
        // critical; the tuple carries both.
        bool critical = Settings.RollPlayerCritical(ref damage);
        return (critical, damage);
    }

    private static PlayerUpgradeDefinition Default(string id)
    {
        // Builds the full default list on each call and takes the card with this id.
        return PlayerUpgradeSystem.CreateDefaultUpgradeDefinitions().Single(c => c.Id == id);
    }

    private static List<PlayerUpgradeModifier> Mods(params (Mod Type, float Value)[] modifiers)
    {
        return modifiers.Select(m => new PlayerUpgradeModifier(m.Type, m.Value)).ToList();
    }

    private static PlayerUpgradeDefinition Card(string name, Rarity rarity, params (Mod Type, float Value)[] modifiers)
    {
        // The name serves as both id and display name, so a test can find the card or press its
        // button by the same string.
        return new PlayerUpgradeDefinition(name, name, "", rarity, PlayerUpgradeCategory.General, 1, false, false, false, Mods(modifiers));
    }

    private static bool Appears(PlayerUpgradeDefinition card, int applied = 0)
    {
        // Records `applied` picks under the card's id, with "" for a null id, because a Dictionary
        // key cannot be null.
        return card.CanAppear(Stats, new Dictionary<string, int> { [card.Id ?? ""] = applied });
    }

    private static void Configure(params (string Field, object Value)[] fields)
    {
        // Sets private fields on the player's PlayerUpgradeSystemConfig component by name.
        PlayerUpgradeSystemConfig config = GameScene.Player.GetComponent<PlayerUpgradeSystemConfig>();
        foreach ((string Field, object Value) field in fields)
            Engine.SetField(config, field.Field, field.Value);
    }

    private static void Weights(float common = 0f, float rare = 0f, float perLevel = 0f, float perReroll = 0f,
        float epicShare = 0f, float legendaryShare = 0f)
    {
        // Every weight and bonus is set on each call, so anything not passed goes back to zero
        // instead of keeping an earlier value.
        Configure(("commonWeight", common), ("uncommonWeight", 0f), ("rareWeight", rare), ("epicWeight", 0f),
            ("legendaryWeight", 0f), ("rareWeightBonusPerLevel", perLevel), ("rareWeightBonusPerReroll", perReroll),
            ("epicBonusShare", epicShare), ("legendaryBonusShare", legendaryShare));
    }

    private void Reroll()
    {
        // Grants a reroll first so the button press is not refused for lack of one, then presses
        // the reroll button by its label.
        Upgrades.AddRerolls(1);
        Assert.Equal("", session.Execute("button Перебросить"));
    }

    private List<string> RollNames(int count)
    {
        List<string> names = new List<string>();
        for (int i = 0; i < count; i++)
        {
            Reroll();
            // Single throws unless exactly one card is offered, so this needs choicesPerLevel set
            // to 1.
            names.Add(Upgrades.CurrentChoices.Single().DisplayName);
        }

        return names;
    }

    private static void AssertOffer(Rarity rarity)
    {
        // Three matches the choicesPerLevel that the rarity test sets.
        Assert.Equal(3, Upgrades.CurrentChoices.Count);
        Assert.All(Upgrades.CurrentChoices, c => Assert.Equal(rarity, c.Rarity));
    }

    private static GameObject Enemy(Vector3 position, int health)
    {
        GameObject enemy = Object.Instantiate(GameScene.MeleeEnemyPrefab, position, Quaternion.identity);
        // Speed 0 keeps the enemy in place.
        enemy.GetComponent<enemyAI>().speed = 0f;
        // Health is scaled from the prefab's 20, so Enemy(p, 15) uses 15 / 20 = 0.75. Dividing by
        // 20f avoids integer division.
        enemy.GetComponent<EnemyHealth>().ApplyMaxHealthMultiplier(health / 20f);
        return enemy;
    }

    private void StartRun()
    {
        // Waits one frame at a time, up to 300 frames, and then fails if gameplay still has not
        // started.
        for (int i = 0; i < 300 && !GameSettings.HasGameplayStarted; i++)
            session.Wait(Session.FrameTime);
        Assert.True(GameSettings.HasGameplayStarted);
    }

    private static object Phase(float start, float rate, int cap, GameObject prefab)
    {
        // Builds a private SpawnPhase with a single enemy option of weight 1.
        object phase = Nested("SpawnPhase", ("startTime", start), ("monstersPerSecond", rate), ("maxAliveEnemies", cap));
        Type optionType = typeof(SpawnEnemies).GetNestedType("EnemySpawnOption", BindingFlags.NonPublic);
        // The enemies field needs a List of the private option type, which can only be built
        // through MakeGenericType.
        IList options = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(optionType));
        options.Add(Nested("EnemySpawnOption", ("prefab", prefab), ("weight", 1f)));
        Engine.SetField(phase, "enemies", options);
        return phase;
    }

    private static object Nested(string typeName, params (string Field, object Value)[] fields)
    {
        // Passing true lets Activator use a non-public parameterless constructor.
        object item = Activator.CreateInstance(typeof(SpawnEnemies).GetNestedType(typeName, BindingFlags.NonPublic), true);
        foreach ((string Field, object Value) field in fields)
            Engine.SetField(item, field.Field, field.Value);
        return item;
    }

    private static void SetSpawner(float rateGrowth, int capGrowth, float healthGrowth, params object[] phases)
    {
        // Sets the phases together with all three per-minute growth values, so a test's values
        // replace the scene's.
        Engine.SetField(Spawner, "phases", phases);
        Engine.SetField(Spawner, "spawnRateGrowthPerMinute", rateGrowth);
        Engine.SetField(Spawner, "maxAliveGrowthPerMinute", capGrowth);
        Engine.SetField(Spawner, "enemyHealthGrowthPerMinute", healthGrowth);
    }
}
