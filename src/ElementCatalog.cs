/*
 * Finds the game's HUD pieces and dialog windows through fields of the game's UI components and
 * registers each one as a movable element in ElementRegistry, with one Register method per
 * component. Every registration goes through Add, which logs and skips a null root, a root without
 * a RectTransform parent, or a canvas not nested in another canvas; AddWindow also attaches a drag
 * handle. PanelBelow and PickMessageRoot choose which transform to move when a field points at a
 * container rather than at the panel itself. RegisterModHud scans first with final false, and its
 * final call scans again only if a mod object was missing, which sets ModScanPending.
 */
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PluginInfo = BepInEx.PluginInfo;
namespace DraggableUI
{
    /// <summary>
    /// Registers the game's HUD elements and windows.
    /// </summary>
    internal static class ElementCatalog
    {
        /// <summary>
        /// Registry key of the hotkey bar; Find(HotkeyBarKey) returns the element once RegisterHud
        /// has registered it.
        /// </summary>
        public const string HotkeyBarKey = "HotkeyBar";
        /// <summary>
        /// Object names searched for under the HUD: the quiver bar, and its child whose GameObject
        /// decides the quiver element's visibility.
        /// </summary>
        private const string QuiverBarName = "QuiverHotkeyBar";
        private const string QuiverSlotsName = "Slots";

        /// <summary>
        /// Each piece whose field is null reaches Add as a null root and is logged and skipped, so
        /// the other pieces still register. Several pieces go through PanelBelow, so the moved
        /// transform is the root's child that holds a known control, not the whole root.
        /// </summary>
        public static void RegisterHud(Hud hud)
        {
            Add("HealthPanel", "Health panel", ElementKind.Hud, hud.m_healthPanel);
            Add("StaminaBar", "Stamina bar", ElementKind.Hud, hud.m_staminaBar2Root);
            Add("EitrBar", "Eitr bar", ElementKind.Hud, hud.m_eitrBarRoot);
            Add("AdrenalineBar", "Adrenaline bar", ElementKind.Hud, hud.m_adrenalineBarRoot);
            // Moves the child of the animator's transform that contains the progress bar; when the
            // progress bar is not below it, the animator's own rect is used.
            Add("StaggerBar", "Stagger bar", ElementKind.Hud,
                PanelBelow(AsRect(hud.m_staggerAnimator), AsTransform(hud.m_staggerProgress)));
            Add("GuardianPower", "Guardian power", ElementKind.Hud, hud.m_gpRoot);
            Add("StatusEffects", "Status effects", ElementKind.Hud, hud.m_statusEffectListRoot);
            Add("ActionBar", "Action bar", ElementKind.Hud, AsRect(hud.m_actionBarRoot));
            Add("EventBar", "Event bar", ElementKind.Hud, AsRect(hud.m_eventBar));
            Add("MountPanel", "Mount panel", ElementKind.Hud,
                PanelBelow(AsRect(hud.m_mountPanel), AsTransform(hud.m_mountNameText)));
            Add("ShipWindIndicator", "Ship wind indicator", ElementKind.Hud, hud.m_shipWindIndicatorRoot);

            UiElement ship = Add("ShipControls", "Ship controls", ElementKind.Hud, AsRect(hud.m_shipControlsRoot));
            if (ship != null)
            {
                // Only the direct children named "Image" are ignored.
                RectTransform controlsRoot = ship.Root;
                // controlsRoot is captured once, so a deeper object named Image fails the parent
                // check and stays included.
                ship.IgnoreGraphicFunc = t => t.parent == controlsRoot && t.name == "Image";
            }

            RectTransform shipHudRoot = AsRect(hud.m_shipHudRoot);
            // A null sail field or a sail icon outside the ship HUD makes PanelBelow return the
            // ship HUD root itself. The comparison detects that fallback, so the whole ship HUD is
            // never registered as the sail indicator.
            RectTransform sailPanel = PanelBelow(shipHudRoot, hud.m_fullSail != null ? hud.m_fullSail.transform : null);
            if (sailPanel != null && sailPanel != shipHudRoot)
                Add("ShipSailIndicator", "Ship sail indicator", ElementKind.Hud, sailPanel);
            else if (shipHudRoot != null)
                Plugin.Log.LogWarning("ShipSailIndicator: the sail icon is not inside a panel below the ship HUD in this game version; the element is skipped");

            Add("BuildHud", "Build HUD", ElementKind.Hud,
                PanelBelow(AsRect(hud.m_buildHud), AsTransform(hud.m_buildSelection)));
            Add("SaveIcon", "Save icon", ElementKind.Hud, AsRect(hud.m_saveIcon));
            Add("BadConnectionIcon", "Bad connection icon", ElementKind.Hud, AsRect(hud.m_badConnectionIcon));
            Add("PieceAuthor", "Piece author", ElementKind.Hud, AsRect(hud.m_hoveredPieceAuthorWindow));

            Add(HotkeyBarKey, "Hotkey bar", ElementKind.Hud, FindHotkeyBar(hud));

            RectTransform pieceView = hud.m_buildUi != null ? hud.m_buildUi.m_pieceView : null;
            // With m_buildUi null, both the container and pieceView are null, PanelBelow returns
            // null and Add skips the window.
            AddWindow("BuildMenu", "Build menu", PanelBelow(AsRect(hud.m_buildUi), pieceView));
        }

