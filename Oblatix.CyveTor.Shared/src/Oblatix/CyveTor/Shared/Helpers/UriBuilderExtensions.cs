using System;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class UriBuilderExtensions
    {
        /// <summary>
        /// Appends name=value to the query; a null value leaves the query unchanged.
        /// </summary>
        public static UriBuilder WithQueryParameter(this UriBuilder builder, string name, string value)
        {
            if (value == null) return builder;

            var query = builder.Query.TrimStart('?');
            var parameter = QueryStringHelper.UrlEncode(name) + "=" + QueryStringHelper.UrlEncode(value);
            builder.Query = query.Length == 0 ? parameter : query + "&" + parameter;
            return builder;
        }
    }
}
