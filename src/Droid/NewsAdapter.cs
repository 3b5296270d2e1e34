/*
 * Feeds a RecyclerView with a news screen: up to four header cards, then the story list, then a
 * loading frame as the last row. The caller sets the public fields, and buildHeaderItems turns
 * them into an ordered header list. Every position lookup (view type, binding and clicks) maps
 * positions against that list's count. Story holders report taps through StoryOnClick, which
 * passes the chosen story to the shared news view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALDANIA.Droid.ViewHolders;
using TALDANIA.ViewModel;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;

namespace TALDANIA.Droid
{
    public class NewsAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Taken from the shared ViewModelLocator. StoryOnClick sends selected stories to it.
        /// </summary>
        public NewsViewModel newsViewModel;

        public AnnouncementViewModel announcement;
        public NewscastViewModel latestNewscast;
        public StoryViewModel featuredStory;
        public StoryViewModel discoverStory;
        public IList<StoryViewModel> stories;

        /// <summary>
        /// Reflects the fields as they were at the last buildHeaderItems call. Changing a field
        /// without rebuilding leaves positions mapped to the old headers.
        /// </summary>
        List<ViewItem> headerItems = new List<ViewItem>();

        public NewsAdapter()
        {
            newsViewModel = ViewModelLocator.SharedInstance.News;
        }

        /// <summary>
        /// The order is fixed: the announcement, or the donate card when there is none, then
        /// whichever of the newscast, featured and discover entries are set. The first slot is
        /// always filled, so the list holds one to four items. This method does not notify the
        /// RecyclerView.
        /// </summary>
        public void buildHeaderItems()
        {
            headerItems = new List<ViewItem>();
            if (announcement != null) {
                headerItems.Add(new ViewItem(ViewType.Announcement, announcement));
            } else {
                headerItems.Add(new ViewItem(ViewType.Donate, null));
            }
            if (latestNewscast != null) {
                headerItems.Add(new ViewItem(ViewType.LatestNewscast, latestNewscast));
            }
            if (featuredStory != null) {
                headerItems.Add(new ViewItem(ViewType.FeaturedStory, featuredStory));
            }
            if (discoverStory != null) {
                headerItems.Add(new ViewItem(ViewType.DiscoverStory, discoverStory));
            }
        }

        /// <summary>
        /// Example: no announcement, a newscast, no featured story, a discover story and five
        /// stories give headers [Donate, LatestNewscast, DiscoverStory] and an ItemCount of 9.
        /// Positions 0 to 2 are headers, 3 to 7 are stories and 8 is the loading frame. The header
        /// check is capped at Section.DiscoverStory, which is 4.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (position < (int) Section.DiscoverStory && position < headerItems.Count) {
                return (int) headerItems[position].type;
            } else if (position == ItemCount - 1) {
                return (int) ViewType.LoadingFrame;
            } else {
                return (int) ViewType.StorySquare;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch ((ViewType) viewType) {
                case ViewType.Announcement:
                    return CreateAnnouncement(parent);
                case ViewType.Donate:
                    return CreateDonate(parent);
                case ViewType.LatestNewscast:
                    return CreateLatestNewscast(parent);
                case ViewType.FeaturedStory:
                    return CreateFeaturedStory(parent);
                case ViewType.DiscoverStory:
                    return CreateDiscoverStory(parent);
                case ViewType.LoadingFrame:
                    return CreateLoadingFrame(parent);
                default:
                    return CreateStorySquare(parent);
            }
        }

        RecyclerView.ViewHolder CreateLoadingFrame(ViewGroup parent)
        {
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_loading_frame, parent, false);
            return new LoadingFrameViewHolder(inflatedView);
        }

        RecyclerView.ViewHolder CreateAnnouncement(ViewGroup parent)
        {
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_announcement, parent, false);
            var holder = new AnnouncementViewHolder(inflatedView, StoryOnClick);
            holder.ThemeViews();
            return holder;
        }

        RecyclerView.ViewHolder CreateDonate(ViewGroup parent)
        {
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_donate, parent, false);
            var donateViewHolder = new DonateViewHolder(inflatedView);

            donateViewHolder.ThemeViews();
            return donateViewHolder;
        }

        RecyclerView.ViewHolder CreateLatestNewscast(ViewGroup parent)
        {
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_latest_newscast, parent, false);
            var holder = new NewscastViewHolder(inflatedView, StoryOnClick);
            holder.ThemeViews();
            return holder;
        }

        RecyclerView.ViewHolder CreateFeaturedStory(ViewGroup parent)
        {
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_featured_story, parent, false);
            var holder = new StoryViewHolder(inflatedView, StoryOnClick);
            holder.ThemeViews();
            return holder;
        }

        RecyclerView.ViewHolder CreateDiscoverStory(ViewGroup parent)
        {
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_discover_story, parent, false);
            var holder = new StoryViewHolder(inflatedView, StoryOnClick);
            holder.ThemeViews();
            return holder;
        }

        RecyclerView.ViewHolder CreateStorySquare(ViewGroup parent)
        {
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_story_square, parent, false);
            var holder = new StoryViewHolder(inflatedView, StoryOnClick);
            holder.ThemeViews();
            return holder;
        }

        /// <summary>
        /// Each holder is cast to the type that GetItemViewType chose for the same position. Header
        /// binding reads the adapter's fields, not ViewItem.thing. Story rows index into stories at
        /// position minus HeaderItemCount.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (position < (int)Section.DiscoverStory && position < headerItems.Count) {
                var item = headerItems[position];
                if (item.type == ViewType.Announcement) {
                    (holder as AnnouncementViewHolder).BindToAnnouncement(announcement);
                } else if (item.type == ViewType.Donate) {
                    (holder as DonateViewHolder).Bind();
                } else if (item.type == ViewType.LatestNewscast) {
                    (holder as NewscastViewHolder).BindToNewsCast(latestNewscast);
                } else if (item.type == ViewType.FeaturedStory) {
                    (holder as StoryViewHolder).BindToStory(featuredStory);
                } else if (item.type == ViewType.DiscoverStory) {
                    (holder as StoryViewHolder).BindToStory(discoverStory);
                }
            } else if (position == ItemCount - 1) {
                (holder as LoadingFrameViewHolder).Init();
            } else {
                (holder as StoryViewHolder).BindToStory(stories[position - HeaderItemCount]);
            }
        }

        public int HeaderItemCount {
            get {
                return headerItems.Count;
            }
        }

        /// <summary>
        /// The number of stories plus headers, plus one for the trailing loading frame. When
        /// stories is null, this is HeaderItemCount plus one.
        /// </summary>
        public override int ItemCount {
            get {
                return (stories != null ? stories.Count : 0) + HeaderItemCount + 1;
            }
        }

        /// <summary>
        /// position is the adapter position passed by the holder. Announcement and newscast taps
        /// are ignored here. Featured and discover taps select their stories, and rows after the
        /// headers select stories[position - HeaderItemCount]. The donate holder gets no click
        /// callback.
        /// </summary>
        void StoryOnClick(int position)
        {
            if (position < (int)Section.DiscoverStory && position < headerItems.Count) {
                var item = headerItems[position];
                if (item.type == ViewType.Announcement) {
                    return;
                } else if (item.type == ViewType.LatestNewscast) {
                    return;
                } else if (item.type == ViewType.FeaturedStory) {
                    newsViewModel.StorySelected(featuredStory);
                } else if (item.type == ViewType.DiscoverStory) {
                    newsViewModel.StorySelected(discoverStory);
                }
            } else {
                newsViewModel.StorySelected(stories[position - HeaderItemCount]);
            }
        }

        /// <summary>
        /// Replaces the story list and redraws all rows. Header items are not rebuilt, so call
        /// buildHeaderItems first if any header field changed.
        /// </summary>
        public void UpdateStories(IList<StoryViewModel> stories)
        {
            this.stories = stories;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Pairs a header's view type with its source object. This adapter reads only type.
        /// </summary>
        class ViewItem
        {
            public object thing;
            public ViewType type;

            public ViewItem(ViewType type, object thing)
            {
                this.type = type;
                this.thing = thing;
            }
        }

        /// <summary>
        /// Only DiscoverStory's value, 4, is used, as the upper bound on header positions.
        /// </summary>
        public enum Section
        {
            Announcement,
            Donate,
            LatestNewscast,
            FeaturedStory, 
            DiscoverStory,
            NumSections, 
            Stories,
            Loading
        }

        /// <summary>
        /// These numeric values are what GetItemViewType returns and what OnCreateViewHolder
        /// receives. Any value not listed falls back to a story square.
        /// </summary>
        public enum ViewType
        {
            Announcement,
            Donate,
            LatestNewscast,
            FeaturedStory,
            DiscoverStory,
            StorySquare,
            LoadingFrame
        }
    }
}
