/*
 * Casts a chain of lightning at nearby enemies on a repeating cooldown, once the ability is
 * unlocked either through PlayerUpgradeStats or by a call to UnlockAbility. Each frame Update
 * checks the unlock, whether gameplay has started and the Bring bind flag, then starts
 * CastLightningChain when no cast is running and the cooldown has passed. The cast picks its
 * targets greedily, each one nearest to the previous hit. It damages them one after another with a
 * short delay and spawns a flickering LineRenderer arc for each jump. Every tunable value comes
 * from a getter that reads GameSettings.Instance or a built-in default, and combat values also
 * pass through PlayerUpgradeStats when it exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightningChargeAbility : MonoBehaviour
{
    /// <summary>
    /// The Time.time at or after which Update may start the next cast; it is set on unlock and
    /// again at the start of each cast.
    /// </summary>
    private float nextCastTime;
    private Bring bring;
    /// <summary>
    /// True from the start of a chain until the delay after its last hop ends, so two chains never
    /// overlap.
    /// </summary>
    private bool isCasting;
    private bool isUnlocked;

    public bool IsUnlocked => isUnlocked;

    private void Awake()
    {
        // Cached here, but IsBound looks it up again while it is still null.
        bring = FindAnyObjectByType<Bring>();
    }

    private void Start()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        if (stats != null && stats.LightningUnlocked)
        {
            UnlockAbility();
        }
    }

    private void Update()
    {
        // Polled every frame so that an unlock made elsewhere in PlayerUpgradeStats switches the
        // ability on without a direct call.
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        if (!isUnlocked && stats != null && stats.LightningUnlocked)
        {
            UnlockAbility();
        }

        if (!isUnlocked)
        {
            return;
        }

        if (!GameSettings.HasGameplayStarted)
        {
            return;
        }

        if (IsBound())
        {
            return;
        }

        // Both conditions are needed: a long chain can outlast the cooldown, and then the next
        // cast waits for isCasting to clear.
        if (!isCasting && Time.time >= nextCastTime)
        {
            StartCoroutine(CastLightningChain());
        }
    }

    /// <summary>
    /// Does nothing after the first call; otherwise it records the unlock in PlayerUpgradeStats and
    /// schedules the first cast.
    /// </summary>
    public void UnlockAbility()
    {
        if (isUnlocked)
        {
            return;
        }

        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        if (stats != null)
        {
            stats.UnlockLightning();
        }

        isUnlocked = true;
        // With no GameSettings, ShouldCastImmediatelyOnStart returns true and the first cast is
        // due at once; with the flag off and a cooldown of 2, it comes 2 seconds after unlocking.
        nextCastTime = ShouldCastImmediatelyOnStart() ? Time.time : Time.time + GetCooldown();
    }

    private IEnumerator CastLightningChain()
    {
        if (IsBound())
        {
            yield break;
        }

        isCasting = true;
        // The cooldown is counted from the start of the cast, not its end: with defaults of 3
        // targets and a 0.06 s jump delay, the chain takes 0.18 s of the 2 s cooldown.
        nextCastTime = Time.time + GetCooldown();

        // Targets are fixed up front, so an enemy destroyed during the jump delays becomes
        // Unity-null and is skipped below.
        List<EnemyHealth> targets = FindChainTargets();
        Vector3 startPosition = transform.position;

        // With no targets no sound plays, but the cooldown has still been spent.
        if (targets.Count > 0)
        {
            GameAudioController.PlaySound(GameSoundId.LightningCast);
        }

        foreach (EnemyHealth target in targets)
        {
            if (target == null)
            {
                continue;
            }

            target.TakeDamage(GetDamage(), EnemyDamageSource.Lightning);
            GameAudioController.PlaySoundAt(GameSoundId.LightningHit, target.transform.position);
            StartCoroutine(DrawLightning(startPosition, target.transform.position));

            // Each arc starts where the previous one hit, which draws a connected chain.
            startPosition = target.transform.position;
            // The delay also follows the last hit, so isCasting clears one jump delay after the
            // final target.
            yield return new WaitForSeconds(GetJumpDelay());
        }

        isCasting = false;
    }

    /// <summary>
    /// The first hop searches GetRange around the caster and later hops search GetChainRange around
    /// the last target. ignoredTargets keeps any enemy from being hit twice in one chain. With
    /// defaults, up to 3 enemies are chosen: the first within 8 units, and each following one
    /// within 5 units of the previous. The search stops early when nothing is in range.
    /// </summary>
    private List<EnemyHealth> FindChainTargets()
    {
        List<EnemyHealth> targets = new List<EnemyHealth>();
        HashSet<EnemyHealth> ignoredTargets = new HashSet<EnemyHealth>();
        Vector2 currentPoint = transform.position;
        float nextRange = GetRange();

        // A count of zero or less leaves the loop unrun and returns an empty list.
        int maxTargets = GetTargetCount();
        for (int i = 0; i < maxTargets; i++)
        {
            EnemyHealth next = FindNearestTarget(currentPoint, nextRange, ignoredTargets);
            if (next == null)
            {
                break;
            }

            targets.Add(next);
            ignoredTargets.Add(next);
            currentPoint = next.transform.position;
            nextRange = GetChainRange();
        }

        return targets;
    }

    /// <summary>
    /// Scans every EnemyHealth in the scene on each call and compares squared 2D distances,
    /// ignoring z. Because the test uses &lt;=, an enemy exactly at the range edge qualifies, and
    /// on equal distances the later enemy in the array wins.
    /// </summary>
    private EnemyHealth FindNearestTarget(Vector2 searchPoint, float searchRange, HashSet<EnemyHealth> ignoredTargets)
    {
        EnemyHealth[] enemies = FindObjectsOfType<EnemyHealth>();
        EnemyHealth bestTarget = null;
        float bestSqrDistance = searchRange * searchRange;

        foreach (EnemyHealth enemy in enemies)
        {
            if (enemy == null || ignoredTargets.Contains(enemy))
            {
                continue;
            }

            float sqrDistance = ((Vector2)enemy.transform.position - searchPoint).sqrMagnitude;
            if (sqrDistance <= bestSqrDistance)
            {
                bestSqrDistance = sqrDistance;
                bestTarget = enemy;
            }
        }

        return bestTarget;
    }

    private IEnumerator DrawLightning(Vector3 startPosition, Vector3 endPosition)
    {
        GameObject lightning = new GameObject("Lightning Chain");
        LineRenderer lineRenderer = lightning.AddComponent<LineRenderer>();
        // A count of at least two points keeps DrawJaggedLightning's division valid; the default 8
        // segments give 9 points.
        lineRenderer.positionCount = Mathf.Max(2, GetLightningSegments() + 1);
        lineRenderer.useWorldSpace = true;
        lineRenderer.widthMultiplier = GetLineWidth();
        lineRenderer.startColor = GetLightningColor();
        lineRenderer.endColor = GetLightningColor();
        lineRenderer.sortingOrder = GetSortingOrder();
        // A new fallback material is created for every arc when none is configured, and released
        // with the arc.
        lineRenderer.material = GetLightningMaterial() != null ? GetLightningMaterial() : new Material(Shader.Find("Sprites/Default"));
        // Thin at both tips and full width just inside them, narrowing to 0.65 in the middle; it
        // is scaled by widthMultiplier.
        lineRenderer.widthCurve = new AnimationCurve(
            new Keyframe(0f, 0.15f),
            new Keyframe(0.12f, 1f),
            new Keyframe(0.5f, 0.65f),
            new Keyframe(0.88f, 1f),
            new Keyframe(1f, 0.15f));

        float elapsed = 0f;
        float flickerInterval = GetFlickerInterval();
        // The arc is redrawn with fresh jitter each flicker interval. With defaults of 0.12 s and
        // 0.025 s it is drawn at elapsed 0, 0.025, 0.05, 0.075 and 0.1, five shapes in all.
        while (elapsed < GetVisualDuration())
        {
            DrawJaggedLightning(lineRenderer, startPosition, endPosition);
            yield return new WaitForSeconds(flickerInterval);
            elapsed += flickerInterval;
        }

        if (GetLightningMaterial() == null)
        {
            Destroy(lineRenderer.material);
        }

        Destroy(lightning);
    }

    /// <summary>
    /// Endpoints stay fixed and interior points are pushed sideways by a random jitter scaled by
    /// sin(t·π), so the middle of the arc moves most. With 9 points, the middle point (t = 0.5)
    /// moves up to ±0.35 units, and the second point (t = 0.125, sin ≈ 0.38) moves up to about
    /// ±0.13.
    /// </summary>
    private void DrawJaggedLightning(LineRenderer lineRenderer, Vector3 startPosition, Vector3 endPosition)
    {
        int count = lineRenderer.positionCount;
        Vector3 delta = endPosition - startPosition;
        // Crossing with forward gives the in-plane perpendicular for a 2D view.
        Vector3 perpendicular = Vector3.Cross(delta.normalized, Vector3.forward);
        // When start and end coincide, the normalized delta is zero and so is the cross product;
        // up is then used so the jitter still has a direction.
        if (perpendicular.sqrMagnitude <= 0.001f)
        {
            perpendicular = Vector3.up;
        }

        for (int i = 0; i < count; i++)
        {
            float t = (float)i / (count - 1);
            Vector3 basePoint = Vector3.Lerp(startPosition, endPosition, t);
            if (i > 0 && i < count - 1)
            {
                float arcStrength = Mathf.Sin(t * Mathf.PI);
                basePoint += perpendicular * Random.Range(-GetLightningJitter(), GetLightningJitter()) * arcStrength;
            }
            lineRenderer.SetPosition(i, basePoint);
        }
    }

    /// <summary>
    /// Combat getters take the base value from GameSettings or a default, then let
    /// PlayerUpgradeStats adjust it when present.
    /// </summary>
    private int GetDamage()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        int baseDamage = GameSettings.Instance != null ? GameSettings.Instance.LightningDamage : 25;
        return stats != null ? stats.GetLightningDamage(baseDamage) : baseDamage;
    }

    private int GetTargetCount()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        int baseTargetCount = GameSettings.Instance != null ? GameSettings.Instance.LightningTargetCount : 3;
        // Only the path without stats clamps a negative setting to zero.
        return stats != null ? stats.GetLightningTargetCount(baseTargetCount) : Mathf.Max(0, baseTargetCount);
    }

    private float GetRange()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        float baseRange = GameSettings.Instance != null ? GameSettings.Instance.LightningRange : 8f;
        return stats != null ? stats.GetLightningRange(baseRange) : baseRange;
    }

    private float GetChainRange()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        float baseRange = GameSettings.Instance != null ? GameSettings.Instance.LightningChainRange : 5f;
        return stats != null ? stats.GetLightningChainRange(baseRange) : baseRange;
    }

    private float GetCooldown()
    {
        PlayerUpgradeStats stats = PlayerUpgradeStats.Instance;
        float baseCooldown = GameSettings.Instance != null ? GameSettings.Instance.LightningCooldown : 2f;
        return stats != null ? stats.GetLightningCooldown(baseCooldown) : baseCooldown;
    }

    private bool ShouldCastImmediatelyOnStart()
    {
        return GameSettings.Instance == null || GameSettings.Instance.LightningCastImmediatelyOnStart;
    }

    private float GetJumpDelay()
    {
        return GameSettings.Instance != null ? GameSettings.Instance.LightningJumpDelay : 0.06f;
    }

    private float GetVisualDuration()
    {
        return GameSettings.Instance != null ? GameSettings.Instance.LightningVisualDuration : 0.12f;
    }

    private float GetLineWidth()
    {
        return GameSettings.Instance != null ? GameSettings.Instance.LightningLineWidth : 0.08f;
    }

    private int GetLightningSegments()
    {
        return GameSettings.Instance != null ? GameSettings.Instance.LightningSegments : 8;
    }

    private float GetLightningJitter()
    {
        return GameSettings.Instance != null ? GameSettings.Instance.LightningJitter : 0.35f;
    }

    private float GetFlickerInterval()
    {
        return GameSettings.Instance != null ? GameSettings.Instance.LightningFlickerInterval : 0.025f;
    }

    private Color GetLightningColor()
    {
        return GameSettings.Instance != null ? GameSettings.Instance.LightningColor : new Color(0.35f, 0.85f, 1f, 1f);
    }

    private Material GetLightningMaterial()
    {
        return GameSettings.Instance != null ? GameSettings.Instance.LightningMaterial : null;
    }

    private int GetSortingOrder()
    {
        return GameSettings.Instance != null ? GameSettings.Instance.LightningSortingOrder : 200;
    }

    /// <summary>
    /// Looks up Bring again on every call while none is found, and reports bound only when one
    /// exists and its bind flag is set.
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
