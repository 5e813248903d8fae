/*
 * Shows and edits the cart between the current user and one trader, whose id and name arrive as a
 * JSON TRADER extra. Each resume wires the buttons and runs setupScreen in the background.
 * setupScreen fills orderLines from the service, or from the retained snapshot plus any quantity
 * returned by another activity. ReloadData then shows the filtered lines for the chosen seasonal
 * tab. Amendments, totals, saving and deleting all act on the full orderLines list, and barcode
 * scans feed the search filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;

using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;

using Android.Util;
using Android.Views;
using Android.Widget;

using expo.Droid.Adapters;
using expo.Droid.Helpers;
using expo.Models;
using expo.Services;

using Java.Lang;

using Newtonsoft.Json;
using Unity;

using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Android;
using ExpandableListView = Android.Widget.ExpandableListView;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Object = Java.Lang.Object;

namespace expo.Droid.Activities
{
	[Activity(Label = "Shopping Cart", 
	          Theme = "@style/Theme.customHeader", 
	          ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.Navigation | ConfigChanges.KeyboardHidden)]
	public class ShoppingCartActivity : BaseActivity, ActivityCompat.IOnRequestPermissionsResultCallback
	{
		private MobileBarcodeScanner scanner;
        /// <summary>
        /// -1 until a group is first expanded; the GroupExpand handler uses it to collapse the
        /// group that was open before.
        /// </summary>
        int previousGroup = -1;
        ExpandShoppingCartAdapter listAdapter;

        Android.Widget.ExpandableListView expListView;
		/// <summary>
		/// Null until setupScreen loads it. Totals, saving and amendments use this whole list, not
		/// the filtered view.
		/// </summary>
		List<OrderLine> orderLines;
		IList<OrderLine> filteredOrderLines;

		IOrderSupport orderSupport;
		/// <summary>
		/// Snapshot taken when lines are fetched. While it is set, setupScreen restores lines from
		/// it instead of calling the service. Clearing it forces a fresh fetch.
		/// </summary>
		Object _savedInstance;

		TextView costText;
		TextView casesValue;
		TextView freeValue;

		Button saveButton;
		Button deleteButton;
		Button tradeShowButton;
		Button christmasButton;

		EditText searchText;
		public string filterText { get; set; } = string.Empty;
		/// <summary>
		/// Key is the other party's id, which whoAmI uses, and Value is the company name shown as
		/// the title.
		/// </summary>
		KeyValuePair<int, string> cartData;
		/// <summary>
		/// Seasonal flag of the last ReloadData call, so a new search keeps the tab the user is on.
		/// </summary>
		bool lastSelection;

		protected override bool EnableBarcodeScanning()
		{
			return true;
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

            scanner = new MobileBarcodeScanner();
            SetContentView(Resource.Layout.shoppingcart);

			orderSupport = ServiceContainer.Current.Resolve<IOrderSupport>();

			var name = this.FindViewById<TextView>(Resource.Id.firstname);
			if (currentUser.isGroupOwner)
			{
				name.Text = currentUser.Name + "\n" + currentUser.CBCode;
				name.Visibility = ViewStates.Visible;
			}
			else
			{
				name.Visibility = ViewStates.Gone;
			}

			this.expListView = FindViewById<Android.Widget.ExpandableListView>(Resource.Id.orderList);
            searchText = FindViewById<EditText>(Resource.Id.txt_search);
            searchText.TextChanged += (sender, e) => SearchtextChanged(e.Text.ToString());

			// Hook events to expand and collapse groups
			ClickEvents();
        }

		private void ReloadData(bool isSeasonal)
		{
			lastSelection = isSeasonal;
			// Before the first load there is nothing to show; the load applies the filter text.
			if (orderLines == null)
				return;

			// The seasonal tabs appear only when at least one line in the full cart is seasonal.
			if (!orderLines.Any( ln => ln.IsSeasonal ) )
			{
				christmasButton.Visibility = ViewStates.Gone;
				tradeShowButton.Visibility = ViewStates.Gone;
			}else
			{
				christmasButton.Visibility = ViewStates.Visible;
				tradeShowButton.Visibility = ViewStates.Visible;
			}

			this.filteredOrderLines = orderSupport.Filter(filterText, orderLines);

			// Descending on a bool puts free-stock lines first, then lines sort by description.
			// Only lines whose IsSeasonal matches the chosen tab remain.
			var lines = filteredOrderLines
			            .OrderByDescending(ln => ln.IsFreeStock)
			            .ThenBy(ln => ln.Description)
			            .Where(ln => ln.IsSeasonal == isSeasonal)
			            .ToList();

            RunOnUiThread(() =>
				{
					// Expanded view
					listAdapter = new ExpandShoppingCartAdapter(this, lines);
					expListView.SetAdapter(listAdapter);
					listAdapter.NotifyDataSetChanged();
				});
		}

		/// <summary>
		/// Hands back the current snapshot, which is null after a successful delete until
		/// setupScreen stores the fresh one.
		/// </summary>
		public override Java.Lang.Object OnRetainCustomNonConfigurationInstance()
		{
			base.OnRetainCustomNonConfigurationInstance();
			return _savedInstance;
		}

		protected override void OnResume()
		{
			base.OnResume();
			var trader = Intent.GetStringExtra("TRADER");
			// Parsed again on every resume, so a new intent with another trader takes effect here.
			this.cartData = JsonConvert.DeserializeObject<KeyValuePair<int, string>>(trader);
			var company = cartData.Value;

			SetTitle(company);

			costText = FindViewById<TextView>(Resource.Id.costtxt);
			casesValue = FindViewById<TextView>(Resource.Id.cs1txt);
			freeValue = FindViewById<TextView>(Resource.Id.cs2txt);

			saveButton = FindViewById<Button>(Resource.Id.save);
			deleteButton = FindViewById<Button>(Resource.Id.delete);
			tradeShowButton = FindViewById<Button>(Resource.Id.tradeShowButton);
			christmasButton = FindViewById<Button>(Resource.Id.christmasButton);

			// OnResume runs on every return to the activity. Without removing the handlers first,
			// each resume would add another subscription and one tap would fire several times.
			tradeShowButton.Click -= TradeShowButton_Click;
			christmasButton.Click -= ChristmasButton_Click;

			tradeShowButton.Click += TradeShowButton_Click;
			christmasButton.Click += ChristmasButton_Click;

			saveButton.Click -= SaveButton_Click;
			deleteButton.Click -= DeleteButton_Click;

			saveButton.Click += SaveButton_Click;
			deleteButton.Click += DeleteButton_Click;

			// Not awaited, so OnResume returns while loading continues.
			var myAsyncTask = setupScreen();
		}

		/// <summary>
		/// Swaps the text and background colours of the two tabs to mark the seasonal one, then
		/// shows the seasonal lines.
		/// </summary>
		private void ChristmasButton_Click(object sender, System.EventArgs e)
		{
			tradeShowButton.SetBackgroundColor(Color.White);
			tradeShowButton.SetTextColor(Color.ParseColor("#1c1293"));

			christmasButton.SetTextColor(Color.White);
			christmasButton.SetBackgroundColor(Color.ParseColor("#1c1293"));

			ReloadData(true);
		}

		private void TradeShowButton_Click(object sender, System.EventArgs e)
		{
			tradeShowButton.SetBackgroundColor(Color.ParseColor("#1c1293"));
			tradeShowButton.SetTextColor(Color.White);

			christmasButton.SetBackgroundColor(Color.White);
			christmasButton.SetTextColor(Color.ParseColor("#1c1293"));

			ReloadData(false);
		}


		private void DeleteButton_Click(object sender, EventArgs e)
		{
			// A retailer's order is held with a supplier and the other way round, so the message
			// names the other side.
			var groupName = this.currentUser.isRetailer ? "supplier" : "retailer";
			var msgDelete = string.Format(Messages.AlertOrderDeleteMessage, groupName);
			var builder = new AlertDialog.Builder(this);
			
			builder.SetTitle("Warning")
				.SetMessage(msgDelete)
				.SetPositiveButton("Yes", (s, ev) =>
				{
					// Not awaited; deleteOrder reports the outcome in its own dialog.
					deleteOrder().ConfigureAwait(false);
				})
				.SetNegativeButton("No", (s, ev) => { builder.Dispose(); });

			var alert = builder.Create();
			alert.Show();
		}

		private void SaveButton_Click(object sender, EventArgs e)
		{
			// Disabling first stops a second tap from starting another save; saveOrder enables the
			// button again after its message closes.
			enableSavebutton(false);
			saveOrder().ConfigureAwait(false);
		}

		/// <summary>
		/// Sends the whole cart, not only the filtered lines. A false return and an exception both
		/// produce the warning text. A background task waits about one second, then hides the
		/// message and enables the button on the UI thread.
		/// </summary>
		private async System.Threading.Tasks.Task saveOrder()
		{

			var message = "Congratulations!, Order saved";
			try
			{
				if (!await service.SaveOrder(orderLines))
				{
					message = "Warning, unable to save Order";
				}
			}
			catch (System.Exception)
			{
				message = "Warning, unable to save Order";
			}
			ProgressDialog dialog = new ProgressDialog(this);
			dialog.SetMessage(message);
			dialog.SetCancelable(false);
			dialog.Show();
			System.Threading.Tasks.Task.Run(() =>
		 	{
				 System.Threading.Tasks.Task.Delay(1000).Wait();
				 RunOnUiThread(() =>
				 {
					 this.HideAndCancel(dialog);
					 enableSavebutton(true);
				 });
			});
		}

		/// <summary>
		/// On success the snapshot is cleared, so setupScreen fetches from the service instead of
		/// restoring the deleted lines.
		/// </summary>
		private async System.Threading.Tasks.Task deleteOrder()
		{
			var myParams = whoAmI();
			var result = await service.DeleteOrder(myParams.supplierId, myParams.retailerId);
			RunOnUiThread(() =>
			{
				var builder = new AlertDialog.Builder(this);
				var message = result ? "Order deleted" : "Unable to delete Order";
				builder.SetTitle("Success")
					.SetMessage(message)
					.SetPositiveButton("OK", (s, ev) => { builder.Dispose();});

				var alert = builder.Create();
				alert.Show();

			});
			if (result)
			{
				_savedInstance = null;
				await setupScreen();
			}
		}

		private void enableSavebutton(bool enable)
		{
			if (enable)
			{
				saveButton.SetBackgroundResource(Resource.Drawable.buttonSave);
				saveButton.Enabled = true;
			}
			else
			{
				// Alpha 127 of 255 gives a half-transparent red in place of the normal drawable.
				Color disabled = Color.Argb(127, 255, 102, 102);
                saveButton.SetBackgroundColor(disabled);
                saveButton.Enabled = false;
			}
		}

		private void setupSaveButton()
		{
			// Marshalled to the UI thread because UpdateOnScreenTotals also calls it from
			// setupScreen's background task.
			RunOnUiThread(() =>
			{
				if (this.orderLines == null || this.orderLines.Count == 0)
				{
					enableSavebutton(false);
				}
				// Whatever the null or empty check decided, the button ends up set by the order
				// status: enabled for any status other than Unqualified.
				var result = OrderSupport.getOrderStatus(this.orderLines);
				var pcsSelected = result != OfferStatus.Unqualified;
				this.enableSavebutton(pcsSelected);
			});
		}

		private struct orderParams
		{
			public int supplierId { get; set; }
			public int retailerId { get; set; }
		}
		/// <summary>
		/// For a retailer, the retailer side is its own id, or the impersonated retailer's id for a
		/// group owner, and the trader key is the supplier. Otherwise the user is the supplier.
		/// Example: a retailer with Id 7 opening a cart whose key is 42 gets supplierId 42 and
		/// retailerId 7.
		/// </summary>
		private orderParams whoAmI()
		{
			var myParams = new orderParams();

			if (currentUser.isRetailer)
			{
				if (this.currentUser.isGroupOwner)
				{
					var impersonatedUser = OrderSupport.getImpersonatedUser();
					myParams.retailerId = impersonatedUser.RetailerId;
				}
				else{
					myParams.retailerId = currentUser.Id;
				}
				myParams.supplierId = this.cartData.Key;
			}
			else
			{
				myParams.supplierId = currentUser.Id;
				myParams.retailerId = this.cartData.Key;
			}
			return myParams;
		}
		/// <summary>
		/// Set by OnActivityResult and consumed by the next setupScreen, which resets the flag
		/// whether or not loading succeeds.
		/// </summary>
		private bool manualQty = false;
		private OrderLine manualLine;
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// Request code 1 with OK carries an edited OrderLine as JSON. Android delivers this
			// before OnResume, so the setupScreen that follows applies it.
			if (requestCode == 1 && resultCode == Android.App.Result.Ok)
			{
				var model = data.GetStringExtra("QTY_RESULT");
				var result = JsonConvert.DeserializeObject<OrderLine>(model);
				this.manualLine = result;
				manualQty = true;

			}
		}

		public void itemChanged(OrderLine line, int increment)
		{
			if (line != null)
			{
                // The validation result goes to every line with the same OfferID, since one offer
                // can span several lines.
                var result = OrderSupport.AmmendOrder(this.orderLines, line, increment);
                var selectedLines = orderLines.Where(ol => ol.OfferID == line.OfferID).ToList();
                selectedLines.ForEach(ol => ol.Validation = result);

                UpdateOnScreenTotals();
                listAdapter.NotifyDataSetChanged();
			}
		}

		void UpdateOnScreenTotals()
		{
			setupSaveButton();
			RunOnUiThread(() =>
			{
				if (orderLines == null) { return; }
				// Cost skips free stock, while cases counts every quantity. Example: a paid line
				// of 3 at 2.50 and a free line of 1 give cost 7.50, cases 4 and free 1.
				var cost = orderLines.Sum(ln => ln.IsFreeStock ? 0.0m : ln.Quantity * ln.Price);

				costText.Text = $"{cost:0.00}";
				casesValue.Text = $"{orderLines.Sum(ln => ln.Quantity):0}";
				freeValue.Text = $"{orderLines.Sum(ln => ln.IsFreeStock ? ln.Quantity : 0):0}";
			});
		}

		/// <summary>
		/// Runs loading off the UI thread. The list always comes back on the trade-show tab
		/// (ReloadData(false)), and totals are refreshed afterwards. Errors are only written to the
		/// console.
		/// </summary>
		private async System.Threading.Tasks.Task setupScreen()
		{
			ProgressDialog dialog = new ProgressDialog(this);
			this.setActivityIndicator(true, dialog);

			await System.Threading.Tasks.Task.Run(async () =>
			{
				try
				{
					var myParams = whoAmI();

					if (this._savedInstance == null)
					{
						this.orderLines = await service.getOrderlineData(myParams.supplierId, myParams.retailerId);
						this._savedInstance = this.orderLines.ToJavaObject();
                    }
					else
					{
						this.orderLines = this._savedInstance.ToNetObject<List<OrderLine>>();
						if (this.manualQty && this.orderLines != null && this.manualLine != null)
						{
							// A manual quantity is matched on both OfferID and OfferProductId. If
							// no line matches, it is dropped.
							var selectedLine = this.orderLines.Where(ln => ln.OfferID == this.manualLine.OfferID && ln.OfferProductId == this.manualLine.OfferProductId).FirstOrDefault();
							if (selectedLine != null)
							{
								selectedLine.Quantity = this.manualLine.Quantity;
							}
						}
					}
					this.RunOnUiThread(() => this.ReloadData(false));
					this.UpdateOnScreenTotals();
				}
				catch (System.Exception ex)
				{
					System.Console.WriteLine(ex.Message);
				}
				finally
				{
					this.manualQty = false;
					this.setActivityIndicator(false, dialog);
				}
			});
		}

		private void ClickEvents()
		{
			// Listview on group expand listener
			expListView.GroupExpand += (sender, e) =>
				{
					// Collapsing the previous group keeps at most one group open at a time.
					if (e.GroupPosition != previousGroup)
						expListView.CollapseGroup(previousGroup);
					previousGroup = e.GroupPosition;

				};
		}

        public void SearchtextChanged(string text)
        {
            // The filter applies within the current tab; before the first load, ReloadData returns
            // at once.
            filterText = text;
			ReloadData(lastSelection);
        }

		void barcodeScanned(string barcode)
        {
            searchText.Text = barcode;
            SearchtextChanged(barcode);
        }

        protected override void scanBarcode()
		{
            // Not awaited; the scan flow runs and shows its dialogs on its own.
            var myAsyncTask = startScanning();
		}

        async System.Threading.Tasks.Task startScanning()
		{
			bool requestPermission = PermissionsHandler.NeedsPermissionRequest(this);
			// The camera opens only when permission is already held or the request is granted. A
			// refusal ends the flow without a message.
			if (requestPermission)
			{
                var permissionResult = await PermissionsHandler.RequestPermissionsAsync(this);
				if (permissionResult)
				{
					await invokeCamera();
				}
			}
			else
			{
                await invokeCamera();
            }
       }

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			// Passes the result to PermissionsHandler, which started the request in startScanning.
			PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		private async System.Threading.Tasks.Task invokeCamera()
		{
            scanner.UseCustomOverlay = false;
            // Only EAN-13 and EAN-8 codes are decoded.
            MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions
            {
                PossibleFormats = new System.Collections.Generic.List<BarcodeFormat>
                                        {
                                            BarcodeFormat.EAN_13,
                                            BarcodeFormat.EAN_8
                                        }
            };
            var result = await scanner.Scan(options);
			// With no result, nothing on screen changes.
			if (result != null)
			{
				RunOnUiThread(() =>
				{
                    var builder = new AlertDialog.Builder(this);
					var display = string.Format("Lookup {0}", result.Text);
                    builder.SetTitle("Barcode")
                            .SetMessage(display)
                            .SetNegativeButton("Scan again", (o, e) => 
                            {
                                // Restarts from startScanning, so the permission check runs again
                                // too.
                                var myasyncTask = startScanning(); 
                            })
							.SetPositiveButton("Yes", (o, e) =>
                            {
                                // Puts the code into the search box, filtering the cart by it.
                                barcodeScanned(result.Text);
                            });
					builder.Create().Show();
				});
			}
		}
    }
}
