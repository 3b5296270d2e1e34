/*
 * Binds a list row to one taxonomy subscription, showing its name and wiring an unsubscribe
 * button. BindData replaces the DisposeBag, so the old click handler and any pending unsubscribe
 * call are dropped before the new handler is added; Dispose releases the last bag. A click asks
 * the shared ListenerViewModel to unsubscribe by type and id, and re-enables the button when that
 * call emits on the main thread.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace TALDANIA.Droid.ViewHolders.Profile
{
    public class SubscriptionItemViewHolder : RecyclerView.ViewHolder
    {
        ImageView itemImage;
        TextView itemTitle;
        ImageButton unsubscribeButton;
        private Context context;
        private TaxonomySubscription collection;
		DisposeBag DisposeBag = new DisposeBag();
		/// <summary>
		/// Shared listener view model from the locator, fixed when the holder is created.
		/// </summary>
		private ListenerViewModel listener = ViewModelLocator.SharedInstance.Listener;
		public SubscriptionItemViewHolder(View inflated):base(inflated)
        {
            itemImage = inflated.FindViewById<ImageView>(Resource.Id.itemimage);
            itemTitle = inflated.FindViewById<TextView>(Resource.Id.itemname);
            unsubscribeButton = inflated.FindViewById<ImageButton>(Resource.Id.unsubscribeItemButton);
            context = inflated.Context;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing) DisposeBag?.Dispose();
        }

        public void BindData(TaxonomySubscription collection)
        {
            DisposeBag?.Dispose();
            DisposeBag = new DisposeBag();

            this.collection = collection;

            itemTitle.Text = collection.Name;
            // A call still pending for the earlier bind went with the old bag, so the button is
            // enabled again here.
            unsubscribeButton.Enabled = true;
            // Paired with a disposable that removes it, so exactly one handler stays attached
            // however often the row is rebound.
            unsubscribeButton.Click += UnsubscribeButton_Click;
            DisposeBag.Add(Disposable.Create(() => unsubscribeButton.Click -= UnsubscribeButton_Click));
        }

        private void UnsubscribeButton_Click(object sender, EventArgs e)
		{
			// Disabled until the unsubscribe call emits or the row is bound again; with a null
			// collection it stays disabled until then.
			unsubscribeButton.Enabled = false;
			if (collection != null)
			{
				DisposeBag.Add(listener.UnsubscribeFromTaxonomy(collection.Type, collection.TaxonomyId).ObserveOn(AndroidSchedulers.MainThread()).Subscribe(result =>
				{
					unsubscribeButton.Enabled = true;
				}));
			}
		}
	}
}
