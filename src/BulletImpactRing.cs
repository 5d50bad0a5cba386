/*
 * Draws a circle with a LineRenderer that grows from a quarter of its radius to the full radius
 * while it thins and fades out. Nothing is drawn until Play adds and sets up the renderer. Each
 * frame then recomputes the size, colour and width, and the component switches itself off when the
 * lifetime ends.
 */
using UnityEngine;

public class BulletImpactRing : MonoBehaviour
{
    private const int PointCount = 32;

    private LineRenderer lineRenderer;
    private Color color;
    private float radius;
    private float duration;
    private float width;
    private float elapsed;

    public void Play(Color impactColor, float maxRadius, float lifetime, float ringWidth, int sortingOrder)
    {
        color = impactColor;
        radius = maxRadius;
        // The minimums keep Update's elapsed / duration and the widths from reaching zero.
        duration = Mathf.Max(0.01f, lifetime);
        width = Mathf.Max(0.001f, ringWidth);
        lineRenderer = gameObject.AddComponent<LineRenderer>();
        lineRenderer.loop = true;
        // Local positions keep the ring centred on this object.
        lineRenderer.useWorldSpace = false;
        lineRenderer.positionCount = PointCount;
        lineRenderer.startWidth = width;
        lineRenderer.endWidth = width;
        lineRenderer.sortingOrder = sortingOrder;
        lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
    }

    private void Update()
    {
        if (lineRenderer == null)
        {
            return;
        }

        elapsed += Time.deltaTime;
        float normalized = Mathf.Clamp01(elapsed / duration);
        // Ease-out growth. Example: radius 0.45 at the halfway point gives 1 − 0.5² = 0.75, so
        // 0.1125 + 0.3375 × 0.75 ≈ 0.366.
        float currentRadius = Mathf.Lerp(radius * 0.25f, radius, 1f - Mathf.Pow(1f - normalized, 2f));
        // Alpha falls linearly from 1 to 0, and the alpha of impactColor is not used.
        Color currentColor = new Color(color.r, color.g, color.b, 1f - normalized);

        lineRenderer.startColor = currentColor;
        lineRenderer.endColor = currentColor;
        lineRenderer.startWidth = Mathf.Lerp(width, width * 0.2f, normalized);
        lineRenderer.endWidth = lineRenderer.startWidth;

        for (int i = 0; i < PointCount; i++)
        {
            // 32 points evenly spaced around the circle, each 2π/32 apart; loop joins the last
            // point back to the first.
            float angle = i * Mathf.PI * 2f / PointCount;
            lineRenderer.SetPosition(
                i,
                new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * currentRadius
            );
        }

        if (normalized >= 1f)
        {
            // The final frame is drawn at full radius and zero alpha; removing the object is left
            // to whoever created it.
            enabled = false;
        }
    }

    /// <summary>
    /// Play made the ring's material for this impact alone, so it is released with the object.
    /// </summary>
    private void OnDestroy()
    {
        if (lineRenderer != null)
        {
            Destroy(lineRenderer.material);
        }
    }
}
