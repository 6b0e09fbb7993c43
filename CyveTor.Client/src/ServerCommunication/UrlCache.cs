using System.Collections.Concurrent;

namespace CyveTor.Client.ServerCommunication {
    /// <summary>
    /// Links found on the server, by server URL, timeline key and link relation, so later calls can skip
    /// the lookups that found them.
    /// </summary>
    public class UrlCache {
        public string GetTimelineUrl(string serverUrl, string timelineKey, string rel) {
            string url;
            return _urls.TryGetValue(Key(serverUrl, timelineKey, rel), out url) ? url : null;
        }

        public void AddTimelineUrl(string serverUrl, string timelineKey, string rel, string url) {
            if (url == null) return;
            _urls[Key(serverUrl, timelineKey, rel)] = url;
        }

        public void RemoveTimelineUrl(string serverUrl, string timelineKey, string rel) {
            _urls.TryRemove(Key(serverUrl, timelineKey, rel), out _);
        }

        private static string Key(string serverUrl, string timelineKey, string rel) => serverUrl + "\n" + timelineKey + "\n" + rel;

        private readonly ConcurrentDictionary<string, string> _urls = new ConcurrentDictionary<string, string>();
    }
}
