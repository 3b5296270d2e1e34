/*
 * Podcast detail screen: shows the name, cover, description, a subscribe toggle, the authors,
 * related stories and a share action. OnCreateView finds the views, applies theme text styles and
 * installs both list adapters. OnStart binds to the view model when one was given and sets the
 * title bar. OnStop disposes podcastDisposeBag, so every binding lives only from start to stop and
 * is rebuilt on each start. The click handlers add their own subscriptions to the same bag, so
 * stopping the fragment also cancels a toggle or share still in flight.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Collections.Generic;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;

using Rx.Xamarin.Android.Core;

using Com.Bumptech.Glide;

using TALDANIA.Droid.Adapters;
using TALDANIA.Droid.MainAdapters;
using TALDANIA.ViewModel;
using Android.Content;
using TALDANIA.Droid.UI_Helpers;

namespace TALDANIA.Droid.Fragments.PodcastFragments
{
	public class PodcastDetailFragment : BaseFragment
	{
		//Bindings
		private DisposeBag podcastDisposeBag;

		private PodcastViewModel podcast;
		private RecyclerView authorList;
		private AuthorListAdapter adapter;

		private TextView relatedStoriesLabel;
		private RecyclerView relatedStoriesRecyclerView;
		private RelatedStoriesAdapter relatedStoriesAdapter;

		// Player
		private TextView podcastNameLabel;
		private ImageView podcastImageView;
		private RelativeLayout shareLayout;

		// Podcast Info
		private TextView podcastDescriptionLabel;
		private Button podcastSubscribeButton;

		private IList<AuthorViewModel> authors = new List<AuthorViewModel>();

		/// <summary>
		/// Leaves podcast null; OnStart then skips binding and only sets the title.
		/// </summary>
		public PodcastDetailFragment() : base()
		{

		}

		public PodcastDetailFragment(PodcastViewModel podcast) : base() 
		{
			this.podcast = podcast;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_podcast_detail, container, false);
			LocateViews(view);
			ThemeViews();

			adapter = new AuthorListAdapter(Context);
			authorList.SetAdapter(adapter);
            authorList.SetLayoutManager(new LinearLayoutManager(Context));

			relatedStoriesAdapter = new RelatedStoriesAdapter(Context, Resource.Layout.recycler_type_primary_story_preview);
			relatedStoriesRecyclerView.SetAdapter(relatedStoriesAdapter);
			var storyLayoutManager = new LinearLayoutManager(Context);
			relatedStoriesRecyclerView.SetLayoutManager(storyLayoutManager);

			return view;
		}

		public override void OnStop()
		{
			base.OnStop();
			podcastDisposeBag?.Dispose();
		}

		public override void OnStart()
		{
			base.OnStart();
			if (podcast != null)
			{
				BindToPodcastViewModel();
			}
			SetTitleBar();
		}

		private void SetTitleBar()
		{
			(Activity as HomeContentActivity).SetActionBarText("Podcast");
		}

		public void LocateViews(View rootView)
		{
			// Podcast Info View
			authorList = rootView.FindViewById<RecyclerView>(Resource.Id.podcastAuthors);
			podcastNameLabel = rootView.FindViewById<TextView>(Resource.Id.podcastName);
			podcastImageView = rootView.FindViewById<ImageView>(Resource.Id.podcastImage);

			// Related Stories
			relatedStoriesRecyclerView = rootView.FindViewById<RecyclerView>(Resource.Id.relatedStoriesList);
			podcastDescriptionLabel = rootView.FindViewById<TextView>(Resource.Id.podcastDescription);
			podcastSubscribeButton = rootView.FindViewById<Button>(Resource.Id.podcastSubscribe);

			relatedStoriesLabel = rootView.FindViewById<TextView>(Resource.Id.relatedStoriesLabel);
			shareLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.podcast_destination_share_button);
		}

		public void BindToPodcastViewModel()
		{
			// Clears any earlier binding so that repeated starts do not stack subscriptions or
			// click handlers.
			if (podcastDisposeBag != null)
			{
				podcastDisposeBag.Dispose();
			}

			podcastDisposeBag = new DisposeBag();

			var uiScheduler = AndroidSchedulers.MainThread();


			if (podcastNameLabel != null)
			{
				podcastDisposeBag.Add(podcast.Name.ObserveOn(uiScheduler).Subscribe((name) =>
				{
					podcastNameLabel.Text = name;
				}));
			}

			if (podcastImageView != null)
			{
				podcastDisposeBag.Add(
					podcast.CoverImage
						   .ObserveOn(uiScheduler)
						   .Where((asset) => UI_Helpers.ImageHelper.isValidGlideContext(Context))
						   .Subscribe((asset) => {
								// A null asset clears the view so an earlier cover does not stay
								// shown; a real asset is loaded through a 900 by 900 URL.
								if (asset != null)
								{
									Glide.With(Context)
										 .Load(UI_Helpers.ImageHelper.ImageUrlFromAsset(asset, 900, 900))
										 .Into(podcastImageView);
								}
								else
								{
									Glide.With(Context).Clear(podcastImageView);
								}
							}));
			}

			if (podcastDescriptionLabel != null)
			{
				podcastDisposeBag.Add(podcast.Description.ObserveOn(uiScheduler).Subscribe((description) =>
				{
					podcastDescriptionLabel.Text = description;
				}));
			}

			if (podcastSubscribeButton != null)
			{
				// Each subscription state swaps the label, text colour and background together, so
				// the button always reflects the latest value.
				podcastDisposeBag.Add(podcast.IsSubscribed().ObserveOn(AndroidSchedulers.MainThread()).Subscribe((subscribed) =>
				{
					if (subscribed)
					{
						podcastSubscribeButton.Text = "Unsubscribe";
						podcastSubscribeButton.SetTextColor(ContextCompat.GetColorStateList(Context, Resource.Color.warmGrey));
						podcastSubscribeButton.SetBackgroundResource(Resource.Drawable.box_with_border);
					}
					else
					{
						podcastSubscribeButton.Text = "Subscribe";
						podcastSubscribeButton.SetTextColor(ContextCompat.GetColorStateList(Context, Resource.Color.white));
						podcastSubscribeButton.SetBackgroundResource(Resource.Drawable.primary_action_button_background);
					}
				}));

				// A toggle still pending at OnStop was disposed with the bag and never enabled the
				// button again.
				podcastSubscribeButton.Enabled = true;
				podcastSubscribeButton.Click += SubscribeClick;
				podcastDisposeBag.Add(System.Reactive.Disposables.Disposable.Create(() =>
				{
					podcastSubscribeButton.Click -= SubscribeClick;
				}));
			}

			// Author lists go to the author adapter through UpdateAuthorsList.
			podcastDisposeBag.Add(podcast.Authors.Subscribe((authors) =>
			{
				UpdateAuthorsList(authors);
			}));

			if (shareLayout != null)
			{
				// Every value this stream emits starts an ACTION_SEND activity carrying the URL as
				// plain text.
				podcastDisposeBag.Add(podcast.ShareUrl.Subscribe((url) => {
					var sendIntent = new Intent();
					sendIntent.SetAction(Intent.ActionSend);
					sendIntent.SetType("text/plain");
					sendIntent.PutExtra(Intent.ExtraText, url);
					StartActivity(sendIntent);
				}));

				shareLayout.Click += ShareClick;
				podcastDisposeBag.Add(System.Reactive.Disposables.Disposable.Create(() => {
					shareLayout.Click -= ShareClick;
				}));
			}

			// Take(1) lets only the first story request navigate during one binding; the next
			// OnStart binds again. The story is put in BagService before the detail fragment is
			// pushed.
			podcastDisposeBag.Add(podcast.PresentStoryDetail.Take(1).Subscribe(story =>
			{
				if (Context is HomeContentActivity activity)
				{
					BagService.Instance().Item = story;
					activity.PushFragment(new StoryDetailFragment(story), "StoryDetail");
				}
			}));

			// Requests 25 related stories; an empty list is ignored, so the adapter keeps whatever
			// it showed before.
			podcastDisposeBag.Add(podcast.Stories(Observable.Return(25)).ObserveOn(uiScheduler).Subscribe((listOfStories) =>
			{
				if (listOfStories.Count > 0)
				{
					relatedStoriesAdapter.UpdateStories(listOfStories);
				};
			}));

			podcastDisposeBag.Add(podcast.Authors.Subscribe((list) =>
			{
				adapter.UpdateList(list);
			}));

		}

		private void SubscribeClick(object o, EventArgs ea)
		{
			// Disabled until the toggle finishes so a second tap cannot start a competing request.
			podcastSubscribeButton.Enabled = false;

			// Reads the current state once and runs the opposite action: true leads to
			// Unsubscribe, false to Subscribe. Any error becomes false, so the button is enabled
			// again either way.
			podcastDisposeBag.Add(podcast.IsSubscribed()
			                             .Take(1)
			                             .Select(subscribed => !subscribed ? podcast.Subscribe() : podcast.Unsubscribe())
			                             .Switch()
			                             .Catch<bool, Exception>(ex => {
											return Observable.Return(false);
			                             })
			                             .ObserveOn(AndroidSchedulers.MainThread())
			                             .Subscribe(result => {
				                             podcastSubscribeButton.Enabled = true;
			                             }));
		}

		private void ShareClick(object o, EventArgs ea)
		{
			// A false result shows a toast and hides the share layout; a true result changes
			// nothing.
			podcastDisposeBag.Add(podcast.Share().Subscribe((result) => {
				if (result) { return; }

				Toast.MakeText(Context, "Unfortunately this podcast can't be shared!", ToastLength.Short).Show();
				SafeViewManipulator.SetViewsGone(shareLayout);
			}));
		}


		private void ThemeViews()
		{
			// Get Current Theme
			var themeHelper = TALDANIAThemeHelper.GetInstance(Context);

			// Podcast Info View
			themeHelper.ThemeTextView(podcastNameLabel, TALDANIAThemeHelper.TextStyle.LargeHeadline);
			themeHelper.ThemeTextView(podcastDescriptionLabel, TALDANIAThemeHelper.TextStyle.BodyCopy);
			themeHelper.ThemeTextView(relatedStoriesLabel, TALDANIAThemeHelper.TextStyle.SmallHeadline);
		}

		/// <summary>
		/// Sends the author at the tapped position to PresentAuthorDetail, indexing the authors
		/// field.
		/// </summary>
		private void AuthorList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			this.podcast.PresentAuthorDetail.OnNext(authors[e.Position]);
		}

		/// <summary>
		///  Updates the author list adapter, thus updating the list.
		/// </summary>
		/// <param name="authorsList"> List of authors. </param>
		private void UpdateAuthorsList(IList<AuthorViewModel> authorsList)
		{
			adapter.UpdateList(authorsList);
		}
	}
}
