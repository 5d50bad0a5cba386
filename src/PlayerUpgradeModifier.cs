/*
 * Pairs an upgrade modifier type with a float amount that defaults to 1, marked Serializable so
 * Unity can store its private fields wherever the class is serialized.
 */
using System;
using UnityEngine;

[Serializable]
public class PlayerUpgradeModifier
{
    [SerializeField] private PlayerUpgradeModifierType type;
    [SerializeField] private float value = 1f;

    public PlayerUpgradeModifier()
    {
    }

    public PlayerUpgradeModifier(PlayerUpgradeModifierType type, float value = 1f)
    {
        this.type = type;
        this.value = value;
    }

    public PlayerUpgradeModifierType Type => type;
    public float Value => value;
}
