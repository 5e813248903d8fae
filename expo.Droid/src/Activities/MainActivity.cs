/*
 * Launch screen that shows the splash layout and registers shared services and broadcast listeners
 * in OnCreate. On each resume it initializes the barcode scanner and hands off to LoginActivity;
 * NoHistory together with Finish keeps it out of the back stack.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Util;
using Couchbase.Lite;
using expo.Services;
using System.Threading.Tasks;
using Android.Widget;
using Android.Support.V4.Widget;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using expo.Models;
using expo.Utility;
using ZXing.Mobile;
using expo.Droid.Helpers;

namespace expo.Droid.Activities
{
  [Activity(
  Theme = "@style/Theme.Splash",
   MainLauncher = true,
    NoHistory = true)]
  public class MainActivity : BaseActivity
  {
    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      SetContentView(Resource.Layout.start_activity);
      SupportFunctions.SetupSharedServices(ServiceContainer.Current);
      ApplicationSupport.RegisterServices();
      BroadcastListeners.AddBroadcastMessageListeners();
    }

    protected override void OnResume()
    {
      base.OnResume();
      ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);
      var ignore = this.start();
    }

    private async Task start()
    {
#pragma warning disable 4014
      // StartActivity and Finish run inside Task.Run, so the login screen is opened from a worker
      // thread, and OnResume does not await the task.
      await Task.Run(() =>
      {
        StartActivity(new Intent(global::Android.App.Application.Context, typeof(LoginActivity)));
        this.Finish();
      });
    }
  }
}
