/*
 * Provides the shared base for the app's screens. On creation it sets a default font and pulls the
 * online service, the storage service and the signed-in user from the service container. On every
 * resume it wires whatever toolbar, barcode button, drawer, burger button, badge and navigation
 * menu the current layout contains, skipping any view the layout lacks. Drawer menu visibility
 * depends on the user's retailer and group-owner flags and on whether a store is impersonated, and
 * the offline-order entry is refreshed on a background task each time the drawer opens. Navigation
 * picks start the matching activity, and subclasses opt into scanning by overriding
 * EnableBarcodeScanning and scanBarcode.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Calligraphy;
using expo.Droid.Adapters;
using expo.Droid.Helpers;
using expo.Models;
using expo.Services;
using Unity;
using Console = System.Console;
using Android.Support.V7.Widget;
using ZXing.Mobile;

using System.Threading.Tasks;

namespace expo.Droid.Activities
{
    [Activity(Label = "BaseActivity")]
    public class BaseActivity : AppCompatActivity
    {
        /// <summary>
        /// Set in OnCreate only when the container has a registration for it; otherwise it stays
        /// null.
        /// </summary>
        protected IOnlineService service { get; private set; }

        /// <summary>
        /// Read by updateUnreadCount from a background task to count unsent orders; null when no
        /// storage service is registered.
        /// </summary>
        protected IStorageService storage { get; private set; }

        /// <summary>
        /// Captured once in OnCreate from the online service, and menu visibility reads this
        /// captured reference rather than asking the service again.
        /// </summary>
        protected User currentUser { get; private set; }

        private Android.Support.V7.Widget.Toolbar toolbar;
        /// <summary>
        /// Looked up again on every resume; null when the current layout has no badge view.
        /// </summary>
        private TextView badge;

        /// <summary>
        /// Stays null on the Help screen and on layouts without a drawer; the burger button opens
        /// it and every navigation pick closes it.
        /// </summary>
        private DrawerLayout drawerLayout { get; set; }

        /// <summary>
        /// Subclasses return true to show the barcode button; the value is read on each OnResume,
        /// so it may change between resumes.
        /// </summary>
        protected virtual bool EnableBarcodeScanning()
        {
            return false;
        }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //Custom Font
            CalligraphyConfig.InitDefault(new CalligraphyConfig.Builder()
                                          .SetDefaultFontPath("Fonts/OpenSans-Regular.ttf")
                                          .SetFontAttrId(Resource.Attribute.fontPath)
                                          .Build());

            // Registration is checked first, so an activity started without the service keeps
            // service and currentUser null.
            if (ServiceContainer.Current.IsRegistered<IOnlineService>())
            {
                service = ServiceContainer.Current.Resolve<IOnlineService>();
                currentUser = service.CurrentUser;
            }

            if (ServiceContainer.Current.IsRegistered<IStorageService>())
            {
                storage = ServiceContainer.Current.Resolve<IStorageService>();
            }
        }

        /// <summary>
        /// Shows or hides drawer entries for the current user. For example, a retailer who is not a
        /// group owner gets A–Z and Zone shown and My Stores hidden, and a non-retailer gets all
        /// three hidden. Order entries are changed only in the group-owner branch, so other users
        /// keep the visibility the menu resource gives them.
        /// </summary>
        private void setupMenuVisibility(IMenu menu)
        {
            // A group-owning retailer with no impersonated store sees only My Stores, with the
            // supplier and order items hidden. Once a store is impersonated, they show again.
            if (currentUser.isRetailer && currentUser.isGroupOwner)
            {
                MyStore impersonatedUser = OrderSupport.getImpersonatedUser();
                if (impersonatedUser == null)
                {
                    menu.FindItem(Resource.Id.nav_az).SetVisible(false);
                    menu.FindItem(Resource.Id.nav_zone).SetVisible(false);
                    // Both flags are true in this branch, so My Stores is always shown here.
                    menu.FindItem(Resource.Id.nav_mystores).SetVisible(currentUser.isRetailer && currentUser.isGroupOwner);

                    menu.FindItem(Resource.Id.nav_sentorders).SetVisible(false);
                    menu.FindItem(Resource.Id.nav_deliveredorders).SetVisible(false);
                    menu.FindItem(Resource.Id.nav_unsentorders).SetVisible(false);

                    return;
                }
                // My Stores is not touched on this path, so it keeps the visibility it already
                // had.
                menu.FindItem(Resource.Id.nav_az).SetVisible(true);
                menu.FindItem(Resource.Id.nav_zone).SetVisible(true);
                menu.FindItem(Resource.Id.nav_sentorders).SetVisible(true);
                menu.FindItem(Resource.Id.nav_deliveredorders).SetVisible(true);
                menu.FindItem(Resource.Id.nav_unsentorders).SetVisible(true);
            }
            else
            {
                menu.FindItem(Resource.Id.nav_az).SetVisible(currentUser.isRetailer);
                menu.FindItem(Resource.Id.nav_zone).SetVisible(currentUser.isRetailer);
                menu.FindItem(Resource.Id.nav_mystores).SetVisible(currentUser.isRetailer && currentUser.isGroupOwner);
            }

        }

        /// <summary>
        /// Runs on every resume, not once, so all wiring is repeated each time the screen returns.
        /// Each handler is removed before it is added, so repeated resumes never stack duplicate
        /// subscriptions.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            //Command Bar
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.my_toolbar);

            if (toolbar != null)
            {
                int sidePadding = 0;
                // Sets the left and right padding to zero while keeping the toolbar's existing top
                // and bottom padding.
                toolbar.SetPadding(sidePadding, toolbar.PaddingTop, sidePadding, toolbar.PaddingBottom);

                SetSupportActionBar(toolbar);
                // The up arrow enabled here is handled by OnOptionsItemSelected, which finishes
                // the activity.
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }

            //Icon for burger menu
            ImageButton hamburgerButton = FindViewById<ImageButton>(Resource.Id.nav_burgerIcon);

            badge = FindViewById<TextView>(Resource.Id.nav_badge);

            //Icon for barcode scanning
            ImageButton buttonScankBarcode = FindViewById<ImageButton>(Resource.Id.nav_barcodeIcon);
            if (buttonScankBarcode != null)
            {
                buttonScankBarcode.Click -= barcodeScan_Click;
                buttonScankBarcode.Click += barcodeScan_Click;
                // Gone rather than Invisible, so a hidden button takes no space in the toolbar.
                buttonScankBarcode.Visibility = EnableBarcodeScanning() ? ViewStates.Visible : ViewStates.Gone;
            }

            //Excluse Help page is the back arrow icon
            if (this.GetType() != typeof(HelpActivity))
            {

                drawerLayout = FindViewById<Android.Support.V4.Widget.DrawerLayout>(Resource.Id.drawer_layout);
                if (drawerLayout != null)
                {
                    drawerLayout.DrawerOpened -= DrawerLayout_DrawerOpened;
                    drawerLayout.DrawerOpened += DrawerLayout_DrawerOpened;
                }

                if (hamburgerButton != null)
                {
                    hamburgerButton.Click -= BurgerIcon_Click;
                    hamburgerButton.Click += BurgerIcon_Click;
                }

                NavigationView nav = FindViewById<Android.Support.Design.Widget.NavigationView>(Resource.Id.nav_view);
                if (nav != null)
                {

                    IMenu menu = nav.Menu;
                    // Recomputed on each resume, so the menu follows a store being impersonated or
                    // released while the user was on another screen.
                    setupMenuVisibility(menu);

                    nav.NavigationItemSelected -= NavigationView_NavigationItemSelected;
                    nav.NavigationItemSelected += NavigationView_NavigationItemSelected;

                    Color color = Color.Rgb(60, 74, 86);
                    nav.SetBackgroundColor(color);
                }

                if (badge != null)
                {
                    badge.SetOrderCountUpdater();
                }
            }
            //Only show logo and title for Help page
            else
            {
                // Both views must be found before either is hidden; if only one of them exists,
                // neither is hidden.
                if (hamburgerButton != null && badge != null)
                {
                    hamburgerButton.Visibility = ViewStates.Gone;
                    badge.Visibility = ViewStates.Gone;
                }
            }
        }

        //The number of orders that hasnt sent will be updated after pressing burger menu icon
        private Task updateUnreadCount()
        {
            // Counting runs on a thread-pool task so storage is not read on the UI thread. The
            // menu change is posted back with RunOnUiThread because views may only be touched on
            // that thread.
            return Task.Run(() =>
            {
                int count = storage.GetUnsentOrdersCount();
                this.RunOnUiThread(() =>
                {
                    NavigationView nav = FindViewById<Android.Support.Design.Widget.NavigationView>(Resource.Id.nav_view);
                    if (nav != null)
                    {
                        try
                        {
                            // Example: with 3 unsent orders the item gets the alert icon and the
                            // title "Offline order count: 3"; with 0, resource id 0 clears the
                            // icon and the title returns to "Offline orders".
                            if (count > 0)
                            {
                                String msg = "Offline order count: " + count;
                                Android.Support.Design.Internal.NavigationMenu navigationMenu = (Android.Support.Design.Internal.NavigationMenu)nav.Menu;
                                IMenuItem unsendingOrdersMenu = navigationMenu.FindItem(Resource.Id.nav_unsendingorders);
                                unsendingOrdersMenu.SetIcon(Resource.Drawable.alerticon);
                                unsendingOrdersMenu.SetTitle(msg);
                            }
                            else
                            {
                                IMenuItem unsendingOrdersMenu = nav.Menu.FindItem(Resource.Id.nav_unsendingorders);
                                unsendingOrdersMenu.SetIcon(0);
                                unsendingOrdersMenu.SetTitle("Offline orders");
                            }
                        }
                        catch { }
                    }
                });
            });
        }

        private void DrawerLayout_DrawerOpened(object sender, DrawerLayout.DrawerOpenedEventArgs e)
        {
            // The task is not awaited, and ConfigureAwait does not wait either, so the handler
            // returns at once and the title changes when the background work finishes.
            updateUnreadCount().ConfigureAwait(false);
        }

        /// <summary>
        /// Reverses the up arrow that OnResume enables. Because OnResume runs after OnCreate and
        /// enables it again, a call made before the first resume is overridden.
        /// </summary>
        protected void HideNavigationUp()
        {
            SupportActionBar.SetDisplayHomeAsUpEnabled(false);
        }

        //To set the title in command bar
        protected void SetTitle(String text)
        {
            // Writes to the layout's own toolbar_title view rather than to the action bar title,
            // and forces the text to white.
            TextView titlebar = base.FindViewById<TextView>(Resource.Id.toolbar_title);
            titlebar.Text = text;
            titlebar.SetTextColor(Color.White);
        }

        public override void SetContentView(View view)
        {
            // Adds no behaviour beyond the base implementation.
            base.SetContentView(view);

        }

        // Back arrow event handler in the command bar
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Android.Resource.Id.Home is the id the up arrow reports; finishing returns to
                // the activity below on the back stack.
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                default:
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        //Burger Menu pop out navigation
        //Menu item event handler
        //To known which menu item has been selected
        private void NavigationView_NavigationItemSelected(object sender, Android.Support.Design.Widget.NavigationView.NavigationItemSelectedEventArgs e)
        {
            // Each destination starts as a new activity without finishing this one, so the current
            // screen stays on the back stack.
            switch (e.MenuItem.ItemId)
            {
                case Resource.Id.nav_dashboard:

                    Intent intDashboard = new Intent(this, typeof(DashboardActivity));
                    this.StartActivity(intDashboard);
                    // To make sure that only selected menu item get re-selected
                    e.MenuItem.SetIntent(intDashboard);
                    break;

                case Resource.Id.nav_az:
                    Intent intentAZ = new Intent(this, typeof(SuppliersAZActivity));
                    this.StartActivity(intentAZ);
                    e.MenuItem.SetIntent(intentAZ);
                    break;

                case Resource.Id.nav_zone:
                    Intent intentZone = new Intent(this, typeof(SupplierByZoneActivity));
                    this.StartActivity(intentZone);
                    e.MenuItem.SetIntent(intentZone);
                    break;

                case Resource.Id.nav_help:
                    Intent intHelp = new Intent(this, typeof(HelpActivity));
                    this.StartActivity(intHelp);
                    e.MenuItem.SetIntent(intHelp);
                    break;

                case Resource.Id.nav_mystores:
                    Intent intentMyStore = new Intent(this, typeof(MyStoresActivity));
                    this.StartActivity(intentMyStore);
                    e.MenuItem.SetIntent(intentMyStore);
                    break;

                case Resource.Id.nav_unsentorders:
                    Intent intentUnsentOrders = new Intent(this, typeof(MyOrdersActivity));
                    // The tab is passed as a string under nameTab: "0" for unsent, "1" for sent
                    // and "2" for delivered.
                    intentUnsentOrders.PutExtra(MyOrdersActivity.nameTab, "0");
                    this.StartActivity(intentUnsentOrders);
                    e.MenuItem.SetIntent(intentUnsentOrders);
                    break;

                case Resource.Id.nav_deliveredorders:
                    Intent intentDeliveredOrders = new Intent(this, typeof(MyOrdersActivity));
                    intentDeliveredOrders.PutExtra(MyOrdersActivity.nameTab, "2");
                    this.StartActivity(intentDeliveredOrders);
                    e.MenuItem.SetIntent(intentDeliveredOrders);
                    break;

                case Resource.Id.nav_sentorders:
                    Intent intentSentOrders = new Intent(this, typeof(MyOrdersActivity));
                    intentSentOrders.PutExtra(MyOrdersActivity.nameTab, "1");
                    this.StartActivity(intentSentOrders);
                    e.MenuItem.SetIntent(intentSentOrders);
                    break;

                case Resource.Id.nav_logout:
                    // The dialog is shown without blocking, so the break and the drawer close
                    // below run before the user answers.
                    RunOnUiThread(() =>
                    {
                        var alert = new Android.Support.V7.App.AlertDialog.Builder(this);
                        alert.SetTitle("Logout")
                            .SetMessage("This will end your session. Proceed ? ")
                            .SetPositiveButton("Yes", (o, a) =>
                            {
                                Intent intentLogout = new Intent(this, typeof(LoginActivity));
                                // The static DashboardActivity.current reference is cleared before
                                // the login screen starts, and this activity then finishes.
                                DashboardActivity.current = null;
                                this.StartActivity(intentLogout);
                                e.MenuItem.SetIntent(intentLogout);
                                alert.Dispose();
                                Finish();
                            })
                            .SetNegativeButton("No", (o, args) =>
                            {
                                alert.Dispose();
                            })
                            ;
                        alert.Create().Show();
                    });
                    break;
            }

            // Runs after every pick, including logout and any id not matched above.
            drawerLayout.CloseDrawers();
        }



        private void BurgerIcon_Click(object sender, EventArgs e)
        {
            //display menu when icon is pressed
            drawerLayout.OpenDrawer((int)GravityFlags.End);
        }

        private void barcodeScan_Click(object sender, EventArgs e)
        {
            scanBarcode ();

        }

        /// <summary>
        /// Empty by default; a subclass that returns true from EnableBarcodeScanning overrides this
        /// to do the actual scan.
        /// </summary>
        protected virtual void scanBarcode()
        {
        }
    }

}
