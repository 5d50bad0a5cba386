/*
 * Holds the inspector-tuned settings for the upgrade flow: the dragon's dialogue bubble, the
 * upgrade card pool and card animations, rarity weights and a panel VFX toggle. The numeric
 * properties, except CardRevealYOffset, re-apply the same lower bound or clamp that OnValidate
 * writes back into the field, so values read in range even from data OnValidate never ran on.
 * Reset and the context-menu command replace the card pool with
 * PlayerUpgradeSystem.CreateDefaultUpgradeDefinitions. OnValidate does the same when the pool is
 * empty and fillDefaultCardsWhenEmpty is set. The class only stores and bounds values and runs no
 * per-frame logic.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Unity refuses to add a second instance of this component to the same GameObject.
/// </summary>
[DisallowMultipleComponent]
public class PlayerUpgradeSystemConfig : MonoBehaviour
{
    /// <summary>
    /// Each getter repeats the bound OnValidate applies, e.g. a serialized choicesPerLevel of 0
    /// still reads as 1 here.
    /// </summary>
    public int ChoicesPerLevel => Mathf.Max(1, choicesPerLevel);
    /// <summary>
    /// The field is re-read on each access, so a reference captured before FillDefaultUpgradeCards
    /// swaps in a new list keeps pointing at the old one.
    /// </summary>
    public IReadOnlyList<PlayerUpgradeDefinition> UpgradePool => upgradePool;
    public float CardRevealDuration => Mathf.Max(0.01f, cardRevealDuration);
    public float CardRevealStagger => Mathf.Max(0f, cardRevealStagger);
    /// <summary>
    /// Left unbounded because it is a signed offset, and the default is negative (-110).
    /// </summary>
    public float CardRevealYOffset => cardRevealYOffset;
    public float CardRevealStartScale => Mathf.Max(0.01f, cardRevealStartScale);
    public float RerollAnimationDuration => Mathf.Max(0.01f, rerollAnimationDuration);
    public float CardGlowPulseSpeed => Mathf.Max(0f, cardGlowPulseSpeed);
    public float CardHoverYOffset => Mathf.Max(0f, cardHoverYOffset);
    /// <summary>
    /// A floor of 1 means the hover scale can enlarge a card or leave it as is, never shrink it.
    /// </summary>
    public float CardHoverScale => Mathf.Max(1f, cardHoverScale);
    public float CardHoverAnimationSpeed => Mathf.Max(0.01f, cardHoverAnimationSpeed);
    /// <summary>
    /// Clamped to 0..1, the valid range for a color alpha.
    /// </summary>
    public float SelectedCardGlowAlpha => Mathf.Clamp01(selectedCardGlowAlpha);
    public float SelectCardsMoveDownDistance => Mathf.Max(0f, selectCardsMoveDownDistance);
    public float SelectCardsMoveDownDuration => Mathf.Max(0.01f, selectCardsMoveDownDuration);
    /// <summary>
    /// Each rarity weight is floored at 0, so zero turns a tier off but no tier can go negative.
    /// </summary>
    public float CommonWeight => Mathf.Max(0f, commonWeight);
    public float UncommonWeight => Mathf.Max(0f, uncommonWeight);
    public float RareWeight => Mathf.Max(0f, rareWeight);
    public float EpicWeight => Mathf.Max(0f, epicWeight);
    public float LegendaryWeight => Mathf.Max(0f, legendaryWeight);
    /// <summary>
    /// The level and reroll bonuses and the epic and legendary shares are likewise kept
    /// non-negative.
    /// </summary>
    public float RareWeightBonusPerLevel => Mathf.Max(0f, rareWeightBonusPerLevel);
    public float RareWeightBonusPerReroll => Mathf.Max(0f, rareWeightBonusPerReroll);
    public float EpicBonusShare => Mathf.Max(0f, epicBonusShare);
    public float LegendaryBonusShare => Mathf.Max(0f, legendaryBonusShare);
    public GameObject UpgradeBubblePrefab => upgradeBubblePrefab;
    public bool UsePlacedBubbleObject => usePlacedBubbleObject;
    public string PlacedBubbleObjectName => placedBubbleObjectName;
    public float DialogueRevealDuration => Mathf.Max(0.01f, dialogueRevealDuration);
    /// <summary>
    /// Each axis is floored on its own, e.g. a stored (-3, 10) reads as (0, 10).
    /// </summary>
    public Vector2 DialogueTextPadding => new Vector2(
        Mathf.Max(0f, dialogueTextPadding.x),
        Mathf.Max(0f, dialogueTextPadding.y));
    /// <summary>
    /// At least 1, so a sound is tied to one or more typed characters, never to zero.
    /// </summary>
    public int DialogueCharactersPerTypingSound => Mathf.Max(1, dialogueCharactersPerTypingSound);
    public float DialogueTypingSoundMinInterval => Mathf.Max(0f, dialogueTypingSoundMinInterval);
    public IReadOnlyList<UpgradePointDialogueLine> DialogueLinesBySpentUpgradePoints => dialogueLinesBySpentUpgradePoints;
    /// <summary>
    /// Returns the serialized array itself, so element writes through it change this component's
    /// data.
    /// </summary>
    public string[] FallbackDialogueLines => fallbackDialogueLines;
    public bool ShowUpgradePanelVfx => showUpgradePanelVfx;

    [Header("Upgrade Dragon Dialogue")]
    [SerializeField]
    private GameObject upgradeBubblePrefab;
    [SerializeField]
    private bool usePlacedBubbleObject = true;
    [SerializeField]
    private string placedBubbleObjectName = "bubble";
    [SerializeField]
    private float dialogueRevealDuration = 2f;
    [SerializeField]
    private Vector2 dialogueTextPadding = new Vector2(14f, 10f);
    [SerializeField]
    private int dialogueCharactersPerTypingSound = 2;
    [SerializeField]
    private float dialogueTypingSoundMinInterval = 0.035f;
    /// <summary>
    /// FormerlySerializedAs lets data saved under the field name dialogueLinesByLevel still load
    /// into this list.
    /// </summary>
    [FormerlySerializedAs("dialogueLinesByLevel")]
    [SerializeField]
    private List<UpgradePointDialogueLine> dialogueLinesBySpentUpgradePoints = new List<UpgradePointDialogueLine>();
    /// <summary>
    /// Built-in default lines exposed through FallbackDialogueLines; inspector edits replace them
    /// per instance.
    /// </summary>
    [SerializeField]
    private string[] fallbackDialogueLines =
    {
        "Выбирай с умом. Каждая чешуйка силы пригодится.",
        "Хорошая добыча для следующего рывка.",
        "Дракон растет не сразу. Но очень уверенно.",
        "Сейчас решается, каким огнем мы будем дышать дальше."
    };

    [Header("Upgrade Cards")]
    [SerializeField]
    private bool fillDefaultCardsWhenEmpty = true;
    [SerializeField]
    private List<PlayerUpgradeDefinition> upgradePool = new List<PlayerUpgradeDefinition>();
    [SerializeField]
    private int choicesPerLevel = 3;
    [SerializeField]
    private float cardRevealDuration = 0.28f;
    [SerializeField]
    private float cardRevealStagger = 0.06f;
    [SerializeField]
    private float cardRevealYOffset = -110f;
    [SerializeField]
    private float cardRevealStartScale = 0.82f;
    [SerializeField]
    private float rerollAnimationDuration = 0.22f;
    [SerializeField]
    private float cardGlowPulseSpeed = 2.5f;
    [SerializeField]
    private float cardHoverYOffset = 24f;
    [SerializeField]
    private float cardHoverScale = 1.04f;
    [SerializeField]
    private float cardHoverAnimationSpeed = 12f;
    [SerializeField]
    private float selectedCardGlowAlpha = 0.62f;
    [SerializeField]
    private float selectCardsMoveDownDistance = 140f;
    [SerializeField]
    private float selectCardsMoveDownDuration = 0.22f;

    [Header("Upgrade Card Rarity Chances")]
    [SerializeField]
    private float commonWeight = 70f;
    [SerializeField]
    private float uncommonWeight = 24f;
    [SerializeField]
    private float rareWeight = 8f;
    [SerializeField]
    private float epicWeight = 2f;
    [SerializeField]
    private float legendaryWeight = 0.35f;
    [SerializeField]
    private float rareWeightBonusPerLevel = 0.35f;
    [SerializeField]
    private float rareWeightBonusPerReroll = 0.75f;
    [SerializeField]
    private float epicBonusShare = 0.45f;
    [SerializeField]
    private float legendaryBonusShare = 0.18f;

    [Header("Upgrade UI")]
    [SerializeField]
    private bool showUpgradePanelVfx = false;

    /// <summary>
    /// Unity calls Reset when the component is added or reset from the inspector, so a fresh
    /// component starts with the default cards whatever fillDefaultCardsWhenEmpty says.
    /// </summary>
    private void Reset()
    {
        FillDefaultUpgradeCards();
    }

    /// <summary>
    /// Menu command that overwrites the whole pool, dropping any custom cards already in it.
    /// </summary>
    [ContextMenu("Fill Default Upgrade Cards")]
    private void FillDefaultUpgradeCards()
    {
        upgradePool = PlayerUpgradeSystem.CreateDefaultUpgradeDefinitions();
    }

    private void OnValidate()
    {
        // Null is replaced first because the Count check below would otherwise throw.
        if (upgradePool == null)
        {
            upgradePool = new List<PlayerUpgradeDefinition>();
        }

        // Refills an empty pool with the defaults.
        if (fillDefaultCardsWhenEmpty && upgradePool.Count == 0)
        {
            FillDefaultUpgradeCards();
        }

        // Writing the bounds back into the fields makes the inspector show the values the getters
        // will actually return.
        choicesPerLevel = Mathf.Max(1, choicesPerLevel);
        cardRevealDuration = Mathf.Max(0.01f, cardRevealDuration);
        cardRevealStagger = Mathf.Max(0f, cardRevealStagger);
        cardRevealStartScale = Mathf.Max(0.01f, cardRevealStartScale);
        rerollAnimationDuration = Mathf.Max(0.01f, rerollAnimationDuration);
        cardGlowPulseSpeed = Mathf.Max(0f, cardGlowPulseSpeed);
        cardHoverYOffset = Mathf.Max(0f, cardHoverYOffset);
        cardHoverScale = Mathf.Max(1f, cardHoverScale);
        cardHoverAnimationSpeed = Mathf.Max(0.01f, cardHoverAnimationSpeed);
        selectedCardGlowAlpha = Mathf.Clamp01(selectedCardGlowAlpha);
        selectCardsMoveDownDistance = Mathf.Max(0f, selectCardsMoveDownDistance);
        selectCardsMoveDownDuration = Mathf.Max(0.01f, selectCardsMoveDownDuration);

        // The same non-negative floors as the rarity getters.
        commonWeight = Mathf.Max(0f, commonWeight);
        uncommonWeight = Mathf.Max(0f, uncommonWeight);
        rareWeight = Mathf.Max(0f, rareWeight);
        epicWeight = Mathf.Max(0f, epicWeight);
        legendaryWeight = Mathf.Max(0f, legendaryWeight);
        rareWeightBonusPerLevel = Mathf.Max(0f, rareWeightBonusPerLevel);
        rareWeightBonusPerReroll = Mathf.Max(0f, rareWeightBonusPerReroll);
        epicBonusShare = Mathf.Max(0f, epicBonusShare);
        legendaryBonusShare = Mathf.Max(0f, legendaryBonusShare);

        // Same bounds as the dialogue getters, applied per field.
        dialogueRevealDuration = Mathf.Max(0.01f, dialogueRevealDuration);
        dialogueTextPadding = new Vector2(
            Mathf.Max(0f, dialogueTextPadding.x),
            Mathf.Max(0f, dialogueTextPadding.y));
        dialogueCharactersPerTypingSound = Mathf.Max(1, dialogueCharactersPerTypingSound);
        dialogueTypingSoundMinInterval = Mathf.Max(0f, dialogueTypingSoundMinInterval);
    }
}
