// Stand-in for the game's environment manager (EnvMan): the world's time of day, moving with the frames.
using UnityEngine;

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    /// <summary>Seconds in one game day.</summary>
    public float m_dayLengthSec = 1200f;
    private float m_dayFraction = 0.3f;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        m_dayFraction = Mathf.Repeat(m_dayFraction + Time.deltaTime / m_dayLengthSec, 1f);
    }

    /// <summary>0 at midnight, 0.25 at 06:00, 0.5 at noon.</summary>
    public float GetDayFraction() => m_dayFraction;

    public void SetTimeOfDay(float fraction)
    {
        m_dayFraction = Mathf.Repeat(fraction, 1f);
    }
}