        public static void RegisterInventory(InventoryGui gui)
        {
            // A null dialog gives PanelBelow a null container, so Add skips it; a dialog with a
            // null content field falls back to the dialog root.
            AddWindow("InventoryPanel", "Inventory", gui.m_player);
            AddWindow("CraftingPanel", "Crafting", gui.m_crafting);
            AddWindow("InfoPanel", "Character info", gui.m_info);
            AddWindow("ContainerPanel", "Container", gui.m_container);
            RectTransform splitContent = gui.m_splitDialog != null ? gui.m_splitDialog.m_panel : null;
            AddWindow("SplitDialog", "Split stack", PanelBelow(AsRect(gui.m_splitDialog), splitContent));
            Transform variantContent = gui.m_variantDialog != null ? gui.m_variantDialog.m_listRoot : null;
            AddWindow("VariantDialog", "Variant picker", PanelBelow(AsRect(gui.m_variantDialog), variantContent));
            RectTransform skillsContent = gui.m_skillsDialog != null ? gui.m_skillsDialog.m_listRoot : null;
            AddWindow("SkillsWindow", "Skills", PanelBelow(AsRect(gui.m_skillsDialog), skillsContent));
            RectTransform textsContent = gui.m_textsDialog != null ? gui.m_textsDialog.m_listRoot : null;
            AddWindow("Compendium", "Compendium", PanelBelow(AsRect(gui.m_textsDialog), textsContent));
            AddWindow("Trophies", "Trophies", PanelBelow(AsRect(gui.m_trophiesPanel), gui.m_trophieListRoot));
            // The scrollbar serves only as a marker: the moved panel is the root's child that
            // contains it.
            Transform achievementsContent = gui.m_achievementsPanel != null ? AsTransform(gui.m_achievementsPanel.m_scrollbar) : null;
            AddWindow("Achievements", "Achievements", PanelBelow(AsRect(gui.m_achievementsPanel), achievementsContent));
        }

        public static void RegisterTrader(StoreGui store)
            => AddWindow("Trader", "Trader", AsRect(store.m_rootPanel));

        public static void RegisterMinimap(Minimap minimap)
            => Add("Minimap", "Minimap", ElementKind.Hud, AsRect(minimap.m_smallRoot));

