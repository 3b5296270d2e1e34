/*
 * Shows one list of taxonomy subscriptions in a RecyclerView. The type fixed at construction
 * chooses the row layout for every holder, and UpdateList replaces the list and redraws all rows.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using TALDANIA.Droid.Fragments.ProfileTabFragments;
using TALDANIA.Droid.ViewHolders.Profile;

namespace TALDANIA.Droid.Adapters
{
    /// <summary>
    /// Rows of one subscriptions section, in the author or the story-collection row layout; each
    /// row carries its own unsubscribe button.
    /// </summary>
    public class SubscriptionRecyclerAdapter : RecyclerView.Adapter
    {
        SubscriptionType type;

        IList<TaxonomySubscription> list = new List<TaxonomySubscription>();

        public SubscriptionRecyclerAdapter(Context context, SubscriptionType type)
        {
            this.type = type;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Any type other than Author gets the collection layout, and both layouts go into the
            // same SubscriptionItemViewHolder class.
            var layout = type == SubscriptionType.Author ? Resource.Layout.holder_subscription_author : Resource.Layout.holder_subscription_collection;
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(layout, parent, false);
            return new SubscriptionItemViewHolder(inflatedView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as SubscriptionItemViewHolder).BindData(list[position]);
        }

        public override int ItemCount {
            get {
                return list.Count;
            }
        }

        public void UpdateList(IList<TaxonomySubscription> subscriptions)
        {
            // The caller's list is kept by reference, so later edits to it reach ItemCount and
            // binding.
            list = subscriptions;
            NotifyDataSetChanged();
        }
    }
}
