/*
 * Gives every fragment subclass the shared ViewModelLocator when it is constructed, so view models
 * can be reached from constructors and lifecycle methods.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.Views;

namespace TALDANIA.Droid.Fragments
{
	public class BaseFragment : Android.Support.V4.App.Fragment
	{
		public ViewModelLocator ViewModelLocator { get; set; }

		public BaseFragment() : base()
        {
			this.ViewModelLocator = TALDANIA.Droid.ViewModelLocator.SharedInstance;
		}
	}
}
