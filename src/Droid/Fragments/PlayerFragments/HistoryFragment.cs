/*
 * Shows the listening history as a list and lets the user clear it. OnCreateView subscribes to the
 * queue's history playlist, and on its first emission only, BindData gives the recycler an
 * adapter, follows the playlist contents on the main thread and hooks up the clear button. Every
 * subscription and handler detach goes into one DisposeBag, which is replaced when the view is
 * created and disposed with the view; historyPulled is reset at that point so a recreated view
 * binds again.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.Adapters;
using Rx.Xamarin.Android.Core;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid.Fragments.PlayerFragments
{
    public class HistoryFragment : BaseFragment
    {
        public HistoryFragment() { }

        RecyclerView historyRecycler;
        Button clearHistory;
        MyQueueViewModel myQueue;
        PlaylistViewModel history;
        IList<StoryViewModel> stories;
        bool historyPulled = false;
        /// <summary>
        /// Holds every subscription and click-handler detach for the current view; a new bag is
        /// created in OnCreateView and disposed in OnDestroyView.
        /// </summary>
        DisposeBag DisposeBag = new DisposeBag();

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            var view = inflater.Inflate(Resource.Layout.fragment_history, container, false);

            historyRecycler = view.FindViewById<RecyclerView>(Resource.Id.historyRecycler);
            clearHistory = view.FindViewById<Button>(Resource.Id.clearHistory);

            // Disposes whatever an earlier view left behind before starting a fresh bag, so old
            // subscriptions and handlers do not stay attached.
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            myQueue = ViewModelLocator.MyQueue;

            DisposeBag.Add(myQueue.History.Subscribe(history => {
                // Only the first history playlist emitted is bound; later emissions are ignored
                // until OnDestroyView clears the flag.
                if (!historyPulled) {
                    this.history = history;
                    BindData();
                    historyPulled = true;
                }
            }));
            return view;
        }

        public override void OnDestroyView() {
            base.OnDestroyView();
            historyPulled = false;
            DisposeBag?.Dispose();
        }

        void BindData() {
            if (historyRecycler != null) {
                var adapter = new RelatedStoriesAdapter(Context, Resource.Layout.listitem_history_story);
                historyRecycler.SetAdapter(adapter);
                var layoutManager = new LinearLayoutManager(Context);
                historyRecycler.SetLayoutManager(layoutManager);

                DisposeBag.Add(history.Contents.ObserveOn(AndroidSchedulers.MainThread()).Subscribe(list => {
                    // Keeps the latest list so the clear button knows exactly which stories to
                    // remove.
                    stories = list;
                    adapter.UpdateStories(list);
                }));
            }
            if (clearHistory != null) {
                clearHistory.Click += ClearHistoryClick;
                // The detach is registered in the bag so the handler is removed when the view is
                // destroyed.
                DisposeBag.Add(Disposable.Create(() => {
                    clearHistory.Click -= ClearHistoryClick;
                }));
            }
        }

        void ClearHistoryClick(object o, EventArgs ea) {
            if (stories != null) {
                // Sends the last received list to the history-removal subject and empties the
                // adapter at once, without waiting for the contents stream to emit again.
                myQueue.Listening.RemoveStoriesFromHistory.OnNext(stories);
                (historyRecycler.GetAdapter() as RelatedStoriesAdapter).UpdateStories(new List<StoryViewModel>());
            }
        }
    }
}
