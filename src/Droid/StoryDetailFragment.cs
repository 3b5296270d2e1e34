/*
 * Shows the detail page of a single story. OnCreateView inflates the layout and wraps it in
 * StoryDetailViewHolder, then themes the views and calls BindStoryData. BindStoryData subscribes
 * each view that exists to the story view model's streams. Every subscription, and every step that
 * detaches a click handler, goes into disposeBag. BindStoryData replaces that bag, and
 * OnDestroyView disposes it. The play, favorite and queue handlers read the current state once
 * through Take(1) and then toggle it. Other bindings open the image viewer, share or e-mail
 * feedback, list tags and series, and report the story to analytics.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.Activities;
using TALDANIA.Droid.Adapters;
using TALDANIA.Droid.Fragments;
using TALDANIA.Droid.Fragments.MixTapeFragments;
using TALDANIA.Droid.MainAdapters;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.Droid.ViewHolders;
using TALDANIA.ViewModel;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Request;
using Rx.Xamarin.Android.Core;
using GalaSoft.MvvmLight;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace TALDANIA.Droid
{
	class StoryDetailFragment : BaseFragment
	{
		StoryViewModel story;
		StoryDetailViewHolder viewHolder;
		TagCollectionAdapter tagAdapter;
		/// <summary>
		/// Collects the subscriptions made in BindStoryData, in the click handlers and in
		/// BindFeedback, so that one Dispose releases all of them.
		/// </summary>
		DisposeBag disposeBag = new DisposeBag();

		public StoryDetailFragment()
		{
		}

		/// <summary>
		/// The parameterless constructor leaves story null, and BindStoryData then binds nothing,
		/// so only this constructor yields a working fragment.
		/// </summary>
		public StoryDetailFragment(StoryViewModel storyViewModel)
		{
			this.story = storyViewModel;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.storyDetailLayout, container, false);
			viewHolder = new StoryDetailViewHolder(view);

			ThemeViews();

			BindStoryData();

			(Activity as HomeContentActivity).SetActionBarText("Story");

			// The fragment instance, and with it story, survives configuration changes. Each
			// recreated view then goes through OnCreateView and is bound to the same story again.
			RetainInstance = true;
			return view;
		}



		public override void OnDestroyView()
		{
			base.OnDestroyView();
			// Disposing here unsubscribes from the streams and detaches the paired click handlers
			// from the destroyed views. The next OnCreateView gets a fresh bag from BindStoryData.
			disposeBag?.Dispose();
		}

		void BindStoryData()
		{
			// The old bag is disposed before the null check, so even a fragment without a story
			// drops any earlier bindings.
			disposeBag?.Dispose();
			disposeBag = new DisposeBag();
			if (story == null) return;

			if (viewHolder.storyHeadline != null)
			{
				disposeBag.Add(story.Title.Subscribe(title =>
				{
					viewHolder.storyHeadline.Text = title;
				}));
			}
			if (viewHolder.authorListView != null)
			{
				var listAdapter = new AuthorListAdapter(Context);
				viewHolder.authorListView.SetAdapter(listAdapter);
				var layoutManager = new LinearLayoutManager(Context);
				viewHolder.authorListView.SetLayoutManager(layoutManager);
				// Updates to the adapter touch views, so list values are moved to the main thread
				// first.
				disposeBag.Add(story.Authors.ObserveOn(AndroidSchedulers.MainThread()).Subscribe(list =>
				{
					listAdapter.UpdateList(list);
				}));
			}
			if (viewHolder.storyImage != null)
			{
				disposeBag.Add(
					story.Images.ObserveOn(AndroidSchedulers.MainThread()).Subscribe(list => 
			        {
						// With one or two images only the expand icon is shown, and with three or
						// more the slideshow icon is shown as well. Neither icon is hidden again
						// here when the count drops.
						if (list.Count() > 0)
						{
							SafeViewManipulator.ShowViews(viewHolder.expand_icon);
						}
				        if (list.Count() > 2)
				        {
							SafeViewManipulator.ShowViews(viewHolder.slideshow_icon);
				        }
			        })
				);

				// The Where step drops values while ImageHelper reports that Glide cannot use this
				// Context. A null asset clears any load on the image and hides the image and both
				// caption views.
				disposeBag.Add(
				    story.PrimaryImage
				         .ObserveOn(AndroidSchedulers.MainThread())
						 .Where(asset => ImageHelper.isValidGlideContext(Context))
				         .Subscribe(asset => {
					         if (asset == null)
					         {
						         Glide.With(Context).Clear(viewHolder.storyImage);
						         SafeViewManipulator.SetViewsGone(viewHolder.storyImage, viewHolder.caption, viewHolder.captionAuthor);
					         }
					         else
					         {
						         PopulateStoryImageFrame(asset);
					         }
				         })
				        );

				// Each handler attached in this method is paired with a Disposable that detaches
				// it. Disposing the bag therefore leaves no stale handlers on the views.
				viewHolder.storyImage.Click += StoryImage_Click;
				disposeBag.Add(Disposable.Create(() =>
				{
					viewHolder.storyImage.Click -= StoryImage_Click;
				}));
			}
			if (viewHolder.playPauseButton != null)
			{
				disposeBag.Add(
				    story.IsPlaying()
				         .ObserveOn(AndroidSchedulers.MainThread())
				         .Subscribe(playingStory => 
				        {
							UpdatePlayButtonIcon(playingStory);
				        })
				        );
				viewHolder.playPauseButton.Click += PlayStory;
				disposeBag.Add(Disposable.Create(() =>
				{
					viewHolder.playPauseButton.Click -= PlayStory;
				}));
			}
			if (viewHolder.shareButton != null)
			{
				// Every non-empty ShareUrl value starts an ACTION_SEND intent with the URL as
				// plain text. ShareClick itself only calls story.Share().
				disposeBag.Add(
				    story.ShareUrl
				         .Where(url => !String.IsNullOrEmpty(url))
				         .Subscribe(
				             url =>
				{
									Intent sendIntent = new Intent();
									sendIntent.SetAction(Intent.ActionSend);
									sendIntent.SetType("text/plain");
									sendIntent.PutExtra(Intent.ExtraText, url);

									StartActivity(sendIntent);
								}
				             )
				        );
				viewHolder.shareButton.Click += ShareClick;
				disposeBag.Add(Disposable.Create(() =>
				{
					viewHolder.shareButton.Click -= ShareClick;
				}));
			}
			if (viewHolder.toggleFromPlaylist != null)
			{
				disposeBag.Add(
					story.IsInPlaylist()
				         .ObserveOn(AndroidSchedulers.MainThread())
				         .Subscribe(inPlaylist => 
				        {
							int src = inPlaylist ? Resource.Drawable.ic_playlist_remove : Resource.Drawable.ic_queue_add;
							viewHolder.toggleFromPlaylist.SetImageResource(src);
				        })
				        );
				viewHolder.toggleFromPlaylist.Click += QueueClick;
				disposeBag.Add(Disposable.Create(() =>
				{
					viewHolder.toggleFromPlaylist.Click -= QueueClick;
				}));
			}
			if (viewHolder.favoriteButton != null)
			{
				disposeBag.Add(
				    story.IsInFavorites()
				         .ObserveOn(AndroidSchedulers.MainThread())
				         .Subscribe(inFavorites => 
				        {
							int src = inFavorites ? Resource.Drawable.ic_favorite_white : Resource.Drawable.ic_favorite_border_white;
							viewHolder.favoriteButton.SetImageResource(src);
				        })
				        );
				viewHolder.favoriteButton.Click += FavoritesClick;
				disposeBag.Add(Disposable.Create(() =>
				{
					viewHolder.favoriteButton.Click -= FavoritesClick;
				}));
			}
			if (viewHolder.storyOfflineStateLabel != null)
			{
				// CombineLatest emits only after both streams have produced a value, and
				// downloaded wins. For example, (true, true) gives "DOWNLOADED", (false, true)
				// gives "DOWNLOADING..." and (false, false) gives a single space.
				disposeBag.Add(
				    Observable.CombineLatest(
								 story.Downloaded(),
								 story.Downloading(),
				             (downloaded, downloading) =>
				             {
					             if (downloaded)
					             {
						             return "DOWNLOADED";
					             }
					             else if (downloading)
					             {
						             return "DOWNLOADING...";
					             }
					             else
					             {
						             return " ";
					             }
				             }
				             )
				         .ObserveOn(AndroidSchedulers.MainThread())
				         .Subscribe(status =>
				        {
							viewHolder.storyOfflineStateLabel.Text = status;
				        })
				        );
			}
			if (viewHolder.storyLengthLabel != null)
			{
				disposeBag.Add(
				    story.Duration
				         .Subscribe(duration =>
				        {
							viewHolder.storyLengthLabel.Text = duration;
				        })
				        );
			}
			if (viewHolder.caption != null)
			{
				// The caption starts empty, with Gone passed as the state. Null assets are
				// filtered out here, because the PrimaryImage subscription above already hides the
				// caption views for them.
				TextViewDisplayHelper.BindStringToTextView(viewHolder.caption, string.Empty, ViewStates.Gone);
				disposeBag.Add(
				    story.PrimaryImage
				         .Where(asset => asset != null)
				         .Select(asset => asset.Caption)
				         .Subscribe(featuredImageCaption =>
				        {
							TextViewDisplayHelper.BindStringToTextView(viewHolder.caption, featuredImageCaption, ViewStates.Gone);
				        })
				        );
			}

			if (viewHolder.captionAuthor != null)
			{
				TextViewDisplayHelper.BindStringToTextView(viewHolder.captionAuthor, string.Empty);
				disposeBag.Add(
				    story.PrimaryImage
				         .Where(asset => asset != null)
				         .Select(asset => asset.Provider)
				         .Subscribe(featuredImageProducer =>
				        {
							TextViewDisplayHelper.BindStringToTextView(viewHolder.captionAuthor, featuredImageProducer);
				        })
				        );
			}
			if (viewHolder.datePublishedLabel != null)
			{
				disposeBag.Add(
				    story.PublishedAt
				         .Subscribe(datePublished =>
				        {
							viewHolder.datePublishedLabel.Text = datePublished;
				        })
				        );
			}

			// This subscription is not tied to a view check, because DisplayContentFromUrl tests
			// storyArticle for null itself.
			disposeBag.Add(
			    story.ContentUrl
			         .Subscribe(contentUrl =>
			        {
						DisplayContentFromUrl(contentUrl);
			        }));

			if (viewHolder.feedbackLayout != null)
			{
				disposeBag.Add(
				    story.FeedbackDistributionList
				         .Subscribe(distributionList =>
				        {
							// A null or empty list hides the whole feedback section. Otherwise
							// BindFeedback adds more subscriptions to the same bag for each value.
							if (string.IsNullOrEmpty(distributionList))
							{
								SafeViewManipulator.SetViewsGone(viewHolder.feedbackLayout);
							}
							else
							{
								BindFeedback(distributionList);
							}
				        })
				        );
			}

			if (viewHolder.tagRecyclerView != null)
			{
				SetUpTagCollection();
			}

			if (viewHolder.heardOnContent != null)
			{
				BindHeardOn();
			}

			// An analytics view event is sent each time Id or Title emits, once both have a value.
			disposeBag.Add(
			    Observable.CombineLatest(
			    story.Id,
			    story.Title,
			    (id, title) => { return new Tuple<int, string>(id, title); }
			    )
			    .Subscribe(result =>
			{
				int id = result.Item1;
				string title = result.Item2;
				this.ViewModelLocator.AnalyticsService.TrackViewItem(
				    AnalyticsContentType.Story,
				    id.ToString(),
				    title
				    );
			})
			);
		}

		void DisplayContentFromUrl(string contentUrl)
		{
			if (viewHolder.storyArticle != null)
			{
				viewHolder.storyArticle.LoadUrl(contentUrl);
			}
		}

		void FavoritesClick(object o, EventArgs ea)
		{
			// Take(1) reads whether the story is a favorite, and the click flips that state. The
			// add or remove observable is subscribed without keeping its subscription.
			disposeBag.Add(story.IsInFavorites()
				.ObserveOn(AndroidSchedulers.MainThread())
				.Take(1)
			               .Subscribe(result =>
			{
				// if IsInFavorites then remove from favorites
				if (result)
				{
					story.RemoveFromFavorites().Subscribe();
				}
				// else add to favorites
				else
				{
					story.AddToFavorites().Subscribe();
				}
			}));
		}

		void QueueClick(object o, EventArgs ea)
		{
			disposeBag.Add(story.IsInPlaylist()
				.ObserveOn(AndroidSchedulers.MainThread())
				.Take(1)
			               .Subscribe(result => 
			{
				// if IsInPlaylist then remove from playlist
				if (result)
				{
					story.RemoveFromPlaylist().Subscribe();
					// The snackbar uses the fragment's root View as its anchor.
					Snackbar.Make(this.View, "Story removed from queue", Snackbar.LengthShort).Show();
				}
				// else add to playlist
				else
				{
					story.AddToPlaylist().Subscribe();
					Snackbar.Make(this.View, "Story added to queue", Snackbar.LengthShort).Show();
				}

			}));
		}

		void ThemeViews()
		{
			// OnCreateView calls this before BindStoryData, right after the view holder is
			// created.
			var helper = TALDANIAThemeHelper.GetInstance(Context);

			helper.ThemeTextView(viewHolder.storyHeadline, TALDANIAThemeHelper.TextStyle.LargeHeadline);
			helper.ThemeTextView(viewHolder.storyOfflineStateLabel, TALDANIAThemeHelper.TextStyle.LightGrayIncidental);
			helper.ThemeTextView(viewHolder.storyLengthLabel, TALDANIAThemeHelper.TextStyle.LightGrayIncidental);
			helper.ThemeTextView(viewHolder.storyListeningStatus, TALDANIAThemeHelper.TextStyle.TealTitle);
			helper.ThemeTextView(viewHolder.caption, TALDANIAThemeHelper.TextStyle.ImageCaption);
			helper.ThemeTextView(viewHolder.captionAuthor, TALDANIAThemeHelper.TextStyle.ImageCaptionProvider);
			helper.ThemeTextView(viewHolder.feedbackTitle, TALDANIAThemeHelper.TextStyle.WhiteMediumHeadline);
			helper.ThemeTextView(viewHolder.feedbackText, TALDANIAThemeHelper.TextStyle.LightTealText);
			helper.ThemeTextView(viewHolder.tagsHeader, TALDANIAThemeHelper.TextStyle.DiscoverTitle);
			helper.ThemeTextView(viewHolder.heardOnHeader, TALDANIAThemeHelper.TextStyle.DiscoverTitle);
		}

		void PopulateStoryImageFrame(Asset asset)
		{
			// The image URL is requested from the asset at 900 by 600. The placeholder drawable is
			// shown while loading and again if the load fails.
			var imageRequestBuilder = Glide.With(Context)
										   .Load(ImageHelper.ImageUrlFromAsset(asset, 900, 600))
										   .Apply(RequestOptions.ErrorOf(Resource.Drawable.placeholder))
										   .Apply(RequestOptions.PlaceholderOf(Resource.Drawable.placeholder));
			imageRequestBuilder.Into(viewHolder.storyImage);
		}

		/// <summary>
		/// Only true restores the button and hides the progress bar. This undoes what PlayStory
		/// sets when it starts playback.
		/// </summary>
		void UpdatePlayButtonIcon(bool isPlaying)
		{
			int resourceId = isPlaying ? Resource.Drawable.ic_pause : Resource.Drawable.ic_play;
			if (isPlaying)
			{
				viewHolder.playProgress.Visibility = ViewStates.Gone;
				viewHolder.playPauseButton.Visibility = ViewStates.Visible;
			}
			viewHolder.playPauseButton.SetImageResource(resourceId);
		}

		void PlayStory(object sender, EventArgs ea)
		{
			// Take(1) here comes before ObserveOn. The first playing state is taken and then
			// handled on the main thread.
			disposeBag.Add(story.IsPlaying().Take(1).ObserveOn(AndroidSchedulers.MainThread()).Subscribe(isPlaying => {

				// if IsPlaying then pause
				if (isPlaying)
				{
					story.Pause();
				}
				// else play
				else
				{
					story.PlayNow();

					viewHolder.playProgress.Visibility = ViewStates.Visible;
					viewHolder.playPauseButton.Visibility = ViewStates.Gone;
				}
			}));
		}

		void BindFeedback(string distributionList)
		{
			if (viewHolder.feedbackTitle != null)
			{
				disposeBag.Add(
				    story.FeedbackHeadline
				         .Subscribe(headline =>
				        {
							viewHolder.feedbackTitle.Text = headline;
				        }));
			}
			if (viewHolder.feedbackText != null)
			{
				disposeBag.Add(
				    story.FeedbackDetails
				         .Subscribe(details =>
				        {
							viewHolder.feedbackText.Text = details;
				        })
				        );
			}
			if (viewHolder.feedbackButton != null)
			{
				disposeBag.Add(
				    story.FeedbackButtonText
				         .Subscribe(buttonText =>
				        {
							viewHolder.feedbackButton.Text = buttonText;
				        })
				        );

				viewHolder.feedbackButton.Click += (object sender, EventArgs e) =>
				{
					// The mailto URI carries the whole list string, while ExtraEmail gets it split
					// on commas, so "a,b" becomes two entries. The subject uses the headline text
					// shown, and the body gives the article view's current Url.
					var intent = new Intent(Intent.ActionSendto, Android.Net.Uri.FromParts("mailto", distributionList, null));
					intent.PutExtra(Intent.ExtraEmail, distributionList.Split(','));
					intent.PutExtra(Intent.ExtraSubject, $"Feedback on: {viewHolder.storyHeadline.Text}");
					intent.PutExtra(Intent.ExtraText, $"\nREF: {viewHolder.storyArticle.Url}");
					StartActivity(intent);
				};
			}
		}

		void SetUpTagCollection()
		{
			tagAdapter = new TagCollectionAdapter(Context, TagThemeType.DARK);
			viewHolder.tagRecyclerView.SetAdapter(tagAdapter);
			// Tablets get 4 tag columns and other devices 2.
			var columnCount = TALDANIAApp.isTablet ? 4 : 2;
			var layoutManager = new StaggeredGridLayoutManager(columnCount, StaggeredGridLayoutManager.Vertical) { GapStrategy = StaggeredGridLayoutManager.GapHandlingMoveItemsBetweenSpans };
			viewHolder.tagRecyclerView.SetLayoutManager(layoutManager);
			disposeBag.Add(
			    story.Tags
			         .Subscribe(list => { tagAdapter.UpdateList(list); })
			        );
		}

		void BindHeardOn()
		{
			disposeBag.Add(
			    story.Series
			         .Subscribe(
			             list =>
			    {
							// An empty series list hides the header. Otherwise earlier buttons are
							// cleared, and one tagCell is inflated into heardOnContent for each
							// series.
							if (list.Count() == 0)
							{
								SafeViewManipulator.HideViews(viewHolder.heardOnHeader);
							}
							else
							{
								SafeViewManipulator.ShowViews(viewHolder.heardOnHeader);
								viewHolder.heardOnContent.RemoveAllViews();

								for (int i = 0; i < list.Count(); i++)
								{
									// With attachToRoot set to true, Inflate returns
									// heardOnContent itself. FindViewById then searches the whole
									// container.
									var view = LayoutInflater.FromContext(Context).Inflate(Resource.Layout.tagCell, viewHolder.heardOnContent, true);

									// The item is copied to a local so that each click lambda
									// opens its own series rather than the last one.
									var item = list[i];
									var featuredButton = view.FindViewById<TextView>(Resource.Id.cellTextView);
									// The cell found just now gets a fresh Id. The next
									// FindViewById on the container then finds the newly inflated
									// cell instead of one already handled.
									featuredButton.Id = Android.Views.View.GenerateViewId();

									featuredButton.Click += (object sender, EventArgs e) =>
				{
										// A series detail is pushed only while HomeContentActivity
										// reports that it is active.
										if (HomeContentActivity.isActive)
										{
											var activity = Context as HomeContentActivity;
											var fragment = new StoryCollectionDetailFragment(item);
											activity.PushFragment(fragment, "Stories list");
										}
									};

									disposeBag.Add(list[i]
										.ButtonTitle
				         .Subscribe(name =>
				        {
											featuredButton.Text = name;
				        })
				        );
								}

							}
				    })
				    );
		}

		void StoryImage_Click(object sender, EventArgs e)
		{
			// The handler is detached for the tap, so repeated taps cannot queue more launches. It
			// is attached again when Id emits, and if Id never emits, the image stays unclickable.
			viewHolder.storyImage.Click -= StoryImage_Click;

			var intent = new Intent(Context, typeof(ImageDetailActivity));
			disposeBag.Add(story
						   .Id
				           .ObserveOn(AndroidSchedulers.MainThread())
				           .Subscribe(id =>
			{
								viewHolder.storyImage.Click += StoryImage_Click;
								// The story id is passed as ExtraText for ImageDetailActivity.
								intent.PutExtra(Intent.ExtraText, id.ToString());
								StartActivity(intent);		            
			}));
		}

		void ShareClick(object o, EventArgs ea)
		{
			story.Share();
		}
	}
}
