// Stand-in for the game's Character: a living creature or player in the world, with health, a name and death.
using System.Collections.Generic;
using UnityEngine;

public partial class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public bool m_boss;
    public float m_health = 100f;
    protected float m_maxHealth = 100f;
    protected bool m_dead;

    /// <summary>Every character in the world, players included.</summary>
    public static List<Character> GetAllCharacters() => s_characters;

    /// <summary>Puts a creature into the world at full health.</summary>
    public static Character Spawn(string name, float health, bool boss, Vector3 position)
    {
        Character character = new GameObject(name).AddComponent<Character>();
        character.m_name = name;
        character.m_boss = boss;
        character.transform.position = position;
        character.SetMaxHealth(health);
        character.SetHealth(health);
        return character;
    }

    protected virtual void Awake()
    {
        s_characters.Add(this);
    }

    protected virtual void OnDestroy()
    {
        s_characters.Remove(this);
    }

    public bool IsPlayer() => this is Player;

    public bool IsBoss() => m_boss;

    public bool IsDead() => m_dead;

    public float GetHealth() => m_health;

    public virtual float GetMaxHealth() => m_maxHealth;

    public void SetMaxHealth(float health)
    {
        m_maxHealth = health;
        m_health = Mathf.Min(m_health, GetMaxHealth());
    }

    public void SetHealth(float health)
    {
        m_health = Mathf.Clamp(health, 0f, GetMaxHealth());
    }

    public void Heal(float amount)
    {
        if (!m_dead)
        {
            SetHealth(m_health + amount);
        }
    }

    /// <summary>A hit: takes the damage off the health, and the character dies at 0.</summary>
    public void Damage(float damage)
    {
        if (m_dead || damage <= 0f)
        {
            return;
        }
        m_health = Mathf.Max(0f, m_health - damage);
        if (m_health <= 0f)
        {
            m_dead = true;
            OnDeath();
        }
    }

    /// <summary>A creature's body is gone at the end of the frame; the player overrides this.</summary>
    protected virtual void OnDeath()
    {
        Destroy(gameObject);
    }
}
