/*
 * Keeps the player's tuning values in inspector fields and hands them out through read-only
 * properties; several properties multiply the stored value by the matching
 * PlayerUpgradeStats.Instance value on each read. Awake resets the static run state and refills
 * health, and Start then picks one of three ways into a run: begin gameplay at once, place the
 * player as landed one frame later, or hand control to the drop intro. Update counts run time and
 * regeneration only while HasGameplayStarted is true. Kills feed experience, level-ups and upgrade
 * points. Hits pass two invulnerability checks, and a killing hit starts the death effect and,
 * after an unscaled delay, the game-over menu.
 */
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// The player's hub on the root object: tuning values that the other scripts read, the run's
/// state (start, time, kills, level) and the player's health. Movement values already include the
/// player's upgrades, since no other script reads those multipliers.
/// </summary>
public class GameSettings : MonoBehaviour
{
    [Header("Head")]
    [SerializeField] private float headSpeed = 6f;
    [SerializeField] private float headMaxTurnAngle = 75f;
    [SerializeField] private float headTurnSmoothTime = 0.06f;
    [SerializeField] private float headFlipSmoothTime = 0.08f;

    [Header("Bind And Body")]
    [SerializeField] private KeyCode bindKey = KeyCode.Space;
    /// <summary>
    /// Base value only; BindCooldown scales it by the upgrade multiplier on every read, so the
    /// field itself never changes at runtime.
    /// </summary>
    [SerializeField] private float bindCooldown = 0.4f;
    [SerializeField] private float bindMinDistance = 0.5f;
    [SerializeField] private float bindMaxDistance = 3f;
    [SerializeField] private float carryMoveSpeed = 4.5f;
    [SerializeField] private float carryEnterSmoothTime = 0.08f;
    [SerializeField] private float bodyRotationSmoothTime = 0.15f;
    [SerializeField] private float bodyRotationBoundSmoothTime = 0.05f;
    [SerializeField] private float bodyRotationUnboundSmoothTime = 0.15f;
    [SerializeField] private float bodyRotationMaxSpeed = 720f;

    [Header("Rocket Dash")]
    [SerializeField] private KeyCode rocketDashKey = KeyCode.LeftShift;
    [SerializeField] private float rocketDashSpeed = 18f;
    [SerializeField] private float rocketDashTime = 0.25f;
    [SerializeField] private float rocketDashCooldown = 1f;
    /// <summary>
    /// Read through Upgrades.GetRocketDashDamage rather than a plain multiply, so how upgrades
    /// raise dash damage is decided by that method; the same holds for the damage radius below it.
    /// </summary>
    [SerializeField] private int rocketDashDamage = 20;
    [SerializeField] private float rocketDashDamageRadius = 0.8f;
    [SerializeField] private float rocketDashAreaVisualDuration = 0.25f;
    [SerializeField] private int rocketDashEffectSortingOrder = 60;
    [SerializeField] private float rocketDashTrailRadius = 0.6f;
    [SerializeField] private int rocketDashTrailDamage = 6;
    [SerializeField] private float rocketDashTrailInterval = 0.06f;
    [SerializeField] private Color rocketDashTrailVisualColor = new Color(1f, 0.45f, 0.1f, 0.9f);
    [SerializeField] private float rocketDashSideBurstOffset = 0.9f;
    [SerializeField] private float rocketDashSideBurstRadius = 0.6f;
    [SerializeField] private int rocketDashSideBurstDamage = 8;
    [SerializeField] private float rocketDashSideBurstInterval = 0.1f;
    [SerializeField] private Color rocketDashSideBurstVisualColor = new Color(1f, 0.75f, 0.2f, 0.9f);
    [SerializeField] private float rocketDashEndExplosionRadius = 2f;
    [SerializeField] private int rocketDashEndExplosionDamage = 25;
    [SerializeField] private float rocketDashEndExplosionKnockback = 6f;
    [SerializeField] private Color rocketDashEndExplosionVisualColor = new Color(1f, 0.3f, 0.05f, 0.9f);
    [SerializeField] private float rocketDashAfterShieldDuration = 1f;
    [SerializeField] private Color rocketDashAfterShieldVisualColor = Color.cyan;

