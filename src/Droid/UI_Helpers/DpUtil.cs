/*
 * Converts density-independent pixels to screen pixels using display metrics stored once in static
 * fields; Init must run before any DpToPx call.
 */
using System;
using Android.Runtime;
using Android.Util;

namespace TALDANIA.Droid.UI_Helpers
{
    public class DpUtil
    {
        public static DisplayMetrics displayMetrics;
        public static bool initialized = false;

        public static void Init(DisplayMetrics displayMetrics)
        {
            DpUtil.displayMetrics = displayMetrics;
            DpUtil.initialized = true;
        }

        /// <summary>
        /// For example, with a display density of 2, DpToPx(16) returns 32; before Init it throws
        /// rather than converting with null metrics.
        /// </summary>
        public static float DpToPx(float dp)
        { 
            if(!initialized)
            {
                throw new Exception("Dp util not initialized");
            }
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, displayMetrics);
        }
    }
}
