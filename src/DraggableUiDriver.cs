using System;
using UnityEngine;
using UnityEngine.UI;

namespace DraggableUI;

/// <summary>
/// Drives DraggableUI each frame: screen-size changes, deferred clamps, the edit-mode key, the grid wheel
/// and debounced saving.
/// </summary>
[DefaultExecutionOrder(1000)]
internal sealed class DraggableUiDriver : MonoBehaviour
{
    private const float SaveDelaySeconds = 0.5f;
    private int lastWidth;
    private int lastHeight;
    private int clampAtFrame = -1;
    private bool clampWhenHudVisible;

    private void Awake()
    {
        lastWidth = Screen.width;
        lastHeight = Screen.height;
    }

    private void Start()
    {
        OtherMods.Resolve();
        ExtraSlots.Resolve();
    }

    /// <summary>Clamp once, two frames from now.</summary>
    public void RequestDeferredClamp()
    {
        // Two frames of delay give the UI time to lay out at the new size before the clamp
        // measures it.
        clampAtFrame = Time.frameCount + 2;
    }

    /// <summary>
    /// Run a clamp the next time the HUD is visible.
    /// </summary>
    public void RequestClampWhenHudVisible()
    {
        clampWhenHudVisible = true;
    }

    private void Update()
    {
        // A resize re-applies placements without clamping first, then schedules the clamped pass
        // once the layout has settled.
        if (Screen.width != lastWidth || Screen.height != lastHeight)
        {
            lastWidth = Screen.width;
            lastHeight = Screen.height;
            Plugin.Log.LogInfo($"Screen size is now {lastWidth}x{lastHeight}; layout \"{LayoutStore.ActiveName}\" stays active");
            ElementCatalog.PrimeInactiveCanvases();
            ElementRegistry.ApplyAll(false);
            RequestDeferredClamp();
        }
        if (clampAtFrame >= 0 && Time.frameCount >= clampAtFrame)
        {
            clampAtFrame = -1;
            ElementCatalog.RegisterModHud(Hud.instance, true);
            ElementRegistry.ApplyAll(true);
        }
        // Clamping while the HUD is hidden would measure hidden elements, so the clamp waits until
        // the HUD shows again.
        if (clampWhenHudVisible && Hud.instance != null && Hud.instance.IsVisible())
        {
            clampWhenHudVisible = false;
            Plugin.Log.LogDebug("HUD visible again; running the clamp held back while it was hidden");
            ElementRegistry.ApplyAll(true);
        }
        if (Plugin.EditModeKeys.IsDown())
        {
            // The edit key is ignored while any text field has focus, so typing that key into chat
            // or the console never toggles edit mode.
            if (!LayoutPanel.IsTyping && !global::Console.IsVisible() && !TextInput.IsVisible() && (Chat.instance == null || !Chat.instance.HasFocus()))
            {
                if (!EditMode.IsTypingInGameField())
                {
                    EditMode.Toggle();
                }
            }
        }
        EditMode.Tick();
        Clocks.Tick();
        ExtraSlots.Tick();
        ExtraSlotBars.Tick();

        // Grid size: the mouse wheel steps the grid spacing while editing with the modifier held.
        if (EditMode.Active && !EditMode.IsTypingInGameField() && Plugin.GridWheelKeys.IsHeld())
        {
            float wheel = EditMode.ReadWheel();
            if (wheel > 0f)
            {
                EditGrid.Step(1);
            }
            else if (wheel < 0f)
            {
                EditGrid.Step(-1);
            }
        }

        // While editing, Escape closes the piece selection.
        if (EditMode.Active && ZInput.GetKeyDown(KeyCode.Escape, false) && Hud.IsPieceSelectionVisible() && !EditMode.IsTypingInGameField())
        {
            Hud.HidePieceSelection();
        }

        // Debounce the save so dragging or resizing does not write on every pixel of movement.
        LayoutStore.SaveIfDirtyFor(SaveDelaySeconds);
    }

    /// <summary>After every normal Update and animator pass.</summary>
    private void LateUpdate()
    {
        EditMode.LateTick();
    }

    private void OnDestroy()
    {
        // Leaving edit mode before the final save means its changes are included in that save.
        EditMode.Exit(true);
        LayoutStore.SaveIfDirty();
    }
}
