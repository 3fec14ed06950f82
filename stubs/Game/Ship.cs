// Stand-in for the game's ship (Ship): a boat the local player can steer; its helm sways with the waves.
using UnityEngine;

public class Ship : MonoBehaviour
{
    private static Ship s_localShip;

    public Vector3 m_helmOffset = new Vector3(0f, 0.5f, 0f);
    public float m_swayWidth = 0.6f;
    public float m_swayHeight = 0.25f;
    public bool m_fullSail;

    /// <summary>The ship the local player is steering, null when not at a helm.</summary>
    public static Ship GetLocalShip() => s_localShip;

    public static void SetLocalShip(Ship ship)
    {
        s_localShip = ship;
    }

    /// <summary>The helm's world point, rocking sideways and up and down with the waves.</summary>
    public Vector3 GetHelmPoint()
    {
        float t = Time.time;
        return transform.position + m_helmOffset + new Vector3(Mathf.Sin(t * 0.9f) * m_swayWidth, Mathf.Sin(t * 1.4f) * m_swayHeight, 0f);
    }

    private void OnDestroy()
    {
        if (s_localShip == this) s_localShip = null;
    }
}
