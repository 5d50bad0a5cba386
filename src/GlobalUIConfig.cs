using TMPro;
using UnityEngine;

/// <summary>
/// Shared UI font source. Fonts can be replaced here without editing every TextMeshPro component.
/// </summary>
[CreateAssetMenu(menuName = "Game/UI Config")]
public class GlobalUIConfig : ScriptableObject
{
    [SerializeField] private TMP_FontAsset defaultFont;

    public TMP_FontAsset DefaultFont => defaultFont;

    /// <summary>
    /// Loads the asset named GlobalUIConfig from a Resources folder; Unity returns null if none
    /// exists, so callers must handle a missing config.
    /// </summary>
    public static GlobalUIConfig LoadDefault()
    {
        return Resources.Load<GlobalUIConfig>("GlobalUIConfig");
    }
}
