/*
 * Turns drag gestures over a progress bar into audio seeks. Each drag event whose x lies strictly
 * inside the screen width moves the bar at once and is remembered. When the drag ends, the last
 * remembered x, as a fraction of screen width, goes to the shared player, and the listening
 * fragment's progressEnabled flag is set.
 */
using System;
using Android.Views;
using TALDANIA.Droid.Fragments.PlayerFragments;
using TALDANIA.ViewModel;
using Android.Widget;
using Android.Util;

namespace TALDANIA.Droid.UI_Helpers
{
    public class AudioScrubber : Java.Lang.Object, View.IOnDragListener
    {
        private float startPoint = 0;
        private float endPoint = 0;
        private int widthPixels;

        PlayerViewModel player;
        ListeningFragment listening;
        ProgressBar bar;

        public AudioScrubber(ProgressBar bar, ListeningFragment listening)
        {
            this.bar = bar;
            widthPixels = bar.Context.Resources.DisplayMetrics.WidthPixels;
            this.listening = listening;
            player = ViewModelLocator.SharedInstance.Listening.Player;
        }

        public bool OnDrag(View v, DragEvent e)
        {
            if (e.Action == DragAction.Started)
            {
                startPoint = e.GetX();
            }

            Log.Warn("+TALDANIA", "X: " + e.GetX().ToString());

            //Live seek
            if ((e.GetX() > 0) && (e.GetX() < widthPixels))
            {
                endPoint = e.GetX();
                double p = GetPosition(endPoint);

                // The fraction is scaled by 1000: x = 540 on a 1080-pixel-wide screen gives 0.5
                // and Progress 500.
                bar.Progress = Convert.ToInt32(p * 1000);
            }

            if (e.Action == DragAction.Ended)
            {
                // If no in-range event came, endPoint keeps its prior value, which is zero at
                // first.
                var seek = GetPosition(endPoint);
                player.SeekToPosition(seek);

                listening.progressEnabled = true;
            }

            return true;
        }

        private double GetPosition(float endX)
        {
            return endX / widthPixels;
        }
    }
}
