using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Oblatix.CyveTor.Shared.Json;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// How documents of type T are stored: their document type, where the id, index value, key,
    /// timestamp and update time come from, and which members stay out of the stored content.
    /// Without SetDocumentType the type's name is the document type; without DisableSequence new
    /// documents take their id from the sequence.
    /// </summary>
    public class DocumentConfiguration<T>
    {
        private readonly HashSet<string> _doNotSerialize = new HashSet<string>();
        private Func<T, string> _getId;
        private Func<T, string> _getIndex;
        private Func<T, string> _getKey;
        private Func<T, string> _getTimestamp;
        private Func<string, string> _nextTimestamp;
        private Func<T, DateTime> _getUpdatedUtcTime;
        private Func<T, DocumentMetadata, T> _updateDocumentMetadata;
        private JsonSerializerSettings _serializerSettings;

        public string DocumentType { get; private set; } = typeof(T).Name;

        public bool UseSequence { get; private set; } = true;

        public bool HasComputedKey => _getKey != null;

        public DocumentConfiguration<T> SetDocumentType(string documentType)
        {
            DocumentType = documentType;
            return this;
        }

        public DocumentConfiguration<T> SetId<TValue>(Expression<Func<T, TValue>> id, bool doNotSerialize)
        {
            _getId = ToText(id, doNotSerialize);
            return this;
        }

        public DocumentConfiguration<T> SetIndex<TValue>(Expression<Func<T, TValue>> index, bool doNotSerialize)
        {
            _getIndex = ToText(index, doNotSerialize);
            return this;
        }

        public DocumentConfiguration<T> SetComputedKey(Func<T, string> getKey)
        {
            _getKey = getKey;
            return this;
        }

        /// <summary>
        /// getTimestamp reads the timestamp a document was loaded with; nextTimestamp makes the
        /// timestamp written in its place. An update succeeds only while the stored timestamp is
        /// still the one read.
        /// </summary>
        public DocumentConfiguration<T> SetComputedTimestamp(Func<T, string> getTimestamp, Func<string, string> nextTimestamp)
        {
            _getTimestamp = getTimestamp;
            _nextTimestamp = nextTimestamp;
            return this;
        }

        public DocumentConfiguration<T> SetUpdatedUtcTime(Expression<Func<T, DateTime>> updatedUtcTime, bool doNotSerialize)
        {
            _getUpdatedUtcTime = updatedUtcTime.Compile();
            if (doNotSerialize)
                DoNotSerialize(updatedUtcTime);
            return this;
        }

        public DocumentConfiguration<T> DoNotSerialize<TValue>(Expression<Func<T, TValue>> member)
        {
            _doNotSerialize.Add(GetMemberName(member));
            _serializerSettings = null;
            return this;
        }

        public DocumentConfiguration<T> DisableSequence()
        {
            UseSequence = false;
            return this;
        }

        /// <summary>
        /// Copies the stored metadata into a loaded document.
        /// </summary>
        public DocumentConfiguration<T> SetUpdateDocumentMetadata(Func<T, DocumentMetadata, T> updateDocumentMetadata)
        {
            _updateDocumentMetadata = updateDocumentMetadata;
            return this;
        }

        public string GetId(T document) => _getId?.Invoke(document);

        public string GetIndex(T document) => _getIndex?.Invoke(document);

        public string GetKey(T document) => _getKey?.Invoke(document);

        /// <summary>
        /// The timestamp the document was loaded with; null for a new document or without a
        /// computed timestamp.
        /// </summary>
        public string GetTimestamp(T document) => _getTimestamp?.Invoke(document);

        /// <summary>
        /// The timestamp to write after the given one; a new document starts after sequence 0.
        /// Without a computed timestamp every write gets a new unique value.
        /// </summary>
        public string NextTimestamp(string timestamp)
        {
            if (_nextTimestamp == null)
                return Guid.NewGuid().ToString("N");

            return _nextTimestamp(timestamp ?? new RandomSequence(0, 0).Format());
        }

        /// <summary>
        /// The document's update time, or now when it has none.
        /// </summary>
        public DateTime GetUpdatedUtcTime(T document)
        {
            var value = _getUpdatedUtcTime?.Invoke(document) ?? default(DateTime);
            return value == default(DateTime) ? DateTime.UtcNow : value;
        }

        public string Serialize(T document)
        {
            return JsonConvert.SerializeObject(document, GetSerializerSettings());
        }

        public T Load(string content, DocumentMetadata metadata)
        {
            var document = JsonConvert.DeserializeObject<T>(content, GetSerializerSettings());
            return _updateDocumentMetadata == null ? document : _updateDocumentMetadata(document, metadata);
        }

        private JsonSerializerSettings GetSerializerSettings()
        {
            if (_serializerSettings == null)
            {
                var settings = new JsonSerializerSettings
                {
                    DateFormatHandling = JsonSettings.Default.DateFormatHandling,
                    DateTimeZoneHandling = JsonSettings.Default.DateTimeZoneHandling,
                    NullValueHandling = JsonSettings.Default.NullValueHandling,
                    ContractResolver = new IgnoringContractResolver(new HashSet<string>(_doNotSerialize)),
                };
                _serializerSettings = settings;
            }

            return _serializerSettings;
        }

        private Func<T, string> ToText<TValue>(Expression<Func<T, TValue>> member, bool doNotSerialize)
        {
            if (doNotSerialize)
                DoNotSerialize(member);

            var get = member.Compile();
            return document => Convert.ToString(get(document), CultureInfo.InvariantCulture);
        }

        private static string GetMemberName(LambdaExpression expression)
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            return ((MemberExpression)body).Member.Name;
        }

        private class IgnoringContractResolver : DefaultContractResolver
        {
            private readonly HashSet<string> _ignored;

            public IgnoringContractResolver(HashSet<string> ignored)
            {
                _ignored = ignored;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (_ignored.Contains(member.Name))
                    property.Ignored = true;
                return property;
            }
        }
    }
}
