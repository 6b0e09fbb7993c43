// Replacement of the CyveTor synchronization server that CyveTor.Client talks to. Written from the
// requests CyveTor.Client sends (ServerApiV3, ServerApiV2, the ServerHttp* layer): the anonymous home probe answering 401
// with a WWW-Authenticate challenge and the home body, the OAuth password grant, timelines with their change
// logs (the expected-last-change check included), environments, screenshots and the V2 tag combination list
// and client state. It keeps in memory what it is sent, so what one client pushes another can pull back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SyncServer
{
    public class SyncServer : IDisposable
    {
        public const string ServerEnvironmentId = "server";

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _users;
        private readonly string _scheme;
        private readonly object _sync = new object();
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, JObject> _timelines = new Dictionary<string, JObject>();
        private readonly Dictionary<string, List<JObject>> _changes = new Dictionary<string, List<JObject>>();
        private readonly Dictionary<string, JObject> _environments = new Dictionary<string, JObject>();
        private readonly List<JObject> _screenshots = new List<JObject>();
        private readonly Ntlm _ntlm;
        private JObject _tagCombinationList;
        private JToken _clientState;

        /// <param name="url">Prefix to listen on, e.g. http://127.0.0.1:5080/</param>
        /// <param name="scheme">"bearer" (OAuth password grant) or "ntlm".</param>
        public SyncServer(string url, string scheme, IDictionary<string, string> users)
        {
            Url = url.EndsWith("/") ? url : url + "/";
            _scheme = scheme.ToLowerInvariant();
            _users = new Dictionary<string, string>(users, StringComparer.OrdinalIgnoreCase);
            _ntlm = new Ntlm(_users);
            _listener.Prefixes.Add(Url);
        }

        public string Url { get; }

        public string ServerVersion { get; set; } = "3.5.0.0";

        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptLoopAsync);
        }

        public void Dispose()
        {
            try { _listener.Close(); } catch (ObjectDisposedException) { }
        }

        private async Task AcceptLoopAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                var _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                response.Headers["CyveTor-Server-Version"] = ServerVersion;
                response.Headers["CyveTor-Server-Environment-Id"] = ServerEnvironmentId;
                lock (_sync) Route(context);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try { Send(response, 500, new JObject {["Error"] = e.Message}); } catch (Exception) { }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        private void Route(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var method = request.HttpMethod;
            var segments = request.Url.AbsolutePath.Trim('/').Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries)
                                  .Select(Uri.UnescapeDataString).ToArray();
            var path = string.Join("/", segments);
            Console.WriteLine("{0} {1}", method, request.Url.PathAndQuery);

            if (path == "token" && method == "POST")
            {
                IssueToken(request, response);
                return;
            }

            var user = Authenticate(request, response);
            if (user == null)
            {
                // The challenge goes out with the home body, which is where the client finds the token link.
                response.StatusCode = 401;
                if (response.Headers["WWW-Authenticate"] == null)
                    response.AddHeader("WWW-Authenticate", _scheme == "ntlm" ? "NTLM" : "Bearer realm=\"CyveTor\"");
                Send(response, 401, Home());
                return;
            }

            var environment = RememberEnvironment(request, user);

            if (path == "" && method == "GET") Send(response, 200, Home());
            else if (path == "timelines" && method == "GET") GetTimelines(request, response, user, environment);
            else if (path == "timelines" && method == "POST") PublishTimeline(request, response, user, environment);
            else if (segments.Length == 2 && segments[0] == "timelines") TimelineSelf(segments[1], method, response, environment);
            else if (segments.Length == 3 && segments[0] == "timelines" && segments[2] == "changes" && method == "GET") GetChanges(segments[1], request, response, environment);
            else if (segments.Length == 3 && segments[0] == "timelines" && segments[2] == "changes" && method == "POST") AddChanges(segments[1], request, response, environment);
            else if (path == "environments" && method == "GET") GetEnvironments(request, response, user);
            else if (path == "environments" && method == "POST") PostEnvironment(request, response, user);
            else if (path == "screenshots" && method == "GET") Send(response, 200, new JObject {["Screenshots"] = new JArray(_screenshots.Select(s => s.DeepClone()))});
            else if (segments.Length == 2 && segments[0] == "screenshots" && method == "POST") AddScreenshot(segments[1], request, response);
            else if (path == "v2/tagcombinations" && method == "GET") GetTagCombinationList(request, response);
            else if (path == "v2/tagcombinations" && method == "POST") PublishTagCombinationList(request, response);
            else if (segments.Length == 4 && segments[0] == "v2" && segments[1] == "timelines" && segments[3] == "activities" && method == "GET") GetActivities(segments[2], request, response);
            else if (path == "v2/clientstate" && method == "POST") { _clientState = ReadJson(request); Send(response, 204, null); }
            else Send(response, 404, new JObject {["Error"] = "Not found: " + method + " " + path});
        }

        // ---- authentication ----

        private string Authenticate(HttpListenerRequest request, HttpListenerResponse response)
        {
            var authorization = request.Headers["Authorization"];
            if (_scheme == "ntlm") return _ntlm.Authenticate(request.RemoteEndPoint.ToString(), authorization, response);

            if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
            string user;
            return _tokens.TryGetValue(authorization.Substring(7).Trim(), out user) ? user : null;
        }

        private void IssueToken(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (_scheme != "bearer")
            {
                Send(response, 404, null);
                return;
            }

            var form = ParseQuery(ReadText(request));
            if (Get(form, "grant_type") != "password")
            {
                Send(response, 400, new JObject {["error"] = "unsupported_grant_type"});
                return;
            }

            string password;
            var username = Get(form, "username");
            if (username == null || !_users.TryGetValue(username, out password) || password != Get(form, "password"))
            {
                Send(response, 400, new JObject {["error"] = "invalid_grant"});
                return;
            }

            var token = Guid.NewGuid().ToString("N");
            _tokens[token] = username;
            Send(response, 200, new JObject {["access_token"] = token, ["token_type"] = "bearer"});
        }

        private JObject RememberEnvironment(HttpListenerRequest request, string user)
        {
            var id = request.Headers["CyveTor-Env-EnvironmentId"];
            if (id == null) return new JObject {["EnvironmentId"] = null, ["DeviceName"] = null};

            var environment = new JObject {["EnvironmentId"] = id, ["DeviceName"] = request.Headers["CyveTor-Env-DeviceName"]};
            if (!_environments.ContainsKey(id)) _environments[id] = new JObject(environment) {["Owner"] = user};
            return environment;
        }

        // ---- timelines ----

        private string TimelineUrl(string key) => Url + "timelines/" + Uri.EscapeDataString(key);

        private JObject TimelineView(JObject timeline, JObject environment)
        {
            var view = (JObject) timeline.DeepClone();
            view.Remove("Owner");
            var self = TimelineUrl((string) timeline["TimelineKey"]);
            var links = new JArray(Link("self", self), Link("cyvetor/getchanges", self + "/changes"));
            var home = (string) timeline["HomeEnvironment"]["EnvironmentId"];
            // Only the home environment writes to a device timeline; a server timeline takes changes from anyone.
            if (home == ServerEnvironmentId || home == (string) environment["EnvironmentId"]) links.Add(Link("cyvetor/addchanges", self + "/changes"));
            view["Links"] = links;
            return view;
        }

        private void GetTimelines(HttpListenerRequest request, HttpListenerResponse response, string user, JObject environment)
        {
            var query = request.QueryString;
            var timelines = _timelines.Values.Where(t =>
                (query["timelineKey"] == null || (string) t["TimelineKey"] == query["timelineKey"]) &&
                (!"true".Equals(query["ownedOnly"], StringComparison.OrdinalIgnoreCase) || (string) t["Owner"] == user) &&
                (query["environmentId"] == null || (string) t["HomeEnvironment"]["EnvironmentId"] == query["environmentId"]) &&
                (query["schemaName"] == null || (string) t["Schema"]["Name"] == query["schemaName"]));
            Send(response, 200, new JObject {["Timelines"] = new JArray(timelines.Select(t => TimelineView(t, environment)))});
        }

        private void PublishTimeline(HttpListenerRequest request, HttpListenerResponse response, string user, JObject environment)
        {
            var body = (JObject) ReadJson(request);
            var key = (string) body.GetValue("TimelineKey", StringComparison.OrdinalIgnoreCase);
            var home = environment;
            if (key == null)
            {
                // A timeline without a key is a new server timeline, homed on the server itself.
                key = Guid.NewGuid().ToString("N");
                home = new JObject {["EnvironmentId"] = ServerEnvironmentId, ["DeviceName"] = "Server"};
            }
            else if (_timelines.ContainsKey(key) && body.GetValue("Republish", StringComparison.OrdinalIgnoreCase)?.Value<bool>() != true)
            {
                Send(response, 409, new JObject {["Error"] = "Timeline " + key + " already exists."});
                return;
            }

            var timeline = new JObject
            {
                ["TimelineKey"] = key,
                ["Name"] = body.GetValue("Name", StringComparison.OrdinalIgnoreCase),
                ["Schema"] = body.GetValue("Schema", StringComparison.OrdinalIgnoreCase),
                ["UpdateProtocol"] = body.GetValue("UpdateProtocol", StringComparison.OrdinalIgnoreCase),
                ["Properties"] = body.GetValue("Properties", StringComparison.OrdinalIgnoreCase) ?? new JArray(),
                ["HomeEnvironment"] = home,
                ["Owner"] = user
            };
            _timelines[key] = timeline;
            _changes[key] = new List<JObject>();
            Send(response, 201, TimelineView(timeline, environment));
        }

        private void TimelineSelf(string key, string method, HttpListenerResponse response, JObject environment)
        {
            JObject timeline;
            if (!_timelines.TryGetValue(key, out timeline)) Send(response, 404, null);
            else if (method == "GET") Send(response, 200, TimelineView(timeline, environment));
            else if (method == "DELETE")
            {
                _timelines.Remove(key);
                _changes.Remove(key);
                Send(response, 204, null);
            }
            else Send(response, 405, null);
        }

        private void GetChanges(string key, HttpListenerRequest request, HttpListenerResponse response, JObject environment)
        {
            JObject timeline;
            if (!_timelines.TryGetValue(key, out timeline))
            {
                Send(response, 404, null);
                return;
            }

            var changes = _changes[key];
            var afterChangeId = request.QueryString["afterChangeId"];
            var start = 0;
            if (afterChangeId != null)
            {
                start = changes.FindIndex(c => ChangeId(c) == afterChangeId) + 1;
                // A change id this log does not hold: the client must start over.
                if (start == 0)
                {
                    Send(response, 409, new JObject {["Error"] = "Change " + afterChangeId + " not found."});
                    return;
                }
            }

            int max;
            var count = int.TryParse(request.QueryString["maxChangeCount"], out max) ? Math.Min(max, changes.Count - start) : changes.Count - start;
            var view = TimelineView(timeline, environment);
            view["Changes"] = new JArray(changes.Skip(start).Take(count).Select(c => c.DeepClone()));
            Send(response, 200, view);
        }

        private void AddChanges(string key, HttpListenerRequest request, HttpListenerResponse response, JObject environment)
        {
            JObject timeline;
            if (!_timelines.TryGetValue(key, out timeline))
            {
                Send(response, 404, null);
                return;
            }

            var body = (JObject) ReadJson(request);
            var home = (string) timeline["HomeEnvironment"]["EnvironmentId"];
            var expectedEnvironmentId = (string) body.GetValue("ExpectedEnvironmentId", StringComparison.OrdinalIgnoreCase);
            var expectedLastChangeId = (string) body.GetValue("ExpectedLastChangeId", StringComparison.OrdinalIgnoreCase);
            if (home != ServerEnvironmentId && home != (string) environment["EnvironmentId"])
            {
                Send(response, 403, new JObject {["Error"] = "Only the home environment adds changes."});
                return;
            }
            if ((expectedEnvironmentId != null && expectedEnvironmentId != home) || expectedLastChangeId != (string) timeline["LastChangeId"])
            {
                Send(response, 409, new JObject {["Error"] = "Timeline was changed.", ["LastChangeId"] = timeline["LastChangeId"]});
                return;
            }

            var changes = ((JArray) body.GetValue("Changes", StringComparison.OrdinalIgnoreCase) ?? new JArray()).Cast<JObject>().ToList();
            if (changes.Any(c => ChangeId(c) == null))
            {
                Send(response, 400, new JObject {["Error"] = "Every change needs a ChangeId."});
                return;
            }

            _changes[key].AddRange(changes);
            if (changes.Count > 0) timeline["LastChangeId"] = ChangeId(changes.Last());
            Send(response, 200, TimelineView(timeline, environment));
        }

        private static string ChangeId(JObject change) => (string) change.GetValue("ChangeId", StringComparison.OrdinalIgnoreCase);

        // ---- environments and screenshots ----

        private void GetEnvironments(HttpListenerRequest request, HttpListenerResponse response, string user)
        {
            var ownedOnly = "true".Equals(request.QueryString["ownedOnly"], StringComparison.OrdinalIgnoreCase);
            var environments = _environments.Values.Where(e => !ownedOnly || (string) e["Owner"] == user)
                                            .Select(e => { var view = (JObject) e.DeepClone(); view.Remove("Owner"); return view; });
            Send(response, 200, new JObject {["Environments"] = new JArray(environments)});
        }

        private void PostEnvironment(HttpListenerRequest request, HttpListenerResponse response, string user)
        {
            var body = (JObject) ReadJson(request);
            var id = (string) body.GetValue("EnvironmentId", StringComparison.OrdinalIgnoreCase);
            if (id == null)
            {
                Send(response, 400, new JObject {["Error"] = "EnvironmentId is required."});
                return;
            }

            var stored = new JObject(body) {["Owner"] = user};
            _environments[id] = stored;
            Send(response, 200, body);
        }

        private void AddScreenshot(string environmentId, HttpListenerRequest request, HttpListenerResponse response)
        {
            const string prefix = "application/vnd.cyvetor.v3+";
            var contentType = request.ContentType ?? "";
            if (!contentType.StartsWith(prefix))
            {
                Send(response, 415, null);
                return;
            }

            byte[] image;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                image = memory.ToArray();
            }

            var query = request.QueryString;
            var screenshot = new JObject
            {
                ["EnvironmentId"] = environmentId,
                ["Time"] = DateTimeOffset.Parse(query["time"]),
                ["Width"] = int.Parse(query["width"]),
                ["Height"] = int.Parse(query["height"]),
                ["Sequence"] = int.Parse(query["sequence"]),
                ["Format"] = contentType.Substring(prefix.Length),
                ["Size"] = image.Length
            };
            _screenshots.Add(screenshot);
            Send(response, 201, screenshot);
        }

        // ---- V2 ----

        private void GetTagCombinationList(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (_tagCombinationList == null)
            {
                Send(response, 404, null);
                return;
            }

            var etag = (string) _tagCombinationList["ETag"];
            response.Headers["ETag"] = etag;
            if (request.Headers["If-None-Match"] == etag) Send(response, 304, null);
            else Send(response, 200, _tagCombinationList);
        }

        private void PublishTagCombinationList(HttpListenerRequest request, HttpListenerResponse response)
        {
            var body = (JObject) ReadJson(request);
            var combinations = body.GetValue("TagCombinations", StringComparison.OrdinalIgnoreCase) as JArray;
            if (combinations == null)
            {
                Send(response, 400, new JObject {["Error"] = "TagCombinations is required."});
                return;
            }

            _tagCombinationList = new JObject {["ETag"] = "\"" + Guid.NewGuid().ToString("N") + "\"", ["TagCombinations"] = combinations};
            response.Headers["ETag"] = (string) _tagCombinationList["ETag"];
            Send(response, 200, _tagCombinationList);
        }

        private void GetActivities(string key, HttpListenerRequest request, HttpListenerResponse response)
        {
            JObject timeline;
            if (!_timelines.TryGetValue(key, out timeline))
            {
                Send(response, 404, null);
                return;
            }

            // The activities of a timeline are the changes of its Activity entities, within the asked time range
            // by their start time when they carry one.
            var from = ParseTime(request.QueryString["from"]);
            var to = ParseTime(request.QueryString["to"]);
            var afterChangeId = request.QueryString["afterChangeId"];
            var changes = _changes[key];
            var start = afterChangeId == null ? 0 : changes.FindIndex(c => ChangeId(c) == afterChangeId) + 1;
            var activities = changes.Skip(start).Where(c => (string) c.GetValue("EntityType", StringComparison.OrdinalIgnoreCase) == "Activity").Where(c =>
            {
                var startTime = ParseTime((string) c.SelectToken("NewValues.StartTime"));
                return startTime == null || ((from == null || startTime >= from) && (to == null || startTime < to));
            });
            var updatedUrl = Url + "v2/timelines/" + Uri.EscapeDataString(key) + "/activities?afterChangeId=" + Uri.EscapeDataString((string) timeline["LastChangeId"] ?? "");
            Send(response, 200, new JObject
            {
                ["TimelineKey"] = key,
                ["Name"] = timeline["Name"],
                ["LastChangeId"] = timeline["LastChangeId"],
                ["Activities"] = new JArray(activities.Select(a => a.DeepClone())),
                ["Links"] = new JArray(Link("updated", updatedUrl))
            });
        }

        // ---- plumbing ----

        private JObject Home() => new JObject
        {
            ["Links"] = new JArray(Link("cyvetor/token", Url + "token"), Link("cyvetor/timelines", Url + "timelines"),
                Link("cyvetor/environments", Url + "environments"), Link("cyvetor/screenshots", Url + "screenshots"))
        };

        private static JObject Link(string rel, string href) => new JObject {["Rel"] = rel, ["Href"] = href};

        private static DateTimeOffset? ParseTime(string value) => string.IsNullOrEmpty(value) ? (DateTimeOffset?) null : DateTimeOffset.Parse(value);

        private static string ReadText(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) return reader.ReadToEnd();
        }

        private static JToken ReadJson(HttpListenerRequest request)
        {
            using (var reader = new JsonTextReader(new StreamReader(request.InputStream, Encoding.UTF8)) {DateParseHandling = DateParseHandling.None})
                return JToken.ReadFrom(reader);
        }

        private static Dictionary<string, string> ParseQuery(string text) =>
            text.Split('&').Where(p => p.Length > 0).Select(p => p.Split(new[] {'='}, 2))
                .ToDictionary(p => Uri.UnescapeDataString(p[0].Replace('+', ' ')), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "");

        private static string Get(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        private static void Send(HttpListenerResponse response, int status, JToken body)
        {
            response.StatusCode = status;
            if (body == null) return;
            var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            response.ContentType = "application/vnd.cyvetor.v3+json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
