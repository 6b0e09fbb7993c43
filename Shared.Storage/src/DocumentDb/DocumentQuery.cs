using System.Collections.Generic;
using System.Linq;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// Selects documents of one type; each With... narrows the query and returns a new one. A
    /// null list does not filter.
    /// </summary>
    public class DocumentQuery
    {
        /// <summary>
        /// This query narrows nothing; start from it and chain the With methods.
        /// </summary>
        public static DocumentQuery All { get; } = new DocumentQuery();

        public string[] Ids { get; private set; }

        public string[] Keys { get; private set; }

        public string[] Indexes { get; private set; }

        public string[] Owners { get; private set; }

        public string Timestamp { get; private set; }

        public DocumentQuery WithIds(params string[] ids)
        {
            return With(q => q.Ids = ids);
        }

        public DocumentQuery WithIds(IEnumerable<string> ids)
        {
            return WithIds(ids.ToArray());
        }

        public DocumentQuery WithKeys(params string[] keys)
        {
            return With(q => q.Keys = keys);
        }

        public DocumentQuery WithIndex(params string[] indexes)
        {
            return With(q => q.Indexes = indexes);
        }

        public DocumentQuery WithTimestamp(string timestamp)
        {
            return With(q => q.Timestamp = timestamp);
        }

        private DocumentQuery With(System.Action<DocumentQuery> set)
        {
            // MemberwiseClone is shallow, so the arrays passed in are shared rather than copied.
            // Changing one after the call changes the query.
            var query = (DocumentQuery)MemberwiseClone();
            set(query);
            return query;
        }
    }
}
