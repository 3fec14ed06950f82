// Stand-in for the game's console (global Console, a Terminal): its window opens and closes on F5 (and Escape closes
// it); the host's command lines run through TryRunCommand.
using UnityEngine;

public class Console : Terminal
{
    public static Console instance;

    public GameObject m_chatWindow;

    private void Awake()
    {
        instance = this;
        m_chatWindow.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (ZInput.GetKeyDown(KeyCode.F5, false)) SetVisible(!IsVisible());
        else if (IsVisible() && ZInput.GetKeyDown(KeyCode.Escape, false)) SetVisible(false);
    }

    public static bool IsVisible() => instance != null && instance.m_chatWindow != null && instance.m_chatWindow.activeInHierarchy;

    public void SetVisible(bool visible)
    {
        m_chatWindow.SetActive(visible);
    }
}
