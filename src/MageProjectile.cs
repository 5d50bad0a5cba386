/*
 * A projectile that MageEnemy spawns and that builds itself: Initialize stores its flight values,
 * adds a sprite, trail, trigger collider and kinematic body, and schedules destruction at the end
 * of its lifetime. Update moves it in a straight line through the transform. Trigger and collision
 * events both go to HandleHit. First contact with a reflector turns the shot back toward its
 * source and makes it damage enemies. An unreflected shot damages the player through GameSettings.
 * Consume hides the shot and destroys it once its trail has faded.
 */
using System.Collections;
using UnityEngine;

public class MageProjectile : MonoBehaviour
{
    private Vector2 direction;
    private float speed;
    private int damage;
    private int reflectedDamage;
    private EnemyHealth sourceEnemy;
    private Color normalColor;
    private Color reflectedColor;
    private SpriteRenderer spriteRenderer;
    private TrailRenderer trail;
    /// <summary>
    /// Only ever changes to true: a reflected shot ignores the player and further reflectors.
    /// </summary>
    private bool reflected;
    /// <summary>
    /// Once set, movement and every later hit are ignored.
    /// </summary>
    private bool consumed;

    private static Sprite fallbackSprite;

    public void Initialize(Vector2 direction, float speed, int damage, int reflectedDamage, float lifetime, EnemyHealth sourceEnemy, Color normalColor, Color reflectedColor, int sortingOrder)
    {
        // Normalized so that speed alone sets units per second.
        this.direction = direction.normalized;
        this.speed = speed;
        this.damage = damage;
        this.reflectedDamage = reflectedDamage;
        this.sourceEnemy = sourceEnemy;
        this.normalColor = normalColor;
        this.reflectedColor = reflectedColor;

        EnsureVisual(sortingOrder);
        EnsurePhysics();

        // This timer runs separately from Consume; whichever ends first destroys the object.
        Destroy(gameObject, lifetime);
    }

    private void Update()
    {
        if (consumed)
        {
            return;
        }

        // Moves by transform, not by physics; the kinematic body exists so that trigger events
        // fire.
        transform.position += (Vector3)(direction * speed * Time.deltaTime);
        // Points the object's x-axis along its heading.
        transform.right = direction;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        HandleHit(collision.gameObject, collision);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        HandleHit(collision.gameObject, collision.collider);
    }

    private void HandleHit(GameObject target, Collider2D targetCollider)
    {
        if (consumed || target == null)
        {
            return;
        }

        if (!reflected && IsReflector(target))
        {
            ReflectFrom(target.transform, targetCollider);
            return;
        }

        // A reflected shot hurts the first EnemyHealth it touches, its own source included, and
        // passes through anything else.
        if (reflected)
        {
            EnemyHealth enemyHealth = target.GetComponentInParent<EnemyHealth>();
            if (enemyHealth != null)
            {
                enemyHealth.TakeDamage(reflectedDamage, EnemyDamageSource.Bullet);
                GameAudioController.PlaySoundAt(GameSoundId.MageProjectileHitEnemy, enemyHealth.transform.position);
                Consume();
            }

            return;
        }

        if (IsBodyTarget(target))
        {
            GameSettings settings = GameSettings.Instance;
            if (settings != null)
            {
                // The damage coroutine runs on GameSettings, so it keeps running after this
                // projectile is destroyed.
                settings.StartCoroutine(settings.TakeDamage(damage));
            }

            GameAudioController.PlaySoundAt(GameSoundId.MageProjectileHitBody, transform.position);
            Consume();
        }
    }

    private void ReflectFrom(Transform reflector, Collider2D reflectorCollider)
    {
        reflected = true;
        GameAudioController.PlaySoundAt(GameSoundId.MageProjectileReflect, transform.position);

        // Aims back at the source's current position. If the source is gone, it aims at a point
        // one unit behind, which reverses the heading.
        Vector2 reflectedFrom = sourceEnemy != null
            ? (Vector2)sourceEnemy.transform.position
            : (Vector2)transform.position - direction;

        Vector2 reflectedDirection = reflectedFrom - (Vector2)transform.position;
        // If the shot sits on its source, it heads away from the reflector instead.
        if (reflectedDirection.sqrMagnitude <= 0.001f && reflector != null)
        {
            reflectedDirection = (Vector2)transform.position - (Vector2)reflector.position;
        }

        // When neither aim point gives a direction, the heading is reversed.
        direction = reflectedDirection.sqrMagnitude > 0.001f ? reflectedDirection.normalized : -direction;

        if (spriteRenderer != null)
        {
            spriteRenderer.color = reflectedColor;
        }

        if (trail != null)
        {
            trail.Clear();
            trail.startColor = new Color(reflectedColor.r, reflectedColor.g, reflectedColor.b, 0.6f);
            trail.endColor = new Color(reflectedColor.r, reflectedColor.g, reflectedColor.b, 0f);
        }

        // Stops further contact events between this shot and the collider it bounced off.
        if (reflectorCollider != null)
        {
            Collider2D projectileCollider = GetComponent<Collider2D>();
            if (projectileCollider != null)
            {
                Physics2D.IgnoreCollision(projectileCollider, reflectorCollider);
            }
        }
    }

