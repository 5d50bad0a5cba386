/*
 * Deals contact damage to a Player-tagged object through the GameSettings.TakeDamage coroutine, at
 * most once per MaxTimeRem seconds. Enter and Stay both try to strike, and Update counts the
 * cooldown down. The enemyAI component is switched off on each Player contact and switched back on
 * when that contact ends.
 */
using UnityEngine;

public class DamageDeal : MonoBehaviour
{
    public GameSettings gs;
    public int damage = 10;
    public float MaxTimeRem = 1f;
    private enemyAI AI;
    /// <summary>
    /// Cooldown countdown, ticking only while canAttack is false.
    /// </summary>
    private float timer = 0f;
    private bool canAttack = true;
    void Start()
    {
        AI = GetComponent<enemyAI>();
        gs = FindAnyObjectByType<GameSettings>();
        timer = MaxTimeRem;
    }
    void OnCollisionEnter2D(Collision2D collision)
    {
        Debug.Log(collision.gameObject.tag);
        if (collision.gameObject.CompareTag("Player"))
        {
            AI.enabled = false;
            Debug.Log("Collision!");
            if (canAttack == true)
            {
                canAttack = false;
                timer = MaxTimeRem;
                // The coroutine runs on this component, so it stops if this object is destroyed or
                // deactivated.
                StartCoroutine(gs.TakeDamage(damage));
            }
        }
    }
    void OnCollisionExit2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            Debug.Log("Выход из столкновения с " + collision.gameObject.name);
            AI.enabled = true;
        }
    }
    /// <summary>
    /// Repeats the strike while contact lasts. Example: with MaxTimeRem 1, hits land about every
    /// second, to frame precision.
    /// </summary>
    void OnCollisionStay2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            Debug.Log("Collision!");
            if (canAttack == true)
            {
                canAttack = false;
                timer = MaxTimeRem;
                StartCoroutine(gs.TakeDamage(damage));
            }
        }
    }
    void Update()
    {
        if (canAttack == false)
        {
            timer -= Time.deltaTime;
            if (timer <= 0f)
            {
                canAttack = true;
            }
        }
    }
}
