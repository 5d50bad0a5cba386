/*
 * Builds a game-over overlay at runtime the first time Show runs, then reuses it. The overlay is a
 * screen-space canvas with a dimmed backdrop and a centred panel holding a title, a description,
 * three stat cards filled from GameSettings, and two buttons. Show pauses the game by setting
 * timeScale to zero. Both button handlers set it back to 1 before loading a scene. Restart asks
 * for the next drop intro to be skipped and reloads the active scene. The main menu button loads
 * the configured scene, or its fallback when the first cannot be loaded. Labels use the settings'
 * default font when one is given.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerGameOverMenu : MonoBehaviour
{
    /// <summary>
    /// With overrideSorting on, the canvas draws above canvases that have a lower order.
    /// </summary>
    [SerializeField] private int sortingOrder = 2600;
    [SerializeField] private Color overlayColor = new Color(0.02f, 0.02f, 0.03f, 0.82f);
    [SerializeField] private Color panelColor = new Color(0.08f, 0.08f, 0.09f, 0.97f);
    [SerializeField] private Color primaryColor = new Color(0.95f, 0.38f, 0.16f, 1f);
    [SerializeField] private Color secondaryColor = new Color(0.14f, 0.18f, 0.20f, 1f);
    [SerializeField] private string mainMenuSceneName = "menu";
    [SerializeField] private string fallbackMainMenuSceneName = "MainMenu";

    /// <summary>
    /// Null until EnsureUI builds the menu; kept inactive until Show.
    /// </summary>
    private GameObject root;
    private TMP_FontAsset defaultFont;
    private TMP_Text survivalTimeValueText;
    private TMP_Text levelValueText;
    private TMP_Text killsValueText;
    /// <summary>
    /// Makes Show ignore calls while the menu is up, so stats and the pause are not applied again.
    /// Both button handlers clear it.
    /// </summary>
    private bool isShowing;

    public void Show(GameSettings settings)
    {
        if (isShowing)
        {
            return;
        }

        // Must be set before EnsureUI, because CreateLabel reads it. Labels are built only once,
        // so a font passed to a later Show does not change existing text.
        defaultFont = settings != null ? settings.DefaultUIFont : null;
        EnsureUI();
        UpdateStats(settings);
        Time.timeScale = 0f;
        isShowing = true;
        root.SetActive(true);
    }

    private void RestartFromLanding()
    {
        Time.timeScale = 1f;
        isShowing = false;
        // Called before the reload, so the reloaded scene can start from the landing without the
        // drop intro.
        GameSettings.SkipNextDropIntro();

        Scene activeScene = SceneManager.GetActiveScene();
        // A scene not in the build list has index -1, so it is reloaded by name instead.
        if (activeScene.buildIndex >= 0)
        {
            SceneManager.LoadScene(activeScene.buildIndex);
            return;
        }

        SceneManager.LoadScene(activeScene.name);
    }

    private void ReturnToMainMenu()
    {
        Time.timeScale = 1f;
        isShowing = false;

        // Only the main scene name is checked; the fallback is loaded without a check.
        string sceneName = Application.CanStreamedLevelBeLoaded(mainMenuSceneName)
            ? mainMenuSceneName
            : fallbackMainMenuSceneName;
        SceneManager.LoadScene(sceneName);
    }

    private void EnsureUI()
    {
        // Runs even when the menu already exists, so a missing EventSystem is recreated before
        // every show.
        EnsureEventSystem();

        if (root != null)
        {
            return;
        }

        root = new GameObject("Game Over Menu");
        // Parented to this object so the menu is destroyed along with it.
        root.transform.SetParent(transform, false);

        Canvas canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.overrideSorting = true;
        canvas.sortingOrder = sortingOrder;

        CanvasScaler scaler = root.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // With a match of 0.5, width and height weigh equally. At 3840×2160 the UI scales by 2.
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;

        root.AddComponent<GraphicRaycaster>();

        RectTransform rootRect = root.GetComponent<RectTransform>();
        StretchToParent(rootRect);

        // The root image fills the whole screen and dims everything behind the panel.
        Image overlay = root.AddComponent<Image>();
        overlay.color = overlayColor;

        GameObject panelObject = CreateUIObject("Panel", root.transform);
        RectTransform panelRect = panelObject.GetComponent<RectTransform>();
        panelRect.anchorMin = new Vector2(0.5f, 0.5f);
        panelRect.anchorMax = new Vector2(0.5f, 0.5f);
        panelRect.pivot = new Vector2(0.5f, 0.5f);
        panelRect.sizeDelta = new Vector2(820f, 560f);

        Image panelImage = panelObject.AddComponent<Image>();
        panelImage.color = panelColor;

        VerticalLayoutGroup panelLayout = panelObject.AddComponent<VerticalLayoutGroup>();
        panelLayout.padding = new RectOffset(34, 34, 30, 30);
        panelLayout.spacing = 18f;
        panelLayout.childAlignment = TextAnchor.UpperCenter;
        panelLayout.childControlWidth = true;
        panelLayout.childControlHeight = true;
        panelLayout.childForceExpandWidth = true;
        // Children keep their preferred heights instead of stretching to fill the panel.
        panelLayout.childForceExpandHeight = false;

        TMP_Text title = CreateLabel("Поражение", panelObject.transform, 46f, FontStyles.Bold, TextAlignmentOptions.Center);
        title.color = Color.white;
        AddLayoutElement(title.gameObject, 680f, 62f);

        TMP_Text description = CreateLabel("Вернуться в главное меню или начать заново с момента приземления.", panelObject.transform, 27f, FontStyles.Normal, TextAlignmentOptions.Center);
        description.color = new Color(0.84f, 0.86f, 0.88f, 1f);
        AddLayoutElement(description.gameObject, 720f, 62f);

        CreateStatsSection(panelObject.transform);

        CreateSpacer(panelObject.transform, 4f);

        CreateButton(panelObject.transform, "С момента приземления", primaryColor, true, RestartFromLanding);
        CreateButton(panelObject.transform, "Главное меню", secondaryColor, true, ReturnToMainMenu);

        // Built hidden; Show activates it after filling the stats.
        root.SetActive(false);
    }

    private void CreateStatsSection(Transform parent)
    {
        GameObject statsObject = CreateUIObject("Stats", parent);
        AddLayoutElement(statsObject, 720f, 108f);

        HorizontalLayoutGroup layout = statsObject.AddComponent<HorizontalLayoutGroup>();
        layout.spacing = 12f;
        layout.childAlignment = TextAnchor.MiddleCenter;
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = true;
        layout.childForceExpandHeight = true;

        // The value texts are kept so UpdateStats can rewrite them. The strings passed here are
        // placeholders until then.
        survivalTimeValueText = CreateStatCard(statsObject.transform, "Время", "00:00");
        levelValueText = CreateStatCard(statsObject.transform, "Уровень", "1");
        killsValueText = CreateStatCard(statsObject.transform, "Убито", "0");
    }

    private TMP_Text CreateStatCard(Transform parent, string labelText, string valueText)
    {
        // Each card object is named after its label text.
        GameObject card = CreateUIObject(labelText, parent);

        Image background = card.AddComponent<Image>();
        background.color = new Color(1f, 1f, 1f, 0.07f);

        VerticalLayoutGroup layout = card.AddComponent<VerticalLayoutGroup>();
        layout.padding = new RectOffset(12, 12, 10, 10);
        layout.spacing = 4f;
        layout.childAlignment = TextAnchor.MiddleCenter;
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = true;
        layout.childForceExpandHeight = false;

        LayoutElement cardLayout = card.AddComponent<LayoutElement>();
        cardLayout.preferredHeight = 104f;
        cardLayout.flexibleWidth = 1f;

        TMP_Text label = CreateLabel(labelText, card.transform, 20f, FontStyles.Normal, TextAlignmentOptions.Center);
        label.color = new Color(0.68f, 0.72f, 0.76f, 1f);
        // The small preferred width is overridden by the card layout, which forces children to the
        // full card width.
        AddLayoutElement(label.gameObject, 1f, 28f);

        TMP_Text value = CreateLabel(valueText, card.transform, 34f, FontStyles.Bold, TextAlignmentOptions.Center);
        value.color = Color.white;
        AddLayoutElement(value.gameObject, 1f, 48f);

        return value;
    }

    private void UpdateStats(GameSettings settings)
    {
        // With no settings, earlier values or the placeholders stay on screen.
        if (settings == null)
        {
            return;
        }

        if (survivalTimeValueText != null)
        {
            survivalTimeValueText.text = FormatTime(settings.ElapsedGameTime);
        }

        if (levelValueText != null)
        {
            levelValueText.text = settings.CurrentLevel.ToString();
        }

        if (killsValueText != null)
        {
            killsValueText.text = settings.KillCount.ToString();
        }
    }

    private string FormatTime(float seconds)
    {
        // Drops the fraction and clamps negatives to zero. For example, 125.7 becomes 125, which
        // shows as "02:05". The "00" format only pads, so 6000 seconds shows as "100:00".
        int totalSeconds = Mathf.Max(0, Mathf.FloorToInt(seconds));
        int minutes = totalSeconds / 60;
        int remainingSeconds = totalSeconds % 60;

        return minutes.ToString("00") + ":" + remainingSeconds.ToString("00");
    }

    private void CreateButton(Transform parent, string text, Color color, bool interactable, UnityAction action)
    {
        GameObject buttonObject = CreateUIObject(text, parent);
        AddLayoutElement(buttonObject, 680f, 72f);

        Image image = buttonObject.AddComponent<Image>();
        // Non-interactable buttons are drawn at alpha 0.55.
        image.color = interactable ? color : new Color(color.r, color.g, color.b, 0.55f);

        Button button = buttonObject.AddComponent<Button>();
        button.targetGraphic = image;
        button.interactable = interactable;

        if (action != null)
        {
            // Added before the action, so the click sound starts before the handler loads a new
            // scene.
            button.onClick.AddListener(PlayButtonClick);
            button.onClick.AddListener(action);
        }

        ColorBlock colors = button.colors;
        colors.normalColor = image.color;
        colors.highlightedColor = Color.Lerp(image.color, Color.white, 0.18f);
        colors.pressedColor = Color.Lerp(image.color, Color.black, 0.2f);
        colors.disabledColor = image.color;
        button.colors = colors;

        TMP_Text label = CreateLabel(text, buttonObject.transform, 27f, FontStyles.Bold, TextAlignmentOptions.Center);
        label.color = interactable ? Color.white : new Color(0.7f, 0.74f, 0.78f, 1f);
        StretchToParent(label.GetComponent<RectTransform>());
    }

    private void PlayButtonClick()
    {
        GameAudioController.PlaySound(GameSoundId.UiClick);
    }

    private TMP_Text CreateLabel(string text, Transform parent, float fontSize, FontStyles fontStyle, TextAlignmentOptions alignment)
    {
        GameObject labelObject = CreateUIObject("Text", parent);
        TMP_Text label = labelObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.fontSize = fontSize;
        label.fontStyle = fontStyle;
        label.alignment = alignment;
        label.enableWordWrapping = true;
        // Turned off so the text does not catch clicks meant for the button image under it.
        label.raycastTarget = false;

        if (defaultFont != null)
        {
            label.font = defaultFont;
        }

        return label;
    }

    private GameObject CreateUIObject(string name, Transform parent)
    {
        GameObject uiObject = new GameObject(name);
        // Passing false keeps local position and scale, which matters for UI under a scaled
        // canvas.
        uiObject.transform.SetParent(parent, false);
        // Adding a RectTransform replaces the plain Transform, which makes the object a UI
        // element.
        uiObject.AddComponent<RectTransform>();
        return uiObject;
    }

    private void CreateSpacer(Transform parent, float height)
    {
        GameObject spacer = CreateUIObject("Spacer", parent);
        AddLayoutElement(spacer, 1f, height);
    }

    private void AddLayoutElement(GameObject target, float preferredWidth, float preferredHeight)
    {
        LayoutElement layoutElement = target.AddComponent<LayoutElement>();
        layoutElement.preferredWidth = preferredWidth;
        layoutElement.preferredHeight = preferredHeight;
        // The minimum height matches the preferred height, so the layout cannot squeeze the
        // element shorter.
        layoutElement.minHeight = preferredHeight;
    }

    private void StretchToParent(RectTransform rectTransform)
    {
        if (rectTransform == null)
        {
            return;
        }

        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Without an EventSystem the buttons get no clicks. This adds one with a standalone input
    /// module only when none exists in the scene.
    /// </summary>
    private void EnsureEventSystem()
    {
        if (FindAnyObjectByType<EventSystem>() != null)
        {
            return;
        }

        GameObject eventSystemObject = new GameObject("EventSystem");
        eventSystemObject.AddComponent<EventSystem>();
        eventSystemObject.AddComponent<StandaloneInputModule>();
    }
}