    [Header("Basic Attack")]
    [SerializeField] private GameObject basicBulletPrefab;
    [SerializeField] private int basicBulletDamage = 10;
    [SerializeField] private float basicBulletSpeed = 10f;
    [SerializeField] private float basicBulletLifetime = 3f;
    [SerializeField] private float basicShootCooldown = 0.25f;
    [SerializeField] private float basicShotRecoilForce = 5f;
    [SerializeField] private Color basicBulletFinalImpactColor = new Color(1f, 0.85f, 0.25f, 1f);
    [SerializeField] private float basicBulletFinalImpactDuration = 0.18f;
    [SerializeField] private float basicBulletFinalImpactRadius = 0.45f;
    [SerializeField] private float basicBulletFinalImpactRingWidth = 0.05f;
    [SerializeField] private int basicBulletFinalImpactParticleSortingOrder = 80;
    [SerializeField] private int basicBulletFinalImpactRingSortingOrder = 81;

    [Header("Frost Wave")]
    [SerializeField] private bool frostWaveUnlockedAtStart;
    [SerializeField] private bool frostWaveCastImmediatelyOnStart = true;
    [SerializeField] private int frostWaveDamage = 20;
    [SerializeField] private float frostWaveMaxRadius = 5f;
    [SerializeField] private float frostWaveSpeed = 8f;
    [SerializeField] private float frostWaveCooldown = 5f;
    [SerializeField] private float frostWaveSlowMultiplier = 0.5f;
    [SerializeField] private float frostWaveSlowDuration = 2f;
    [SerializeField] private float frostWaveThickness = 0.5f;
    [SerializeField] private int frostWaveCirclePoints = 96;
    [SerializeField] private int frostWaveSortingOrder = 15;
    [SerializeField] private Color frostWaveColor = new Color(0.55f, 0.9f, 1f, 0.85f);
    [SerializeField] private Material frostWaveMaterial;

    [Header("Mana Orb")]
    [SerializeField] private bool bibleUnlockedAtStart;
    [SerializeField] private GameObject biblePrefab;
    [SerializeField] private int bibleCount = 1;
    [SerializeField] private int bibleDamage = 10;
    [SerializeField] private float bibleRadius = 2.2f;
    [SerializeField] private float bibleRotationSpeed = 180f;
    [SerializeField] private float bibleActiveTime = 4f;
    [SerializeField] private float bibleCooldown = 3f;
    [SerializeField] private float bibleHitCooldown = 0.35f;
    [SerializeField] private Vector2 bibleSize = new Vector2(0.55f, 0.8f);
    [SerializeField] private Color bibleFallbackColor = new Color(0.25f, 0.55f, 1f, 1f);
    [SerializeField] private int bibleSortingOrder = 20;
    [SerializeField] private float bibleScaleOutDuration = 0.14f;

    [Header("Area Projectile")]
    [SerializeField] private GameObject areaProjectilePrefab;
    [SerializeField] private int areaProjectileDamage = 35;
    [SerializeField] private float areaProjectileExplosionRadius = 2.5f;
    [SerializeField] private float areaProjectileCooldown = 1.5f;
    [SerializeField] private float areaProjectileSpeed = 12f;
    [SerializeField] private float areaProjectileMaxDistance = 10f;
    [SerializeField] private float areaProjectileSize = 0.35f;
    [SerializeField] private int areaProjectileSortingOrder = -10;
    [SerializeField] private Color areaProjectileColor = new Color(1f, 0.55f, 0.15f, 1f);
    [SerializeField] private Color areaProjectileExplosionColor = new Color(1f, 0.85f, 0.25f, 0.55f);
    [SerializeField] private float areaProjectileExplosionVisualDuration = 0.18f;
    [SerializeField] private float areaProjectileExplosionRingWidth = 0.08f;
    [SerializeField] private int areaProjectileExplosionSortingOrder = -9;

