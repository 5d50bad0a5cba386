/*
 * Spawns enemies on a time-driven schedule once gameplay has started. Each frame it picks the
 * latest phase whose startTime has passed, or builds one from the legacy fields when no phases are
 * configured. It then scales that phase's spawn rate and alive cap by elapsed minutes and adds to
 * a fractional spawn budget in which each whole unit releases one burst. Positions come from a
 * band just outside an orthographic camera's view or a jittered circle around the target,
 * optionally filtered through DragonArenaBounds. Each spawned enemy gets scaled max health and an
 * EnemySpawnRegistration pointing back here, and UnregisterEnemy plus per-frame null sweeps keep
 * nowTheEnemies equal to the tracked set's size.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class SpawnEnemies : MonoBehaviour
{
    /// <summary>
    /// One entry in a weighted pick; the chance of an option is its weight over the sum of valid
    /// weights in its phase.
    /// </summary>
    [Serializable]
    private class EnemySpawnOption
    {
        public GameObject prefab;
        [Min(0.01f)]
        public float weight = 1f;
    }

    /// <summary>
    /// A difficulty stage that takes over once elapsedTime reaches startTime; its rate and cap are
    /// the values at minute 0 before growth.
    /// </summary>
    [Serializable]
    private class SpawnPhase
    {
        [Min(0f)]
        public float startTime = 0f;
        [Min(0f)]
        public float monstersPerSecond = 0.5f;
        /// <summary>
        /// Min only limits inspector input; GetScaledMaxAlive floors the grown result at 0 again.
        /// </summary>
        [Min(0f)]
        public int maxAliveEnemies = 20;
        public List<EnemySpawnOption> enemies = new List<EnemySpawnOption>();
    }

    [Header("Target")]
    [SerializeField]
    private Transform target;
    [SerializeField]
    private Camera spawnCamera;

    [Header("Vampire Survivors Spawn Ring")]
    [SerializeField]
    private bool spawnAroundCamera = true;
    [Min(0f)]
    [SerializeField]
    private float cameraEdgePadding = 2f;
    [Min(0.1f)]
    [SerializeField]
    private float fallbackSpawnRadius = 14f;
    [Min(0f)]
    [SerializeField]
    private float randomRadiusJitter = 3f;
    /// <summary>
    /// Enemies released per whole unit of spawn budget, trimmed to the room left under the cap.
    /// </summary>
    [Min(1f)]
    [SerializeField]
    private int burstSize = 1;
    [SerializeField]
    private bool restrictSpawnsToArenaPaths = true;
    /// <summary>
    /// Tries per pass in GetSpawnPosition; two passes can cost up to twice this many samples.
    /// </summary>
    [Min(1f)]
    [SerializeField]
    private int arenaSpawnAttempts = 36;

    [Header("Difficulty Growth")]
    [SerializeField]
    private List<SpawnPhase> phases = new List<SpawnPhase>();
    /// <summary>
    /// Linear growth: 0.35 per minute means the rate is 1.35x at 1 minute and 2.05x at 3 minutes.
    /// </summary>
    [Min(0f)]
    [SerializeField]
    private float spawnRateGrowthPerMinute = 0.35f;
    [Min(0f)]
    [SerializeField]
    private int maxAliveGrowthPerMinute = 10;
    [Min(0f)]
    [SerializeField]
    private float enemyHealthGrowthPerMinute = 0.15f;
    /// <summary>
    /// Upper cap on the health multiplier; with 0.15 growth per minute the default 6 is reached at
    /// about 33.3 minutes.
    /// </summary>
    [Min(1f)]
    [SerializeField]
    private float maxEnemyHealthMultiplier = 6f;
    /// <summary>
    /// When true, re-enabling the spawner starts the schedule over from phase time 0.
    /// </summary>
    [SerializeField]
    private bool resetTimerOnEnable = true;

    /// <summary>
    /// FormerlySerializedAs keeps values saved under the old field names loading into these fields.
    /// </summary>
    [Header("Legacy Fallback")]
    [FormerlySerializedAs("spawnEnemy")]
    [SerializeField]
    private GameObject[] legacyEnemies;
    [FormerlySerializedAs("startSpawnerInterval")]
    [SerializeField]
    private float legacySpawnerInterval = 3f;
    [FormerlySerializedAs("numberOfEnemies")]
    [SerializeField]
    private int legacyMaxAliveEnemies = 30;
    [FormerlySerializedAs("spawnPoint")]
    [SerializeField]
    private Transform[] legacySpawnPoints;

    /// <summary>
    /// A set, so registering the same enemy twice can't inflate the count.
    /// </summary>
    private readonly HashSet<GameObject> aliveEnemies = new HashSet<GameObject>();

    /// <summary>
    /// Mirrors aliveEnemies.Count and is overwritten whenever the set changes, including the sweep
    /// every frame, so outside writes don't last.
    /// </summary>
    public int nowTheEnemies;
    private float elapsedTime = 0f;
    /// <summary>
    /// Fractional spawns carried between frames; each whole unit buys one burst.
    /// </summary>
    private float spawnBudget = 0f;

    private void OnEnable()
    {
        if (resetTimerOnEnable)
        {
            elapsedTime = 0f;
            spawnBudget = 0f;
        }
    }

    private void Start()
    {
        ResolveTarget();
    }

    private void Update()
    {
        // Nothing advances before gameplay starts, so phase times count from the start of play,
        // not from scene load.
        if (!GameSettings.HasGameplayStarted)
        {
            return;
        }

        elapsedTime += Time.deltaTime;
        // Drops destroyed enemies before the cap check, so kills free room even without an
        // unregister call.
        RemoveEmptyAliveSlots();
        ResolveTarget();

        SpawnPhase activePhase = GetActivePhase(elapsedTime);
        if (activePhase == null || activePhase.monstersPerSecond <= 0f)
        {
            return;
        }

        int maxAlive = GetScaledMaxAlive(activePhase);
        if (nowTheEnemies >= maxAlive)
        {
            // Capping the budget at burstSize stops it piling up while full, so a freed slot
            // doesn't trigger a flood of bursts.
            spawnBudget = Mathf.Min(spawnBudget, burstSize);
            return;
        }

        float scaledSpawnRate = GetScaledSpawnRate(activePhase);
        // Example: 0.5 per second with 0.35 growth at 2 minutes gives 0.5 * 1.7 = 0.85, adding
        // 0.85 * deltaTime per frame.
        spawnBudget += scaledSpawnRate * Time.deltaTime;

        while (spawnBudget >= 1f && nowTheEnemies < maxAlive)
        {
            // Example: burstSize 3, cap 20 and 19 alive gives one spawn in this burst.
            int spawnCount = Mathf.Min(burstSize, maxAlive - nowTheEnemies);
            for (int i = 0; i < spawnCount; i++)
            {
                if (!TrySpawnEnemy(activePhase))
                {
                    // A failed spawn means the phase has no pickable prefab, so the budget is
                    // cleared to stop it being spent on retries.
                    spawnBudget = 0f;
                    return;
                }
            }

            spawnBudget -= 1f;
        }
    }

    /// <summary>
    /// Picks the phase with the latest startTime not after time; ties go to the later list entry
    /// because of &gt;=. Phases at 0, 60 and 60 give the third at t = 90. Before any phase starts
    /// it returns null and Update spawns nothing. A list holding only nulls also returns null
    /// without falling back to the legacy fields.
    /// </summary>
    private SpawnPhase GetActivePhase(float time)
    {
        if (phases != null && phases.Count > 0)
        {
            SpawnPhase bestPhase = null;
            float bestStartTime = float.MinValue;

            foreach (SpawnPhase phase in phases)
            {
                if (phase == null)
                {
                    continue;
                }

                if (phase.startTime <= time && phase.startTime >= bestStartTime)
                {
                    bestPhase = phase;
                    bestStartTime = phase.startTime;
                }
            }

            return bestPhase;
        }

        if (legacyEnemies == null || legacyEnemies.Length == 0)
        {
            return null;
        }

        // Built afresh on every call, i.e. every frame that uses the legacy fields. An interval of
        // 3 gives 1/3 spawn per second; an interval of 0 or less gives rate 0, which Update treats
        // as idle.
        SpawnPhase legacyPhase = new SpawnPhase();
        legacyPhase.startTime = 0f;
        legacyPhase.monstersPerSecond = legacySpawnerInterval > 0f ? 1f / legacySpawnerInterval : 0f;
        legacyPhase.maxAliveEnemies = legacyMaxAliveEnemies;

        foreach (GameObject enemy in legacyEnemies)
        {
            // Null legacy entries are still added but are skipped by PickEnemyPrefab.
            legacyPhase.enemies.Add(new EnemySpawnOption { prefab = enemy, weight = 1f });
        }

        return legacyPhase;
    }

    private float GetScaledSpawnRate(SpawnPhase phase)
    {
        float elapsedMinutes = elapsedTime / 60f;
        return phase.monstersPerSecond * (1f + spawnRateGrowthPerMinute * elapsedMinutes);
    }

    /// <summary>
    /// Example: 20 base plus 10 per minute at 1.5 minutes gives 20 + floor(15) = 35.
    /// </summary>
    private int GetScaledMaxAlive(SpawnPhase phase)
    {
        float elapsedMinutes = elapsedTime / 60f;
        return Mathf.Max(0, phase.maxAliveEnemies + Mathf.FloorToInt(maxAliveGrowthPerMinute * elapsedMinutes));
    }

    /// <summary>
    /// Returns false only when no valid prefab exists; a position is always produced.
    /// </summary>
    private bool TrySpawnEnemy(SpawnPhase phase)
    {
        GameObject enemyPrefab = PickEnemyPrefab(phase);
        if (enemyPrefab == null)
        {
            return false;
        }

        Vector3 spawnPosition = GetSpawnPosition();

        GameObject spawnedEnemy = Instantiate(enemyPrefab, spawnPosition, Quaternion.identity);
        ApplyEnemyHealthScale(spawnedEnemy);
        RegisterEnemy(spawnedEnemy);
        return true;
    }

    private void ApplyEnemyHealthScale(GameObject enemy)
    {
        if (enemy == null)
        {
            return;
        }

        // Example: 0.15 growth at 10 minutes gives 2.5, applied to every EnemyHealth on the enemy
        // and its children.
        float elapsedMinutes = elapsedTime / 60f;
        float multiplier = Mathf.Min(maxEnemyHealthMultiplier, 1f + enemyHealthGrowthPerMinute * elapsedMinutes);
        // Early on the multiplier is exactly 1, so enemies keep their prefab health untouched.
        if (multiplier <= 1f)
        {
            return;
        }

        EnemyHealth[] healths = enemy.GetComponentsInChildren<EnemyHealth>();
        foreach (EnemyHealth health in healths)
        {
            if (health != null)
            {
                health.ApplyMaxHealthMultiplier(multiplier);
            }
        }
    }

    /// <summary>
    /// Weighted pick by subtraction: with weights 3 and 1 the total is 4, and a roll of 3.5 leaves
    /// 0.5 after the first option and -0.5 after the second, so the second is chosen. Null entries,
    /// missing prefabs and non-positive weights are skipped in both loops, keeping the total and
    /// the walk in step.
    /// </summary>
    private GameObject PickEnemyPrefab(SpawnPhase phase)
    {
        float totalWeight = 0f;
        foreach (EnemySpawnOption option in phase.enemies)
        {
            if (option != null && option.prefab != null && option.weight > 0f)
            {
                totalWeight += option.weight;
            }
        }

        if (totalWeight <= 0f)
        {
            return null;
        }

        float roll = UnityEngine.Random.Range(0f, totalWeight);
        foreach (EnemySpawnOption option in phase.enemies)
        {
            if (option == null || option.prefab == null || option.weight <= 0f)
            {
                continue;
            }

            roll -= option.weight;
            if (roll <= 0f)
            {
                return option.prefab;
            }
        }

        return null;
    }

    /// <summary>
    /// Three stages when restricted: camera-based positions the arena allows, then random arena
    /// points outside the view, then a clamped camera-based position as a last resort.
    /// </summary>
    private Vector3 GetSpawnPosition()
    {
        if (!restrictSpawnsToArenaPaths)
        {
            return GetUnrestrictedSpawnPosition();
        }

        DragonArenaBounds bounds = DragonArenaBounds.Instance;
        Camera camera = GetSpawnCamera();

        for (int i = 0; i < arenaSpawnAttempts; i++)
        {
            Vector3 unrestrictedPosition = GetUnrestrictedSpawnPosition();
            if (bounds.IsSpawnAllowed(unrestrictedPosition))
            {
                return unrestrictedPosition;
            }
        }

        for (int i = 0; i < arenaSpawnAttempts; i++)
        {
            Vector2 arenaPosition = bounds.GetRandomSpawnPoint();
            // The margin passed is minus half the edge padding, e.g. -1 with the default 2.
            if (!bounds.IsInsideCamera(arenaPosition, camera, -cameraEdgePadding * 0.5f))
            {
                return arenaPosition;
            }
        }

        return bounds.ClampSpawnPosition(GetUnrestrictedSpawnPosition());
    }

    private Vector3 GetUnrestrictedSpawnPosition()
    {
        Camera camera = GetSpawnCamera();
        Vector3 center = GetSpawnCenter();

        // The edge math uses orthographicSize, so perspective cameras fall back to the circle
        // around the center.
        if (spawnAroundCamera && camera != null && camera.orthographic)
        {
            return GetPositionOutsideCamera(camera, center);
        }

        // A near-zero sample can't be normalized into a usable direction, so it is replaced with
        // the right vector.
        Vector2 randomDirection = UnityEngine.Random.insideUnitCircle.normalized;
        if (randomDirection.sqrMagnitude <= 0.001f)
        {
            randomDirection = Vector2.right;
        }

        // With defaults the radius falls between 14 and 17.
        float radius = fallbackSpawnRadius + UnityEngine.Random.Range(0f, randomRadiusJitter);
        return center + (Vector3)(randomDirection * radius);
    }

    private Vector3 GetPositionOutsideCamera(Camera camera, Vector3 center)
    {
        // Example: size 5 with aspect 16/9 gives half extents of about 8.89 by 5.
        float halfHeight = camera.orthographicSize;
        float halfWidth = halfHeight * camera.aspect;

        // Sides: 0 top, 1 bottom, 2 right, 3 left; the coordinate along the edge is uniform within
        // the view.
        int side = UnityEngine.Random.Range(0, 4);
        float x = 0f;
        float y = 0f;

        if (side == 0)
        {
            x = UnityEngine.Random.Range(-halfWidth, halfWidth);
            y = halfHeight + cameraEdgePadding;
        }
        else if (side == 1)
        {
            x = UnityEngine.Random.Range(-halfWidth, halfWidth);
            y = -halfHeight - cameraEdgePadding;
        }
        else if (side == 2)
        {
            x = halfWidth + cameraEdgePadding;
            y = UnityEngine.Random.Range(-halfHeight, halfHeight);
        }
        else
        {
            x = -halfWidth - cameraEdgePadding;
            y = UnityEngine.Random.Range(-halfHeight, halfHeight);
        }

        Vector2 jitter = UnityEngine.Random.insideUnitCircle * randomRadiusJitter;
        // Across the chosen edge the jitter only pushes outward, since it can be larger than the
        // padding and would otherwise bring the spawn back into view.
        if (side < 2)
        {
            jitter.y = Mathf.Abs(jitter.y) * Mathf.Sign(y);
        }
        else
        {
            jitter.x = Mathf.Abs(jitter.x) * Mathf.Sign(x);
        }
        // Offsets are measured from the camera, not the target; center only supplies z.
        Vector3 cameraPosition = camera.transform.position;
        cameraPosition.z = center.z;
        return cameraPosition + new Vector3(x + jitter.x, y + jitter.y, 0f);
    }

    /// <summary>
    /// Priority: the target's position, then the camera's position with z forced to 0, then this
    /// spawner's own position.
    /// </summary>
    private Vector3 GetSpawnCenter()
    {
        if (target != null)
        {
            return target.position;
        }

        Camera camera = GetSpawnCamera();
        if (camera != null)
        {
            Vector3 position = camera.transform.position;
            position.z = 0f;
            return position;
        }

        return transform.position;
    }

    /// <summary>
    /// Falls back to Camera.main and caches it, querying again while it stays null.
    /// </summary>
    private Camera GetSpawnCamera()
    {
        if (spawnCamera == null)
        {
            spawnCamera = Camera.main;
        }

        return spawnCamera;
    }

    /// <summary>
    /// Cheap after the first hit; a destroyed target compares equal to null, so a new Player-tagged
    /// object is found next frame.
    /// </summary>
    private void ResolveTarget()
    {
        if (target != null)
        {
            return;
        }

        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
        if (playerObject != null)
        {
            target = playerObject.transform;
        }
    }

    private void RegisterEnemy(GameObject enemy)
    {
        if (enemy == null)
        {
            return;
        }

        aliveEnemies.Add(enemy);
        nowTheEnemies = aliveEnemies.Count;

        // Reuses a registration component already on the prefab, otherwise adds one, then points
        // it at this spawner.
        EnemySpawnRegistration registration = enemy.GetComponent<EnemySpawnRegistration>();
        if (registration == null)
        {
            registration = enemy.AddComponent<EnemySpawnRegistration>();
        }

        registration.Register(this);
    }

    /// <summary>
    /// A null argument can't name a set entry, so destroyed entries are swept instead.
    /// </summary>
    public void UnregisterEnemy(GameObject enemy)
    {
        if (enemy == null)
        {
            RemoveEmptyAliveSlots();
            return;
        }

        aliveEnemies.Remove(enemy);
        nowTheEnemies = aliveEnemies.Count;
    }

    private void RemoveEmptyAliveSlots()
    {
        // Unity's == null override matches destroyed objects, which is how they are removed here.
        aliveEnemies.RemoveWhere(enemy => enemy == null);
        nowTheEnemies = aliveEnemies.Count;
    }
}
