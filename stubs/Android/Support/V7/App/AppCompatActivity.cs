// Stand-in for the Android Support Library v7 (appcompat): AppCompatActivity.
namespace Android.Support.V7.App
{
    using Android.Support.V4.App;
    using Android.Support.V7.Widget;

    public class AppCompatActivity : FragmentActivity
    {
        /// <summary>The toolbar acting as this activity's action bar.</summary>
        internal Toolbar SupportActionBarToolbar;

        public void SetSupportActionBar(Toolbar toolbar) => SupportActionBarToolbar = toolbar;
    }
}