    [Header("Lightning")]
    [SerializeField] private bool lightningCastImmediatelyOnStart = true;
    [SerializeField] private int lightningDamage = 25;
    [SerializeField] private int lightningTargetCount = 3;
    [SerializeField] private float lightningRange = 8f;
    [SerializeField] private float lightningChainRange = 5f;
    [SerializeField] private float lightningCooldown = 2f;
    [SerializeField] private float lightningJumpDelay = 0.06f;
    [SerializeField] private float lightningVisualDuration = 0.12f;
    [SerializeField] private float lightningLineWidth = 0.08f;
    [SerializeField] private int lightningSegments = 8;
    [SerializeField] private float lightningJitter = 0.35f;
    [SerializeField] private float lightningFlickerInterval = 0.025f;
    [SerializeField] private Color lightningColor = new Color(0.35f, 0.85f, 1f, 1f);
    [SerializeField] private Material lightningMaterial;
    [SerializeField] private int lightningSortingOrder = 200;

    [Header("Critical Hits And Kills")]
    [Range(0f, 1f)]
    [SerializeField] private float criticalChance = 0.1f;
    /// <summary>
    /// RollPlayerCritical raises any factor below 1 to 1, so a critical hit never lowers damage.
    /// </summary>
    [SerializeField] private float criticalDamageFactor = 2f;
    [SerializeField] private Color criticalDamageFlashColor = new Color(1f, 0.85f, 0.2f, 1f);
    /// <summary>
    /// Returned by GetEnemyKillColor for EnemyDamageSource.Default and for any source without its
    /// own case.
    /// </summary>
    [SerializeField] private Color defaultKillColor = new Color(1f, 0.35f, 0.08f, 1f);
    [SerializeField] private Color bulletKillColor = new Color(1f, 0.85f, 0.25f, 1f);
    [SerializeField] private Color rocketDashKillColor = new Color(1f, 0.45f, 0.1f, 1f);
    [SerializeField] private Color headContactKillColor = new Color(1f, 0.2f, 0.2f, 1f);
    [SerializeField] private Color bibleKillColor = new Color(0.25f, 0.55f, 1f, 1f);
    [SerializeField] private Color frostWaveKillColor = new Color(0.55f, 0.9f, 1f, 1f);
    [SerializeField] private Color areaProjectileKillColor = new Color(1f, 0.55f, 0.15f, 1f);
    [SerializeField] private Color lightningKillColor = new Color(0.35f, 0.85f, 1f, 1f);

    [Header("Experience")]
    [SerializeField] private float experiencePerKill = 1f;
    /// <summary>
    /// Level n needs experiencePerLevel × n experience to reach level n + 1.
    /// </summary>
    [Min(0.01f)]
    [SerializeField] private float experiencePerLevel = 3f;

    [Header("Player Health")]
    [SerializeField] private int maxHealth = 100;
    /// <summary>
    /// Granted on every hit that lands, including the killing one. It is compared with Time.time,
    /// which follows the time scale, so the window does not run out while the game is paused.
    /// </summary>
    [SerializeField] private float hitInvulnerabilityDuration = 0.5f;
    [SerializeField] private Color hurtFlashColor = new Color(1f, 0.25f, 0.25f, 1f);
    /// <summary>
    /// Unscaled seconds; longer than PlayerDeathVfx's 1.35 s, because the effect sets
    /// Time.timeScale until it ends and would otherwise unpause the game-over menu.
    /// </summary>
    [SerializeField] private float gameOverMenuDelay = 1.5f;

    [Header("Landing")]
    [SerializeField] private bool playPlayerLandingSound = true;
    [SerializeField] private float playerLandingSoundVolume = 1f;

    /// <summary>
    /// Static so it survives a scene reload. Start reads it and clears it at once, so only the next
    /// load skips the drop.
    /// </summary>
    private static bool skipNextDropIntro;

    /// <summary>
    /// Stays between 0 and maxHealth: damage clamps at 0, and healing and AddMaxHealth clamp at the
    /// maximum.
    /// </summary>
    private int currentHealth;
    private bool isDead;
    /// <summary>
    /// Two separate guards: the dash holds this flag for as long as it runs, and invulnerableUntil
    /// is a timed window. TakeDamage ignores the hit while either one is active.
    /// </summary>
    private bool dashInvulnerable;
    private float invulnerableUntil;
    /// <summary>
    /// The fraction of a health point gathered so far; it is reset to 0 whenever regeneration is
    /// not running.
    /// </summary>
    private float regenProgress;
    /// <summary>
    /// Progress inside the current level only; each level-up subtracts that level's cost from it.
    /// </summary>
    private float experience;
    private int killCount;
    private int currentLevel = 1;
    private float elapsedGameTime;
    /// <summary>
    /// The Bring object's transform when the scene has one, otherwise this object's own transform.
    /// Used for the hurt flash and as the place where the death effect plays.
    /// </summary>
    private Transform body;
    private DamageFlash bodyFlash;

