// Stand-in for BepInEx's KeyboardShortcut: a main key plus modifier keys, written as "H + LeftControl".
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public readonly struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);

        private readonly KeyCode[] modifiers;

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers { get { return modifiers ?? Array.Empty<KeyCode>(); } }

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            this.modifiers = mainKey == KeyCode.None || modifiers == null
                ? Array.Empty<KeyCode>()
                : modifiers.Where(k => k != KeyCode.None && k != mainKey).Distinct().ToArray();
        }

        /// The text ToString writes; anything else gives Empty.
        public static KeyboardShortcut Deserialize(string text)
        {
            var keys = new List<KeyCode>();
            // This stub splits only on '+' and returns Empty without a log line; BepInEx's
            // Deserialize also splits on spaces, commas, semicolons and bars, and logs an error
            // when a name fails.
            foreach (string part in (text ?? "").Split('+'))
            {
                string name = part.Trim();
                if (name.Length == 0 || char.IsDigit(name[0]) || name[0] == '-'
                    || !Enum.TryParse(name, true, out KeyCode key) || !Enum.IsDefined(key))
                {
                    return Empty;
                }
                keys.Add(key);
            }
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }

        public override string ToString()
        {
            return string.Join(" + ", new[] { MainKey }.Concat(Modifiers));
        }

        public bool Equals(KeyboardShortcut other)
        {
            return MainKey == other.MainKey && Modifiers.OrderBy(k => k).SequenceEqual(other.Modifiers.OrderBy(k => k));
        }

        public override bool Equals(object obj)
        {
            return obj is KeyboardShortcut other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Modifiers.Aggregate((int)MainKey, (hash, k) => hash ^ (int)k * 397);
        }
    }
}
