using UnityEngine;

/// <summary>
/// The playable ground: one rectangle the dragon may not leave, the rectangles enemies walk on
/// and the rectangles they must keep out of. Movement and spawning ask it, so every rule about
/// where things may stand lives in one place.
/// </summary>
public class DragonArenaBounds : MonoBehaviour
{
    /// <summary>
    /// Larger than the camera's view, so enemies can spawn on arena ground that is off-screen.
    /// </summary>
    [SerializeField] private Rect playerArea = new Rect(-30f, -20f, 60f, 40f);
    /// <summary>
    /// Empty means enemies may walk anywhere in the player area.
    /// </summary>
    [SerializeField] private Rect[] enemyPathAreas = new Rect[0];
    [SerializeField] private Rect[] forbiddenAreas = new Rect[0];

    private const int RandomSpawnAttempts = 32;

    /// <summary>
    /// How far past a forbidden rectangle's edge a clamped spawn is put, so it lands clearly
    /// outside rather than on the edge itself.
    /// </summary>
    private const float ForbiddenEdgeOffset = 0.01f;

    private static DragonArenaBounds instance;

    /// <summary>
    /// Never null: callers use it without checks, so a scene without bounds gets one with the
    /// default arena. A destroyed instance from the previous scene counts as missing.
    /// </summary>
    public static DragonArenaBounds Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindAnyObjectByType<DragonArenaBounds>();
            }

            if (instance == null)
            {
                instance = new GameObject("DragonArenaBounds").AddComponent<DragonArenaBounds>();
            }

            return instance;
        }
    }

    /// <summary>
    /// Only the target is clamped: the dragon stops at the edge and still slides along it.
    /// </summary>
    public Vector2 ClampPlayerMovement(Vector2 from, Vector2 to)
    {
        return ClampToRect(to, playerArea);
    }

    /// <summary>
    /// An enemy that hits a wall slides along it on one axis, else stays put. One that already
    /// stands off allowed ground moves freely, so an enemy placed badly can walk back in instead
    /// of freezing.
    /// </summary>
    public Vector2 ClampEnemyMovement(Vector2 from, Vector2 to)
    {
        if (IsEnemyPositionAllowed(to) || !IsEnemyPositionAllowed(from))
        {
            return to;
        }

        Vector2 alongX = new Vector2(to.x, from.y);
        if (IsEnemyPositionAllowed(alongX))
        {
            return alongX;
        }

        Vector2 alongY = new Vector2(from.x, to.y);
        if (IsEnemyPositionAllowed(alongY))
        {
            return alongY;
        }

        return from;
    }

    public bool IsEnemyPositionAllowed(Vector2 position)
    {
        if (!IsInside(position, playerArea))
        {
            return false;
        }

        foreach (Rect forbidden in forbiddenAreas)
        {
            if (IsInside(position, forbidden))
            {
                return false;
            }
        }

        if (enemyPathAreas.Length == 0)
        {
            return true;
        }

        foreach (Rect path in enemyPathAreas)
        {
            if (IsInside(position, path))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A spawned enemy must be able to move from where it appears, so spawns follow the enemy
    /// rule.
    /// </summary>
    public bool IsSpawnAllowed(Vector2 position)
    {
        return IsEnemyPositionAllowed(position);
    }

    /// <summary>
    /// Picks a path rectangle with chance by its area, so ground is covered evenly, then a point
    /// in it; points that fall on forbidden ground are rolled again.
    /// </summary>
    public Vector2 GetRandomSpawnPoint()
    {
        Vector2 candidate = Vector2.zero;

        for (int i = 0; i < RandomSpawnAttempts; i++)
        {
            Rect area = PickEnemyArea();
            candidate = new Vector2(
                Random.Range(area.xMin, area.xMax),
                Random.Range(area.yMin, area.yMax));

            if (IsSpawnAllowed(candidate))
            {
                return candidate;
            }
        }

        return ClampSpawnPosition(candidate);
    }

    /// <summary>
    /// Works on the orthographic view. Padding shrinks the view on each side; a negative padding
    /// widens it, so a point just off-screen still counts as inside. Without a camera nothing is
    /// in view.
    /// </summary>
    public bool IsInsideCamera(Vector2 position, Camera camera, float padding)
    {
        if (camera == null)
        {
            return false;
        }

        Vector2 center = camera.transform.position;
        float halfHeight = camera.orthographicSize - padding;
        float halfWidth = camera.orthographicSize * camera.aspect - padding;

        return Mathf.Abs(position.x - center.x) <= halfWidth &&
               Mathf.Abs(position.y - center.y) <= halfHeight;
    }

    /// <summary>
    /// The nearest allowed point: clamped into each enemy area, and out of a forbidden rectangle
    /// across its nearest edges. If none is allowed, the point clamped into the arena is the last
    /// resort.
    /// </summary>
    public Vector3 ClampSpawnPosition(Vector3 position)
    {
        Vector2 point = position;
        Vector2 best = ClampToRect(point, playerArea);
        float bestSqrDistance = float.MaxValue;

        foreach (Rect area in GetEnemyAreas())
        {
            Vector2 inside = ClampToRect(point, area);
            ConsiderSpawnCandidate(point, inside, ref best, ref bestSqrDistance);

            foreach (Rect forbidden in forbiddenAreas)
            {
                if (!IsInside(inside, forbidden))
                {
                    continue;
                }

                Vector2[] exits =
                {
                    new Vector2(forbidden.xMin - ForbiddenEdgeOffset, inside.y),
                    new Vector2(forbidden.xMax + ForbiddenEdgeOffset, inside.y),
                    new Vector2(inside.x, forbidden.yMin - ForbiddenEdgeOffset),
                    new Vector2(inside.x, forbidden.yMax + ForbiddenEdgeOffset)
                };

                foreach (Vector2 exit in exits)
                {
                    ConsiderSpawnCandidate(point, ClampToRect(exit, area), ref best, ref bestSqrDistance);
                }
            }
        }

        return new Vector3(best.x, best.y, position.z);
    }

    private void ConsiderSpawnCandidate(Vector2 point, Vector2 candidate, ref Vector2 best, ref float bestSqrDistance)
    {
        float sqrDistance = (candidate - point).sqrMagnitude;
        if (sqrDistance < bestSqrDistance && IsSpawnAllowed(candidate))
        {
            best = candidate;
            bestSqrDistance = sqrDistance;
        }
    }

    /// <summary>
    /// Path rectangles are cut to the player area, since enemies never stand outside it.
    /// </summary>
    private Rect[] GetEnemyAreas()
    {
        if (enemyPathAreas.Length == 0)
        {
            return new[] { playerArea };
        }

        Rect[] areas = new Rect[enemyPathAreas.Length];
        for (int i = 0; i < enemyPathAreas.Length; i++)
        {
            Rect path = enemyPathAreas[i];
            float xMin = Mathf.Max(path.xMin, playerArea.xMin);
            float yMin = Mathf.Max(path.yMin, playerArea.yMin);
            float xMax = Mathf.Max(xMin, Mathf.Min(path.xMax, playerArea.xMax));
            float yMax = Mathf.Max(yMin, Mathf.Min(path.yMax, playerArea.yMax));
            areas[i] = new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }

        return areas;
    }

    private Rect PickEnemyArea()
    {
        Rect[] areas = GetEnemyAreas();
        float totalArea = 0f;
        foreach (Rect area in areas)
        {
            totalArea += area.width * area.height;
        }

        float roll = Random.Range(0f, totalArea);
        foreach (Rect area in areas)
        {
            roll -= area.width * area.height;
            if (roll <= 0f)
            {
                return area;
            }
        }

        return areas[areas.Length - 1];
    }

    /// <summary>
    /// Edges count as inside, so a point clamped onto an area's edge is still in that area.
    /// </summary>
    private static bool IsInside(Vector2 point, Rect rect)
    {
        return point.x >= rect.xMin && point.x <= rect.xMax &&
               point.y >= rect.yMin && point.y <= rect.yMax;
    }

    private static Vector2 ClampToRect(Vector2 point, Rect rect)
    {
        return new Vector2(
            Mathf.Clamp(point.x, rect.xMin, rect.xMax),
            Mathf.Clamp(point.y, rect.yMin, rect.yMax));
    }
}
