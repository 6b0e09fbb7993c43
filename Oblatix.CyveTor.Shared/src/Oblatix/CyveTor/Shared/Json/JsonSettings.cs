using Newtonsoft.Json;

namespace Oblatix.CyveTor.Shared.Json
{
    public static class JsonSettings
    {
        /// <summary>
        /// Dates are kept as UTC round-trip text and null members are left out.
        /// </summary>
        public static JsonSerializerSettings Default { get; } = new JsonSerializerSettings
        {
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            NullValueHandling = NullValueHandling.Ignore,
        };
    }
}
