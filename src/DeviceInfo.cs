/*
 * Holds a device's identifier, model name and screen width, height and density as plain settable
 * properties.
 */
using System.Json;

namespace TALDANIA;

public class DeviceInfo {

    public static DeviceInfo FromJson(JsonObject deviceInfo) {
        return new DeviceInfo {
            
        };
    }

    public string Identifier { get; set; }
    public string Model { get; set; }
    public double ScreenWidth { get; set; }
    public double ScreenHeight { get; set; }
    public double ScreenDpi { get; set; }
}
