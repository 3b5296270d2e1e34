/*
 * Shows the favorites playlist as a vertical list of stories. OnCreateView subscribes to the
 * queue's Favorites stream; each emitted playlist is stored and BindData builds a new adapter and
 * layout manager for it and subscribes to the playlist's Contents. The contents field keeps the
 * latest Contents subscription, so switching playlists ends the old one. Both subscriptions sit in
 * a bag that OnDestroyView disposes.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Support.V7.Widget;
using TALDANIA.Droid.Adapters;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace TALDANIA.Droid.Fragments.PlayerFragments
{
    public class FavoritesFragment : BaseFragment
    {
        private RecyclerView favoritesRecycler;
        PlaylistViewModel favorites;
        /// <summary>
        /// Only the Contents subscription of the current playlist; it is disposed before a new one
        /// is made.
        /// </summary>
        IDisposable contents;
        DisposeBag DisposeBag = new DisposeBag();

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var _View = inflater.Inflate(Resource.Layout.favorites_fragment, container, false);

            favoritesRecycler = _View.FindViewById<RecyclerView>(Resource.Id.favoritesRecyclerView);

            var myQueue = ViewModelLocator.MyQueue;

            // Disposing an earlier bag first means a recreated view does not keep subscriptions
            // from the previous one.
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();
            DisposeBag.Add(myQueue.Favorites
                .ObserveOn(AndroidSchedulers.MainThread())
                .Subscribe((PlaylistViewModel favorites) =>
                {
                    // Each emission gives a new playlist, and BindData builds a fresh adapter for
                    // it and releases the earlier Contents subscription.
                    this.favorites = favorites;
                    BindData();
                }));

            return _View;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            DisposeBag?.Dispose();
        }

        void BindData()
        {
            // Without the recycler in the layout, nothing is bound and the emitted playlist is
            // only stored.
            if (favoritesRecycler != null)
            {
                var adapter = new RelatedStoriesAdapter(Context, Resource.Layout.related_stories_list_item);
                favoritesRecycler.SetAdapter(adapter);

                var layoutManager = new LinearLayoutManager(Context);
                favoritesRecycler.SetLayoutManager(layoutManager);

                // Ends the previous playlist's Contents subscription so only the current playlist
                // updates the newly created adapter.
                contents?.Dispose();
                DisposeBag.Add(contents =
                    favorites.Contents
                          .ObserveOn(AndroidSchedulers.MainThread())
                          .Subscribe((System.Collections.Generic.IList<StoryViewModel> list) =>
                          {
                              // Each emitted list replaces the stories shown by this adapter.
                              adapter.UpdateStories(list);
                          }));
            }
        }
    }
}
