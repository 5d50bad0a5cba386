/*
 * Deals bullet damage to each EnemyHealth it touches, at most once per enemy, whether the contact
 * comes from a collision or from a trigger. After each hit it either uses up one pierce and lets
 * the bullet pass through that enemy, or spawns a final impact effect and destroys the bullet.
 * Damage comes from GameSettings, or from the field if GameSettings is absent, and is then scaled
 * by the multiplier and by upgrade stats. The impact is a separate object with a particle burst
 * and an expanding BulletImpactRing, and it removes itself after a short delay.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletDamageDealer : MonoBehaviour
{
    [SerializeField] private int damage = 10;
    [SerializeField] private Color finalImpactColor = new Color(1f, 0.85f, 0.25f, 1f);
    [SerializeField] private float finalImpactDuration = 0.18f;
    [SerializeField] private float finalImpactRadius = 0.45f;

    /// <summary>
    /// Enemies already hit by this bullet; a second collider or a repeated contact on the same
    /// enemy deals no further damage.
    /// </summary>
    private readonly HashSet<EnemyHealth> damagedEnemies = new HashSet<EnemyHealth>();
    /// <summary>
    /// -1 means not yet read; the count is loaded from stats on the first hit and fixed from then
    /// on.
    /// </summary>
    private int pierceRemaining = -1;
    private float damageMultiplier = 1f;

    public void SetDamageMultiplier(float multiplier)
    {
        // Negative values become 0, which makes hits deal no damage.
        damageMultiplier = Mathf.Max(0f, multiplier);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Uses the first contact point when there is one; otherwise it uses the bullet's own
        // position.
        Vector2 hitPoint = collision.contactCount > 0 ? collision.GetContact(0).point : (Vector2)transform.position;
        TryDealDamage(collision.gameObject, hitPoint);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        Vector2 hitPoint = collision.ClosestPoint(transform.position);
        TryDealDamage(collision.gameObject, hitPoint);
    }

    private void TryDealDamage(GameObject target, Vector2 hitPoint)
    {
        // Searching parents lets a hit on an enemy's child collider reach its EnemyHealth.
        EnemyHealth enemyHealth = target.GetComponentInParent<EnemyHealth>();
        if (enemyHealth == null || damagedEnemies.Contains(enemyHealth))
        {
            return;
        }

        damagedEnemies.Add(enemyHealth);
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        int sourceDamage = GameSettings.Instance != null ? GameSettings.Instance.BasicBulletDamage : damage;
        int actualDamage = stats != null
            ? stats.GetBulletDamage(sourceDamage, damageMultiplier)
            : Mathf.RoundToInt(sourceDamage * damageMultiplier);
        enemyHealth.TakeDamage(actualDamage, EnemyDamageSource.Bullet);
        GameAudioController.PlaySoundAt(GameSoundId.EnemyDamage, enemyHealth.transform.position);

        if (pierceRemaining < 0)
        {
            pierceRemaining = stats != null ? stats.GetBulletPierceCount() : 0;
        }

        // A bullet damages pierce + 1 enemies. Example with 2 pierces: the first hit leaves 1, the
        // second leaves 0, and the third takes the final-impact path.
        if (pierceRemaining > 0)
        {
            pierceRemaining--;
            // Turns off physics between the bullet and this enemy so the bullet passes through
            // instead of bouncing off or stopping.
            IgnoreEnemyColliders(enemyHealth);
            return;
        }

        SpawnFinalImpact(hitPoint);
        // Removes the whole Bullet object even when this component sits on one of its children.
        Destroy(GetBulletRoot());
    }

    private void IgnoreEnemyColliders(EnemyHealth enemyHealth)
    {
        Collider2D[] bulletColliders = GetBulletRoot().GetComponentsInChildren<Collider2D>();
        Collider2D[] enemyColliders = enemyHealth.GetComponentsInChildren<Collider2D>();

        foreach (Collider2D bulletCollider in bulletColliders)
        {
            foreach (Collider2D enemyCollider in enemyColliders)
            {
                Physics2D.IgnoreCollision(bulletCollider, enemyCollider);
            }
        }
    }

    private GameObject GetBulletRoot()
    {
        Bullet bullet = GetComponentInParent<Bullet>();
        return bullet != null ? bullet.gameObject : gameObject;
    }

    private void SpawnFinalImpact(Vector2 position)
    {
        // A separate object, so the effect outlives the bullet that is destroyed right after.
        GameObject impact = new GameObject("Bullet Final Impact");
        impact.transform.position = position;

        Color sourceColor = GameSettings.Instance != null
            ? GameSettings.Instance.BasicBulletFinalImpactColor
            : finalImpactColor;
        float sourceDuration = GameSettings.Instance != null
            ? GameSettings.Instance.BasicBulletFinalImpactDuration
            : finalImpactDuration;
        float sourceRadius = GameSettings.Instance != null
            ? GameSettings.Instance.BasicBulletFinalImpactRadius
            : finalImpactRadius;
        float sourceRingWidth = GameSettings.Instance != null ? GameSettings.Instance.BasicBulletFinalImpactRingWidth : 0.05f;
        int particleSortingOrder = GameSettings.Instance != null ? GameSettings.Instance.BasicBulletFinalImpactParticleSortingOrder : 80;
        int ringSortingOrder = GameSettings.Instance != null ? GameSettings.Instance.BasicBulletFinalImpactRingSortingOrder : 81;

        ParticleSystem particleSystem = impact.AddComponent<ParticleSystem>();
        // The added system is stopped and cleared first because main.duration can only be set
        // while the system is stopped.
        particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        ParticleSystem.MainModule main = particleSystem.main;
        main.playOnAwake = false;
        main.loop = false;
        main.duration = sourceDuration;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.08f, 0.18f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(1.2f, 3.2f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.04f, 0.12f);
        main.startColor = sourceColor;
        main.simulationSpace = ParticleSystemSimulationSpace.World;

        ParticleSystem.EmissionModule emission = particleSystem.emission;
        emission.rateOverTime = 0f;
        // One burst of 16 particles at the start and no continuous emission.
        emission.SetBursts(new[]
        {
            new ParticleSystem.Burst(0f, 16)
        });

        ParticleSystem.ShapeModule shape = particleSystem.shape;
        shape.shapeType = ParticleSystemShapeType.Circle;
        // Particles start within a quarter of the ring's full radius.
        shape.radius = sourceRadius * 0.25f;

        ParticleSystemRenderer renderer = particleSystem.GetComponent<ParticleSystemRenderer>();
        // A new material is made for each impact; it is destroyed with the object below.
        renderer.material = new Material(Shader.Find("Sprites/Default"));
        renderer.sortingOrder = particleSortingOrder;
        particleSystem.Play(true);
        impact.AddComponent<BulletImpactRing>().Play(sourceColor, sourceRadius, sourceDuration, sourceRingWidth, ringSortingOrder);
        // An extra 0.25 s lets the last particles and the ring finish before the object, and the
        // particles' own material, are removed.
        Destroy(impact, sourceDuration + 0.25f);
        Destroy(renderer.material, sourceDuration + 0.25f);
    }
}
