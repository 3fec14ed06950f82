// Stand-in for the game's GUI scaler (GuiScaler): sets the GUI canvas' scale factor from the screen size
// (1 up to 1920x1080, growing on larger screens, never below 1).
using UnityEngine;
using UnityEngine.UI;

public class GuiScaler : MonoBehaviour
{
    private CanvasScaler m_canvasScaler;

    private void Awake()
    {
        m_canvasScaler = GetComponent<CanvasScaler>();
        UpdateScale();
    }

    private void Update()
    {
        UpdateScale();
    }

    private void UpdateScale()
    {
        float factor = GetScreenSizeFactor();
        if (m_canvasScaler != null && Mathf.Abs(m_canvasScaler.scaleFactor - factor) > 0.0001f)
            m_canvasScaler.scaleFactor = factor;
    }

    public float GetScreenSizeFactor() => Mathf.Max(1f, Mathf.Min(Screen.width / 1920f, Screen.height / 1080f));
}