        public static void RegisterMessages(MessageHud messageHud)
        {
            TMP_Text topLeft = messageHud.m_messageText;
            TMP_Text center = messageHud.m_messageCenterText;
            // Each message root is chosen as the highest ancestor that does not also hold the
            // other text, so neither message is registered unless both texts exist.
            if (topLeft == null || center == null) return;

            // If both texts sit under a shared panel P, the walk from the top-left text stops at
            // P's child that holds it, because P also contains the center text.
            UiElement topLeftElement = Add("MessageTopLeft", "Top-left message", ElementKind.Hud, PickMessageRoot(topLeft, center, messageHud.transform));
            if (topLeftElement != null)
            {
                // Counted as hidden while the text renderer's alpha is below 0.05, for example
                // while faded out; a destroyed text also counts as hidden.
                topLeftElement.IsHiddenFunc = () => topLeft == null ? true : topLeft.canvasRenderer.GetAlpha() < 0.05f;
                topLeftElement.PreviewAction = () =>
                {
                    // The null check covers a MessageHud destroyed after registration, because
                    // Unity's overloaded == treats destroyed objects as null.
                    if (messageHud != null) messageHud.ShowMessage(MessageHud.MessageType.TopLeft, EditMode.PreviewText, 0, null, true, false);
                };
                // An icon outside the chosen root does not move with the element; that case is
                // only logged.
                if (messageHud.m_messageIcon != null && !messageHud.m_messageIcon.transform.IsChildOf(topLeftElement.Root))
                    Plugin.Log.LogDebug("MessageTopLeft: the message icon is outside the chosen root and stays where it is");
            }

            UiElement centerElement = Add("MessageCenter", "Center message", ElementKind.Hud, PickMessageRoot(center, topLeft, messageHud.transform));
            if (centerElement != null)
            {
                centerElement.IsHiddenFunc = () => center == null ? true : center.canvasRenderer.GetAlpha() < 0.05f;
                centerElement.PreviewAction = () =>
                {
                    if (messageHud != null) messageHud.ShowMessage(MessageHud.MessageType.Center, EditMode.PreviewText, 0, null, true, false);
                };
            }
        }

        public static void RegisterChat(Chat chat)
        {
            RectTransform chatWindow = chat.m_chatWindow;
            // A chat window with its own Canvas is replaced by its child that holds the output
            // text, because Add rejects a canvas not nested in another canvas; a window without a
            // Canvas is used as it is.
            RectTransform content = chatWindow != null && chatWindow.GetComponent<Canvas>() != null ? PanelBelow(chatWindow, AsTransform(chat.m_output)) : chatWindow;
            UiElement element = Add("Chat", "Chat", ElementKind.Hud, content);
            if (element != null)
            {
                // Hidden follows the chat window's activeInHierarchy, even when the registered
                // root is a child of it.
                element.IsHiddenFunc = () => chatWindow == null || !chatWindow.gameObject.activeInHierarchy;
                element.PreviewAction = () => { if (chat != null) chat.m_hideTimer = 0f; };
                // Primed right after registration so that an inactive chat canvas has been laid
                // out once.
                PrimeCanvas(element.Canvas);
            }
        }

        public static void RegisterConnectPanel(ConnectPanel panel)
        {
            UiElement element = AddWindow("ConnectPanel", "Connection panel (F2)", AsRect(panel.m_root));
            if (element == null || element.Canvas == null) return;

            // The raycaster added below stays on the canvas after this call.
            element.ClipToRoot = true;
            if (element.Canvas.GetComponent<GraphicRaycaster>() == null)
            {
                element.Canvas.gameObject.AddComponent<GraphicRaycaster>();
                Plugin.Log.LogDebug($"ConnectPanel: canvas {element.Canvas.name} had no GraphicRaycaster; one was added so the panel takes the pointer");
            }
            else Plugin.Log.LogDebug($"ConnectPanel: canvas {element.Canvas.name} has a GraphicRaycaster");
        }

        public static void RegisterKeyHints(KeyHints keyHints)
        {
            UiElement element = Add("KeyHints", "Key hints", ElementKind.Hud, keyHints.transform as RectTransform);
            if (element != null) element.KeepLastBounds = true;
        }