    /// <summary>
    /// Set in Awake, so the newest instance wins; OnDestroy clears it only if it still points to
    /// the object being destroyed.
    /// </summary>
    public static GameSettings Instance { get; private set; }
    /// <summary>
    /// Static gate for Update. Awake and OnDestroy set it false, BeginGameplay sets it true, and
    /// Die sets it false again, so run time and regeneration stop at death.
    /// </summary>
    public static bool HasGameplayStarted { get; private set; }

    /// <summary>
    /// Example of an upgraded property: headSpeed 6 with a head speed multiplier of 1.5 reads as 9.
    /// The multiplier is fetched on each read, so upgrades take effect at once, and without
    /// PlayerUpgradeStats the base value is returned.
    /// </summary>
    public float HeadSpeed => Upgrades != null ? headSpeed * Upgrades.HeadSpeedMultiplier : headSpeed;
    public float HeadMaxTurnAngle => headMaxTurnAngle;
    public float HeadTurnSmoothTime => headTurnSmoothTime;
    public float HeadFlipSmoothTime => headFlipSmoothTime;

    public KeyCode BindKey => bindKey;
    public float BindCooldown => Upgrades != null ? bindCooldown * Upgrades.BindCooldownMultiplier : bindCooldown;
    public float BindMinDistance => bindMinDistance;
    public float BindMaxDistance => Upgrades != null ? bindMaxDistance * Upgrades.BindMaxDistanceMultiplier : bindMaxDistance;
    public float CarryMoveSpeed => Upgrades != null ? carryMoveSpeed * Upgrades.CarryMoveSpeedMultiplier : carryMoveSpeed;
    public float CarryEnterSmoothTime => carryEnterSmoothTime;
    public float BodyRotationSmoothTime => bodyRotationSmoothTime;
    public float BodyRotationBoundSmoothTime => bodyRotationBoundSmoothTime;
    public float BodyRotationUnboundSmoothTime => bodyRotationUnboundSmoothTime;
    public float BodyRotationMaxSpeed => Upgrades != null ? bodyRotationMaxSpeed * Upgrades.BodyRotationMaxSpeedMultiplier : bodyRotationMaxSpeed;

    public KeyCode RocketDashKey => rocketDashKey;
    public float RocketDashSpeed => Upgrades != null ? rocketDashSpeed * Upgrades.HeadDashSpeedMultiplier : rocketDashSpeed;
    public float RocketDashTime => Upgrades != null ? rocketDashTime * Upgrades.RocketDashTimeMultiplier : rocketDashTime;
    public float RocketDashCooldown => Upgrades != null ? rocketDashCooldown * Upgrades.HeadDashCooldownMultiplier : rocketDashCooldown;
    public int RocketDashDamage => Upgrades != null ? Upgrades.GetRocketDashDamage(rocketDashDamage) : rocketDashDamage;
    public float RocketDashDamageRadius => Upgrades != null ? Upgrades.GetRocketDashDamageRadius(rocketDashDamageRadius) : rocketDashDamageRadius;
    public float RocketDashAreaVisualDuration => rocketDashAreaVisualDuration;
    public int RocketDashEffectSortingOrder => rocketDashEffectSortingOrder;
    public float RocketDashTrailRadius => rocketDashTrailRadius;
    public int RocketDashTrailDamage => rocketDashTrailDamage;
    public float RocketDashTrailInterval => rocketDashTrailInterval;
    public Color RocketDashTrailVisualColor => rocketDashTrailVisualColor;
    public float RocketDashSideBurstOffset => rocketDashSideBurstOffset;
    public float RocketDashSideBurstRadius => rocketDashSideBurstRadius;
    public int RocketDashSideBurstDamage => rocketDashSideBurstDamage;
    public float RocketDashSideBurstInterval => rocketDashSideBurstInterval;
    public Color RocketDashSideBurstVisualColor => rocketDashSideBurstVisualColor;
    public float RocketDashEndExplosionRadius => rocketDashEndExplosionRadius;
    public int RocketDashEndExplosionDamage => rocketDashEndExplosionDamage;
    public float RocketDashEndExplosionKnockback => rocketDashEndExplosionKnockback;
    public Color RocketDashEndExplosionVisualColor => rocketDashEndExplosionVisualColor;
    public float RocketDashAfterShieldDuration => rocketDashAfterShieldDuration;
    public Color RocketDashAfterShieldVisualColor => rocketDashAfterShieldVisualColor;

