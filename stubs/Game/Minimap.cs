// Stand-in for the game's map (Minimap): the small map in the corner, the large map toggled by the Map button (M)
// and the host's `map` line, closed by Escape; the pin-name field counts as text input while focused.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class Minimap : MonoBehaviour
{
    public enum MapMode { None, Small, Large }

    public static Minimap instance;

    public GameObject m_smallRoot;
    public GameObject m_largeRoot;
    public TMP_InputField m_nameInput;
    public MapMode m_mode = MapMode.Small;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        SetMapMode(MapMode.Small);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (InTextInput()) return;
        if (ZInput.GetButtonDown("Map") && !Console.IsVisible() && (Chat.instance == null || !Chat.instance.HasFocus()) && !Menu.IsVisible())
            SetMapMode(m_mode == MapMode.Large ? MapMode.Small : MapMode.Large);
        else if (m_mode == MapMode.Large && ZInput.GetKeyDown(KeyCode.Escape, false))
            SetMapMode(MapMode.Small);
    }

    public void SetMapMode(MapMode mode)
    {
        m_mode = mode;
        m_smallRoot.SetActive(mode == MapMode.Small);
        m_largeRoot.SetActive(mode == MapMode.Large);
    }

    public static bool IsOpen() => instance != null && instance.m_mode == MapMode.Large;

    public static bool InTextInput() => instance != null && instance.m_nameInput != null
        && instance.m_nameInput.gameObject.activeInHierarchy && instance.m_nameInput.isFocused;
}
