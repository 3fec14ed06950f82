// Stand-in for the game's trader window (StoreGui): shown when the player talks to the trader (the host's `trader`
// line), closed by its Close button, Escape or walking off.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class StoreGui : MonoBehaviour
{
    public static StoreGui instance;

    public GameObject m_rootPanel;
    public Button m_closeButton;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_rootPanel.SetActive(false);
        m_closeButton.onClick.AddListener(Hide);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (IsVisible() && ZInput.GetKeyDown(KeyCode.Escape, false)) Hide();
    }

    public void Show()
    {
        m_rootPanel.SetActive(true);
    }

    public void Hide()
    {
        m_rootPanel.SetActive(false);
    }

    public static bool IsVisible() => instance != null && instance.m_rootPanel != null && instance.m_rootPanel.activeInHierarchy;
}
