// Stand-in for the game's connection panel (ConnectPanel, on its own root canvas): F2 shows and hides it; it shows
// the world's connection and the frame rate.
using System.Globalization;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class ConnectPanel : MonoBehaviour
{
    public static ConnectPanel instance;

    public RectTransform m_root;
    public TMP_Text m_serverField;
    public TMP_Text m_fps;

    private void Awake()
    {
        instance = this;
        m_root.gameObject.SetActive(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        m_serverField.text = "Server: local world (no connection)";
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (ZInput.GetKeyDown(KeyCode.F2, false)) m_root.gameObject.SetActive(!m_root.gameObject.activeSelf);
        if (m_root.gameObject.activeSelf && Time.deltaTime > 0f)
            m_fps.text = "FPS: " + (1f / Time.deltaTime).ToString("0", CultureInfo.InvariantCulture);
    }
}
