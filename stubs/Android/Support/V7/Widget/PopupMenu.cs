// Stand-in for the Android Support Library v7: PopupMenu (shown on the device's screen as a list of its items).
namespace Android.Support.V7.Widget
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Views;

    public class PopupMenu : Java.Lang.Object
    {
        public interface IOnMenuItemClickListener
        {
            bool OnMenuItemClick(IMenuItem item);
        }

        IOnMenuItemClickListener listener;
        Platform.ShownDialog shown;

        public PopupMenu(Context context, View anchor) { }

        public IMenu Menu { get; private set; } = new Menu();

        public void Inflate(int menuRes) => Menu = Platform.InflateMenu(menuRes);

        public void SetOnMenuItemClickListener(IOnMenuItemClickListener listener) => this.listener = listener;

        /// <summary>Shows the visible items as buttons; tapping one closes the menu and tells the listener.
        /// The list is drawn again on the next looper turn, so changes made by callbacks already queued show.</summary>
        public void Show()
        {
            shown = new Platform.ShownDialog();
            Draw();
            Platform.ShowDialog(shown);
            Looper.MainLooper.Post(Draw);
        }

        void Draw()
        {
            shown.Buttons.Clear();
            for (int i = 0; i < Menu.Size(); i++)
            {
                var item = Menu.GetItem(i);
                if (!item.IsVisible) continue;
                shown.Buttons.Add((item.TitleFormatted?.ToString(), () =>
                {
                    shown.Dismiss();
                    listener?.OnMenuItemClick(item);
                }));
            }
        }
    }
}
