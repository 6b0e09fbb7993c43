using System;
using System.Globalization;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// Turns stored setting values into the type a reader asks for.
    /// </summary>
    public static class SettingsConverter
    {
        public static IGlobalAppSettingsSnapshot GetSnapshot(GlobalAppSettings globalAppSettings)
        {
            return globalAppSettings.GetSnapshot();
        }

        public static T Convert<T>(object value)
        {
            if (value == null)
                return default(T);
            // Checked in order: the exact type, then a JSON token, then enums, then IConvertible
            // values.
            if (value is T typed)
                return typed;
            if (value is Newtonsoft.Json.Linq.JToken token)
                return token.ToObject<T>();

            var targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (targetType.IsEnum)
            {
                // Enum names are matched case-insensitively and numbers by value, e.g. "debug" or
                // 3.
                return (T)(value is string name
                    ? Enum.Parse(targetType, name, true)
                    : Enum.ToObject(targetType, value));
            }
            if (value is IConvertible)
                return (T)System.Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);

            throw new InvalidCastException($"A setting of type {value.GetType()} cannot be read as {typeof(T)}.");
        }
    }
}
