// Stand-in for the Android Support Library v4: FragmentManager (fragments, pending transactions, back stack).
namespace Android.Support.V4.App
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Android.OS;
    using Android.Views;

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity activity;   // the host, for an activity's manager
        readonly Fragment parent;             // the parent fragment, for a child manager
        readonly List<Fragment> added = new List<Fragment>();
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        readonly List<Action> pending = new List<Action>();
        bool posted, executing, destroyed;
        int nextBackStackId;

        /// <summary>The host's lifecycle state; fragments follow it.</summary>
        internal int State;

        internal FragmentManager(FragmentActivity activity, Fragment parent)
        {
            this.activity = activity;
            this.parent = parent;
        }

        internal FragmentActivity Activity => parent != null ? parent.Activity : activity;


        public IList<Fragment> Fragments => new List<Fragment>(added);

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentById(int id) => added.LastOrDefault(f => f.ContainerId == id);

        /// <summary>Pops the top back-stack entry (name null), or the entries above the named one (and it too with flags 1).</summary>
        public void PopBackStack(string name, int flags) => Post(() => PopNow(name, flags));

        public bool ExecutePendingTransactions()
        {
            if (executing) return false;
            executing = true;
            bool ran = false;
            try
            {
                while (pending.Count > 0)
                {
                    var next = pending[0];
                    pending.RemoveAt(0);
                    next();
                    ran = true;
                }
            }
            finally { executing = false; }
            return ran;
        }

        internal int Enqueue(FragmentTransaction t)
        {
            Post(() => Execute(t));
            return t.OnBackStack ? nextBackStackId++ : -1;
        }

        void Post(Action action)
        {
            pending.Add(action);
            if (posted) return;
            posted = true;
            Looper.MainLooper.Post(() => { posted = false; ExecutePendingTransactions(); });
        }

        internal void Execute(FragmentTransaction t)
        {
            if (destroyed) return;
            foreach (var op in t.Ops)
            {
                var f = op.Fragment;
                switch (op.Kind)
                {
                    case FragmentTransaction.Kind.Replace:
                        foreach (var old in added.Where(x => x.ContainerId == op.ContainerId && x != f).ToList())
                        {
                            Remove(old, t.OnBackStack);
                            t.Done.Add((false, old));
                        }
                        Add(f, op.ContainerId, null);
                        t.Done.Add((true, f));
                        break;
                    case FragmentTransaction.Kind.Add:
                        Add(f, op.ContainerId, op.Container);
                        t.Done.Add((true, f));
                        break;
                    case FragmentTransaction.Kind.Remove:
                        if (!added.Contains(f)) break;
                        Remove(f, t.OnBackStack);
                        t.Done.Add((false, f));
                        break;
                    case FragmentTransaction.Kind.Attach:
                    case FragmentTransaction.Kind.Detach:
                        f.Detached = op.Kind == FragmentTransaction.Kind.Detach;
                        f.MoveTo(TargetFor(f));
                        break;
                }
            }
            if (t.OnBackStack) backStack.Add(t);
        }

        internal void Add(Fragment f, int containerId, ViewGroup container)
        {
            f.Manager = this;
            f.ContainerId = containerId;
            f.Container = container;
            f.Detached = false;
            if (!added.Contains(f)) added.Add(f);
            f.MoveTo(TargetFor(f));
        }

        // A fragment removed by a back-stack transaction keeps its instance (state Created) so a pop can bring it back.
        void Remove(Fragment f, bool keep)
        {
            added.Remove(f);
            f.MoveTo(keep ? Math.Min(f.State, Fragment.Created) : Fragment.Initial);
        }

        /// <summary>Reverses the last back-stack transaction (or down to a named one); true when one was popped.</summary>
        internal bool PopNow(string name = null, int flags = 0)
        {
            if (destroyed) return false;
            int index = backStack.Count - 1;
            if (name != null)
            {
                index = backStack.FindLastIndex(t => t.Name == name);
                if (index < 0) return false;
                if ((flags & 1) == 0) index++;
            }
            if (index < 0 || index >= backStack.Count) return false;
            while (backStack.Count > index)
            {
                var t = backStack[backStack.Count - 1];
                backStack.RemoveAt(backStack.Count - 1);
                for (int i = t.Done.Count - 1; i >= 0; i--)
                {
                    var (wasAdded, f) = t.Done[i];
                    if (wasAdded) Remove(f, false);
                    else Add(f, f.ContainerId, f.Container);
                }
            }
            return true;
        }

        int TargetFor(Fragment f)
        {
            int s = State;
            if (f.InLayout && s == Fragment.Created) s = Fragment.ViewCreated;   // layout fragments need their view at once
            if (f.Detached) s = Math.Min(s, Fragment.Created);
            return s;
        }

        /// <summary>Moves every fragment to the host's new state (and destroys them all when the host is destroyed).</summary>
        internal void DispatchState(int state)
        {
            State = state;
            foreach (var f in added.ToList())
                if (added.Contains(f)) f.MoveTo(TargetFor(f));
            if (state != Fragment.Initial) return;
            foreach (var t in backStack)
                foreach (var (_, f) in t.Done)
                    if (!added.Contains(f)) f.MoveTo(Fragment.Initial);
            destroyed = true;
            pending.Clear();
        }

        /// <summary>The view a fragment's view goes into: the pager it was given, or the view with its
        /// container id in the activity (or, for a child manager, in the parent fragment's view).</summary>
        internal ViewGroup FindContainer(Fragment f)
        {
            if (f.Container != null || f.ContainerId == 0) return f.Container;
            var found = parent != null ? parent.View?.FindViewById(f.ContainerId) : Activity?.FindViewById(f.ContainerId);
            return found as ViewGroup
                ?? throw new InvalidOperationException($"No view found for id {f.ContainerId} ({Android.App.Platform.ResourceName(f.ContainerId)}) for fragment {f.GetType().Name}");
        }

        /// <summary>Creates and adds the fragment of a layout's &lt;fragment&gt; element and returns its view.</summary>
        internal View AddFromLayout(string className, int id, ViewGroup parentView)
        {
            var f = added.LastOrDefault(x => x.InLayout && x.ContainerId == id);
            if (f == null)
            {
                var type = Android.App.Platform.AppAssembly?.GetType(className)
                    ?? Android.App.Platform.AppAssembly?.GetTypes().FirstOrDefault(x => string.Equals(x.FullName, className, StringComparison.OrdinalIgnoreCase))
                    ?? Type.GetType(className)
                    ?? throw new InvalidOperationException($"Fragment class {className} not found");
                f = (Fragment)Activator.CreateInstance(type);
                f.InLayout = true;
            }
            f.View?.Parent?.RemoveView(f.View);
            f.LayoutParent = parentView;
            Add(f, id, null);
            return f.View;
        }
    }
}
