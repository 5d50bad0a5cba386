/*
 * Moves a bullet in a straight line by setting its transform each frame, with speed and lifetime
 * taken from GameSettings when present, otherwise from the fields, and then scaled by upgrade
 * stats. Until SetDirection is called the direction is zero and the bullet does not move. Speed is
 * re-read every frame, but the lifetime is fixed once in Start.
 */
using UnityEngine;

public class Bullet : MonoBehaviour
{
    public float speed = 10f;
    public float lifeTime = 3f;

    Vector2 direction;

    public void SetDirection(Vector2 dir)
    {
        // Normalising makes speed alone decide the distance covered; a zero vector stays zero.
        direction = dir.normalized;
    }

    void Start()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        float sourceLifetime = GameSettings.Instance != null ? GameSettings.Instance.BasicBulletLifetime : lifeTime;
        float actualLifetime = stats != null ? stats.GetBulletLifetime(sourceLifetime) : sourceLifetime;
        // Destruction is scheduled once, so later upgrades do not change this bullet's lifetime.
        Destroy(gameObject, actualLifetime);
        IgnoreDragonBody();
    }

    void Update()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        float sourceSpeed = GameSettings.Instance != null ? GameSettings.Instance.BasicBulletSpeed : speed;
        float actualSpeed = stats != null ? stats.GetBulletSpeed(sourceSpeed) : sourceSpeed;
        // Example: speed 10, direction (1, 0), frame time 0.02 s moves the bullet 0.2 units along
        // x.
        transform.position += new Vector3(
            direction.x * actualSpeed * Time.deltaTime,
            direction.y * actualSpeed * Time.deltaTime,
            0f
        );
    }

    void IgnoreDragonBody()
    {
        // Only the first TeloMovement found is used; with none, no collisions are ignored.
        TeloMovement bodyMovement = FindAnyObjectByType<TeloMovement>();
        if (bodyMovement == null)
        {
            return;
        }

        Collider2D[] bulletColliders = GetComponentsInChildren<Collider2D>();
        Collider2D[] bodyColliders = bodyMovement.GetComponentsInChildren<Collider2D>();

        foreach (Collider2D bulletCollider in bulletColliders)
        {
            foreach (Collider2D bodyCollider in bodyColliders)
            {
                Physics2D.IgnoreCollision(bulletCollider, bodyCollider);
            }
        }
    }
}
