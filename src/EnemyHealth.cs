/*
 * Tracks an enemy's hit points and runs its death. TakeDamage subtracts damage, which may be
 * raised by a critical roll for non-default sources, and flashes the sprite. At zero or below it
 * marks the enemy dead once, counts the kill, plays a sound, spawns particle bursts, disables
 * colliders, physics and AI, and starts the dissolve whose callback destroys the object. While the
 * enemy is alive, LateUpdate moves it back whenever DragonArenaBounds rejects its position, using
 * the last allowed position seen. The isDead flag stops any further damage, health scaling or
 * position correction after death.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyHealth : MonoBehaviour
{
    /// <summary>
    /// Starting health. ApplyMaxHealthMultiplier rescales it and refills current health.
    /// </summary>
    [SerializeField] private int maxHealth = 30;
    [SerializeField] private List<DeathEffectSettings> deathEffects = new List<DeathEffectSettings>();
    [Min(0f)]
    [SerializeField] private float deathEffectDestroyDelayPadding = 0.5f;

    [Header("Shader Death")]
    [Min(0.01f)]
    [SerializeField] private float shaderDeathDuration = 0.35f;
    [SerializeField] private Color fallbackShaderDeathEdgeColor = new Color(1f, 0.35f, 0.08f, 1f);
    [Range(0f, 0.5f)]
    [SerializeField] private float shaderDeathEdgeWidth = 0.08f;
    [Min(1f)]
    [SerializeField] private float shaderDeathNoiseScale = 35f;

    private int currentHealth;
    private bool isDead;
    private DamageFlash damageFlash;
    private EnemyDeathShaderAnimator deathShaderAnimator;
    private Rigidbody2D enemyRigidbody;
    /// <summary>
    /// Last position the arena bounds accepted. The flag tells a stored value apart from the
    /// default zero vector.
    /// </summary>
    private Vector2 lastAllowedPosition;
    private bool hasLastAllowedPosition;

    void Awake()
    {
        currentHealth = maxHealth;
        // Adds DamageFlash when it is missing, so TakeDamage can call Flash without a null check.
        damageFlash = GetComponent<DamageFlash>();
        if (damageFlash == null)
        {
            damageFlash = gameObject.AddComponent<DamageFlash>();
        }

        deathShaderAnimator = GetComponent<EnemyDeathShaderAnimator>();
        if (deathShaderAnimator == null)
        {
            deathShaderAnimator = gameObject.AddComponent<EnemyDeathShaderAnimator>();
        }

        // The search includes parents, so the body may sit on an ancestor. When no body exists,
        // positions are read from and written to the transform.
        enemyRigidbody = GetComponentInParent<Rigidbody2D>();
        RememberAllowedPosition();
    }

    void LateUpdate()
    {
        if (isDead)
        {
            return;
        }

        // Runs in LateUpdate, after the Update-driven movement in enemyAI, so this correction sees
        // the position from this frame's move.
        KeepOutOfForbiddenZones();
    }

    public void TakeDamage(int damage, EnemyDamageSource source = EnemyDamageSource.Default)
    {
        if (isDead)
        {
            return;
        }

        // Damage is passed by ref so the critical roll can change it in place before it is
        // subtracted.
        bool criticalHit = TryApplyCriticalDamage(source, ref damage);

        currentHealth -= damage;
        damageFlash.Flash(criticalHit && GameSettings.Instance != null
            ? GameSettings.Instance.CriticalDamageFlashColor
            : Color.white);

        // isDead is set before StartDeath, so any later hit returns at the top and death runs only
        // once.
        if (currentHealth <= 0)
        {
            isDead = true;
            StartDeath(source);
        }
    }

    public void ApplyMaxHealthMultiplier(float multiplier)
    {
        if (isDead)
        {
            return;
        }

        // Example: maxHealth 30 with multiplier 1.5 gives 45. Multipliers of 0 or less are floored
        // at 0.01, and the result never drops below 1.
        multiplier = Mathf.Max(0.01f, multiplier);
        maxHealth = Mathf.Max(1, Mathf.RoundToInt(maxHealth * multiplier));
        currentHealth = maxHealth;
    }

    private void StartDeath(EnemyDamageSource source)
    {
        if (GameSettings.Instance != null)
        {
            GameSettings.Instance.RegisterEnemyKill();
        }

        GameAudioController.PlaySoundAt(GameSoundId.EnemyDeath, transform.position);

        SpawnDeathEffect();
        // Colliders and physics are turned off before the dissolve, so the dying enemy stops
        // colliding and being pushed while it fades.
        DisableEnemyDuringDeath();

        if (deathShaderAnimator != null)
        {
            deathShaderAnimator.Play(
                shaderDeathDuration,
                GetDeathEdgeColor(source),
                shaderDeathEdgeWidth,
                shaderDeathNoiseScale,
                () => Destroy(gameObject)
            );
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private bool TryApplyCriticalDamage(EnemyDamageSource source, ref int damage)
    {
        if (GameSettings.Instance == null || !CanSourceCrit(source))
        {
            return false;
        }

        return GameSettings.Instance.RollPlayerCritical(ref damage);
    }

    private bool CanSourceCrit(EnemyDamageSource source)
    {
        // Only the Default source is excluded from critical hits.
        return source != EnemyDamageSource.Default;
    }

    private Color GetDeathEdgeColor(EnemyDamageSource source)
    {
        // The edge colour comes from the settings per damage source. The serialized colour is used
        // only when no settings exist.
        if (GameSettings.Instance != null)
        {
            return GameSettings.Instance.GetEnemyKillColor(source);
        }

        return fallbackShaderDeathEdgeColor;
    }

    private void DisableEnemyDuringDeath()
    {
        Collider2D[] colliders = GetComponentsInChildren<Collider2D>();
        foreach (Collider2D enemyCollider in colliders)
        {
            enemyCollider.enabled = false;
        }

        Rigidbody2D[] rigidbodies = GetComponentsInChildren<Rigidbody2D>();
        foreach (Rigidbody2D body in rigidbodies)
        {
            body.velocity = Vector2.zero;
            body.angularVelocity = 0f;
            body.simulated = false;
        }

        // Disables the movement and ranged scripts on this object. enemyAI's OnDisable also pauses
        // its animations.
        enemyAI movement = GetComponent<enemyAI>();
        if (movement != null)
        {
            movement.enabled = false;
        }

        MageEnemy ranged = GetComponent<MageEnemy>();
        if (ranged != null)
        {
            ranged.enabled = false;
        }
    }

    private void KeepOutOfForbiddenZones()
    {
        DragonArenaBounds bounds = DragonArenaBounds.Instance;
        Vector2 currentPosition = GetCurrentPosition();

        // Inside the allowed area: remember this position and leave it unchanged.
        if (bounds.IsEnemyPositionAllowed(currentPosition))
        {
            lastAllowedPosition = currentPosition;
            hasLastAllowedPosition = true;
            return;
        }

        // Falls back to the current position when no allowed position has been seen yet, for
        // example when the enemy starts inside a forbidden zone.
        Vector2 fallbackPosition = hasLastAllowedPosition
            ? lastAllowedPosition
            : currentPosition;

        // The bounds clamp a move from the fallback toward the current position, and the result is
        // applied to both body and transform.
        Vector2 safePosition = bounds.ClampEnemyMovement(fallbackPosition, currentPosition);
        ApplyPosition(safePosition);

        // Stored only if the clamped result is itself allowed, so a forbidden position never
        // becomes the fallback.
        if (bounds.IsEnemyPositionAllowed(safePosition))
        {
            lastAllowedPosition = safePosition;
            hasLastAllowedPosition = true;
        }
    }

    private void RememberAllowedPosition()
    {
        DragonArenaBounds bounds = DragonArenaBounds.Instance;
        Vector2 currentPosition = GetCurrentPosition();

        if (bounds.IsEnemyPositionAllowed(currentPosition))
        {
            lastAllowedPosition = currentPosition;
            hasLastAllowedPosition = true;
        }
    }

    private Vector2 GetCurrentPosition()
    {
        // Reads from the rigidbody when present so the check matches the physics position.
        return enemyRigidbody != null
            ? enemyRigidbody.position
            : (Vector2)transform.position;
    }

    private void ApplyPosition(Vector2 position)
    {
        if (enemyRigidbody != null)
        {
            // Velocity is zeroed so the body does not keep moving back toward the rejected spot.
            // The transform is set as well so both agree this frame.
            enemyRigidbody.velocity = Vector2.zero;
            enemyRigidbody.angularVelocity = 0f;
            enemyRigidbody.position = position;
        }

        transform.position = position;
    }

    private void SpawnDeathEffect()
    {
        foreach (DeathEffectSettings deathEffectSettings in deathEffects)
        {
            if (!ShouldSpawnDeathEffect(deathEffectSettings))
            {
                continue;
            }

            ParticleSystem effect = Instantiate(
                deathEffectSettings.prefab,
                transform.position,
                Quaternion.identity
            );

            // Stopping and clearing first, then zeroing the rates and replacing the bursts with
            // one burst at time 0, makes each spawn emit the rolled count instead of the prefab's
            // own emission.
            effect.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            ConfigureParticleCount(effect, GetParticleCount(deathEffectSettings));
            effect.Play(true);
            // Destroyed after the longest child system lifetime plus the padding.
            Destroy(effect.gameObject, GetEffectLifetime(effect) + deathEffectDestroyDelayPadding);
        }
    }

    private bool ShouldSpawnDeathEffect(DeathEffectSettings deathEffectSettings)
    {
        // Random.value lies in the range 0 to 1 inclusive, so a chance of 1 always spawns and a
        // chance of 0 spawns only on a roll of exactly 0.
        return deathEffectSettings != null
            && deathEffectSettings.prefab != null
            && Random.value <= deathEffectSettings.spawnChance;
    }

    private int GetParticleCount(DeathEffectSettings deathEffectSettings)
    {
        // Swapped bounds are tolerated. The integer Random.Range excludes its maximum, hence the
        // +1. Example: min 20 and max 10 give a count from 10 to 20.
        int min = Mathf.Min(deathEffectSettings.minParticles, deathEffectSettings.maxParticles);
        int max = Mathf.Max(deathEffectSettings.minParticles, deathEffectSettings.maxParticles);
        return Random.Range(min, max + 1);
    }

    private void ConfigureParticleCount(ParticleSystem particleSystem, int particleCount)
    {
        ParticleSystem.EmissionModule emission = particleSystem.emission;
        emission.rateOverTime = 0f;
        emission.rateOverDistance = 0f;
        emission.SetBursts(new[]
        {
            new ParticleSystem.Burst(0f, (short)Mathf.Clamp(particleCount, 0, short.MaxValue))
        });
    }

    private float GetEffectLifetime(ParticleSystem root)
    {
        float lifetime = 0f;
        ParticleSystem[] systems = root.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem system in systems)
        {
            ParticleSystem.MainModule main = system.main;
            // Takes the largest value of duration plus max start delay plus max start lifetime
            // over the root and all its children. Example: 1 + 0.2 + 1.5 gives 2.7 s.
            lifetime = Mathf.Max(
                lifetime,
                main.duration + main.startDelay.constantMax + main.startLifetime.constantMax
            );
        }

        return lifetime;
    }

    /// <summary>
    /// Inspector entry for one death effect. Each entry is rolled independently when the enemy
    /// dies.
    /// </summary>
    [System.Serializable]
    private class DeathEffectSettings
    {
        public ParticleSystem prefab;

        [Min(0f)]
        public int minParticles = 10;

        [Min(0f)]
        public int maxParticles = 20;

        [Range(0f, 1f)]
        public float spawnChance = 1f;
    }
}
