// Stand-in for the game's chat (Chat, a Terminal): Enter opens the input field, a typed line and Enter posts it,
// Escape closes the field; the window shows while typing and for m_hideDelay seconds after the last line.
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class Chat : Terminal
{
    public static Chat instance;

    public RectTransform m_chatWindow;
    public TMP_InputField m_input;
    public float m_hideDelay = 10f;
    public float m_hideTimer = 9999f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_input.onSubmit.AddListener(OnSubmit);
        m_input.gameObject.SetActive(false);
        m_chatWindow.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        m_hideTimer += Time.deltaTime;
        if (!HasFocus() && ZInput.GetKeyDown(KeyCode.Return, false) && !Console.IsVisible() && !Menu.IsVisible() && !TextInput.IsVisible())
        {
            m_chatWindow.gameObject.SetActive(true);
            m_input.gameObject.SetActive(true);
            m_input.text = "";
            m_input.Select();
            m_input.ActivateInputField();
            m_hideTimer = 0f;
        }
        else if (HasFocus() && ZInput.GetKeyDown(KeyCode.Escape, false))
        {
            CloseInput();
        }
        bool show = HasFocus() || m_hideTimer < m_hideDelay;
        if (m_chatWindow.gameObject.activeSelf != show) m_chatWindow.gameObject.SetActive(show);
    }

    public bool HasFocus() => m_input != null && m_input.gameObject.activeInHierarchy && m_input.isFocused;

    private void OnSubmit(string text)
    {
        // A posted line goes only into this window's own output, under the local player's name or
        // "Player" when there is none; the game's chat also sends it on to the other players.
        if (!string.IsNullOrWhiteSpace(text)) AddString((Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerName() : "Player") + ": " + text.Trim());
        CloseInput();
    }

    private void CloseInput()
    {
        m_input.text = "";
        m_input.DeactivateInputField();
        m_input.gameObject.SetActive(false);
        m_hideTimer = 0f;
    }

    public override void AddString(string text)
    {
        base.AddString(text);
        m_hideTimer = 0f;
    }
}
