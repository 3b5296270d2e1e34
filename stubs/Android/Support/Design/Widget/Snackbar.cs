// Stand-in for the Android Support Design library: Snackbar (shown on the device's screen).
namespace Android.Support.Design.Widget
{
    using Android.App;
    using Android.Views;

    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2, LengthShort = -1, LengthLong = 0;

        readonly string text;

        Snackbar(string text) { this.text = text; }

        public static Snackbar Make(View view, string text, int duration) => new Snackbar(text);

        public void Show() => Platform.Snackbars.Add(text);
    }
}
