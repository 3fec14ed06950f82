// Stand-in for the game's input layer (ZInput): key and named-button reads over UnityEngine.Input, the mouse wheel,
// the pointer position and whether a gamepad was the last device used.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class ZInput
{
    // The game's few named buttons and the keys they sit on.
    private static readonly Dictionary<string, KeyCode> buttons = new Dictionary<string, KeyCode>
    {
        { "Forward", KeyCode.W }, { "Backward", KeyCode.S }, { "Left", KeyCode.A }, { "Right", KeyCode.D },
        { "Jump", KeyCode.Space }, { "Run", KeyCode.LeftShift }, { "Use", KeyCode.E }, { "Inventory", KeyCode.Tab },
        { "Map", KeyCode.M }, { "Chat", KeyCode.Return }, { "Hotbar1", KeyCode.Alpha1 }, { "Hotbar2", KeyCode.Alpha2 },
        { "Hotbar3", KeyCode.Alpha3 }, { "Hotbar4", KeyCode.Alpha4 }, { "Hotbar5", KeyCode.Alpha5 },
        { "Hotbar6", KeyCode.Alpha6 }, { "Hotbar7", KeyCode.Alpha7 }, { "Hotbar8", KeyCode.Alpha8 },
    };

    private static bool gamepad;
    private static Vector3 lastMouse;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetKeyUp(KeyCode key, bool logWarning = true) => Input.GetKeyUp(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButton(string name) => buttons.TryGetValue(name, out KeyCode key) && Input.GetKey(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButtonDown(string name) => buttons.TryGetValue(name, out KeyCode key) && Input.GetKeyDown(key);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButtonUp(string name) => buttons.TryGetValue(name, out KeyCode key) && Input.GetKeyUp(key);

    /// <summary>Wheel movement this frame, positive when rolled upwards.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float GetMouseScrollWheel() => Input.mouseScrollDelta.y;

    public static Vector3 pointerPosition => Input.mousePosition;

    public static bool IsGamepadActive() => gamepad;

    /// <summary>Once a frame (from Game.Update): a joystick button makes the gamepad the active device,
    /// the mouse moving or a mouse button makes it the mouse again.</summary>
    internal static void Update()
    {
        for (KeyCode key = KeyCode.JoystickButton0; key <= KeyCode.JoystickButton19; key++)
        {
            if (Input.GetKeyDown(key)) { gamepad = true; lastMouse = Input.mousePosition; return; }
        }
        if (Input.mousePosition != lastMouse || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
            gamepad = false;
        lastMouse = Input.mousePosition;
    }
}
