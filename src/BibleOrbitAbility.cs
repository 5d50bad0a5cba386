/*
 * Spawns a wave of orbiting weapons around this object on a repeating cycle once the ability is
 * unlocked. Start unlocks it if GameSettings or PlayerUpgradeStats say so, then starts
 * AbilityLoop. AbilityLoop checks every frame until gameplay has started, the ability is unlocked
 * and the Bring object is not bound. ActivateManaOrbs builds each wave from the configured prefab
 * or a fallback, gives each orb physics through EnsurePhysics, and passes its angle, stats and
 * lifetime to BibleOrbitWeapon.Initialize. The loop then waits out the active time plus the
 * cooldown before checking again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BibleOrbitAbility : MonoBehaviour
{
    /// <summary>
    /// Per-instance cache for the fallback orb sprite.
    /// </summary>
    private Sprite fallbackSprite;
    private Bring bring;
    private bool isUnlocked;
    /// <summary>
    /// Flipped after each wave; true gives the next wave a negative rotation speed.
    /// </summary>
    private bool clockwiseThisCast = true;

    public bool IsUnlocked => isUnlocked;

    private void Awake()
    {
        bring = FindAnyObjectByType<Bring>();
    }

    private void Start()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;

        // Unlocks from either source; the loop does not re-check PlayerUpgradeStats, so a later
        // unlock arrives only through UnlockAbility.
        if (IsUnlockedAtStart() ||
            (stats != null && stats.BibleUnlocked))
        {
            UnlockAbility();
        }

        StartCoroutine(AbilityLoop());
    }

    private IEnumerator AbilityLoop()
    {
        while (true)
        {
            // Waits one frame while any condition fails, so the loop resumes as soon as they all
            // pass.
            if (!GameSettings.HasGameplayStarted ||
                !isUnlocked ||
                IsBound())
            {
                yield return null;
                continue;
            }

            ActivateManaOrbs();
            // Stats are re-read each cycle; with the defaults, 4 s active plus 3 s cooldown starts
            // a wave every 7 s, after the previous wave's lifetime has run out.
            yield return new WaitForSeconds(GetActiveTime() + GetCooldown());
        }
    }

    /// <summary>
    /// Does nothing if already unlocked; otherwise it also records the unlock in
    /// PlayerUpgradeStats.
    /// </summary>
    public void UnlockAbility()
    {
        if (isUnlocked)
            return;

        PlayerUpgradeStats stats =
            PlayerUpgradeStats.Instance;

        if (stats != null)
        {
            stats.UnlockBible();
        }

        isUnlocked = true;
    }

    private void ActivateManaOrbs()
    {
        GameAudioController.PlaySound(GameSoundId.ManaOrbAppear);

        int orbCount = GetBibleCount();
        // Spaces the orbs evenly; 3 orbs start at 0, 120 and 240 degrees.
        float angleStep = 360f / orbCount;

        // Alternates the direction on each cast so the orbit does not always repeat the same pattern.
        float direction = clockwiseThisCast ? -1f : 1f;
        clockwiseThisCast = !clockwiseThisCast;

        for (int i = 0; i < orbCount; i++)
        {
            // The prefab is instantiated with no position; Initialize places it at once.
            GameObject orb =
                GetBiblePrefab() != null
                    ? Instantiate(GetBiblePrefab())
                    : CreateFallbackManaOrb();

            EnsurePhysics(orb);

            BibleOrbitWeapon weapon =
                orb.GetComponent<BibleOrbitWeapon>();

            if (weapon == null)
            {
                weapon = orb.AddComponent<BibleOrbitWeapon>();
            }

            // Every orb in a wave shares radius, speed, damage, hit cooldown and lifetime around
            // this transform; only the start angle differs.
            weapon.Initialize(
                transform,
                i * angleStep,
                GetRadius(),
                GetRotationSpeed() * direction,
                GetDamage(),
                GetHitCooldown(),
                GetActiveTime(),
                bring
            );
        }
    }

    private GameObject CreateFallbackManaOrb()
    {
        GameObject orb = new GameObject("Mana Orb");

        Vector2 size = GetBibleSize();
        // Non-uniform scale from BibleSize, 0.55 by 0.8 units by default, since the fallback
        // sprite is one unit wide.
        orb.transform.localScale = new Vector3(size.x, size.y, 1f);

        ManaOrbVfx vfx = orb.AddComponent<ManaOrbVfx>();
        vfx.Initialize(GetFallbackSprite(), GetFallbackColor(), GetSortingOrder());

        return orb;
    }

    private void EnsurePhysics(GameObject orb)
    {
        if (orb.GetComponent<ProjectileReflector>() == null)
        {
            orb.AddComponent<ProjectileReflector>();
        }

        Collider2D collider = orb.GetComponent<Collider2D>();

        if (collider == null)
        {
            CircleCollider2D circle =
                orb.AddComponent<CircleCollider2D>();

            circle.radius = 0.5f;
            collider = circle;
        }

        // Whatever collider the orb has is forced to a trigger, because damage runs through
        // trigger callbacks.
        collider.isTrigger = true;

        Rigidbody2D rb = orb.GetComponent<Rigidbody2D>();

        if (rb == null)
        {
            rb = orb.AddComponent<Rigidbody2D>();
        }

        // Kinematic with zero gravity because BibleOrbitWeapon moves the orb through its transform
        // each frame.
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.gravityScale = 0f;
    }

    private Sprite GetFallbackSprite()
    {
        if (fallbackSprite != null)
            return fallbackSprite;

        Texture2D texture = new Texture2D(48, 48);

        for (int y = 0; y < 48; y++)
        {
            for (int x = 0; x < 48; x++)
            {
                Vector2 point =
                    new Vector2(x + 0.5f, y + 0.5f) / 48f;

                float distance =
                    Vector2.Distance(point, new Vector2(0.5f, 0.5f));

                // Alpha is 1 within 0.34 of the centre, a wider soft edge than the other fallback
                // circles.
                float alpha =
                    Mathf.Clamp01((0.5f - distance) / 0.16f);

                texture.SetPixel(
                    x,
                    y,
                    new Color(1f, 1f, 1f, alpha)
                );
            }
        }

        texture.Apply();

        fallbackSprite =
            Sprite.Create(
                texture,
                new Rect(0f, 0f, 48f, 48f),
                new Vector2(0.5f, 0.5f),
                48f
            );

        return fallbackSprite;
    }

    private bool IsBound()
    {
        if (bring == null)
        {
            bring = FindAnyObjectByType<Bring>();
        }

        // Waves pause whenever bring.bind is true; Bring is looked up again while it is missing.
        return bring != null && bring.bind;
    }

    private GameObject GetBiblePrefab()
    {
        return GameSettings.Instance != null
            ? GameSettings.Instance.BiblePrefab
            : null;
    }

    private int GetBibleCount()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        int baseValue =
            GameSettings.Instance != null
                ? GameSettings.Instance.BibleCount
                : 1;

        // Base count 1 by default, adjusted by PlayerUpgradeStats; the other stat getters follow
        // the same pattern.
        return stats != null ? stats.GetBibleCount(baseValue) : baseValue;
    }

    private int GetDamage()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        int baseValue =
            GameSettings.Instance != null
                ? GameSettings.Instance.BibleDamage
                : 10;

        return stats != null ? stats.GetBibleDamage(baseValue) : baseValue;
    }

    private float GetRadius()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        float baseValue =
            GameSettings.Instance != null
                ? GameSettings.Instance.BibleRadius
                : 2.2f;

        return stats != null ? stats.GetBibleRadius(baseValue) : baseValue;
    }

    private float GetRotationSpeed()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        float baseValue =
            GameSettings.Instance != null
                ? GameSettings.Instance.BibleRotationSpeed
                : 180f;

        return stats != null ? stats.GetBibleRotationSpeed(baseValue) : baseValue;
    }

    private float GetActiveTime()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        float baseValue =
            GameSettings.Instance != null
                ? GameSettings.Instance.BibleActiveTime
                : 4f;

        return stats != null ? stats.GetBibleActiveTime(baseValue) : baseValue;
    }

    private float GetCooldown()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        float baseValue =
            GameSettings.Instance != null
                ? GameSettings.Instance.BibleCooldown
                : 3f;

        return stats != null ? stats.GetBibleCooldown(baseValue) : baseValue;
    }

    private float GetHitCooldown()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        float baseValue =
            GameSettings.Instance != null
                ? GameSettings.Instance.BibleHitCooldown
                : 0.35f;

        return stats != null ? stats.GetBibleHitCooldown(baseValue) : baseValue;
    }

    private Vector2 GetBibleSize()
    {
        return GameSettings.Instance != null
            ? GameSettings.Instance.BibleSize
            : new Vector2(0.55f, 0.8f);
    }

    private Color GetFallbackColor()
    {
        return GameSettings.Instance != null
            ? GameSettings.Instance.BibleFallbackColor
            : new Color(0.25f, 0.55f, 1f, 1f);
    }

    private int GetSortingOrder()
    {
        return GameSettings.Instance != null
            ? GameSettings.Instance.BibleSortingOrder
            : 20;
    }

    private bool IsUnlockedAtStart()
    {
        return GameSettings.Instance != null &&
               GameSettings.Instance.BibleUnlockedAtStart;
    }
}
