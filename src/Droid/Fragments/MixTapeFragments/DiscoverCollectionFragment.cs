/*
 * Shows one discover section as a vertical list. The section comes from the constructor;
 * OnCreateView builds the recycler and adapter, takes the discover view model and calls
 * BindDiscover. Only the Playlists section subscribes, turning each emitted series sequence into a
 * list with an empty first slot before handing it to the adapter, and logs a list view to
 * analytics. The subscription lives in a bag that is replaced on each bind and disposed in
 * OnDestroyView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Android.OS;
using Android.Views;
using Android.Support.V7.Widget;

using TALDANIA.Droid.Adapters;
using Rx.Xamarin.Android.Core;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid.Fragments.MixTapeFragments
{
    public class DiscoverCollectionFragment : BaseFragment
    {
        /// <summary>
        /// Set only by the parameterized constructor; with the parameterless one it keeps the
        /// enum's default value.
        /// </summary>
        DiscoverType section;

        DisposeBag disposeBag;
        DiscoverViewModel discover;

        RecyclerView recycler;
        DiscoverCollectionAdapter adapter;

        /// <summary>
        /// Leaves section at its default, so BindDiscover subscribes only if that default is
        /// Playlists.
        /// </summary>
        public DiscoverCollectionFragment()
        {

        }

        public DiscoverCollectionFragment(DiscoverType section)
        {
            this.section = section;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            disposeBag?.Dispose();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var _View = inflater.Inflate(Resource.Layout.discover_recycler_fragment, container, false);

            recycler = _View.FindViewById<RecyclerView>(Resource.Id.discoverRecycler);
            adapter = new DiscoverCollectionAdapter(Context);
            recycler.SetAdapter(adapter);

            var layoutManager = new LinearLayoutManager(Context);
            recycler.SetLayoutManager(layoutManager);

            discover = ViewModelLocator.Discover;

            BindDiscover();

            return _View;
        }

        private void BindDiscover()
        {
            disposeBag?.Dispose();
            disposeBag = new DisposeBag();

            // Any other section binds nothing, and the list stays empty.
            if (section == DiscoverType.Playlists)
            {
                disposeBag.Add(
                    discover.FetchSeries()
                        .ObserveOn(AndroidSchedulers.MainThread())
                        .Subscribe((series) =>
                        {
                            // ToList gives a mutable List, which UpdateAdapter needs for its
                            // Insert call.
                            List<SeriesViewModel> list = series.ToList();
                            UpdateAdapter(list);
                        }));

                // Logged once per bind, not once per emission.
                ViewModelLocator.AnalyticsService.TrackViewList(AnalyticsContentType.Playlists);
            }
        }

        public void UpdateAdapter(IList<SeriesViewModel> seriesList)
        {
            // The null entry occupies position 0, so 4 series become 5 items with item 0 null. The
            // passed list is mutated and must support Insert; a fixed-size list would throw
            // NotSupportedException.
            seriesList.Insert(0, null);
            adapter.UpdateList(seriesList);
        }
    }
}
