/*
 * Lists the stories of one tag. OnCreateView finds the label, the share button and the
 * RecyclerView, themes the label and binds the tag's streams. The tag name becomes the action bar
 * title, and the story list fills a RelatedStoriesAdapter and a count label. The share button
 * sends the tag's share URL in a plain-text send intent. Subscriptions and the detach action for
 * the share handler are kept in a DisposeBag that OnDestroy disposes.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.Adapters;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using ObservableExtensions = System.ObservableExtensions;
using ISubscription = System.IDisposable;

namespace TALDANIA.Droid.Fragments
{
	public class StoriesListFragment : BaseFragment
	{
		public TextView storiesLabel;
		public View shareButton;
		public RecyclerView storiesRecyclerView;
		RelatedStoriesAdapter adapter;
		TagViewModel tag;
		DisposeBag DisposeBag = new DisposeBag();

		public StoriesListFragment() : base()
		{
		}

        /// <summary>
        /// The tag supplies the title, the story list and the share link; the empty constructor
        /// leaves it null, and then nothing is bound.
        /// </summary>
        public StoriesListFragment(TagViewModel tag) : base()
		{
            this.tag = tag;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}	

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_stories_list, container, false);
			this.GetViews(view);
			this.ThemeViews();
			this.BindData();
			return view;
		}
		/// <summary>
		/// A lookup returns null when the layout lacks that id, and BindData skips any view that is
		/// null.
		/// </summary>
		void GetViews(View inflated)
		{
			this.storiesLabel = inflated.FindViewById<TextView>(Resource.Id.story_list_label);
			this.shareButton = inflated.FindViewById(Resource.Id.story_list_share);
			this.storiesRecyclerView = inflated.FindViewById<RecyclerView>(Resource.Id.story_list_recycler);
		}

		void ThemeViews()
		{
			var theme = TALDANIAThemeHelper.GetInstance(Context);
			// Only the count label is themed, using the subtitle style.
			theme.ThemeTextView(this.storiesLabel,TALDANIAThemeHelper.TextStyle.Subtitle);
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			this.DisposeBag?.Dispose();
		}

		public void BindData()
		{
			DisposeBag?.Dispose();
			if (tag == null) return;

            DisposeBag.Add(
                tag.Name.ObserveOn(AndroidSchedulers.MainThread()).Subscribe(name => {
					// Assumes the hosting context is a HomeContentActivity.
					var activity = this.Context as HomeContentActivity;
					activity.SetActionBarText(name);
                })
            );

			if (this.storiesRecyclerView != null)
			{
				this.adapter = new RelatedStoriesAdapter (Context, Resource.Layout.list_item_relatedstory);
				this.storiesRecyclerView.SetAdapter(this.adapter);
				var manager = new LinearLayoutManager(Context);
				this.storiesRecyclerView.SetLayoutManager(manager);

                DisposeBag.Add(
                    tag.Stories
					.ObserveOn(AndroidSchedulers.MainThread())
					.Subscribe(list => {
						if (this.storiesLabel != null)
						{
                            // Shows the number of items, so a list of 12 gives "12 Stories".
                            this.storiesLabel.Text = list.Count().ToString() + " Stories";
						}
						this.adapter.UpdateStories(list);
					})
                );
			}

			if (this.shareButton != null)
			{
				// Detached through the bag on dispose, so the handler does not stay attached to
				// the button.
				this.shareButton.Click += Share;
				DisposeBag.Add(
					System.Reactive.Disposables.Disposable.Create(()=>{
						this.shareButton.Click -= Share;
					})
				);
			}
		}

        /// <summary>
        /// Each tap reads the share URL once (Take(1)) on the main thread and starts a plain-text
        /// send intent with it. The completed subscription is still added to the bag.
        /// </summary>
        private void Share(object o, EventArgs ea)
        {
			DisposeBag.Add(
				this.tag.ShareUrl.
					ObserveOn(AndroidSchedulers.MainThread()).
					SubscribeOn(AndroidSchedulers.MainThread()).
					Take(1).
					Subscribe(url => {
						var shareIntent = new Intent(Android.Content.Intent.ActionSend);
						shareIntent.SetType("text/plain");
						shareIntent.PutExtra(Android.Content.Intent.ExtraText, url);
						StartActivity(shareIntent);
					}
				)
			); 
		}
	}
}
