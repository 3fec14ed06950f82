// Stand-in for the game's message HUD (MessageHud): top-left messages queue and each shows for a while and then fades
// through its CanvasRenderer alpha; the centre message does the same and is also printed to standard output.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;

    public TextMeshProUGUI m_messageText;
    public Image m_messageIcon;
    public TextMeshProUGUI m_messageCenterText;
    public float m_messageShowTime = 4f;
    public float m_centerShowTime = 3f;
    public float m_fadeTime = 1f;

    private readonly Queue<KeyValuePair<string, Sprite>> m_msgQueue = new Queue<KeyValuePair<string, Sprite>>();
    private float m_msgTimer = -1f;
    private float m_centerTimer = -1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_messageText.canvasRenderer.SetAlpha(0f);
        m_messageIcon.canvasRenderer.SetAlpha(0f);
        m_messageCenterText.canvasRenderer.SetAlpha(0f);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>
    /// Shows a message. While the HUD is hidden it is dropped unless showWhenHudHidden; replace drops the queued
    /// top-left messages and shows this one at once.
    /// </summary>
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool showWhenHudHidden = false, bool replace = false)
    {
        if (Hud.IsUserHidden() && !showWhenHudHidden) return;
        if (amount > 1) text = text + " x" + amount;
        if (type == MessageType.Center)
        {
            m_messageCenterText.text = text;
            m_centerTimer = 0f;
            m_messageCenterText.canvasRenderer.SetAlpha(1f);
            System.Console.WriteLine("[Message] " + text);
            return;
        }
        if (replace)
        {
            m_msgQueue.Clear();
            m_msgTimer = -1f;
        }
        m_msgQueue.Enqueue(new KeyValuePair<string, Sprite>(text, icon));
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        // Top left: the next queued message once the current one has faded.
        if (m_msgTimer < 0f && m_msgQueue.Count > 0)
        {
            KeyValuePair<string, Sprite> next = m_msgQueue.Dequeue();
            m_messageText.text = next.Key;
            m_messageIcon.sprite = next.Value;
            m_messageIcon.enabled = next.Value != null;
            m_msgTimer = 0f;
        }
        if (m_msgTimer >= 0f)
        {
            m_msgTimer += dt;
            float alpha = Fade(m_msgTimer, m_messageShowTime);
            m_messageText.canvasRenderer.SetAlpha(alpha);
            m_messageIcon.canvasRenderer.SetAlpha(alpha);
            if (m_msgTimer >= m_messageShowTime + m_fadeTime) m_msgTimer = -1f;
        }
        if (m_centerTimer >= 0f)
        {
            m_centerTimer += dt;
            m_messageCenterText.canvasRenderer.SetAlpha(Fade(m_centerTimer, m_centerShowTime));
            if (m_centerTimer >= m_centerShowTime + m_fadeTime) m_centerTimer = -1f;
        }
    }

    // Full for showTime seconds, then down to 0 over m_fadeTime.
    private float Fade(float timer, float showTime) => Mathf.Clamp01(1f - (timer - showTime) / m_fadeTime);
}
