// Stand-in for the game's pause menu (Menu): Escape shows it when nothing else that Escape closes is open, and hides it.
using System.Runtime.CompilerServices;
using UnityEngine;

// Before the windows, so an Escape that closes a window this frame does not also open the menu.
[DefaultExecutionOrder(-50)]
public class Menu : MonoBehaviour
{
    public static Menu instance;

    public GameObject m_root;

    private void Awake()
    {
        instance = this;
        m_root.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (!ZInput.GetKeyDown(KeyCode.Escape, false)) return;
        if (IsVisible()) Hide();
        else if (!Console.IsVisible() && !InventoryGui.IsVisible() && !StoreGui.IsVisible() && !Minimap.IsOpen()
                 && !TextInput.IsVisible() && (Chat.instance == null || !Chat.instance.HasFocus()))
            Show();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show()
    {
        m_root.SetActive(true);
    }

    public void Hide()
    {
        m_root.SetActive(false);
    }

    public static bool IsVisible() => instance != null && instance.m_root != null && instance.m_root.activeInHierarchy;
}
