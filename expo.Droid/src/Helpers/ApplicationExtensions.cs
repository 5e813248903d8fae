using System;
using Android.App;
using Android.OS;
using Android.Content.Res;
using Android.Views;
using Android.Content;
using System.Threading;
using Android.Widget;
using Android.Preferences;
using Couchbase.Lite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using expo.Utility;
using Unity;
using Android.Graphics;
using Android.Views.InputMethods;
using expo.Droid.Adapters;
using Android.Support.Design.Widget;
using Android.Hardware.Camera2;
using Android.Util;
using expo.Models;
using expo.Services;
using Android.AccessibilityServices;
using ZXing.Net.Mobile.Android;
using Android.Graphics.Drawables;
using Unity.Resolution;
using Android.Support.V7.App;
using expo.Droid.Activities;
using Android.Text.Style;
using Android.Text;

namespace expo.Droid.Helpers
{
    /// <summary>
    /// Small helpers for preferences, progress dialogs, qualification colours and the unsent-order
    /// badge.
    /// </summary>
    public static class ApplicationExtensions
    {


        /// <summary>
        /// Reads from the default shared preferences; a missing key yields an empty string, never
        /// null.
        /// </summary>
        public static String GetString(this Android.Content.Context application, string key)
        {
            var pref = PreferenceManager.GetDefaultSharedPreferences(application);
            return pref.GetString(key, string.Empty);

        }

        /// <summary>
        /// Commit writes synchronously, so a following GetString on any thread sees the value.
        /// </summary>
        public static void SaveString(this Android.Content.Context application, string key, string value)
        {

            var pref = PreferenceManager.GetDefaultSharedPreferences(application);
            var editor = pref.Edit();
            editor.PutString(key, value);
            editor.Commit();
        }


       

        

        /// <summary>
        /// Runs on the UI thread because dialogs may only be touched there. The caller owns the
        /// dialog and must pass the same instance for both the show and the hide call.
        /// </summary>
        public static void setActivityIndicator(this Activity activity, bool status, ProgressDialog dialog)
        {


            activity.RunOnUiThread(
                () =>
                {
                    if (status)
                    {
                        dialog.SetMessage("Please wait...");
                        dialog.SetCancelable(false);
                        dialog.Show();
                    }
                    else
                    {
                        dialog.Cancel();
                    }
                }
            );


        }

        /// <summary>
        /// The dialog is created and shown on the UI thread before the callback runs, so the
        /// callback receives a visible dialog. The callback also runs on the UI thread and must not
        /// block.
        /// </summary>
        public static void ShowProgressWithMessage(this Activity activity, string message, Action<ProgressDialog> continueAfterShow)
        {
            activity.RunOnUiThread(
                () =>
                {
                    var dialog = new ProgressDialog(activity);
                    dialog.SetMessage(message);
                    dialog.SetCancelable(false);
                    dialog.Show();

                    continueAfterShow?.Invoke(dialog);

                });
        }


        /// <summary>
        /// Hide then Cancel on the UI thread; safe to call from background work that finished.
        /// </summary>
        public static void HideAndCancel(this Activity activity, ProgressDialog dialog)
        {
            activity.RunOnUiThread(
                () =>
                {
                    dialog.Hide();
                    dialog.Cancel();
                });
        }

        /// <summary>
        /// Translucent green used for rows and offers that qualify; alpha 100 of 255 lets the row
        /// background show through.
        /// </summary>
        public static Color qualifiedColor()
        {
            return Color.Argb(100, 126, 211, 33);
        }

        /// <summary>
        /// Translucent red for offers that are not available; alpha 55 is fainter than the
        /// qualified colour.
        /// </summary>
        public static Color unqualifiedColor()
        {
            return Color.Argb(55, 255, 102, 102);
        }

        /// <summary>
        /// Replaces the earlier badge's subscription, so only the badge of the screen last resumed
        /// is referenced and refreshed; each screen calls this again on resume. The first refresh
        /// runs at once so the badge is correct before any message arrives.
        /// </summary>
        public static void SetOrderCountUpdater(this TextView badge)
        {
            MessageHub.Current.Unsubscribe<OrderUpdatedMessage>();
            MessageHub.Current.Subscribe<OrderUpdatedMessage>(
                obj =>
                {
                    refreshUnsentOrderCount(badge);
                }
            );
            refreshUnsentOrderCount(badge);
        }

        /// <summary>
        /// Posted to the application synchronization context because the message may arrive on a
        /// sync thread and views may only change on the UI thread. Zero hides the badge but keeps
        /// its layout space.
        /// </summary>
        static void refreshUnsentOrderCount(TextView badge)
        {
            Application.SynchronizationContext.Post(
                _ =>
                {
                    var store = ServiceContainer.Current.Resolve<IStorageService>();
                    var count = store.GetUnsentOrdersCount();
                    if (count > 0)
                    {
                        badge.Visibility = ViewStates.Visible;
                        badge.SetBackgroundResource(Resource.Drawable.cellback);
                        badge.Text = count.ToString();
                    }
                    else
                        badge.Visibility = ViewStates.Invisible;

                }, null);
        }
    }


    /// <summary>
    /// Wraps any .NET object so it can travel where Android expects a Java object, such as a view
    /// Tag.
    /// </summary>
    public class JavaHolder : Java.Lang.Object
    {
        public object Instance;

        public JavaHolder(object instance)
        {
            this.Instance = instance;
        }
    }


    public static class ObjectExtensions
    {
        /// <summary>
        /// Converts a Java.Lang.Object to a .NET object that was stored in it
        /// by .ToJavaObject() call.
        /// </summary>
        /// <typeparam name="TObject">Object type</typeparam>
        /// <param name="value">Java object</param>
        /// <returns>.NET Object or null</returns>
        public static TObject ToNetObject<TObject>(this Java.Lang.Object value)
        {
            if (value == null)
            {
                return default(TObject);
            }


            if (!(value is JavaHolder))
                throw new InvalidOperationException("Unable to convert to .NET object. Only Java.Lang.Object created with .ToJavaObject() can be converted.");

            try
            {
                // Disposed in finally, so a holder can be unwrapped only once. A second
                // ToNetObject on the same Tag uses a disposed object.
                return (TObject)((JavaHolder)value).Instance;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                value.Dispose();
            }
        }

        /// <summary>
        /// Converts a .NET object into a Java.Lang.Object by wrapping the instance
        /// in a Java Object wrapper.
        /// </summary>
        /// <typeparam name="TObject">Type of the .NET object to convert</typeparam>
        /// <param name="value">.NET instance to convert</param>
        /// <returns>Java.Lang.Object wrapper around .NET object. null if the source value is null or DBNull</returns>
        public static Java.Lang.Object ToJavaObject<TObject>(this TObject value)
        {
            // Null for reference types gives null. A value type equal to its default is still
            // wrapped, so 0 or false survive the round trip.
            if (object.Equals(value, default(TObject)) && !typeof(TObject).IsValueType)
            {
                // null for Java classes
                return null;
            }

            
            var holder = new JavaHolder(value);

            return holder;
        }
    }


}