    /// <summary>
    /// Any of these four components on the object or its parents makes it a reflector.
    /// </summary>
    private bool IsReflector(GameObject target)
    {
        return target.GetComponentInParent<ProjectileReflector>() != null ||
               target.GetComponentInParent<HeadMovement>() != null ||
               target.GetComponentInParent<BibleOrbitWeapon>() != null ||
               target.GetComponentInParent<ManaOrbVfx>() != null;
    }

    /// <summary>
    /// Reflectors are excluded here, so an object that is both a reflector and part of the body
    /// always reflects.
    /// </summary>
    private bool IsBodyTarget(GameObject target)
    {
        return !IsReflector(target) &&
               (target.CompareTag("Player") ||
               target.GetComponentInParent<TeloMovement>() != null ||
               target.GetComponentInParent<Bring>() != null ||
               target.GetComponentInParent<GameSettings>() != null);
    }

    private void Consume()
    {
        // Set first, so that contacts arriving in the same frame return early.
        consumed = true;

        Collider2D projectileCollider = GetComponent<Collider2D>();
        if (projectileCollider != null)
        {
            projectileCollider.enabled = false;
        }

        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = false;
        }

        if (trail != null)
        {
            trail.emitting = false;
        }

        StartCoroutine(DestroyAfterTrail());
    }

    private IEnumerator DestroyAfterTrail()
    {
        // Waits the trail's lifetime (0.18 s) so that the trail fades out before the object goes.
        yield return new WaitForSeconds(trail != null ? trail.time : 0f);
        Destroy(gameObject);
    }

    /// <summary>
    /// EnsureVisual made the trail's material for this shot alone, so it goes with the shot.
    /// </summary>
    private void OnDestroy()
    {
        if (trail != null)
        {
            Destroy(trail.material);
        }
    }

    private void EnsureVisual(int sortingOrder)
    {
        // The sprite is shared between shots, but each shot gets its own renderers.
        spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = GetFallbackSprite();
        spriteRenderer.color = normalColor;
        spriteRenderer.sortingOrder = sortingOrder;

        trail = gameObject.AddComponent<TrailRenderer>();
        trail.time = 0.18f;
        trail.startWidth = 0.24f;
        trail.endWidth = 0f;
        trail.startColor = new Color(normalColor.r, normalColor.g, normalColor.b, 0.55f);
        trail.endColor = new Color(normalColor.r, normalColor.g, normalColor.b, 0f);
        // One below the sprite, so the trail draws behind the ball.
        trail.sortingOrder = sortingOrder - 1;
        trail.material = new Material(Shader.Find("Sprites/Default"));
    }

    private void EnsurePhysics()
    {
        CircleCollider2D projectileCollider = gameObject.AddComponent<CircleCollider2D>();
        projectileCollider.isTrigger = true;
        // The sprite is 1 unit wide (32 pixels at 32 per unit), so a local radius of 0.5 matches
        // it and scales with the projectile size.
        projectileCollider.radius = 0.5f;

        Rigidbody2D projectileRb = gameObject.AddComponent<Rigidbody2D>();
        projectileRb.bodyType = RigidbodyType2D.Kinematic;
        projectileRb.gravityScale = 0f;
    }

    /// <summary>
    /// Draws a 32-pixel white disc with alpha 1 within 0.38 of the centre, fading to 0 at its 0.5
    /// edge; it is made once and cached statically.
    /// </summary>
    private Sprite GetFallbackSprite()
    {
        if (fallbackSprite != null)
        {
            return fallbackSprite;
        }

        Texture2D texture = new Texture2D(32, 32);

        for (int y = 0; y < 32; y++)
        {
            for (int x = 0; x < 32; x++)
            {
                Vector2 point = new Vector2(x + 0.5f, y + 0.5f) / 32f;
                float distance = Vector2.Distance(point, new Vector2(0.5f, 0.5f));
                float alpha = Mathf.Clamp01((0.5f - distance) / 0.12f);
                texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }

        texture.Apply();

        fallbackSprite = Sprite.Create(
            texture,
            new Rect(0f, 0f, 32f, 32f),
            new Vector2(0.5f, 0.5f),
            32f);

        return fallbackSprite;
    }
}
