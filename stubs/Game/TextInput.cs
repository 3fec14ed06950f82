// Stand-in for the game's text input dialog (TextInput): a panel with a field for naming things; shown while asked.
using TMPro;
using UnityEngine;

public class TextInput : MonoBehaviour
{
    public static TextInput instance;

    public GameObject m_panel;
    public TMP_Text m_topic;
    public TMP_InputField m_inputField;

    private void Awake()
    {
        instance = this;
        m_panel.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static bool IsVisible() => instance != null && instance.m_panel != null && instance.m_panel.activeInHierarchy;
}