        /// <summary>Briefly switches on an inactive canvas so Unity lays it out, then switches it off again.</summary>
        public static void PrimeCanvas(Canvas canvas)
        {
            // Acts only on a canvas whose own GameObject is switched off; an active one is left
            // untouched.
            if (canvas == null || canvas.gameObject.activeSelf) return;

            GameObject go = canvas.gameObject;
            RectTransform rt = canvas.transform as RectTransform;
            Vector2 before = rt.rect.size;
            float factor = canvas.scaleFactor;
            try
            {
                CanvasScaler scaler = canvas.GetComponent<CanvasScaler>();
                GuiScaler guiScaler = canvas.GetComponent<GuiScaler>();
                // When both scalers are present, the CanvasScaler gets GuiScaler's factor before
                // activation, and that value feeds the size check below; otherwise the canvas's
                // current scaleFactor is used.
                if (scaler != null && guiScaler != null) { scaler.scaleFactor = guiScaler.GetScreenSizeFactor(); factor = scaler.scaleFactor; }

                // The finally block switches the GameObject off again on every path, including
                // after a thrown exception.
                go.SetActive(true);
                // An inactive ancestor keeps the canvas inactive in the hierarchy, so no layout
                // can run; the method returns here and writes no size log.
                if (!go.activeInHierarchy) { go.SetActive(false); return; }
                Canvas.ForceUpdateCanvases();
            }
            catch (System.Exception exception) { Plugin.Log.LogWarning($"{go.name}: priming the canvas failed: {exception.Message}"); }
            finally { go.SetActive(false); }

            // Sized means the rect times the factor is within 2 pixels of the screen on both axes;
            // for example, a 960x540 rect at factor 2 on a 1920x1080 screen passes.
            bool sized = Mathf.Abs(rt.rect.width * factor - Screen.width) < 2f && Mathf.Abs(rt.rect.height * factor - Screen.height) < 2f;
            string line = $"{go.name}: canvas primed, rect {before} -> {rt.rect.size}, scale factor {factor:0.###}";
            if (sized) Plugin.Log.LogDebug(line);
            else Plugin.Log.LogWarning($"{line}; Unity did not size it, so its Stand-in may be off until it has been shown once");
        }

        public static void PrimeInactiveCanvases()
        {
            // A canvas shared by several elements is primed once per element, because PrimeCanvas
            // leaves it inactive again each time.
            foreach (UiElement element in ElementRegistry.All)
            {
                if (element.IsAlive && element.Canvas != null && !element.Canvas.gameObject.activeSelf)
                    PrimeCanvas(element.Canvas);
            }
        }

        internal static UiElement Add(string key, string label, ElementKind kind, RectTransform root)
        {
            // The three checks run in order, and each one logs a warning and returns null, so
            // callers configure the element only when it is non-null. Register replaces any
            // earlier element with the same key.
            if (root == null) { Plugin.Log.LogWarning($"{key}: root not found in this game version; the element is skipped"); return null; }
            // The as cast yields null both for a missing parent and for a plain Transform parent.
            if (root.parent as RectTransform == null) { Plugin.Log.LogWarning($"{key}: root has no RectTransform parent; the element is skipped"); return null; }
            // A canvas nested inside another canvas passes this check and can be registered.
            if (IsOwnRootCanvas(root)) { Plugin.Log.LogWarning($"{key}: {root.name} is a canvas of its own, whose transform Unity controls; the element is skipped"); return null; }

            var element = new UiElement(key, label, kind, root);
            ElementRegistry.Register(element);
            return element;
        }

        /// <summary>Registers a dialog window and attaches its drag handle.</summary>
        internal static UiElement AddWindow(string key, string label, RectTransform root)
        {
            UiElement element = Add(key, label, ElementKind.Window, root);
            // The drag handle is attached only after Add has accepted and registered the element.
            if (element != null) WindowDragHandle.Attach(element);
            return element;
        }

        /// <summary>Set when another mod's object was not built yet, so the final scan looks again.</summary>
        public static bool ModScanPending { get; private set; }

