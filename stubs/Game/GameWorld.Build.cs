// Stand-in for the game's scene and prefabs: builds the game's objects in code with the names, fields and layout the
// game's prefabs give them (1920x1080 reference), each component's fields set before its Awake runs, as a loaded
// prefab has them.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class GameWorld
{
    public static TMP_FontAsset Font;
    public static Canvas GuiCanvas;
    public static RectTransform GuiRoot;

    private static readonly Color Panel = new Color(0.1f, 0.08f, 0.06f, 0.85f);
    private static readonly Color Dark = new Color(0f, 0f, 0f, 0.6f);

    /// <summary>
    /// Loads the world: one frame of the start scene first (the plugins' Start runs there, as in the game), then the
    /// game's objects, the in-game GUI and the local player (the character saved on leaving, when there is one).
    /// </summary>
    public static void Build()
    {
        EngineLoop.RunFrame();
        Font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        Font.name = "GameFont";
        new GameObject("EventSystem").AddComponent<EventSystem>();
        new GameObject("_GameMain").AddComponent<Game>();
        new GameObject("_Environment").AddComponent<EnvMan>();
        new GameObject("Main Camera").AddComponent<GameCamera>();

        GuiCanvas = NewCanvas("GUI", 0, true);
        GuiRoot = (RectTransform)GuiCanvas.transform;
        BuildHud();
        BuildEnemyHud();
        BuildMinimap();
        BuildMessageHud();
        BuildChat();
        BuildInventoryGui();
        BuildStore();
        BuildTextInput();
        BuildMenu();
        if (Console.instance == null) BuildConsole();
        BuildConnectPanel();
        BuildPlayer();
    }

    // ---- helpers (public for the inventory side) ---------------------------------------------------------

    /// <summary>A rect with anchor = pivot = the given point of its parent.</summary>
    public static RectTransform NewRect(string name, Transform parent, Vector2 anchor, Vector2 pos, Vector2 size)
    {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rt.SetParent(parent, false);
        rt.anchorMin = anchor;
        rt.anchorMax = anchor;
        rt.pivot = anchor;
        rt.anchoredPosition = pos;
        rt.sizeDelta = size;
        return rt;
    }

    /// <summary>A rect filling its parent.</summary>
    public static RectTransform NewStretch(string name, Transform parent)
    {
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rt.SetParent(parent, false);
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        return rt;
    }

    public static Image NewImage(string name, Transform parent, Vector2 anchor, Vector2 pos, Vector2 size, Color color)
    {
        Image image = NewRect(name, parent, anchor, pos, size).gameObject.AddComponent<Image>();
        image.color = color;
        return image;
    }

    public static TextMeshProUGUI NewText(string name, Transform parent, Vector2 anchor, Vector2 pos, Vector2 size, string text, float fontSize)
    {
        TextMeshProUGUI label = NewRect(name, parent, anchor, pos, size).gameObject.AddComponent<TextMeshProUGUI>();
        label.font = Font;
        label.fontSize = fontSize;
        label.text = text;
        label.color = Color.white;
        label.raycastTarget = false;
        return label;
    }

    private static Image Fill(string name, Transform parent, Color color)
    {
        Image image = NewStretch(name, parent).gameObject.AddComponent<Image>();
        image.color = color;
        return image;
    }

    /// <summary>A GuiBar at the left edge of its parent, as wide and high as the parent.</summary>
    private static GuiBar NewBar(string name, RectTransform parent, Color color)
    {
        Image image = NewImage(name, parent, new Vector2(0f, 0.5f), Vector2.zero, parent.sizeDelta, color);
        image.raycastTarget = false;
        GuiBar bar = image.gameObject.AddComponent<GuiBar>();
        bar.m_bar = image.rectTransform;
        return bar;
    }

    private static Button NewButton(string name, Transform parent, Vector2 anchor, Vector2 pos, Vector2 size, string label)
    {
        Image image = NewImage(name, parent, anchor, pos, size, new Color(0.35f, 0.25f, 0.15f, 1f));
        Button button = image.gameObject.AddComponent<Button>();
        button.targetGraphic = image;
        NewText("Text", image.transform, new Vector2(0.5f, 0.5f), Vector2.zero, size, label, 18f).alignment = TextAlignmentOptions.Center;
        return button;
    }

    private static TMP_InputField NewInputField(string name, Transform parent, Vector2 anchor, Vector2 pos, Vector2 size)
    {
        Image image = NewImage(name, parent, anchor, pos, size, Dark);
        TMP_InputField field = image.gameObject.AddComponent<TMP_InputField>();
        field.targetGraphic = image;
        field.textComponent = NewText("Text", image.transform, new Vector2(0f, 0.5f), new Vector2(6f, 0f), size - new Vector2(12f, 0f), "", 18f);
        return field;
    }

    /// <summary>A root screen-space canvas as the game sets up its own: scaled by a GuiScaler.</summary>
    private static Canvas NewCanvas(string name, int order, bool raycast)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler));
        Canvas canvas = go.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = order;
        go.GetComponent<CanvasScaler>().uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
        if (raycast) go.AddComponent<GraphicRaycaster>();
        go.AddComponent<GuiScaler>();
        return canvas;
    }

    /// <summary>A component on a new object filling its parent, kept inactive so its Awake waits for SetActive(true).</summary>
    private static T Inactive<T>(string name, Transform parent) where T : Component
    {
        RectTransform rt = NewStretch(name, parent);
        rt.gameObject.SetActive(false);
        return rt.gameObject.AddComponent<T>();
    }

    /// <summary>The bar's fade: a CanvasGroup that the animator's "Visible" drives.</summary>
    private static Animator Animated(GameObject go)
    {
        go.AddComponent<CanvasGroup>();
        Animator animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController(new AnimatorControllerParameter
        {
            name = "Visible", type = AnimatorControllerParameterType.Bool, defaultBool = true,
        });
        return animator;
    }

    // ---- the game's objects ------------------------------------------------------------------------------

    private static void BuildHud()
    {
        Vector2 bottomLeft = Vector2.zero, bottom = new Vector2(0.5f, 0f), bottomRight = new Vector2(1f, 0f);
        Vector2 top = new Vector2(0.5f, 1f), topRight = Vector2.one, centre = new Vector2(0.5f, 0.5f);
        Hud hud = Inactive<Hud>("hud", GuiRoot);
        RectTransform root = NewStretch("hudroot", hud.transform);
        hud.m_rootObject = root.gameObject;

        hud.m_healthPanel = NewRect("HealthPanel", root, bottomLeft, new Vector2(30f, 30f), new Vector2(140f, 140f));
        Fill("Bkg", hud.m_healthPanel, Dark);
        RectTransform healthBar = NewRect("HealthBar", hud.m_healthPanel, bottom, new Vector2(0f, 12f), new Vector2(120f, 14f));
        Fill("bkg", healthBar, Dark);
        hud.m_healthBar = NewBar("bar", healthBar, new Color(0.8f, 0.1f, 0.1f, 1f));
        hud.m_healthText = NewText("HealthText", hud.m_healthPanel, centre, new Vector2(0f, 10f), new Vector2(100f, 40f), "", 32f);
        hud.m_healthText.alignment = TextAlignmentOptions.Center;

        hud.m_gpRoot = NewRect("GuardianPower", root, bottomLeft, new Vector2(190f, 30f), new Vector2(90f, 90f));
        NewImage("Icon", hud.m_gpRoot, centre, Vector2.zero, new Vector2(80f, 80f), Color.white);
        hud.m_statusEffectListRoot = NewRect("StatusEffects", root, topRight, new Vector2(-260f, -30f), new Vector2(240f, 60f));
        NewImage("Rested", hud.m_statusEffectListRoot, topRight, Vector2.zero, new Vector2(50f, 50f), Color.white);
        hud.m_hoverName = NewText("HoverName", root, centre, new Vector2(0f, -40f), new Vector2(400f, 30f), "", 20f);
        hud.m_hoverName.alignment = TextAlignmentOptions.Center;

        // The stamina bar moves aside while the eitr bar shows next to it.
        hud.m_staminaBar2Root = Bar(root, "StaminaBar", new Vector2(0f, 120f), new Vector2(360f, 18f), new Color(1f, 0.8f, 0.1f, 1f), out hud.m_staminaBar2Fast);
        hud.m_staminaAnimator = Animated(hud.m_staminaBar2Root.gameObject);
        hud.m_eitrBarRoot = Bar(root, "EitrBar", new Vector2(200f, 120f), new Vector2(360f, 18f), new Color(0.5f, 0.3f, 1f, 1f), out hud.m_eitrBarFast);
        hud.m_eitrAnimator = Animated(hud.m_eitrBarRoot.gameObject);
        hud.m_eitrBarRoot.gameObject.SetActive(false);
        hud.m_adrenalineBarRoot = Bar(root, "AdrenalineBar", new Vector2(0f, 145f), new Vector2(360f, 12f), new Color(1f, 0.4f, 0.1f, 1f), out hud.m_adrenalineBarFast);
        hud.m_adrenalineAnimator = Animated(hud.m_adrenalineBarRoot.gameObject);
        RectTransform stagger = NewStretch("StaggerBar", root);
        hud.m_staggerAnimator = Animated(stagger.gameObject);
        Bar(stagger, "StaggerPanel", new Vector2(0f, 95f), new Vector2(300f, 10f), new Color(0.9f, 0.9f, 0.9f, 1f), out hud.m_staggerProgress);

        hud.m_actionBarRoot = NewRect("ActionBar", root, bottom, new Vector2(0f, 180f), new Vector2(300f, 26f)).gameObject;
        Fill("Bkg", hud.m_actionBarRoot.transform, Dark);
        NewText("Name", hud.m_actionBarRoot.transform, centre, Vector2.zero, new Vector2(300f, 26f), "Crafting", 18f).alignment = TextAlignmentOptions.Center;
        hud.m_actionBarRoot.SetActive(false);
        hud.m_eventBar = NewRect("EventBar", root, top, new Vector2(0f, -120f), new Vector2(420f, 60f)).gameObject;
        Fill("Bkg", hud.m_eventBar.transform, Dark);
        NewText("Text", hud.m_eventBar.transform, centre, Vector2.zero, new Vector2(400f, 40f), "Event", 24f).alignment = TextAlignmentOptions.Center;
        hud.m_eventBar.SetActive(false);

        hud.m_mountPanel = NewStretch("MountPanel", root).gameObject;
        RectTransform mount = NewRect("Panel", hud.m_mountPanel.transform, bottomLeft, new Vector2(30f, 190f), new Vector2(260f, 70f));
        Fill("Bkg", mount, Dark);
        hud.m_mountNameText = NewText("Name", mount, top, new Vector2(0f, -5f), new Vector2(240f, 26f), "", 20f);
        hud.m_mountPanel.SetActive(false);

        hud.m_shipHudRoot = NewRect("ShipHud", root, bottomRight, new Vector2(-30f, 30f), new Vector2(260f, 180f)).gameObject;
        hud.m_shipWindIndicatorRoot = NewRect("WindIndicator", hud.m_shipHudRoot.transform, top, Vector2.zero, new Vector2(100f, 100f));
        NewImage("Arrow", hud.m_shipWindIndicatorRoot, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(20f, 80f), Color.white);
        RectTransform sailPanel = NewRect("SailPanel", hud.m_shipHudRoot.transform, bottom, Vector2.zero, new Vector2(200f, 60f));
        Fill("Bkg", sailPanel, Dark);
        hud.m_fullSail = NewImage("FullSail", sailPanel, centre, Vector2.zero, new Vector2(50f, 50f), Color.white);
        hud.m_shipControlsRoot = NewRect("ShipControls", root, bottomLeft, Vector2.zero, new Vector2(200f, 60f)).gameObject;
        ((RectTransform)hud.m_shipControlsRoot.transform).pivot = new Vector2(0.5f, 0.5f);
        Fill("Image", hud.m_shipControlsRoot.transform, new Color(0f, 0f, 0f, 0.3f));
        NewImage("Rudder", hud.m_shipControlsRoot.transform, centre, new Vector2(-60f, 0f), new Vector2(40f, 40f), Color.white);
        NewText("Speed", hud.m_shipControlsRoot.transform, centre, new Vector2(30f, 0f), new Vector2(120f, 30f), "Slow", 20f);

        hud.m_buildHud = NewStretch("BuildHud", root).gameObject;
        RectTransform selection = NewRect("SelectionPanel", hud.m_buildHud.transform, top, new Vector2(0f, -20f), new Vector2(600f, 90f));
        Fill("Bkg", selection, Dark);
        hud.m_buildSelection = NewText("SelectedPiece", selection, centre, Vector2.zero, new Vector2(560f, 40f), "", 24f);
        hud.m_buildHud.SetActive(false);
        BuildPieceMenu menu = NewStretch("BuildMenu", root).gameObject.AddComponent<BuildPieceMenu>();
        RectTransform menuPanel = NewRect("Panel", menu.transform, centre, Vector2.zero, new Vector2(800f, 500f));
        Fill("Bkg", menuPanel, Panel);
        menu.m_pieceView = NewRect("PieceView", menuPanel, top, new Vector2(0f, -60f), new Vector2(760f, 420f));
        menu.m_searchField = NewInputField("Search", menuPanel, top, new Vector2(0f, -10f), new Vector2(400f, 40f));
        hud.m_buildUi = menu;
        menu.gameObject.SetActive(false);
        hud.m_saveIcon = NewImage("SaveIcon", root, bottomRight, new Vector2(-20f, 20f), new Vector2(40f, 40f), Color.white).gameObject;
        hud.m_saveIcon.SetActive(false);
        hud.m_badConnectionIcon = NewImage("BadConnectionIcon", root, bottomRight, new Vector2(-70f, 20f), new Vector2(40f, 40f), Color.red).gameObject;
        hud.m_badConnectionIcon.SetActive(false);
        hud.m_hoveredPieceAuthorWindow = NewRect("PieceAuthor", root, bottom, new Vector2(0f, 250f), new Vector2(300f, 40f)).gameObject;
        NewText("Author", hud.m_hoveredPieceAuthorWindow.transform, centre, Vector2.zero, new Vector2(300f, 40f), "", 18f);
        hud.m_hoveredPieceAuthorWindow.SetActive(false);
        hud.m_radialMenu = NewStretch("RadialMenu", root).gameObject;
        hud.m_radialMenu.SetActive(false);

        KeyHints hints = NewRect("KeyHints", root, bottomRight, new Vector2(-30f, 230f), new Vector2(300f, 140f)).gameObject.AddComponent<KeyHints>();
        hints.m_combatHints = Hints(hints.transform, "CombatHints", "Attack  Mouse0\nBlock  Mouse1\nInventory  Tab");
        hints.m_inventoryHints = Hints(hints.transform, "InventoryHints", "Use  Mouse1\nSplit  Shift+Mouse0\nClose  Tab");

        HotkeyBar hotkeys = HotkeyBar.Create(root);
        var hotkeyRect = (RectTransform)hotkeys.transform;
        hotkeyRect.anchorMin = hotkeyRect.anchorMax = hotkeyRect.pivot = new Vector2(0f, 1f);
        hotkeyRect.anchoredPosition = new Vector2(70f, -20f);

        hud.gameObject.SetActive(true);
    }

    private static RectTransform Bar(RectTransform parent, string name, Vector2 pos, Vector2 size, Color color, out GuiBar bar)
    {
        RectTransform rt = NewRect(name, parent, new Vector2(0.5f, 0f), pos, size);
        Fill("bkg", rt, Dark);
        bar = NewBar("bar", rt, color);
        return rt;
    }

    private static GameObject Hints(Transform parent, string name, string text)
    {
        RectTransform rt = NewStretch(name, parent);
        Fill("Bkg", rt, Dark);
        NewText("Text", rt, new Vector2(0f, 1f), new Vector2(10f, -10f), new Vector2(280f, 120f), text, 18f);
        return rt.gameObject;
    }

    private static void BuildEnemyHud()
    {
        EnemyHud enemies = Inactive<EnemyHud>("EnemyHud", GuiRoot);
        enemies.m_hudRoot = NewStretch("HudRoot", enemies.transform);
        enemies.m_baseHud = EnemyBarPrefab(enemies.m_hudRoot, "BaseHud", Vector2.zero, Vector2.zero, new Vector2(200f, 46f), new Vector2(160f, 12f), 18f);
        ((RectTransform)enemies.m_baseHud.transform).pivot = new Vector2(0.5f, 0f);
        enemies.m_baseHudBoss = EnemyBarPrefab(enemies.m_hudRoot, "BaseHudBoss", new Vector2(0.5f, 1f), new Vector2(0f, -80f), new Vector2(640f, 60f), new Vector2(600f, 20f), 26f);
        enemies.gameObject.SetActive(true);
    }

    private static GameObject EnemyBarPrefab(RectTransform parent, string name, Vector2 anchor, Vector2 pos, Vector2 size, Vector2 barSize, float fontSize)
    {
        RectTransform gui = NewRect(name, parent, anchor, pos, size);
        TextMeshProUGUI label = NewText("Name", gui, new Vector2(0.5f, 1f), Vector2.zero, new Vector2(size.x, fontSize + 6f), "", fontSize);
        label.alignment = TextAlignmentOptions.Center;
        RectTransform health = NewRect("Health", gui, new Vector2(0.5f, 0f), new Vector2(0f, 4f), barSize);
        Fill("bkg", health, Dark);
        Fill("darken", health, new Color(0f, 0f, 0f, 0.4f));
        NewBar("health_slow", health, new Color(1f, 0.9f, 0.6f, 1f));
        NewBar("health_fast", health, new Color(0.8f, 0.1f, 0.1f, 1f));
        return gui.gameObject;
    }

    private static void BuildMinimap()
    {
        Minimap map = Inactive<Minimap>("Minimap", GuiRoot);
        RectTransform small = NewRect("small", map.transform, Vector2.one, new Vector2(-20f, -20f), new Vector2(220f, 220f));
        Fill("Bkg", small, Dark);
        NewImage("map", small, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(200f, 200f), new Color(0.3f, 0.5f, 0.3f, 1f));
        map.m_smallRoot = small.gameObject;
        RectTransform large = NewStretch("large", map.transform);
        Fill("map", large, new Color(0.3f, 0.5f, 0.3f, 1f));
        map.m_largeRoot = large.gameObject;
        map.m_nameInput = NewInputField("PinName", large, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(300f, 40f));
        map.m_nameInput.gameObject.SetActive(false);
        map.gameObject.SetActive(true);
    }

    private static void BuildMessageHud()
    {
        MessageHud messages = Inactive<MessageHud>("MessageHud", GuiRoot);
        RectTransform topLeft = NewRect("TopLeftMessage", messages.transform, new Vector2(0f, 1f), new Vector2(30f, -190f), new Vector2(520f, 40f));
        messages.m_messageIcon = NewImage("Icon", topLeft, new Vector2(0f, 0.5f), Vector2.zero, new Vector2(36f, 36f), Color.white);
        messages.m_messageText = NewText("Text", topLeft, new Vector2(0f, 0.5f), new Vector2(44f, 0f), new Vector2(470f, 36f), "", 22f);
        RectTransform centre = NewRect("CenterMessage", messages.transform, new Vector2(0.5f, 0.5f), new Vector2(0f, 200f), new Vector2(900f, 60f));
        messages.m_messageCenterText = NewText("Text", centre, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(900f, 60f), "", 30f);
        messages.m_messageCenterText.alignment = TextAlignmentOptions.Center;
        messages.gameObject.SetActive(true);
    }

    private static void BuildChat()
    {
        Chat chat = Inactive<Chat>("Chat", GuiRoot);
        // The chat window has a canvas of its own, so hiding it does not rebuild the GUI canvas.
        RectTransform window = NewRect("ChatWindow", chat.transform, Vector2.zero, new Vector2(30f, 280f), new Vector2(500f, 280f));
        window.gameObject.AddComponent<Canvas>();
        window.gameObject.AddComponent<GraphicRaycaster>();
        chat.m_chatWindow = window;
        RectTransform panel = NewStretch("Panel", window);
        Fill("Bkg", panel, Dark);
        chat.m_output = NewText("Output", panel, new Vector2(0f, 1f), new Vector2(10f, -10f), new Vector2(480f, 220f), "", 18f);
        chat.m_input = NewInputField("Input", panel, new Vector2(0f, 0f), new Vector2(10f, 8f), new Vector2(480f, 34f));
        chat.gameObject.SetActive(true);
    }

    private static void BuildInventoryGui()
    {
        Vector2 topLeft = new Vector2(0f, 1f), centre = new Vector2(0.5f, 0.5f);
        InventoryGui gui = Inactive<InventoryGui>("InventoryGui", GuiRoot);
        RectTransform root = NewStretch("root", gui.transform);
        gui.m_inventoryRoot = root.gameObject;

        gui.m_player = NewRect("Player", root, topLeft, new Vector2(100f, -120f), new Vector2(600f, 420f));
        Fill("Bkg", gui.m_player, Panel).raycastTarget = true;
        gui.m_weight = NewText("Weight", gui.m_player, new Vector2(1f, 0f), new Vector2(-10f, 10f), new Vector2(120f, 24f), "", 18f);
        gui.m_closeButton = NewButton("Close", gui.m_player, Vector2.one, new Vector2(-6f, -6f), new Vector2(32f, 32f), "X");

        gui.m_info = NewRect("Info", root, topLeft, new Vector2(100f, -560f), new Vector2(280f, 200f));
        Fill("Bkg", gui.m_info, Panel);
        gui.m_skillsButton = NewButton("Skills", gui.m_info, new Vector2(0.5f, 0f), new Vector2(0f, 10f), new Vector2(200f, 40f), "Skills");

        gui.m_crafting = NewRect("Crafting", root, topLeft, new Vector2(1000f, -120f), new Vector2(600f, 500f));
        Fill("Bkg", gui.m_crafting, Panel);
        RectTransform recipes = NewRect("RecipeList", gui.m_crafting, topLeft, new Vector2(10f, -50f), new Vector2(280f, 430f));
        Fill("Bkg", recipes, Dark);
        recipes.gameObject.AddComponent<ScrollRect>().content = NewRect("Content", recipes, topLeft, Vector2.zero, new Vector2(280f, 800f));
        NewButton("CraftButton", gui.m_crafting, new Vector2(1f, 0f), new Vector2(-20f, 20f), new Vector2(200f, 50f), "Craft");

        gui.m_container = NewRect("Container", root, topLeft, new Vector2(400f, -560f), new Vector2(600f, 320f));
        Fill("Bkg", gui.m_container, Panel);
        gui.m_containerName = NewText("Name", gui.m_container, new Vector2(0.5f, 1f), new Vector2(0f, -6f), new Vector2(400f, 30f), "", 22f);
        gui.m_containerName.alignment = TextAlignmentOptions.Center;
        gui.m_takeAllButton = NewButton("TakeAll", gui.m_container, new Vector2(1f, 0f), new Vector2(-10f, 10f), new Vector2(140f, 40f), "Take all");
        gui.m_stackAllButton = NewButton("StackAll", gui.m_container, new Vector2(1f, 0f), new Vector2(-160f, 10f), new Vector2(140f, 40f), "Stack");
        gui.m_container.gameObject.SetActive(false);

        gui.m_splitDialog = Dialog<SplitDialog>(root, "SplitDialog", new Vector2(400f, 200f), out RectTransform split);
        gui.m_splitDialog.m_panel = split;
        gui.m_variantDialog = Dialog<VariantDialog>(root, "VariantDialog", new Vector2(500f, 400f), out RectTransform variants);
        gui.m_variantDialog.m_listRoot = NewStretch("ListRoot", variants);
        gui.m_skillsDialog = Dialog<SkillsDialog>(root, "SkillsDialog", new Vector2(500f, 600f), out RectTransform skills);
        gui.m_skillsDialog.m_listRoot = NewRect("ListRoot", skills, new Vector2(0.5f, 1f), new Vector2(0f, -50f), new Vector2(460f, 480f));
        gui.m_skillsDialog.m_closeButton = NewButton("Close", skills, new Vector2(0.5f, 0f), new Vector2(0f, 10f), new Vector2(160f, 40f), "Close");
        gui.m_textsDialog = Dialog<TextsDialog>(root, "TextsDialog", new Vector2(900f, 600f), out RectTransform texts);
        gui.m_textsDialog.m_listRoot = NewRect("ListRoot", texts, topLeft, new Vector2(10f, -10f), new Vector2(300f, 580f));
        gui.m_trophiesPanel = NewStretch("Trophies", root).gameObject;
        RectTransform trophies = NewRect("TrophiesFrame", gui.m_trophiesPanel.transform, centre, Vector2.zero, new Vector2(900f, 600f));
        Fill("Bkg", trophies, Panel);
        gui.m_trophieListRoot = NewRect("TrophyList", trophies, topLeft, new Vector2(10f, -10f), new Vector2(880f, 580f));
        gui.m_trophiesPanel.SetActive(false);
        gui.m_achievementsPanel = Dialog<AchievementsPanel>(root, "Achievements", new Vector2(700f, 600f), out RectTransform achievements);
        gui.m_achievementsPanel.m_scrollbar = NewRect("Scrollbar", achievements, Vector2.one, Vector2.zero, new Vector2(20f, 600f));

        gui.BuildGrids();
        gui.gameObject.SetActive(true);
    }

    /// <summary>A dialog filling the screen (its blocker) with its window in the middle; inactive.</summary>
    private static T Dialog<T>(Transform parent, string name, Vector2 size, out RectTransform window) where T : Component
    {
        RectTransform rt = NewStretch(name, parent);
        window = NewRect("Panel", rt, new Vector2(0.5f, 0.5f), Vector2.zero, size);
        Fill("Bkg", window, Panel);
        rt.gameObject.SetActive(false);
        return rt.gameObject.AddComponent<T>();
    }

    private static void BuildStore()
    {
        StoreGui store = Inactive<StoreGui>("Store", GuiRoot);
        RectTransform panel = NewRect("StorePanel", store.transform, new Vector2(0.5f, 0.5f), new Vector2(-300f, 0f), new Vector2(560f, 600f));
        Fill("Bkg", panel, Panel);
        NewText("Title", panel, new Vector2(0.5f, 1f), new Vector2(0f, -10f), new Vector2(400f, 40f), "Trader", 28f).alignment = TextAlignmentOptions.Center;
        RectTransform list = NewRect("ItemList", panel, new Vector2(0.5f, 1f), new Vector2(0f, -60f), new Vector2(520f, 460f));
        Fill("Bkg", list, Dark);
        list.gameObject.AddComponent<ScrollRect>().content = NewRect("Content", list, new Vector2(0f, 1f), Vector2.zero, new Vector2(520f, 900f));
        store.m_closeButton = NewButton("Close", panel, new Vector2(0.5f, 0f), new Vector2(0f, 16f), new Vector2(160f, 44f), "Close");
        store.m_rootPanel = panel.gameObject;
        store.gameObject.SetActive(true);
    }

    private static void BuildTextInput()
    {
        TextInput input = Inactive<TextInput>("TextInput", GuiRoot);
        RectTransform panel = NewRect("panel", input.transform, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(600f, 200f));
        Fill("Bkg", panel, Panel);
        input.m_topic = NewText("Topic", panel, new Vector2(0.5f, 1f), new Vector2(0f, -10f), new Vector2(560f, 40f), "", 24f);
        input.m_inputField = NewInputField("Input", panel, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(560f, 40f));
        input.m_panel = panel.gameObject;
        input.gameObject.SetActive(true);
    }

    private static void BuildMenu()
    {
        Menu menu = Inactive<Menu>("Menu", GuiRoot);
        RectTransform root = NewStretch("MenuRoot", menu.transform);
        Fill("Blocker", root, Dark);
        RectTransform panel = NewRect("Panel", root, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(400f, 500f));
        Fill("Bkg", panel, Panel);
        NewText("Title", panel, new Vector2(0.5f, 1f), new Vector2(0f, -20f), new Vector2(360f, 50f), "Menu", 36f).alignment = TextAlignmentOptions.Center;
        // The menu here has only this Continue button, which hides it; the game's menu also offers
        // settings, logging out and quitting.
        Button resume = NewButton("Continue", panel, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(260f, 50f), "Continue");
        resume.onClick.AddListener(menu.Hide);
        menu.m_root = root.gameObject;
        menu.gameObject.SetActive(true);
    }

    private static void BuildConsole()
    {
        // The console lasts from the first scene on, the start screen included.
        Canvas canvas = NewCanvas("Console", 100, true);
        Object.DontDestroyOnLoad(canvas);
        Console console = Inactive<Console>("Terminal", canvas.transform);
        RectTransform window = NewStretch("Window", console.transform);
        window.anchorMin = new Vector2(0f, 0.5f);
        Fill("Bkg", window, new Color(0f, 0f, 0f, 0.85f));
        console.m_output = NewText("Output", window, new Vector2(0f, 1f), new Vector2(10f, -10f), new Vector2(1900f, 500f), "", 16f);
        console.m_chatWindow = window.gameObject;
        console.gameObject.SetActive(true);
    }

    private static void BuildConnectPanel()
    {
        // A root canvas of its own, as the game has it; without a raycaster of its own.
        Canvas canvas = NewCanvas("ConnectPanel", 50, false);
        ConnectPanel panel = Inactive<ConnectPanel>("ConnectPanel", canvas.transform);
        panel.m_root = NewRect("Root", panel.transform, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(700f, 500f));
        Fill("Bkg", panel.m_root, Panel);
        panel.m_serverField = NewText("Server", panel.m_root, new Vector2(0f, 1f), new Vector2(20f, -20f), new Vector2(660f, 30f), "", 20f);
        panel.m_fps = NewText("FPS", panel.m_root, new Vector2(0f, 1f), new Vector2(20f, -60f), new Vector2(660f, 30f), "", 20f);
        panel.gameObject.SetActive(true);
    }
}
