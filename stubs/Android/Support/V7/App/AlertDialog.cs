// Stand-in for the Android Support Library v7 (appcompat): AlertDialog (shown on the device's screen).
namespace Android.Support.V7.App
{
    using System;
    using System.Collections.Generic;
    using Android.App;
    using Android.Content;

    public class AlertDialog : Java.Lang.Object
    {
        readonly Platform.ShownDialog shown;

        AlertDialog(Platform.ShownDialog shown) { this.shown = shown; }

        public void Show() => Platform.ShowDialog(shown);

        public class Builder : Java.Lang.Object
        {
            string title, message;
            readonly List<(string Text, EventHandler<DialogClickEventArgs> Handler, int Which)> buttons =
                new List<(string, EventHandler<DialogClickEventArgs>, int)>();

            /// <summary>
            /// The context is ignored here, while the support library uses it for the dialog's
            /// theme.
            /// </summary>
            public Builder(Context context) { }

            public Builder SetTitle(string title) { this.title = title; return this; }

            public Builder SetMessage(string message) { this.message = message; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons.Add((text, handler, -1));
                return this;
            }

            /// <summary>A dialog whose buttons close it and then call their handlers.</summary>
            public AlertDialog Create()
            {
                var shown = new Platform.ShownDialog { Title = title, Message = message };
                var dialog = new AlertDialog(shown);
                foreach (var (text, handler, which) in buttons)
                    shown.Buttons.Add((text, () =>
                    {
                        shown.Dismiss();
                        handler?.Invoke(dialog, new DialogClickEventArgs(which));
                    }));
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}