        public static void RegisterModHud(Hud hud, bool final)
        {
            // The non-final call always scans and clears the flag; the final call scans only while
            // an earlier scan has left ModScanPending set.
            if (hud == null || (final && !ModScanPending)) return;
            ModScanPending = false;
            try
            {
                RegisterBetterArcheryQuiver(hud, final);
            }
            catch (System.Exception exception)
            {
                // Any exception from another mod's objects is logged here and not rethrown, so HUD
                // setup goes on.
                Plugin.Log.LogError($"Registering another mod's element failed: {exception}");
            }
        }

        private static void RegisterBetterArcheryQuiver(Hud hud, bool final)
        {
            PluginInfo info;
            if (!OtherMods.BetterArcheryQuiverOn || !OtherMods.TryGet(OtherMods.BetterArcheryGuid, out info)) return;

            // Once the quiver element exists, later scans return here and do not register it
            // again.
            if (ElementRegistry.Find("BetterArcheryQuiverHud") != null) return;

            Transform bar = OtherMods.FindDescendant(hud.transform, QuiverBarName);
            if (bar == null)
            {
                // A non-final scan only marks the scan as pending. A final scan logs at debug
                // level when the mod's quiver HUD is switched off, and warns otherwise.
                ReportMissing("BetterArchery", info, "quiver bar", QuiverBarName, final,
                    !OtherMods.BetterArcheryQuiverHudOn);
                return;
            }

            Transform hudRoot = hud.m_rootObject != null ? hud.m_rootObject.transform : null;
            // When the bar lies under an already registered element's root, the move and
            // registration run through that element's WithDefaultApplied.
            UiElement existing = ElementRegistry.FindContaining(bar);
            UiElement own = null;
            System.Action create = () =>
            {
                // The bar is reparented directly under the HUD root unless it is already there.
                if (hudRoot != null && bar.parent != hudRoot)
                    MoveToHudRoot(bar as RectTransform, hudRoot);
                own = Add("BetterArcheryQuiverHud", "Quiver bar (BetterArchery)", ElementKind.Hud, bar as RectTransform);
            };
            if (existing != null) existing.WithDefaultApplied(create);
            else create();
            // own stays null when Add rejected the bar.
            if (own == null) return;

            RectTransform root = own.Root;
            // The Slots child is looked up by name on every call; the result is null when the root
            // is destroyed or has no such child.
            own.VisibilityObjectFunc = () =>
            {
                if (root == null) return null;
                Transform slots = root.Find(QuiverSlotsName);
                return slots != null ? slots.gameObject : null;
            };

            Plugin.Log.LogInfo($"BetterArchery {info.Metadata.Version}: quiver bar recognised (BetterArcheryQuiverHud)");
        }

        /// <summary>Moves the bar to the HUD root, keeping its screen position and anchoring it where its former top-level container was anchored.</summary>
        private static void MoveToHudRoot(RectTransform bar, Transform hudRoot)
        {
            // Does nothing for a null bar or a bar without a parent.
            if (bar == null || bar.parent == null) return;

            // The bar's top-level container under the HUD root.
            Transform ownContainer = bar.parent;
            while (ownContainer != null && ownContainer.parent != hudRoot) ownContainer = ownContainer.parent;
            // The loop above climbs to the ancestor whose parent is the HUD root; if the bar is
            // not under the HUD root, it ends at null and the anchor falls back to (0,0).
            RectTransform containerRect = ownContainer as RectTransform;
            // Only a container with point anchors (min equal to max) passes its anchor on, and a
            // stretched one gives (0,0). For example, a container anchored at (1,0) leaves the bar
            // anchored at the bottom-right.
            Vector2 anchor = containerRect != null && containerRect.anchorMin == containerRect.anchorMax
                ? containerRect.anchorMin : Vector2.zero;

            string parentName = bar.parent.name;
            Vector3 worldPosition = bar.position;
            // SetParent keeps the world position, but changing the anchors keeps anchoredPosition
            // and so shifts the rect; reassigning position afterwards restores its place on
            // screen.
            bar.SetParent(hudRoot, true);
            bar.anchorMin = anchor;
            bar.anchorMax = anchor;
            bar.position = worldPosition;
            // As the last sibling, the bar draws above the HUD root's other children.
            bar.SetAsLastSibling();
            Plugin.Log.LogInfo($"BetterArchery: quiver bar moved out of {parentName} to the HUD root and anchored at {anchor}, so it is a piece of its own");
        }

