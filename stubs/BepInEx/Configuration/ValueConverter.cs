// Stand-in for BepInEx's config value conversion (BepInEx.Configuration): plain replacement written for this mod's host; not BepInEx's code.
using System;
using System.Globalization;

namespace BepInEx.Configuration
{
    internal static class ValueConverter
    {
        /// <summary>
        /// BepInEx also converts other numeric types, colours, vectors and key shortcuts, which
        /// this stub rejects.
        /// </summary>
        public static bool IsSupported(Type type) =>
            type.IsEnum || type == typeof(string) || type == typeof(bool) || type == typeof(int) || type == typeof(float);

        public static string Serialize(object value, Type type)
        {
            switch (value)
            {
                case null: return "";
                case bool b: return b ? "true" : "false";
                case IFormattable formattable when !type.IsEnum: return formattable.ToString(null, CultureInfo.InvariantCulture);
                // Strings are written unescaped, whereas BepInEx escapes backslashes and line
                // breaks.
                default: return value.ToString();
            }
        }

        public static bool TryDeserialize(string text, Type type, out object value)
        {
            value = null;
            text = (text ?? "").Trim();
            if (type == typeof(string))
            {
                value = text;
                return true;
            }
            if (type == typeof(bool) && bool.TryParse(text, out bool b))
            {
                value = b;
                return true;
            }
            if (type == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
            {
                value = i;
                return true;
            }
            if (type == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
            {
                value = f;
                return true;
            }
            if (type.IsEnum && Enum.TryParse(type, text, true, out object e)
                && (Enum.IsDefined(type, e) || type.IsDefined(typeof(FlagsAttribute), false)))
            {
                value = e;
                return true;
            }
            return false;
        }
    }
}
