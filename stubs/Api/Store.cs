// Stands in for the station's backend: its in-memory state (listeners, tokens, users, magic
// sign-in tokens, progress, subscriptions, queues, ad impressions) and the work each call does on it.
using System.Buffers.Text;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace TALDANIA.Api;

/// <summary>An error answered with its status and a body <c>{"message": ...}</c>.</summary>
public class ApiError(int status, string message) : Exception(message) { public int Status { get; } = status; }

public partial class Store
{
    class ListenerRec
    {
        public int Id, UserId;
        public bool PushBreaking, PushAnnouncements, WifiStoryDownload = true;
        public readonly Dictionary<string, List<int>> Queues = new();
        public readonly List<SubRec> Subscriptions = new();
        public readonly Dictionary<int, ProgressRec> Progress = new();
    }
    record SubRec(int Id, string Kind, int TaxonomyId);
    class ProgressRec { public int Id, StoryId; public double Last, Farthest; public DateTimeOffset UpdatedAt; }
    class UserRec { public int Id, ListenerId; public string Email, Phone, LoginPhone, FirstName, LastName, PasswordHash; }
    record TokenRec(int ListenerId, int UserId);
    class MagicRec { public string Token; public int UserId; public DateTimeOffset Expires; public bool Used; }
    record Impression(int AdId, string Ttag, string Lsid);

    readonly object gate = new();
    readonly Dictionary<int, ListenerRec> listeners = new();
    readonly Dictionary<int, UserRec> users = new();
    readonly Dictionary<string, TokenRec> tokens = new();
    readonly List<MagicRec> magicTokens = new();
    readonly Dictionary<string, string> deviceTokens = new();
    readonly Dictionary<int, Impression> impressions = new();
    readonly Dictionary<string, int> adRotation = new(StringComparer.OrdinalIgnoreCase);
    readonly List<string> trackingHits = new();
    int nextId = 1;

    public Catalogue Catalogue => cat;

    public Store(Catalogue catalogue)
    {
        cat = catalogue;
        var now = DateTimeOffset.UtcNow;
        foreach (var s in cat.Stories)
            s.Date = TruncateToSecond(now.AddHours(-s.HoursAgo));
        foreach (var u in cat.Users)
            NewUser(u.Email, u.PhoneNumber, u.FirstName, u.LastName, u.Password, NewListener());
    }

    public static Store Load(string path) => new(Catalogue.Load(path));

    /// <summary>Called with each magic sign-in link "sent" (the stand-in's e-mail).</summary>
    public Action<string, string> Mailed { get; set; }

    /// <summary>The newest unused magic token issued for the user with this e-mail or phone, or null.</summary>
    public string MagicTokenFor(string emailOrPhone)
    {
        lock (gate)
        {
            var user = FindUser(emailOrPhone);
            return user == null ? null : magicTokens.LastOrDefault(m => m.UserId == user.Id && !m.Used)?.Token;
        }
    }

    public IReadOnlyList<string> TrackingHits { get { lock (gate) return trackingHits.ToArray(); } }

    // The registered push tokens, each with "listener id:platform:app environment".
    public IReadOnlyDictionary<string, string> DeviceTokens { get { lock (gate) return new Dictionary<string, string>(deviceTokens); } }

    // ---- identity --------------------------------------------------------------------------

