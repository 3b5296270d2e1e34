// Stand-in for Mono.Android (Xamarin.Android): the namespaces the app's core files import.
namespace Android.Content { public abstract partial class Context { } }
namespace Android.OS { public partial class Bundle { } }
namespace Android.Media { public partial class AudioManager { } }
namespace Android.Preferences { public static partial class PreferenceManager { } }
