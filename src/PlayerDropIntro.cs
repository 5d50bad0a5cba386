/*
 * Plays a landing intro for the player. It hides the player's sprites, waits on unscaled time,
 * grows a generated shadow at the landing spot, then shows the player, plays a landing sound,
 * binds Bring, starts gameplay through GameSettings and fades the shadow away. References are
 * found lazily, falling back to a scene search and the "Player" tag. Each renderer's enabled state
 * is cached once, so hiding and showing give back its own starting state. Play runs the whole
 * intro and restarts it if called again, PlacePlayerAfterLanding jumps straight to the landed
 * state, and PrepareHiddenForLanding only hides. Waits use unscaled delta time, so they still
 * advance while timeScale is zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerDropIntro : MonoBehaviour
{
    [Header("Player")]
    [SerializeField] private Transform playerRoot;
    /// <summary>
    /// May be left empty in the inspector; ResolveReferences then searches the scene for it.
    /// </summary>
    [SerializeField] private Bring bring;
    [SerializeField] private HeadMovement headMovement;

    [Header("Timing")]
    [Min(0f)]
    [SerializeField] private float emptyCameraDuration = 0.35f;
    [Min(0.01f)]
    [SerializeField] private float shadowGrowDuration = 0.45f;
    [Min(0f)]
    [SerializeField] private float shadowFadeOutDuration = 0.12f;

    [Header("Shadow")]
    [SerializeField] private Vector2 shadowOffset = new Vector2(-0.25f, -0.65f);
    [SerializeField] private Vector2 shadowStartScale = new Vector2(0.12f, 0.035f);
    [SerializeField] private Vector2 shadowEndScale = new Vector2(2.2f, 0.62f);
    [Range(0f, 1f)]
    [SerializeField] private float shadowAlpha = 0.52f;
    /// <summary>
    /// Lowered by CacheRendererStates to sit below every player renderer. For example, renderers at
    /// orders 10 and 5 give min(40, 9, 4) = 4.
    /// </summary>
    [SerializeField] private int shadowSortingOrder = 40;

    private readonly List<SpriteRendererState> rendererStates = new List<SpriteRendererState>();
    private Coroutine introRoutine;
    private SpriteRenderer introShadow;
    /// <summary>
    /// Set once the cache is filled and never cleared here, so the snapshot is taken once for this
    /// component's lifetime.
    /// </summary>
    private bool hasRendererStateCache;
    /// <summary>
    /// Static, so all instances share one generated sprite, built on first use.
    /// </summary>
    private static Sprite shadowSprite;

    public void Play(GameSettings settings)
    {
        if (introRoutine != null)
        {
            StopCoroutine(introRoutine);
            // The stopped intro can no longer fade its shadow out, so it is removed here.
            if (introShadow != null)
            {
                Destroy(introShadow.gameObject);
            }
        }

        introRoutine = StartCoroutine(PlayRoutine(settings));
    }

    /// <summary>
    /// Skips the shadow and the sound: it ends any running intro and leaves the player shown, still
    /// and bound.
    /// </summary>
    public void PlacePlayerAfterLanding(GameSettings settings)
    {
        if (introRoutine != null)
        {
            StopCoroutine(introRoutine);
            introRoutine = null;
            if (introShadow != null)
            {
                Destroy(introShadow.gameObject);
            }
        }

        ResolveReferences();
        CacheRendererStates();
        SetPlayerVisible(true);
        StopPlayerMotion();

        // Binds only when not already bound, so repeated calls do not bind twice.
        if (bring != null && !bring.bind)
        {
            bring.Bind();
        }
    }

    /// <summary>
    /// Exits early when no player root is found, since there is then nothing to hide.
    /// </summary>
    public void PrepareHiddenForLanding(GameSettings settings)
    {
        ResolveReferences();
        if (playerRoot == null)
        {
            return;
        }

        CacheRendererStates();
        SetPlayerVisible(false);
        StopPlayerMotion();
    }

    private IEnumerator PlayRoutine(GameSettings settings)
    {
        ResolveReferences();
        if (playerRoot == null)
        {
            // Without a player there is nothing to animate, but gameplay still begins at once so
            // the game does not wait on an intro that cannot run.
            if (settings != null)
            {
                settings.BeginGameplay();
            }

            yield break;
        }

        CacheRendererStates();
        SetPlayerVisible(false);
        StopPlayerMotion();

        SpriteRenderer shadow = CreateIntroShadow();
        if (shadow != null)
        {
            // Created hidden so the shadow does not appear during the empty-camera pause.
            shadow.enabled = false;
        }

        // WaitUnscaled returns without yielding when the duration is zero. This frame makes sure
        // at least one frame renders with the player hidden.
        yield return null;

        yield return WaitUnscaled(emptyCameraDuration);

        if (shadow != null)
        {
            shadow.enabled = true;
            yield return AnimateShadowIn(shadow);
        }

        SetPlayerVisible(true);
        if (settings == null || settings.PlayPlayerLandingSound)
        {
            float landingSoundVolume = settings != null ? settings.PlayerLandingSoundVolume : 1f;
            GameAudioController.PlaySound(GameSoundId.PlayerLanding, landingSoundVolume);
        }
        if (bring != null && !bring.bind)
        {
            bring.Bind();
        }

        // Clears again any velocity gained while the player was hidden, so gameplay starts from
        // rest.
        StopPlayerMotion();

        if (settings != null)
        {
            settings.BeginGameplay();
        }

        if (shadow != null)
        {
            // The fade runs after BeginGameplay, so play is not held up by it.
            yield return FadeShadowOut(shadow);
        }

        // Cleared only when the intro finishes by itself; Play overwrites it when restarting.
        introRoutine = null;
    }

    private void ResolveReferences()
    {
        if (bring == null)
        {
            bring = FindAnyObjectByType<Bring>();
        }

        if (headMovement == null)
        {
            headMovement = FindAnyObjectByType<HeadMovement>();
        }

        if (playerRoot != null)
        {
            return;
        }

        if (bring != null && headMovement != null)
        {
            playerRoot = FindCommonRoot(bring.transform, headMovement.transform);
        }

        if (playerRoot == null)
        {
            GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
            playerRoot = playerObject != null ? playerObject.transform : null;
        }
    }

    /// <summary>
    /// Collects first and all of its ancestors, then walks up from second and returns the first
    /// shared transform. If bring sits at Player/Body/Arm and the head at Player/Head, the result
    /// is Player. In separate hierarchies it returns first.
    /// </summary>
    private Transform FindCommonRoot(Transform first, Transform second)
    {
        HashSet<Transform> ancestors = new HashSet<Transform>();
        Transform current = first;
        while (current != null)
        {
            ancestors.Add(current);
            current = current.parent;
        }

        current = second;
        while (current != null)
        {
            if (ancestors.Contains(current))
            {
                return current;
            }

            current = current.parent;
        }

        return first;
    }

    /// <summary>
    /// Records each renderer's enabled state only once, so a later hide cannot overwrite the cache
    /// with false. Renderers added under the player after this are not tracked, and without a
    /// player root there is nothing to record.
    /// </summary>
    private void CacheRendererStates()
    {
        if (hasRendererStateCache || playerRoot == null)
        {
            return;
        }

        rendererStates.Clear();
        // The true argument includes inactive children, so renderers on disabled objects are
        // cached too.
        SpriteRenderer[] renderers = playerRoot.GetComponentsInChildren<SpriteRenderer>(true);
        foreach (SpriteRenderer renderer in renderers)
        {
            rendererStates.Add(new SpriteRendererState
            {
                Renderer = renderer,
                Enabled = renderer.enabled
            });

            shadowSortingOrder = Mathf.Min(shadowSortingOrder, renderer.sortingOrder - 1);
        }

        hasRendererStateCache = true;
    }

    private void SetPlayerVisible(bool visible)
    {
        foreach (SpriteRendererState state in rendererStates)
        {
            if (state.Renderer == null)
            {
                continue;
            }

            // Showing gives back the cached state, so a renderer that was off at cache time stays
            // off.
            state.Renderer.enabled = visible && state.Enabled;
        }
    }

    private void StopPlayerMotion()
    {
        if (playerRoot == null)
        {
            return;
        }

        Rigidbody2D[] rigidbodies = playerRoot.GetComponentsInChildren<Rigidbody2D>(true);
        foreach (Rigidbody2D rigidbody in rigidbodies)
        {
            rigidbody.velocity = Vector2.zero;
            rigidbody.angularVelocity = 0f;
        }
    }

    private SpriteRenderer CreateIntroShadow()
    {
        GameObject shadowObject = new GameObject("Player Drop Intro Shadow");
        Vector3 landingPosition = GetLandingPosition();
        // With the default offset (-0.25, -0.65), the shadow sits left of and below the landing
        // point.
        shadowObject.transform.position = landingPosition + (Vector3)shadowOffset;
        shadowObject.transform.localScale = new Vector3(shadowStartScale.x, shadowStartScale.y, 1f);

        SpriteRenderer renderer = shadowObject.AddComponent<SpriteRenderer>();
        renderer.sprite = GetShadowSprite();
        // Starts fully transparent; AnimateShadowIn raises alpha to shadowAlpha. The black tint
        // turns the white sprite into a shadow.
        renderer.color = new Color(0f, 0f, 0f, 0f);
        renderer.sortingOrder = shadowSortingOrder;
        introShadow = renderer;
        return renderer;
    }

    /// <summary>
    /// Order of preference is the Bring object, then the player root, then this component's own
    /// position.
    /// </summary>
    private Vector3 GetLandingPosition()
    {
        if (bring != null)
        {
            return bring.transform.position;
        }

        if (playerRoot != null)
        {
            return playerRoot.position;
        }

        return transform.position;
    }

    private IEnumerator AnimateShadowIn(SpriteRenderer shadow)
    {
        float elapsed = 0f;

        // Stops early if the shadow is destroyed. Example at the halfway point: t = 0.5 gives
        // eased = 1 - 0.125 = 0.875, so scale x = 0.12 + 0.875 × 2.08 = 1.94 and alpha = 0.52 ×
        // 0.875 = 0.455.
        while (elapsed < shadowGrowDuration && shadow != null)
        {
            float t = Mathf.Clamp01(elapsed / shadowGrowDuration);
            float eased = EaseOutCubic(t);

            shadow.transform.localScale = new Vector3(
                Mathf.Lerp(shadowStartScale.x, shadowEndScale.x, eased),
                Mathf.Lerp(shadowStartScale.y, shadowEndScale.y, eased),
                1f);
            shadow.color = new Color(0f, 0f, 0f, Mathf.Lerp(0f, shadowAlpha, eased));

            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        // The loop exits before t reaches 1, so the end scale and alpha are set exactly here.
        if (shadow != null)
        {
            shadow.transform.localScale = new Vector3(shadowEndScale.x, shadowEndScale.y, 1f);
            shadow.color = new Color(0f, 0f, 0f, shadowAlpha);
        }
    }

    private IEnumerator FadeShadowOut(SpriteRenderer shadow)
    {
        // A zero duration removes the shadow at once and avoids dividing by zero below.
        if (shadowFadeOutDuration <= 0f)
        {
            Destroy(shadow.gameObject);
            yield break;
        }

        Color startColor = shadow.color;
        float elapsed = 0f;

        while (elapsed < shadowFadeOutDuration && shadow != null)
        {
            float t = Mathf.Clamp01(elapsed / shadowFadeOutDuration);
            float alpha = Mathf.Lerp(startColor.a, 0f, t);
            shadow.color = new Color(startColor.r, startColor.g, startColor.b, alpha);

            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        if (shadow != null)
        {
            Destroy(shadow.gameObject);
        }
    }

    /// <summary>
    /// Counts real time rather than scaled time, so it still completes while the game is paused.
    /// </summary>
    private IEnumerator WaitUnscaled(float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }
    }

    private float EaseOutCubic(float t)
    {
        t = Mathf.Clamp01(t);
        float inverse = 1f - t;
        return 1f - (inverse * inverse * inverse);
    }

    /// <summary>
    /// Builds a 64×64 white texture once, with radial alpha. Pixels within 0.32 of the centre are
    /// opaque, and alpha fades to zero at 0.5. For example, distance 0.41 gives (0.5 - 0.41) / 0.18
    /// = 0.5. At 64 pixels per unit the sprite is one world unit across, and its scale sets the
    /// size.
    /// </summary>
    private Sprite GetShadowSprite()
    {
        if (shadowSprite != null)
        {
            return shadowSprite;
        }

        Texture2D texture = new Texture2D(64, 64, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear
        };

        for (int y = 0; y < 64; y++)
        {
            for (int x = 0; x < 64; x++)
            {
                Vector2 point = new Vector2(x + 0.5f, y + 0.5f) / 64f;
                float distance = Vector2.Distance(point, new Vector2(0.5f, 0.5f));
                float alpha = Mathf.Clamp01((0.5f - distance) / 0.18f);
                texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
            }
        }

        texture.Apply();
        shadowSprite = Sprite.Create(texture, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f), 64f);
        shadowSprite.name = "Runtime Drop Shadow";
        return shadowSprite;
    }

    /// <summary>
    /// Pairs a renderer with its enabled state at cache time.
    /// </summary>
    private struct SpriteRendererState
    {
        public SpriteRenderer Renderer;
        public bool Enabled;
    }
}