    public GameObject BasicBulletPrefab => basicBulletPrefab;
    public int BasicBulletDamage => basicBulletDamage;
    public float BasicBulletSpeed => basicBulletSpeed;
    public float BasicBulletLifetime => basicBulletLifetime;
    public float BasicShootCooldown => basicShootCooldown;
    public float BasicShotRecoilForce => basicShotRecoilForce;
    public Color BasicBulletFinalImpactColor => basicBulletFinalImpactColor;
    public float BasicBulletFinalImpactDuration => basicBulletFinalImpactDuration;
    public float BasicBulletFinalImpactRadius => basicBulletFinalImpactRadius;
    public float BasicBulletFinalImpactRingWidth => basicBulletFinalImpactRingWidth;
    public int BasicBulletFinalImpactParticleSortingOrder => basicBulletFinalImpactParticleSortingOrder;
    public int BasicBulletFinalImpactRingSortingOrder => basicBulletFinalImpactRingSortingOrder;

    public bool FrostWaveUnlockedAtStart => frostWaveUnlockedAtStart;
    public bool FrostWaveCastImmediatelyOnStart => frostWaveCastImmediatelyOnStart;
    public int FrostWaveDamage => frostWaveDamage;
    public float FrostWaveMaxRadius => frostWaveMaxRadius;
    public float FrostWaveSpeed => frostWaveSpeed;
    public float FrostWaveCooldown => frostWaveCooldown;
    public float FrostWaveSlowMultiplier => frostWaveSlowMultiplier;
    public float FrostWaveSlowDuration => frostWaveSlowDuration;
    public float FrostWaveThickness => frostWaveThickness;
    public int FrostWaveCirclePoints => frostWaveCirclePoints;
    public int FrostWaveSortingOrder => frostWaveSortingOrder;
    public Color FrostWaveColor => frostWaveColor;
    public Material FrostWaveMaterial => frostWaveMaterial;

    public bool BibleUnlockedAtStart => bibleUnlockedAtStart;
    public GameObject BiblePrefab => biblePrefab;
    public int BibleCount => bibleCount;
    public int BibleDamage => bibleDamage;
    public float BibleRadius => bibleRadius;
    public float BibleRotationSpeed => bibleRotationSpeed;
    public float BibleActiveTime => bibleActiveTime;
    public float BibleCooldown => bibleCooldown;
    public float BibleHitCooldown => bibleHitCooldown;
    public Vector2 BibleSize => bibleSize;
    public Color BibleFallbackColor => bibleFallbackColor;
    public int BibleSortingOrder => bibleSortingOrder;
    public float BibleScaleOutDuration => bibleScaleOutDuration;

    public GameObject AreaProjectilePrefab => areaProjectilePrefab;
    public int AreaProjectileDamage => areaProjectileDamage;
    public float AreaProjectileExplosionRadius => areaProjectileExplosionRadius;
    public float AreaProjectileCooldown => areaProjectileCooldown;
    public float AreaProjectileSpeed => areaProjectileSpeed;
    public float AreaProjectileMaxDistance => areaProjectileMaxDistance;
    public float AreaProjectileSize => areaProjectileSize;
    public int AreaProjectileSortingOrder => areaProjectileSortingOrder;
    public Color AreaProjectileColor => areaProjectileColor;
    public Color AreaProjectileExplosionColor => areaProjectileExplosionColor;
    public float AreaProjectileExplosionVisualDuration => areaProjectileExplosionVisualDuration;
    public float AreaProjectileExplosionRingWidth => areaProjectileExplosionRingWidth;
    public int AreaProjectileExplosionSortingOrder => areaProjectileExplosionSortingOrder;

