// Stand-in for the Android Support Library v4: FragmentActivity (an activity hosting support fragments).
namespace Android.Support.V4.App
{
    using Android.OS;
    using Android.Views;

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager(this, null);
        }

        public FragmentManager SupportFragmentManager { get; }

        // The fragments follow the activity's lifecycle.
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The saved bundle is never handed to the fragment manager, so fragments are not
            // rebuilt after recreation, unlike the support library, which restores them from that
            // state.
            SupportFragmentManager.DispatchState(Fragment.Created);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.DispatchState(Fragment.Started);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SupportFragmentManager.DispatchState(Fragment.Resumed);
        }

        protected override void OnPause()
        {
            SupportFragmentManager.DispatchState(Fragment.Started);
            base.OnPause();
        }

        protected override void OnStop()
        {
            SupportFragmentManager.DispatchState(Fragment.ViewCreated);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.DispatchState(Fragment.Initial);
            base.OnDestroy();
        }

        /// <summary>Back pops the fragment back stack first; with nothing to pop the activity finishes.</summary>
        public override void OnBackPressed()
        {
            SupportFragmentManager.ExecutePendingTransactions();
            if (!SupportFragmentManager.PopNow()) base.OnBackPressed();
        }

        protected internal override View OnCreateFragmentView(string className, int id, ViewGroup parent)
            => SupportFragmentManager.AddFromLayout(className, id, parent);
    }
}
