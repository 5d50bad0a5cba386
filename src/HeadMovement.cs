/*
 * Reads movement and mouse input each frame and turns it into head and body motion, clamping every
 * step against the arena bounds. A left click while carried unbinds the head and launches it
 * toward the cursor. A right click or the configured key launches the carried body instead. Both
 * dashes share one cooldown, damage each enemy on contact at most once per dash, and keep
 * invulnerability on until the dash ends. Unlocked upgrades add timed trail and side-burst damage
 * during a dash, an explosion at its end and a shield afterward, each drawn by a runtime-built
 * visual that a coroutine fades and destroys.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// Drives the head in three states: free movement, carried on the body (bring.bind), and dashing.
/// FixedUpdate moves bodies and LateUpdate re-pins the head so it ends each frame at the neck.
/// </summary>
public class HeadMovement : MonoBehaviour
{
    /// <summary>
    /// The body object. If it is left unassigned, it is taken from the Bring object, and its
    /// Rigidbody2D becomes bodyRb.
    /// </summary>
    [SerializeField] private GameObject telo;
    private Bring bring;
    private GameSettings settings;

    private Rigidbody2D rb;
    private Rigidbody2D bodyRb;

    private Vector2 moveDir;
    private Vector2 dashDir;
    /// <summary>
    /// Velocity state that SmoothDamp uses for the glide into the neck position. It is zeroed on
    /// each carry entry and again when the glide completes.
    /// </summary>
    private Vector2 carryEnterVelocity;

    private bool isDashing;
    /// <summary>
    /// Set from EnterCarryMode until the head comes within 0.05 units of the neck. While it is set,
    /// no dash can start.
    /// </summary>
    private bool isEnteringCarry;
    private DashMode dashMode;
    /// <summary>
    /// Counts down in fixed steps. Hitting the arena edge forces it to zero, which ends the dash on
    /// that same step.
    /// </summary>
    private float dashTimeRemaining;
    /// <summary>
    /// Time.time at which the next dash of either mode may start. It is set when a dash begins, not
    /// when it ends.
    /// </summary>
    private float nextDashTime;
    /// <summary>
    /// The trail and side-burst timers both start at the dash's start time, so the first tick of
    /// each unlocked effect fires on the first dash step.
    /// </summary>
    private float nextDashTrailTime;
    private float nextDashSideBurstTime;
    /// <summary>
    /// Static, so every instance shares the one generated circle sprite. It is built on first use.
    /// </summary>
    private static Sprite fallbackCircleSprite;
    /// <summary>
    /// Enemies already hit by the current dash's contact damage. It is cleared at each dash start.
    /// The area effects keep their own per-call sets instead.
    /// </summary>
    private readonly HashSet<EnemyHealth> dashDamagedEnemies = new HashSet<EnemyHealth>();
    private enum DashMode
    {
        None,
        HeadShot,
        BodyRocket
    }

    private void Awake()
    {
        EnsureProjectileReflectors();
    }

    private void Start()
    {
        // settings and bring are first read here, so every method that can run earlier guards
        // against null.
        settings = GameSettings.Instance;
        bring = FindAnyObjectByType<Bring>();
        rb = GetComponent<Rigidbody2D>();
        // Runs after bring is found, because telo falls back to bring's GameObject.
        ResolveBodyReferences();
    }

    private void Update()
    {
        if (!GameSettings.HasGameplayStarted)
        {
            // Clearing the input before gameplay keeps the footsteps off, even though the audio is
            // still updated below.
            moveDir = Vector2.zero;
            UpdateFootstepAudio();
            return;
        }

        Inputs();
        UpdateFootstepAudio();

        // The head shot is tried first, so a frame where both buttons are pressed starts the head
        // shot.
        if (CanStartHeadShotDash())
        {
            StartHeadShotDash();
            return;
        }

        if (CanStartBodyRocketDash())
        {
            StartBodyRocketDash();
        }
    }

    private void EnsureProjectileReflectors()
    {
        AddProjectileReflector(gameObject);

        // The true argument includes inactive children, so colliders that are disabled now also
        // get a reflector.
        Collider2D[] colliders = GetComponentsInChildren<Collider2D>(true);
        for (int i = 0; i < colliders.Length; i++)
            AddProjectileReflector(colliders[i].gameObject);
    }

    private void AddProjectileReflector(GameObject target)
    {
        // Objects that already carry a reflector are skipped, so a GameObject holding several
        // colliders ends up with just one.
        if (target != null && target.GetComponent<ProjectileReflector>() == null)
            target.AddComponent<ProjectileReflector>();
    }

    private void FixedUpdate()
    {
        if (!GameSettings.HasGameplayStarted)
        {
            StopMotionForIntro();
            return;
        }

        // A head-shot dash replaces both carry and free movement until FinishRocketDash clears
        // isDashing.
        if (isDashing && dashMode == DashMode.HeadShot)
        {
            UpdateHeadDash();
            return;
        }

        if (bring != null && bring.bind)
            UpdateCarryMode();
        else
            MoveHeadFreely();
    }

    private void LateUpdate()
    {
        if (!GameSettings.HasGameplayStarted)
        {
            return;
        }

        if (bring != null && bring.bind)
            PinHeadToBody(GetBodyPosition());
    }

    /// <summary>
    /// Cancels any dash and starts a glide rather than a snap. Each PinHeadToBody call from here on
    /// SmoothDamps the head from where it is toward the neck until it arrives.
    /// </summary>
    public void EnterCarryMode()
    {
        ResolveBodyReferences();
        isDashing = false;
        dashMode = DashMode.None;
        isEnteringCarry = true;
        carryEnterVelocity = Vector2.zero;

        if (rb != null)
        {
            rb.velocity = Vector2.zero;
            rb.angularVelocity = 0f;
        }

        PinHeadToBody(GetBodyPosition());
    }

    /// <summary>
    /// Ending a dash here does not go through FinishRocketDash, so no end explosion or after-shield
    /// is applied. Both bodies are stopped so the free head starts at rest.
    /// </summary>
    public void ExitCarryMode()
    {
        isDashing = false;
        dashMode = DashMode.None;
        isEnteringCarry = false;
        dashTimeRemaining = 0f;

        if (settings != null)
            settings.SetInvulnerable(false);

        if (bodyRb != null)
        {
            bodyRb.velocity = Vector2.zero;
            bodyRb.angularVelocity = 0f;
        }

        if (rb != null)
        {
            rb.velocity = Vector2.zero;
            rb.angularVelocity = 0f;
        }
    }

    /// <summary>
    /// Fills only the references that are missing, so it can be called repeatedly: from Start, from
    /// EnterCarryMode and on every intro fixed step.
    /// </summary>
    private void ResolveBodyReferences()
    {
        if (telo == null && bring != null)
            telo = bring.gameObject;

        if (bodyRb == null && telo != null)
            bodyRb = telo.GetComponent<Rigidbody2D>();
    }

    private void Inputs()
    {
        float x = Input.GetAxisRaw("Horizontal");
        float y = Input.GetAxisRaw("Vertical");
        // Normalizing keeps diagonal input at the same speed. For example, a raw input of (1,1)
        // becomes about (0.707,0.707).
        moveDir = new Vector2(x, y).normalized;
    }

    private void UpdateFootstepAudio()
    {
        if (GameAudioController.Instance == null)
            return;

        // Footsteps play only while the head is carried, not dashing, and the input magnitude is
        // above 0.1.
        bool isMoving = moveDir.sqrMagnitude > 0.01f && !isDashing && bring != null && bring.bind;
        GameAudioController.Instance.SetFootstepsActive(isMoving);
    }

    private void StopMotionForIntro()
    {
        ResolveBodyReferences();

        if (rb != null)
        {
            rb.velocity = Vector2.zero;
            rb.angularVelocity = 0f;
        }

        if (bodyRb != null)
        {
            bodyRb.velocity = Vector2.zero;
            bodyRb.angularVelocity = 0f;
        }
    }

    private void MoveHeadFreely()
    {
        if (rb == null || settings == null)
            return;

        Vector2 desiredVelocity = moveDir * settings.HeadSpeed;
        // Example: with HeadSpeed 5 and a fixed step of 0.02, the target point lies 0.1 units
        // ahead of the head.
        Vector2 desiredPosition = rb.position + desiredVelocity * Time.fixedDeltaTime;
        Vector2 clampedPosition = DragonArenaBounds.Instance.ClampPlayerMovement(rb.position, desiredPosition);
        // If the clamp moved the target by more than 0.01 units, the head is placed at the clamped
        // point with zero velocity. Otherwise the velocity alone carries it through this step.
        if ((clampedPosition - desiredPosition).sqrMagnitude > 0.0001f)
        {
            rb.velocity = Vector2.zero;
            rb.MovePosition(clampedPosition);
            return;
        }

        rb.velocity = desiredVelocity;
    }

    private void UpdateCarryMode()
    {
        if (settings == null)
            return;

        // A body rocket overrides steering: the direction locked at the dash start, times the dash
        // speed, replaces the player's input.
        Vector2 bodyVelocity = isDashing && dashMode == DashMode.BodyRocket
            ? dashDir * settings.RocketDashSpeed
            : moveDir * settings.CarryMoveSpeed;

        Vector2 bodyPosition = MoveBody(bodyVelocity);
        // The body moves first, and then the head is pinned to the body's new position, so both
        // stay together within the same physics step.
        PinHeadToBody(bodyPosition);

        if (isDashing && dashMode == DashMode.BodyRocket)
        {
            DamageEnemiesDuringDash(bodyPosition);
            // No upgrade-unlock check is needed here, because a body-rocket dash always qualifies
            // for upgrade effects.
            UpdateRocketDashUpgradeEffects(bodyPosition);

            // MoveBody may already have zeroed the timer at the arena edge. In that case the dash
            // finishes on this step.
            dashTimeRemaining -= Time.fixedDeltaTime;
            if (dashTimeRemaining <= 0f)
                FinishRocketDash();
        }
    }

    private void UpdateHeadDash()
    {
        if (settings == null || rb == null)
        {
            // With no settings or rigidbody, the head dash ends at once instead of moving.
            FinishRocketDash();
            return;
        }

        Vector2 headVelocity = dashDir * settings.RocketDashSpeed;
        Vector2 desiredPosition = rb.position + headVelocity * Time.fixedDeltaTime;
        Vector2 clampedPosition = DragonArenaBounds.Instance.ClampPlayerMovement(rb.position, desiredPosition);
        // A clamp shift of more than 0.01 units counts as reaching the arena edge. That stops the
        // head and, in the countdown below, ends the dash.
        bool hitArenaLimit = (clampedPosition - desiredPosition).sqrMagnitude > 0.0001f;

        rb.velocity = hitArenaLimit ? Vector2.zero : headVelocity;
        rb.MovePosition(clampedPosition);

        // Damage is centred on the clamped point, which is where the head actually ends up.
        DamageEnemiesDuringDash(clampedPosition);

        if (CanUseRocketDashUpgradeEffects(DashMode.HeadShot))
            UpdateRocketDashUpgradeEffects(clampedPosition);

        dashTimeRemaining = hitArenaLimit ? 0f : dashTimeRemaining - Time.fixedDeltaTime;
        if (dashTimeRemaining <= 0f)
            FinishRocketDash();
    }

    private Vector2 MoveBody(Vector2 bodyVelocity)
    {
        Vector2 currentPosition = GetBodyPosition();
        Vector2 desiredPosition = currentPosition + bodyVelocity * Time.fixedDeltaTime;
        Vector2 clampedPosition = DragonArenaBounds.Instance.ClampPlayerMovement(currentPosition, desiredPosition);
        bool hitArenaLimit = (clampedPosition - desiredPosition).sqrMagnitude > 0.0001f;

        if (bodyRb != null)
        {
            bodyRb.velocity = hitArenaLimit ? Vector2.zero : bodyVelocity;
            // Setting both the rigidbody and the transform moves the body at once, so
            // GetBodyPosition and the head pin read the new point in this same step.
            bodyRb.position = clampedPosition;
            telo.transform.position = clampedPosition;
        }
        else if (telo != null)
        {
            telo.transform.position = clampedPosition;
        }

        // A body rocket that reaches the arena edge ends on this step.
        if (hitArenaLimit && isDashing && dashMode == DashMode.BodyRocket)
            dashTimeRemaining = 0f;

        return clampedPosition;
    }

    private void PinHeadToBody(Vector2 bodyPosition)
    {
        if (rb == null)
            return;

        // The neck point is clamped starting from the head's current position, so the head also
        // stays inside the arena bounds.
        Vector2 neckPosition = GetNeckRootPosition(bodyPosition);
        neckPosition = DragonArenaBounds.Instance.ClampPlayerMovement(rb.position, neckPosition);

        if (isEnteringCarry && settings != null)
        {
            Vector2 target = neckPosition;
            // The smoothing time is floored at 0.01 so that SmoothDamp is never given zero.
            float smoothTime = Mathf.Max(0.01f, settings.CarryEnterSmoothTime);
            neckPosition = Vector2.SmoothDamp(rb.position, target, ref carryEnterVelocity, smoothTime);

            // A squared distance of 0.0025 is 0.05 units. Within that range the head snaps to the
            // neck and the glide ends.
            if ((neckPosition - target).sqrMagnitude <= 0.0025f)
            {
                neckPosition = target;
                isEnteringCarry = false;
                carryEnterVelocity = Vector2.zero;
            }
        }

        // Velocity is zeroed so the physics step does not carry the pinned head off the neck.
        rb.velocity = Vector2.zero;
        rb.position = neckPosition;
        transform.position = neckPosition;
    }

    private Vector2 GetBodyPosition()
    {
        if (bodyRb != null)
            return bodyRb.position;

        // With no body available, the head's own position stands in, which makes the neck offset
        // relative to the head itself.
        return telo != null ? telo.transform.position : transform.position;
    }

    private Vector2 GetNeckRootPosition(Vector2 bodyPosition)
    {
        if (settings == null)
            return bodyPosition;

        Vector2 direction = GetDirectionToCursor(bodyPosition);
        // The neck sits on the side of the body facing away from the cursor. For example, with the
        // body at (0,0), the cursor at (3,0) and BindMinDistance 1, the neck is at (-1,0).
        return bodyPosition - direction * settings.BindMinDistance;
    }

    private bool CanStartDash()
    {
        // Dashes can start only while the head is carried, and never during the entry glide or the
        // cooldown.
        return !isDashing
            && !isEnteringCarry
            && settings != null
            && bring != null
            && bring.bind
            && Time.time >= nextDashTime;
    }

    private bool CanStartHeadShotDash()
    {
        return CanStartDash() && Input.GetMouseButtonDown(0);
    }

    private bool CanStartBodyRocketDash()
    {
        // settings is dereferenced only after CanStartDash has confirmed it is non-null, because
        // the && operator short-circuits.
        return CanStartDash()
            && (Input.GetMouseButtonDown(1) || Input.GetKeyDown(settings.RocketDashKey));
    }

    private void StartHeadShotDash()
    {
        // The aim is taken from the head, not from the body, because the head is what flies.
        dashDir = GetDirectionToCursor(rb != null ? rb.position : (Vector2)transform.position);
        GameAudioController.PlaySound(GameSoundId.HeadDash);

        // The head leaves the body before the dash state is set.
        if (bring != null && bring.bind)
            bring.unBind();

        BeginRocketDash(DashMode.HeadShot);
        PlayerAttack.BlockLeftMouseShootingUntilRelease();

        if (rb != null)
            rb.velocity = dashDir * settings.RocketDashSpeed;

        settings.SetInvulnerable(true);
    }

    private void StartBodyRocketDash()
    {
        // A body rocket is aimed from the body's position.
        dashDir = GetDirectionToCursor(GetBodyPosition());
        GameAudioController.PlaySound(GameSoundId.RocketDash);
        BeginRocketDash(DashMode.BodyRocket);
        settings.SetInvulnerable(true);
    }

    private void BeginRocketDash(DashMode mode)
    {
        dashMode = mode;
        dashTimeRemaining = settings.RocketDashTime;
        nextDashTime = Time.time + settings.RocketDashCooldown;
        nextDashTrailTime = Time.time;
        nextDashSideBurstTime = Time.time;
        dashDamagedEnemies.Clear();
        isDashing = true;
    }

    private void FinishRocketDash()
    {
        // The mode and end position are captured before the dash state is cleared, because the
        // effects below depend on them.
        DashMode finishedMode = dashMode;
        Vector2 finishPosition = finishedMode == DashMode.HeadShot && rb != null
            ? rb.position
            : GetBodyPosition();

        isDashing = false;
        dashMode = DashMode.None;

        // The end explosion fires while invulnerability is still on.
        if (CanUseRocketDashUpgradeEffects(finishedMode))
            ApplyRocketDashFinishEffects(finishPosition);

        if (settings != null)
            settings.SetInvulnerable(false);

        if (bodyRb != null)
            bodyRb.velocity = Vector2.zero;

        // A body rocket ends by unbinding the head. A head shot already unbound it at the start.
        if (finishedMode == DashMode.BodyRocket && bring != null && bring.bind)
            bring.unBind();

        // Runs after SetInvulnerable(false), so the timed invulnerability grant is the last
        // invulnerability call for this dash.
        if (CanUseRocketDashUpgradeEffects(finishedMode))
            ApplyRocketDashAfterShield(finishedMode);
    }

    private Vector2 GetDirectionToCursor()
    {
        return GetDirectionToCursor(GetBodyPosition());
    }

    private Vector2 GetDirectionToCursor(Vector2 origin)
    {
        if (Camera.main == null)
            return Vector2.right;

        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // z is zeroed so the direction is measured in the 2D plane only.
        mousePos.z = 0f;

        Vector2 direction = (Vector2)mousePos - origin;
        // When the cursor is on top of the origin (within about 0.03 units), the direction falls
        // back to right, which avoids normalizing a zero vector.
        if (direction.sqrMagnitude <= 0.001f)
            return Vector2.right;

        return direction.normalized;
    }

    private void DamageEnemiesDuringDash(Vector2 hitCenter)
    {
        // Runs on every dash step. dashDamagedEnemies limits each enemy to one hit per dash even
        // though the circle overlaps it on many steps.
        Collider2D[] hits = Physics2D.OverlapCircleAll(hitCenter, settings.RocketDashDamageRadius);

        foreach (Collider2D hit in hits)
        {
            // GetComponentInParent lets a hit on any child collider count toward the enemy that
            // owns it.
            EnemyHealth enemyHealth = hit.GetComponentInParent<EnemyHealth>();
            if (enemyHealth == null || dashDamagedEnemies.Contains(enemyHealth))
                continue;

            enemyHealth.TakeDamage(settings.RocketDashDamage, EnemyDamageSource.RocketDash);
            GameAudioController.PlaySoundAt(dashMode == DashMode.HeadShot ? GameSoundId.HeadDashHit : GameSoundId.RocketDashHit, enemyHealth.transform.position);
            dashDamagedEnemies.Add(enemyHealth);
        }
    }

    private void UpdateRocketDashUpgradeEffects(Vector2 dashPosition)
    {
        PlayerUpgradeStats upgrades = PlayerUpgradeStats.Instance;
        if (settings == null || upgrades == null)
            return;

        if (upgrades.RocketDashFireTrailUnlocked && Time.time >= nextDashTrailTime)
        {
            DamageEnemiesInArea(
                dashPosition,
                settings.RocketDashTrailRadius,
                settings.RocketDashTrailDamage,
                0f
            );

            SpawnDashAreaVisual(
                dashPosition,
                settings.RocketDashTrailRadius,
                settings.RocketDashTrailVisualColor,
                "Rocket Dash Trail"
            );

            nextDashTrailTime = Time.time + settings.RocketDashTrailInterval;
        }

        if (upgrades.RocketDashSideBurstsUnlocked && Time.time >= nextDashSideBurstTime)
        {
            Vector2 referenceDirection = dashDir.sqrMagnitude > 0.001f
                ? dashDir.normalized
                : Vector2.right;
            // Rotates the dash direction 90° counterclockwise. For example, a dash along (1,0)
            // puts the bursts at ±offset along (0,1), on both flanks.
            Vector2 side = new Vector2(-referenceDirection.y, referenceDirection.x);
            Vector2 sideACenter = dashPosition + side * settings.RocketDashSideBurstOffset;
            Vector2 sideBCenter = dashPosition - side * settings.RocketDashSideBurstOffset;

            DamageEnemiesInArea(
                sideACenter,
                settings.RocketDashSideBurstRadius,
                settings.RocketDashSideBurstDamage,
                0f
            );

            DamageEnemiesInArea(
                sideBCenter,
                settings.RocketDashSideBurstRadius,
                settings.RocketDashSideBurstDamage,
                0f
            );

            SpawnDashAreaVisual(
                sideACenter,
                settings.RocketDashSideBurstRadius,
                settings.RocketDashSideBurstVisualColor,
                "Rocket Dash Side Burst"
            );

            SpawnDashAreaVisual(
                sideBCenter,
                settings.RocketDashSideBurstRadius,
                settings.RocketDashSideBurstVisualColor,
                "Rocket Dash Side Burst"
            );

            nextDashSideBurstTime = Time.time + settings.RocketDashSideBurstInterval;
        }
    }

    private bool CanUseRocketDashUpgradeEffects(DashMode mode)
    {
        if (mode == DashMode.BodyRocket)
            return true;

        PlayerUpgradeStats upgrades = PlayerUpgradeStats.Instance;
        return mode == DashMode.HeadShot
            && upgrades != null
            && upgrades.HeadDashRocketDashUpgradesUnlocked;
    }

    private void ApplyRocketDashFinishEffects(Vector2 finishPosition)
    {
        PlayerUpgradeStats upgrades = PlayerUpgradeStats.Instance;
        if (settings == null || upgrades == null || !upgrades.RocketDashEndExplosionUnlocked)
            return;

        DamageEnemiesInArea(
            finishPosition,
            settings.RocketDashEndExplosionRadius,
            settings.RocketDashEndExplosionDamage,
            settings.RocketDashEndExplosionKnockback
        );

        SpawnDashAreaVisual(
            finishPosition,
            settings.RocketDashEndExplosionRadius,
            settings.RocketDashEndExplosionVisualColor,
            "Rocket Dash End Explosion"
        );
    }

    private void ApplyRocketDashAfterShield(DashMode finishedMode)
    {
        PlayerUpgradeStats upgrades = PlayerUpgradeStats.Instance;
        if (settings == null || upgrades == null || !upgrades.RocketDashAfterShieldUnlocked)
            return;

        settings.GrantTemporaryInvulnerability(settings.RocketDashAfterShieldDuration);

        Transform shieldTarget = finishedMode == DashMode.BodyRocket && telo != null
            ? telo.transform
            : transform;

        SpawnDashShieldVisual(
            shieldTarget,
            settings.RocketDashAfterShieldDuration
        );
    }

    private void DamageEnemiesInArea(Vector2 center, float radius, int damage, float knockbackForce)
    {
        // The set is local, so a single call hits each enemy once. Repeated trail ticks can hit
        // the same enemy again on each interval.
        HashSet<EnemyHealth> damagedEnemies = new HashSet<EnemyHealth>();
        // A negative radius is floored at zero.
        Collider2D[] hits = Physics2D.OverlapCircleAll(center, Mathf.Max(0f, radius));

        foreach (Collider2D hit in hits)
        {
            EnemyHealth enemyHealth = hit.GetComponentInParent<EnemyHealth>();
            if (enemyHealth == null || damagedEnemies.Contains(enemyHealth))
                continue;

            ApplyKnockback(enemyHealth, center, knockbackForce);
            enemyHealth.TakeDamage(damage, EnemyDamageSource.RocketDash);
            damagedEnemies.Add(enemyHealth);
        }
    }

    private void ApplyKnockback(EnemyHealth enemyHealth, Vector2 center, float force)
    {
        if (force <= 0f || enemyHealth == null)
            return;

        Rigidbody2D enemyRb = enemyHealth.GetComponentInParent<Rigidbody2D>();
        if (enemyRb == null)
            return;

        // Knockback pushes outward from the effect centre. An enemy sitting on the centre is
        // pushed along the dash direction, or to the right if there is none.
        Vector2 direction = enemyRb.position - center;
        if (direction.sqrMagnitude <= 0.001f)
            direction = dashDir.sqrMagnitude > 0.001f ? dashDir : Vector2.right;

        enemyRb.AddForce(direction.normalized * force, ForceMode2D.Impulse);
    }

    private void SpawnDashAreaVisual(Vector2 center, float radius, Color color, string visualName)
    {
        if (settings == null)
            return;

        // The radius is floored at 0.05 so the visual never collapses to nothing.
        float safeRadius = Mathf.Max(0.05f, radius);
        float duration = settings.RocketDashAreaVisualDuration;

        GameObject effect = new GameObject(visualName);
        effect.transform.position = center;

        SpriteRenderer fill = effect.AddComponent<SpriteRenderer>();
        fill.sprite = GetFallbackCircleSprite();
        // The fill is drawn at 28% of the colour's alpha. For example, an alpha of 1 gives 0.28.
        fill.color = new Color(color.r, color.g, color.b, color.a * 0.28f);
        // The fill is placed one sorting order below the ring, so the ring draws on top of it.
        fill.sortingOrder = settings.RocketDashEffectSortingOrder - 1;
        // The generated sprite is one world unit across, so a scale of twice the radius gives a
        // diameter of twice the radius.
        fill.transform.localScale = Vector3.one * safeRadius * 2f;

        BulletImpactRing ring = effect.AddComponent<BulletImpactRing>();
        ring.Play(color, safeRadius, duration, 0.06f, settings.RocketDashEffectSortingOrder);

        StartCoroutine(FadeAreaVisual(effect, fill, safeRadius, duration));
    }

    private IEnumerator FadeAreaVisual(GameObject effect, SpriteRenderer fill, float radius, float duration)
    {
        Color startColor = fill != null ? fill.color : Color.clear;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            // Over the duration, the alpha falls linearly to zero while the scale grows from 1.1r
            // to 2r. For example, with radius 1 the scale goes from 1.1 to 2.
            float normalized = elapsed / duration;
            float alpha = 1f - normalized;

            if (fill != null)
            {
                fill.color = new Color(startColor.r, startColor.g, startColor.b, startColor.a * alpha);
                fill.transform.localScale = Vector3.one * Mathf.Lerp(radius * 1.1f, radius * 2f, normalized);
            }

            elapsed += Time.deltaTime;
            yield return null;
        }

        // Destroying the effect object also removes the ring component that was attached to it.
        if (effect != null)
            Destroy(effect);
    }

    private void SpawnDashShieldVisual(Transform target, float duration)
    {
        if (target == null || settings == null || duration <= 0f)
            return;

        GameObject shield = new GameObject("Rocket Dash After Shield");
        // Parenting the shield at the local origin keeps it centred on the target while the target
        // moves.
        shield.transform.SetParent(target, false);
        shield.transform.localPosition = Vector3.zero;

        LineRenderer ring = shield.AddComponent<LineRenderer>();
        ring.loop = true;
        ring.useWorldSpace = false;
        ring.positionCount = 48;
        ring.startWidth = 0.07f;
        ring.endWidth = 0.07f;
        ring.sortingOrder = settings.RocketDashEffectSortingOrder + 2;
        // Each shield gets its own material, which is destroyed together with it.
        ring.material = new Material(Shader.Find("Sprites/Default"));

        // The shield radius is at least 0.75. For example, a BindMinDistance of 1 gives 1.25.
        float radius = Mathf.Max(0.75f, settings.BindMinDistance * 1.25f);
        DrawRing(ring, radius);

        StartCoroutine(AnimateShieldVisual(shield, ring, radius, duration));
    }

    private IEnumerator AnimateShieldVisual(GameObject shield, LineRenderer ring, float radius, float duration)
    {
        Color color = settings != null
            ? settings.RocketDashAfterShieldVisualColor
            : Color.cyan;

        float elapsed = 0f;

        while (elapsed < duration && ring != null)
        {
            float normalized = elapsed / duration;
            // The pulse oscillates at 28 radians per second and scales the radius between 92% and
            // 108%.
            float pulse = (Mathf.Sin(Time.time * 28f) + 1f) * 0.5f;
            float visibleRadius = radius * Mathf.Lerp(0.92f, 1.08f, pulse);
            Color visibleColor = new Color(color.r, color.g, color.b, color.a * (1f - normalized));

            ring.startColor = visibleColor;
            ring.endColor = visibleColor;
            // The line width thins from 0.11 to 0.035 as the shield fades out.
            ring.startWidth = Mathf.Lerp(0.11f, 0.035f, normalized);
            ring.endWidth = ring.startWidth;
            DrawRing(ring, visibleRadius);

            elapsed += Time.deltaTime;
            yield return null;
        }

        if (shield != null)
        {
            // The ring's material was made for this shield alone, so it goes with it.
            Destroy(ring.material);
            Destroy(shield);
        }
    }

    private void DrawRing(LineRenderer ring, float radius)
    {
        for (int i = 0; i < ring.positionCount; i++)
        {
            // The points are spaced evenly around the circle. With 48 points, each step is 7.5°.
            float angle = i * Mathf.PI * 2f / ring.positionCount;
            ring.SetPosition(i, new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * radius);
        }
    }

    private Sprite GetFallbackCircleSprite()
    {
        if (fallbackCircleSprite != null)
            return fallbackCircleSprite;

        const int size = 48;
        Texture2D texture = new Texture2D(size, size);

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float distance = Vector2.Distance(
                    new Vector2(x + 0.5f, y + 0.5f) / size,
                    new Vector2(0.5f, 0.5f)
                );
                // Produces a soft-edged disc: alpha is 1 out to 0.42 of the texture width from the
                // centre, then falls linearly to 0 at the edge. For example, a distance of 0.46
                // gives alpha 0.5.
                float alpha = Mathf.Clamp01((0.5f - distance) / 0.08f);
                texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }

        texture.Apply();
        // Setting pixelsPerUnit equal to the texture size makes the sprite one world unit wide.
        fallbackCircleSprite = Sprite.Create(
            texture,
            new Rect(0f, 0f, size, size),
            new Vector2(0.5f, 0.5f),
            size
        );
        return fallbackCircleSprite;
    }
}
