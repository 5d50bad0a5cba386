/*
 * Runs a ranged enemy that keeps a set distance from the player's body and fires projectiles at
 * it. Awake makes sure the enemy has a sprite, generating a shared diamond if needed, and an
 * EnemyAnimationPlayback. It also disables a sibling enemyAI so that only this script moves the
 * object. Each frame Update resolves the target, flips the sprites toward it, and steps toward or
 * away along the line between them, clamped by DragonArenaBounds. It then fires a MageProjectile
 * once the cooldown has passed and the target is within range.
 */
using UnityEngine;

public class MageEnemy : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] private float moveSpeed = 2f;
    [SerializeField] private float attackDistance = 6f;
    /// <summary>
    /// Half-width of the band around attackDistance in which the mage stands still; it also extends
    /// the range at which it may shoot.
    /// </summary>
    [SerializeField] private float distanceTolerance = 0.35f;
    [SerializeField] private Transform projectileSpawnPoint;

    [Header("Attack")]
    [SerializeField] private float shootCooldown = 1.8f;
    [SerializeField] private float firstShotDelay = 0.6f;
    [SerializeField] private int projectileDamage = 10;
    [SerializeField] private int reflectedProjectileDamage = 20;
    [SerializeField] private float projectileSpeed = 7f;
    [SerializeField] private float projectileLifetime = 6f;
    [SerializeField] private float projectileSize = 0.28f;
    [SerializeField] private Color projectileColor = new Color(0.85f, 0.25f, 1f, 1f);
    [SerializeField] private Color reflectedProjectileColor = new Color(0.25f, 0.95f, 1f, 1f);
    [SerializeField] private int projectileSortingOrder = 60;

    [Header("Visual")]
    [SerializeField] private Color fallbackColor = new Color(0.55f, 0.15f, 0.9f, 1f);
    [SerializeField] private int fallbackSortingOrder = 0;

    private Transform bodyTarget;
    private Rigidbody2D rb;
    private SpriteRenderer[] spriteRenderers;
    private EnemyAnimationPlayback animationPlayback;
    /// <summary>
    /// The Time.time from which the next shot is allowed; Start sets it to the first-shot delay and
    /// each shot sets it to the cooldown.
    /// </summary>
    private float nextShootTime;

    /// <summary>
    /// Static, so a single generated sprite is shared by every mage.
    /// </summary>
    private static Sprite fallbackSprite;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        // Runs before GetComponentsInChildren so that a generated renderer is included in the set
        // that FaceTarget flips.
        EnsureFallbackVisual();
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        animationPlayback = GetComponent<EnemyAnimationPlayback>();
        if (animationPlayback == null)
        {
            animationPlayback = gameObject.AddComponent<EnemyAnimationPlayback>();
        }

        enemyAI normalEnemyAi = GetComponent<enemyAI>();
        if (normalEnemyAi != null)
        {
            normalEnemyAi.enabled = false;
        }
    }

    private void Start()
    {
        ResolveBodyTarget();
        nextShootTime = Time.time + firstShotDelay;
    }

    private void Update()
    {
        // Returns at once while a target is cached; if that target is destroyed it becomes
        // Unity-null and the search runs again.
        ResolveBodyTarget();
        FaceTarget();

        if (bodyTarget == null)
        {
            SetMoving(false);
            return;
        }

        MoveToAttackDistance();

        if (CanShoot())
        {
            Shoot();
        }
    }

    /// <summary>
    /// Moves one step of moveSpeed·deltaTime along the line to the target, clamped by the arena.
    /// With attackDistance 6 and tolerance 0.35, the mage approaches from 8 units, backs off at 4,
    /// and stands still anywhere from 5.65 to 6.35.
    /// </summary>
    private void MoveToAttackDistance()
    {
        Vector2 currentPosition = transform.position;
        Vector2 toTarget = (Vector2)bodyTarget.position - currentPosition;
        float distance = toTarget.magnitude;

        // A near-zero distance also stops movement, because normalizing a zero vector gives no
        // direction.
        if (distance <= 0.001f || Mathf.Abs(distance - attackDistance) <= distanceTolerance)
        {
            SetVelocity(Vector2.zero);
            SetMoving(false);
            return;
        }

        Vector2 desiredDirection = distance > attackDistance ? toTarget.normalized : -toTarget.normalized;
        Vector2 desiredVelocity = desiredDirection * moveSpeed;
        Vector2 desiredPosition = currentPosition + desiredVelocity * Time.deltaTime;
        Vector2 clampedPosition = DragonArenaBounds.Instance.ClampEnemyMovement(currentPosition, desiredPosition);
        bool reachedArenaLimit = (clampedPosition - desiredPosition).sqrMagnitude > 0.0001f;

        if (rb != null)
        {
            // Velocity is zeroed so that MovePosition alone moves the body, and the moving flag
            // follows the real displacement after clamping.
            rb.velocity = Vector2.zero;
            rb.MovePosition(clampedPosition);
            SetMoving((clampedPosition - currentPosition).sqrMagnitude > 0.000001f);
        }
        else
        {
            transform.position = clampedPosition;
            // Without a Rigidbody2D, any clamp by the arena counts as not moving.
            SetMoving(!reachedArenaLimit && desiredVelocity.sqrMagnitude > 0.000001f);
        }
    }

    private bool CanShoot()
    {
        // Allows shooting anywhere inside the outer edge of the band, up to 6.35 units with
        // defaults, including while backing away.
        return Time.time >= nextShootTime && bodyTarget != null && Vector2.Distance(transform.position, bodyTarget.position) <= attackDistance + distanceTolerance;
    }

    private void Shoot()
    {
        // The cooldown is set before the direction check, so an aborted shot still waits the full
        // cooldown.
        nextShootTime = Time.time + shootCooldown;

        Vector2 spawnPosition = GetProjectileSpawnPosition();
        Vector2 direction = ((Vector2)bodyTarget.position - spawnPosition).normalized;
        // A spawn point sitting on the target gives no usable direction.
        if (direction.sqrMagnitude <= 0.001f)
        {
            return;
        }

        GameAudioController.PlaySoundAt(GameSoundId.MageShoot, spawnPosition);

        GameObject projectileObject = new GameObject("Mage Projectile");
        projectileObject.transform.position = spawnPosition;
        projectileObject.transform.localScale = Vector3.one * projectileSize;

        MageProjectile projectile = projectileObject.AddComponent<MageProjectile>();
        // The mage's own EnemyHealth is passed as the source, so a reflected shot flies back
        // toward it; it may be null.
        projectile.Initialize(direction, projectileSpeed, projectileDamage, reflectedProjectileDamage, projectileLifetime, GetComponent<EnemyHealth>(), projectileColor, reflectedProjectileColor, projectileSortingOrder);
    }

    private Vector2 GetProjectileSpawnPosition()
    {
        if (projectileSpawnPoint != null)
        {
            return projectileSpawnPoint.position;
        }

        // The fallback spawn point is 0.55 units from the centre toward the target.
        if (bodyTarget == null)
        {
            return transform.position;
        }

        Vector2 toTarget = ((Vector2)bodyTarget.position - (Vector2)transform.position).normalized;
        return (Vector2)transform.position + toTarget * 0.55f;
    }

    private void SetVelocity(Vector2 velocity)
    {
        if (rb != null)
        {
            rb.velocity = velocity;
        }
    }

    private void OnDisable()
    {
        // Stops the walk animation while disabled.
        SetMoving(false);
    }

    private void SetMoving(bool isMoving)
    {
        if (animationPlayback != null)
        {
            animationPlayback.SetMoving(isMoving);
        }
    }

    /// <summary>
    /// Targets are tried in order: TeloMovement, then Bring, then any object tagged Player.
    /// </summary>
    private void ResolveBodyTarget()
    {
        if (bodyTarget != null)
        {
            return;
        }

        TeloMovement bodyMovement = FindAnyObjectByType<TeloMovement>();
        if (bodyMovement != null)
        {
            bodyTarget = bodyMovement.transform;
            return;
        }

        Bring bodyBring = FindAnyObjectByType<Bring>();
        if (bodyBring != null)
        {
            bodyTarget = bodyBring.transform;
            return;
        }

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            bodyTarget = player.transform;
        }
    }

    private void FaceTarget()
    {
        if (bodyTarget == null || spriteRenderers == null)
        {
            return;
        }

        bool faceLeft = bodyTarget.position.x < transform.position.x;
        UpdateProjectileSpawnSide(faceLeft);

        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            if (spriteRenderer != null)
            {
                spriteRenderer.flipX = faceLeft;
            }
        }
    }

    private void UpdateProjectileSpawnSide(bool faceLeft)
    {
        if (projectileSpawnPoint == null)
        {
            return;
        }

        Vector3 spawnLocalPosition = projectileSpawnPoint.localPosition;
        // Uses Abs so that calling it every frame puts the muzzle on the facing side instead of
        // toggling sides.
        spawnLocalPosition.x = Mathf.Abs(spawnLocalPosition.x) * (faceLeft ? -1f : 1f);
        projectileSpawnPoint.localPosition = spawnLocalPosition;
    }

    private void EnsureFallbackVisual()
    {
        // A generated visual is added only when no SpriteRenderer exists anywhere in the children.
        if (GetComponentInChildren<SpriteRenderer>() != null)
        {
            return;
        }

        GameObject visualObject = new GameObject("Mage Visual");
        visualObject.transform.SetParent(transform, false);
        visualObject.transform.localScale = Vector3.one * 1.25f;

        SpriteRenderer spriteRenderer = visualObject.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = GetFallbackSprite();
        spriteRenderer.color = fallbackColor;
        spriteRenderer.sortingOrder = fallbackSortingOrder;
    }

    /// <summary>
    /// Draws a 48-pixel white diamond whose alpha is 1 where |x|+|y| ≤ 0.40 in centred UV units and
    /// fades to 0 at 0.48. At 48 pixels per unit the sprite is 1 unit wide, which the visual object
    /// scales by 1.25.
    /// </summary>
    private Sprite GetFallbackSprite()
    {
        if (fallbackSprite != null)
        {
            return fallbackSprite;
        }

        Texture2D texture = new Texture2D(48, 48);

        for (int y = 0; y < 48; y++)
        {
            for (int x = 0; x < 48; x++)
            {
                Vector2 point = new Vector2(x + 0.5f, y + 0.5f) / 48f;
                Vector2 uv = point - Vector2.one * 0.5f;
                float diamondDistance = Mathf.Abs(uv.x) + Mathf.Abs(uv.y);
                float alpha = Mathf.Clamp01((0.48f - diamondDistance) / 0.08f);
                texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }

        texture.Apply();

        fallbackSprite = Sprite.Create(
            texture,
            new Rect(0f, 0f, 48f, 48f),
            new Vector2(0.5f, 0.5f),
            48f);

        return fallbackSprite;
    }
}
