/*
 * Runs a repeating frost wave. Once the ability is unlocked and gameplay has started, Update
 * counts down a cooldown, which stays paused while casting or while the Bring component's bind
 * flag is set, and then starts CastWave. CastWave grows a circle drawn by a LineRenderer until it
 * reaches the max radius. Each frame the ring damages enemies in a band one ring-thickness wide at
 * its edge, hitting each enemy once per cast, and slows the enemy's enemyAI speed for a set time.
 * Tuning values come from GameSettings, adjusted by PlayerUpgradeStats when present, with
 * hard-coded defaults when GameSettings is missing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FrostWaveAbility : MonoBehaviour
{
    private LineRenderer lineRenderer;
    private Bring bring;
    private float cooldownRemaining;
    private bool isCasting;
    private bool isUnlocked;

    /// <summary>
    /// Enemies already hit by the current cast. The set is cleared at the start of each cast.
    /// </summary>
    private readonly HashSet<EnemyHealth> damagedEnemies = new HashSet<EnemyHealth>();
    /// <summary>
    /// Speed each enemy had before its first active slow, so repeated slows scale from the unslowed
    /// value instead of compounding.
    /// </summary>
    private readonly Dictionary<enemyAI, float> originalEnemySpeeds = new Dictionary<enemyAI, float>();
    /// <summary>
    /// Running restore coroutine for each enemy, so a new hit restarts that enemy's timer.
    /// </summary>
    private readonly Dictionary<enemyAI, Coroutine> activeSlowEffects = new Dictionary<enemyAI, Coroutine>();

    public bool IsUnlocked => isUnlocked;

    void Awake()
    {
        bring = FindAnyObjectByType<Bring>();
        lineRenderer = gameObject.AddComponent<LineRenderer>();
        lineRenderer.loop = true;
        lineRenderer.useWorldSpace = true;
        lineRenderer.enabled = false;
        // ApplySettings returns early while GameSettings.Instance is null, so Start calls it
        // again.
        ApplySettings(GameSettings.Instance);
    }

    void Start()
    {
        ApplySettings(GameSettings.Instance);

        PlayerUpgradeStats upgradeStats = PlayerUpgradeStats.Instance;
        // Unlocks either from the settings flag or from an unlock already recorded in
        // PlayerUpgradeStats.
        if (IsUnlockedAtStart() || (upgradeStats != null && upgradeStats.FrostWaveUnlocked))
        {
            UnlockAbility();
        }
    }

    void Update()
    {
        PlayerUpgradeStats upgradeStats = PlayerUpgradeStats.Instance;
        // Polled every frame, so an unlock recorded in PlayerUpgradeStats takes effect here too.
        if (!isUnlocked && upgradeStats != null && upgradeStats.FrostWaveUnlocked)
        {
            UnlockAbility();
        }

        if (!isUnlocked)
        {
            return;
        }

        if (!GameSettings.HasGameplayStarted)
        {
            return;
        }

        if (isCasting)
        {
            return;
        }

        // While bound, the cooldown does not tick.
        if (IsBound())
        {
            return;
        }

        cooldownRemaining -= Time.deltaTime;

        if (cooldownRemaining <= 0f)
        {
            // StartCoroutine runs CastWave up to its first yield right away, so isCasting is
            // already true on the next frame and a second wave cannot start.
            StartCoroutine(CastWave());
        }
    }

    public void UnlockAbility()
    {
        if (isUnlocked)
        {
            return;
        }

        PlayerUpgradeStats upgradeStats = PlayerUpgradeStats.Instance;
        if (upgradeStats != null)
        {
            // Records the unlock in PlayerUpgradeStats so its flag reports it from then on.
            upgradeStats.UnlockFrostWave();
        }

        isUnlocked = true;
        // With cast-on-start enabled, or with no GameSettings, the first wave fires on the next
        // eligible frame. Otherwise it waits a full cooldown.
        cooldownRemaining = ShouldCastImmediatelyOnStart() ? 0f : GetCooldown();
    }

    public void ApplySettings(GameSettings settings)
    {
        if (settings == null || lineRenderer == null)
        {
            return;
        }

        lineRenderer.positionCount = settings.FrostWaveCirclePoints;
        lineRenderer.startWidth = GetThickness();
        lineRenderer.endWidth = GetThickness();
        lineRenderer.sortingOrder = settings.FrostWaveSortingOrder;
        lineRenderer.startColor = settings.FrostWaveColor;
        lineRenderer.endColor = settings.FrostWaveColor;

        if (settings.FrostWaveMaterial != null)
        {
            lineRenderer.material = settings.FrostWaveMaterial;
        }
    }

    IEnumerator CastWave()
    {
        isCasting = true;
        // The cooldown is reset here, but Update skips the countdown while isCasting, so it only
        // starts running once the wave ends.
        cooldownRemaining = GetCooldown();
        damagedEnemies.Clear();

        ApplySettings(GameSettings.Instance);
        lineRenderer.enabled = true;
        GameAudioController.PlaySound(GameSoundId.FrostWaveCast);

        float radius = 0f;

        // Max radius and speed are re-read every frame, so upgrades affect a wave in progress.
        // Example: speed 8 and max radius 5 take about 0.63 s.
        while (radius < GetMaxRadius())
        {
            radius += GetWaveSpeed() * Time.deltaTime;
            DrawWave(radius);
            DamageEnemiesOnRing(radius);
            yield return null;
        }

        lineRenderer.enabled = false;
        isCasting = false;
    }

    private void DamageEnemiesOnRing(float radius)
    {
        // The overlap returns colliders anywhere in the full disc. The distance check below keeps
        // only enemies whose transform lies in the outer band.
        Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position, radius);

        float innerRadius = Mathf.Max(0f, radius - GetThickness());
        float innerRadiusSqr = innerRadius * innerRadius;

        foreach (Collider2D hit in hits)
        {
            // An enemy with several colliders maps to one EnemyHealth, and the set stops it from
            // being hit twice in one cast.
            EnemyHealth enemy = hit.GetComponentInParent<EnemyHealth>();
            if (enemy == null || damagedEnemies.Contains(enemy))
            {
                continue;
            }

            float distanceSqr = ((Vector2)enemy.transform.position - (Vector2)transform.position).sqrMagnitude;
            // Example: radius 3 and thickness 0.5 give an inner radius of 2.5, so an enemy centre
            // 2 units away is skipped this frame.
            if (distanceSqr < innerRadiusSqr)
            {
                continue;
            }

            enemy.TakeDamage(GetDamage(), EnemyDamageSource.FrostWave);
            ApplySlow(enemy);
            damagedEnemies.Add(enemy);
        }
    }

    private void ApplySlow(EnemyHealth enemyHealth)
    {
        enemyAI enemy = enemyHealth.GetComponentInParent<enemyAI>();
        if (enemy == null)
        {
            return;
        }

        if (!originalEnemySpeeds.ContainsKey(enemy))
        {
            // Recorded only the first time, so the base speed survives overlapping slows.
            originalEnemySpeeds[enemy] = enemy.speed;
        }

        if (activeSlowEffects.TryGetValue(enemy, out Coroutine activeSlow))
        {
            StopCoroutine(activeSlow);
        }

        // Example: base speed 4 and multiplier 0.5 give a speed of 2 until the restore runs.
        enemy.speed = originalEnemySpeeds[enemy] * GetSlowMultiplier();
        activeSlowEffects[enemy] = StartCoroutine(RemoveSlowAfterDelay(enemy));
    }

    private IEnumerator RemoveSlowAfterDelay(enemyAI enemy)
    {
        // The duration is read when the slow starts, not when it ends.
        yield return new WaitForSeconds(GetSlowDuration());

        // Speed is restored only if the enemy still exists. Both entries are removed either way,
        // so the next slow records a fresh base speed.
        if (enemy != null && originalEnemySpeeds.TryGetValue(enemy, out float originalSpeed))
        {
            enemy.speed = originalSpeed;
        }

        activeSlowEffects.Remove(enemy);
        originalEnemySpeeds.Remove(enemy);
    }

    private void DrawWave(float radius)
    {
        int points = GetCirclePoints();
        if (lineRenderer.positionCount != points)
        {
            lineRenderer.positionCount = points;
        }

        for (int i = 0; i < points; i++)
        {
            // Angles are evenly spaced: with 96 points each step is 2π/96 radians. The renderer's
            // loop flag closes the circle.
            float angle = i * Mathf.PI * 2f / points;
            Vector3 pos = transform.position + new Vector3(
                Mathf.Cos(angle),
                Mathf.Sin(angle)
            ) * radius;

            lineRenderer.SetPosition(i, pos);
        }
    }

    private int GetDamage()
    {
        PlayerUpgradeStats upgradeStats = PlayerUpgradeStats.Instance;
        int damage = GameSettings.Instance != null
            ? GameSettings.Instance.FrostWaveDamage
            : 20;

        // Each getter below takes the GameSettings value, or a default when settings are missing,
        // and then lets PlayerUpgradeStats adjust it when present.
        return upgradeStats != null ? upgradeStats.GetFrostWaveDamage(damage) : damage;
    }

    private float GetMaxRadius()
    {
        PlayerUpgradeStats upgradeStats = PlayerUpgradeStats.Instance;
        float radius = GameSettings.Instance != null
            ? GameSettings.Instance.FrostWaveMaxRadius
            : 5f;

        return upgradeStats != null ? upgradeStats.GetFrostWaveRadius(radius) : radius;
    }

    private float GetWaveSpeed()
    {
        PlayerUpgradeStats upgradeStats = PlayerUpgradeStats.Instance;
        float speed = GameSettings.Instance != null
            ? GameSettings.Instance.FrostWaveSpeed
            : 8f;

        return upgradeStats != null ? upgradeStats.GetFrostWaveSpeed(speed) : speed;
    }

    private float GetCooldown()
    {
        PlayerUpgradeStats upgradeStats = PlayerUpgradeStats.Instance;
        float cooldown = GameSettings.Instance != null
            ? GameSettings.Instance.FrostWaveCooldown
            : 5f;

        return upgradeStats != null ? upgradeStats.GetFrostWaveCooldown(cooldown) : cooldown;
    }

    private float GetSlowMultiplier()
    {
        PlayerUpgradeStats upgradeStats = PlayerUpgradeStats.Instance;
        float slow = GameSettings.Instance != null
            ? GameSettings.Instance.FrostWaveSlowMultiplier
            : 0.5f;

        return upgradeStats != null ? upgradeStats.GetFrostWaveSlowMultiplier(slow) : slow;
    }

    private float GetSlowDuration()
    {
        PlayerUpgradeStats upgradeStats = PlayerUpgradeStats.Instance;
        float duration = GameSettings.Instance != null
            ? GameSettings.Instance.FrostWaveSlowDuration
            : 2f;

        return upgradeStats != null ? upgradeStats.GetFrostWaveSlowDuration(duration) : duration;
    }

    private float GetThickness()
    {
        // Thickness is floored at 0.01 and is not adjusted by upgrades.
        return GameSettings.Instance != null
            ? Mathf.Max(0.01f, GameSettings.Instance.FrostWaveThickness)
            : 0.5f;
    }

    private int GetCirclePoints()
    {
        return GameSettings.Instance != null
            ? GameSettings.Instance.FrostWaveCirclePoints
            : 96;
    }

    private bool IsUnlockedAtStart()
    {
        return GameSettings.Instance != null && GameSettings.Instance.FrostWaveUnlockedAtStart;
    }

    private bool ShouldCastImmediatelyOnStart()
    {
        // Casts immediately by default when settings are missing.
        return GameSettings.Instance == null || GameSettings.Instance.FrostWaveCastImmediatelyOnStart;
    }

    private bool IsBound()
    {
        // The lookup is retried on each call while no Bring has been found.
        if (bring == null)
        {
            bring = FindAnyObjectByType<Bring>();
        }

        return bring != null && bring.bind;
    }
}