    public bool LightningCastImmediatelyOnStart => lightningCastImmediatelyOnStart;
    public int LightningDamage => lightningDamage;
    public int LightningTargetCount => lightningTargetCount;
    public float LightningRange => lightningRange;
    public float LightningChainRange => lightningChainRange;
    public float LightningCooldown => lightningCooldown;
    public float LightningJumpDelay => lightningJumpDelay;
    public float LightningVisualDuration => lightningVisualDuration;
    public float LightningLineWidth => lightningLineWidth;
    public int LightningSegments => lightningSegments;
    public float LightningJitter => lightningJitter;
    public float LightningFlickerInterval => lightningFlickerInterval;
    public Color LightningColor => lightningColor;
    public Material LightningMaterial => lightningMaterial;
    public int LightningSortingOrder => lightningSortingOrder;

    public Color CriticalDamageFlashColor => criticalDamageFlashColor;
    public bool PlayPlayerLandingSound => playPlayerLandingSound;
    public float PlayerLandingSoundVolume => playerLandingSoundVolume;

    /// <summary>
    /// Read on each use, so a missing GlobalUIConfig simply gives null and the engine's font.
    /// </summary>
    public TMP_FontAsset DefaultUIFont
    {
        get
        {
            GlobalUIConfig config = GlobalUIConfig.LoadDefault();
            return config != null ? config.DefaultFont : null;
        }
    }

    public float ElapsedGameTime => elapsedGameTime;
    public int KillCount => killCount;
    public int CurrentLevel => currentLevel;
    public int MaxHealth => maxHealth;
    public int CurrentHealth => currentHealth;

    /// <summary>
    /// Looked up again on every access, so each property checks for null on its own and falls back
    /// to the plain field when the scene has no PlayerUpgradeStats.
    /// </summary>
    private static PlayerUpgradeStats Upgrades => PlayerUpgradeStats.Instance;

    /// <summary>
    /// Called by the game-over menu before it reloads the scene; the flag is static so it survives
    /// the reload and the next Start places the player as landed instead of replaying the drop.
    /// </summary>
    public static void SkipNextDropIntro()
    {
        skipNextDropIntro = true;
    }

    private void Awake()
    {
        Instance = this;
        // Reset here because the static value carries over from the previous scene, which may have
        // ended mid-run.
        HasGameplayStarted = false;
        currentHealth = maxHealth;

        // Falls back to this object's transform, so body is never null for GetBodyFlash and Die.
        Bring bring = FindAnyObjectByType<Bring>();
        body = bring != null ? bring.transform : transform;

        PlayerDropIntro intro = FindAnyObjectByType<PlayerDropIntro>();
        if (intro != null)
        {
            // Runs in Awake, so the player is prepared before any Start method, including this
            // class's own.
            intro.PrepareHiddenForLanding(this);
        }
    }

    /// <summary>
    /// Three paths. With no PlayerDropIntro in the scene, gameplay begins right away. When
    /// SkipNextDropIntro was called before a reload, the player is placed as landed one frame later
    /// and gameplay begins. Otherwise the intro plays.
    /// </summary>
    private void Start()
    {
        // Copied to a local and cleared before branching, so the skip applies to exactly one scene
        // load.
        bool skipIntro = skipNextDropIntro;
        skipNextDropIntro = false;

        PlayerDropIntro intro = FindAnyObjectByType<PlayerDropIntro>();
        if (intro == null)
        {
            BeginGameplay();
        }
        else if (skipIntro)
        {
            StartCoroutine(PlaceLandedNextFrame(intro));
        }
        else
        {
            // BeginGameplay is not called on this path. Until something calls it, Update returns
            // early, so the run timer and regeneration stay still during the intro.
            intro.Play(this);
        }
    }

    /// <summary>
    /// Waits one frame because placing the player binds the body, and Bring.Bind only works once
    /// Bring.Start has cached its joint and settings.
    /// </summary>
    private IEnumerator PlaceLandedNextFrame(PlayerDropIntro intro)
    {
        yield return null;
        intro.PlacePlayerAfterLanding(this);
        BeginGameplay();
    }

