/*
 * Lists the user's orders grouped by trader in an expandable list, with totals in a footer.
 * OnResume fetches order lines from the service, sorts them by trader name and, on the UI thread,
 * applies the tab filter and attaches an ExpandMyOrdersAdapter built from this activity.
 * setupFilters rebuilds filteredLines, traders, expandedSections and the totals for one of three
 * tabs: all orders summed per product, seasonal, or tradeshow. The tab buttons only act once the
 * adapter exists. Picking a line opens its trader's shopping cart.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using expo.Droid.Activities;
using expo.Droid.Adapters;
using expo.Droid.Helpers;
using expo.Models;
using expo.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Newtonsoft.Json;

namespace expo.Droid.Activities
{
  [Activity(Label = "MyOrdersActivity", Theme = "@style/Theme.customHeader")]
  public class MyOrdersActivity : BaseActivity
  {
    /// <summary>
    /// Intent extra key for the starting tab; callers pass "0", "1" or "2" as a string, and a
    /// missing extra means tab 0.
    /// </summary>
    public static string nameTab = "TABTOOPEN";
    /// <summary>
    /// Index of the last expanded group, -1 before any group has been opened; ClickEvents uses it
    /// to keep one group open at a time.
    /// </summary>
    private int previousGroup = -1;
    private int tabPosition = 0;

    private ExpandableListView expListView;
    private ExpandMyOrdersAdapter mAapter;

    //data
    public List<int> traders;
    /// <summary>
    /// Every order line from the last load, sorted by trader name; filteredLines is derived from it
    /// for the current tab.
    /// </summary>
    public List<OrderProductTotal> allLines;
    public List<OrderProductTotal> filteredLines;
    /// <summary>
    /// One false entry per trader, rebuilt on every filter change, so earlier expanded flags are
    /// dropped.
    /// </summary>
    public List<bool> expandedSections;

    //footer labels
    private TextView totalCasesText;
    private TextView freeCasesText;
    private TextView totalCostText;
    private Button btnAllOrders;
    private Button btnChristmas;
    private Button btnTradeShow;
    private TextView groupShopName = null;

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      SetContentView(Resource.Layout.my_orders_activity);

      string position = this.Intent.GetStringExtra(nameTab) ?? "0";
      // Convert.ToInt32 throws on a non-numeric extra, so callers must send digits.
      tabPosition = Convert.ToInt32(position);

      expListView = FindViewById<ExpandableListView>(Resource.Id.listCart);
      ClickEvents();

      groupShopName = FindViewById<TextView>(Resource.Id.textGroupShop);
      totalCostText = FindViewById<TextView>(Resource.Id.footerTotalPrices);
      totalCasesText = FindViewById<TextView>(Resource.Id.footerTotalQuantity);
      freeCasesText = FindViewById<TextView>(Resource.Id.footerTotalFreeQuantityCount);
      btnAllOrders = FindViewById<Button>(Resource.Id.buttonAllOrders);
      btnChristmas = FindViewById<Button>(Resource.Id.buttonChristmas);
      btnTradeShow = FindViewById<Button>(Resource.Id.buttonTradeShow);

      btnAllOrders.Click += BtnAllOrders_Click;
      btnChristmas.Click += BtnChristmas_Click;
      btnTradeShow.Click += BtnTradeShow_Click;
    }

    protected override void OnResume()
    {
      base.OnResume();
      SetTitle("My Orders");
      setupScreen().ConfigureAwait(false);
    }

    /// <summary>
    /// Opens the shopping cart for the line's trader, sending the same TRADER JSON id/name pair as
    /// the dashboard; a null line does nothing.
    /// </summary>
    public void itemChanged(OrderProductTotal line)
    {
      if (line != null)
      {
        var pair = new KeyValuePair<int, string>(line.TraderID, line.TraderName);
        Intent intent = new Intent(global::Android.App.Application.Context, typeof(ShoppingCartActivity));
        intent.PutExtra("TRADER", JsonConvert.SerializeObject(pair));
        StartActivity(intent);
      }
    }

    private void BtnAllOrders_Click(object sender, EventArgs e)
    {
      if (mAapter != null)
      {
        setupFilters(0);
        mAapter.NotifyDataSetChanged();
      }
    }

    private void BtnChristmas_Click(object sender, EventArgs e)
    {
      if (mAapter != null)
      {
        setupFilters(1);
        mAapter.NotifyDataSetChanged();
      }
    }

    private void BtnTradeShow_Click(object sender, EventArgs e)
    {
      if (mAapter != null)
      {
        setupFilters(2);
        mAapter.NotifyDataSetChanged();
      }
    }

    private int getTraderId()
    {
      // Only a retailer group owner acts for the impersonated store; when none is chosen, store is
      // null and reading RetailerId throws, which setupScreen's catch reports.
      if (currentUser.isRetailer && currentUser.isGroupOwner)
      {
        MyStore store = OrderSupport.getImpersonatedUser();
        return store.RetailerId;
      }
      else
        return currentUser.Id;
    }

    private async Task setupScreen()
    {
      ProgressDialog dialog = new ProgressDialog(this);
      this.setActivityIndicator(true, dialog);
      try
      {
        allLines = await service.GetOrderSummary(getTraderId(), currentUser.isRetailer);
        allLines = allLines.OrderBy(ln => ln.TraderName).ToList();

        RunOnUiThread(() =>
        {
          if (currentUser.isRetailer && currentUser.isGroupOwner)
          {
            MyStore store = OrderSupport.getImpersonatedUser();
            groupShopName.Text = store.RetailerName;
          }
          else
            groupShopName.Visibility = ViewStates.Invisible;

          // Filtering runs before the adapter is created, so traders and filteredLines are ready
          // when it is attached.
          setupFilters(tabPosition);

          mAapter = new ExpandMyOrdersAdapter(this);
          expListView.SetAdapter(mAapter);
          InvalidateOptionsMenu();
        });
      }
      catch
      {
        // A failed load, or a group owner with no store chosen, is told in an alert.
        RunOnUiThread(() =>
        {
          var alert = new Android.Support.V7.App.AlertDialog.Builder(this);
          alert.SetTitle("Error").SetMessage(currentUser.isGroupOwner && OrderSupport.getImpersonatedUser() == null ? Messages.impersonateShopNotSelected : "Unable to load Orders")
            .SetPositiveButton("Ok", (s, a) => { alert.Dispose(); });
          alert.Create().Show();
        });
      }
      finally
      {
        this.setActivityIndicator(false, dialog);
      }
    }

    private List<OrderProductTotal> sumByProductOnly(List<OrderProductTotal> all)
    {
      List<OrderProductTotal> local = new List<OrderProductTotal>();
      if (all != null)
      {
        // Lines with the same trader and product text are merged into one, which folds seasonal
        // and tradeshow lines together: quantities 3 and 2 of the same product give one line of 5.
        // isSeasonal is not set on the result, and Max picks one TraderName from the group.
        local = (from ln in all
                 group ln by new { ln.TraderID, ln.ProductText } into g
                 select new OrderProductTotal
                 {
                   ProductText = g.Key.ProductText,
                   TraderID = g.Key.TraderID,
                   Quantity = g.Sum(p => p.Quantity),
                   QuantityFree = g.Sum(p => p.QuantityFree),
                   TotalPrice = g.Sum(p => p.TotalPrice),
                   TraderName = g.Max(p => p.TraderName)
                 }).ToList();
      }
      return local;
    }

    private void updateTotals()
    {
      // Sums over the current tab only; quantities print with no decimals and cost with up to two,
      // e.g. 40.5 for 40.50.
      freeCasesText.Text = string.Format("{0:0}", filteredLines.Sum(ln => ln.QuantityFree));
      totalCasesText.Text = string.Format("{0:0}", filteredLines.Sum(ln => ln.Quantity));
      totalCostText.Text = string.Format("{0:0.##}", filteredLines.Sum(ln => ln.TotalPrice));
    }

    private void setupFilters(int selectedPosition)
    {
      Android.Graphics.Color whiteColor = Android.Graphics.Color.White;
      Android.Graphics.Color blueColor = global::Android.Graphics.Color.Rgb(73, 144, 226);

      // The selected button gets a white background with blue text, the others the reverse.
      Action<Button> setSelected = (btn) =>
      {
        btn.SetBackgroundColor(whiteColor);
        btn.SetTextColor(blueColor);
      };

      Action<Button> setUnselected = (btn) =>
      {
        btn.SetBackgroundColor(blueColor);
        btn.SetTextColor(whiteColor);
      };

      // A position other than 0, 1 or 2 leaves filteredLines and the button colours as they were.
      switch (selectedPosition)
      {
        case 0:
          filteredLines = sumByProductOnly(allLines);
          setSelected(btnAllOrders);
          setUnselected(btnChristmas);
          setUnselected(btnTradeShow);
          break;
        case 1:
          filteredLines = allLines.Where(ln => ln.isSeasonal == true).ToList();
          setUnselected(btnAllOrders);
          setSelected(btnChristmas);
          setUnselected(btnTradeShow);
          break;
        case 2:
          filteredLines = allLines.Where(ln => ln.isSeasonal == false).ToList();
          setUnselected(btnAllOrders);
          setUnselected(btnChristmas);
          setSelected(btnTradeShow);
          break;
      }

      // Distinct keeps first-appearance order, so traders follow the name sort done in
      // setupScreen; on the all tab the grouping keeps that order too.
      this.traders = filteredLines.Select(ln => ln.TraderID).Distinct().ToList();
      //expandable indexes
      this.expandedSections = new bool[traders.Count].ToList<bool>();

      updateTotals();
    }

    private void ClickEvents()
    {
      // Expanding a different group collapses the previous one and scrolls the list to the new
      // group, so at most one group stays open.
      expListView.GroupExpand += (object sender, ExpandableListView.GroupExpandEventArgs e) =>
      {
        if (e.GroupPosition != previousGroup)
          expListView.CollapseGroup(previousGroup);

        previousGroup = e.GroupPosition;
        expListView.SetSelection(e.GroupPosition);
      };
    }
  }
}
