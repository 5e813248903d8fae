/*
 * Shows the help page. On each resume the activity sets its title, fetches the help HTML from the
 * service and loads it into the web view, with a progress dialog shown meanwhile; the home button
 * in the toolbar closes the screen.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.V4.Widget;
using Android.Widget;
using Android.Content;
using Android.Provider;
using Newtonsoft.Json;
using ZXing.Mobile;
using expo.Models;

using expo.Utility;
using expo.Droid.Helpers;
using System.Threading.Tasks;
using Android.Support.V4.View;
using Android.Webkit;
using Android.Views;
using Android.Graphics;

namespace expo.Droid.Activities
{
  [Activity(Label = "HelpActivity", Theme = "@style/Theme.customHeader")]
  public class HelpActivity : BaseActivity
  {
    DrawerLayout drawer;

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      SetContentView(Resource.Layout.help_activity);
    }

    /// <summary>
    /// The dialog comes up before the await and is hidden in the finally block, so it also goes
    /// away when getHelpText throws; the exception then reaches the caller.
    /// </summary>
    async Task setupScreen()
    {
      ProgressDialog dialog = new ProgressDialog(this);
      this.setActivityIndicator(true, dialog);

      var webView = FindViewById<WebView>(Resource.Id.webViewHelp);
      try
      {
        string text = await service.getHelpText();
        RunOnUiThread(() =>
        {
          // LoadData takes the encoding as its third argument; the HTML comes straight from the
          // service.
          webView.LoadData(text, "text/html", "charset=utf-8");
        });
      }
      finally
      {
        this.setActivityIndicator(false, dialog);
      }

    }

    protected override void OnResume()
    {
      base.OnResume();
      SetTitle("Help");
      // The task is not awaited, so OnResume returns at its first await and the help text is
      // fetched again every time the screen comes back.
      setupScreen().ConfigureAwait(false);
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
      int id = item.ItemId;

      // Android.Resource.Id.Home is the up arrow in the toolbar; finishing returns to the screen
      // below, and returning true marks the item as handled.
      if (id == Android.Resource.Id.Home)
      {
        this.Finish();
        return true;
      }
      return base.OnOptionsItemSelected(item);
    }
  }
}
