/*
 * Damages enemies touching a head body once the head-contact upgrade in PlayerUpgradeStats is
 * unlocked, and stays idle while a Bring object reports bind. Contacts come from physics enter
 * callbacks and from a per-frame overlap-circle scan, and both feed RegisterContact, which admits
 * each enemy once into activeContacts. If the head is moving the enemy is hit at once; otherwise
 * the contact waits in pendingContacts until the first frame the head moves. A hit applies
 * stats-scaled damage under a per-enemy cooldown, plays a sound, pushes the enemy and may slow it
 * for a set time. Exit callbacks, or leaving the scan radius, unregister the enemy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Deals delayed damage when an enemy has already been touching the moving head body.
/// </summary>
public class HeadContactDamage : MonoBehaviour
{
    [SerializeField] private int baseDamage = 10;
    [SerializeField] private float hitCooldown = 0.5f;
    [SerializeField] private float knockbackForce = 2f;
    [SerializeField] private float minDamageSpeed = 0.01f;
    [SerializeField] private float contactRadius = 1.25f;
    /// <summary>
    /// All bits set, so the overlap scan tests every layer by default.
    /// </summary>
    [SerializeField] private LayerMask contactLayers = ~0;

    /// <summary>
    /// Per enemy, the earliest Time.time at which it may be hit again.
    /// </summary>
    private readonly Dictionary<EnemyHealth, float> nextHitTimes = new Dictionary<EnemyHealth, float>();
    /// <summary>
    /// Speed each enemy had before its first active slow, so repeated slows scale from it instead
    /// of compounding.
    /// </summary>
    private readonly Dictionary<enemyAI, float> originalEnemySpeeds = new Dictionary<enemyAI, float>();
    private readonly Dictionary<enemyAI, Coroutine> activeSlowEffects = new Dictionary<enemyAI, Coroutine>();
    /// <summary>
    /// Enemies already registered as touching, so each touching enemy is registered only once until
    /// it leaves.
    /// </summary>
    private readonly HashSet<EnemyHealth> activeContacts = new HashSet<EnemyHealth>();
    private readonly HashSet<EnemyHealth> currentContacts = new HashSet<EnemyHealth>();
    /// <summary>
    /// Buffer of stale entries, because activeContacts cannot be changed while it is being
    /// enumerated.
    /// </summary>
    private readonly List<EnemyHealth> contactsToRemove = new List<EnemyHealth>();
    /// <summary>
    /// Contacts made while the head was still, waiting for the head to move.
    /// </summary>
    private readonly List<PendingContact> pendingContacts = new List<PendingContact>();
    private Bring bring;
    private Rigidbody2D headRigidbody;
    /// <summary>
    /// Head position at the end of the last Update, used to estimate speed when the rigidbody
    /// reports little or none.
    /// </summary>
    private Vector2 lastPosition;

    private void Awake()
    {
        bring = FindAnyObjectByType<Bring>();
        headRigidbody = GetComponent<Rigidbody2D>();
        lastPosition = transform.position;
    }

    /// <summary>
    /// Deactivating or destroying the head stops its slow timers, so the slowed enemies get their
    /// speed back here instead.
    /// </summary>
    private void OnDisable()
    {
        foreach (KeyValuePair<enemyAI, float> original in originalEnemySpeeds)
        {
            if (original.Key != null)
            {
                original.Key.speed = original.Value;
            }
        }

        activeSlowEffects.Clear();
        originalEnemySpeeds.Clear();
    }

    private void Update()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        if (stats == null || !stats.HeadContactDamageUnlocked || IsBound())
        {
            // Dropping all contacts while the upgrade is locked or bound means enemies already
            // touching are registered again, and can be hit, once it is active again.
            ClearContactState();
            // Kept current even when idle so the fallback speed check does not read a stale
            // position as motion.
            lastPosition = transform.position;
            return;
        }

        ScanContacts();
        // Runs after the scan so contacts found this frame are already queued and can be hit on
        // the same frame.
        if (IsHeadMoving())
        {
            DamagePendingContacts();
        }

        lastPosition = transform.position;
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        TryDamageOnEnter(collision.gameObject, GetHitPoint(collision));
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        RemoveContact(collision.gameObject);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        TryDamageOnEnter(collision.gameObject, collision.ClosestPoint(transform.position));
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        RemoveContact(collision.gameObject);
    }

    private void TryDamageOnEnter(GameObject target, Vector2 hitPoint)
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        if (stats == null || !stats.HeadContactDamageUnlocked || IsBound())
        {
            return;
        }

        EnemyHealth enemyHealth = target.GetComponentInParent<EnemyHealth>();
        if (enemyHealth == null)
        {
            return;
        }

        RegisterContact(enemyHealth, target, hitPoint);
    }

    private void RegisterContact(EnemyHealth enemyHealth, GameObject target, Vector2 hitPoint)
    {
        // HashSet.Add returns false for an enemy already registered, which stops repeated
        // callbacks and scans from hitting it again.
        if (!activeContacts.Add(enemyHealth))
        {
            return;
        }

        if (IsHeadMoving())
        {
            TryDamage(target, hitPoint);
            return;
        }

        QueuePendingContact(enemyHealth, target, hitPoint);
    }

    private void ScanContacts()
    {
        currentContacts.Clear();
        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, contactRadius, contactLayers);
        for (int i = 0; i < colliders.Length; i++)
        {
            Collider2D collider = colliders[i];
            EnemyHealth enemyHealth = collider.GetComponentInParent<EnemyHealth>();
            if (enemyHealth == null)
            {
                continue;
            }

            currentContacts.Add(enemyHealth);
            if (!activeContacts.Contains(enemyHealth))
            {
                // Uses the enemy's own object as the target, whereas the callbacks pass the
                // touched object, so knockback may find a different Rigidbody2D.
                RegisterContact(
                    enemyHealth,
                    enemyHealth.gameObject,
                    collider.ClosestPoint(transform.position));
            }
        }

        contactsToRemove.Clear();
        foreach (EnemyHealth activeContact in activeContacts)
        {
            // A destroyed enemy compares equal to null under Unity's overload and is removed along
            // with enemies outside the radius.
            if (activeContact == null || !currentContacts.Contains(activeContact))
            {
                contactsToRemove.Add(activeContact);
            }
        }

        foreach (EnemyHealth staleContact in contactsToRemove)
        {
            activeContacts.Remove(staleContact);
            RemovePendingContact(staleContact);
        }
    }

    private void TryDamage(GameObject target, Vector2 hitPoint)
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        if (stats == null || !stats.HeadContactDamageUnlocked || IsBound())
        {
            return;
        }

        EnemyHealth enemyHealth = target.GetComponentInParent<EnemyHealth>();
        if (enemyHealth == null)
        {
            return;
        }

        // Example: a hit at Time.time 3.0 with a returned cooldown of 0.5 stores 3.5, and every
        // attempt before 3.5 returns here without effect.
        if (nextHitTimes.TryGetValue(enemyHealth, out float nextHitTime) && Time.time < nextHitTime)
        {
            return;
        }

        // The cooldown is stored before damage is dealt.
        nextHitTimes[enemyHealth] = Time.time + stats.GetHeadContactCooldown(hitCooldown);
        enemyHealth.TakeDamage(stats.GetHeadContactDamage(baseDamage), EnemyDamageSource.HeadContact);
        GameAudioController.PlaySoundAt(GameSoundId.HeadContactHit, enemyHealth.transform.position);
        ApplyKnockback(target, hitPoint, stats);
        ApplySlow(enemyHealth, stats);
    }

    private void QueuePendingContact(
        EnemyHealth enemyHealth,
        GameObject target,
        Vector2 hitPoint)
    {
        for (int i = 0; i < pendingContacts.Count; i++)
        {
            PendingContact existingContact = pendingContacts[i];
            // PendingContact is a class, so changing this reference updates the entry in the list
            // without re-adding it.
            if (existingContact.EnemyHealth == enemyHealth)
            {
                existingContact.Target = target;
                existingContact.HitPoint = hitPoint;
                return;
            }
        }

        pendingContacts.Add(new PendingContact
        {
            EnemyHealth = enemyHealth,
            Target = target,
            HitPoint = hitPoint,
        });
    }

    private void DamagePendingContacts()
    {
        // Walks backwards so RemoveAt does not shift entries still to be visited.
        for (int i = pendingContacts.Count - 1; i >= 0; i--)
        {
            PendingContact pendingContact = pendingContacts[i];
            // Each entry is removed before the attempt, so a hit refused by the cooldown is not
            // queued again; the enemy gets another chance only after leaving contact and being
            // registered again.
            pendingContacts.RemoveAt(i);
            if (pendingContact.EnemyHealth == null || pendingContact.Target == null)
            {
                continue;
            }

            TryDamage(pendingContact.Target, pendingContact.HitPoint);
        }
    }

    private void RemovePendingContact(GameObject target)
    {
        EnemyHealth targetHealth = target.GetComponentInParent<EnemyHealth>();
        if (targetHealth == null)
        {
            return;
        }

        for (int i = pendingContacts.Count - 1; i >= 0; i--)
        {
            if (pendingContacts[i].EnemyHealth == targetHealth)
            {
                pendingContacts.RemoveAt(i);
            }
        }
    }

    private void RemoveContact(GameObject target)
    {
        EnemyHealth enemyHealth = target.GetComponentInParent<EnemyHealth>();
        if (enemyHealth == null)
        {
            return;
        }

        activeContacts.Remove(enemyHealth);
        RemovePendingContact(enemyHealth);
    }

    private void RemovePendingContact(EnemyHealth enemyHealth)
    {
        if (enemyHealth == null)
        {
            return;
        }

        for (int i = pendingContacts.Count - 1; i >= 0; i--)
        {
            if (pendingContacts[i].EnemyHealth == enemyHealth)
            {
                pendingContacts.RemoveAt(i);
            }
        }
    }

    private void ClearContactState()
    {
        activeContacts.Clear();
        currentContacts.Clear();
        contactsToRemove.Clear();
        pendingContacts.Clear();
    }

    private bool IsHeadMoving()
    {
        // Squared speeds are compared to avoid a square root; the default 0.01 gives a threshold
        // of 0.0001.
        float minSpeedSqr = minDamageSpeed * minDamageSpeed;
        if (headRigidbody != null && headRigidbody.velocity.sqrMagnitude > minSpeedSqr)
        {
            return true;
        }

        // The floor keeps the division finite when deltaTime is zero, for example while time is
        // paused.
        float deltaTime = Mathf.Max(Time.deltaTime, 0.0001f);
        // Example: moving 0.002 units in 0.016 s gives 0.125 units/s, squared 0.0156, which is
        // above 0.0001, so the head counts as moving even if the rigidbody velocity is small.
        Vector2 approximateVelocity = ((Vector2)transform.position - lastPosition) / deltaTime;
        return approximateVelocity.sqrMagnitude > minSpeedSqr;
    }

    private Vector2 GetHitPoint(Collision2D collision)
    {
        if (collision.contactCount > 0)
        {
            return collision.GetContact(0).point;
        }

        // With no contact points the hit point is the head itself, so knockback points from the
        // head toward the target.
        return transform.position;
    }

    private bool IsBound()
    {
        if (bring == null)
        {
            // Looked up again when missing, so a Bring object that appears later is still found.
            bring = FindAnyObjectByType<Bring>();
        }

        return bring != null && bring.bind;
    }

    private void ApplyKnockback(GameObject target, Vector2 hitPoint, PlayerUpgradeStats stats)
    {
        float force = stats.GetHeadContactKnockback(knockbackForce);
        if (force <= 0f)
        {
            return;
        }

        Rigidbody2D targetRigidbody = target.GetComponentInParent<Rigidbody2D>();
        if (targetRigidbody == null)
        {
            return;
        }

        // Normalizing a zero vector yields zero, which happens when the hit point lies at the
        // target's center.
        Vector2 direction = ((Vector2)target.transform.position - hitPoint).normalized;
        if (direction.sqrMagnitude <= 0.001f)
        {
            // Fallback direction from head to target, so the push still has a direction.
            direction = ((Vector2)target.transform.position - (Vector2)transform.position).normalized;
        }

        targetRigidbody.AddForce(direction * force, ForceMode2D.Impulse);
    }

    private void ApplySlow(EnemyHealth enemyHealth, PlayerUpgradeStats stats)
    {
        if (!stats.HeadContactSlowsEnemies)
        {
            return;
        }

        enemyAI enemy = enemyHealth.GetComponentInParent<enemyAI>();
        if (enemy == null)
        {
            return;
        }

        // Only the first slow records a speed. Example: speed 4 with multiplier 0.5 becomes 2, and
        // a second hit still sets 4 × 0.5 = 2, not 1.
        if (!originalEnemySpeeds.ContainsKey(enemy))
        {
            originalEnemySpeeds[enemy] = enemy.speed;
        }

        if (activeSlowEffects.TryGetValue(enemy, out Coroutine activeEffect))
        {
            // Stopping the running timer lets each new hit restart the full slow duration.
            StopCoroutine(activeEffect);
        }

        enemy.speed = originalEnemySpeeds[enemy] * stats.HeadContactSlowMultiplier;
        activeSlowEffects[enemy] = StartCoroutine(RemoveSlowAfterDelay(enemy, stats.HeadContactSlowDuration));
    }

    private IEnumerator RemoveSlowAfterDelay(enemyAI enemy, float duration)
    {
        yield return new WaitForSeconds(duration);

        if (enemy != null && originalEnemySpeeds.TryGetValue(enemy, out float originalSpeed))
        {
            enemy.speed = originalSpeed;
        }

        // Both entries are removed so a later slow records the enemy's current speed as new.
        activeSlowEffects.Remove(enemy);
        originalEnemySpeeds.Remove(enemy);
    }

    private class PendingContact
    {
        public EnemyHealth EnemyHealth;
        public GameObject Target;
        public Vector2 HitPoint;
    }
}
