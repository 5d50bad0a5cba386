/*
 * Moves an enemy straight toward the object tagged Player at speed units per second, with each
 * step clamped by DragonArenaBounds. It flips the enemy's sprites to face the player and tells
 * EnemyAnimationPlayback whether the enemy moved this frame, so animations pause while it stands
 * still. The player is searched for by tag until one is found, and disabling the component pauses
 * the animations.
 */
using UnityEngine;

public class enemyAI : MonoBehaviour
{
    /// <summary>
    /// Units per second. FrostWaveAbility temporarily scales this field to slow the enemy.
    /// </summary>
    public float speed;

    private Transform player;
    private SpriteRenderer[] spriteRenderers;
    private EnemyAnimationPlayback animationPlayback;

    void Start()
    {
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        animationPlayback = GetComponent<EnemyAnimationPlayback>();
        if (animationPlayback == null)
        {
            animationPlayback = gameObject.AddComponent<EnemyAnimationPlayback>();
        }
        ResolvePlayer();
        // Faces the player on the first frame, before any movement.
        FacePlayer();
    }

    void Update()
    {
        FacePlayer();

        if (player == null)
        {
            SetMoving(false);
            return;
        }

        Vector2 currentPosition = transform.position;
        Vector2 candidatePosition = Vector2.MoveTowards(
            currentPosition,
            player.position,
            speed * Time.deltaTime
        );

        // The bounds may shorten or block the step, so the animation state below is based on the
        // clamped result.
        candidatePosition = DragonArenaBounds.Instance.ClampEnemyMovement(
            currentPosition,
            candidatePosition
        );

        transform.position = candidatePosition;
        // Compares the squared distance against a tiny threshold, so a step blocked by the bounds
        // or a zero speed counts as not moving.
        SetMoving((candidatePosition - currentPosition).sqrMagnitude > 0.000001f);
    }

    void OnDisable()
    {
        // Pauses animations when the component is disabled, as EnemyHealth does on death.
        SetMoving(false);
    }

    private void SetMoving(bool isMoving)
    {
        if (animationPlayback != null)
        {
            animationPlayback.SetMoving(isMoving);
        }
    }

    private void ResolvePlayer()
    {
        if (player != null)
        {
            return;
        }

        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
        if (playerObject != null)
        {
            player = playerObject.transform;
        }
    }

    private void FacePlayer()
    {
        ResolvePlayer();

        if (player == null || spriteRenderers == null)
        {
            return;
        }

        bool shouldFaceLeft = player.position.x < transform.position.x;
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            if (spriteRenderer != null)
            {
                spriteRenderer.flipX = shouldFaceLeft;
            }
        }
    }
}
