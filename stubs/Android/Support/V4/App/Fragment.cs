// Stand-in for the Android Support Library v4: Fragment.
namespace Android.Support.V4.App
{
    using Android.Content;
    using Android.OS;
    using Android.Views;

    public class Fragment : Java.Lang.Object
    {
        // Lifecycle states, in order; a fragment moves one step at a time.
        internal const int Initial = 0, Created = 1, ViewCreated = 2, Started = 3, Resumed = 4;

        internal int State;
        internal FragmentManager Manager;
        internal int ContainerId;
        internal ViewGroup Container;       // set directly for pager pages; otherwise found by ContainerId
        internal bool InLayout;             // created by a <fragment> element: the inflater places its view
        internal ViewGroup LayoutParent;
        internal bool Detached;
        FragmentManager childManager;

        public Fragment() { }

        public FragmentActivity Activity => Manager?.Activity;

        public Context Context => Activity;

        public View View { get; private set; }

        /// <summary>
        /// This value is only stored and nothing in this stub reads it, whereas the support library
        /// keeps a retained fragment alive across configuration changes.
        /// </summary>
        public bool RetainInstance { get; set; }

        public FragmentManager ChildFragmentManager =>
            childManager ??= new FragmentManager(null, this) { State = State };

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }

        /// <summary>Runs the lifecycle callbacks one step at a time up or down to the target state.</summary>
        internal void MoveTo(int target)
        {
            while (State < target)
            {
                switch (State)
                {
                    case Initial: OnCreate(null); break;
                    case Created: CreateView(); break;
                    case ViewCreated: OnStart(); break;
                    case Started: OnResume(); break;
                }
                State++;
                childManager?.DispatchState(State);
            }
            while (State > target)
            {
                childManager?.DispatchState(State - 1);
                switch (State)
                {
                    case Resumed: OnPause(); break;
                    case Started: OnStop(); break;
                    case ViewCreated:
                        OnDestroyView();
                        View?.Parent?.RemoveView(View);
                        View = null;
                        break;
                    case Created:
                        OnDestroy();
                        childManager = null;
                        break;
                }
                State--;
            }
        }

        void CreateView()
        {
            var container = InLayout ? LayoutParent : Manager.FindContainer(this);
            // Saved state is never restored here: OnCreate and OnCreateView always get a null
            // bundle, unlike the support library, which passes the saved state when a fragment is
            // recreated.
            View = OnCreateView(LayoutInflater.From(Activity), container, null);
            if (View == null) return;
            if (InLayout) { if (ContainerId != 0) View.Id = ContainerId; }
            else if (container != null && View != container && View.Parent == null) container.AddView(View);
            OnViewCreated(View, null);
        }
    }
}