    static string NewSecret() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(24));
    static string Hash(string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("taldania:" + password)));
    static string Digits(string s) => new((s ?? "").Where(char.IsDigit).ToArray());
    /// <summary>A login phone: its digits, less a leading country code 1 on an 11-digit number.</summary>
    static string LoginPhone(string s) { var d = Digits(s); return d.Length == 11 && d[0] == '1' ? d[1..] : d; }
    static DateTimeOffset TruncateToSecond(DateTimeOffset t) => t.AddTicks(-(t.Ticks % TimeSpan.TicksPerSecond));

    ListenerRec NewListener()
    {
        var l = new ListenerRec { Id = nextId++ };
        listeners[l.Id] = l;
        return l;
    }

    UserRec NewUser(string email, string phone, string first, string last, string password, ListenerRec listener)
    {
        var u = new UserRec
        {
            Id = nextId++, Email = email, Phone = phone, LoginPhone = string.IsNullOrEmpty(phone) ? null : LoginPhone(phone),
            FirstName = first, LastName = last, PasswordHash = Hash(password), ListenerId = listener.Id
        };
        users[u.Id] = u;
        listener.UserId = u.Id;
        return u;
    }

    UserRec FindUser(string emailOrPhone)
    {
        var key = (emailOrPhone ?? "").Trim();
        if (key.Length == 0) return null;
        if (key.Contains('@'))
            return users.Values.FirstOrDefault(u => string.Equals(u.Email, key, StringComparison.OrdinalIgnoreCase));
        var digits = LoginPhone(key);
        return digits.Length == 0 ? null : users.Values.FirstOrDefault(u => u.LoginPhone == digits);
    }

    JsonObject IssueToken(ListenerRec listener)
    {
        var token = NewSecret();
        tokens[token] = new TokenRec(listener.Id, listener.UserId);
        var json = new JsonObject { ["token"] = token, ["listener_id"] = listener.Id };
        if (listener.UserId > 0) json["user_id"] = listener.UserId;
        return json;
    }

    ListenerRec Caller(string bearer) =>
        bearer != null && tokens.TryGetValue(bearer, out var t) && listeners.TryGetValue(t.ListenerId, out var l) ? l : null;

    ListenerRec Me(string bearer) => Caller(bearer) ?? throw new ApiError(401, "Token is not valid.");

    JsonObject UserJson(UserRec u)
    {
        var json = new JsonObject { ["id"] = u.Id, ["listener"] = new JsonObject { ["id"] = u.ListenerId }, ["first_name"] = u.FirstName, ["last_name"] = u.LastName };
        if (u.Email != null) json["email"] = u.Email;
        if (u.Phone != null) { json["phone_number"] = u.Phone; json["login_phone_number"] = u.LoginPhone; }
        return json;
    }

    static JsonObject ListenerJson(ListenerRec l) => new()
    {
        ["id"] = l.Id, ["push_breaking"] = l.PushBreaking, ["push_announcements"] = l.PushAnnouncements, ["wifi_story_download"] = l.WifiStoryDownload
    };

    public JsonObject CreateListener() { lock (gate) return IssueToken(NewListener()); }

    /// <summary>A known token stands for a legacy one: a new token for its listener; anything else gets a new listener.</summary>
    public JsonObject ExchangeListenerToken(JsonObject body)
    {
        lock (gate) return IssueToken(Caller(Str(body, "temporary_token")) ?? NewListener());
    }

    public JsonObject SignIn(JsonObject body)
    {
        lock (gate)
        {
            var user = FindUser(Str(body, "email_or_phone"));
            if (user == null || user.PasswordHash != Hash(Str(body, "password") ?? ""))
                throw new ApiError(422, "Invalid email/phone or password.");
            return IssueToken(listeners[user.ListenerId]);
        }
    }

    public JsonObject ExchangeMagicToken(JsonObject body)
    {
        lock (gate)
        {
            var value = Str(body, "magic_token");
            var magic = magicTokens.FirstOrDefault(m => m.Token == value);
            if (magic == null || magic.Used || magic.Expires < DateTimeOffset.UtcNow)
                throw new ApiError(422, "This sign-in link is invalid or has expired.");
            magic.Used = true;
            return IssueToken(listeners[users[magic.UserId].ListenerId]);
        }
    }

    /// <summary>The new user takes over the calling anonymous listener (queues, subscriptions, progress).</summary>
    public JsonObject CreateUser(string bearer, JsonObject body)
    {
        lock (gate)
        {
            string login = Str(body, "email_or_phone")?.Trim(), first = Str(body, "first_name")?.Trim(),
                last = Str(body, "last_name")?.Trim(), password = Str(body, "password");
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(first) || string.IsNullOrEmpty(last) || string.IsNullOrEmpty(password))
                throw new ApiError(422, "Please fill in every field.");
            bool isEmail = login.Contains('@');
            if (isEmail ? login.IndexOf('@') < 1 || !login[(login.IndexOf('@') + 1)..].Contains('.') : Digits(login).Length < 7)
                throw new ApiError(422, "Please enter a valid e-mail address or phone number.");
            if (password.Length < 6)
                throw new ApiError(422, "Your password must be at least 6 characters long.");
            if (FindUser(login) != null)
                throw new ApiError(422, "An account already exists for " + login + ".");
            var caller = Caller(bearer);
            var listener = caller != null && caller.UserId == 0 ? caller : NewListener();
            return UserJson(NewUser(isEmail ? login : null, isEmail ? null : login, first, last, password, listener));
        }
    }

    /// <summary>Always accepted; a known user gets a single-use magic token, "e-mailed" as a link.</summary>
    public JsonObject RequestMagicLink(JsonObject body)
    {
        lock (gate)
        {
            var to = Str(body, "email");
            var user = FindUser(to);
            if (user != null)
            {
                var magic = new MagicRec { Token = NewSecret(), UserId = user.Id, Expires = DateTimeOffset.UtcNow.AddMinutes(30) };
                magicTokens.Add(magic);
                var link = "https://auth.radiostation.example/login/" + magic.Token;
                Mailed?.Invoke(to, link);
            }
            return new JsonObject();
        }
    }

    public JsonObject CurrentUser(string bearer)
    {
        lock (gate)
        {
            if (bearer == null || !tokens.TryGetValue(bearer, out var t) || !users.TryGetValue(t.UserId, out var user))
                throw new ApiError(401, "Token is not valid.");
            return UserJson(user);
        }
    }

    public JsonObject CurrentListener(string bearer) { lock (gate) return ListenerJson(Me(bearer)); }

    public JsonObject SaveListener(string bearer, JsonObject body)
    {
        lock (gate)
        {
            var l = Me(bearer);
            l.PushBreaking = Bool(body, "push_breaking") ?? l.PushBreaking;
            l.PushAnnouncements = Bool(body, "push_announcements") ?? l.PushAnnouncements;
            l.WifiStoryDownload = Bool(body, "wifi_story_download") ?? l.WifiStoryDownload;
            return ListenerJson(l);
        }
    }

    public JsonObject RegisterDevice(string bearer, JsonObject body)
    {
        lock (gate)
        {
            var l = Me(bearer);
            var device = Str(body, "device_token");
            if (string.IsNullOrEmpty(device)) throw new ApiError(422, "device_token is required.");
            deviceTokens[device] = $"{l.Id}:{Str(body, "platform")}:{Str(body, "app_environment")}";
            return new JsonObject { ["listener_id"] = l.Id, ["device_token"] = device };
        }
    }

    // ---- per listener ------------------------------------------------------------------------

    static JsonObject ProgressJson(ProgressRec p) => new()
    {
        ["id"] = p.Id, ["story_id"] = p.StoryId, ["last_percent_played"] = p.Last, ["farthest_percent_played"] = p.Farthest,
        ["updated_at"] = p.UpdatedAt.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)
    };

    public JsonObject StoryProgress(string bearer, int storyId)
    {
        lock (gate)
        {
            var l = Me(bearer);
            if (l.Progress.TryGetValue(storyId, out var p)) return ProgressJson(p);
            return new JsonObject { ["id"] = 0, ["story_id"] = storyId, ["last_percent_played"] = 0, ["farthest_percent_played"] = 0 };
        }
    }

    /// <summary>The fraction arrives as a number or a string ("0.5", "5E-08").</summary>
    public JsonObject SaveStoryProgress(string bearer, JsonObject body)
    {
        lock (gate)
        {
            var l = Me(bearer);
            int storyId = Int(body, "story_id") ?? 0;
            var raw = Str(body, "percent_played")?.Replace("∞", "Infinity");
            if (!double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                throw new ApiError(422, "percent_played is not a number.");
            value = double.IsNaN(value) ? 0 : Math.Clamp(value, 0, 1);
            if (!l.Progress.TryGetValue(storyId, out var p))
                l.Progress[storyId] = p = new ProgressRec { Id = nextId++, StoryId = storyId };
            p.Last = value;
            p.Farthest = Math.Max(p.Farthest, value);
            p.UpdatedAt = DateTimeOffset.UtcNow;
            return ProgressJson(p);
        }
    }

    static string Kind(string kind)
    {
        var k = (kind ?? "").Trim().ToLowerInvariant();
        return k is "podcast" or "author" or "series" ? k : null;
    }

    JsonObject SubscriptionJson(SubRec s)
    {
        var (name, url, count) = s.Kind switch
        {
            "author" => cat.Authors.Where(a => a.Id == s.TaxonomyId).Select(a => (a.Name, a.Url ?? "", AuthorStories(a.Id).Count())).FirstOrDefault(),
            "series" => cat.Series.Where(x => x.Id == s.TaxonomyId).Select(x => (x.Name, SiteUrl("series", x.Id), SeriesStories(x).Count())).FirstOrDefault(),
            _ => cat.Podcasts.Where(x => x.Id == s.TaxonomyId).Select(x => (x.Name, SiteUrl("podcasts", x.Id), SeriesStories(x).Count())).FirstOrDefault(),
        };
        return new JsonObject
        {
            ["id"] = s.Id,
            ["taxonomy"] = new JsonObject { ["id"] = s.TaxonomyId, ["name"] = name ?? "", ["url"] = url ?? "", ["taxonomy_type"] = s.Kind, ["story_count"] = count }
        };
    }

    public JsonArray Subscriptions(string bearer, string kind)
    {
        lock (gate)
        {
            var l = Me(bearer);
            var k = Kind(kind);
            return Array(l.Subscriptions.Where(s => s.Kind == k).Reverse().Select(SubscriptionJson));
        }
    }

    public JsonObject Subscribe(string bearer, JsonObject body)
    {
        lock (gate)
        {
            var l = Me(bearer);
            var kind = Kind(Str(body, "taxonomy_type")) ?? throw new ApiError(422, "Unknown taxonomy_type.");
            int id = Int(body, "taxonomy_id") ?? 0;
            bool exists = kind switch
            {
                "author" => cat.Authors.Any(a => a.Id == id),
                "series" => cat.Series.Any(s => s.Id == id),
                _ => cat.Podcasts.Any(p => p.Id == id)
            };
            if (!exists) throw new ApiError(422, $"There is no {kind} with id {id}.");
            var sub = l.Subscriptions.FirstOrDefault(s => s.Kind == kind && s.TaxonomyId == id);
            if (sub == null) l.Subscriptions.Add(sub = new SubRec(nextId++, kind, id));
            return SubscriptionJson(sub);
        }
    }

    public JsonObject Unsubscribe(string bearer, string kind, int id)
    {
        lock (gate)
        {
            var k = Kind(kind);
            int removed = Me(bearer).Subscriptions.RemoveAll(s => s.Kind == k && s.TaxonomyId == id);
            return new JsonObject { ["removed"] = removed };
        }
    }

    List<int> Queue(ListenerRec l, string name)
    {
        if (!l.Queues.TryGetValue(name ?? "", out var q)) l.Queues[name ?? ""] = q = new List<int>();
        return q;
    }

    JsonArray QueueJson(string b, List<int> q) =>
        Array(q.Select(id => cat.Stories.FirstOrDefault(s => s.Id == id)).Where(s => s != null).Select(s => StoryJson(b, s)));

    public JsonArray GetQueue(string b, string bearer, string listType)
    {
        lock (gate) return QueueJson(b, Queue(Me(bearer), listType));
    }

    /// <summary>Applies add/remove/move in order, as the app's own playlist does; a bad event is skipped.</summary>
    public JsonArray ApplyQueueEvents(string b, string bearer, JsonObject body)
    {
        lock (gate)
        {
            var l = Me(bearer);
            var listType = Str(body, "list_type");
            if (string.IsNullOrEmpty(listType)) throw new ApiError(422, "list_type is required.");
            var q = Queue(l, listType);
            foreach (var ev in (body["queue_events"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                int id = Int(ev, "story_id") ?? 0, position = Int(ev, "position") ?? -1;
                if (!cat.Stories.Any(s => s.Id == id)) continue;
                switch (Str(ev, "action")?.ToLowerInvariant())
                {
                    case "add" when !q.Contains(id):
                        Insert(q, id, position);
                        break;
                    case "remove":
                        q.Remove(id);
                        break;
                    case "move" when q.Remove(id):
                        Insert(q, id, position);
                        break;
                }
            }
            return QueueJson(b, q);
        }
    }

    static void Insert(List<int> q, int id, int position)
    {
        if (position >= 0 && position < q.Count) q.Insert(position, id);
        else q.Add(id);
    }

    // ---- ads ---------------------------------------------------------------------------------

    /// <summary>Weighted rotation among the ads targeting this tag; null when none does.</summary>
    public (AdData Ad, int Impression)? ServeAd(string ttag, string lsid)
    {
        lock (gate)
        {
            var eligible = cat.Ads.Where(a => a.Ttags.Contains(ttag ?? "", StringComparer.OrdinalIgnoreCase))
                .SelectMany(a => Enumerable.Repeat(a, Math.Max(1, a.Weight))).ToList();
            if (eligible.Count == 0) return null;
            adRotation.TryGetValue(ttag, out var turn);
            adRotation[ttag] = turn + 1;
            var ad = eligible[turn % eligible.Count];
            int impression = nextId++;
            impressions[impression] = new Impression(ad.Id, ttag, lsid);
            return (ad, impression);
        }
    }

    public bool Track(int impression, string url)
    {
        lock (gate)
        {
            if (!impressions.ContainsKey(impression)) return false;
            trackingHits.Add(url);
            return true;
        }
    }

    // ---- JSON helpers --------------------------------------------------------------------------

    public static JsonArray Array(IEnumerable<JsonNode> items) => new(items.ToArray());

    public static string Str(JsonObject o, string key) =>
        o?[key] is JsonValue v ? (v.TryGetValue(out string s) ? s : v.ToJsonString()) : null;

    public static int? Int(JsonObject o, string key) =>
        o?[key] is JsonValue v && (v.TryGetValue(out int i) || int.TryParse(Str(o, key), out i)) ? i : null;

    public static bool? Bool(JsonObject o, string key) =>
        o?[key] is JsonValue v && (v.TryGetValue(out bool x) || bool.TryParse(Str(o, key), out x)) ? x : null;
}
