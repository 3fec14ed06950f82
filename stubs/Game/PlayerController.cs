// Stand-in for the game's player controller (PlayerController): whether the controls go to the player
// (Player.Update asks it before moving the player).
using System.Runtime.CompilerServices;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    /// <summary>False while the free-fly camera or the ship's helm takes the controls; looking also needs the captured cursor.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput(bool look)
    {
        if (GameCamera.InFreeFly() || Ship.GetLocalShip() != null) return false;
        return !look || ZCursor.LockState == CursorLockMode.Locked;
    }
}
