/*
 * Plays a dissolve-style death on the sprites under this object. Each run clones a shared template
 * material once per sprite renderer and sets its edge colour, width and noise values. It then
 * raises the dissolve amount from 0 to 1 over the given duration and invokes the completion
 * callback. Starting a run stops any run already going, and the per-sprite clones are destroyed
 * before the next run and on destroy. EnemyHealth starts it when an enemy dies and destroys the
 * object in the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class EnemyDeathShaderAnimator : MonoBehaviour
{
    /// <summary>
    /// Shader property IDs are resolved once and shared by all instances, so each SetFloat call
    /// skips a string lookup.
    /// </summary>
    private static readonly int DissolveAmountId = Shader.PropertyToID("_DissolveAmount");
    private static readonly int EdgeColorId = Shader.PropertyToID("_EdgeColor");
    private static readonly int EdgeWidthId = Shader.PropertyToID("_EdgeWidth");
    private static readonly int NoiseScaleId = Shader.PropertyToID("_NoiseScale");

    private readonly List<Material> runtimeMaterials = new List<Material>();

    private SpriteRenderer[] renderers;
    private Material deathMaterialTemplate;
    private Coroutine animationRoutine;

    /// <summary>
    /// True from Play until the coroutine reaches its end.
    /// </summary>
    public bool IsPlaying => animationRoutine != null;

    public void Play(
        float duration,
        Color edgeColor,
        float edgeWidth,
        float noiseScale,
        Action onComplete)
    {
        if (animationRoutine != null)
        {
            StopCoroutine(animationRoutine);
        }

        animationRoutine = StartCoroutine(AnimateDeath(
            duration,
            edgeColor,
            edgeWidth,
            noiseScale,
            onComplete
        ));
    }

    private IEnumerator AnimateDeath(
        float duration,
        Color edgeColor,
        float edgeWidth,
        float noiseScale,
        Action onComplete)
    {
        PrepareRenderers(edgeColor, edgeWidth, noiseScale);

        // Floors the duration so the division below never divides by zero. For example, 0 becomes
        // 0.01, and the dissolve then completes in about one frame.
        duration = Mathf.Max(0.01f, duration);
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // Example: with duration 0.35 and 0.1 s elapsed, the amount is about 0.29. The clamp
            // holds an overshooting last frame at 1.
            SetDissolveAmount(Mathf.Clamp01(elapsed / duration));
            yield return null;
        }

        // The handle is cleared before the callback, so IsPlaying reads false inside it and a Play
        // call made from the callback does not stop this routine.
        SetDissolveAmount(1f);
        animationRoutine = null;
        onComplete?.Invoke();
    }

    private void PrepareRenderers(Color edgeColor, float edgeWidth, float noiseScale)
    {
        ClearRuntimeMaterials();

        renderers = GetComponentsInChildren<SpriteRenderer>(true);
        Material templateMaterial = GetDeathMaterialTemplate();
        // Without the shader no clones are made, but the timed loop still runs and the callback
        // still fires after the duration.
        if (templateMaterial == null)
        {
            return;
        }

        foreach (SpriteRenderer spriteRenderer in renderers)
        {
            // Renderers with no sprite keep their current material.
            if (spriteRenderer == null || spriteRenderer.sprite == null)
            {
                continue;
            }

            // Each renderer gets its own clone, so setting dissolve values never touches the
            // shared template. Each clone starts fully visible at 0.
            Material instanceMaterial = new Material(templateMaterial);
            instanceMaterial.SetFloat(DissolveAmountId, 0f);
            instanceMaterial.SetColor(EdgeColorId, edgeColor);
            // Edge width is floored at 0 and noise scale at 1, whatever the caller passes.
            instanceMaterial.SetFloat(EdgeWidthId, Mathf.Max(0f, edgeWidth));
            instanceMaterial.SetFloat(NoiseScaleId, Mathf.Max(1f, noiseScale));
            spriteRenderer.material = instanceMaterial;
            runtimeMaterials.Add(instanceMaterial);
        }
    }

    private void SetDissolveAmount(float value)
    {
        foreach (Material material in runtimeMaterials)
        {
            if (material != null)
            {
                material.SetFloat(DissolveAmountId, value);
            }
        }
    }

    private Material GetDeathMaterialTemplate()
    {
        // The template is built once and reused by later runs.
        if (deathMaterialTemplate != null)
        {
            return deathMaterialTemplate;
        }

        // Tries a shader asset in Resources first, then a lookup by shader name. Null is returned
        // when neither is found.
        Shader shader = Resources.Load<Shader>("EnemyDeathDissolveSprite");
        if (shader == null)
        {
            shader = Shader.Find("Custom/EnemyDeathDissolveSprite");
        }

        if (shader != null)
        {
            deathMaterialTemplate = new Material(shader);
        }

        return deathMaterialTemplate;
    }

    private void ClearRuntimeMaterials()
    {
        // Destroys every clone from the previous run before clearing the list, so replaced
        // materials are not left behind.
        for (int i = runtimeMaterials.Count - 1; i >= 0; i--)
        {
            if (runtimeMaterials[i] != null)
            {
                Destroy(runtimeMaterials[i]);
            }
        }

        runtimeMaterials.Clear();
    }

    /// <summary>
    /// Frees both the per-sprite clones and the template this component created.
    /// </summary>
    private void OnDestroy()
    {
        ClearRuntimeMaterials();
        if (deathMaterialTemplate != null)
        {
            Destroy(deathMaterialTemplate);
        }
    }
}
