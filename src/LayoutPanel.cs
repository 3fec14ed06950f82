using System.Collections.Generic;
using System;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DraggableUI
{
    /// <summary>
    /// The layout controls under the edit mode banner: the active layout, switching
    /// it, creating one, renaming the active one, deleting it. Drawn with uGUI.
    /// </summary>
    internal static class LayoutPanel
    {
        /// <summary>Which of the parts below the bar is showing, one at a time.</summary>
        private enum Part { None, List, Name, Delete }

        /// <summary>What the text field does with its final contents.</summary>
        private enum NameAction { Create, Clone, Rename }

        // Lays the panel out, in pixels at the canvas scale. ListRowGap is the space
        // between two list entries.
        private const float RowHeight = 28f, LineHeight = 20f, Gap = 6f, Padding = 6f, ListRowGap = 2f;
        /// <summary>
        /// NameButtonWidth plus four ButtonWidth, the title and the gaps come to
        /// 6+58+6+220+4×(6+72)+6 = 608, which is PanelWidth.
        /// </summary>
        private const float TitleWidth = 58f, NameButtonWidth = 220f, ButtonWidth = 72f, CountWidth = 130f, FontSize = 14f;
        /// <summary>
        /// BarHeight is 28 + 2×6 = 40.
        /// </summary>
        private const float PanelWidth = 608f, BarHeight = RowHeight + 2f * Padding;

        // Draws over the rest of the edit mode canvas.
        private const int SortingOrder = 32001;

        private static readonly Color PanelColor = new Color(0f, 0f, 0f, 0.8f);
        private static readonly Color ButtonColor = new Color(0.3f, 0.3f, 0.3f, 0.95f);
        private static readonly Color ActiveItemColor = new Color(0.25f, 0.6f, 1f, 0.6f);
        private static readonly Color InputColor = new Color(0.08f, 0.08f, 0.08f, 0.95f);
        private static readonly Color ErrorColor = new Color(1f, 0.5f, 0.4f, 1f);
        private static readonly Color DimTextColor = new Color(1f, 1f, 1f, 0.55f);

        private static GameObject rootGo;
        private static TextMeshProUGUI activeLabel;
        private static Button deleteButton;
        private static RectTransform listRoot;
        private static RectTransform nameBox;
        private static TextMeshProUGUI namePrompt;
        private static TMP_InputField nameInput;
        private static TextMeshProUGUI nameError;
        private static RectTransform deleteBox;
        private static TextMeshProUGUI deleteQuestion;
        private static Part open = Part.None;
        private static NameAction nameAction;
        private static bool confirmRequested;
        private static bool cancelRequested;

        // Entries of the switch list, kept so the list can be rebuilt without stale rows.
        private static readonly List<GameObject> listItems = new List<GameObject>();

        // The layout store's ChangeCount the panel was last drawn for, -1 before the
        // first drawing.
        private static int shownChangeCount = -1;

        /// <summary>True while the name field of the panel is open.</summary>
        public static bool IsTyping => rootGo != null && open == Part.Name;

        /// <summary>
        /// Creates the controls below the banner.
        /// </summary>
        /// <param name="belowBanner">True when the banner is showing.</param>
        public static void Create(RectTransform canvas, bool belowBanner)
        {
            // Calling Create again replaces the panel rather than adding a second one.
            Destroy();

            if (canvas == null) { return; }

            rootGo = new GameObject("LayoutPanel", typeof(RectTransform), typeof(Image));
            rootGo.transform.SetParent(canvas, false);
            var root = (RectTransform)rootGo.transform;
            root.anchorMin = new Vector2(0.5f, 1f);
            root.anchorMax = new Vector2(0.5f, 1f);
            root.pivot = new Vector2(0.5f, 1f);
            // Under the banner when it shows.
            root.anchoredPosition = new Vector2(0f, belowBanner ? -44f : -8f);
            root.sizeDelta = new Vector2(PanelWidth, BarHeight);
            rootGo.GetComponent<Image>().color = PanelColor;

            // A nested canvas with its own sorting order, plus a raycaster so its buttons still
            // take clicks.
            var sorting = rootGo.AddComponent<Canvas>();
            sorting.overrideSorting = true;
            sorting.sortingOrder = SortingOrder;
            rootGo.AddComponent<GraphicRaycaster>();

            var title = CreateLabel(root, "Title", Padding, Padding, TitleWidth, RowHeight,
                alignment: TextAlignmentOptions.MidlineLeft);
            title.text = "Layout";

            // One row: title at the left, then the buttons.
            float x = Padding + TitleWidth + Gap;
            activeLabel = LabelOf(CreateButton(root, "Active", "", x, Padding, NameButtonWidth,
                () => Toggle(Part.List)));
            x += NameButtonWidth + Gap;
            CreateButton(root, "New", "New", x, Padding, ButtonWidth,
                () => OpenName(NameAction.Create));
            x += ButtonWidth + Gap;
            CreateButton(root, "Clone", "Clone", x, Padding, ButtonWidth,
                () => OpenName(NameAction.Clone));
            x += ButtonWidth + Gap;
            CreateButton(root, "Rename", "Rename", x, Padding, ButtonWidth,
                () => OpenName(NameAction.Rename));
            x += ButtonWidth + Gap;
            deleteButton = CreateButton(root, "Delete", "Delete", x, Padding, ButtonWidth,
                () => Toggle(Part.Delete));

            // The parts below the bar, one of them under it at a time.
            float partY = BarHeight + 4f;
            listRoot = CreateRect(root, "List", 0f, partY, PanelWidth, height: 0f, color: PanelColor);

            // Prompt line, input row and error line with their gaps: 6+20+6+28+6+20+6 = 92.
            float boxHeight = Padding + LineHeight + Gap + RowHeight + Gap + LineHeight + Gap;
            nameBox = CreateRect(root, "NameBox", 0f, partY, PanelWidth, boxHeight, color: PanelColor);
            namePrompt = CreateLabel(nameBox, "Prompt", Padding, Padding, PanelWidth - 2f * Padding, LineHeight);

            // Three pieces side by side, the field takes the width the others leave.
            float inputY = Padding + LineHeight + Gap;
            // 6+440+6+72+6+72+6 = 608, which fills the panel width exactly.
            const float inputWidth = 440f;
            nameInput = CreateInput(nameBox, Padding, inputY, inputWidth);
            float buttonX = Padding + inputWidth + Gap;
            CreateButton(nameBox, "Ok", "OK", buttonX, inputY, ButtonWidth, () => confirmRequested = true);
            CreateButton(nameBox, "Cancel", "Cancel", buttonX + ButtonWidth + Gap, inputY, ButtonWidth,
                () => cancelRequested = true);
            nameError = CreateLabel(nameBox, "Error", Padding, inputY + RowHeight + Gap, PanelWidth - 2f * Padding, LineHeight);
            nameError.color = ErrorColor;

            float question = Padding + LineHeight + Gap;
            deleteBox = CreateRect(root, "DeleteQuestion", 0f, partY, PanelWidth, question + RowHeight + Gap, color: PanelColor);
            deleteQuestion = CreateLabel(deleteBox, "Question", Padding, Padding, PanelWidth - 2f * Padding, LineHeight);
            float confirmX = buttonX;  // lined up with the name field's OK button
            CreateButton(deleteBox, "Confirm", "Delete", confirmX, question, ButtonWidth, ConfirmDelete);
            CreateButton(deleteBox, "Cancel", "Cancel", confirmX + ButtonWidth + Gap, question, ButtonWidth,
                () => ShowPart(Part.None));

            ShowPart(Part.None);
            Refresh();
        }

        /// <summary>
        /// Removes the panel.
        /// </summary>
        public static void Destroy()
        {
            if (rootGo != null) { UnityEngine.Object.Destroy(rootGo); }

            rootGo = null;
            activeLabel = null;
            deleteButton = null;
            listRoot = null;
            listItems.Clear();
            nameBox = null;
            namePrompt = null;
            nameInput = null;
            nameError = null;
            deleteBox = null;
            deleteQuestion = null;
            open = Part.None;
            // -1 forces a redraw on the next drawing, whatever the store's ChangeCount is.
            shownChangeCount = -1;
            confirmRequested = false;
            cancelRequested = false;
        }

        /// <summary>
        /// Carries out the name field's confirm and cancel requests, and redraws the panel
        /// when the layouts changed.
        /// </summary>
        public static void LateTick()
        {
            // With no panel built, Refresh would reach fields that are null.
            if (rootGo == null) { return; }

            if (open == Part.Name)
            {
                // Escape is read here because the field keeps no original text on escape.
                if (UnityInput.Current.GetKeyDown(KeyCode.Escape)) { cancelRequested = true; }

                // Cancel wins when both were requested in the same frame.
                if (cancelRequested) { ShowPart(Part.None); }
                else if (confirmRequested)
                {
                    // Cleared before ConfirmName, so a failed confirm does not repeat each frame.
                    confirmRequested = false;
                    ConfirmName();
                }
            }

            // Picks up changes made from anywhere, including the console, while the panel is open.
            if (shownChangeCount != LayoutStore.ChangeCount) { Refresh(); }
        }

        /// <summary>
        /// Closes the open part, if any. True when one was open.
        /// </summary>
        public static bool CloseOpenPart()
        {
            if (rootGo == null || open == Part.None) { return false; }

            ShowPart(Part.None);
            return true;
        }

        // Redraws the name of the active layout in the bar, whether deleting is possible,
        // and an open list or delete question, so a created, cloned, renamed or deleted
        // layout shows up without closing it.
        private static void Refresh()
        {
            shownChangeCount = LayoutStore.ChangeCount;
            activeLabel.text = LayoutStore.ActiveName;
            // The last layout cannot be deleted from the panel, because the button is off while
            // only one exists.
            deleteButton.interactable = LayoutStore.Names().Count > 1;

            // Only the list and delete question depend on store contents; the name field is left
            // alone so typed text survives.
            if (open == Part.List || open == Part.Delete) { ShowPart(open); }
        }

        private static void Toggle(Part part) => ShowPart(open == part ? Part.None : part);

        private static void ShowPart(Part part)
        {
            open = part;
            // Every change of part drops pending requests, so one left from an earlier part never
            // acts on the new one.
            confirmRequested = false;
            cancelRequested = false;

            listRoot.gameObject.SetActive(part == Part.List);
            nameBox.gameObject.SetActive(part == Part.Name);
            deleteBox.gameObject.SetActive(part == Part.Delete);

            if (part == Part.List) { RebuildList(); }
            else if (part == Part.Delete) { deleteQuestion.text = $"Delete layout \"{LayoutStore.ActiveName}\"? Its placements cannot be brought back."; }
        }

        private static void OpenName(NameAction action)
        {
            // ShowPart comes first because it clears the requests; nameAction is set after it.
            ShowPart(Part.Name);
            nameAction = action;

            if (action == NameAction.Create)
            {
                namePrompt.text = "Name for the new layout (every piece starts where the game puts it):";
                nameInput.text = "";
            }
            else if (action == NameAction.Clone)
            {
                namePrompt.text = $"Name for the copy of \"{LayoutStore.ActiveName}\":";
                nameInput.text = SuggestCopyName(LayoutStore.ActiveName);
            }
            else
            {
                namePrompt.text = $"New name for \"{LayoutStore.ActiveName}\":";
                nameInput.text = LayoutStore.ActiveName;
            }

            nameError.text = "";
            FocusInput();
        }

        private static void FocusInput()
        {
            nameInput.Select();
            nameInput.ActivateInputField();
        }

        private static void ConfirmName()
        {
            // The text goes through as typed; checking and trimming are left to the store.
            bool done = nameAction == NameAction.Create ? LayoutActions.Create(nameInput.text, out string message)
                : nameAction == NameAction.Clone ? LayoutActions.Clone(nameInput.text, out message)
                : LayoutActions.Rename(nameInput.text, out message);

            if (!done)
            {
                // The field stays open with the reason shown, and keeps the typed text.
                nameError.text = message;
                FocusInput();
                return;
            }

            ShowPart(Part.None);
            EditMode.Notify("DraggableUI: " + message);
        }

        private static void ConfirmDelete()
        {
            // The panel always deletes the active layout; the button is off when it is the only
            // one.
            LayoutActions.Delete(LayoutStore.ActiveName, out string message);
            ShowPart(Part.None);
            EditMode.Notify("DraggableUI: " + message);
        }

        private static void SelectLayout(string name)
        {
            LayoutActions.Select(name, out string message);
            ShowPart(Part.None);
            EditMode.Notify("DraggableUI: " + message);
        }

        // Entries of the switch list, built from the names in the store's order.
        private static void RebuildList()
        {
            foreach (var entry in listItems)
            {
                // Null check because Unity reports destroyed objects as null.
                if (entry != null) { UnityEngine.Object.Destroy(entry); }
            }
            listItems.Clear();

            var names = LayoutStore.Names();
            const float entryWidth = PanelWidth - 2f * Padding;
            for (int i = 0; i < names.Count; i++)
            {
                string name = names[i];
                // Entry i sits at 6 + i×30, e.g. the third entry at y 66.
                float y = Padding + i * (RowHeight + ListRowGap);
                var entry = CreateButton(listRoot, "Item", name, Padding, y, entryWidth, () => SelectLayout(name));

                // The name sits at the left, the counts glue to the right edge.
                var label = LabelOf(entry);
                label.alignment = TextAlignmentOptions.MidlineLeft;
                label.rectTransform.offsetMin = new Vector2(Padding + 2f, label.rectTransform.offsetMin.y);
                // Leaves room for the counts at the right.
                label.rectTransform.offsetMax = new Vector2(-(CountWidth + 2f * Padding), label.rectTransform.offsetMax.y);

                int count = LayoutStore.CountIn(name);
                int ignored = LayoutStore.CountIgnoredIn(name, ElementRegistry.FrameOf);
                var counts = CreateLabel(entry.transform as RectTransform, "Count", entryWidth - CountWidth - Padding - 2f,
                    0f, CountWidth, RowHeight, alignment: TextAlignmentOptions.MidlineRight);
                // count includes ignored entries, so "placed" is count minus ignored.
                counts.text = ignored > 0 ? $"{count - ignored} placed, {ignored} ignored"
                    : count == 1 ? "1 piece placed" : $"{count} pieces placed";
                counts.color = DimTextColor;

                if (name == LayoutStore.ActiveName)
                {
                    entry.GetComponent<Image>().color = ActiveItemColor;
                }

                listItems.Add(entry.gameObject);
            }

            // For three names: 12 + 84 + 4 = 100 pixels; an empty store gives zero height.
            float listHeight = names.Count == 0 ? 0f : Padding * 2f + names.Count * RowHeight + (names.Count - 1) * ListRowGap;
            listRoot.sizeDelta = new Vector2(PanelWidth, listHeight);
        }

        /// <summary>A name for a copy that the store does not hold already.</summary>
        private static string SuggestCopyName(string source)
        {
            string text = source + " copy";
            string name = Cut(text, "");
            // Tries "X copy", then "X copy 2" up to "X copy 999"; past that the last name is
            // returned even if taken.
            for (int number = 2; LayoutStore.FindName(name) != null && number < 1000; number++)
            {
                name = Cut(text, " " + number);
            }
            return name;
        }

        private static string Cut(string text, string suffix)
        {
            // Matches the field's characterLimit, so a suggestion always fits the field.
            int room = LayoutStore.MaxNameLength - suffix.Length;
            // The text is cut, not the suffix, so the number stays; TrimEnd avoids a space before
            // it.
            return (text.Length > room ? text.Substring(0, room).TrimEnd() : text) + suffix;
        }

        // The helpers below build the panel's pieces: a rect-transformed box, a label,
        // a dark button with a hover tint, and the input field.

        /// <summary>
        /// A container rect under its parent, top left anchored: x and -y from the top left
        /// corner, width and height as given. Color paints it; null leaves it transparent.
        /// </summary>
        private static RectTransform CreateRect(RectTransform parent, string name, float x, float y,
            float width, float height, Color? color = null)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta = new Vector2(width, height);

            if (color != null) { go.AddComponent<Image>().color = color.Value; }
            return rt;
        }

        private static TextMeshProUGUI CreateLabel(RectTransform parent, string name, float x, float y,
            float width, float height, TextAlignmentOptions alignment = TextAlignmentOptions.MidlineLeft)
        {
            var rt = CreateRect(parent, name, x, y, width, height);
            var text = EditMode.CreateText(rt, "Text", FontSize, alignment);
            Stretch(text.rectTransform, 0f);
            text.richText = false;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.overflowMode = TextOverflowModes.Ellipsis;
            return text;
        }

        private static Button CreateButton(RectTransform parent, string name, string label,
            float x, float y, float width, UnityEngine.Events.UnityAction onClick)
        {
            var rt = CreateRect(parent, name, x, y, width, RowHeight, ButtonColor);
            var button = rt.gameObject.AddComponent<Button>();
            button.targetGraphic = rt.GetComponent<Image>();
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            var colors = button.colors;
            colors.normalColor = Color.white;
            // Tints above 1 brighten the dark button color on hover and press.
            colors.highlightedColor = new Color(1.5f, 1.5f, 1.5f, 1f);  // hover tint
            colors.pressedColor = new Color(2f, 2f, 2f, 1f);
            colors.selectedColor = Color.white;
            colors.disabledColor = new Color(0.6f, 0.6f, 0.6f, 0.45f);
            button.colors = colors;
            button.onClick.AddListener(onClick);

            var text = EditMode.CreateText(rt, "Text", FontSize, TextAlignmentOptions.Center);
            Stretch(text.rectTransform, 4f);
            text.richText = false;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.overflowMode = TextOverflowModes.Ellipsis;
            text.text = label;
            return button;
        }

        private static TextMeshProUGUI LabelOf(Button button)
        {
            return button.GetComponentInChildren<TextMeshProUGUI>(true);
        }

        // A background box with a transparent text area on top. The mask is what keeps a
        // long name on one line without spilling over the bar next to it.
        private static TMP_InputField CreateInput(RectTransform parent, float x, float y, float width)
        {
            var rt = CreateRect(parent, "NameInput", x, y, width, RowHeight, InputColor);

            // Inactive while the components get their initial values.
            var go = rt.gameObject;
            // The field is built while inactive and turned on at the end, once every part it uses
            // is assigned.
            go.SetActive(false);

            var viewport = CreateRect(rt, "TextArea", 0f, 0f, 0f, 0f);
            Stretch(viewport, Padding);
            // RectMask2D clips the text to the viewport, inset by Padding.
            viewport.gameObject.AddComponent<RectMask2D>();

            var text = EditMode.CreateText(viewport, "Text", FontSize, TextAlignmentOptions.MidlineLeft);
            Stretch(text.rectTransform, 0f);
            text.richText = false;
            text.textWrappingMode = TextWrappingModes.NoWrap;

            var placeholder = EditMode.CreateText(viewport, "Placeholder", FontSize, TextAlignmentOptions.MidlineLeft);
            Stretch(placeholder.rectTransform, 0f);
            placeholder.textWrappingMode = TextWrappingModes.NoWrap;
            placeholder.fontStyle = FontStyles.Italic;
            placeholder.color = DimTextColor;
            placeholder.text = "Layout name";

            var input = go.AddComponent<TMP_InputField>();
            input.textViewport = viewport;
            input.textComponent = text;
            input.placeholder = placeholder;
            input.targetGraphic = rt.GetComponent<Image>();
            input.navigation = new Navigation { mode = Navigation.Mode.None };

            input.fontAsset = text.font;
            input.pointSize = FontSize;
            input.lineType = TMP_InputField.LineType.SingleLine;
            // Same limit as Cut in SuggestCopyName.
            input.characterLimit = LayoutStore.MaxNameLength;  // one line
            input.richText = false;
            input.restoreOriginalTextOnEscape = false;
            input.customCaretColor = true;
            input.caretColor = Color.white;
            input.caretWidth = 2;
            input.selectionColor = new Color(0.25f, 0.6f, 1f, 0.5f);
            // Enter only sets a request; LateTick carries it out, the same as the OK button.
            input.onSubmit.AddListener(_ => confirmRequested = true);  // Enter confirms

            go.SetActive(true);
            return input;
        }

        /// <summary>Stretches a rect over its parent, inset from the left and right sides.</summary>
        private static void Stretch(RectTransform rt, float inset)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(inset, 0f);
            rt.offsetMax = new Vector2(-inset, 0f);
        }
    }
}
