using System;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace DraggableUI
{
    /// <summary>
    /// Two text clocks at the top center of the HUD: the time of day in the world, and the
    /// real clock, each under its own config switch. They are built under the HUD's root object.
    /// Game time is EnvMan.GetDayFraction.
    /// </summary>
    internal static class Clocks
    {
        public const string GameClockKey = "GameClock";
        public const string RealClockKey = "RealClock";

        const string GameClockName = "DraggableUI_GameClock";
        const string RealClockName = "DraggableUI_RealClock";

        // Distance from the top edge of the HUD root to the first clock.
        const float TopMargin = 12f;

        // Space between the two clocks.
        const float LineGap = 4f;

        // Padding around the measured text.
        const float WidthPadding = 8f;
        const float HeightPadding = 2f;

        /// <summary>
        /// Example: a day fraction of 0.5 gives minute 720, which formats as 12:00 or 12:00 PM.
        /// </summary>
        const int MinutesPerDay = 24 * 60;

        const string CaptionOpen = "<size=60%>";
        const string CaptionClose = "</size>\n";

        private static bool captions;
        private static bool twentyFourHour;
        private static int fontSize;
        private static bool notedMissingFont;

        private static readonly Clock gameClock = new Clock(
            GameClockKey, "In-game clock", GameClockName, "Game Time");

        private static readonly Clock realClock = new Clock(
            RealClockKey, "Real-world clock", RealClockName, "Real Time");

        private sealed class Clock
        {
            public readonly string Key;
            public readonly string Label;
            public readonly string ObjectName;
            public readonly string Caption;
            public TMP_Text Text;
            /// <summary>
            /// -1 never matches a real minute, so setting it forces the next Write to redraw and
            /// refit.
            /// </summary>
            public int Minute = -1;

            public Clock(string key, string label, string objectName, string caption)
            {
                Key = key;
                Label = label;
                ObjectName = objectName;
                Caption = caption;
            }

            public bool IsBuilt
            {
                get { return Text != null; }
            }
        }

        /// <summary>
        /// A (re)build of the HUD: every clock that is switched on is built fresh under the new HUD,
        /// and a clock switched off stays unbuilt.
        /// </summary>
        public static void Register(Hud hud)
        {
            // Old text objects belong to the previous HUD, so they are dropped before the settings
            // are read and new clocks are built.
            Forget();
            ReadSettings();
            if (Plugin.GameClock.Value)
            {
                Build(hud, gameClock);
            }
            if (Plugin.RealClock.Value)
            {
                Build(hud, realClock);
            }
        }

        /// <summary>Drops both clocks' text objects.</summary>
        public static void Forget()
        {
            gameClock.Text = null;
            gameClock.Minute = -1;
            realClock.Text = null;
            realClock.Minute = -1;
        }

        /// <summary>
        /// Every frame: syncs each clock's object with its switch, then writes the time when the minute has changed.
        /// </summary>
        public static void Tick()
        {
            Hud hud = Hud.instance;
            if (hud == null)
            {
                return;
            }

            // A settings change redraws both clocks on this frame.
            if (ReadSettings())
            {
                gameClock.Minute = -1;
                realClock.Minute = -1;
            }

            Sync(hud, gameClock, Plugin.GameClock.Value);
            Sync(hud, realClock, Plugin.RealClock.Value);

            if (gameClock.IsBuilt && gameClock.Text.gameObject.activeSelf && EnvMan.instance != null)
            {
                // Repeat wraps the fraction into [0,1), and the clamp guards against float edges
                // landing on 1440.
                float fraction = Mathf.Repeat(EnvMan.instance.GetDayFraction(), 1f);
                Write(gameClock, Mathf.Clamp((int)(fraction * MinutesPerDay), 0, MinutesPerDay - 1));
            }

            if (realClock.IsBuilt && realClock.Text.gameObject.activeSelf)
            {
                DateTime now = DateTime.Now;
                // Local system time, not UTC.
                Write(realClock, now.Hour * 60 + now.Minute);
            }
        }

        /// <summary>
        /// One clock's own object, kept in step with its switch: an unbuilt clock that is switched on
        /// is built now, a switch off only deactivates, and a size change reaches the font at once.
        /// </summary>
        private static void Sync(Hud hud, Clock clock, bool on)
        {
            if (!clock.IsBuilt)
            {
                if (on)
                {
                    Build(hud, clock);
                }
                return;
            }

            GameObject obj = clock.Text.gameObject;
            // A clock that is switched off stays built, so switching it back on only reactivates
            // it; Register rebuilds it only on a new HUD.
            if (obj.activeSelf != on)
            {
                obj.SetActive(on);
            }
            if (on && Mathf.Abs(clock.Text.fontSize - fontSize) > 0.01f)
            {
                clock.Text.fontSize = fontSize;
                clock.Minute = -1; // refit under the new size on the next write
            }
        }

        /// <summary>Writes one changed minute: the formatted text, then the fit.</summary>
        private static void Write(Clock clock, int minute)
        {
            // Skips both the text write and the preferred-size layout pass while the minute is
            // unchanged.
            if (minute == clock.Minute)
            {
                return;
            }

            clock.Minute = minute;
            clock.Text.text = Compose(clock, minute);
            Fit(clock.Text);
        }

        /// <summary>
        /// The label's text for one minute: bare time, or the clock's caption on a smaller first line above it.
        /// </summary>
        private static string Compose(Clock clock, int minute)
        {
            string time = Format(minute, twentyFourHour);
            if (!captions)
            {
                return time;
            }
            return CaptionOpen + clock.Caption + CaptionClose + time;
        }

        /// <summary>One minute's time text: 21:55 in the 24-hour style, else 09:55 PM (midnight and noon read as 12:00 AM and 12:00 PM).</summary>
        internal static string Format(int minuteOfDay, bool twentyFour)
        {
            // Expects 0 to 1439; minute 1439 gives 23:59 or 11:59 PM.
            int hour = minuteOfDay / 60;
            int minute = minuteOfDay % 60;
            if (twentyFour)
            {
                return hour.ToString("00", CultureInfo.InvariantCulture) + ":" + minute.ToString("00", CultureInfo.InvariantCulture);
            }

            int shown = hour % 12;
            if (shown == 0)
            {
                shown = 12;
            }
            return shown.ToString("00", CultureInfo.InvariantCulture) + ":" + minute.ToString("00", CultureInfo.InvariantCulture) + (hour < 12 ? " AM" : " PM");
        }

        /// <summary>Sizes the rect to the text just written.</summary>
        private static void Fit(TMP_Text text)
        {
            // Measures the composed text, caption tags included, so a caption line makes the rect
            // taller.
            Vector2 size = text.GetPreferredValues(text.text);
            text.rectTransform.sizeDelta = new Vector2(Mathf.Ceil(size.x + WidthPadding), Mathf.Ceil(size.y + HeightPadding));
        }

        /// <summary>
        /// Creates one clock's text object under the HUD's root, with the font of the HUD's own text
        /// when there is one, and registers it as a moveable element. Refuses, with a log line, when
        /// the HUD's root is missing.
        /// </summary>
        private static void Build(Hud hud, Clock clock)
        {
            RectTransform root = hud != null && hud.m_rootObject != null ? hud.m_rootObject.transform as RectTransform : null;
            if (root == null)
            {
                Plugin.Log.LogWarning(clock.Key + ": the HUD root was not found in this game version; the clock is skipped");
                return;
            }

            TMP_Text model = FindModelText(hud);

            GameObject obj = new GameObject(clock.ObjectName, typeof(RectTransform));
            // Kept inactive while it is parented and styled, then switched on before the fit so
            // TextMeshPro measures with its final settings.
            obj.SetActive(false);
            obj.transform.SetParent(root, false);
            obj.transform.SetAsLastSibling();

            TextMeshProUGUI text = obj.AddComponent<TextMeshProUGUI>();
            if (model != null)
            {
                text.font = model.font;
                text.fontSharedMaterial = model.fontSharedMaterial;
            }
            text.fontSize = fontSize;
            text.color = Color.white;
            text.alignment = TextAlignmentOptions.Center;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.overflowMode = TextOverflowModes.Overflow;
            text.enableAutoSizing = false;
            text.raycastTarget = false;

            RectTransform rect = text.rectTransform;
            rect.anchorMin = new Vector2(0.5f, 1f);
            rect.anchorMax = new Vector2(0.5f, 1f);
            rect.pivot = new Vector2(0.5f, 1f);
            rect.localScale = Vector3.one;
            // Minute 0 stands in only to get a realistic size; the -1 set below makes the first
            // Tick write the real time.
            text.text = Compose(clock, 0); // placeholder text for the first fit
            obj.SetActive(true);
            Fit(text);

            float top = -TopMargin;
            // The real clock sits one line below the game clock.
            if (clock == realClock)
            {
                // Uses the real clock's own fitted height. The game clock's height is not read, so
                // this assumes both are the same size.
                top -= rect.sizeDelta.y + LineGap;
            }
            rect.anchoredPosition = new Vector2(0f, top);
            clock.Text = text;
            clock.Minute = -1;
            // Add returning null means the element was not registered, so the object is removed
            // rather than left unmovable.
            if (ElementCatalog.Add(clock.Key, clock.Label, ElementKind.Hud, rect) == null)
            {
                UnityEngine.Object.Destroy(obj);
                clock.Text = null;
            }
        }

        /// <summary>
        /// The font's model: the hover text first, else the health text. Logs once when neither is there
        /// to copy from; the clocks then use TextMeshPro's own fallback font.
        /// </summary>
        private static TMP_Text FindModelText(Hud hud)
        {
            if (hud.m_hoverName != null && hud.m_hoverName.font != null)
            {
                return hud.m_hoverName;
            }

            if (hud.m_healthText != null && hud.m_healthText.font != null)
            {
                return hud.m_healthText;
            }

            if (!notedMissingFont)
            {
                notedMissingFont = true;
                Plugin.Log.LogWarning("Clocks: neither the hover name nor the health text has a font to copy (the game changed); the clocks use TextMeshPro's fallback font");
            }
            return null;
        }

        private static bool ReadSettings()
        {
            bool twentyFour = Plugin.ClockTwentyFourHour.Value;
            int size = Plugin.ClockFontSize.Value;
            bool capt = Plugin.ClockCaptions.Value;
            // Returns true only on a change, and the first call always counts as one because
            // fields start at false and 0.
            if (twentyFour == twentyFourHour && size == fontSize && capt == captions)
            {
                return false;
            }
            twentyFourHour = twentyFour;
            fontSize = size;
            captions = capt;
            return true;
        }
    }
}
