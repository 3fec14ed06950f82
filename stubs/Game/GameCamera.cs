// Stand-in for the game's camera (GameCamera): follows the local player at a distance the mouse wheel zooms,
// captures or frees the mouse cursor every frame, has a free-fly mode, and projects world points to the screen.
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public float m_distance = 4f;
    public float m_minDistance = 1f;
    public float m_maxDistance = 8f;
    public float m_zoomSens = 1f;
    public float m_height = 2f;
    public bool m_freeFly;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void LateUpdate()
    {
        UpdateMouseCapture();
        Player player = Player.m_localPlayer;
        if (player == null || m_freeFly) return;
        // The wheel zooms only while no window takes it.
        if (GameWorld.UiAllowsPlayerInput())
            m_distance = Mathf.Clamp(m_distance - ZInput.GetMouseScrollWheel() * m_zoomSens, m_minDistance, m_maxDistance);
        transform.position = player.transform.position + new Vector3(0f, m_height, -m_distance);
    }

    /// <summary>Locks and hides the cursor while the player plays; frees it while a window or menu is up.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMouseCapture()
    {
        if (GameWorld.UiAllowsPlayerInput() && Player.m_localPlayer != null)
        {
            ZCursor.LockState = CursorLockMode.Locked;
            ZCursor.Hide();
        }
        else
        {
            ZCursor.LockState = CursorLockMode.None;
            ZCursor.Show();
        }
    }

    public static bool InFreeFly() => instance != null && instance.m_freeFly;

    /// <summary>Screen pixels (y up) of a world point seen by the camera looking along +z; z is the depth.</summary>
    public Vector3 WorldToScreen(Vector3 world)
    {
        Vector3 d = world - transform.position;
        if (d.z <= 0.01f) return new Vector3(0f, 0f, d.z);
        float focal = Screen.height;
        return new Vector3(Screen.width * 0.5f + focal * d.x / d.z, Screen.height * 0.5f + focal * d.y / d.z, d.z);
    }
}
