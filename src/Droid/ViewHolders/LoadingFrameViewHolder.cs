/*
 * Runs a loading placeholder that reveals its five skeleton views one by one with a slide-down
 * animation. The constructor collects the views in display order, and Init then drives the reveal
 * through a self-reposting runnable on a Handler.
 */
using Android.Support.V7.Widget;
using Android.OS;
using Android.Widget;
using Com.Bumptech.Glide;
using Android.Views;
using Android.Content;
using TALDANIA.Droid.Activities;
using Android.App;
using System.Reactive.Disposables;

namespace TALDANIA.Droid.ViewHolders
{
    public class LoadingFrameViewHolder : RecyclerView.ViewHolder
    {
        View[] views;
        int currentIndex = 0;
        public View rootView;
        Context context;
        public LoadingFrameViewHolder(View inflated) : base(inflated)
        {
            context = inflated.Context;
            LocateViews(inflated);
            rootView = inflated;
        }

        void LocateViews(View inflated)
        {
            View headerOne = inflated.FindViewById(Resource.Id.progress_header_1);
            View headerTwo = inflated.FindViewById(Resource.Id.progress_header_2);
            View sectionOne = inflated.FindViewById(Resource.Id.progress_section_1);
            View sectionTwo = inflated.FindViewById(Resource.Id.progress_section_2);
            View sectionThree = inflated.FindViewById(Resource.Id.progress_section_3);
            views = new View[] { headerOne, headerTwo, sectionOne, sectionTwo, sectionThree };
        }

        public void Init()
        {
            currentIndex = 0;
            // A Handler made with no arguments posts to the calling thread's looper, so Init must
            // run on a thread that has one, such as the UI thread.
            Handler handler = new Handler();

            Java.Lang.Runnable r = null;
            r = new Java.Lang.Runnable(() =>
            {
                if (currentIndex >= views.Length)
                    return;

                var animate = Android.Views.Animations.AnimationUtils.LoadAnimation(context, Resource.Animation.slide_down);

                Show(views[currentIndex]);
                views[currentIndex].Animation = animate;
                currentIndex += 1;
                // The delay depends on how many views are already shown: 500 ms after the first,
                // 300 ms after the second, then 500, 300 and 500. The last post finds currentIndex
                // at 5 and ends the chain.
                handler.PostDelayed(r, (currentIndex % 2 == 0 ? 300 : 500));
            });

            handler.Post(r);
        }

        public void Hide(View view)
        {
            view.Visibility = ViewStates.Invisible;
        }

        public void Show(View view)
        {
            view.Visibility = ViewStates.Visible;
        }
    }
}
