/*
 * Plain platform fragment that passes both creation callbacks to the base Fragment and adds no
 * views, state or bindings of its own.
 */
using Android.App;
using Android.OS;
using Android.Views;

namespace TALDANIA.Droid.Fragments.ChannelsFragments
{
    public class ScheduleFragment : Fragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }
    }
}
