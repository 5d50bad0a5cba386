/*
 * Fires area projectiles at the nearest enemy on a timer once the ability is unlocked. Update
 * checks PlayerUpgradeStats every frame so that an unlock recorded there is picked up. It casts
 * only while gameplay has started, the Bring object is not bound and the cooldown has passed.
 * CastProjectile picks a target within the shot's own range, spawns the configured prefab or a
 * built fallback, sets its draw order and hands it the current stats through
 * AreaProjectile.Initialize. Each stat getter reads a base value from GameSettings, or a literal
 * default when GameSettings is absent, and passes it through PlayerUpgradeStats when that is
 * present.
 */
using UnityEngine;

public class AreaProjectileAbility : MonoBehaviour
{
    /// <summary>
    /// Time.time when casting is next allowed; it starts at zero, so the first eligible frame can
    /// cast.
    /// </summary>
    private float nextCastTime;
    /// <summary>
    /// Per-instance cache for the fallback shot sprite, built on first use.
    /// </summary>
    private Sprite fallbackSprite;

    private Bring bring;
    private bool isUnlocked;

    public bool IsUnlocked => isUnlocked;

    private void Awake()
    {
        // Looked up here and again by IsBound for as long as it is missing.
        bring = FindAnyObjectByType<Bring>();
    }

    private void Start()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;

