/*
 * Moves one orb in a circle around an owner and damages the enemies it overlaps, each enemy at
 * most once per hit cooldown. Initialize sets up the orbit and starts LifeRoutine, which ends the
 * orb near the end of its lifetime. EndOrb turns off its colliders and destroys it, after the
 * ManaOrbVfx scale-out when one is present.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BibleOrbitWeapon : MonoBehaviour
{
    private Transform owner;
    /// <summary>
    /// Current angle in degrees, advanced by rotationSpeed each second; a negative speed turns
    /// clockwise.
    /// </summary>
    private float angle;
    private float radius;
    private float rotationSpeed;
    private int damage;
    private float hitCooldown;
    private Bring bring;
    /// <summary>
    /// Set by EndOrb; it stops further damage and repeated ending.
    /// </summary>
    private bool ending;

    /// <summary>
    /// Per-orb record of when each enemy may next be hit, so separate orbs time their hits
    /// independently.
    /// </summary>
    private readonly Dictionary<EnemyHealth, float> nextHitTimes =
        new Dictionary<EnemyHealth, float>();

    public void Initialize(
        Transform owner,
        float startAngle,
        float radius,
        float rotationSpeed,
        int damage,
        float hitCooldown,
        float lifeTime,
        Bring bring)
    {
        this.owner = owner;
        angle = startAngle;
        this.radius = radius;
        this.rotationSpeed = rotationSpeed;
        this.damage = damage;
        this.hitCooldown = hitCooldown;
        this.bring = bring;

        UpdatePosition();
        StartCoroutine(LifeRoutine(lifeTime));
    }

    private void Update()
    {
        // If the owner is destroyed, the orb ends instead of reading a missing transform.
        if (owner == null)
        {
            EndOrb();
            return;
        }

        angle += rotationSpeed * Time.deltaTime;
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        float radians = angle * Mathf.Deg2Rad;

        Vector3 offset = new Vector3(
            Mathf.Cos(radians),
            Mathf.Sin(radians),
            0f
        ) * radius;

        transform.position = owner.position + offset;
        transform.rotation = Quaternion.Euler(0f, 0f, angle);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        TryDamage(collision);
    }

    /// <summary>
    /// Stay as well as Enter, so an enemy that stays inside is hit again once its cooldown passes;
    /// a hit at 2.00 s with a 0.35 s cooldown allows the next at 2.35 s.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        TryDamage(collision);
    }

    private void TryDamage(Collider2D collision)
    {
        if (ending)
            return;

        EnemyHealth enemy =
            collision.GetComponentInParent<EnemyHealth>();

        if (enemy == null)
            return;

        if (nextHitTimes.TryGetValue(enemy, out float nextHitTime))
        {
            if (Time.time < nextHitTime)
                return;
        }

        enemy.TakeDamage(
            damage,
            EnemyDamageSource.Bible
        );

        GameAudioController.PlaySoundAt(
            GameSoundId.ManaOrbHit,
            enemy.transform.position);

        nextHitTimes[enemy] =
            Time.time + hitCooldown;
    }

    private IEnumerator LifeRoutine(float lifeTime)
    {
        float scaleOutDuration = GetScaleOutDuration();

        // Ends early by the scale-out time so the shrink finishes near the lifetime, for example 4
        // - 0.14 = 3.86 s; Max stops short lifetimes from going negative.
        yield return new WaitForSeconds(Mathf.Max(0f, lifeTime - scaleOutDuration));
        EndOrb();
    }

    private void EndOrb()
    {
        if (ending)
            return;

        ending = true;

        foreach (Collider2D collider in GetComponentsInChildren<Collider2D>())
        {
            collider.enabled = false;
        }

        ManaOrbVfx vfx = GetComponent<ManaOrbVfx>();

        if (vfx == null)
        {
            Destroy(gameObject);
            return;
        }

        // The object is destroyed after the delay that PlayScaleOut returns.
        Destroy(gameObject, vfx.PlayScaleOut());
    }

    private float GetScaleOutDuration()
    {
        return GameSettings.Instance != null
            ? GameSettings.Instance.BibleScaleOutDuration
            : 0.14f;
    }
}
