/*
 * Drives a story's popup menu: queue placement, favoriting and sharing. The constructor subscribes
 * to the story's share URL. It also reads the story's favorite and playlist state once and adjusts
 * menu items to match. OnMenuItemClick then routes each chosen item to an action that subscribes
 * to the story's reactive operations. Subscriptions go into a static bag shared by all instances,
 * and that bag is disposed each time a new helper is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using TALDANIA.Droid.Theme;
using TALDANIA.ViewModel;
using Rx.Xamarin.Android.Core;
using Log = Android.Util.Log;

namespace TALDANIA.Droid.UI_Helpers
{
    public class PopUpMenuHelper : Java.Lang.Object, PopupMenu.IOnMenuItemClickListener 
    {
        private static DisposeBag DisposeBag { get; set; } = new DisposeBag();
        private Context context;
        private StoryViewModel story;
        private PopupMenu menu;
        private View reference;
        /// <summary>
        /// Both flags are filled once, from Take(1) reads in SetUpBindings. They are not updated
        /// after this helper queues or favorites the story, yet Queue and Favorite choose their
        /// branch from them.
        /// </summary>
        bool isInFavorites = false;
        bool isInQueue     = false;

        /// <summary>
        /// NONE stands for removing the story from the queue.
        /// </summary>
        private enum QueuePosition
        {
            TOP,
            BOTTOM,
            NONE
        }

        public PopUpMenuHelper(Context context, StoryViewModel story, PopupMenu menu, View reference)
        {
            this.context   = context;
            this.story     = story;
            this.menu      = menu;
            this.reference = reference;
            SetUpBindings();
        }

        private void SetUpBindings()
        {
            DisposeBag?.Dispose();

            // Each URL the story emits starts a plain-text ACTION_SEND intent on the main thread.
            // Share only calls story.Share(), so the intent starts only when ShareUrl emits.
            DisposeBag.Add(story.ShareUrl.ObserveOn(AndroidSchedulers.MainThread()).Subscribe(url =>
            {
                Intent sharingIntent = new Intent(Intent.ActionSend);
                sharingIntent.SetType("text/plain");
                sharingIntent.PutExtra(Intent.ExtraText, url);
                context.StartActivity(sharingIntent);
            }));

            // Relabels the menu item at index 4 when the story is already a favorite. The index
            // depends on the order of items in the inflated menu.
            DisposeBag.Add(story.IsInFavorites().Take(1).ObserveOn(AndroidSchedulers.MainThread()).Subscribe(result =>
            {
                isInFavorites = result;
                if(result)
                {
                    menu.Menu.GetItem(4).SetTitle("Unfavorite");
                }
            }));

            // Hides the menu item at index 2 when the story is not in the playlist.
            DisposeBag.Add(story.IsInPlaylist().Take(1).ObserveOn(AndroidSchedulers.MainThread()).Subscribe(result =>
            {
                isInQueue = result;
                if(!result)
                {
                    menu.Menu.GetItem(2).SetVisible(false);
                }
            }));
        }

        /// <summary>
        /// Returns true for every item, including ids not matched below, so each click counts as
        /// handled.
        /// </summary>
        public bool OnMenuItemClick(IMenuItem item)
        {
                switch (item.ItemId)
                {
                    case Resource.Id.action_playlist_top:
                        Queue(QueuePosition.TOP);
                        break;
                    case Resource.Id.action_playlist_bottom:
                        Queue(QueuePosition.BOTTOM);
                        break;
                    case Resource.Id.action_playlist_remove:
                        Queue(QueuePosition.NONE);
                        break;
                    case Resource.Id.action_share:
                        Share();
                        break;
                    case Resource.Id.action_favorites:
                        Favorite();
                        break;
                }
            
            return true;
        }

        private void Queue(QueuePosition pos)
        {
            // Removal happens only when the story is queued. NONE for a story that is not queued
            // matches no branch, so it does nothing and shows no snackbar.
            if(pos ==  QueuePosition.NONE && isInQueue)
            {
                DisposeBag.Add(story.RemoveFromPlaylist().Subscribe());
                Snackbar.Make(reference, "Story removed from queue", Snackbar.LengthShort).Show();
                return;
            }
            else if(pos == QueuePosition.TOP)
            {
                // A queued story is removed first and then re-added at the top. Switch follows the
                // PlayNext stream started after the removal, and Take(1) ends after its first
                // result.
                if (isInQueue)
                {
                    DisposeBag.Add(story.RemoveFromPlaylist().Select(did => story.PlayNext()).Switch().Take(1).Subscribe(did => { }));
                }
                else
                {
                    DisposeBag.Add(story.PlayNext().Subscribe());
                }
                // The snackbar is shown right away, without waiting for the queue operation to
                // finish.
                Snackbar.Make(reference, "Story added to queue", Snackbar.LengthShort).Show();
                return;
            }
            if (pos == QueuePosition.BOTTOM)
            {
                if (isInQueue)
                {
                    // Uses the same remove-then-add order as TOP, but re-adds the story through
                    // AddToPlaylist instead of PlayNext.
                    DisposeBag.Add(story.RemoveFromPlaylist().Select(did => story.AddToPlaylist()).Switch().Take(1).Subscribe(did => { }));
                }
                else
                {
                    DisposeBag.Add(story.AddToPlaylist().Subscribe());
                }
                Snackbar.Make(reference, "Story added to queue", Snackbar.LengthShort).Show();
            }
        }

        private void Share()
        {
            story.Share();
        }

        /// <summary>
        /// The branch comes from the state read at construction, so a second click on the same
        /// helper repeats the same call.
        /// </summary>
        private void Favorite()
        {
            if (isInFavorites)
            {
                DisposeBag.Add(story.RemoveFromFavorites().Subscribe());
            }
            else
            {
                DisposeBag.Add(story.AddToFavorites().Subscribe());
            }
        }
    }
}