    /// <summary>
    /// The instance check stops an older object, destroyed after a newer one's Awake, from clearing
    /// the newer Instance and gameplay flag.
    /// </summary>
    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
            HasGameplayStarted = false;
        }
    }

    private void Update()
    {
        if (!HasGameplayStarted)
        {
            return;
        }

        // Scaled delta time, so time spent at time scale 0 is not counted in the run time.
        elapsedGameTime += Time.deltaTime;
        UpdateRegeneration();
    }

    public void BeginGameplay()
    {
        HasGameplayStarted = true;
    }

    /// <summary>
    /// Example with experiencePerLevel 3: level 1 costs 3 and level 2 costs 6. Starting at 0 and
    /// gaining 10, the loop goes 10 to 7 (level 2), then 7 to 1 (level 3), and stops because 1 is
    /// less than 9. That gives two levels and two upgrade points.
    /// </summary>
    public void RegisterEnemyKill()
    {
        killCount++;
        float multiplier = Upgrades != null ? Upgrades.XPGainMultiplier : 1f;
        experience += experiencePerKill * multiplier;

        // Leftover experience carries over, so one big gain can raise several levels.
        while (experience >= experiencePerLevel * currentLevel)
        {
            experience -= experiencePerLevel * currentLevel;
            currentLevel++;

            // Looks on this object first, then anywhere in the scene, once for each level gained.
            // With no PlayerUpgradeSystem the level still rises, but no point is given.
            PlayerUpgradeSystem upgradeSystem = GetComponent<PlayerUpgradeSystem>();
            if (upgradeSystem == null)
            {
                upgradeSystem = FindAnyObjectByType<PlayerUpgradeSystem>();
            }

            if (upgradeSystem != null)
            {
                upgradeSystem.AddUpgradePoint();
            }
        }
    }

    /// <summary>
    /// Returns true on a critical hit and raises the damage in place, so EnemyHealth can flash the
    /// critical colour.
    /// </summary>
    public bool RollPlayerCritical(ref int damage)
    {
        // The chance is the base chance times the upgrade multiplier, for example 0.1 × 1.5 =
        // 0.15. The hit is critical when Random.value is below it, so a chance of zero or less
        // never crits.
        float chance = criticalChance * (Upgrades != null ? Upgrades.CriticalChanceMultiplier : 1f);
        if (Random.value >= Mathf.Clamp01(chance))
        {
            return false;
        }

        float factor = criticalDamageFactor * (Upgrades != null ? Upgrades.CriticalDamageMultiplier : 1f);
        // Example: damage 10 with factor 2 × 1.25 = 2.5 becomes 25. The result is rounded to a
        // whole number, since damage is an int.
        damage = Mathf.RoundToInt(damage * Mathf.Max(1f, factor));
        return true;
    }

    /// <summary>
    /// Picks the colour EnemyHealth uses for a kill, based on the source of the killing hit.
    /// </summary>
    public Color GetEnemyKillColor(EnemyDamageSource source)
    {
        switch (source)
        {
            case EnemyDamageSource.Bullet: return bulletKillColor;
            case EnemyDamageSource.RocketDash: return rocketDashKillColor;
            case EnemyDamageSource.HeadContact: return headContactKillColor;
            case EnemyDamageSource.Bible: return bibleKillColor;
            case EnemyDamageSource.FrostWave: return frostWaveKillColor;
            case EnemyDamageSource.AreaProjectile: return areaProjectileKillColor;
            case EnemyDamageSource.Lightning: return lightningKillColor;
            default: return defaultKillColor;
        }
    }

    /// <summary>
    /// Held by the dash for its whole length; kept apart from the timed window so ending a dash
    /// does not cancel an after-dash shield.
    /// </summary>
    public void SetInvulnerable(bool value)
    {
        dashInvulnerable = value;
    }

    public void GrantTemporaryInvulnerability(float seconds)
    {
        // Max keeps whichever window ends later, so a short grant never cuts an existing longer
        // shield short. For example, with 1 s of shield left, granting 0.5 s changes nothing.
        invulnerableUntil = Mathf.Max(invulnerableUntil, Time.time + seconds);
    }

    /// <summary>
    /// A coroutine because enemies start it with StartCoroutine. The hit lands at once; the death
    /// sequence runs on this object, so it goes on when the enemy that started the hit is gone.
    /// </summary>
    public IEnumerator TakeDamage(int damage)
    {
        // An ignored hit returns before anything changes: no health loss, no sound and no new
        // invulnerability window.
        if (isDead || dashInvulnerable || Time.time < invulnerableUntil)
        {
            yield break;
        }

        // Clamped at 0 so the death check below can test for exactly 0.
        currentHealth = Mathf.Max(0, currentHealth - damage);
        // With a positive duration, further hits in the same frame or shortly after are ignored by
        // the guard above, so several enemies touching at once land only one hit.
        GrantTemporaryInvulnerability(hitInvulnerabilityDuration);
        // Plays on the killing hit as well, before Die runs.
        GameAudioController.PlaySound(GameSoundId.PlayerHurt);
        if (currentHealth == 0)
        {
            // No hurt flash on the killing hit: PlayerDeathVfx keeps the sprites' colours of this
            // moment as their own and fades them out from there.
            Die();
            yield break;
        }

        GetBodyFlash().Flash(hurtFlashColor);
    }

    /// <summary>
    /// A positive amount raises both the maximum and current health, for example 100/60 plus 20
    /// gives 120/80. A negative amount only lowers the maximum, never below 1, and current health
    /// is clamped to it, so 100/90 minus 30 gives 70/70.
    /// </summary>
    public void AddMaxHealth(int amount)
    {
        maxHealth = Mathf.Max(1, maxHealth + amount);
        currentHealth = Mathf.Clamp(currentHealth + Mathf.Max(0, amount), 0, maxHealth);
    }

    /// <summary>
    /// Negative amounts heal nothing, and the result is capped at maxHealth. Does nothing after
    /// death.
    /// </summary>
    public void Heal(int amount)
    {
        if (isDead)
        {
            return;
        }

        currentHealth = Mathf.Min(maxHealth, currentHealth + Mathf.Max(0, amount));
    }

    /// <summary>
    /// Gathers fractional regeneration until a whole point is due, since health is whole numbers.
    /// </summary>
    private void UpdateRegeneration()
    {
        // The rate comes from upgrades only and is 0 without PlayerUpgradeStats. Resetting the
        // progress on the early exit stops a leftover fraction from carrying into the next time
        // health drops.
        float rate = Upgrades != null ? Upgrades.HealthRegenPerSecond : 0f;
        if (isDead || rate <= 0f || currentHealth >= maxHealth)
        {
            regenProgress = 0f;
            return;
        }

        // Example: at 0.5 per second, progress reaches 1 after two seconds, one point is healed
        // and any remainder above 1 is kept.
        regenProgress += rate * Time.deltaTime;
        int points = Mathf.FloorToInt(regenProgress);
        if (points > 0)
        {
            regenProgress -= points;
            Heal(points);
        }
    }

    /// <summary>
    /// Created on first use and cached. A DamageFlash is added to the body if it has none, so the
    /// hurt flash always has a component to run on.
    /// </summary>
    private DamageFlash GetBodyFlash()
    {
        if (bodyFlash == null)
        {
            bodyFlash = body.GetComponent<DamageFlash>();
            if (bodyFlash == null)
            {
                bodyFlash = body.gameObject.AddComponent<DamageFlash>();
            }
        }

        return bodyFlash;
    }

    /// <summary>
    /// isDead makes later TakeDamage and Heal calls do nothing, and clearing HasGameplayStarted
    /// stops the timer and regeneration in Update.
    /// </summary>
    private void Die()
    {
        isDead = true;
        HasGameplayStarted = false;
        PlayerDeathVfx.Play(body.position, transform);
        StartCoroutine(ShowGameOverAfterDeath());
    }

    private IEnumerator ShowGameOverAfterDeath()
    {
        float elapsed = 0f;
        while (elapsed < gameOverMenuDelay)
        {
            // Counted with unscaled delta time, so the wait keeps going whatever the time scale is
            // while the death effect plays.
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        // Uses a menu already in the scene, or adds one to this object, so Show always has a
        // target.
        PlayerGameOverMenu menu = FindAnyObjectByType<PlayerGameOverMenu>();
        if (menu == null)
        {
            menu = gameObject.AddComponent<PlayerGameOverMenu>();
        }

        menu.Show(this);
    }
}
