// Stand-in for the Android Support Library v4: ContextCompat (colours from the app's resources).
namespace Android.Support.V4.Content
{
    using Android.App;
    using Android.Content;
    using Android.Content.Res;

    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => Platform.GetColor(id);

        public static ColorStateList GetColorStateList(Context context, int id) => ColorStateList.ValueOf(Platform.GetColor(id));
    }
}
