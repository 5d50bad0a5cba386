/*
 * Plays a player death effect: Play makes a host object carrying this component, and Initialize
 * caches the player's sprites, then spawns a core flash, three expanding rings, three particle
 * bursts and a full-screen overlay before starting AnimateDeath. That coroutine slows
 * Time.timeScale, whitens and fades the cached sprites, briefly swells the player root and fades
 * the overlay, then restores the saved scale and destroys the host. Sprite, ring and overlay
 * animation advance on unscaled time. Every piece is a child of the host, while the material and
 * circle sprite are static and shared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerDeathVfx : MonoBehaviour
{
    /// <summary>
    /// Point count of each ring; AnimateRing also spaces its angles by it.
    /// </summary>
    private const int CircleSegments = 96;
    /// <summary>
    /// Base order: particles draw at +1, rings at +2, the core flash at +3 and the overlay canvas
    /// at +50.
    /// </summary>
    private const int EffectSortingOrder = 650;

    /// <summary>
    /// Built lazily and kept across effects, so every death effect reuses one material and one
    /// circle sprite.
    /// </summary>
    private static Material spriteMaterial;
    private static Sprite circleSprite;

    /// <summary>
    /// Parallel lists: each index pairs a renderer with its colour captured at caching, so
    /// animation always blends from the original instead of from its own last output.
    /// </summary>
    private readonly List<SpriteRenderer> playerSprites = new List<SpriteRenderer>();
    private readonly List<Color> playerSpriteColors = new List<Color>();

    private Vector3 origin;
    /// <summary>
    /// Time scale in force when AnimateDeath began, restored at its end or in OnDestroy.
    /// </summary>
    private float originalTimeScale = 1f;
    /// <summary>
    /// True while time runs slowed by this effect, so removing the effect early still gives the
    /// saved speed back.
    /// </summary>
    private bool timeSlowed;
    private Transform playerRoot;
    private CanvasGroup flashCanvasGroup;

    public static void Play(Vector3 position, Transform playerVisualRoot)
    {
        GameObject effectObject = new GameObject("Player Death VFX");
        effectObject.transform.position = position;

        PlayerDeathVfx effect = effectObject.AddComponent<PlayerDeathVfx>();
        effect.Initialize(position, playerVisualRoot);
    }

    private void Initialize(Vector3 position, Transform visualRoot)
    {
        origin = position;
        playerRoot = visualRoot;
        // Cached before any piece alters them, so the stored colours are the player's own.
        CachePlayerSprites();

        CreateCoreFlash();
        CreateShockRing("Death Core Ring", new Color(1f, 0.15f, 0.05f, 0.95f), 0.25f, 5.8f, 0.2f, 0.82f);
        CreateShockRing("Death Soul Ring", new Color(0.35f, 0.95f, 1f, 0.85f), 0.1f, 7.2f, 0.08f, 1.05f);
        CreateShockRing("Death Dark Ring", new Color(0.07f, 0.02f, 0.12f, 0.8f), 0.35f, 4.5f, 0.38f, 1.25f);
        CreateParticleBurst("Death Sparks", 120, new Color(1f, 0.82f, 0.2f, 1f), new Color(1f, 0.12f, 0.03f, 1f), 0.18f, 0.72f, 5.5f, 12f, 0.035f, 0.12f, 0f);
        CreateParticleBurst("Death Ash", 80, new Color(0.38f, 0.06f, 0.5f, 0.72f), new Color(0.02f, 0f, 0.04f, 0.25f), 0.65f, 1.45f, 1.1f, 3.8f, 0.09f, 0.24f, -0.12f);
        CreateParticleBurst("Death Embers", 55, new Color(0.55f, 1f, 1f, 0.95f), new Color(0.1f, 0.4f, 1f, 0.45f), 0.28f, 0.95f, 2.5f, 7.5f, 0.025f, 0.08f, 0.08f);
        CreateScreenFlash();

        StartCoroutine(AnimateDeath());
    }

    private void CachePlayerSprites()
    {
        AddSpritesFrom(playerRoot);

        // Besides the given root, sprites come from the first HeadMovement and Bring found in the
        // scene and from an object named NEck, each skipped when absent.
        HeadMovement head = FindAnyObjectByType<HeadMovement>();
        if (head != null)
        {
            AddSpritesFrom(head.transform);
        }

        Bring bring = FindAnyObjectByType<Bring>();
        if (bring != null)
        {
            AddSpritesFrom(bring.transform);
        }

        GameObject neckObject = GameObject.Find("NEck");
        if (neckObject != null)
        {
            AddSpritesFrom(neckObject.transform);
        }
    }

    private void AddSpritesFrom(Transform root)
    {
        if (root == null)
        {
            return;
        }

        // Passing true includes inactive children, so hidden parts are cached as well.
        SpriteRenderer[] renderers = root.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            // Skipping duplicates keeps both lists aligned when the searched roots share children.
            if (renderers[i] == null || playerSprites.Contains(renderers[i]))
            {
                continue;
            }

            playerSprites.Add(renderers[i]);
            playerSpriteColors.Add(renderers[i].color);
        }
    }

    private IEnumerator AnimateDeath()
    {
        originalTimeScale = Time.timeScale;
        // Min never speeds time up: 1 becomes 0.18, while an already slower 0.1 stays 0.1.
        Time.timeScale = Mathf.Min(Time.timeScale, 0.18f);
        timeSlowed = true;

        float duration = 1.35f;
        float elapsed = 0f;
        Vector3 startScale = playerRoot != null ? playerRoot.localScale : Vector3.one;
        Vector3 burstScale = startScale * 1.18f;

        while (elapsed < duration)
        {
            // Unscaled time keeps the run at 1.35 real seconds; a scaled timer at 0.18 would take
            // about 7.5 s.
            elapsed += Time.unscaledDeltaTime;
            float normalized = Mathf.Clamp01(elapsed / duration);

            // With normalized n: the white flash is full at 0 and gone by n≈0.28 (about 0.375 s);
            // vanish stays 0 until n=0.16 and reaches 1 at n=0.68 (about 0.92 s), smoothstepped
            // between.
            float flash = Mathf.Clamp01(1f - normalized * 3.6f);
            float vanish = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((normalized - 0.16f) / 0.52f));
            AnimatePlayerSprites(flash, vanish);

            if (playerRoot != null)
            {
                // burst runs 0 to 1 over the first 28%, so sin(burst·π) swells the root to 1.18x
                // at n=0.14 and brings it back to its start scale at n=0.28, where it stays.
                float burst = Mathf.Clamp01(normalized / 0.28f);
                playerRoot.localScale = Vector3.LerpUnclamped(startScale, burstScale, Mathf.Sin(burst * Mathf.PI));
            }

            if (flashCanvasGroup != null)
            {
                // Falls from 0.78, the alpha CreateScreenFlash starts with, to 0 by n≈0.37.
                float screenFlash = Mathf.Clamp01(1f - normalized * 2.7f);
                flashCanvasGroup.alpha = screenFlash * 0.78f;
            }

            // Time stays at 0.18, or the slower saved scale, until 35% of the run, then eases back
            // to the saved scale by the end.
            Time.timeScale = Mathf.Lerp(Mathf.Min(originalTimeScale, 0.18f), originalTimeScale, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((normalized - 0.35f) / 0.65f)));
            yield return null;
        }

        Time.timeScale = originalTimeScale;
        timeSlowed = false;
        // Children still alive, such as particle bursts, are removed with the host; the delay
        // counts in the restored scaled time.
        Destroy(gameObject, 1.3f);
    }

    /// <summary>
    /// A scene change right after death removes the effect before its run ends.
    /// </summary>
    private void OnDestroy()
    {
        if (timeSlowed)
        {
            Time.timeScale = originalTimeScale;
        }
    }

    private void AnimatePlayerSprites(float flash, float vanish)
    {
        // Destroyed renderers are skipped but keep their index, so colours stay paired.
        for (int i = 0; i < playerSprites.Count; i++)
        {
            SpriteRenderer renderer = playerSprites[i];
            if (renderer == null)
            {
                continue;
            }

            Color baseColor = playerSpriteColors[i];
            // Colour moves toward white by flash, while alpha is set separately from the original
            // alpha by vanish, so whitening never changes transparency.
            Color color = Color.Lerp(baseColor, Color.white, flash);
            color.a = Mathf.Lerp(baseColor.a, 0f, vanish);
            renderer.color = color;
        }
    }

    private void CreateCoreFlash()
    {
        GameObject flash = new GameObject("Death Core Flash");
        flash.transform.SetParent(transform, false);
        flash.transform.position = origin;

        SpriteRenderer renderer = flash.AddComponent<SpriteRenderer>();
        renderer.sprite = GetCircleSprite();
        renderer.material = GetSpriteMaterial();
        renderer.sortingOrder = EffectSortingOrder + 3;
        renderer.color = new Color(1f, 0.82f, 0.35f, 0.95f);

        // The circle sprite is one world unit across, so this grows from 0.25 to 3.8 units wide
        // while fading over 0.42 s.
        StartCoroutine(AnimateSpritePulse(renderer, 0.25f, 3.8f, 0.42f));
    }

    private IEnumerator AnimateSpritePulse(SpriteRenderer renderer, float startScale, float endScale, float duration)
    {
        float elapsed = 0f;
        Color startColor = renderer.color;

        // Also ends once the renderer has been destroyed, such as with the host.
        while (renderer != null && elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float normalized = Mathf.Clamp01(elapsed / duration);
            // Ease-out cubic: at half the duration eased is 1 - 0.5³ = 0.875, so most growth and
            // fading happen early.
            float eased = 1f - Mathf.Pow(1f - normalized, 3f);

            renderer.transform.localScale = Vector3.one * Mathf.Lerp(startScale, endScale, eased);
            Color color = startColor;
            color.a = Mathf.Lerp(startColor.a, 0f, eased);
            renderer.color = color;

            yield return null;
        }

        if (renderer != null)
        {
            // Each pulse removes its own object when done.
            Destroy(renderer.gameObject);
        }
    }

    private void CreateShockRing(string ringName, Color color, float startRadius, float endRadius, float width, float duration)
    {
        GameObject ringObject = new GameObject(ringName);
        ringObject.transform.SetParent(transform, false);
        ringObject.transform.position = origin;

        LineRenderer ring = ringObject.AddComponent<LineRenderer>();
        // Local-space points follow the ring object at origin; AnimateRing fills every point in
        // its first step, which StartCoroutine runs at once.
        ring.useWorldSpace = false;
        ring.loop = true;
        ring.positionCount = CircleSegments;
        ring.material = GetSpriteMaterial();
        ring.startColor = color;
        ring.endColor = color;
        ring.widthMultiplier = width;
        ring.sortingOrder = EffectSortingOrder + 2;

        StartCoroutine(AnimateRing(ring, color, startRadius, endRadius, width, duration));
    }

    private IEnumerator AnimateRing(LineRenderer ring, Color color, float startRadius, float endRadius, float width, float duration)
    {
        float elapsed = 0f;

        while (ring != null && elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float normalized = Mathf.Clamp01(elapsed / duration);
            float eased = 1f - Mathf.Pow(1f - normalized, 3f);
            float radius = Mathf.Lerp(startRadius, endRadius, eased);

            for (int i = 0; i < CircleSegments; i++)
            {
                float angle = (float)i / CircleSegments * Mathf.PI * 2f;
                // A seven-lobed wobble of up to 0.04 units that travels around the ring and
                // shrinks to zero as it finishes.
                float jag = Mathf.Sin(angle * 7f + elapsed * 18f) * 0.04f * (1f - normalized);
                ring.SetPosition(i, new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * (radius + jag));
            }

            Color faded = color;
            // Alpha and width fade linearly with normalized, while the radius follows the eased
            // value.
            faded.a = color.a * (1f - normalized);
            ring.startColor = faded;
            ring.endColor = faded;
            ring.widthMultiplier = Mathf.Lerp(width, 0f, normalized);

            yield return null;
        }

        if (ring != null)
        {
            Destroy(ring.gameObject);
        }
    }

    private void CreateParticleBurst(
        string burstName,
        short count,
        Color colorA,
        Color colorB,
        float minLifetime,
        float maxLifetime,
        float minSpeed,
        float maxSpeed,
        float minSize,
        float maxSize,
        float gravityModifier)
    {
        GameObject burstObject = new GameObject(burstName);
        burstObject.transform.SetParent(transform, false);
        burstObject.transform.position = origin;

        ParticleSystem particles = burstObject.AddComponent<ParticleSystem>();
        // A freshly added system starts playing, and main.duration cannot be set while it plays,
        // so it is stopped and cleared first.
        particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        ParticleSystem.MainModule main = particles.main;
        main.duration = 0.08f;
        main.loop = false;
        main.startLifetime = new ParticleSystem.MinMaxCurve(minLifetime, maxLifetime);
        main.startSpeed = new ParticleSystem.MinMaxCurve(minSpeed, maxSpeed);
        main.startSize = new ParticleSystem.MinMaxCurve(minSize, maxSize);
        main.startColor = new ParticleSystem.MinMaxGradient(colorA, colorB);
        main.gravityModifier = gravityModifier;
        // World simulation lets emitted particles keep their paths regardless of the parent's
        // transform.
        main.simulationSpace = ParticleSystemSimulationSpace.World;

        ParticleSystem.EmissionModule emission = particles.emission;
        emission.rateOverTime = 0f;
        // With no continuous rate, this single burst at time zero emits exactly count particles,
        // once.
        emission.SetBursts(new[] { new ParticleSystem.Burst(0f, count) });

        ParticleSystem.ShapeModule shape = particles.shape;
        shape.shapeType = ParticleSystemShapeType.Circle;
        shape.radius = 0.22f;
        // A thickness of 0.45 spawns particles in an outer band of the circle rather than across
        // its whole area.
        shape.radiusThickness = 0.45f;
        shape.arcMode = ParticleSystemShapeMultiModeValue.Random;

        ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particles.colorOverLifetime;
        colorOverLifetime.enabled = true;
        Gradient gradient = new Gradient();
        // Alpha runs from colorA's at birth to colorB's at 65% of life, then zero at death; this
        // gradient multiplies each particle's start colour.
        gradient.SetKeys(
            new[]
            {
                new GradientColorKey(colorA, 0f),
                new GradientColorKey(colorB, 1f)
            },
            new[]
            {
                new GradientAlphaKey(colorA.a, 0f),
                new GradientAlphaKey(colorB.a, 0.65f),
                new GradientAlphaKey(0f, 1f)
            });
        colorOverLifetime.color = gradient;

        ParticleSystemRenderer renderer = particles.GetComponent<ParticleSystemRenderer>();
        renderer.material = GetSpriteMaterial();
        renderer.sortingOrder = EffectSortingOrder + 1;

        particles.Play(true);
        // Outlives the longest particle lifetime by 0.45 s; both this delay and the particles run
        // on scaled time.
        Destroy(burstObject, maxLifetime + 0.45f);
    }

    private void CreateScreenFlash()
    {
        GameObject root = new GameObject("Death Screen Flash");
        root.transform.SetParent(transform, false);

        Canvas canvas = root.AddComponent<Canvas>();
        // An overlay canvas draws on top of the whole screen without needing a camera.
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = EffectSortingOrder + 50;

        flashCanvasGroup = root.AddComponent<CanvasGroup>();
        flashCanvasGroup.alpha = 0.78f;

        GameObject imageObject = new GameObject("Flash");
        imageObject.transform.SetParent(root.transform, false);
        Image image = imageObject.AddComponent<Image>();
        image.color = new Color(1f, 0.18f, 0.08f, 1f);
        // Not a raycast target, so the flash catches no clicks meant for UI beneath it.
        image.raycastTarget = false;

        RectTransform rect = image.rectTransform;
        // Full anchors with zero offsets stretch the image over the whole canvas.
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    private static Material GetSpriteMaterial()
    {
        if (spriteMaterial == null)
        {
            // Created once and shared by every renderer of every effect.
            spriteMaterial = new Material(Shader.Find("Sprites/Default"));
        }

        return spriteMaterial;
    }

    private static Sprite GetCircleSprite()
    {
        if (circleSprite != null)
        {
            return circleSprite;
        }

        const int size = 64;
        Vector2 center = new Vector2(size * 0.5f, size * 0.5f);
        Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
        Color[] pixels = new Color[size * size];

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float distance = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), center);
                // Alpha is 1 inside 30.72 px of the centre and falls linearly over one pixel: a
                // pixel centre 30.22 px away gets 0.5, and anything past 30.72 gets 0, giving a
                // soft edge.
                float alpha = Mathf.Clamp01(size * 0.48f - distance);
                pixels[y * size + x] = new Color(1f, 1f, 1f, alpha);
            }
        }

        texture.SetPixels(pixels);
        texture.Apply();
        // 64 pixels per unit makes the sprite one world unit wide, pivoted at its centre.
        circleSprite = Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), size);
        return circleSprite;
    }
}
