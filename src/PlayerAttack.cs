/*
 * Fires the player's basic attack toward the mouse cursor while the left button is held, once
 * gameplay has started and the cooldown has passed. Each shot is a single bullet, a fan or a timed
 * burst, chosen by the upgrade stats, followed by one recoil impulse on the Rigidbody2D. The
 * static block flag stops every instance from firing until the button is released. Burst
 * coroutines are cancelled by bumping a shared sequence id that each running burst checks before
 * every bullet.
 */
using System.Collections;
using UnityEngine;

public class PlayerAttack : MonoBehaviour
{
    [SerializeField]
    private GameObject bulletPrefab;

    [SerializeField]
    private Transform head;

    [SerializeField] private Transform firePoint;

    [SerializeField] private float recoilForce = 5f;

    [SerializeField] private float shootCooldown = 0.25f;

    private Rigidbody2D rb;
    private Bring bring;
    private float nextShootTime;
    private Coroutine burstRoutine;
    private int burstSequenceId;
    /// <summary>
    /// Static, so one call blocks every PlayerAttack; Update clears it only on a frame with the
    /// left button up, so a press that began while blocked never fires.
    /// </summary>
    private static bool blockLeftMouseShootingUntilRelease;

    public static void BlockLeftMouseShootingUntilRelease()
    {
        blockLeftMouseShootingUntilRelease = true;
    }

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        // Looked up once here; if no Bring exists at that moment, CanShoot stays false for this
        // component's whole lifetime.
        bring = FindAnyObjectByType<Bring>();
    }

    private void Update()
    {
        if (!GameSettings.HasGameplayStarted)
        {
            return;
        }

        if (blockLeftMouseShootingUntilRelease)
        {
            if (!Input.GetMouseButton(0))
            {
                blockLeftMouseShootingUntilRelease = false;
            }

            return;
        }

        if (Input.GetMouseButton(0) && CanShoot())
        {
            Shoot();
        }
    }

    private bool CanShoot()
    {
        // Also refuses on the exact frame the bind key goes down, so pressing it while holding the
        // mouse does not fire too; without GameSettings only that key check is skipped.
        return bring != null &&
               !bring.bind &&
               (GameSettings.Instance == null || !Input.GetKeyDown(GameSettings.Instance.BindKey)) &&
               Time.time >= nextShootTime;
    }

    private void Shoot()
    {
        PlayerUpgradeStats upgradeStats = PlayerUpgradeStats.Instance;
        float baseCooldown = GameSettings.Instance != null
            ? GameSettings.Instance.BasicShootCooldown
            : shootCooldown;
        float effectiveCooldown = upgradeStats != null
            ? upgradeStats.GetShootCooldown(baseCooldown)
            : baseCooldown;
        // Example: without GameSettings the base is 0.25 s, then the upgrade stats may change it;
        // at Time.time 10 with no change, the next shot is allowed from 10.25.
        nextShootTime = Time.time + effectiveCooldown;

        Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Matching z keeps the difference in the 2D plane; the direction stays unnormalized, its
        // length being the cursor's distance from firePoint.
        mouseWorldPos.z = firePoint.position.z;
        Vector2 direction = mouseWorldPos - firePoint.position;

        if (upgradeStats != null && upgradeStats.BasicAttackMode == BasicAttackMode.Fan)
        {
            StopBurstRoutine();
            ShootFan(direction, upgradeStats);
        }
        else if (upgradeStats != null && upgradeStats.BasicAttackMode == BasicAttackMode.Burst)
        {
            StopBurstRoutine();
            // StopBurstRoutine already bumped the id; bumping once more gives this burst its own
            // id, which any later StopBurstRoutine call makes stale.
            burstSequenceId++;
            burstRoutine = StartCoroutine(ShootBurst(direction, upgradeStats, burstSequenceId));
        }
        else
        {
            StopBurstRoutine();
            SpawnBullet(direction);
        }

        // Applied once per trigger pull, however many bullets a fan or burst releases.
        ApplyRecoil(direction);
    }

    private void ShootFan(Vector2 direction, PlayerUpgradeStats stats)
    {
        int shotCount = Mathf.Max(1, stats.GetFanShotCount());
        float totalAngle = Mathf.Max(0f, stats.GetFanShotAngle());
        // Example: 3 shots over 30 degrees give a step of 15 and a start of -15, so bullets leave
        // at -15, 0 and +15 degrees around the aim.
        float angleStep = shotCount > 1 ? totalAngle / (shotCount - 1) : 0f;
        float startAngle = -totalAngle * 0.5f;

        for (int i = 0; i < shotCount; i++)
        {
            Vector2 fanDirection = Quaternion.Euler(0f, 0f, startAngle + angleStep * i) * direction;
            SpawnBullet(fanDirection, stats.GetFanShotDamageMultiplier());
        }
    }

    private IEnumerator ShootBurst(Vector2 direction, PlayerUpgradeStats stats, int sequenceId)
    {
        int shotCount = Mathf.Max(1, stats.GetBurstShotCount());
        float shotDelay = Mathf.Max(0f, stats.GetBurstShotDelay());

        for (int i = 0; i < shotCount; i++)
        {
            // A newer shot changed the id, so this burst ends here even without StopCoroutine
            // reaching it.
            if (sequenceId != burstSequenceId)
            {
                yield break;
            }

            SpawnBullet(direction, stats.GetBurstShotDamageMultiplier());

            // No wait follows the last shot; WaitForSeconds counts scaled time, so the spacing
            // stretches when Time.timeScale is lowered.
            if (i < shotCount - 1 && shotDelay > 0f)
            {
                yield return new WaitForSeconds(shotDelay);
            }
        }

        burstRoutine = null;
    }

    private void StopBurstRoutine()
    {
        burstSequenceId++;

        if (burstRoutine == null)
        {
            return;
        }

        StopCoroutine(burstRoutine);
        burstRoutine = null;
    }

    private void SpawnBullet(Vector2 direction, float damageMultiplier = 1f)
    {
        // A prefab set in GameSettings wins over the serialized one; with neither, or no
        // firePoint, nothing spawns and no sound plays.
        GameObject prefabToUse = GameSettings.Instance != null && GameSettings.Instance.BasicBulletPrefab != null
            ? GameSettings.Instance.BasicBulletPrefab
            : bulletPrefab;

        if (prefabToUse == null || firePoint == null)
        {
            return;
        }

        GameObject bullet = Instantiate(prefabToUse, firePoint.position, Quaternion.identity);
        Bullet bulletComponent = bullet.GetComponent<Bullet>();
        if (bulletComponent != null)
        {
            bulletComponent.SetDirection(direction);
        }

        BulletDamageDealer damageDealer = bullet.GetComponentInChildren<BulletDamageDealer>();
        if (damageDealer != null)
        {
            damageDealer.SetDamageMultiplier(damageMultiplier);
        }

        // Plays once per bullet, so a five-bullet fan plays it five times.
        GameAudioController.PlaySound(GameSoundId.BasicProjectileAttack);
    }

    private void ApplyRecoil(Vector2 shotDirection)
    {
        // A near-zero direction, with the cursor sitting on firePoint, is skipped rather than
        // normalized.
        if (rb == null || shotDirection.sqrMagnitude <= 0.001f)
        {
            return;
        }

        PlayerUpgradeStats upgradeStats = PlayerUpgradeStats.Instance;
        float basicRecoil = GameSettings.Instance != null
            ? GameSettings.Instance.BasicShotRecoilForce
            : recoilForce;
        float effectiveRecoil = upgradeStats != null ? upgradeStats.GetRecoil(basicRecoil) : basicRecoil;

        // The impulse points opposite the aim with the recoil strength left after upgrades,
        // independent of the cursor's distance.
        rb.AddForce(-shotDirection.normalized * effectiveRecoil, ForceMode2D.Impulse);
    }
}
