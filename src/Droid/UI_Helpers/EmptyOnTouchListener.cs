/*
 * Touch listener that swallows every touch event on its view without acting on it.
 */
using System;
using Android.Views;

namespace TALDANIA.Droid.UI_Helpers
{
    public class EmptyOnTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        public bool OnTouch(View v, MotionEvent e)
        {
            return true; //consume the event only
        }
    }
}
