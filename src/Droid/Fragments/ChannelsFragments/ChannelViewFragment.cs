/*
 * Shows one channel: a header with name, share, live-stream and donate controls, a podcast grid
 * and a program schedule list. OnCreateView inflates the layout, lets three view holders find and
 * theme their views, takes the channel view model from the locator and then calls
 * BindToChannelData. Binding swaps in a fresh DisposeBag and fills it with view-model
 * subscriptions and with disposables that detach the click handlers, so everything is released
 * together in OnDestroyView. BindPodcasts and BindSchedule add to the same bag, so they must run
 * after it has been replaced.
 */
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using TALDANIA.Droid.Adapters;
using TALDANIA.Droid.ViewHolders.Channels;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System;

namespace TALDANIA.Droid.Fragments.ChannelsFragments
{
    public class ChannelViewFragment : BaseFragment
    {
        /// <summary>
        /// Holds every subscription and handler-detaching disposable made by binding;
        /// BindToChannelData replaces it and OnDestroyView disposes it.
        /// </summary>
        DisposeBag DisposeBag = new DisposeBag();

        /// <summary>
        /// Set in OnCreateView before binding; every bind method and click handler reads it, so
        /// binding before it is assigned would throw.
        /// </summary>
        ChannelViewModel channelViewModel;
        ChannelHeaderViewHolder headerViewHolder;
        ChannelPodcastsViewHolder podcastsViewHolder;
        ChannelScheduleViewHolder scheduleViewHolder;
        ChannelPodcastsAdapter podcastsAdapter;
        ChannelScheduleAdapater scheduleAdapter;

        public static ChannelViewFragment NewInstance()
        {
            return new ChannelViewFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            var _View = inflater.Inflate(Resource.Layout.channel_view_fragment, container, false);

            // Each holder looks up its views in the inflated layout; any header view may come back
            // null, which BindToChannelData checks before use.
            headerViewHolder = new ChannelHeaderViewHolder(_View);
            headerViewHolder.ThemeViews();

            podcastsViewHolder = new ChannelPodcastsViewHolder(_View);
            podcastsViewHolder.ThemeViews();

            scheduleViewHolder = new ChannelScheduleViewHolder(_View);
            scheduleViewHolder.ThemeViews();

            //setup the view model
            channelViewModel = ViewModelLocator.Channels.Channel;

            // Must follow the holder construction and the view-model lookup above, since binding
            // dereferences both.
            BindToChannelData();

            return _View;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Disposing the bag ends the subscriptions and also runs the Disposable.Create
            // callbacks that detach the click handlers.
            DisposeBag?.Dispose();
        }

