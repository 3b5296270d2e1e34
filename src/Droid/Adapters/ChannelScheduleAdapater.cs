/*
 * Feeds a RecyclerView with program view models. Each row inflates holder_program, is themed once
 * when created and is bound to list[position] on every bind. UpdateList swaps in a new list and
 * redraws all rows.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using TALDANIA.Droid.ViewHolders.Channels;
using TALDANIA.ViewModel;

namespace TALDANIA.Droid.Adapters
{
    /// <summary>
    /// Rows of today's program schedule. A tapped row does nothing.
    /// </summary>
    public class ChannelScheduleAdapater : RecyclerView.Adapter
    {
        IList<ProgramViewModel> list = new List<ProgramViewModel>();

        public ChannelScheduleAdapater(Context context)
        {
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflatedView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.holder_program, parent, false);
            var holder = new ProgramViewHolder(inflatedView, position => { });
            holder.ThemeViews();
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as ProgramViewHolder).BindData(list[position]);
        }

        public override int ItemCount {
            get {
                return list.Count;
            }
        }

        public void UpdateList(IList<ProgramViewModel> programs)
        {
            // The list is kept by reference, not copied, so the caller's later edits to it show up
            // in ItemCount and binding. NotifyDataSetChanged redraws every row instead of
            // animating single changes.
            list = programs;
            NotifyDataSetChanged();
        }
    }
}
