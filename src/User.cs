/*
 * Builds a User from JSON, defaulting ids to 0 and strings to empty, with the listener id taken
 * from the "id" of the nested "listener" object.
 */
using System.Json;

namespace TALDANIA;

public class User {

    public static User FromJson(JsonObject userJson) {
        return new User {
            Id = (int)(userJson.ValueForKey("id") ?? 0),
            ListenerId = (int)((userJson.ValueForKey("listener") as JsonObject).ValueForKey("id") ?? 0),
            Email = (string)(userJson.ValueForKey("email") ?? ""),
            Phone = (string)(userJson.ValueForKey("phone_number") ?? ""),
            LoginPhone = (string)(userJson.ValueForKey("login_phone_number") ?? ""),
            FirstName = (string)(userJson.ValueForKey("first_name") ?? ""),
            LastName = (string)(userJson.ValueForKey("last_name") ?? ""),
        };
    }
    
    public int Id { get; set; }
    public int ListenerId { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string LoginPhone { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
}
