/*
 * Pauses and resumes every Animator under this object: SetMoving(false) sets each speed to zero,
 * and SetMoving(true) restores the speed it had at Awake. enemyAI calls SetMoving every frame.
 */
using UnityEngine;

public class EnemyAnimationPlayback : MonoBehaviour
{
    private Animator[] animators;
    private float[] originalSpeeds;

    void Awake()
    {
        animators = GetComponentsInChildren<Animator>();
        originalSpeeds = new float[animators.Length];

        for (int i = 0; i < animators.Length; i++)
        {
            // Speeds are stored per index so SetMoving can restore each animator's own speed
            // rather than a shared one. A missing entry defaults to 1.
            originalSpeeds[i] = animators[i] != null ? animators[i].speed : 1f;
        }
    }

    public void SetMoving(bool isMoving)
    {
        if (animators == null)
        {
            return;
        }

        for (int i = 0; i < animators.Length; i++)
        {
            if (animators[i] != null)
            {
                animators[i].speed = isMoving ? originalSpeeds[i] : 0f;
            }
        }
    }
}
