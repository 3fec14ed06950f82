// Stand-in for the game's enemy HUD (EnemyHud): every frame a health bar with the creature's name for each creature
// near the local player, held above its head on screen (a boss's bar at the top of the screen), showing its health.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class EnemyHud : MonoBehaviour
{
    public static EnemyHud instance;

    public class HudData
    {
        public Character m_character;
        public GameObject m_gui;
        public bool m_isMount;
        public TextMeshProUGUI m_name;
        public GuiBar m_healthFast;
        public GuiBar m_healthSlow;
    }

    public RectTransform m_hudRoot;
    public GameObject m_baseHud;
    public GameObject m_baseHudBoss;
    public float m_maxShowDistance = 30f;
    public float m_slowSpeed = 0.5f;
    public Vector3 m_headOffset = new Vector3(0f, 2.2f, 0f);
    public Dictionary<Character, HudData> m_huds = new Dictionary<Character, HudData>();

    private readonly List<Character> m_gone = new List<Character>();

    private void Awake()
    {
        instance = this;
        m_baseHud.SetActive(false);
        m_baseHudBoss.SetActive(false);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void LateUpdate()
    {
        // The bars hide with the HUD.
        bool show = Hud.instance == null || Hud.instance.IsVisible();
        if (m_hudRoot.gameObject.activeSelf != show) m_hudRoot.gameObject.SetActive(show);
        UpdateHuds(Player.m_localPlayer, Time.deltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateHuds(Player player, float dt)
    {
        if (player != null)
        {
            foreach (Character character in Character.GetAllCharacters())
            {
                // Every player is left out here, so other players never get a bar; the game's
                // enemy HUD gives them a bar of their own.
                if (character != null && !character.IsPlayer() && !character.IsDead() && !m_huds.ContainsKey(character) && Near(player, character))
                    m_huds.Add(character, CreateHud(character));
            }
        }

        m_gone.Clear();
        foreach (KeyValuePair<Character, HudData> pair in m_huds)
        {
            Character character = pair.Key;
            HudData hud = pair.Value;
            if (character == null || player == null || character.IsDead() || !Near(player, character))
            {
                m_gone.Add(character);
                continue;
            }
            if (!character.IsBoss()) PlaceOverHead(hud);
            float max = character.GetMaxHealth();
            float fraction = max > 0f ? Mathf.Clamp01(character.GetHealth() / max) : 0f;
            hud.m_healthFast.SetValue(fraction);
            // The slow bar trails down to the health, showing the last hit.
            float slow = hud.m_healthSlow.GetValue();
            hud.m_healthSlow.SetValue(fraction < slow ? Mathf.MoveTowards(slow, fraction, m_slowSpeed * dt) : fraction);
        }
        foreach (Character character in m_gone)
        {
            Object.Destroy(m_huds[character].m_gui);
            m_huds.Remove(character);
        }
    }

    private bool Near(Player player, Character character)
        => character.IsBoss() || Vector3.Distance(player.transform.position, character.transform.position) <= m_maxShowDistance;

    private HudData CreateHud(Character character)
    {
        GameObject gui = Object.Instantiate(character.IsBoss() ? m_baseHudBoss : m_baseHud, m_hudRoot);
        gui.name = character.m_name;
        gui.SetActive(true);
        Transform health = gui.transform.Find("Health");
        var hud = new HudData
        {
            m_character = character,
            m_gui = gui,
            m_name = gui.transform.Find("Name").GetComponent<TextMeshProUGUI>(),
            m_healthFast = health.Find("health_fast").GetComponent<GuiBar>(),
            m_healthSlow = health.Find("health_slow").GetComponent<GuiBar>(),
        };
        // Only the name is filled in here; the game's bars also show the creature's level stars
        // next to it.
        hud.m_name.text = character.m_name;
        hud.m_healthSlow.SetValue(1f);
        return hud;
    }

    // Anchored at the bottom left of the root, so the screen point divided by the canvas scale is the position.
    private void PlaceOverHead(HudData hud)
    {
        GameCamera camera = GameCamera.instance;
        if (camera == null) return;
        Vector3 screen = camera.WorldToScreen(hud.m_character.transform.position + m_headOffset);
        bool inFront = screen.z > 0f;
        if (hud.m_gui.activeSelf != inFront) hud.m_gui.SetActive(inFront);
        if (!inFront) return;
        Canvas canvas = m_hudRoot.GetComponentInParent<Canvas>();
        float scale = canvas != null && canvas.rootCanvas.scaleFactor > 0f ? canvas.rootCanvas.scaleFactor : 1f;
        ((RectTransform)hud.m_gui.transform).anchoredPosition = new Vector2(screen.x, screen.y) / scale;
    }
}
