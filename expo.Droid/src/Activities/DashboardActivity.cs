/*
 * Shows the dashboard for the signed-in user, choosing a supplier or retailer layout in OnCreate
 * and binding the matching views in setupScreen. OnResume fetches the order summary through the
 * service, and setScreenValues writes it to the screen, while a one-second timer drives
 * refreshCountdown for the tradeshow clock. Suppliers look up a retailer by numeric code and can
 * open its shopping cart; retailers open the supplier lists, and both roles open MyOrdersActivity
 * on a chosen tab. For group owners, these navigation steps first pass StorePicked, which requires
 * an impersonated store. Results from worker threads reach the views only through RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Couchbase.Lite;
using expo.Droid.Helpers;
using expo.Models;
using expo.Services;
using expo.Utility;
using Newtonsoft.Json;
using ZXing.Mobile;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace expo.Droid.Activities
{
  [Activity(Label = "Dashboard", Theme = "@style/Theme.customHeader", ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden))]
  public class DashboardActivity : BaseActivity
  {
    /// <summary>
    /// Bundle key under which OnSaveInstanceState stores the summary as JSON.
    /// </summary>
    private string dashboardKey = "DASHBOARD_DATA";

    /// <summary>
    /// Points at the most recently created dashboard; OnCreate assigns it and nothing here clears
    /// it.
    /// </summary>
    public static DashboardActivity current = null;

    System.Timers.Timer timer = null;

    TextView tradeShowIcon = null;
    TextView christmasOrderIcon = null;
    TextView tradeShowCost = null;
    TextView christmasOrderCost = null;
    TextView totalFreeCases = null;
    TextView tradeshowOrdersAmount = null;
    TextView christmasOrdersAmount = null;

    TextView hoursText = null;
    TextView minsText = null;
    TextView secsText = null;

    TextView headerLabel = null;

    TextView suppliersAZButton = null;
    TextView textSupplierAZ = null;
    TextView suppliersZoneButton = null;
    TextView textSupplierZone = null;
    EditText searchEditText = null;
    Button selectButton = null;
    Button searchButton = null;
    TextView resultText = null;
    Button clearSearch = null;

    /// <summary>
    /// Set only by setRetailerOnScreen after a successful lookup; while it is null the select
    /// button does nothing.
    /// </summary>
    Retailer selectedRetailer = null;

    ImageView supplierLogo = null;
    TextView supplierWelcomMessage = null;

    /// <summary>
    /// Latest summary from the service; it stays null until loadDashboardData completes, and
    /// setScreenValues skips the figures while it is null.
    /// </summary>
    DashboardSummary summary = null;

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      current = this;

      // The two layouts hold different views, so setupScreen must run after SetContentView, and
      // only the handlers for this role's views are attached; the other role's fields stay null.
      if (currentUser.isSupplier)
      {
        SetContentView(Resource.Layout.dashboard_supplier);
        setupScreen();
        //search button
        searchButton.Click += SearchButton_Click;
        selectButton.Click += (sender, e) => { selectRetailerCLicked(); };
        clearSearch.Click += (sender, e) => { searchEditText.Text = string.Empty; };
        searchEditText.Click += (sender, e) => { clearSearch.Visibility = ViewStates.Visible; };
      }
      else
      {
        //retailers.
        SetContentView(Resource.Layout.dashboard_retailer);
        setupScreen();
        suppliersAZButton.Click += (sender, e) => { GoToSupplierAZ(); };
        textSupplierAZ.Click += (object sender, EventArgs e) => { GoToSupplierAZ(); };
        suppliersZoneButton.Click += (object sender, EventArgs e) => { GoToSupplierZone(); };
        textSupplierZone.Click += (object sender, EventArgs e) => { GoToSupplierZone(); };
      }

      // Tab numbers follow MyOrdersActivity.setupFilters: 2 shows non-seasonal (tradeshow) lines
      // and 1 shows seasonal lines.
      tradeShowIcon.Click += (object sender, EventArgs e) => { GoToTradeShowOrder(2); };
      tradeshowOrdersAmount.Click += (object sender, EventArgs e) => { GoToTradeShowOrder(2); };
      christmasOrderIcon.Click += (object sender, EventArgs e) => { GoToTradeShowOrder(1); };
      christmasOrdersAmount.Click += (object sender, EventArgs e) => { GoToTradeShowOrder(1); };

      // The timer ticks on a worker thread every 1000 ms; refreshCountdown marshals to the UI
      // thread. It stops while the activity is paused and starts again when it resumes.
      if (timer == null)
      {
        timer = new System.Timers.Timer();
        timer.Interval = 1000;
        timer.Elapsed +=
          (object sender, System.Timers.ElapsedEventArgs e) =>
          {
            refreshCountdown();
          };
        timer.Start();
      }
    }

    /// <summary>
    /// Returns true for anyone who is not a group owner; a group owner passes only once
    /// OrderSupport has an impersonated store, and otherwise sees an alert and gets false, so
    /// callers skip the navigation.
    /// </summary>
    private bool StorePicked()
    {
      if (currentUser.isGroupOwner)
      {
        MyStore currentStore = OrderSupport.getImpersonatedUser();
        if (currentStore == null)
        {
          RunOnUiThread(() =>
          {
            AlertDialog.Builder alert = new AlertDialog.Builder(this);
            alert.SetTitle("Error").SetMessage(Messages.impersonateShopNotSelected).SetPositiveButton("Ok", (sender, args) =>
            {
              alert.Dispose();
            });
            alert.Create().Show();
          });
          return false;
        }
      }
      return true;
    }

    protected override void OnResume()
    {
      base.OnResume();
      SetTitle("Dashboard");
      // Started without awaiting, so the screen appears at once while the progress dialog covers
      // the load; the summary is fetched again on every resume.
      loadDashboardData().ConfigureAwait(false);
      timer.Start();

      //hide the burger menu
      HideNavigationUp();

    }

    protected override void OnPause()
    {
      base.OnPause();
      timer.Stop();
    }

    public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
    {
      base.OnConfigurationChanged(newConfig);
    }

    protected override void OnSaveInstanceState(Bundle outState)
    {
      base.OnSaveInstanceState(outState);
      // The whole summary is kept as a JSON string so it fits in the bundle; a null summary is
      // written as the JSON text null.
      string json = JsonConvert.SerializeObject(summary);
      outState.PutString(dashboardKey, json);
    }

    private void SearchButton_Click(object sender, EventArgs e)
    {
      // Shows the clear button and wipes the previous result before the lookup; the lookup is not
      // awaited and reports back through an alert or setRetailerOnScreen.
      clearSearch.Visibility = ViewStates.Visible;
      resultText.Text = string.Empty;
      lookupRetailer(searchEditText.Text).ConfigureAwait(false);
    }

    private void selectRetailerCLicked()
    {
      if (selectedRetailer == null)
        return;
      //go to new activity to place an order.
      Intent intent = new Intent(this, typeof(ShoppingCartActivity));
      // As in MyOrdersActivity.itemChanged, the trader goes to ShoppingCartActivity as a JSON
      // id/name pair under "TRADER".
      KeyValuePair<int, string> pair = new KeyValuePair<int, string>(selectedRetailer.Id, selectedRetailer.Name);
      string json = JsonConvert.SerializeObject(pair);
      intent.PutExtra("TRADER", json);
      StartActivity(intent);
    }

    private void setRetailerLookupError(string text)
    {
      RunOnUiThread(() =>
      {
        // Dismissing the alert also empties the search box and hides the clear button, so each
        // failed lookup leaves a blank entry.
        AlertDialog.Builder alert = new AlertDialog.Builder(this);
        alert.SetTitle("Lookup").SetMessage(text).SetPositiveButton("Ok", (sender, args) =>
        {
          searchEditText.Text = string.Empty;
          clearSearch.Visibility = ViewStates.Invisible;
          alert.Dispose();
        });
        alert.Create().Show();
      });
    }

    private async Task lookupRetailer(string text)
    {
      // The entry must parse to a positive integer: "42" is looked up, while "abc" (TryParse
      // leaves 0) and "-5" both give the invalid-code alert without calling the service.
      int id = 0;
      int.TryParse(text, out id);
      if (id > 0)
      {
        Retailer retailer = null;
        try
        {
          // Any exception from the service is swallowed and leaves retailer null, so a network
          // failure is reported as could not find retailer.
          retailer = await service.lookupRetailer(id);
        }
        catch { };
        if (retailer != null)
        {
          // A retailer that is found but inactive is refused and is never shown or selected.
          if (!retailer.Activated)
            setRetailerLookupError("Retailer has not been activated.");
          else
          {
            RunOnUiThread(() =>
            {
              setRetailerOnScreen(retailer);
            });
          }
        }
        else
        {
          setRetailerLookupError("could not find retailer");
        }
      }
      else
      {
        setRetailerLookupError("invalid CB Code");
      }
    }

    private void setRetailerOnScreen(Retailer retailer)
    {
      if (retailer == null)
        return;
      // Puts the name and the three address parts on their own lines, e.g. "Shop\nMain St, \nTown,
      // \nCounty"; an empty address part still leaves its comma and line break.
      resultText.Text = string.Format("{0}\n{1}, \n{2}, \n{3}",
                                      retailer.Name,
                                      retailer.Address1,
                                      retailer.Address2,
                                      retailer.Address3);
      selectedRetailer = retailer;
      // Once a retailer is shown, the select button appears and the logo and welcome text are
      // hidden in its place.
      selectButton.Visibility = ViewStates.Visible;
      supplierLogo.Visibility = ViewStates.Invisible;
      supplierWelcomMessage.Visibility = ViewStates.Invisible;
    }

    private void GoToSupplierAZ()
    {
      if (StorePicked())
      {
        Intent intent = new Intent(this, typeof(SuppliersAZActivity));
        StartActivity(intent);
      }
    }

    private void GoToSupplierZone()
    {
      if (StorePicked())
      {
        Intent intent = new Intent(this, typeof(SupplierByZoneActivity));
        StartActivity(intent);
      }
    }

    private void GoToTradeShowOrder(int page)
    {
      if (StorePicked())
      {
        Intent intent = new Intent(this, typeof(MyOrdersActivity));
        // The page travels as a string extra, and MyOrdersActivity reads it back with
        // Convert.ToInt32.
        intent.PutExtra(MyOrdersActivity.nameTab, page.ToString());
        StartActivity(intent);
      }
    }

    private void setupScreen()
    {
      // Icon font from the app's assets, set on the icon-style TextViews below.
      Android.Graphics.Typeface typeface = Android.Graphics.Typeface.CreateFromAsset(this.Assets, "Fonts/fontawesome-webfont.ttf");

      if (currentUser.isSupplier)
      {
        selectButton = FindViewById<Button>(Resource.Id.selectRetailer);
        searchEditText = FindViewById<EditText>(Resource.Id.searchEntry);
        searchButton = FindViewById<Button>(Resource.Id.btn_Search);
        resultText = FindViewById<TextView>(Resource.Id.text_LookupResults);
        supplierLogo = FindViewById<ImageView>(Resource.Id.imgSupplierLogo);
        supplierWelcomMessage = FindViewById<TextView>(Resource.Id.txt_supplierMessage);
        clearSearch = FindViewById<Button>(Resource.Id.btn_clearSearch);

        supplierWelcomMessage.Text = string.Format("Welcome {0}", currentUser.Name);
      }
      else
      {
        suppliersAZButton = FindViewById<TextView>(Resource.Id.btn_suppliersAZ);
        suppliersAZButton.SetTypeface(typeface, Android.Graphics.TypefaceStyle.Normal);
        textSupplierAZ = FindViewById<TextView>(Resource.Id.txt_suppliersAZ);
        suppliersZoneButton = FindViewById<TextView>(Resource.Id.btn_suppliesbyZone);
        suppliersZoneButton.SetTypeface(typeface, Android.Graphics.TypefaceStyle.Normal);
        textSupplierZone = FindViewById<TextView>(Resource.Id.textSupplierZone);
      }

      // Bound for both roles, since OnCreate wires these views whatever the role.
      tradeShowIcon = FindViewById<TextView>(Resource.Id.btn_tradeShowOrders);
      tradeShowIcon.SetTypeface(typeface, Android.Graphics.TypefaceStyle.Normal);
      christmasOrderIcon = FindViewById<TextView>(Resource.Id.btn_seasonalOrders);
      christmasOrderIcon.SetTypeface(typeface, Android.Graphics.TypefaceStyle.Normal);

      tradeShowCost = FindViewById<TextView>(Resource.Id.txt_tradeShowTotal);
      christmasOrderCost = FindViewById<TextView>(Resource.Id.txt_winterTotal);
      totalFreeCases = FindViewById<TextView>(Resource.Id.txt_FreeProducts);
      tradeshowOrdersAmount = FindViewById<TextView>(Resource.Id.txt_tradeshowCases);
      christmasOrdersAmount = FindViewById<TextView>(Resource.Id.txt_christmasCases);

      hoursText = FindViewById<TextView>(Resource.Id.tradeshowCountdownHour);
      minsText = FindViewById<TextView>(Resource.Id.tradeshowCountdownMin);
      secsText = FindViewById<TextView>(Resource.Id.tradeshowCountdownSec);

      headerLabel = FindViewById<TextView>(Resource.Id.headerLabel);
    }

    private void refreshCountdown()
    {
      RunOnUiThread(() =>
      {
        TimeSpan ts = SupportFunctions.TimeRemaining(currentUser.TradeshowEndTimes.TradeshowEnds);
        // Whole days are folded into the hours, so the clock does not wrap at 24: 1 day 3 h 5 min
        // 9 s shows 27, 05, 09, with "00" padding single digits.
        hoursText.Text = ((ts.Days * 24) + ts.Hours).ToString("00");
        minsText.Text = ts.Minutes.ToString("00");
        secsText.Text = ts.Seconds.ToString("00");
      });
    }

    private async Task loadDashboardData()
    {
      // The dialog is hidden in finally, so it closes even when the service throws; that exception
      // is not caught here, and the previous summary stays in place.
      ProgressDialog dialog = new ProgressDialog(this);
      this.setActivityIndicator(true, dialog);
      try
      {
        if (currentUser.isRetailer)
          summary = await service.getRetailerDashboardData(currentUser.Id);
        else
          summary = await service.getSupplierDashboardData(currentUser.Id);

        // setScreenValues posts to the UI thread itself, so it can be called from whatever thread
        // the await resumes on.
        setScreenValues();
      }
      finally
      {
        this.setActivityIndicator(false, dialog);
      }
    }

    private void setScreenValues()
    {
      RunOnUiThread(() =>
      {
        headerLabel.Text = currentUser.EventName;
        if (summary != null)
        {
          //tradeshow orders
          string currencySymbol = "€";

          // Placeholder 1 (the symbol) comes first, then the price with at most two decimals: 12.5
          // shows as €12.5 and 10 as €10.
          tradeShowCost.Text = string.Format("{1}{0:0.##}", summary.TotalPrice, currencySymbol);
          christmasOrderCost.Text = string.Format("{1}{0:0.##}", summary.SeasonalPrice, currencySymbol);

          //totals
          totalFreeCases.Text = summary.TotalFreeCases.ToString();
          // {0:0} prints the order count with no decimals, e.g. 3 orders.
          tradeshowOrdersAmount.Text = string.Format("{0:0} orders", summary.TotalOrders);
          christmasOrdersAmount.Text = string.Format("{0} orders", summary.SeasonalOrders);
        }
      });
    }
  }
}
