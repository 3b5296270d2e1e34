/*
 * Profile screen listing what the listener is subscribed to, in separate accordion sections for
 * podcasts, authors and series, with the playlists section hidden. LocateViews wraps each section
 * it finds in a SubscriptionAccordianViewHolder. For each of those, BindData sets a title, an
 * adapter and a layout manager, then subscribes to the listener's subscriptions for that section
 * and updates the list and its counter on the main thread. The subscriptions live in one
 * DisposeBag that is replaced on each bind and disposed with the view.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid;
using TALDANIA.Droid.Adapters;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.Droid.ViewHolders.Profile;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;

namespace TALDANIA.Droid.Fragments.ProfileTabFragments
{
    public class SubscriptionsFragment : BaseFragment
    {
        /// <summary>
        /// Replaced on each BindData and disposed with the view.
        /// </summary>
        DisposeBag DisposeBag = new DisposeBag();
        /// <summary>
        /// Read from the shared locator when the fragment is constructed, not when the view is
        /// created.
        /// </summary>
        TALDANIA.ViewModel.ListenerViewModel listener = ViewModelLocator.SharedInstance.Listener;

        View podcastsAccordian;
        SubscriptionAccordianViewHolder podcastsViewHolder;

        View authorsAccordian;
        SubscriptionAccordianViewHolder authorsViewHolder;

        View seriesAccordian;
        SubscriptionAccordianViewHolder seriesViewHolder;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var inflated = inflater.Inflate(Resource.Layout.fragment_subscriptions, container, false);
            LocateViews(inflated);
            BindData();
            return inflated;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            DisposeBag?.Dispose();
        }

        private void LocateViews(View inflated)
        {
            podcastsAccordian = inflated.FindViewById(Resource.Id.podcastsAccordian);
            // A holder exists only for a section view that was found; BindData checks the same
            // view before using the holder.
            if (podcastsAccordian != null) { podcastsViewHolder = new SubscriptionAccordianViewHolder(podcastsAccordian); }

            authorsAccordian = inflated.FindViewById(Resource.Id.authorsAccordian);
            if (authorsAccordian != null) { authorsViewHolder = new SubscriptionAccordianViewHolder(authorsAccordian); }

            seriesAccordian = inflated.FindViewById(Resource.Id.seriesAccordian);
            if (seriesAccordian != null) { seriesViewHolder = new SubscriptionAccordianViewHolder(seriesAccordian); }

            var playlistsAccordian = inflated.FindViewById(Resource.Id.playlistsAccordian);
            if (playlistsAccordian != null)
            {
                // Gone rather than invisible, so the playlists section takes no space in the
                // layout.
                playlistsAccordian.Visibility = ViewStates.Gone;
            }
        }

        public void BindData()
        {
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            if (podcastsAccordian != null)
            {
                BindAccordian(podcastsAccordian, podcastsViewHolder, AccordianType.Podcasts);
                // Reads back the adapter that BindAccordian has just installed on this recycler.
                var podcastsAdapter = podcastsViewHolder.recycler.GetAdapter() as SubscriptionRecyclerAdapter;

                DisposeBag.Add(listener.TaxonomySubscriptions(ListenerViewModel.SubscriptionSection.Podcasts)
                                       .ObserveOn(AndroidSchedulers.MainThread())
                                       .Subscribe(list => {
                    podcastsAdapter.UpdateList(list);
                    // The counter shows the number of entries; a list of 3 subscriptions displays
                    // "3".
                    podcastsViewHolder.counter.Text = list.Count.ToString();
                }));
            }

            if (authorsAccordian != null)
            {
                BindAccordian(authorsAccordian, authorsViewHolder, AccordianType.Authors);
                var authorsAdapter = authorsViewHolder.recycler.GetAdapter() as SubscriptionRecyclerAdapter;

                DisposeBag.Add(listener.TaxonomySubscriptions(ListenerViewModel.SubscriptionSection.Authors)
                                       .ObserveOn(AndroidSchedulers.MainThread())
                                       .Subscribe(list => {
                    authorsAdapter.UpdateList(list);
                    authorsViewHolder.counter.Text = list.Count.ToString();
                }));
            }

            if (seriesAccordian != null)
            {
                // The series section is built as the Playlists type, so its title reads
                // "Playlists" and it uses a StoryCollection adapter, while its data comes from the
                // Series subscription section.
                BindAccordian(seriesAccordian, seriesViewHolder, AccordianType.Playlists);
                var seriesAdapter = seriesViewHolder.recycler.GetAdapter() as SubscriptionRecyclerAdapter;

                DisposeBag.Add(listener.TaxonomySubscriptions(ListenerViewModel.SubscriptionSection.Series)
                                       .ObserveOn(AndroidSchedulers.MainThread())
                                       .Subscribe(list => {
                    seriesAdapter.UpdateList(list);
                    seriesViewHolder.counter.Text = list.Count().ToString();
                }));
            }
        }

        /// <summary>
        /// Gives a section its title, a new SubscriptionRecyclerAdapter and a vertical linear
        /// layout manager; the recycler is taken from the holder, not from the accordion view.
        /// </summary>
        private void BindAccordian(View accordian, SubscriptionAccordianViewHolder viewHolder, AccordianType type) {
            if (accordian != null)
            {
                viewHolder.subscriptionType.Text = TitleForType(type);

                SubscriptionRecyclerAdapter adapter;
                // Authors get an Author adapter; every other type gets a StoryCollection adapter.
                if(type == AccordianType.Authors) {
                    adapter = new SubscriptionRecyclerAdapter(Context, SubscriptionType.Author);
                } else { 
                    adapter = new SubscriptionRecyclerAdapter(Context, SubscriptionType.StoryCollection);
                }

                viewHolder.recycler.SetAdapter(adapter);

                var layoutManager = new LinearLayoutManager(Context);
                viewHolder.recycler.SetLayoutManager(layoutManager);
            }
        }

        /// <summary>
        /// Maps each section type to its heading; any type not listed gets an empty title.
        /// </summary>
        private string TitleForType(AccordianType type) {
            switch (type)
            {
                case AccordianType.Podcasts:
                    return "Podcasts";
                case AccordianType.Authors:
                    return "Authors";
                case AccordianType.Playlists:
                    return "Playlists";
                default:
                    return "";
            }
        }

    }
}
