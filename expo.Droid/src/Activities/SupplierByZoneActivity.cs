/*
 * Shows the current user's orders grouped by zone in an expandable list that keeps one group open
 * at a time. The order summary is fetched in the background on every resume. Tapping an order
 * opens ShoppingCartActivity for that supplier, passing its id and name as a JSON TRADER extra.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;

using Android.OS;
using Android.Support.V7.App;
using Android.Widget;

using expo.Droid.Adapters;
using expo.Droid.Helpers;
using expo.Models;
using expo.Services;

using Newtonsoft.Json;

using Unity;
using ExpandableListView = Android.Widget.ExpandableListView;
using AlertDialog = Android.App.AlertDialog;
using Object = Java.Lang.Object;

namespace expo.Droid.Activities
{
    [Activity(Label = "SupplierByZoneActivity", 
              Theme = "@style/Theme.customHeader", 
              ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class SupplierByZoneActivity : BaseActivity
    {
		/// <summary>
		/// -1 until a group is first expanded.
		/// </summary>
		int previousGroup = -1;
		ExpandableListAdapter listAdapter;
		ExpandableListView expListView;
		OrderSummary ordersSummary;

		protected override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.expandableLayout);
            // get the listview
            expListView = FindViewById<ExpandableListView>(Resource.Id.orderList);
			// Hook events to expand and collapse groups
			ClickEvents();
		}

		protected override void OnResume()
		{
			base.OnResume();
			SetTitle("Suppliers by Zone");
			// Not awaited. ClickEvents is wired in OnCreate, before ordersSummary is set.
			this.setupScreen().ConfigureAwait(false);
		}

		/// <summary>
		/// Adding 0.5 before the int cast rounds to the nearest pixel. Example: 10 dips at density
		/// 1.55 gives 15.5 + 0.5, which becomes 16.
		/// </summary>
		public int GetPixelFromDips(float dips)
		{
			// Get the screen's density scale
			float scale = Resources.DisplayMetrics.Density;

			// Convert the dps to pixels, based on density scale
			return (int)(dips * scale + 0.5f);
		}

		private async System.Threading.Tasks.Task setupScreen()
		{
			ProgressDialog dialog = new ProgressDialog(this);

            this.setActivityIndicator(true, dialog);
			await System.Threading.Tasks.Task.Run(async () =>
			{
				try
				{
					// The adapter takes Zones and Orders in their summary order, and the
					// child-click lookup depends on that same order.
					this.ordersSummary = await service.getRetailerOrderSummary(this.currentUser.Id);
					this.RunOnUiThread(() =>
					{
						this.listAdapter = new ExpandableListAdapter(this, this.ordersSummary.Zones.ToList(), this.ordersSummary.Orders.ToList());
						this.expListView.SetAdapter(this.listAdapter);
					});
				}
				finally
				{
					// The indicator is hidden even when the fetch throws.
					this.RunOnUiThread(() => this.setActivityIndicator(false, dialog));
				}
			});
		}

		/// <summary>
		/// Called once from OnCreate, so each tap runs its handler once.
		/// </summary>
		private void ClickEvents()
		{
			// Listview on child click listener
			expListView.ChildClick += (sender, e) =>
				{
					// The group position indexes Zones. The child position indexes the orders with
					// that zone's id, kept in summary order. Example: group 1 and child 2 pick the
					// third order of the second zone.
					int zone = ordersSummary.Zones.ElementAt(e.GroupPosition).Id;
					var retailerOrder = ordersSummary.Orders.Where(ln => ln.ZoneId == zone).ElementAt(e.ChildPosition);
					var kvpair = new KeyValuePair<int, string>(retailerOrder.SupplierID, retailerOrder.SupplierName);
					var intent = new Intent(Android.App.Application.Context, typeof(ShoppingCartActivity));
					intent.PutExtra("TRADER", JsonConvert.SerializeObject(kvpair));
					this.StartActivity(intent);
				};

			// Listview on group expand listener
			expListView.GroupExpand += (sender, e) =>
				{
					if (e.GroupPosition != previousGroup)
						expListView.CollapseGroup(previousGroup);
					previousGroup = e.GroupPosition;

				};
		}

	}
}
