using System;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace YourMod;

// Calls DraggableUI's public API by reflection, so this mod needs no compile-time reference to DraggableUI.
// Every call is a safe no-op when DraggableUI is not loaded.
internal static class DraggableUIShim
{
    /// <summary>
    /// Must match DraggableUI's BepInEx plugin GUID exactly; the chainloader lookup in Resolve
    /// finds nothing otherwise and every call becomes a no-op.
    /// </summary>
    public const string DraggableUIGuid = "privozo.draggableui";

    // The API type, looked up by name inside DraggableUI's assembly.
    private const string ApiTypeName = "DraggableUI.DraggableApi";

    private static bool resolved;
    private static Type api;
    private static MethodInfo registerHudPiece;
    private static MethodInfo registerWindow;
    private static MethodInfo isRegistered;
    private static MethodInfo unregister;
    private static MethodInfo reset;
    private static MethodInfo tryGetPlacement;
    private static EventInfo placementApplied;
    private static PropertyInfo isAvailable;
    private static PropertyInfo extraSlotsActive;
    private static MethodInfo extraSlotKindAt;

    /// <summary>Is DraggableUI loaded and running? False means every call below is a no-op.</summary>
    public static bool IsAvailable => Resolve() && isAvailable != null && (bool)isAvailable.GetValue(null, null);

    /// <summary>True while DraggableUI's extra slots are active; false when DraggableUI is not loaded.</summary>
    public static bool ExtraSlotsActive => Resolve() && extraSlotsActive != null && (bool)extraSlotsActive.GetValue(null, null);

    /// <summary>What kind of extra slot is at (x, y)? null where there is none or DraggableUI is not available.</summary>
    public static string ExtraSlotKindAt(int x, int y)
    {
        // Both the plugin and this method must be present; an older DraggableUI without extra
        // slots yields null rather than an exception.
        if (!Resolve() || extraSlotKindAt == null)
        {
            return null;
        }
        try
        {
            return (string)extraSlotKindAt.Invoke(null, new object[] { x, y });
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Declares a HUD piece so it can be dragged and resized.</summary>
    public static bool RegisterHudPiece(string pluginGuid, string key, string label, RectTransform root)
    {
        // The trailing null fills the optional PieceOptions parameter; reflection does not apply
        // defaults, so the array must match the full signature.
        return Call(registerHudPiece, new object[] { pluginGuid, key, label, root, null });
    }
    /// <summary>Declares a window so it can be dragged and resized.</summary>
    public static bool RegisterWindow(string pluginGuid, string key, string label, RectTransform root)
    {
        return Call(registerWindow, new object[] { pluginGuid, key, label, root, null });
    }
    /// <summary>
    /// These three go through Call, so a missing method, a missing plugin or a thrown exception all
    /// read as false.
    /// </summary>
    public static bool IsRegistered(string pluginGuid, string key) { return Call(isRegistered, new object[] { pluginGuid, key }); }
    public static bool Unregister(string pluginGuid, string key) { return Call(unregister, new object[] { pluginGuid, key }); }
    public static bool Reset(string pluginGuid, string key) { return Call(reset, new object[] { pluginGuid, key }); }

    public static bool TryGetPlacement(string pluginGuid, string key, out Vector2 position, out float scale)
    {
        position = Vector2.zero;
        scale = 1f;
        if (!Resolve() || tryGetPlacement == null)
        {
            return false;
        }
        try
        {
            // The out values come back through the argument array.
            object[] args = { pluginGuid, key, Vector2.zero, 1f };
            bool result = (bool)tryGetPlacement.Invoke(null, args);
            // The out values are copied only on success, so a failed lookup still reports (0, 0)
            // and scale 1.
            if (result)
            {
                position = (Vector2)args[2];
                scale = (float)args[3];
            }
            return result;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>Subscribes to DraggableUI's PlacementApplied event by reflection. False when DraggableUI is not
    /// loaded or switched off, or has no such event; undone with RemovePlacementListener.</summary>
    public static bool AddPlacementListener(Action<string> listener) { return Subscribe(listener, true); }
    public static bool RemovePlacementListener(Action<string> listener) { return Subscribe(listener, false); }

    private static bool Subscribe(Action<string> listener, bool add)
    {
        if (listener == null || !IsAvailable || placementApplied == null)
        {
            return false;
        }
        try
        {
            if (add)
            {
                // The event is static, so the target is null; the delegate type must match the
                // event's Action<string> exactly.
                placementApplied.AddEventHandler(null, listener);
            }
            else
            {
                placementApplied.RemoveEventHandler(null, listener);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static bool Call(MethodInfo method, params object[] args)
    {
        if (!Resolve() || method == null)
        {
            return false;
        }
        try
        {
            // Unboxing assumes the target returns bool; a changed return type throws here and is
            // turned into false.
            return (bool)method.Invoke(null, args);
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static bool Resolve()
    {
        if (resolved)
        {
            return api != null;
        }
        // Set before the lookup so a failed lookup is never retried; if DraggableUI is absent at
        // the first call, this shim stays unavailable for the session.
        resolved = true;
        if (!Chainloader.PluginInfos.TryGetValue(DraggableUIGuid, out PluginInfo info) || info.Instance == null)
        {
            return false;
        }
        try
        {
            // The type is fetched from the loaded plugin's own assembly, so renaming the type or
            // its namespace silently disables the shim.
            api = info.Instance.GetType().Assembly.GetType(ApiTypeName);
            if (api == null)
            {
                return false;
            }
            // Each member may come back null from an older DraggableUI; every caller checks its
            // own handle, so a missing member disables only that call.
            isAvailable = api.GetProperty("IsAvailable", BindingFlags.Public | BindingFlags.Static);
            registerHudPiece = api.GetMethod("RegisterHudPiece", BindingFlags.Public | BindingFlags.Static);
            registerWindow = api.GetMethod("RegisterWindow", BindingFlags.Public | BindingFlags.Static);
            isRegistered = api.GetMethod("IsRegistered", BindingFlags.Public | BindingFlags.Static);
            unregister = api.GetMethod("Unregister", BindingFlags.Public | BindingFlags.Static);
            reset = api.GetMethod("Reset", BindingFlags.Public | BindingFlags.Static);
            tryGetPlacement = api.GetMethod("TryGetPlacement", BindingFlags.Public | BindingFlags.Static);
            placementApplied = api.GetEvent("PlacementApplied", BindingFlags.Public | BindingFlags.Static);
            extraSlotsActive = api.GetProperty("ExtraSlotsActive", BindingFlags.Public | BindingFlags.Static);
            extraSlotKindAt = api.GetMethod("ExtraSlotKindAt", BindingFlags.Public | BindingFlags.Static);
            return true;
        }
        catch (Exception)
        {
            // A partly filled set of handles is left behind, but clearing api makes later Resolve
            // calls report false, so none of them is used.
            api = null;
            return false;
        }
    }
}
