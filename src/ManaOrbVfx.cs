using System.Collections;
using UnityEngine;

/// <summary>
/// The look of a mana orb: its sprite while it circles, and the shrink that hides it before it is
/// destroyed.
/// </summary>
public class ManaOrbVfx : MonoBehaviour
{
    public void Initialize(Sprite sprite, Color color, int sortingOrder)
    {
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        }

        spriteRenderer.sprite = sprite;
        spriteRenderer.color = color;
        spriteRenderer.sortingOrder = sortingOrder;
    }

    /// <summary>
    /// Returns the shrink's length so the caller can destroy the orb exactly when it has vanished.
    /// </summary>
    public float PlayScaleOut()
    {
        float duration = GameSettings.Instance != null
            ? GameSettings.Instance.BibleScaleOutDuration
            : 0.14f;

        StartCoroutine(ScaleOut(duration));
        return duration;
    }

    /// <summary>
    /// Scaled time, like the delayed destroy that ends the orb, so both finish together.
    /// </summary>
    private IEnumerator ScaleOut(float duration)
    {
        Vector3 startScale = transform.localScale;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            transform.localScale = Vector3.Lerp(startScale, Vector3.zero, Mathf.Clamp01(elapsed / duration));
            yield return null;
        }

        transform.localScale = Vector3.zero;
    }
}
