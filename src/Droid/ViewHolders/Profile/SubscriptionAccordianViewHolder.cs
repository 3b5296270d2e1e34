/*
 * Makes a subscription section collapsible: a tap on the header shows or hides the container of
 * items and flips the arrow icon. The two handlers swap each other on the header, so exactly one
 * is attached at a time, and the first tap always expands whatever the container's initial
 * visibility.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace TALDANIA.Droid.ViewHolders.Profile
{
    public class SubscriptionAccordianViewHolder
    {
        public View headerLayout;
        public TextView subscriptionType;
        public TextView counter;
        public ImageView expandIcon;
        public FrameLayout container;
        public RecyclerView recycler;
        private Context context;

        public SubscriptionAccordianViewHolder(View inflated)
        {
            headerLayout = inflated.FindViewById(Resource.Id.accordianHeaderwas);
            subscriptionType = inflated.FindViewById<TextView>(Resource.Id.accordianTitletv);
            counter = inflated.FindViewById<TextView>(Resource.Id.subsHeaderType);
            expandIcon = inflated.FindViewById<ImageView>(Resource.Id.arrowDownProfile);
            container = inflated.FindViewById<FrameLayout>(Resource.Id.accordianItemContainer);
            recycler = inflated.FindViewById<RecyclerView>(Resource.Id.rvSubscriptions);
            headerLayout.Click += ExpandContainer;
            context = inflated.Context;
        }

        /// <summary>
        /// A RotationX of 180 turns the arrow over its horizontal axis to point the other way.
        /// HideContainer sets it back to 0 and uses Gone, so the collapsed list takes no space.
        /// </summary>
        void ExpandContainer(object o, System.EventArgs ea)
        {
            container.Visibility = ViewStates.Visible;
            headerLayout.Click -= ExpandContainer;
            headerLayout.Click += HideContainer;
            expandIcon.RotationX = 180;
        }

        void HideContainer(object o, System.EventArgs ea)
        {
            container.Visibility = ViewStates.Gone;
            headerLayout.Click -= HideContainer;
            headerLayout.Click += ExpandContainer;
            expandIcon.RotationX = 0;
        }
    }
}
