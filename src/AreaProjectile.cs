/*
 * Flies a shot in a straight line and, when it touches an enemy or runs out of range, damages
 * every enemy inside a circle once, then shows a short fading disc and ring before removing
 * itself. Initialize must run first: it sets the direction, stats and start point that Update
 * measures against, and turns off collisions with the TeloMovement object's colliders. Update,
 * OnTriggerEnter2D and OnCollisionEnter2D all lead into Explode, and the exploded flag lets only
 * the first of them act. Explode applies the damage, and ShowExplosionAndDestroy then hides the
 * shot, plays PlayExplosionVisual and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AreaProjectile : MonoBehaviour
{
    /// <summary>
    /// Unit vector set by Initialize, so speed alone sets the units moved per second.
    /// </summary>
    private Vector2 direction;
    /// <summary>
    /// World position sampled in Initialize; the range check measures from here.
    /// </summary>
    private Vector2 startPosition;

    private float speed;
    private float maxDistance;
    private int damage;
    /// <summary>
    /// World-space radius of the damage circle; doubled, it is also the drawn fill's diameter.
    /// </summary>
    private float explosionRadius;
    private Color explosionColor;

    /// <summary>
    /// Set once by Explode and never cleared; every callback checks it first, so the shot explodes
    /// once even if range and a hit fall in the same frame.
    /// </summary>
    private bool exploded;

    /// <summary>
    /// Static, so one soft circle texture is built on first use and reused by every later
    /// explosion.
    /// </summary>
    private static Sprite fallbackSprite;

    /// <summary>
    /// Call once, after the object is placed, because it samples transform.position as the start
    /// point and gathers the child colliders that exist at that moment.
    /// </summary>
    public void Initialize(
        Vector2 direction,
        float speed,
        float maxDistance,
        int damage,
        float explosionRadius,
        Color explosionColor)
    {
        this.direction = direction.normalized;
        this.speed = speed;
        this.maxDistance = maxDistance;
        this.damage = damage;
        this.explosionRadius = explosionRadius;
        this.explosionColor = explosionColor;

        startPosition = transform.position;

        IgnoreDragonBody();
    }

    private void Update()
    {
        if (exploded)
            return;

        // Moves through the transform rather than physics; for example, speed 12 at 60 fps
        // advances 0.2 units a frame, so a 10-unit range takes about 50 frames.
        transform.position += (Vector3)(direction * speed * Time.deltaTime);

        // Runs out of range by straight-line distance and explodes in place even without a hit.
        if (Vector2.Distance(startPosition, transform.position) >= maxDistance)
        {
            Explode();
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (exploded)
            return;

        // GetComponentInParent lets a touch on any child collider of an enemy count.
        EnemyHealth enemy = collision.GetComponentInParent<EnemyHealth>();

        if (enemy != null)
        {
            Explode();
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (exploded)
            return;

        // Same rule as the trigger path, for contacts where neither collider is a trigger.
        EnemyHealth enemy =
            collision.gameObject.GetComponentInParent<EnemyHealth>();

        if (enemy != null)
        {
            Explode();
        }
    }

    private void Explode()
    {
        // Set before anything else so callbacks later in this frame return early.
        exploded = true;

        GameAudioController.PlaySoundAt(
            GameSoundId.AreaProjectileExplosion,
            transform.position);

        // Queried at the current spot with the world radius, independent of the shot's own
        // collider size.
        Collider2D[] hits =
            Physics2D.OverlapCircleAll(
                transform.position,
                explosionRadius
            );

        // An enemy with several colliders in range shows up several times in hits; the set limits
        // it to one TakeDamage per explosion.
        HashSet<EnemyHealth> damagedEnemies = new HashSet<EnemyHealth>();

        foreach (Collider2D hit in hits)
        {
            EnemyHealth enemy = hit.GetComponentInParent<EnemyHealth>();

            if (enemy == null || damagedEnemies.Contains(enemy))
                continue;

            enemy.TakeDamage(
                damage,
                EnemyDamageSource.AreaProjectile
            );

            damagedEnemies.Add(enemy);
        }

        StartCoroutine(ShowExplosionAndDestroy());
    }

    private IEnumerator ShowExplosionAndDestroy()
    {
        // Colliders go off first so no further trigger or collision callbacks arrive during the
        // visual.
        Collider2D[] colliders =
            GetComponentsInChildren<Collider2D>();

        foreach (Collider2D collider in colliders)
        {
            collider.enabled = false;
        }

        // Runs before PlayExplosionVisual creates the fill, so this can only find the shot's own
        // sprite.
        SpriteRenderer spriteRenderer =
            GetComponentInChildren<SpriteRenderer>();

        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = false;
        }

        // The fill and ring are children sized in local units, so the shot's own size is dropped
        // first; otherwise it would shrink the visual below the damage radius.
        transform.localScale = Vector3.one;

        // Waits for the whole visual; destroying the parent afterwards also removes the fill and
        // ring children.
        yield return StartCoroutine(PlayExplosionVisual());

        Destroy(gameObject);
    }

    private IEnumerator PlayExplosionVisual()
    {
        float duration =
            GameSettings.Instance != null
                ? GameSettings.Instance.AreaProjectileExplosionVisualDuration
                : 0.18f;

        float ringWidth =
            GameSettings.Instance != null
                ? GameSettings.Instance.AreaProjectileExplosionRingWidth
                : 0.08f;

        SpriteRenderer fill = CreateExplosionFill();
        LineRenderer ring = CreateExplosionRing(ringWidth);

        float elapsed = 0f;

        while (elapsed < duration)
        {
            float progress = elapsed / duration;
            float fade = 1f - progress;
            // The fill grows from 96% to 100% of the radius and is doubled because the fallback
            // sprite is one unit wide; radius 2.5 gives scale 4.8 at the start and 5.0 at the end.
            float fillScale =
                Mathf.Lerp(explosionRadius * 0.96f, explosionRadius, progress) * 2f;

            if (fill != null)
            {
                fill.transform.localScale = Vector3.one * fillScale;
                // Alpha fades linearly to zero from 55% of the colour's alpha; an alpha of 0.55
                // starts at about 0.30.
                fill.color = new Color(
                    explosionColor.r,
                    explosionColor.g,
                    explosionColor.b,
                    explosionColor.a * fade * 0.55f
                );
            }

            if (ring != null)
            {
                // The ring's alpha is the fade alone and ignores the colour's own alpha.
                ring.startColor = new Color(
                    explosionColor.r,
                    explosionColor.g,
                    explosionColor.b,
                    fade
                );

                ring.endColor = ring.startColor;
                // The ring thins to 65% of its width by the end; 0.08 becomes 0.052.
                ring.startWidth = ringWidth * (1f - progress * 0.35f);
                ring.endWidth = ring.startWidth;

                DrawExplosionRing(ring, explosionRadius);
            }

            // Advanced after drawing, so the first frame shows progress 0, and a duration of zero
            // or less draws nothing.
            elapsed += Time.deltaTime;
            yield return null;
        }

        // The ring's material was made for this blast alone, so it goes with it.
        if (ring != null)
        {
            Destroy(ring.material);
        }
    }

    private SpriteRenderer CreateExplosionFill()
    {
        GameObject fillObject =
            new GameObject("AOE Explosion Fill");

        // worldPositionStays false centres the child on the shot in local units, which is why the
        // parent's scale is reset beforehand.
        fillObject.transform.SetParent(transform, false);

        SpriteRenderer renderer =
            fillObject.AddComponent<SpriteRenderer>();

        renderer.sprite = GetFallbackSprite();
        renderer.color = explosionColor;
        renderer.sortingOrder = GetExplosionSortingOrder();

        return renderer;
    }

    private LineRenderer CreateExplosionRing(float ringWidth)
    {
        GameObject ringObject =
            new GameObject("AOE Explosion Ring");

        ringObject.transform.SetParent(transform, false);

        LineRenderer line =
            ringObject.AddComponent<LineRenderer>();

        line.loop = true;
        // Local space keeps the ring centred on the object; loop joins the last point back to the
        // first.
        line.useWorldSpace = false;
        line.positionCount = 48;
        line.startWidth = ringWidth;
        line.endWidth = ringWidth;
        line.startColor = explosionColor;
        line.endColor = explosionColor;
        // One above the fill so the outline draws over it.
        line.sortingOrder = GetExplosionSortingOrder() + 1;
        line.material = new Material(Shader.Find("Sprites/Default"));

        return line;
    }

    private int GetExplosionSortingOrder()
    {
        return GameSettings.Instance != null
            ? GameSettings.Instance.AreaProjectileExplosionSortingOrder
            : -9;
    }

    private void DrawExplosionRing(LineRenderer ring, float radius)
    {
        for (int i = 0; i < ring.positionCount; i++)
        {
            // 48 points give a 7.5 degree step; i stops at 47 and loop closes the gap.
            float angle =
                (float)i / ring.positionCount * Mathf.PI * 2f;

            ring.SetPosition(
                i,
                new Vector3(
                    Mathf.Cos(angle),
                    Mathf.Sin(angle),
                    0f
                ) * radius
            );
        }
    }

    private Sprite GetFallbackSprite()
    {
        if (fallbackSprite != null)
            return fallbackSprite;

        Texture2D texture =
            new Texture2D(48, 48);

        for (int y = 0; y < 48; y++)
        {
            for (int x = 0; x < 48; x++)
            {
                Vector2 point =
                    new Vector2(x + 0.5f, y + 0.5f) / 48f;

                float distance =
                    Vector2.Distance(
                        point,
                        new Vector2(0.5f, 0.5f)
                    );

                // Alpha is 1 within 0.38 of the centre and falls to 0 at 0.5; a pixel 0.44 out
                // gets 0.5.
                float alpha =
                    Mathf.Clamp01((0.5f - distance) / 0.12f);

                texture.SetPixel(
                    x,
                    y,
                    new Color(1f, 1f, 1f, alpha)
                );
            }
        }

        texture.Apply();

        // 48 pixels at 48 per unit makes the sprite one world unit wide, pivoted at its centre.
        fallbackSprite =
            Sprite.Create(
                texture,
                new Rect(0f, 0f, 48f, 48f),
                new Vector2(0.5f, 0.5f),
                48f
            );

        return fallbackSprite;
    }

    private void IgnoreDragonBody()
    {
        // Uses the first TeloMovement found; with none, no collisions are ignored.
        TeloMovement dragon =
            FindAnyObjectByType<TeloMovement>();

        if (dragon == null)
            return;

        Collider2D[] projectileColliders =
            GetComponentsInChildren<Collider2D>();

        Collider2D[] dragonColliders =
            dragon.GetComponentsInChildren<Collider2D>();

        // Every pair of shot and TeloMovement colliders is ignored, so neither trigger nor
        // collision callbacks fire between them.
        foreach (Collider2D projectileCollider in projectileColliders)
        {
            foreach (Collider2D dragonCollider in dragonColliders)
            {
                Physics2D.IgnoreCollision(
                    projectileCollider,
                    dragonCollider
                );
            }
        }
    }
}
