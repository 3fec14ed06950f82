using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DraggableUI
{
    /// <summary>
    /// The world-space enemy health bars. Each of these is optional: a per-axis stretch of the normal
    /// creature bar, a health number beside it, and hiding the background card behind the bars. Boss bars
    /// are not stretched. Pieces are found by name, so a game version that renames one skips it quietly.
    /// </summary>
    internal static class EnemyBars
    {
        private const string LabelName = "DraggableUI_HealthNumbers";
        private const string DarkenName = "darken";
        private const string BackgroundName = "bkg";

        // How far the name is raised when the bar is stretched or numbered.
        private const float NameRaise = 2f;

        /// <summary>Bumped when any setting changes, so every bar redoes its look once.</summary>
        private static int signature;

        private static bool sizeOn;
        private static bool numbersOn;

        private static bool hideOn;

        private static int numberSize;
        private static int bossNumberSize;

        private static bool notedMissingParts;

        /// <summary>
        /// Runs after EnemyHud.UpdateHuds. The look of each bar is redone on a settings change or when
        /// the bar is first seen, and the numbers are written while they are switched on.
        /// </summary>
        public static void AfterUpdateHuds(EnemyHud hud)
        {
            ReadSettings();

            // With every feature off, bars never seen before are skipped. Bars already tracked
            // still run, so their look can be undone.
            bool any = sizeOn || numbersOn || hideOn;

            foreach (KeyValuePair<Character, EnemyHud.HudData> entry in hud.m_huds)
            {
                EnemyHud.HudData data = entry.Value;
                // Mounts and players are left alone, and so are entries whose character or GUI has
                // been destroyed.
                if (data == null || data.m_character == null || data.m_gui == null || data.m_isMount || data.m_character.IsPlayer())
                {
                    continue;
                }

                BarState state;
                if (!states.TryGetValue(data, out state))
                {
                    if (!any)
                    {
                        continue; // nothing is configured: this bar is not examined at all
                    }
                    // A ConditionalWeakTable lets the state go when the game drops its HudData, so
                    // destroyed bars leave nothing behind.
                    state = states.GetValue(data, newState);
                }
                bool boss = data.m_character.IsBoss();

                // A new state starts at -1 and signature starts at 0, so each bar gets its look
                // done once even before any settings change.
                if (state.Signature != signature)
                {
                    state.Signature = signature;
                    // The look is redone from the captured baseline once per settings change.
                    ApplyLook(data, state, boss);
                }

                if (numbersOn && data.m_gui.activeSelf)
                {
                    WriteNumbers(data, state, boss);
                }
            }
        }

        /// <summary>
        /// The bar's own size, the name label's raise, and the background pieces' visibility, each
        /// set from the baseline captured on the first pass, so a settings change can be undone.
        /// </summary>
        private static void ApplyLook(EnemyHud.HudData data, BarState state, bool boss)
        {
            Transform health = HealthRoot(data);
            if (health != null)
            {
                RectTransform nameRect = data.m_name != null ? data.m_name.rectTransform : null;
                // Captured on the first pass only, before this mod changes anything, so the stock
                // scale and name position can be restored later.
                if (!state.Captured)
                {
                    state.Captured = true;
                    state.HealthScale = health.localScale;
                    state.NamePosition = nameRect != null ? nameRect.anchoredPosition : Vector2.zero;
                }

                if (!boss)
                {
                    if (sizeOn)
                    {
                        // Multiplies the captured baseline rather than the current scale, so
                        // reapplying does not compound. Example: a baseline of 1 with settings 1.5
                        // and 0.5 gives (1.5, 0.75).
                        health.localScale = new Vector3(state.HealthScale.x * scaleX, state.HealthScale.y * scaleY, state.HealthScale.z);
                        state.Sized = true;
                    }
                    else if (state.Sized)
                    {
                        health.localScale = state.HealthScale; // back to the stock size exactly
                        state.Sized = false;
                    }

                    bool raise = sizeOn || numbersOn;
                    // The raise is added to or taken from the captured position and applied only
                    // on a change, so it never stacks.
                    if (nameRect != null && raise != state.NameRaised)
                    {
                        nameRect.anchoredPosition = raise ? state.NamePosition + new Vector2(0f, NameRaise) : state.NamePosition;
                        state.NameRaised = raise;
                    }
                }

                // Tracked per bar, so the images are toggled only when the wanted state differs
                // from what this bar last got.
                if (hideOn != state.BackgroundHidden)
                {
                    ShowImage(health, DarkenName, !hideOn);
                    ShowImage(health, BackgroundName, !hideOn);
                    state.BackgroundHidden = hideOn;
                }

                // A label is created lazily by WriteNumbers, so bars that never showed numbers
                // have none to resize or hide.
                if (state.Label != null)
                {
                    if (numbersOn)
                    {
                        state.Label.fontSize = boss ? bossNumberSize : numberSize;
                    }
                    else if (state.Label.gameObject.activeSelf)
                    {
                        state.Label.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>The same number is never written twice in a row, so the text stays untouched while the health is not moving.</summary>
        private static void WriteNumbers(EnemyHud.HudData data, BarState state, bool boss)
        {
            TMP_Text label = state.Label;
            if (label == null)
            {
                label = CreateLabel(data, boss);
                if (label == null)
                {
                    return; // nothing to put the number on this game version (CreateLabel logged it once)
                }
                state.Label = label;
                // MinValue never equals a real ceiling health, so the first pass always writes
                // text.
                state.Health = int.MinValue;
            }
            if (!label.gameObject.activeSelf)
            {
                label.gameObject.SetActive(true);
            }

            // Rounded up, so a creature with 0.2 health left reads 1 rather than 0.
            int health = Mathf.CeilToInt(data.m_character.GetHealth());
            int maximum = Mathf.CeilToInt(data.m_character.GetMaxHealth());
            if (health != state.Health || maximum != state.MaxHealth)
            {
                state.Health = health;
                state.MaxHealth = maximum;
                // current/maximum, no spaces, invariant digits without separators
                label.text = health.ToString(CultureInfo.InvariantCulture) + "/" + maximum.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>A copy of the creature's name label, placed on the health bar's own rect, that shows the health numbers.</summary>
        private static TMP_Text CreateLabel(EnemyHud.HudData data, bool boss)
        {
            TMP_Text source = data.m_name;
            RectTransform healthRect = HealthRoot(data) as RectTransform;
            if (source == null || healthRect == null)
            {
                if (!notedMissingParts)
                {
                    notedMissingParts = true;
                    Plugin.Log.LogWarning(
                        "Enemy bars: a creature's HUD has no name label or no \"Health\" object to put the health numbers on (the game changed); the numbers are skipped");
                }
                return null;
            }

            // Cloned from the name label so it inherits the font and material, then reset because
            // the clone also copies the name's text and state.
            TextMeshProUGUI label = UnityEngine.Object.Instantiate(data.m_name, data.m_name.transform.parent);
            label.name = LabelName;
            label.gameObject.SetActive(true);
            label.enabled = true;
            label.text = string.Empty;
            label.color = Color.white;
            label.alignment = TextAlignmentOptions.Center;
            label.enableAutoSizing = false;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.raycastTarget = false;
            label.fontSize = boss ? bossNumberSize : numberSize;

            // placed on the health bar's own rect
            RectTransform rect = label.rectTransform;
            rect.anchorMin = healthRect.anchorMin;
            rect.anchorMax = healthRect.anchorMax;
            rect.pivot = healthRect.pivot;
            // Only the anchors, pivot and position are copied, so the label keeps the size of the
            // cloned name rect.
            rect.anchoredPosition = healthRect.anchoredPosition;
            return label;
        }

        /// <summary>The parent of the fast health bar: the transform that is stretched and that holds the background pieces.</summary>
        private static Transform HealthRoot(EnemyHud.HudData data)
        {
            return data.m_healthFast != null ? data.m_healthFast.transform.parent : null;
        }

        private static void ShowImage(Transform health, string childName, bool show)
        {
            Transform child = health.Find(childName);
            Image image = child != null ? child.GetComponent<Image>() : null;
            if (image != null)
            {
                image.enabled = show;
            }
        }

        private static void ReadSettings()
        {
            float width = Plugin.EnemyBarScale.Value;
            // The height setting multiplies the width. Example: 1.5 and 0.5 give a height of 0.75.
            float height = width * Plugin.EnemyBarHeightScale.Value;

            // either axis off 1 counts as a stretch; exactly 1 on both axes writes nothing
            bool sized = width != 1f || height != 1f;
            bool hidden = Plugin.EnemyBarHideBackground.Value;
            bool numbers = Plugin.EnemyHealthNumbers.Value;
            int size = Plugin.EnemyHealthNumberSize.Value;
            int bossSize = Plugin.BossHealthNumberSize.Value;

            // Every field is compared, so a change in size or number size alone also bumps the
            // signature and restyles every bar.
            if (sized != sizeOn || hidden != hideOn || numbers != numbersOn || width != scaleX || height != scaleY || size != numberSize || bossSize != bossNumberSize)
            {
                sizeOn = sized;
                hideOn = hidden;
                numbersOn = numbers;
                scaleX = width;
                scaleY = height;
                numberSize = size;
                bossNumberSize = bossSize;
                signature++;
            }
        }

        private static readonly ConditionalWeakTable<EnemyHud.HudData, BarState> states = new ConditionalWeakTable<EnemyHud.HudData, BarState>();
        private static readonly ConditionalWeakTable<EnemyHud.HudData, BarState>.CreateValueCallback newState = key => new BarState();

        private static float scaleX = 1f;
        private static float scaleY = 1f;

        private sealed class BarState
        {
            public bool Captured;
            public Vector3 HealthScale;
            public Vector2 NamePosition;
            public bool Sized;
            public bool NameRaised;
            public bool BackgroundHidden;
            public TMP_Text Label;
            public int Signature = -1;
            public int Health = int.MinValue;
            public int MaxHealth = int.MinValue;
        }
    }
}
