// Stand-in for the Android Support Library v4: FragmentTransaction.
namespace Android.Support.V4.App
{
    using System;
    using System.Collections.Generic;
    using Android.Views;

    public class FragmentTransaction : Java.Lang.Object
    {
        internal enum Kind { Add, Replace, Remove, Attach, Detach }

        internal sealed class Op
        {
            public Kind Kind;
            public int ContainerId;
            public ViewGroup Container;
            public Fragment Fragment;
        }

        readonly FragmentManager manager;
        internal readonly List<Op> Ops = new List<Op>();
        // What execution did (true = added, false = removed), reversed when popped from the back stack.
        internal readonly List<(bool Added, Fragment Fragment)> Done = new List<(bool, Fragment)>();
        internal bool OnBackStack;
        internal string Name;
        internal int[] Animations;
        bool committed;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        FragmentTransaction With(Kind kind, int containerId, ViewGroup container, Fragment fragment)
        {
            Ops.Add(new Op { Kind = kind, ContainerId = containerId, Container = container, Fragment = fragment });
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => With(Kind.Add, containerViewId, null, fragment);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => With(Kind.Replace, containerViewId, null, fragment);

        public FragmentTransaction Remove(Fragment fragment) => With(Kind.Remove, 0, null, fragment);

        // For pager pages: the container is the pager itself; detached fragments keep their instance but lose their view.
        internal FragmentTransaction Add(ViewGroup container, Fragment fragment) => With(Kind.Add, container.Id, container, fragment);
        internal FragmentTransaction Attach(Fragment fragment) => With(Kind.Attach, 0, null, fragment);
        internal FragmentTransaction Detach(Fragment fragment) => With(Kind.Detach, 0, null, fragment);

        public FragmentTransaction AddToBackStack(string name)
        {
            OnBackStack = true;
            Name = name;
            return this;
        }

        public FragmentTransaction SetCustomAnimations(int enter, int exit) => SetCustomAnimations(enter, exit, 0, 0);

        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit)
        {
            Animations = new[] { enter, exit, popEnter, popExit };
            return this;
        }

        /// <summary>Queues the transaction; it runs on the next main-looper turn or at ExecutePendingTransactions.</summary>
        public int Commit()
        {
            if (committed) throw new InvalidOperationException("commit already called");
            committed = true;
            return manager.Enqueue(this);
        }

        /// <summary>
        /// This is the same as Commit here, because the stub has no saved-state check for it to
        /// skip.
        /// </summary>
        public int CommitAllowingStateLoss() => Commit();

        /// <summary>
        /// Unlike the support library's public CommitNow, this one is internal and checks neither
        /// for an earlier commit nor for AddToBackStack, where the library throws in both cases.
        /// </summary>
        internal void CommitNow()
        {
            committed = true;
            manager.Execute(this);
        }
    }
}