        private static void ReportMissing(string mod, PluginInfo info, string what, string objectName, bool final, bool switchedOff)
        {
            // Setting ModScanPending is what lets RegisterModHud's final call scan again.
            if (!final) { ModScanPending = true; Plugin.Log.LogDebug($"{mod}: {what} ({objectName}) not built yet; looking again in two frames"); return; }
            if (switchedOff) { Plugin.Log.LogDebug($"{mod}: its {what} is switched off in its config; nothing to place"); return; }
            Plugin.Log.LogWarning($"{mod} {info.Metadata.Version} is loaded but its {what} ({objectName}) was not found; the mod may have changed, that piece is skipped");
        }

        /// <summary>
        /// All three helpers accept null; AsRect also returns null for a transform that is not a
        /// RectTransform.
        /// </summary>
        private static RectTransform AsRect(Component component) => component != null ? component.transform as RectTransform : null;
        private static RectTransform AsRect(GameObject gameObject) => gameObject != null ? gameObject.transform as RectTransform : null;
        private static Transform AsTransform(Component component) => component != null ? component.transform : null;

        /// <summary>The direct child of the container that holds the content; the container itself where there is none.</summary>
        private static RectTransform PanelBelow(RectTransform container, Transform content)
        {
            if (container == null) return null;

            // Walks up from content to the ancestor whose parent is the container; for container C
            // and content C/A/B/text, the result is A. A null content, content outside the
            // container, or a non-Rect child falls back to the container.
            Transform walker = content;
            while (walker != null && walker.parent != container) walker = walker.parent;
            RectTransform panel = walker as RectTransform;
            if (panel == null) { Plugin.Log.LogDebug($"{container.name}: no panel found below it through {(content != null ? content.name : "(null)")}; using the root itself"); return container; }
            return panel;
        }

        /// <summary>True for a canvas that is not nested inside another canvas.</summary>
        private static bool IsOwnRootCanvas(RectTransform rt)
        {
            // A transform without a Canvas never counts. One with a Canvas counts when no
            // ancestor, starting at its parent and including inactive objects, carries a Canvas.
            if (rt.GetComponent<Canvas>() == null) return false;
            return rt.parent == null || rt.parent.GetComponentInParent<Canvas>(true) == null;
        }

        private static RectTransform FindHotkeyBar(Hud hud)
            => AsRect(FindHotkeyBarComponent(hud));

        internal static HotkeyBar FindHotkeyBarComponent(Hud hud)
        {
            // Includes inactive bars, prefers the one named HotKeyBar, otherwise takes the first
            // found, and returns null when there is none.
            HotkeyBar[] bars = hud.GetComponentsInChildren<HotkeyBar>(true);
            HotkeyBar bar = null;
            foreach (HotkeyBar candidate in bars) if (candidate.name == "HotKeyBar") { bar = candidate; break; }
            if (bar == null && bars.Length > 0) bar = bars[0];
            return bar;
        }

        /// <summary>The highest ancestor of the text that does not also hold the other text, stopping below a canvas or the stop transform.</summary>
        private static RectTransform PickMessageRoot(TMP_Text text, TMP_Text other, Transform stop)
        {
            // The walk stops before a parent that is the stop transform, carries a Canvas, or
            // contains the other text, so the result is never the stop transform or a parent
            // canvas.
            Transform walker = text.transform;
            while (walker.parent != null && walker.parent != stop
                   && walker.parent.GetComponent<Canvas>() == null
                   && !other.transform.IsChildOf(walker.parent))
                walker = walker.parent;
            return walker as RectTransform;
        }
    }
}
