// Stand-in for the game's HUD (Hud): health panel, stamina/eitr/adrenaline/stagger bars written every frame (adrenaline
// only while up; position from the HUD's own layout, fading through their Animator's "Visible" when full or idle), the
// ship HUD and the ship controls held at the helm's screen point, the build HUD and piece menu, and the user's
// HUD-hidden toggle (Ctrl+F3).
using System.Globalization;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject m_rootObject;
    public TextMeshProUGUI m_hoverName;
    public RectTransform m_healthPanel;
    public TextMeshProUGUI m_healthText;
    public GuiBar m_healthBar;

    public RectTransform m_staminaBar2Root;
    public GuiBar m_staminaBar2Fast;
    public Animator m_staminaAnimator;
    public RectTransform m_eitrBarRoot;
    public GuiBar m_eitrBarFast;
    public Animator m_eitrAnimator;
    public RectTransform m_adrenalineBarRoot;
    public GuiBar m_adrenalineBarFast;
    public Animator m_adrenalineAnimator;
    public Animator m_staggerAnimator;
    public GuiBar m_staggerProgress;

    public RectTransform m_gpRoot;
    public RectTransform m_statusEffectListRoot;
    public GameObject m_actionBarRoot;
    public GameObject m_eventBar;
    public GameObject m_mountPanel;
    public TextMeshProUGUI m_mountNameText;

    public GameObject m_shipHudRoot;
    public RectTransform m_shipWindIndicatorRoot;
    public Image m_fullSail;
    public GameObject m_shipControlsRoot;

    public GameObject m_buildHud;
    public TextMeshProUGUI m_buildSelection;
    public BuildPieceMenu m_buildUi;
    public GameObject m_saveIcon;
    public GameObject m_badConnectionIcon;
    public GameObject m_hoveredPieceAuthorWindow;
    public GameObject m_radialMenu;

    /// <summary>Where the stamina bar moves while the eitr bar is shown beside it.</summary>
    public Vector2 m_staminaEitrShift = new Vector2(-200f, 0f);
    /// <summary>How far the stamina bar rises while the ship HUD or the build HUD is up.</summary>
    public Vector2 m_staminaRaise = new Vector2(0f, 40f);
    /// <summary>Seconds a full bar stays before it fades.</summary>
    public float m_barHideDelay = 2f;
    public float m_fadeSpeed = 3f;

    private bool m_userHidden;
    private Vector2 m_staminaBasePos, m_eitrBasePos, m_adrenalineBasePos;
    private float m_staminaFullTime, m_eitrFullTime;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        // The layout the prefab gives the bars; the bars are written from it every frame.
        m_staminaBasePos = m_staminaBar2Root.anchoredPosition;
        m_eitrBasePos = m_eitrBarRoot.anchoredPosition;
        m_adrenalineBasePos = m_adrenalineBarRoot.anchoredPosition;
        m_shipHudRoot.SetActive(false);
        m_shipControlsRoot.SetActive(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (ZInput.GetKeyDown(KeyCode.F3, false) && ZInput.GetKey(KeyCode.LeftControl, false)) SetUserHidden(!m_userHidden);
        Player player = Player.m_localPlayer;
        if (player == null) return;
        float dt = Time.deltaTime;
        UpdateHealth(player);
        UpdateStamina(player, dt);
        UpdateEitr(player, dt);
        UpdateAdrenaline(player, dt);
        UpdateStagger(player, dt);
        UpdateShipHud(player, dt);
    }

    // The bars' animation: each bar's CanvasGroup fades towards its animator's "Visible".
    private void LateUpdate()
    {
        float step = m_fadeSpeed * Time.deltaTime;
        Fade(m_staminaAnimator, step);
        Fade(m_eitrAnimator, step);
        Fade(m_adrenalineAnimator, step);
        Fade(m_staggerAnimator, step);
    }

    private static void Fade(Animator animator, float step)
    {
        CanvasGroup group = animator != null ? animator.GetComponent<CanvasGroup>() : null;
        if (group != null) group.alpha = Mathf.MoveTowards(group.alpha, animator.GetBool("Visible") ? 1f : 0f, step);
    }

    private static void SetBar(GuiBar bar, float value, float max)
    {
        if (bar.GetMaxValue() != max) bar.SetMaxValue(max);
        bar.SetValue(value);
    }

    private void UpdateHealth(Player player)
    {
        m_healthText.text = Mathf.CeilToInt(player.GetHealth()).ToString(CultureInfo.InvariantCulture);
        SetBar(m_healthBar, player.GetHealth(), player.GetMaxHealth());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateStamina(Player player, float dt)
    {
        float stamina = player.GetStamina();
        float max = player.GetMaxStamina();
        SetBar(m_staminaBar2Fast, stamina, max);
        m_staminaBar2Root.anchoredPosition = m_staminaBasePos + (player.GetMaxEitr() > 0f ? m_staminaEitrShift : Vector2.zero)
            + (m_shipHudRoot.activeSelf || m_buildHud.activeSelf ? m_staminaRaise : Vector2.zero);
        m_staminaFullTime = stamina >= max ? m_staminaFullTime + dt : 0f;
        m_staminaAnimator.SetBool("Visible", m_staminaFullTime < m_barHideDelay);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateEitr(Player player, float dt)
    {
        float max = player.GetMaxEitr();
        bool shown = max > 0f;
        if (m_eitrBarRoot.gameObject.activeSelf != shown) m_eitrBarRoot.gameObject.SetActive(shown);
        if (!shown) return;
        float eitr = player.GetEitr();
        SetBar(m_eitrBarFast, eitr, max);
        m_eitrBarRoot.anchoredPosition = m_eitrBasePos;
        m_eitrFullTime = eitr >= max ? m_eitrFullTime + dt : 0f;
        m_eitrAnimator.SetBool("Visible", m_eitrFullTime < m_barHideDelay);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateAdrenaline(Player player, float dt)
    {
        float adrenaline = player.GetAdrenaline();
        SetBar(m_adrenalineBarFast, adrenaline, player.GetMaxAdrenaline());
        // The HUD lays the bar out only while the player has adrenaline.
        if (adrenaline > 0f) m_adrenalineBarRoot.anchoredPosition = m_adrenalineBasePos;
        m_adrenalineAnimator.SetBool("Visible", adrenaline > 0f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateStagger(Player player, float dt)
    {
        float stagger = player.GetStaggerPercentage();
        SetBar(m_staggerProgress, stagger, 1f);
        m_staggerAnimator.SetBool("Visible", stagger > 0f);
    }

    /// <summary>At a helm: the ship HUD shows and the ship controls stand at the helm's screen point.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateShipHud(Player player, float dt)
    {
        Ship ship = Ship.GetLocalShip();
        bool on = ship != null && GameCamera.instance != null;
        if (m_shipHudRoot.activeSelf != on) m_shipHudRoot.SetActive(on);
        if (m_shipControlsRoot.activeSelf != on) m_shipControlsRoot.SetActive(on);
        if (!on) return;
        m_fullSail.color = ship.m_fullSail ? Color.white : new Color(1f, 1f, 1f, 0.3f);
        Vector3 screen = GameCamera.instance.WorldToScreen(ship.GetHelmPoint());
        Canvas canvas = GetComponentInParent<Canvas>();
        float scale = canvas != null && canvas.rootCanvas.scaleFactor > 0f ? canvas.rootCanvas.scaleFactor : 1f;
        ((RectTransform)m_shipControlsRoot.transform).anchoredPosition = new Vector2(screen.x, screen.y) / scale;
    }

    public bool IsVisible() => m_rootObject != null && m_rootObject.activeInHierarchy;

    public void SetUserHidden(bool hidden)
    {
        m_userHidden = hidden;
        m_rootObject.SetActive(!hidden);
    }

    public static bool IsUserHidden() => instance != null && instance.m_userHidden;

    public static bool InRadial() => instance != null && instance.m_radialMenu != null && instance.m_radialMenu.activeSelf;

    public static bool IsPieceSelectionVisible() => instance != null && instance.m_buildUi != null && instance.m_buildUi.gameObject.activeSelf;

    public static void HidePieceSelection()
    {
        if (IsPieceSelectionVisible()) instance.m_buildUi.gameObject.SetActive(false);
    }
}

/// <summary>The build menu's piece selection: the piece list and its search field.</summary>
public class BuildPieceMenu : MonoBehaviour
{
    public RectTransform m_pieceView;
    public TMP_InputField m_searchField;

    public bool SearchFieldFocused => m_searchField != null && m_searchField.gameObject.activeInHierarchy && m_searchField.isFocused;
}
