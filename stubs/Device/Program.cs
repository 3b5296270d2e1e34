// Stand-in for the phone's launcher and screen: starts the backend stand-in (unless TALDANIA_API
// points at one), starts the app, launches its MainLauncher activity and reads typed commands,
// printing the screen after each.
using System;
using System.Net;
using System.Net.Http;
using Android.App;
using GalaSoft.MvvmLight.Ioc;
using TALDANIA.Api;
using TALDANIA.Droid;

namespace Emulator
{
    public static class Program
    {
        const string Help = "commands: show | tap ID [N] | text ID VALUE | scroll ID | back | wait SECONDS | open URL | push STORY_ID TEXT | network wifi|cell|none | quit";

        public static void Main(string[] args)
        {
            var api = Environment.GetEnvironmentVariable("TALDANIA_API");
            if (string.IsNullOrEmpty(api)) {
                var backend = Backend.Start();
                backend.PrintMail();
                api = backend.ApiAddress.ToString();
                // The ad server's fixed host is reached through the backend stand-in, as http_proxy would.
                HttpClient.DefaultProxy = new WebProxy(backend.BaseAddress);
            }
            SimpleIoc.Default.Register<HttpClient>(() => new HttpClient(new Platform.HttpHandler()) { BaseAddress = new Uri(api) });

            var device = Device.Start(typeof(TALDANIAApp).Assembly, args.Length == 2 && args[0] == "--network" ? args[1] : "wifi");
            device.Launch();
            Console.WriteLine(device.Screen());
            Console.WriteLine(Help);

            string line;
            while ((line = Console.ReadLine()) != null) {
                var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                if (words.Length == 1 && words[0] is not ("show" or "back" or "quit")) {
                    Console.WriteLine(Help);
                    continue;
                }
                try {
                    switch (words[0]) {
                    case "show": device.Pump(); break;
                    case "tap": // "tap Sign Out" taps a text of several words; "tap ID 2" the third view with that id
                        if (words.Length > 2 && !int.TryParse(words[2], out _)) device.Tap(words[1] + " " + words[2]);
                        else device.Tap(words[1], words.Length > 2 ? int.Parse(words[2]) : 0);
                        break;
                    case "text": device.Type(words[1], words.Length > 2 ? words[2] : ""); break;
                    case "scroll": device.Scroll(words[1]); break;
                    case "back": device.Back(); break;
                    case "wait": device.Wait(TimeSpan.FromSeconds(double.TryParse(words[1], out var seconds) ? seconds : throw new DeviceException(Help))); break;
                    case "open": device.Open(words[1]); break;
                    case "push": device.Push(words[1], words.Length > 2 ? words[2] : ""); break;
                    case "network": device.SetNetwork(words[1]); break;
                    case "quit": return;
                    default: Console.WriteLine(Help); continue;
                    }
                } catch (DeviceException e) {
                    // The device's own errors; one that escapes the app's code ends the program, as a crash does.
                    Console.WriteLine("! " + e.Message);
                }
                Console.WriteLine(device.Screen());
            }
        }
    }
}
