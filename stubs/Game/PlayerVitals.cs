// Stand-in for the game's player vitals (part of Player): stamina that regenerates after use (its maximum raised by
// food), eitr (its maximum from eitr food, so none without it), adrenaline and stagger that wear off; each computed
// from the value last set and the time since.
using UnityEngine;

public partial class Player
{
    public float m_maxStamina = 50f;
    public float m_staminaRegen = 20f;
    public float m_staminaRegenDelay = 1f;
    public float m_eitrRegen = 5f;
    public float m_maxAdrenaline = 100f;
    public float m_adrenalineDecay = 10f;
    public float m_staggerDecay = 0.5f;

    private float m_staminaAtSet = float.MaxValue, m_staminaSetTime;
    private float m_eitrAtSet = float.MaxValue, m_eitrSetTime;
    private float m_adrenalineAtSet, m_adrenalineSetTime;
    private float m_staggerAtSet, m_staggerSetTime;

    public float GetStamina() => Regen(m_staminaAtSet, m_staminaSetTime, m_staminaRegen, GetMaxStamina());
    public float GetMaxStamina() => m_maxStamina + GetFoodStamina();
    public void SetStamina(float value) { m_staminaAtSet = Mathf.Clamp(value, 0f, GetMaxStamina()); m_staminaSetTime = Time.time; }

    public float GetEitr() => Regen(m_eitrAtSet, m_eitrSetTime, m_eitrRegen, GetMaxEitr());
    public float GetMaxEitr() => GetFoodEitr();
    public void SetEitr(float value) { m_eitrAtSet = Mathf.Clamp(value, 0f, GetMaxEitr()); m_eitrSetTime = Time.time; }

    public float GetAdrenaline() => Mathf.Max(0f, m_adrenalineAtSet - (Time.time - m_adrenalineSetTime) * m_adrenalineDecay);
    public float GetMaxAdrenaline() => m_maxAdrenaline;
    public void SetAdrenaline(float value) { m_adrenalineAtSet = Mathf.Clamp(value, 0f, m_maxAdrenaline); m_adrenalineSetTime = Time.time; }

    /// <summary>0 to 1: how close the player is to being staggered.</summary>
    public float GetStaggerPercentage() => Mathf.Max(0f, m_staggerAtSet - (Time.time - m_staggerSetTime) * m_staggerDecay);
    public void SetStagger(float fraction) { m_staggerAtSet = Mathf.Clamp01(fraction); m_staggerSetTime = Time.time; }

    // Back up from the value set, after the delay, to max.
    private float Regen(float atSet, float since, float rate, float max)
        => Mathf.Min(max, atSet + Mathf.Max(0f, Time.time - since - m_staminaRegenDelay) * rate);
}
