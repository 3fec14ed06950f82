// Stand-in for the game's world and its loading: builds the game's scene as its prefabs have it (GameWorld.Build.cs),
// runs the host's world lines (time of day, creatures, the helm, opening the game's windows, leaving...), and prints what
// would be drawn (`show`, the renderer's stand-in). The inventory side is in GameWorld.Items.cs.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class GameWorld
{
    private static int s_spawned;

    /// <summary>False while a window, menu or text field has the player's attention, as the game's input checks have it.</summary>
    public static bool UiAllowsPlayerInput()
        => !Console.IsVisible() && (Chat.instance == null || !Chat.instance.HasFocus()) && !Menu.IsVisible() && !TextInput.IsVisible()
           && !InventoryGui.IsVisible() && !StoreGui.IsVisible() && !Minimap.IsOpen() && !Minimap.InTextInput();

    /// <summary>Runs one world line; false when the line is not a world line.</summary>
    public static bool RunWorldLine(string line)
    {
        // The start screen has no world; entering it is the one world line there.
        if (FejdStartup.instance != null) return line.Trim() == "login" && Login();
        if (RunItemLine(line)) return true;
        string[] words = line.Trim().Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return false;
        Player player = Player.m_localPlayer;
        switch (words[0].ToLowerInvariant())
        {
            case "time":
                if (words.Length < 2) return Say("usage: time FRACTION (0.25 = 06:00)");
                Console.instance.TryRunCommand("tod " + words[1]);
                return true;
            case "spawn":
                return Spawn(words, player);
            case "hit":
                return Hit(words);
            case "helm":
                return TakeHelm(player);
            case "leavehelm":
                Ship.SetLocalShip(null);
                return Say("You leave the helm");
            case "console":
                Console.instance.SetVisible(!Console.IsVisible());
                return Say("Console " + (Console.IsVisible() ? "open" : "closed"));
            case "inventory":
                if (InventoryGui.IsVisible()) InventoryGui.instance.Hide();
                else InventoryGui.instance.Show(null);
                return Say("Inventory " + (InventoryGui.IsVisible() ? "open" : "closed"));
            case "trader":
                if (StoreGui.IsVisible()) StoreGui.instance.Hide();
                else StoreGui.instance.Show();
                return Say("Trader " + (StoreGui.IsVisible() ? "open" : "closed"));
            case "skills":
                InventoryGui.instance.ShowSkills();
                return Say("Skills open");
            case "hidehud":
                Hud.instance.SetUserHidden(!Hud.IsUserHidden());
                return Say("HUD " + (Hud.IsUserHidden() ? "hidden" : "shown"));
            case "map":
                Minimap.instance.SetMapMode(Minimap.IsOpen() ? Minimap.MapMode.Small : Minimap.MapMode.Large);
                return Say("Map " + (Minimap.IsOpen() ? "open" : "closed"));
            case "logout":
                return Logout();
            case "stamina":
            case "adrenaline":
            case "stagger":
                return SetVital(words, player);
        }
        return false;
    }

    private static bool Say(string text)
    {
        System.Console.WriteLine(text);
        return true;
    }

    private static bool TryNumber(string[] words, int index, out float value)
    {
        value = 0f;
        return words.Length > index && float.TryParse(words[index], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    private static bool Spawn(string[] words, Player player)
    {
        float health;
        if (!TryNumber(words, 2, out health) || health <= 0f) return Say("usage: spawn NAME HEALTH [boss]");
        bool boss = words.Length > 3 && words[3].ToLowerInvariant() == "boss";
        Vector3 at = player != null ? player.transform.position : Vector3.zero;
        // In front of the player, side by side.
        at += new Vector3(2f * (s_spawned++ % 5) - 4f, 0f, 8f);
        Character.Spawn(words[1], health, boss, at);
        return Say("Spawned " + words[1] + (boss ? " (boss)" : "") + " with " + health.ToString(CultureInfo.InvariantCulture) + " health");
    }

    private static bool Hit(string[] words)
    {
        float damage;
        if (!TryNumber(words, 2, out damage)) return Say("usage: hit NAME DAMAGE");
        foreach (Character character in Character.GetAllCharacters())
        {
            if (character == null || character.IsPlayer() || character.IsDead()
                || !string.Equals(character.m_name, words[1], System.StringComparison.OrdinalIgnoreCase)) continue;
            character.Damage(damage);
            return Say(character.IsDead() ? character.m_name + " died"
                : character.m_name + ": " + Mathf.CeilToInt(character.GetHealth()) + "/" + Mathf.CeilToInt(character.GetMaxHealth()));
        }
        return Say("No creature named " + words[1]);
    }

    private static bool TakeHelm(Player player)
    {
        if (player == null) return Say("No player");
        Ship ship = Object.FindObjectOfType<Ship>();
        if (ship == null)
        {
            ship = new GameObject("Karve").AddComponent<Ship>();
            ship.transform.position = player.transform.position + new Vector3(0f, 0f, 3f);
        }
        Ship.SetLocalShip(ship);
        return Say("You take the helm of " + ship.name);
    }

    private static bool SetVital(string[] words, Player player)
    {
        float value;
        if (!TryNumber(words, 1, out value)) return Say("usage: " + words[0] + " VALUE");
        if (player == null) return Say("No player");
        switch (words[0].ToLowerInvariant())
        {
            case "stamina": player.SetStamina(value); break;
            case "adrenaline": player.SetAdrenaline(value); break;
            default: player.SetStagger(value); break;
        }
        return Say(words[0] + " set to " + value.ToString(CultureInfo.InvariantCulture));
    }

    // ---- show: the renderer's stand-in --------------------------------------------------------------------

    private static readonly Vector3[] corners = new Vector3[4];

    /// <summary>Prints each active object whose path contains the filter (every one when empty): path, screen rect,
    /// scale, text, and how it is drawn when not plainly (alpha, an image's colour, graphic switched off).</summary>
    public static void Describe(string filter)
    {
        var roots = new List<Transform>();
        foreach (Transform t in Object.FindObjectsOfType<Transform>(true))
            if (t.parent == null) roots.Add(t);
        roots.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
        int count = 0;
        foreach (Transform root in roots) count += Describe(root, null, filter ?? "", 1f);
        System.Console.WriteLine("(" + count + " shown)");
    }

    private static int Describe(Transform t, string parentPath, string filter, float groupAlpha)
    {
        if (!t.gameObject.activeSelf) return 0;
        string path = parentPath == null ? t.name : parentPath + "/" + t.name;
        CanvasGroup group = t.GetComponent<CanvasGroup>();
        if (group != null && group.enabled) groupAlpha = group.ignoreParentGroups ? group.alpha : groupAlpha * group.alpha;
        int count = 0;
        if (filter.Length == 0 || path.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) >= 0)
        {
            System.Console.WriteLine(DescribeOne(t, path, groupAlpha));
            count++;
        }
        for (int i = 0; i < t.childCount; i++) count += Describe(t.GetChild(i), path, filter, groupAlpha);
        return count;
    }

    private static string DescribeOne(Transform t, string path, float groupAlpha)
    {
        var line = new StringBuilder(path);
        var rect = t as RectTransform;
        if (rect == null)
        {
            Vector3 p = t.position;
            line.Append(" pos (").Append(N(p.x)).Append(", ").Append(N(p.y)).Append(", ").Append(N(p.z)).Append(')');
            Character character = t.GetComponent<Character>();
            if (character != null) line.Append(" health ").Append(N(character.GetHealth())).Append('/').Append(N(character.GetMaxHealth()));
            GameCamera camera = t.GetComponent<GameCamera>();
            if (camera != null) line.Append(" zoom ").Append(N(camera.m_distance));
            return line.ToString();
        }
        rect.GetWorldCorners(corners);
        line.Append(" [").Append(N(corners[0].x)).Append(", ").Append(N(corners[0].y)).Append(' ')
            .Append(N(corners[2].x - corners[0].x)).Append('x').Append(N(corners[2].y - corners[0].y)).Append(']');
        Vector3 s = rect.localScale;
        if (s.x != 1f || s.y != 1f) line.Append(" scale ").Append(s.x == s.y ? N(s.x) : N(s.x) + "x" + N(s.y));
        Graphic graphic = t.GetComponent<Graphic>();
        if (graphic != null)
        {
            float alpha = groupAlpha * graphic.canvasRenderer.GetAlpha() * graphic.color.a;
            if (!graphic.enabled) line.Append(" (off)");
            else if (alpha < 0.995f) line.Append(" alpha ").Append(alpha.ToString("0.00", CultureInfo.InvariantCulture));
        }
        else if (groupAlpha < 0.995f) line.Append(" alpha ").Append(groupAlpha.ToString("0.00", CultureInfo.InvariantCulture));
        Color c = graphic is Image && graphic.enabled ? graphic.color : Color.white;
        if (c.r < 0.995f || c.g < 0.995f || c.b < 0.995f) line.Append(" colour ").Append(Hex(c.r)).Append(Hex(c.g)).Append(Hex(c.b));
        TMP_Text text = graphic as TMP_Text;
        if (text != null && !string.IsNullOrEmpty(text.text))
            line.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"').Append(" size ").Append(N(text.fontSize));
        return line.ToString();
    }

    private static string Hex(float channel) => Mathf.RoundToInt(channel * 255f).ToString("X2");

    private static string N(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
}
