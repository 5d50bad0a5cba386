/*
 * Level-up points flow in through AddUpgradePoint, which counts them in pendingUpgradePoints and
 * opens the screen when none is up. OpenScreen rolls an offer with RollChoices, where the pool is
 * filtered by CanAppear against appliedCounts and then weighted by rarity. It then builds the UI
 * once through EnsureUI, sets Time.timeScale to 0, spawns one CardView per choice and starts the
 * reveal and the dialogue typing. A card click runs SelectCard, which applies every modifier to
 * PlayerUpgradeStats or GameSettings, plays SelectAndClose and ends in CloseScreen; that restores
 * time and opens the next offer while points remain. isScreenOpen and isSelecting gate every
 * click, and StartAnimation keeps at most one card animation running.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Category = PlayerUpgradeCategory;
using Mod = PlayerUpgradeModifierType;
using Rarity = PlayerUpgradeRarity;

/// <summary>
/// Turns level-up points into picked cards. Each point opens a paused card screen built in code;
/// points that arrive while a screen is open wait their turn, so no level-up is swallowed.
/// </summary>
public class PlayerUpgradeSystem : MonoBehaviour
{
    /// <summary>
    /// CreateCard indexes this by (int)definition.Rarity, so the entries follow the rarity enum's
    /// numeric order; a rarity value of 5 or more would fall outside the array.
    /// </summary>
    private static readonly string[] RarityNames = { "Обычная", "Необычная", "Редкая", "Эпическая", "Легендарная" };
    /// <summary>
    /// Parallel to RarityNames by the same index; it tints the rarity label and the card's glow.
    /// </summary>
    private static readonly Color[] RarityColors =
    {
        new Color(0.72f, 0.74f, 0.76f, 1f),
        new Color(0.36f, 0.82f, 0.42f, 1f),
        new Color(0.30f, 0.58f, 1f, 1f),
        new Color(0.72f, 0.38f, 0.98f, 1f),
        new Color(1f, 0.74f, 0.22f, 1f)
    };

    /// <summary>
    /// Applied only in EnsureUI when the canvas is first built, so changing it after the first
    /// screen has no effect.
    /// </summary>
    [SerializeField] private int sortingOrder = 2500;
    /// <summary>
    /// Its alpha is below 1, so the paused game stays faintly visible behind the offer.
    /// </summary>
    [SerializeField] private Color overlayColor = new Color(0.02f, 0.02f, 0.03f, 0.72f);
    [SerializeField] private Color cardColor = new Color(0.08f, 0.08f, 0.09f, 0.97f);
    [SerializeField] private Color rerollColor = new Color(0.14f, 0.18f, 0.20f, 1f);
    /// <summary>
    /// Drives the card rect, the glow (28 larger in each axis) and the label widths. It also sets
    /// the card stride in BuildCards; the label heights of 190, 130 and -200 are fixed and assume a
    /// card about 460 tall.
    /// </summary>
    [SerializeField] private Vector2 cardSize = new Vector2(340f, 460f);
    /// <summary>
    /// Gap between neighbouring cards; with the default size the stride is 340 + 40 = 380.
    /// </summary>
    [SerializeField] private float cardSpacing = 40f;

    /// <summary>
    /// Keyed by card Id and handed to CanAppear on every roll; nothing here clears it, so counts
    /// last as long as this component.
    /// </summary>
    private readonly Dictionary<string, int> appliedCounts = new Dictionary<string, int>();
    /// <summary>
    /// The current offer, filled by RollChoices and emptied in CloseScreen; BuildCards makes one
    /// view per entry in the same order.
    /// </summary>
    private readonly List<PlayerUpgradeDefinition> currentChoices = new List<PlayerUpgradeDefinition>();
    /// <summary>
    /// Views in the same order as currentChoices, which RevealCards relies on for its stagger
    /// index.
    /// </summary>
    private readonly List<CardView> cards = new List<CardView>();
    private PlayerUpgradeSystemConfig config;
    private PlayerUpgradeStats stats;
    /// <summary>
    /// Built only the first time the configured pool is null or empty, then reused for every later
    /// roll.
    /// </summary>
    private List<PlayerUpgradeDefinition> defaultPool;
    /// <summary>
    /// Grows by one per AddUpgradePoint, shrinks by one per pick, and is zeroed when a roll finds
    /// nothing to offer.
    /// </summary>
    private int pendingUpgradePoints;
    /// <summary>
    /// Total picks so far; OpenScreen passes this plus one, so the line for the first pick is
    /// looked up under 1.
    /// </summary>
    private int spentUpgradePoints;
    /// <summary>
    /// Floored at zero by AddRerolls and spent one per Reroll.
    /// </summary>
    private int rerollCount;
    /// <summary>
    /// Reset at each OpenScreen, so rerolls only raise the rare odds within the offer they were
    /// used in.
    /// </summary>
    private int rerollsUsedThisOffer;
    /// <summary>
    /// True from OpenScreen until CloseScreen; while it is set, new points only wait in
    /// pendingUpgradePoints.
    /// </summary>
    private bool isScreenOpen;
    /// <summary>
    /// Set from the moment a card is picked until the screen closes, blocking both a second pick
    /// and a reroll during the closing animation.
    /// </summary>
    private bool isSelecting;
    /// <summary>
    /// Never reset, so the panel pulse and spin continue from where the previous screen left off.
    /// </summary>
    private float vfxTime;

    /// <summary>
    /// Read once in EnsureUI; labels built later still use this value even if the settings font
    /// changes.
    /// </summary>
    private TMP_FontAsset defaultFont;
    /// <summary>
    /// Null until the first EnsureUI, and that null check is what makes the screen build only once.
    /// </summary>
    private GameObject screenRoot;
    private Transform cardsRoot;
    private Button rerollButton;
    private TMP_Text rerollLabel;
    private Image panelVfx;
    /// <summary>
    /// The scene's own bubble, found once in Start; bubbleObject below is the runtime one, used
    /// only when this one cannot show the line.
    /// </summary>
    private GameObject placedBubble;
    private GameObject bubbleObject;
    private TMP_Text bubbleLabel;
    /// <summary>
    /// Single slot for reveal and close animations; StartAnimation stops whatever is stored here
    /// before starting another.
    /// </summary>
    private Coroutine animationRoutine;
    /// <summary>
    /// Kept so CloseScreen can stop typing that is still in progress.
    /// </summary>
    private Coroutine typingRoutine;

    public bool IsScreenOpen => isScreenOpen;
    public int PendingUpgradePoints => pendingUpgradePoints;
    public int SpentUpgradePoints => spentUpgradePoints;
    public int RerollCount => rerollCount;
    /// <summary>
    /// Exposes the live list, which is empty whenever no screen is open.
    /// </summary>
    public IReadOnlyList<PlayerUpgradeDefinition> CurrentChoices => currentChoices;

    /// <summary>
    /// How often a card Id was picked; the same numbers CanAppear checks against maxStacks.
    /// </summary>
    public int GetAppliedCount(string id)
    {
        // An Id that was never picked reads as 0, which is what lets first-time cards pass the
        // maxStacks check.
        return appliedCounts.TryGetValue(id, out int count) ? count : 0;
    }

    private void Awake()
    {
        // The config holds every tuning value read here, so a system placed alone still works.
        config = GetComponent<PlayerUpgradeSystemConfig>();
        if (config == null)
        {
            // Added at runtime, so it carries the component's own starting values rather than
            // anything set in the inspector.
            config = gameObject.AddComponent<PlayerUpgradeSystemConfig>();
        }
    }

    private void Start()
    {
        // Read in Start: PlayerUpgradeStats sets Instance in its own Awake, whose order is not fixed.
        stats = PlayerUpgradeStats.Instance != null ? PlayerUpgradeStats.Instance : gameObject.AddComponent<PlayerUpgradeStats>();

        // The placed bubble is only the dragon's upgrade speech, so it stays hidden between
        // screens; it is cached because Find no longer sees it once inactive.
        if (config.UsePlacedBubbleObject && !string.IsNullOrEmpty(config.PlacedBubbleObjectName))
        {
            placedBubble = GameObject.Find(config.PlacedBubbleObjectName);
            if (placedBubble != null)
            {
                // Hidden right away so it shows only while an offer is up; ShowDialogue turns it
                // back on.
                placedBubble.SetActive(false);
            }
        }
    }

    private void Update()
    {
        // Nothing to animate when the screen is closed or the panel effect was not created.
        if (!isScreenOpen || panelVfx == null)
        {
            return;
        }

        // Unscaled, because the game is paused the whole time the panel is up.
        vfxTime += Time.unscaledDeltaTime;
        Color color = panelVfx.color;
        // Alpha swings between 0.08 and 0.28 around 0.18, at the same pulse speed as the card
        // glows.
        color.a = 0.18f + 0.1f * Mathf.Sin(vfxTime * config.CardGlowPulseSpeed);
        panelVfx.color = color;
        // 12 degrees per unscaled second, one full turn every 30 seconds.
        panelVfx.transform.rotation = Quaternion.Euler(0f, 0f, vfxTime * 12f);
    }

    /// <summary>
    /// Called by GameSettings once per level gained. The screen opens at once unless one is
    /// already up, in which case the point waits until that one closes.
    /// </summary>
    public void AddUpgradePoint()
    {
        // Counted before the check, so a point that arrives while a screen is up is not lost;
        // CloseScreen picks it up.
        pendingUpgradePoints++;
        if (!isScreenOpen)
        {
            // Also runs when an earlier roll came up empty, since that left isScreenOpen false;
            // each new point tries a fresh roll.
            OpenScreen();
        }
    }

    public void AddRerolls(int amount)
    {
        // A negative amount removes rerolls but never goes below zero, so 1 + (-3) gives 0.
        rerollCount = Mathf.Max(0, rerollCount + amount);
        // Does nothing until EnsureUI has built the button; OpenScreen refreshes it later.
        UpdateRerollButton();
    }

    private void OpenScreen()
    {
        // Cleared before rolling, so the first roll of a new offer gets only the level bonus.
        rerollsUsedThisOffer = 0;
        RollChoices();

        // Nothing can appear now, and only a picked card could change that, so the waiting points
        // are dropped instead of reopening an empty screen later.
        if (currentChoices.Count == 0)
        {
            pendingUpgradePoints = 0;
            return;
        }

        // Must run before anything below touches screenRoot, the reroll button or cardsRoot.
        EnsureUI();
        isScreenOpen = true;
        isSelecting = false;
        // Pauses gameplay; every animation of this screen uses unscaled time so it keeps running.
        Time.timeScale = 0f;
        screenRoot.SetActive(true);
        UpdateRerollButton();
        BuildCards();
        // Started after BuildCards because it reads the cards list it animates.
        StartAnimation(RevealCards(config.CardRevealDuration, config.CardRevealStagger, config.CardRevealYOffset));
        // After EnsureUI, because a runtime bubble is parented under screenRoot.
        ShowDialogue(PickDialogueLine(spentUpgradePoints + 1));
    }

    private void CloseScreen()
    {
        if (typingRoutine != null)
        {
            // Stops it before the bubble is hidden, so it does not keep writing into a label that
            // is off screen.
            StopCoroutine(typingRoutine);
            typingRoutine = null;
        }

        ClearCards();
        // Emptied so CurrentChoices reads as empty between offers.
        currentChoices.Clear();
        screenRoot.SetActive(false);
        if (placedBubble != null)
        {
            placedBubble.SetActive(false);
        }

        isScreenOpen = false;
        isSelecting = false;
        // Set back to 1 whatever the scale was before the screen opened.
        Time.timeScale = 1f;

        // Chains the next waiting point, so time goes from 1 back to 0 in the same frame when
        // points were queued.
        if (pendingUpgradePoints > 0)
        {
            OpenScreen();
        }
    }

    private void SelectCard(PlayerUpgradeDefinition card, CardView view)
    {
        // One pick per screen: later clicks during the closing animation are ignored.
        if (!isScreenOpen || isSelecting)
        {
            return;
        }

        // Set before applying the card, so the guard above holds from this click until
        // CloseScreen.
        isSelecting = true;
        GameAudioController.PlaySound(GameSoundId.UiClick);
        ApplyCard(card);
        // Floored so the count cannot go negative.
        pendingUpgradePoints = Mathf.Max(0, pendingUpgradePoints - 1);
        spentUpgradePoints++;
        // Replaces any reveal still running, so a quick pick cuts the reveal short.
        StartAnimation(SelectAndClose(view));
    }

    private void Reroll()
    {
        if (!isScreenOpen || isSelecting || rerollCount <= 0)
        {
            return;
        }

        GameAudioController.PlaySound(GameSoundId.UiClick);
        // Spent before rolling, so a reroll that finds nothing new still uses up the charge.
        rerollCount--;
        // Counted before rolling, so the reroll itself already gets the better rare odds.
        rerollsUsedThisOffer++;
        RollChoices();
        UpdateRerollButton();
        BuildCards();
        // No stagger and no rise, so the new cards only scale and fade in where they stand;
        // StartAnimation drops any reveal still running.
        StartAnimation(RevealCards(config.RerollAnimationDuration, 0f, 0f));
    }

    private void ApplyCard(PlayerUpgradeDefinition card)
    {
        foreach (PlayerUpgradeModifier modifier in card.Modifiers)
        {
            // Null entries in a card's list are skipped rather than stopping the rest.
            if (modifier != null)
            {
                ApplyModifier(modifier.Type, modifier.Value);
            }
        }

        // Keyed by Id, so two definitions sharing an Id also share one stack count.
        appliedCounts[card.Id] = GetAppliedCount(card.Id) + 1;
    }

    /// <summary>
    /// One case per modifier type. Flat values are rounded because the stats keep whole-number
    /// bonuses; unlocks also wake the ability component, since the orb ability never polls the
    /// stats and would otherwise never start.
    /// </summary>
    private void ApplyModifier(Mod type, float value)
    {
        // Flat cases use this rounded value and the rest use value; HealthRegenFlat keeps its 0.5
        // because it takes the raw float.
        int flat = Mathf.RoundToInt(value);
        // May be null; then the two health cases do nothing, while every other case goes through
        // stats.
        GameSettings settings = GameSettings.Instance;

        switch (type)
        {
            case Mod.MaxHealthFlat:
                // Health changes go to GameSettings, not the stats component, so without settings
                // they are lost rather than stored.
                if (settings != null)
                {
                    settings.AddMaxHealth(flat);
                }
                break;
            case Mod.HealFlat:
                if (settings != null)
                {
                    settings.Heal(flat);
                }
                break;
            case Mod.HealthRegenFlat: stats.AddHealthRegenPerSecond(value); break;
            case Mod.HeadSpeedMultiplier: stats.MultiplyHeadSpeed(value); break;
            case Mod.HeadDashSpeedMultiplier: stats.MultiplyHeadDashSpeed(value); break;
            case Mod.HeadDashCooldownMultiplier: stats.MultiplyHeadDashCooldown(value); break;
            case Mod.BindCooldownMultiplier: stats.MultiplyBindCooldown(value); break;
            case Mod.BindMaxDistanceMultiplier: stats.MultiplyBindMaxDistance(value); break;
            case Mod.CarryMoveSpeedMultiplier: stats.MultiplyCarryMoveSpeed(value); break;
            case Mod.BodyRotationMaxSpeedMultiplier: stats.MultiplyBodyRotationMaxSpeed(value); break;
            case Mod.XPGainMultiplier: stats.MultiplyXPGain(value); break;
            case Mod.CriticalChanceMultiplier: stats.MultiplyCriticalChance(value); break;
            case Mod.CriticalDamageMultiplier: stats.MultiplyCriticalDamage(value); break;
            case Mod.RocketDashTimeMultiplier: stats.MultiplyRocketDashTime(value); break;
            case Mod.RocketDashDamageFlat: stats.AddRocketDashDamage(flat); break;
            case Mod.RocketDashDamageMultiplier: stats.MultiplyRocketDashDamage(value); break;
            case Mod.RocketDashDamageRadiusMultiplier: stats.MultiplyRocketDashDamageRadius(value); break;
            case Mod.UnlockRocketDashFireTrail: stats.UnlockRocketDashFireTrail(); break;
            case Mod.UnlockRocketDashEndExplosion: stats.UnlockRocketDashEndExplosion(); break;
            case Mod.UnlockRocketDashSideBursts: stats.UnlockRocketDashSideBursts(); break;
            case Mod.UnlockRocketDashAfterShield: stats.UnlockRocketDashAfterShield(); break;
            case Mod.UnlockHeadDashRocketDashUpgrades: stats.UnlockHeadDashRocketDashUpgrades(); break;
            case Mod.BulletDamageFlat: stats.AddBulletDamage(flat); break;
            case Mod.BulletDamageMultiplier: stats.MultiplyBulletDamage(value); break;
            case Mod.BulletSpeedMultiplier: stats.MultiplyBulletSpeed(value); break;
            case Mod.BulletLifetimeMultiplier: stats.MultiplyBulletLifetime(value); break;
            case Mod.ShootCooldownMultiplier: stats.MultiplyShootCooldown(value); break;
            case Mod.RecoilMultiplier: stats.MultiplyRecoil(value); break;
            case Mod.BulletPierceFlat: stats.AddBulletPierce(flat); break;
            case Mod.UnlockBulletFan: stats.UnlockBulletFan(); break;
            case Mod.UnlockBulletBurst: stats.UnlockBulletBurst(); break;
            case Mod.UnlockFrostWave:
                stats.UnlockFrostWave();
                // FindAnyObjectByType returns null when no such ability is loaded; the stat unlock
                // still stands for it to read later.
                FrostWaveAbility frostWave = FindAnyObjectByType<FrostWaveAbility>();
                if (frostWave != null)
                {
                    frostWave.UnlockAbility();
                }
                break;
            case Mod.FrostWaveDamageFlat: stats.AddFrostWaveDamage(flat); break;
            case Mod.FrostWaveDamageMultiplier: stats.MultiplyFrostWaveDamage(value); break;
            case Mod.FrostWaveRadiusMultiplier: stats.MultiplyFrostWaveRadius(value); break;
            case Mod.FrostWaveSpeedMultiplier: stats.MultiplyFrostWaveSpeed(value); break;
            case Mod.FrostWaveCooldownMultiplier: stats.MultiplyFrostWaveCooldown(value); break;
            case Mod.FrostWaveSlowMultiplier: stats.MultiplyFrostWaveSlow(value); break;
            case Mod.FrostWaveSlowDurationMultiplier: stats.MultiplyFrostWaveSlowDuration(value); break;
            // Head contact damage has no UnlockAbility: HeadContactDamage reads the stats on each hit.
            case Mod.UnlockHeadContactDamage: stats.UnlockHeadContactDamage(); break;
            case Mod.HeadContactDamageFlat: stats.AddHeadContactDamage(flat); break;
            case Mod.HeadContactDamageMultiplier: stats.MultiplyHeadContactDamage(value); break;
            case Mod.HeadContactCooldownMultiplier: stats.MultiplyHeadContactCooldown(value); break;
            case Mod.HeadContactKnockbackMultiplier: stats.MultiplyHeadContactKnockback(value); break;
            case Mod.EnableHeadContactSlow: stats.EnableHeadContactSlow(); break;
            case Mod.HeadContactSlowMultiplier: stats.MultiplyHeadContactSlow(value); break;
            case Mod.HeadContactSlowDurationMultiplier: stats.MultiplyHeadContactSlowDuration(value); break;
            case Mod.UnlockBible:
                stats.UnlockBible();
                // Same pattern as the frost wave: the stat is unlocked first, then the ability
                // found in the scene is woken.
                BibleOrbitAbility bible = FindAnyObjectByType<BibleOrbitAbility>();
                if (bible != null)
                {
                    bible.UnlockAbility();
                }
                break;
            case Mod.BibleCountFlat: stats.AddBibleCount(flat); break;
            case Mod.BibleDamageFlat: stats.AddBibleDamage(flat); break;
            case Mod.BibleDamageMultiplier: stats.MultiplyBibleDamage(value); break;
            case Mod.BibleRadiusMultiplier: stats.MultiplyBibleRadius(value); break;
            case Mod.BibleRotationSpeedMultiplier: stats.MultiplyBibleRotationSpeed(value); break;
            case Mod.BibleActiveTimeMultiplier: stats.MultiplyBibleActiveTime(value); break;
            case Mod.BibleCooldownMultiplier: stats.MultiplyBibleCooldown(value); break;
            case Mod.BibleHitCooldownMultiplier: stats.MultiplyBibleHitCooldown(value); break;
            case Mod.UnlockAreaProjectile:
                stats.UnlockAreaProjectile();
                AreaProjectileAbility areaProjectile = FindAnyObjectByType<AreaProjectileAbility>();
                if (areaProjectile != null)
                {
                    areaProjectile.UnlockAbility();
                }
                break;
            case Mod.AreaProjectileDamageFlat: stats.AddAreaProjectileDamage(flat); break;
            case Mod.AreaProjectileDamageMultiplier: stats.MultiplyAreaProjectileDamage(value); break;
            case Mod.AreaProjectileRadiusMultiplier: stats.MultiplyAreaProjectileRadius(value); break;
            case Mod.AreaProjectileCooldownMultiplier: stats.MultiplyAreaProjectileCooldown(value); break;
            case Mod.AreaProjectileSpeedMultiplier: stats.MultiplyAreaProjectileSpeed(value); break;
            case Mod.AreaProjectileRangeMultiplier: stats.MultiplyAreaProjectileRange(value); break;
            case Mod.UnlockLightning:
                stats.UnlockLightning();
                LightningChargeAbility lightning = FindAnyObjectByType<LightningChargeAbility>();
                if (lightning != null)
                {
                    lightning.UnlockAbility();
                }
                break;
            case Mod.LightningDamageFlat: stats.AddLightningDamage(flat); break;
            case Mod.LightningDamageMultiplier: stats.MultiplyLightningDamage(value); break;
            case Mod.LightningTargetCountFlat: stats.AddLightningTargetCount(flat); break;
            case Mod.LightningRangeMultiplier: stats.MultiplyLightningRange(value); break;
            case Mod.LightningChainRangeMultiplier: stats.MultiplyLightningChainRange(value); break;
            case Mod.LightningCooldownMultiplier: stats.MultiplyLightningCooldown(value); break;
            // Level types only mark a card as a weapon level card (see CanAppear); the stat
            // modifiers beside them carry the change.
            case Mod.UpgradeBasicAttackLevel:
            case Mod.UpgradeRocketDashLevel:
            case Mod.UpgradeFrostWaveLevel:
            case Mod.UpgradeHeadContactLevel:
            case Mod.UpgradeBibleLevel:
            case Mod.UpgradeAreaProjectileLevel:
            case Mod.UpgradeLightningLevel:
                break;
        }
    }

    /// <summary>
    /// Fills the offer with different cards: each slot first rolls a rarity (only among rarities
    /// that still have a card to give, so a slot never comes up empty), then a card of that
    /// rarity by its drop chance. Level and rerolls shift weight toward the rare tiers.
    /// </summary>
    private void RollChoices()
    {
        // Starts empty each time, so a reroll replaces the whole offer.
        currentChoices.Clear();
        // The configured pool wins; the built-in set is only a fallback for an empty or missing
        // one.
        IReadOnlyList<PlayerUpgradeDefinition> pool = config.UpgradePool;
        if (pool == null || pool.Count == 0)
        {
            if (defaultPool == null)
            {
                defaultPool = CreateDefaultUpgradeDefinitions();
            }

            pool = defaultPool;
        }

        List<PlayerUpgradeDefinition> offerable = new List<PlayerUpgradeDefinition>();
        foreach (PlayerUpgradeDefinition card in pool)
        {
            // Cards already at their stack limit, or still waiting on an unlock, drop out here
            // before any weighting.
            if (card != null && card.CanAppear(stats, appliedCounts))
            {
                offerable.Add(card);
            }
        }

        // Without GameSettings the roll acts as level 1.
        int level = GameSettings.Instance != null ? GameSettings.Instance.CurrentLevel : 1;
        // For example, with 0.5 per level at level 4 and 2 per reroll after one reroll, the bonus
        // is 0.5 × 4 + 2 × 1 = 4.
        float bonus = config.RareWeightBonusPerLevel * level + config.RareWeightBonusPerReroll * rerollsUsedThisOffer;

        // Stops early once offerable runs out, so an offer can hold fewer cards than
        // ChoicesPerLevel.
        while (currentChoices.Count < config.ChoicesPerLevel && offerable.Count > 0)
        {
            // Rebuilt on every slot because the previous pick may have removed the last card of
            // its rarity.
            List<Rarity> rarities = new List<Rarity>();
            foreach (PlayerUpgradeDefinition card in offerable)
            {
                if (!rarities.Contains(card.Rarity))
                {
                    rarities.Add(card.Rarity);
                }
            }

            // Sorted so a given random value maps to the same rarity whatever the pool order.
            rarities.Sort();
            Rarity rarity = PickWeighted(rarities, r => GetRarityWeight(r, bonus));
            // Never empty, because the rarity came from the cards still in offerable.
            PlayerUpgradeDefinition chosen = PickWeighted(offerable.FindAll(c => c.Rarity == rarity), c => c.DropChancePercent);
            currentChoices.Add(chosen);
            // By Id, so two entries sharing an Id never fill two slots of one offer.
            offerable.RemoveAll(c => c.Id == chosen.Id);
        }
    }

    /// <summary>
    /// Common and Uncommon never gain the bonus. Rare gains all of it, and Epic and Legendary a
    /// share; with a bonus of 4 and EpicBonusShare 0.5, Epic gets +2.
    /// </summary>
    private float GetRarityWeight(Rarity rarity, float bonus)
    {
        switch (rarity)
        {
            case Rarity.Common: return config.CommonWeight;
            case Rarity.Uncommon: return config.UncommonWeight;
            case Rarity.Rare: return config.RareWeight + bonus;
            case Rarity.Epic: return config.EpicWeight + bonus * config.EpicBonusShare;
            // Covers Legendary and any rarity not listed above.
            default: return config.LegendaryWeight + bonus * config.LegendaryBonusShare;
        }
    }

    /// <summary>
    /// Weights are only floored at zero, so they can all be zero; then every item is equally
    /// likely rather than none being picked.
    /// </summary>
    private static T PickWeighted<T>(List<T> items, System.Func<T, float> weight)
    {
        // Callers always pass a non-empty list; on an empty one the random index below would fall
        // outside it.
        float total = 0f;
        foreach (T item in items)
        {
            total += weight(item);
        }

        if (total <= 0f)
        {
            // The int overload of Random.Range excludes its upper bound, so every index from 0 to
            // Count - 1 is equally likely.
            return items[Random.Range(0, items.Count)];
        }

        // With weights 3 and 1 the total is 4; a value of 0.8 gives 3.2, which stays at 0.2 after
        // the first item and goes below zero on the second, so the second is picked.
        float roll = Random.value * total;
        foreach (T item in items)
        {
            roll -= weight(item);
            if (roll < 0f)
            {
                return item;
            }
        }

        // Random.value can be exactly 1, which runs past the end; the last weighted item owns it.
        for (int i = items.Count - 1; i > 0; i--)
        {
            if (weight(items[i]) > 0f)
            {
                return items[i];
            }
        }

        return items[0];
    }

    private string PickDialogueLine(int spentCountingThisOne)
    {
        IReadOnlyList<UpgradePointDialogueLine> lines = config.DialogueLinesBySpentUpgradePoints;
        if (lines != null)
        {
            foreach (UpgradePointDialogueLine line in lines)
            {
                // The first entry matching the count wins; empty texts are passed over so a later
                // entry or the fallback can speak.
                if (line != null && line.SpentUpgradePoints == spentCountingThisOne && !string.IsNullOrEmpty(line.Text))
                {
                    return line.Text;
                }
            }
        }

        string[] fallback = config.FallbackDialogueLines;
        // Returns null when nothing fits, and ShowDialogue then leaves every bubble hidden.
        return fallback != null && fallback.Length > 0 ? fallback[Random.Range(0, fallback.Length)] : null;
    }

    /// <summary>
    /// Picks where the dragon speaks: the bubble placed in the scene, else the prefab, else one
    /// built here. No line leaves every bubble hidden.
    /// </summary>
    private void ShowDialogue(string line)
    {
        TMP_Text label = null;
        if (placedBubble != null && !string.IsNullOrEmpty(line))
        {
            // Activated before the search, since GetComponentInChildren skips inactive objects by
            // default.
            placedBubble.SetActive(true);
            label = placedBubble.GetComponentInChildren<TMP_Text>();
            if (label == null)
            {
                // Hidden again so a bubble with no text is never left showing.
                placedBubble.SetActive(false);
            }
        }

        if (label == null && !string.IsNullOrEmpty(line))
        {
            EnsureScreenBubble();
            label = bubbleLabel;
        }

        if (bubbleObject != null)
        {
            // The runtime bubble shows only when it is the one speaking, so it is hidden when the
            // placed bubble has the line or there is none.
            bubbleObject.SetActive(label != null && label == bubbleLabel);
        }

        if (label != null)
        {
            // Stored so CloseScreen can stop it.
            typingRoutine = StartCoroutine(TypeDialogue(label, line));
        }
    }

    private void EnsureScreenBubble()
    {
        // bubbleLabel doubles as the flag: the runtime bubble is built once and reused by every
        // later screen.
        if (bubbleLabel != null)
        {
            return;
        }

        if (config.UpgradeBubblePrefab != null)
        {
            bubbleObject = Instantiate(config.UpgradeBubblePrefab);
            // worldPositionStays is false, so the prefab keeps its own local layout under the
            // canvas.
            bubbleObject.transform.SetParent(screenRoot.transform, false);
            bubbleObject.SetActive(true);
            bubbleLabel = bubbleObject.GetComponentInChildren<TMP_Text>();
            if (bubbleLabel != null)
            {
                return;
            }

            // A prefab without text cannot speak; the built bubble takes its place.
            Destroy(bubbleObject);
        }

        // Reached both without a prefab and after a prefab without text; it overwrites
        // bubbleObject with the built bubble.
        CreateCodeBubble();
    }

    /// <summary>
    /// Reveals the line letter by letter in unscaled time. The typing sound follows every few
    /// letters but never faster than the minimum interval, so short reveal times do not buzz.
    /// </summary>
    private IEnumerator TypeDialogue(TMP_Text label, string line)
    {
        int perSound = config.DialogueCharactersPerTypingSound;
        float elapsed = 0f;
        // Negative infinity lets the first sound boundary always play.
        float lastSoundTime = float.NegativeInfinity;
        int shown = 0;
        // Cleared first so the previous screen's line never flashes before typing starts.
        label.text = string.Empty;

        while (shown < line.Length)
        {
            // Yields before the first letter, so the text starts on the frame after the coroutine
            // begins.
            yield return null;
            elapsed += Time.unscaledDeltaTime;
            // For example, a 40-letter line over 2 seconds shows floor(40 × 0.5 / 2) = 10 letters
            // after 0.5 seconds.
            int target = Mathf.Min(line.Length, Mathf.FloorToInt(line.Length * elapsed / config.DialogueRevealDuration));
            if (target <= shown)
            {
                continue;
            }

            // Integer division counts boundaries crossed: with 3 letters per sound, going from 10
            // to 13 letters moves from 3 to 4, so a sound plays if the interval allows.
            if (target / perSound > shown / perSound && elapsed - lastSoundTime >= config.DialogueTypingSoundMinInterval)
            {
                GameAudioController.PlaySound(GameSoundId.UpgradeTyping);
                lastSoundTime = elapsed;
            }

            shown = target;
            label.text = line.Substring(0, shown);
        }

        // Cleared at the end so a finished routine is not stopped later.
        typingRoutine = null;
    }

    private void StartAnimation(IEnumerator routine)
    {
        if (animationRoutine != null)
        {
            // A stopped animation leaves cards at whatever values it last set, and the new one
            // overwrites them on its first pass.
            StopCoroutine(animationRoutine);
        }

        animationRoutine = StartCoroutine(routine);
    }

    /// <summary>
    /// Used for the first reveal (rising, staggered) and for a reroll (in place, all at once).
    /// </summary>
    private IEnumerator RevealCards(float duration, float stagger, float yOffset)
    {
        // For example, 3 cards with a 0.3 second duration and 0.1 second stagger finish after 0.3
        // + 0.1 × 2 = 0.5 seconds.
        float total = duration + stagger * Mathf.Max(0, cards.Count - 1);
        // The body runs once at zero before the first yield, so cards begin hidden in the frame
        // they are built.
        for (float elapsed = 0f; ; elapsed += Time.unscaledDeltaTime)
        {
            for (int i = 0; i < cards.Count; i++)
            {
                // Card i starts i × stagger seconds late, so cards rise from left to right.
                float t = Mathf.Clamp01((elapsed - i * stagger) / duration);
                // Ease-out: t = 0.5 gives 0.75, so cards move fast at first and settle gently.
                float eased = 1f - (1f - t) * (1f - t);
                cards[i].OffsetY = Mathf.Lerp(yOffset, 0f, eased);
                cards[i].Scale = Mathf.Lerp(config.CardRevealStartScale, 1f, eased);
                cards[i].Group.alpha = eased;
            }

            // Checked after the pass, so the last pass at or past total sets every card fully
            // revealed before exit.
            if (elapsed >= total)
            {
                break;
            }

            yield return null;
        }

        animationRoutine = null;
    }

    /// <summary>
    /// The picked card lights up and every card sinks away; the game resumes only after that,
    /// so the player sees what was taken before enemies move again.
    /// </summary>
    private IEnumerator SelectAndClose(CardView selected)
    {
        // Freezes hover on this card and fixes its glow at the selected alpha.
        selected.Selected = true;
        float duration = config.SelectCardsMoveDownDuration;
        for (float elapsed = 0f; elapsed < duration; elapsed += Time.unscaledDeltaTime)
        {
            float t = elapsed / duration;
            foreach (CardView card in cards)
            {
                // Quadratic drop: halfway through, the cards have fallen a quarter of the
                // distance.
                card.OffsetY = -config.SelectCardsMoveDownDistance * t * t;
                // The picked card fades to half and the others fade out entirely.
                card.Group.alpha = card == selected ? 1f - 0.5f * t : 1f - t;
            }

            yield return null;
        }

        // Cleared first: CloseScreen may open the next screen, which starts a new animation.
        animationRoutine = null;
        // Destroys the cards and may open the next offer, so nothing in this coroutine touches
        // cards after it.
        CloseScreen();
    }

    private void BuildCards()
    {
        // Old views go first, so a reroll never leaves last offer's buttons behind.
        ClearCards();
        float stride = cardSize.x + cardSpacing;
        for (int i = 0; i < currentChoices.Count; i++)
        {
            // Centres the row on zero: 3 cards with a stride of 380 sit at -380, 0 and 380, and 2
            // cards sit at -190 and 190.
            float x = (i - (currentChoices.Count - 1) * 0.5f) * stride;
            cards.Add(CreateCard(currentChoices[i], new Vector3(x, -10f, 0f)));
        }
    }

    private void ClearCards()
    {
        // Deactivated at once, since Destroy waits for the end of the frame and the old buttons
        // must not be pressed in between.
        foreach (CardView card in cards)
        {
            card.gameObject.SetActive(false);
            Destroy(card.gameObject);
        }

        cards.Clear();
    }

    private CardView CreateCard(PlayerUpgradeDefinition definition, Vector3 position)
    {
        // Assumes a rarity value from 0 to 4, the range both rarity arrays cover.
        Color rarityColor = RarityColors[(int)definition.Rarity];
        GameObject cardObject = CreateUIObject(definition.DisplayName, cardsRoot, position, cardSize);
        CanvasGroup group = cardObject.AddComponent<CanvasGroup>();

        // 28 larger in each axis gives a 14 unit rim. It is created before the background, so it
        // draws behind it, and it starts transparent until CardView sets its alpha.
        Image glow = CreateUIObject("Glow", cardObject.transform, Vector3.zero, cardSize + new Vector2(28f, 28f)).AddComponent<Image>();
        glow.color = new Color(rarityColor.r, rarityColor.g, rarityColor.b, 0f);
        glow.raycastTarget = false;

        Image background = CreateUIObject("Background", cardObject.transform, Vector3.zero, cardSize).AddComponent<Image>();
        background.color = cardColor;
        // Optional per card; without it the background draws with the default UI material.
        if (definition.CardMaterial != null)
        {
            background.material = definition.CardMaterial;
        }

        // The button sits on the card root, so clicks reach it anywhere the background, the only
        // raycast target here, is hit.
        Button button = cardObject.AddComponent<Button>();
        button.targetGraphic = background;

        // Centred 190 above the card's middle, near the top edge at 230 for a 460-tall card.
        TMP_Text rarityLabel = CreateLabel(RarityNames[(int)definition.Rarity], cardObject.transform, 22f, FontStyles.Bold, new Vector3(0f, 190f, 0f), new Vector2(cardSize.x - 36f, 34f));
        rarityLabel.color = rarityColor;
        CreateLabel(definition.DisplayName, cardObject.transform, 32f, FontStyles.Bold, new Vector3(0f, 130f, 0f), new Vector2(cardSize.x - 36f, 84f));
        if (definition.Icon != null)
        {
            Image icon = CreateUIObject("Icon", cardObject.transform, new Vector3(0f, 40f, 0f), new Vector2(88f, 88f)).AddComponent<Image>();
            icon.sprite = definition.Icon;
            icon.raycastTarget = false;
        }

        // With an icon, the text keeps to the lower part of the card, below it.
        float descriptionHeight = definition.Icon != null ? 200f : 280f;
        // The centre is -200 + height / 2, so the box always ends at -200. With an icon it spans
        // -200 to 0, below the icon's -4 to 84; without one it spans -200 to 80.
        TMP_Text description = CreateLabel(definition.Description, cardObject.transform, 23f, FontStyles.Normal, new Vector3(0f, -200f + descriptionHeight / 2f, 0f), new Vector2(cardSize.x - 44f, descriptionHeight));
        description.color = new Color(0.84f, 0.86f, 0.88f, 1f);

        CardView view = cardObject.AddComponent<CardView>();
        view.Setup(config, group, glow, position);
        // The lambda captures this card's definition and view, so each button applies its own
        // card.
        button.onClick.AddListener(() => SelectCard(definition, view));
        return view;
    }

    private void UpdateRerollButton()
    {
        // No button exists before the first EnsureUI.
        if (rerollButton == null)
        {
            return;
        }

        rerollLabel.text = "Перебросить (" + rerollCount + ")";
        // Greyed out at zero rerolls; Reroll also checks the count itself.
        rerollButton.interactable = rerollCount > 0;
    }

    private void EnsureUI()
    {
        // Checked on every open, not just the first, so input still works if the event system was
        // removed between screens.
        EnsureEventSystem();
        if (screenRoot != null)
        {
            return;
        }

        // Labels take the font only when created, as in PlayerGameOverMenu.
        defaultFont = GameSettings.Instance != null ? GameSettings.Instance.DefaultUIFont : null;

        screenRoot = new GameObject("Upgrade Screen");
        // Child of this object, so it goes away with the system.
        screenRoot.transform.SetParent(transform, false);
        Canvas canvas = screenRoot.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Below the game-over menu, above the rest of the HUD.
        canvas.overrideSorting = true;
        canvas.sortingOrder = sortingOrder;
        CanvasScaler scaler = screenRoot.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // Scales from a 1920×1080 layout, and a match of 0.5 weighs width and height equally, so
        // all the fixed positions here assume that reference size.
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;
        screenRoot.AddComponent<GraphicRaycaster>();
        // Adding the Canvas gives the object a RectTransform; it is stretched to fill the screen.
        RectTransform rootRect = screenRoot.GetComponent<RectTransform>();
        rootRect.anchorMin = Vector2.zero;
        rootRect.anchorMax = Vector2.one;
        rootRect.offsetMin = Vector2.zero;
        rootRect.offsetMax = Vector2.zero;
        // The overlay catches clicks, so nothing under the paused screen reacts.
        Image overlay = screenRoot.AddComponent<Image>();
        overlay.color = overlayColor;

        if (config.ShowUpgradePanelVfx)
        {
            // 1500 square so it still covers the view while it spins; raycasts pass through it.
            panelVfx = CreateUIObject("Upgrade Panel Vfx", screenRoot.transform, new Vector3(0f, -10f, 0f), new Vector2(1500f, 1500f)).AddComponent<Image>();
            panelVfx.color = new Color(1f, 0.55f, 0.2f, 0.18f);
            panelVfx.raycastTarget = false;
        }

        TMP_Text title = CreateLabel("Новый уровень! Выберите улучшение", screenRoot.transform, 44f, FontStyles.Bold, new Vector3(0f, 300f, 0f), new Vector2(1200f, 64f));
        title.color = Color.white;

        // All cards are parented here and positioned from its centre.
        cardsRoot = CreateUIObject("Cards", screenRoot.transform, Vector3.zero, new Vector2(1600f, 600f)).transform;

        GameObject rerollObject = CreateUIObject("Reroll", screenRoot.transform, new Vector3(0f, -380f, 0f), new Vector2(420f, 76f));
        Image rerollImage = rerollObject.AddComponent<Image>();
        rerollImage.color = rerollColor;
        rerollButton = rerollObject.AddComponent<Button>();
        rerollButton.targetGraphic = rerollImage;
        rerollButton.onClick.AddListener(Reroll);
        // Starts empty; UpdateRerollButton writes the count once OpenScreen runs.
        rerollLabel = CreateLabel(string.Empty, rerollObject.transform, 27f, FontStyles.Bold, Vector3.zero, new Vector2(400f, 70f));
        rerollLabel.color = Color.white;

        // Built hidden; OpenScreen shows it only when there is something to offer.
        screenRoot.SetActive(false);
    }

    private void CreateCodeBubble()
    {
        // At 420, above the title at 300, so the line never covers the cards.
        bubbleObject = CreateUIObject("Dragon Bubble", screenRoot.transform, new Vector3(0f, 420f, 0f), new Vector2(1100f, 110f));
        bubbleObject.AddComponent<Image>().color = new Color(0.97f, 0.95f, 0.9f, 0.96f);
        Vector2 padding = config.DialogueTextPadding;
        // Inset by the padding on each side; a padding of (40, 15) leaves a 1020 × 80 text box.
        bubbleLabel = CreateLabel(string.Empty, bubbleObject.transform, 28f, FontStyles.Normal, Vector3.zero, new Vector2(1100f - 2f * padding.x, 110f - 2f * padding.y));
        bubbleLabel.color = new Color(0.1f, 0.08f, 0.06f, 1f);
    }

    private TMP_Text CreateLabel(string text, Transform parent, float fontSize, FontStyles fontStyle, Vector3 position, Vector2 size)
    {
        // Every label shares the same centred, wrapped setup, varying only in size, style and
        // place.
        TMP_Text label = CreateUIObject("Text", parent, position, size).AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.fontSize = fontSize;
        label.fontStyle = fontStyle;
        label.alignment = TextAlignmentOptions.Center;
        label.enableWordWrapping = true;
        // Text must not block raycasts, so clicks on a card's words still reach its button.
        label.raycastTarget = false;
        if (defaultFont != null)
        {
            label.font = defaultFont;
        }

        return label;
    }

    /// <summary>
    /// Placed by local position, not a layout group, because the cards move themselves.
    /// </summary>
    private GameObject CreateUIObject(string name, Transform parent, Vector3 position, Vector2 size)
    {
        GameObject uiObject = new GameObject(name);
        uiObject.transform.SetParent(parent, false);
        // Added to a fresh object, this replaces its Transform with a RectTransform.
        RectTransform rect = uiObject.AddComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.sizeDelta = size;
        // With centre anchors and pivot, the position is measured from the parent's centre.
        rect.localPosition = position;
        return uiObject;
    }

    private void EnsureEventSystem()
    {
        if (FindAnyObjectByType<EventSystem>() != null)
        {
            return;
        }

        GameObject eventSystemObject = new GameObject("EventSystem");
        eventSystemObject.AddComponent<EventSystem>();
        // Without an input module the event system would not deliver clicks or hovers.
        eventSystemObject.AddComponent<StandaloneInputModule>();
    }

    /// <summary>
    /// The default card set. Weapon stats ride only on level cards (CanAppear never offers a bare
    /// weapon stat card); level cards of unlockable weapons wait for their unlock, derived here
    /// from the category so the table stays one line per card.
    /// </summary>
    public static List<PlayerUpgradeDefinition> CreateDefaultUpgradeDefinitions()
    {
        // A new list on every call; RollChoices keeps one copy in defaultPool.
        List<PlayerUpgradeDefinition> cards = new List<PlayerUpgradeDefinition>();

        // Wraps each (type, value) pair as a PlayerUpgradeModifier and adds a definition to the
        // list above.
        void Card(string id, string name, string description, Rarity rarity, Category category, int maxStacks, params (Mod Type, float Value)[] modifiers)
        {
            List<PlayerUpgradeModifier> list = new List<PlayerUpgradeModifier>();
            foreach ((Mod Type, float Value) modifier in modifiers)
            {
                list.Add(new PlayerUpgradeModifier(modifier.Type, modifier.Value));
            }

            // True only for a card of that weapon's category that does not itself carry the
            // unlock; frost_wave_level gets true, while frost_wave itself gets false.
            bool Requires(Category weapon, Mod unlock) => category == weapon && !list.Exists(m => m.Type == unlock);
            // The three requirement flags follow in the order FrostWave, HeadContact, Bible.
            cards.Add(new PlayerUpgradeDefinition(id, name, description, rarity, category, maxStacks,
                Requires(Category.FrostWave, Mod.UnlockFrostWave),
                Requires(Category.HeadContact, Mod.UnlockHeadContactDamage),
                Requires(Category.Bible, Mod.UnlockBible),
                list));
        }

        Card("max_health", "Крепкая чешуя", "+20 к максимальному здоровью.", Rarity.Common, Category.General, 10, (Mod.MaxHealthFlat, 20f));
        Card("heal", "Второе дыхание", "Сразу восстанавливает 40 здоровья.", Rarity.Common, Category.General, 0, (Mod.HealFlat, 40f));
        Card("regen", "Живучесть", "+0.5 здоровья в секунду.", Rarity.Uncommon, Category.General, 5, (Mod.HealthRegenFlat, 0.5f));
        Card("head_speed", "Быстрые крылья", "Голова летает на 10% быстрее.", Rarity.Common, Category.General, 5, (Mod.HeadSpeedMultiplier, 1.1f));
        Card("head_dash_speed", "Стремительный бросок", "Рывок головы на 12% быстрее.", Rarity.Common, Category.General, 5, (Mod.HeadDashSpeedMultiplier, 1.12f));
        Card("head_dash_cooldown", "Короткая передышка", "Перезарядка рывка на 10% короче.", Rarity.Uncommon, Category.General, 5, (Mod.HeadDashCooldownMultiplier, 0.9f));
        Card("bind_cooldown", "Крепкая связь", "Сцепка перезаряжается на 15% быстрее.", Rarity.Common, Category.General, 4, (Mod.BindCooldownMultiplier, 0.85f));
        Card("bind_distance", "Длинная шея", "Сцепка достает на 15% дальше.", Rarity.Common, Category.General, 4, (Mod.BindMaxDistanceMultiplier, 1.15f));
        Card("carry_speed", "Легкая ноша", "Тело с головой на шее ходит на 12% быстрее.", Rarity.Common, Category.General, 4, (Mod.CarryMoveSpeedMultiplier, 1.12f));
        Card("body_rotation", "Гибкое тело", "Тело поворачивается на 15% быстрее.", Rarity.Common, Category.General, 4, (Mod.BodyRotationMaxSpeedMultiplier, 1.15f));
        Card("xp_gain", "Жажда знаний", "+15% к получаемому опыту.", Rarity.Uncommon, Category.General, 5, (Mod.XPGainMultiplier, 1.15f));
        Card("crit_chance", "Зоркий глаз", "Шанс крита выше на 25%.", Rarity.Uncommon, Category.General, 5, (Mod.CriticalChanceMultiplier, 1.25f));
        Card("crit_damage", "Сокрушающий удар", "Критический урон выше на 20%.", Rarity.Epic, Category.General, 5, (Mod.CriticalDamageMultiplier, 1.2f));

        // Unlock cards like these take a stack limit of 1 and a placeholder value of 1, which
        // ApplyModifier ignores for unlock types.
        Card("bullet_fan", "Веер пламени", "Выстрел распадается веером из 5 снарядов.", Rarity.Rare, Category.BasicAttack, 1, (Mod.UnlockBulletFan, 1f));
        Card("bullet_burst", "Огненная очередь", "Выстрел становится очередью из 3 снарядов.", Rarity.Rare, Category.BasicAttack, 1, (Mod.UnlockBulletBurst, 1f));
        // The level marker's 1 is ignored by ApplyModifier; the flat entries round to whole
        // numbers, so damage gets +2 and pierce +1.
        Card("basic_level", "Жаркий выстрел", "Снаряды сильнее, быстрее, чаще и пробивают на одного врага больше.", Rarity.Common, Category.BasicAttack, 4,
            (Mod.UpgradeBasicAttackLevel, 1f), (Mod.BulletDamageFlat, 2f), (Mod.BulletDamageMultiplier, 1.08f), (Mod.BulletSpeedMultiplier, 1.08f),
            (Mod.BulletLifetimeMultiplier, 1.05f), (Mod.ShootCooldownMultiplier, 0.92f), (Mod.RecoilMultiplier, 0.95f), (Mod.BulletPierceFlat, 1f));

        Card("dash_fire_trail", "Огненный след", "Ракетный рывок оставляет жгучий след.", Rarity.Rare, Category.RocketDash, 1, (Mod.UnlockRocketDashFireTrail, 1f));
        Card("dash_end_explosion", "Взрывной финиш", "Ракетный рывок кончается взрывом.", Rarity.Rare, Category.RocketDash, 1, (Mod.UnlockRocketDashEndExplosion, 1f));
        Card("dash_side_bursts", "Боковые залпы", "Во время рывка по бокам бьют залпы огня.", Rarity.Epic, Category.RocketDash, 1, (Mod.UnlockRocketDashSideBursts, 1f));
        Card("dash_after_shield", "Щит после рывка", "После рывка дракон ненадолго неуязвим.", Rarity.Epic, Category.RocketDash, 1, (Mod.UnlockRocketDashAfterShield, 1f));
        Card("head_dash_rocket", "Единый порыв", "Бросок головы получает все улучшения ракетного рывка.", Rarity.Legendary, Category.RocketDash, 1, (Mod.UnlockHeadDashRocketDashUpgrades, 1f));
        Card("rocket_dash_level", "Форсаж", "Рывок дольше, бьет сильнее и шире.", Rarity.Common, Category.RocketDash, 5,
            (Mod.UpgradeRocketDashLevel, 1f), (Mod.RocketDashTimeMultiplier, 1.08f), (Mod.RocketDashDamageFlat, 5f),
            (Mod.RocketDashDamageMultiplier, 1.1f), (Mod.RocketDashDamageRadiusMultiplier, 1.1f));

        Card("frost_wave", "Ледяная волна", "Дракон периодически выпускает волну холода, ранящую и замедляющую врагов.", Rarity.Uncommon, Category.FrostWave, 1, (Mod.UnlockFrostWave, 1f));
        Card("frost_wave_level", "Лютый холод", "Волна сильнее, шире, быстрее, чаще и морозит дольше.", Rarity.Uncommon, Category.FrostWave, 5,
            (Mod.UpgradeFrostWaveLevel, 1f), (Mod.FrostWaveDamageFlat, 3f), (Mod.FrostWaveDamageMultiplier, 1.1f), (Mod.FrostWaveRadiusMultiplier, 1.1f),
            (Mod.FrostWaveSpeedMultiplier, 1.1f), (Mod.FrostWaveCooldownMultiplier, 0.9f), (Mod.FrostWaveSlowMultiplier, 0.9f), (Mod.FrostWaveSlowDurationMultiplier, 1.15f));

        Card("head_contact", "Таранный лоб", "Голова ранит и отбрасывает врагов при касании.", Rarity.Uncommon, Category.HeadContact, 1, (Mod.UnlockHeadContactDamage, 1f));
        Card("head_contact_slow", "Ледяные рога", "Удар головой замедляет врагов.", Rarity.Rare, Category.HeadContact, 1, (Mod.EnableHeadContactSlow, 1f));
        Card("head_contact_level", "Каменный лоб", "Удар головой сильнее, чаще, отбрасывает и замедляет сильнее.", Rarity.Uncommon, Category.HeadContact, 5,
            (Mod.UpgradeHeadContactLevel, 1f), (Mod.HeadContactDamageFlat, 3f), (Mod.HeadContactDamageMultiplier, 1.1f), (Mod.HeadContactCooldownMultiplier, 0.9f),
            (Mod.HeadContactKnockbackMultiplier, 1.15f), (Mod.HeadContactSlowMultiplier, 0.9f), (Mod.HeadContactSlowDurationMultiplier, 1.15f));

        // In the Bible category and carrying UnlockBible, so Requires leaves it free while
        // mana_orbs_level waits for it.
        Card("mana_orbs", "Сферы маны", "Вокруг дракона кружат сферы, ранящие врагов.", Rarity.Rare, Category.Bible, 1, (Mod.UnlockBible, 1f));
        Card("mana_orbs_level", "Хоровод", "+1 сфера; сферы сильнее, шире, быстрее и живут дольше.", Rarity.Uncommon, Category.Bible, 4,
            (Mod.UpgradeBibleLevel, 1f), (Mod.BibleCountFlat, 1f), (Mod.BibleDamageFlat, 2f), (Mod.BibleDamageMultiplier, 1.1f), (Mod.BibleRadiusMultiplier, 1.08f),
            (Mod.BibleRotationSpeedMultiplier, 1.1f), (Mod.BibleActiveTimeMultiplier, 1.1f), (Mod.BibleCooldownMultiplier, 0.9f), (Mod.BibleHitCooldownMultiplier, 0.92f));

        // AreaProjectile and Lightning are not among the three categories Card checks, so these
        // cards get no requirement flag from it.
        Card("area_projectile", "Огненная бомба", "Дракон метает снаряд, взрывающийся по площади.", Rarity.Rare, Category.AreaProjectile, 1, (Mod.UnlockAreaProjectile, 1f));
        Card("area_projectile_level", "Большой взрыв", "Бомба сильнее, шире, быстрее, дальше и чаще.", Rarity.Uncommon, Category.AreaProjectile, 5,
            (Mod.UpgradeAreaProjectileLevel, 1f), (Mod.AreaProjectileDamageFlat, 4f), (Mod.AreaProjectileDamageMultiplier, 1.1f), (Mod.AreaProjectileRadiusMultiplier, 1.1f),
            (Mod.AreaProjectileCooldownMultiplier, 0.9f), (Mod.AreaProjectileSpeedMultiplier, 1.1f), (Mod.AreaProjectileRangeMultiplier, 1.1f));

        Card("lightning", "Цепная молния", "Молния бьет врага и перескакивает на соседних.", Rarity.Rare, Category.Lightning, 1, (Mod.UnlockLightning, 1f));
        Card("lightning_level", "Грозовой разряд", "+1 цель; разряд сильнее, дальше и чаще.", Rarity.Uncommon, Category.Lightning, 4,
            (Mod.UpgradeLightningLevel, 1f), (Mod.LightningDamageFlat, 3f), (Mod.LightningDamageMultiplier, 1.1f), (Mod.LightningTargetCountFlat, 1f),
            (Mod.LightningRangeMultiplier, 1.1f), (Mod.LightningChainRangeMultiplier, 1.1f), (Mod.LightningCooldownMultiplier, 0.9f));

        // The order here is the pool order; RollChoices sorts rarities, so this order only affects
        // card weighting within a rarity.
        return cards;
    }

    /// <summary>
    /// One offered card. It animates itself in unscaled time (the game is paused); the screen's
    /// coroutines only set its offset, scale and alpha.
    /// </summary>
    private sealed class CardView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Written by the reveal and close coroutines and read every frame in Update.
        /// </summary>
        public float OffsetY;
        /// <summary>
        /// Base scale from the coroutines; hover scaling multiplies on top of it.
        /// </summary>
        public float Scale = 1f;
        public bool Selected;
        /// <summary>
        /// Public so the coroutines can set the whole card's alpha at once.
        /// </summary>
        public CanvasGroup Group;

        private PlayerUpgradeSystemConfig config;
        private Image glow;
        /// <summary>
        /// The layout spot from BuildCards; offsets are added to it every frame, never accumulated.
        /// </summary>
        private Vector3 restPosition;
        private bool hovered;
        /// <summary>
        /// Smoothed between 0 and 1 toward hovered, and driving lift, scale and glow together.
        /// </summary>
        private float hover;
        private float pulseTime;

        /// <summary>
        /// Update reads config and glow, so this must come before the first Update; CreateCard
        /// calls it right after AddComponent.
        /// </summary>
        public void Setup(PlayerUpgradeSystemConfig config, CanvasGroup group, Image glow, Vector3 restPosition)
        {
            this.config = config;
            Group = group;
            this.glow = glow;
            this.restPosition = restPosition;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            hovered = true;
            // Plays on every entry, including moves between a card and its own children.
            GameAudioController.PlaySound(GameSoundId.UiHover);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            hovered = false;
        }

        private void Update()
        {
            float deltaTime = Time.unscaledDeltaTime;
            pulseTime += deltaTime;
            // Exponential smoothing: at a speed of 10 and 0.016 seconds a frame, hover closes 16%
            // of the gap each frame, and the clamp snaps it on long frames.
            hover = Mathf.Lerp(hover, hovered && !Selected ? 1f : 0f, Mathf.Clamp01(config.CardHoverAnimationSpeed * deltaTime));

            // Rebuilt from restPosition each frame, so the coroutine offset and hover lift simply
            // add.
            transform.localPosition = restPosition + new Vector3(0f, OffsetY + hover * config.CardHoverYOffset, 0f);
            // Scale times the hover factor; at full hover with CardHoverScale 1.05, a Scale of 1
            // becomes 1.05.
            transform.localScale = Vector3.one * (Scale * Mathf.Lerp(1f, config.CardHoverScale, hover));

            // Maps the sine to 0 to 1 so the lerp below stays within its range.
            float pulse = 0.5f + 0.5f * Mathf.Sin(pulseTime * config.CardGlowPulseSpeed);
            Color color = glow.color;
            // Unselected glow pulses between 0.12 and 0.3, plus up to 0.25 on hover, so it peaks
            // at 0.55.
            color.a = Selected ? config.SelectedCardGlowAlpha : Mathf.Lerp(0.12f, 0.3f, pulse) + 0.25f * hover;
            glow.color = color;
        }
    }
}
