// Part of the BepInEx stand-in (its TomlTypeConverter): turns setting values into the .cfg text and back.
using System;
using System.Globalization;

namespace BepInEx.Configuration
{
    public static class TomlTypeConverter
    {
        public static string ConvertToString(object value, Type type)
        {
            if (type == typeof(bool)) return (bool)value ? "true" : "false";
            if (value is IFormattable formattable && !type.IsEnum) return formattable.ToString(null, CultureInfo.InvariantCulture);
            return value?.ToString() ?? "";
        }

        public static object ConvertToValue(string text, Type type)
        {
            text = text.Trim();
            // Strings are used as written; BepInEx's converter escapes and unescapes backslashes,
            // quotes and line breaks in them.
            if (type == typeof(string)) return text;
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
