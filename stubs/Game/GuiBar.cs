// Stand-in for the game's GuiBar: a bar whose fill child (m_bar) is as wide as the value's share of m_width.
using UnityEngine;
using UnityEngine.UI;

public class GuiBar : MonoBehaviour
{
    public RectTransform m_bar;
    /// <summary>Width of the full bar; 0 takes the bar's own width the first time a value is set.</summary>
    public float m_width;
    private float m_value = 1f;
    private float m_maxValue = 1f;

    public void SetMaxValue(float max)
    {
        m_maxValue = max;
        SetValue(m_value);
    }

    public float GetMaxValue() => m_maxValue;

    public void SetValue(float value)
    {
        m_value = value;
        if (m_bar == null)
        {
            return;
        }
        if (m_width <= 0f)
        {
            m_width = m_bar.sizeDelta.x;
        }
        float share = m_maxValue > 0f ? Mathf.Clamp01(value / m_maxValue) : 0f;
        m_bar.sizeDelta = new Vector2(m_width * share, m_bar.sizeDelta.y);
    }

    public float GetValue() => m_value;

    public void SetColor(Color color)
    {
        Image image = m_bar != null ? m_bar.GetComponent<Image>() : null;
        if (image != null)
        {
            image.color = color;
        }
    }

    public Color GetColor()
    {
        Image image = m_bar != null ? m_bar.GetComponent<Image>() : null;
        return image != null ? image.color : Color.white;
    }
}
