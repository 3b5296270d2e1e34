/*
 * Holds an auth token with listener and user ids, converting to and from JSON under the keys
 * token, listener_id and user_id. Missing ids default to 0, and IsUser is true only for a positive
 * user id.
 */
using System.Json;

namespace TALDANIA;

public class Token {

    public static Token FromJson(JsonObject token) {
        int listenerId = token.ContainsKey("listener_id") ? (int)token["listener_id"] : 0;
        int userId = token.ContainsKey("user_id") ? (int)token["user_id"] : 0;
        // "token" is read without a ContainsKey check, so a JSON object without it makes this
        // throw.
        return new Token((string)token["token"], listenerId, userId);
    }

    public Token(string token = null, int listenerId = 0, int userId = 0) {
        Value = token;
        ListenerId = listenerId;
        UserId = userId;
    }

    public bool IsUser {
        get { return UserId > 0; }
    }

    /// <summary>
    /// All three keys are written, zero ids included, so the output can be read back by FromJson.
    /// </summary>
    public JsonObject ToJson() {
        var dict = new System.Collections.Generic.Dictionary<string, JsonValue>();
        dict.Add("token", Value);
        dict.Add("listener_id", ListenerId);
        dict.Add("user_id", UserId);
        return new JsonObject(dict);
    }

    public string Value { get; set; }
    public int ListenerId { get; set; }
    public int UserId { get; set; }
}
