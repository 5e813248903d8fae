/*
 * Shows alerts for broadcast messages from the message hub: an offline log-in notice, or an
 * unauthorized notice whose OK button opens the login screen. Messages with other codes are
 * ignored.
 */
using System;
using Android.App;
using expo.Utility;
using Android.Support.V7.App;
using Android.Content;
using Android.Content.Res;
using expo.Droid.Activities;

namespace expo.Droid.Helpers
{
    public static class BroadcastListeners
    {

        public static void AddBroadcastMessageListeners()
        {
            MessageHub.Current.Subscribe<BroadCastMessage>(messageArrived);
        }

        static void doAlert(string message, System.Action onClick)
        {
            // Posted to the main synchronization context so the dialog is built on the UI thread,
            // whatever thread the message came from.
            Application.SynchronizationContext.Post(
                _ =>
                {
                    var alert = new Android.Support.V7.App.AlertDialog.Builder(Application.Context, Resource.Style.AlertDialogStyle);
                    alert.SetTitle(message);
                    alert.SetPositiveButton("OK", (senderAlert, args) => {
                        alert.Dispose();
                        onClick?.Invoke();
                    });

                    var dialog = alert.Create();
                    // The dialog is built on the application context rather than an activity, so
                    // its window is given the system-alert type in order to be shown.
                    dialog.Window.SetType(Android.Views.WindowManagerTypes.SystemAlert);
                    dialog.Show();
                }, null);
        }

        static void messageArrived(BroadCastMessage message)
        {
            if (message == null)
                return;

            if (message.Code == Constants.BroadcastOfflineLogIn)
            {
                doAlert(message.Message, null);
            }

            if (message.Code == Constants.BroadcastUnauthorized)
            {
                // A null, empty or blank message falls back to the default title:
                // null?.Trim().Length gives null, and null > 0 is false.
                var title = message.Message?.Trim().Length > 0 ? message.Message : "Please log in again";
                doAlert(title, () =>
                {
                    var intent = new Intent();
                    intent.SetClass(Application.Context, typeof(LoginActivity));
                    intent.SetAction("LoginActivity");
                    // NewTask is needed to start an activity from the application context;
                    // ExcludeFromRecents keeps the login screen out of the recent-apps list.
                    intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ExcludeFromRecents);
                    Application.Context.StartActivity(intent);
                });
            }
        }
    }
}
