using System;
using System.Collections.Generic;
using BepInEx.Bootstrap;
using UnityEngine;

namespace DraggableUI;

/// <summary>Optional behaviour for a registered element.</summary>
public sealed class PieceOptions
{
    public Func<bool> IsHidden;
    public Action Preview;
    public Func<GameObject> VisibilityObject;
    public bool KeepLastBounds;
    public bool ClipToRoot;
    public Func<Transform, bool> IgnoreGraphic;
}

/// <summary>
/// The DraggableUI drag-and-resize API for other mods. Every public method catches its own failures,
/// logs them and returns false.
/// </summary>
public static class DraggableApi
{
    /// <summary>The version of this API.</summary>
    public const int ApiVersion = 2;

    /// <summary>Are DraggableUI's extra slots active right now?</summary>
    public static bool ExtraSlotsActive => IsAvailable && ExtraSlots.Active;

    /// <summary>
    /// What kind of extra slot (x, y) is; null where the extra slots are not active.
    /// </summary>
    public static string ExtraSlotKindAt(int x, int y)
    {
        try
        {
            // Only reads the slot kind while extra slots are active; the enum name is returned as
            // a string so callers need no reference to the enum type.
            return ExtraSlotsActive ? ExtraSlots.KindAt(new Vector2i(x, y)).ToString() : null;
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"ExtraSlotKindAt({x}, {y}) failed: {e}");
            return null;
        }
    }

    /// <summary>
    /// Fired after a registered element's placement was applied. The argument is the element's full key (guid:key).
    /// Subscriber failures are caught and logged.
    /// </summary>
    public static event Action<string> PlacementApplied;

    /// <summary>Is DraggableUI currently running? False means every method below is a safe no-op.</summary>
    public static bool IsAvailable => Plugin.Driver != null;

    /// <summary>The element id: <c>(guid):(key)</c>.</summary>
    public static string FullKey(string pluginGuid, string key) => pluginGuid + ":" + key;

    /// <summary>Declare a HUD piece so edit mode can drag and resize it.</summary>
    public static bool RegisterHudPiece(string pluginGuid, string key, string label,
        RectTransform root, PieceOptions options = null)
    {
        // Window and HUD registration share Register and differ only in the catalog method used.
        return Guarded(pluginGuid, key, "registering", () => Register(pluginGuid, key, label, root, options, false));
    }

    /// <summary>Declare a window so edit mode can drag and resize it.</summary>
    public static bool RegisterWindow(string pluginGuid, string key, string label,
        RectTransform root, PieceOptions options = null)
    {
        return Guarded(pluginGuid, key, "registering", () => Register(pluginGuid, key, label, root, options, true));
    }

    /// <summary>Is <c>(pluginGuid):(key)</c> registered and still alive?</summary>
    public static bool IsRegistered(string pluginGuid, string key)
    {
        return Guarded(pluginGuid, key, "looking up",
            () => { UiElement e = Find(pluginGuid, key); return e != null && e.IsAlive; });
    }

    /// <summary>Forget a registered element; nothing on screen is destroyed.</summary>
    public static bool Unregister(string pluginGuid, string key)
    {
        return Guarded(pluginGuid, key, "unregistering", () =>
        {
            string fullKey = FullKey(pluginGuid, key);
            // Removed from the replay list first, so Restore cannot bring the element back even if
            // the registry call below fails.
            registrations.Remove(fullKey);
            return ElementRegistry.Unregister(fullKey);
        });
    }

    /// <summary>Undo the element's drag and resize and save.</summary>
    public static bool Reset(string pluginGuid, string key)
    {
        return Guarded(pluginGuid, key, "resetting", () =>
        {
            UiElement e = Find(pluginGuid, key);
            if (e == null || !e.IsAlive)
            {
                return false;
            }
            e.Reset();
            // Saves straight away rather than waiting for the driver's debounced save.
            LayoutStore.SaveIfDirty();
            return true;
        });
    }

    /// <summary>
    /// The element's current position and scale. (0, 0) and 1 when the element is not registered or not alive.
    /// </summary>
    public static bool TryGetPlacement(string pluginGuid, string key, out Vector2 position, out float scale)
    {
        Vector2 foundPosition = Vector2.zero;
        float foundScale = 1f;
        // The lambda writes to locals because out parameters cannot be captured by a lambda.
        bool found = Guarded(pluginGuid, key, "reading the placement of", () =>
        {
            UiElement e = Find(pluginGuid, key);
            if (e == null || !e.IsAlive)
            {
                return false;
            }
            Placement p = e.Current;
            foundPosition = p.Position;
            foundScale = p.Scale;
            return true;
        });
        position = foundPosition;
        scale = foundScale;
        return found;
    }

    // ---- framework plumbing ----

    /// <summary>Registrations the mods made, by full key, kept so they can be replayed by Restore.</summary>
    private static readonly Dictionary<string, Registration> registrations = new Dictionary<string, Registration>();

    private sealed class Registration
    {
        public string PluginGuid;
        public string Key;
        public string Label;
        public RectTransform Root;
        public PieceOptions Options;
        public bool Window;
    }

    /// <summary>
    /// Adds the element to the catalog, applies the options and remembers the registration.
    /// </summary>
    private static bool Register(string pluginGuid, string key, string label, RectTransform root,
        PieceOptions options, bool window)
    {
        // Refusing here also keeps the registration out of the replay list, so a call made while
        // the driver is absent is not replayed later.
        if (!IsAvailable)
        {
            Plugin.Log.LogDebug($"{pluginGuid}: {key} not registered, DraggableUI is switched off");
            return false;
        }
        string fullKey = FullKey(pluginGuid, key);
        // An empty or null label falls back to the key, and the stored Label is that fallback.
        string name = string.IsNullOrEmpty(label) ? key : label;
        UiElement element = window ? ElementCatalog.AddWindow(fullKey, name, root) : ElementCatalog.Add(fullKey, name, ElementKind.Hud, root);
        if (element == null)
        {
            return false;
        }
        if (options != null)
        {
            element.IsHiddenFunc = options.IsHidden;
            element.PreviewAction = options.Preview;
            element.VisibilityObjectFunc = options.VisibilityObject;
            element.KeepLastBounds = options.KeepLastBounds;
            element.ClipToRoot = options.ClipToRoot;
            element.IgnoreGraphicFunc = options.IgnoreGraphic;
        }
        // Indexer assignment, so registering the same full key again replaces the earlier record
        // instead of throwing.
        registrations[fullKey] = new Registration
        {
            PluginGuid = pluginGuid,
            Key = key,
            Label = name,
            Root = root,
            Options = options,
            Window = window
        };
        Plugin.Log.LogInfo($"{pluginGuid}: {(window ? "window" : "HUD piece")} \"{name}\" registered as {fullKey}");
        return true;
    }

    /// <summary>
    /// The registered element for this mod's key, or null.
    /// </summary>
    private static UiElement Find(string pluginGuid, string key) => ElementRegistry.Find(FullKey(pluginGuid, key));

    /// <summary>
    /// Refuses calls without a guid or key, and keeps a failure inside a call from reaching the caller.
    /// </summary>
    private static bool Guarded(string pluginGuid, string key, string verb, Func<bool> action)
    {
        // An empty guid or key would produce a colliding full key such as ":key", so such calls
        // are refused before any work.
        if (string.IsNullOrEmpty(pluginGuid) || string.IsNullOrEmpty(key))
        {
            Plugin.Log.LogWarning($"A mod called DraggableUI without a plugin GUID or a key (guid \"{pluginGuid}\", key \"{key}\"); refused");
            return false;
        }
        try
        {
            return action();
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"{pluginGuid}: {verb} {key} failed: {e}");
            return false;
        }
    }

    /// <summary>
    /// Announces an applied placement; a subscriber's failure is logged.
    /// </summary>
    internal static void NotifyPlacement(string fullKey)
    {
        // Copied to a local so an unsubscribe on another thread between the check and the call
        // cannot leave a null delegate.
        Action<string> subscribers = PlacementApplied;
        if (subscribers == null)
        {
            return;
        }
        // Each subscriber is called on its own, so one that throws neither stops the rest nor
        // lets the error reach DraggableUI.
        foreach (Action<string> subscriber in subscribers.GetInvocationList())
        {
            try
            {
                subscriber(fullKey);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"A PlacementApplied subscriber threw for {fullKey}: {e}");
            }
        }
    }

    /// <summary>Replays every remembered registration whose root still exists and forgets those whose root
    /// was destroyed.</summary>
    internal static void Restore()
    {
        if (registrations.Count == 0)
        {
            return;
        }
        // Collected into lists first because Register writes to the dictionary, which cannot be
        // changed while enumerating it.
        List<Registration> replay = new List<Registration>();
        List<string> dead = new List<string>();
        foreach (KeyValuePair<string, Registration> pair in registrations)
        {
            // Unity's overloaded null check: a destroyed RectTransform compares equal to null here
            // even though the reference remains.
            if (pair.Value.Root != null)
            {
                replay.Add(pair.Value);
            }
            else
            {
                dead.Add(pair.Key);
            }
        }
        foreach (string fullKey in dead)
        {
            registrations.Remove(fullKey);
            Plugin.Log.LogDebug($"{fullKey}: its root died with the HUD; its mod registers it again when it builds it again");
        }
        foreach (Registration registration in replay)
        {
            Guarded(registration.PluginGuid, registration.Key, "registering again", () =>
                Register(registration.PluginGuid, registration.Key, registration.Label, registration.Root, registration.Options, registration.Window));
        }
    }
}
