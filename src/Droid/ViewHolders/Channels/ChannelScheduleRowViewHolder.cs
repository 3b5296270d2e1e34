/*
 * Holds the views of a channel's schedule section and of each program row in it.
 * ChannelScheduleViewHolder wraps the section label and the schedule RecyclerView.
 * ProgramViewHolder is the recycled row: it reports clicks by position and binds a program view
 * model through reactive subscriptions kept in a per-row bag. BindData replaces that bag on each
 * call, so a recycled row drops the subscriptions of the program it showed before.
 */
using System;
using System.Reactive.Linq;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using TALDANIA.Droid.Theme;
using TALDANIA.Droid.UI_Helpers;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using Com.Bumptech.Glide;

namespace TALDANIA.Droid.ViewHolders.Channels
{
    public class ChannelScheduleViewHolder
    {
        public TextView scheduleLabel { get; }
        public RecyclerView scheduleRecycler { get; }

        public ChannelViewModel channel;

        Android.Content.Context context;

        public ChannelScheduleViewHolder(View inflated)
        {
            scheduleLabel = inflated.FindViewById<TextView>(Resource.Id.schedule_label);
            scheduleRecycler = inflated.FindViewById<RecyclerView>(Resource.Id.channel_schedule_recycler);
            context = inflated.Context;
        }

        public void ThemeViews()
        {
            var theme = TALDANIAThemeHelper.GetInstance(context);

            theme.ThemeTextView(scheduleLabel, TALDANIAThemeHelper.TextStyle.MediumHeadline);
        }
    }

    public class ProgramViewHolder : RecyclerView.ViewHolder
    {
        public TextView scheduleTime { get; }
        public ImageView scheduleIcon { get; }
        public ImageView programImage { get; }

        public TextView programName { get; }
        public View onAirStatus { get; }
        public TextView onAirText { get; }
        public View fadeOverlay { get; }

        private Android.Content.Context context;

        private DisposeBag DisposeBag { get; set; } = new DisposeBag();

        /// <summary>
        /// The listener receives LayoutPosition read at click time, so it reflects the row's
        /// current place in the list even after items move.
        /// </summary>
        public ProgramViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            this.scheduleTime = itemView.FindViewById<TextView>(Resource.Id.schedule_time);
            this.scheduleIcon = itemView.FindViewById<ImageView>(Resource.Id.schedule_icon);
            this.programImage = itemView.FindViewById<ImageView>(Resource.Id.program_image);
            this.programName = itemView.FindViewById<TextView>(Resource.Id.program_title);
           this.onAirStatus = itemView.FindViewById(Resource.Id.onair_status);
            this.onAirText = itemView.FindViewById<TextView>(Resource.Id.on_air_text);
            this.fadeOverlay = itemView.FindViewById(Resource.Id.fade);
            this.context = itemView.Context;

            itemView.Click += (object sender, EventArgs e) => listener(base.LayoutPosition);
        }

        /// <summary>
        /// Releases the row's subscriptions after the base disposal, when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                DisposeBag?.Dispose();
        }

        public void ThemeViews()
        {
            TALDANIAThemeHelper theme = TALDANIAThemeHelper.GetInstance(context);
            theme.ThemeTextView(scheduleTime, TALDANIAThemeHelper.TextStyle.Incidental);
            theme.ThemeTextView(programName, TALDANIAThemeHelper.TextStyle.MediumHeadline);
            theme.ThemeTextView(onAirText, TALDANIAThemeHelper.TextStyle.WhiteTextLink);
        }

        /// <summary>
        /// The previous bag is disposed before a new one is created. This stops updates for a
        /// program the recycled row showed earlier from writing into its views.
        /// </summary>
        public void BindData(ProgramViewModel program)
        {
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            // Each view is checked because a missing id leaves it null. A missing view gets no
            // subscription.
            if (scheduleTime != null)
            {
                DisposeBag.Add(program.FormattedTime.Subscribe(startTime =>
                {
                    scheduleTime.Text = startTime;
                }));
            }

            if (scheduleIcon != null)
            {
                // The schedule icon is hidden on every bind, and so is the on-air badge below; no
                // program data shows them here.
                scheduleIcon.Visibility = ViewStates.Gone;
            }

            if (programImage != null)
            {
                // Images arrive on the main thread at 400 by 400 and are dropped while the context
                // cannot host Glide. A null asset clears the image, so a recycled row does not
                // keep its previous picture.
                DisposeBag.Add(program.Image.ObserveOn(AndroidSchedulers.MainThread()).Where(asset => ImageHelper.isValidGlideContext(context)).Subscribe(asset => {
                    if (asset != null)
                    {
                        Glide.With(context).Load(ImageHelper.ImageUrlFromAsset(asset, 400, 400)).Into(programImage);
                    }
                    else
                    {
                        Glide.With(context).Clear(programImage);
                    }

                }));
            }

            if (programName != null)
            {
                DisposeBag.Add(program.Name.Subscribe(name =>
                {
                    programName.Text = name;
                }));
            }

            if (onAirStatus != null)
            {
                onAirStatus.Visibility = ViewStates.Gone;
            }
        }
    }
}
