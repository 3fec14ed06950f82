using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace DraggableUI.Tests
{
    /// <summary>Jobs 11 to 15: clocks, enemy bars, item-slot stars and durability colours, animated HUD bars, ship controls.</summary>
    public class HudFeaturesTests
    {
        // The first `show` line that contains the part.
        private static string Line(string shown, string part) => shown.Split('\n').First(l => l.Contains(part)).Trim();

        // Where `draggableui where` says the piece is, after the lines given.
        private static Vector2 At(HostSession host, string key, params string[] before)
        {
            host.Run(before);
            Match m = Regex.Match(host.Run("draggableui where"), "DraggableUI: " + key + @": at \((\S+), (\S+)\)");
            return new Vector2(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void ClocksShowGameAndRealTimeAndMoveInEditMode()
        {
            using var host = new HostSession();
            Func<string> now = () => "Real Time</size>\\n" + DateTime.Now.ToString("hh:mm tt", CultureInfo.InvariantCulture) + "\"";
            string before = now(), shown = host.Run("time 0.25", "show Clock"), real = Line(shown, "RealClock");
            Assert.Contains("DraggableUI_GameClock [911, 1026 98x42] \"<size=60%>Game Time</size>\\n06:00 AM\" size 20", shown);
            Assert.True(real.Contains(before) || real.Contains(now()), real);

            // The layout panel covers the top of the real clock's box in edit mode.
            host.Run("key F4", "drag 960 1047 400 800", "drag 960 988 1500 800", "key F4");
            Assert.True(At(host, "GameClock").x < -300f && At(host, "RealClock").x > 300f);
        }

        [Fact]
        public void ClockHoursFollowTwentyFourHourAndCaptions()
        {
            using var h24 = new HostSession();
            Assert.Contains("\\n12:00 AM\"", h24.Run("time 0", "show GameClock"));
            Assert.Contains("\\n12:00 PM\"", h24.Run("time 0.5", "show GameClock"));
            Assert.Contains("\\n01:00 PM\"", h24.Run("time 0.5417", "show GameClock"));
            // Changed while the game runs: the clocks read their settings every frame.
            h24.Run("setting [Clocks] TwentyFourHour = true", "setting [Clocks] Captions = false");
            Assert.Contains("DraggableUI_GameClock [931, 1046 58x22] \"00:00\" size 20", h24.Run("time 0", "show GameClock"));
            Assert.Contains("\"18:00\"", h24.Run("time 0.75", "show GameClock"));
            Assert.Matches("\"\\d\\d:\\d\\d\" size 20$", Line(h24.Run("show RealClock"), "RealClock"));
        }

        [Fact]
        public void EnemyBarsAreStretchedBacklessAndNumbered()
        {
            using var host = new HostSession();
            host.Run("spawn Boar 60", "spawn Eikthyr 500 boss", "hit Boar 15");
            string bars = host.Run("show EnemyHud");
            Assert.EndsWith("scale 1.1x1.65", Line(bars, "Boar/Health "));
            Assert.EndsWith("(off)", Line(bars, "Boar/Health/bkg"));
            Assert.EndsWith("\"45/60\" size 11", Line(bars, "Boar/DraggableUI_HealthNumbers"));
            Assert.EndsWith("\"500/500\" size 18", Line(bars, "Eikthyr/DraggableUI_HealthNumbers"));
            Assert.DoesNotContain("scale", Line(bars, "Eikthyr/Health "));
        }

        [Fact]
        public void SlotsShowQualityStarsAndDurabilityColours()
        {
            using var host = new HostSession();
            // The player starts with a quality-3 sword at 60 % durability in (0, 0), hotbar key 1.
            string cell = host.Run("key Tab", "show PlayerGrid/Root/Element (0, 0)/");
            Assert.EndsWith("\"<size=11>★★★</size>\" size 14", Line(cell, "/quality"));
            Assert.EndsWith("colour BABA09", Line(cell, "/durability/bar"));
            string slot = host.Run("show HotKeyBar/Slot1/");
            Assert.EndsWith("\"★★★\" size 11", Line(slot, "DraggableUI_QualityStars"));
            Assert.EndsWith("colour BABA09", Line(slot, "/durability/bar"));
        }

        [Fact]
        public void DurabilityBandsAndStarsFromLevelFive()
        {
            using var host = new HostSession();
            // Green down to 75 %, yellow to 50 %, orange to 25 %, red below; a broken item keeps the game's red.
            host.Run("key Tab");
            foreach (var (percent, colour) in new[] { ("75", "1EBA09"), ("50", "BABA09"), ("25", "BA5909"), ("10", "BA0909"), ("0", "FF0000") })
            {
                string bar = "Element " + Regex.Match(host.Run("give SwordBronze 1 2 " + percent), @"\(\d, \d\)").Value + "/durability/bar";
                Assert.EndsWith("colour " + colour, Line(host.Run("show " + bar), bar));
            }

            // No item of the stand-in's catalogue goes past quality 4: the sword is upgraded in place.
            ItemDrop.ItemData sword = Player.m_localPlayer.GetInventory().GetItemAt(0, 0);
            sword.m_quality = 4;
            Assert.Contains("\"<size=11>★★★★</size>\"", host.Run("frames 1", "show Element (0, 0)/quality"));
            sword.m_quality = 5;
            Assert.Contains("\"<size=11><size=10>5</size>x★</size>\"", host.Run("frames 1", "show Element (0, 0)/quality"));
            Assert.Contains("\"<size=10>5</size>x★\"", host.Run("show Slot1/DraggableUI_QualityStars"));
        }

        [Fact]
        public void MovedBarsKeepTheirPlacePlusTheGamesShiftAndShowInEditMode()
        {
            using var host = new HostSession();
            // The adrenaline bar stays where it was put with no adrenaline, while it is up and after it wears off.
            host.Run("key F4", "drag 960 151 1360 151");
            Assert.Contains("hudroot/AdrenalineBar [1169, 145 ", host.Run("show hudroot/AdrenalineBar"));
            host.Run("key F4", "adrenaline 30", "frames 5");
            Assert.Contains("hudroot/AdrenalineBar [1169, 145 ", host.Run("show hudroot/AdrenalineBar"));
            Assert.Contains("hudroot/AdrenalineBar [1169, 145 ", host.Run("frames 900", "show hudroot/AdrenalineBar"));

            host.Run("key F4", "drag 960 129 960 400", "key F4");
            Vector2 moved = At(host, "StaminaBar");
            Assert.True(moved.y > 300f);
            // The eitr bar's shift belongs to the game's own layout (src BarSupport): a moved bar stays put.
            Assert.Contains("hudroot/EitrBar [", host.Run("give YggdrasilPorridge", "use YggdrasilPorridge", "show hudroot/EitrBar"));
            Assert.Equal(moved, At(host, "StaminaBar"));
            // At the helm the game raises the bar by 40; the moved bar rises with it.
            host.Run("helm");
            Assert.Equal(moved + new Vector2(0f, 40f), At(host, "StaminaBar"));
            host.Run("leavehelm", "frames 150");
            Assert.EndsWith("alpha 0.00", Line(host.Run("show hudroot/StaminaBar"), "StaminaBar "));
            host.Run("key F4", "frames 30");
            Assert.DoesNotContain("alpha", Line(host.Run("show hudroot/StaminaBar"), "StaminaBar "));
        }

        [Fact]
        public void ShipControlsStayWhereTheyWerePut()
        {
            using var host = new HostSession();
            host.Run("helm");
            Vector2 first = At(host, "ShipControls");
            Assert.Equal(first, At(host, "ShipControls", "frames 30"));
            // The overlay covers the controls' rudder and speed text, left of the root's centre.
            FormattableString drag = $"drag {first.x - 35f} {first.y} {first.x - 35f} {first.y + 200f}";
            host.Run("key F4", FormattableString.Invariant(drag), "key F4");
            Vector2 put = At(host, "ShipControls");
            Assert.True(put.y > first.y + 100f);
            Assert.Equal(put, At(host, "ShipControls", "frames 30"));
        }

        [Fact]
        public void ShipControlsFollowTheSwayingHelmPlusTheOffset()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(dir, "privozo.draggableui.layouts.json"),
                "{\"version\":3,\"layouts\":{\"Default\":{\"ShipControls\":{\"x\":200,\"y\":180,\"scale\":1}}}}");
            using var host = new HostSession(dir, configText: "[ShipControls]\nFollowHelm = true\n");
            host.Run("helm");
            var root = (RectTransform)Hud.instance.m_shipControlsRoot.transform;
            Vector2 first = root.anchoredPosition;
            for (int i = 0; i < 2; i++, host.Run("frames 30"))
            {
                Vector3 helm = GameCamera.instance.WorldToScreen(Ship.GetLocalShip().GetHelmPoint());
                Assert.True((root.anchoredPosition - new Vector2(helm.x + 200f, helm.y + 180f)).magnitude < 0.01f);
            }
            Assert.True((root.anchoredPosition - first).magnitude > 5f);
        }
    }
}