        public void BindToChannelData()
        {
            // Disposing the previous bag first means a second call does not leave duplicate
            // subscriptions or handlers on the views.
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            // Each header block is skipped when its view is missing from the layout.
            if (headerViewHolder.channelNameTextView != null)
            {
                DisposeBag.Add(
                    channelViewModel.Name.Subscribe((channelName) =>
                    {
                        headerViewHolder.channelNameTextView.Text = channelName;
                    }));
            }

            if (headerViewHolder.channelShareButton != null)
            {
                DisposeBag.Add(
                    channelViewModel.ShareUrl.Subscribe((url) => {
                        Intent sendIntent = new Intent();
                        sendIntent.SetAction(Intent.ActionSend);
                        sendIntent.SetType("text/plain");
                        sendIntent.PutExtra(Intent.ExtraText, url);
                        StartActivity(sendIntent);
                    })
                );

                // The click only subscribes to ShareChannel with an empty handler; the send intent
                // is started by the ShareUrl subscription above whenever that stream emits.
                headerViewHolder.channelShareButton.Click += (o, ea) =>
                {
                    DisposeBag.Add(channelViewModel.ShareChannel().Subscribe((result) => { }));
                };
            }

            if (headerViewHolder.channelListenButton != null)
            {
                DisposeBag.Add(
                    channelViewModel.LiveStreamingUrl.Subscribe((liveStream) =>
                    {

                    }));

                // The icon follows playback state: true shows the pause drawable, false the play
                // drawable, set on the main thread because it touches a view.
                DisposeBag.Add(
                    channelViewModel.IsPlaying()
                                    .ObserveOn(AndroidSchedulers.MainThread())
                                    .Subscribe((isPlaying) =>
                                    {
                                        var resId = isPlaying ? Resource.Drawable.ic_pause_live : Resource.Drawable.ic_play_live;
                                        headerViewHolder.channelListenIcon.SetImageResource(resId);
                                    }));

                // Attached as a method group so the identical delegate can be removed by the
                // disposable registered next.
                headerViewHolder.channelListenButton.Click += OnLiveStreamClick;
                DisposeBag.Add(
                    Disposable.Create(() =>
                    {
                        headerViewHolder.channelListenButton.Click -= OnLiveStreamClick;
                    })
                );
            }

            if (headerViewHolder.donateButton != null)
            {
                headerViewHolder.donateButton.Click += OnDonateClick;
                DisposeBag.Add(
                    Disposable.Create(() =>
                    {
                        headerViewHolder.donateButton.Click -= OnDonateClick;
                    })
                );
            }

            // Called after the bag is replaced so the list subscriptions land in the new bag.
            BindPodcasts();
            BindSchedule();
        }

        void BindPodcasts()
        {
            var recycler = podcastsViewHolder.podcastsRecyclerView;
            podcastsAdapter = new ChannelPodcastsAdapter(Context);
            recycler.SetAdapter(podcastsAdapter);

            // Podcasts are laid out three per row.
            var layoutManager = new GridLayoutManager(Context, 3);
            recycler.SetLayoutManager(layoutManager);

            DisposeBag.Add(
                channelViewModel.Podcasts
                      .ObserveOn(AndroidSchedulers.MainThread())
                      .Subscribe((System.Collections.Generic.IList<PodcastViewModel> list) =>
                      {
                          // The whole list is replaced and the adapter refreshed in full on every
                          // emission.
                          podcastsAdapter.UpdatePodcastsList(list);
                          podcastsAdapter.NotifyDataSetChanged();
                      }));
        }

        void BindSchedule()
        {
            var recycler = scheduleViewHolder.scheduleRecycler;

            scheduleAdapter = new ChannelScheduleAdapater(Context);
            recycler.SetAdapter(scheduleAdapter);

            var layoutManager = new LinearLayoutManager(Context);
            recycler.SetLayoutManager(layoutManager);

            DisposeBag.Add(
                channelViewModel.ProgramSchedule
                      .ObserveOn(AndroidSchedulers.MainThread())
                      .Subscribe((System.Collections.Generic.IList<ProgramViewModel> list) =>
                      {
                          scheduleAdapter.UpdateList(list);
                      }));
        }

        void OnLiveStreamClick(object o, EventArgs ea)
        {
            // Take(1) reads the current playing state once and completes, so one click toggles
            // exactly once: true calls Pause, false calls PlayNow.
            DisposeBag.Add(channelViewModel.IsPlaying()
                                           .Take(1)
                                           .ObserveOn(AndroidSchedulers.MainThread())
                                           .Subscribe((isPlaying) =>
                                           {
                                               if (isPlaying)
                                                   channelViewModel.Pause();
                                               else
                                                   channelViewModel.PlayNow();
                                           }));
        }

        void OnDonateClick(object sender ,EventArgs ea)
        {
            // Opens the donation page through an ACTION_VIEW intent, letting the system pick an
            // activity that can show the URI.
            var url = "https://taldania.org/donate";
            var i = new Intent(Intent.ActionView);
            i.SetData(Android.Net.Uri.Parse(url));
            StartActivity(i);
        }
    }
}
