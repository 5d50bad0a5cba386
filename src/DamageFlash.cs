using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tints every sprite of the object for a moment when it is hit, then gives each sprite back its
/// own colour.
/// </summary>
public class DamageFlash : MonoBehaviour
{
    [Min(0f)]
    [SerializeField] private float duration = 0.1f;

    private readonly List<SpriteRenderer> renderers = new List<SpriteRenderer>();
    private readonly List<Color> originalColors = new List<Color>();
    private Coroutine flashRoutine;

    /// <summary>
    /// A hit during a flash only restarts the timer: the colours are recorded once, so the tint is
    /// never taken for a sprite's own colour.
    /// </summary>
    public void Flash(Color color)
    {
        if (flashRoutine != null)
        {
            StopCoroutine(flashRoutine);
        }
        else
        {
            RecordOriginalColors();
        }

        foreach (SpriteRenderer spriteRenderer in renderers)
        {
            if (spriteRenderer != null)
            {
                spriteRenderer.color = color;
            }
        }

        flashRoutine = StartCoroutine(RestoreAfterDelay());
    }

    /// <summary>
    /// Deactivation stops coroutines, so the colours are restored here or they would stay tinted.
    /// </summary>
    private void OnDisable()
    {
        if (flashRoutine == null)
        {
            return;
        }

        StopCoroutine(flashRoutine);
        RestoreColors();
    }

    private void RecordOriginalColors()
    {
        renderers.Clear();
        originalColors.Clear();

        // Taken anew at each flash, so sprites added since the last one are tinted too.
        foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>(true))
        {
            renderers.Add(spriteRenderer);
            originalColors.Add(spriteRenderer.color);
        }
    }

    private IEnumerator RestoreAfterDelay()
    {
        yield return new WaitForSeconds(duration);
        RestoreColors();
    }

    private void RestoreColors()
    {
        for (int i = 0; i < renderers.Count; i++)
        {
            if (renderers[i] != null)
            {
                renderers[i].color = originalColors[i];
            }
        }

        flashRoutine = null;
    }
}
