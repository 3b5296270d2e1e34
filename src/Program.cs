/*
 * Builds a Program schedule entry from JSON: id and name default to 0 and empty, start and end
 * times come from JsonHelper.DateTimeForKey, and Image is set only when "image" holds a JSON
 * object.
 */
using System;
using System.Json;

namespace TALDANIA;

public class Program {

    public static Program FromJson(JsonObject program) {
        var result = new Program {
            Id = (int)(program.ValueForKey("id") ?? 0),
            Name = (string)(program.ValueForKey("name") ?? ""),
            Image = null,
            StartTime = JsonHelper.DateTimeForKey(program, "start_time"),
            EndTime = JsonHelper.DateTimeForKey(program, "end_time"),
        };
        
        if (program.ValueForKey("image") is JsonObject imageJson) {
            result.Image = Asset.FromJson(imageJson);
        }

        return result;
    }

    public int Id { get; set; }
    public string Name { get; set; }
    public Asset Image { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
}