        // Covers an unlock already held in PlayerUpgradeStats before this object starts.
        if (stats != null && stats.AreaProjectileUnlocked)
        {
            UnlockAbility();
        }
    }

    private void Update()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;

        // Checked every frame, so an unlock made only through PlayerUpgradeStats takes effect here
        // without calling UnlockAbility.
        if (!isUnlocked &&
            stats != null &&
            stats.AreaProjectileUnlocked)
        {
            UnlockAbility();
        }

        if (!isUnlocked)
            return;
        if (!GameSettings.HasGameplayStarted)
            return;

        if (IsBound())
            return;

        if (Time.time >= nextCastTime)
        {
            CastProjectile();
        }
    }

    /// <summary>
    /// Does nothing if already unlocked; otherwise it also records the unlock in
    /// PlayerUpgradeStats, which the checks in Start and Update read.
    /// </summary>
    public void UnlockAbility()
    {
        if (isUnlocked)
            return;

        PlayerUpgradeStats stats =
            PlayerUpgradeStats.Instance;

        if (stats != null)
        {
            stats.UnlockAreaProjectile();
        }

        isUnlocked = true;
    }

    private void CastProjectile()
    {
        if (IsBound())
            return;

        Vector3 origin = transform.position;
        // The search range equals the maximum flight distance, so a chosen target lies within
        // reach of the straight path.
        EnemyHealth target = FindNearestTarget(origin, GetMaxDistance());

        if (target == null)
        {
            // With no target in range, it retries in 0.2 s instead of waiting a full cooldown.
            nextCastTime = Time.time + 0.2f;
            return;
        }

        // The full cooldown starts as soon as a target is found, before the shot is spawned.
        nextCastTime = Time.time + GetCooldown();

        Vector2 direction = ((Vector2)target.transform.position - (Vector2)origin).normalized;

        // A target sitting on the caster gives no usable direction, so nothing spawns, and the
        // cooldown set above still applies.
        if (direction.sqrMagnitude <= 0.001f)
            return;

        // A configured prefab takes priority; otherwise a fallback is built with a sprite, trail,
        // trigger collider and rigidbody.
        GameObject projectile =
            GetProjectilePrefab() != null
                ? Instantiate(GetProjectilePrefab(), origin, Quaternion.identity)
                : CreateFallbackProjectile(origin);

        // Applied to prefab and fallback alike, replacing whatever orders the prefab carried.
        ApplyProjectileSorting(projectile);

        AreaProjectile areaProjectile =
            projectile.GetComponent<AreaProjectile>();

        // Lets a prefab without the script still work as an area projectile.
        if (areaProjectile == null)
        {
            areaProjectile = projectile.AddComponent<AreaProjectile>();
        }

        // Stats are read at cast time, so an upgrade affects only shots cast after it.
        areaProjectile.Initialize(
            direction,
            GetProjectileSpeed(),
            GetMaxDistance(),
            GetDamage(),
            GetExplosionRadius(),
            GetExplosionColor()
        );

        GameAudioController.PlaySound(GameSoundId.AreaProjectileLaunch);
    }

    private EnemyHealth FindNearestTarget(Vector3 origin, float searchRange)
    {
        EnemyHealth[] enemies = FindObjectsOfType<EnemyHealth>();
        EnemyHealth nearest = null;
        // The best distance starts at the squared range, so anything farther is rejected; squares
        // avoid a square root, and z is ignored.
        float nearestSqrDistance = searchRange * searchRange;

        foreach (EnemyHealth enemy in enemies)
        {
            if (enemy == null)
                continue;

            float sqrDistance =
                ((Vector2)enemy.transform.position - (Vector2)origin).sqrMagnitude;

            // The test is strictly greater, so an enemy exactly at the current best or exactly at
            // the range is still taken; with range 10, an enemy at (6, 8) from the origin, squared
            // distance 100, qualifies.
            if (sqrDistance > nearestSqrDistance)
                continue;

            nearestSqrDistance = sqrDistance;
            nearest = enemy;
        }

        return nearest;
    }

    private GameObject CreateFallbackProjectile(Vector3 position)
    {
        GameObject projectile =
            new GameObject("Area Projectile");

        projectile.transform.position = position;
        // The sprite is one unit wide at scale one, so the scale is the visual diameter, 0.35
        // units by default.
        projectile.transform.localScale =
            Vector3.one * GetProjectileSize();

        SpriteRenderer renderer =
            projectile.AddComponent<SpriteRenderer>();

        renderer.sprite = GetFallbackSprite();
        renderer.color = GetProjectileColor();
        renderer.sortingOrder = GetSortingOrder();

        TrailRenderer trail =
            projectile.AddComponent<TrailRenderer>();

        // The trail lasts 0.18 s, starts at 85% of the shot's width and tapers to zero width and
        // zero alpha.
        trail.time = 0.18f;
        trail.startWidth = GetProjectileSize() * 0.85f;
        trail.endWidth = 0f;
        trail.startColor = GetProjectileColor();
        trail.endColor =
            new Color(
                GetProjectileColor().r,
                GetProjectileColor().g,
                GetProjectileColor().b,
                0f
            );
        trail.sortingOrder = GetSortingOrder() - 1;
        trail.material =
            new Material(Shader.Find("Sprites/Default"));

        CircleCollider2D collider =
            projectile.AddComponent<CircleCollider2D>();

        collider.isTrigger = true;
        // Local radius 0.5 matches the sprite's edge; at scale 0.35 that is 0.175 world units.
        collider.radius = 0.5f;

        Rigidbody2D rb =
            projectile.AddComponent<Rigidbody2D>();

        // Kinematic with no gravity because AreaProjectile moves it through the transform; a
        // Rigidbody2D on one side lets 2D trigger callbacks fire even against enemies without one.
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.gravityScale = 0f;

        return projectile;
    }

    private Sprite GetFallbackSprite()
    {
        if (fallbackSprite != null)
            return fallbackSprite;

        Texture2D texture = new Texture2D(32, 32);

        for (int y = 0; y < 32; y++)
        {
            for (int x = 0; x < 32; x++)
            {
                Vector2 point = new Vector2(x + 0.5f, y + 0.5f) / 32f;
                float distance = Vector2.Distance(point, new Vector2(0.5f, 0.5f));
                // Alpha is 1 within 0.42 of the centre and fades to 0 at 0.5.
                float alpha = Mathf.Clamp01((0.5f - distance) / 0.08f);

                texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }

        texture.Apply();

        // 32 pixels at 32 per unit makes the sprite one world unit wide.
        fallbackSprite = Sprite.Create(
            texture,
            new Rect(0f, 0f, 32f, 32f),
            new Vector2(0.5f, 0.5f),
            32f
        );

        return fallbackSprite;
    }

    private int GetDamage()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        int baseValue =
            GameSettings.Instance != null
                ? GameSettings.Instance.AreaProjectileDamage
                : 35;

        // The same pattern is used by every stat getter below; for example, without GameSettings
        // the base damage is 35 before upgrades.
        return stats != null ? stats.GetAreaProjectileDamage(baseValue) : baseValue;
    }

    private float GetExplosionRadius()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        float baseValue =
            GameSettings.Instance != null
                ? GameSettings.Instance.AreaProjectileExplosionRadius
                : 2.5f;

        return stats != null ? stats.GetAreaProjectileRadius(baseValue) : baseValue;
    }

    private float GetCooldown()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        float baseValue =
            GameSettings.Instance != null
                ? GameSettings.Instance.AreaProjectileCooldown
                : 1.5f;

        return stats != null ? stats.GetAreaProjectileCooldown(baseValue) : baseValue;
    }

    private float GetProjectileSpeed()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        float baseValue =
            GameSettings.Instance != null
                ? GameSettings.Instance.AreaProjectileSpeed
                : 12f;

        return stats != null ? stats.GetAreaProjectileSpeed(baseValue) : baseValue;
    }

    private float GetMaxDistance()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        float baseValue =
            GameSettings.Instance != null
                ? GameSettings.Instance.AreaProjectileMaxDistance
                : 10f;

        // Also used as the target search range in CastProjectile.
        return stats != null ? stats.GetAreaProjectileRange(baseValue) : baseValue;
    }

    private GameObject GetProjectilePrefab()
    {
        return GameSettings.Instance != null
            ? GameSettings.Instance.AreaProjectilePrefab
            : null;
    }

    private void ApplyProjectileSorting(GameObject projectile)
    {
        int sortingOrder = GetSortingOrder();

        foreach (SpriteRenderer renderer in projectile.GetComponentsInChildren<SpriteRenderer>())
        {
            renderer.sortingOrder = sortingOrder;
        }

        foreach (TrailRenderer trail in projectile.GetComponentsInChildren<TrailRenderer>())
        {
            // Trails sit one order below the sprite so they draw behind it.
            trail.sortingOrder = sortingOrder - 1;
        }

        foreach (LineRenderer line in projectile.GetComponentsInChildren<LineRenderer>())
        {
            line.sortingOrder = sortingOrder;
        }
    }

    private int GetSortingOrder()
    {
        // Default -10 puts the shot one below the explosion's default of -9.
        return GameSettings.Instance != null
            ? GameSettings.Instance.AreaProjectileSortingOrder
            : -10;
    }

    private float GetProjectileSize()
    {
        return GameSettings.Instance != null
            ? GameSettings.Instance.AreaProjectileSize
            : 0.35f;
    }

    private Color GetProjectileColor()
    {
        return GameSettings.Instance != null
            ? GameSettings.Instance.AreaProjectileColor
            : new Color(1f, 0.55f, 0.15f, 1f);
    }

    private Color GetExplosionColor()
    {
        return GameSettings.Instance != null
            ? GameSettings.Instance.AreaProjectileExplosionColor
            : new Color(1f, 0.85f, 0.25f, 0.55f);
    }

    /// <summary>
    /// Finds Bring again while it is missing; casting pauses whenever bring.bind is true.
    /// </summary>
    private bool IsBound()
    {
        if (bring == null)
        {
            bring = FindAnyObjectByType<Bring>();
        }

        return bring != null && bring.bind;
    }
}
