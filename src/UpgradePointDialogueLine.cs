/*
 * Pairs a line of dialogue text with the count of spent upgrade points it belongs to, and that
 * count is kept at 1 or more.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class UpgradePointDialogueLine
{
    /// <summary>
    /// Values saved under the old field name "level" still load into this field.
    /// </summary>
    [FormerlySerializedAs("level")]
    [Min(1)]
    [SerializeField] private int spentUpgradePoints = 1;
    [TextArea(2, 4)]
    [SerializeField] private string text;

    public int SpentUpgradePoints => spentUpgradePoints;
    public string Text => text;

    public UpgradePointDialogueLine()
    {
    }

    public UpgradePointDialogueLine(int spentUpgradePoints, string text)
    {
        // Example: passing 0 stores 1.
        this.spentUpgradePoints = Mathf.Max(1, spentUpgradePoints);
        this.text = text;
    }
}
