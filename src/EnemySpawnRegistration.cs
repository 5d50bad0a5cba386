/*
 * Remembers the spawner passed to Register and, when this object is destroyed, calls that
 * spawner's UnregisterEnemy with this object.
 */
using UnityEngine;

public class EnemySpawnRegistration : MonoBehaviour
{
    private SpawnEnemies owner;

    public void Register(SpawnEnemies spawnEnemies)
    {
        owner = spawnEnemies;
    }

    private void OnDestroy()
    {
        if (owner != null)
        {
            owner.UnregisterEnemy(gameObject);
        }
    }
}
