/*
 * Lists the current user's stores in a vertical list, reloading them each time the screen resumes.
 * OnCreate sets up the RecyclerView with a linear layout, and OnResume starts setupScreen, which
 * fetches the store summaries for currentUser.Id and attaches a new MyStoreAdapter on the UI
 * thread. The adapter sorts the stores by retailer name and fills each row with name, cases
 * ordered, cases free and price. It highlights the row whose RetailerId matches the impersonated
 * user held by OrderSupport. Tapping a row asks for confirmation and, on Ok, makes that store the
 * impersonated user and redraws the list so the highlight moves.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using expo.Droid.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace expo.Droid.Activities
{
    [Activity(Label = "My Stores", Theme = "@style/Theme.customHeader")]
    public class MyStoresActivity : BaseActivity
    {
        /// <summary>
        /// Drawer that the burger handler opens from the end edge and the navigation handler closes
        /// after any selection.
        /// </summary>
        DrawerLayout drawerLayout;

        private MyStoreAdapter mAdapter;
        private RecyclerView.LayoutManager mLayoutManager;
        private RecyclerView mRecyclerView;

        /// <summary>
        /// Only the view and layout manager are set up here; the data is loaded in OnResume, so the
        /// list is fetched again whenever the user comes back to this screen.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.my_store_layout);

            mRecyclerView = FindViewById<RecyclerView>(Resource.Id.my_store_recycler);
            mLayoutManager = new LinearLayoutManager(this);
            mRecyclerView.SetLayoutManager(mLayoutManager);
        }

        protected override void OnResume()
        {
            base.OnResume();

            SetTitle("My Stores");
            // The task is not awaited, so OnResume returns while the fetch and the progress dialog
            // are still running.
            setupScreen().ConfigureAwait(false);
        }

        /// <summary>
        /// Result of the most recent fetch; null until the first fetch completes, and null again if
        /// the service returns null.
        /// </summary>
        public List<MyStore> stores { get; set; }

        async Task setupScreen()
        {
            ProgressDialog dialog = new ProgressDialog(this);
            // Shows the progress indicator before the service call and hides it after the
            // adapter is set, or when the call fails or finds no stores.
            this.setActivityIndicator(true, dialog);

            try
            {
                stores = await service.getMyStoresSummary(currentUser.Id);

                // A null result attaches no adapter, so any adapter from an earlier resume stays
                // in place.
                if(stores != null)
                {
                    // RecyclerView must be changed on the UI thread, so the new adapter is posted
                    // there rather than set from the await continuation.
                    RunOnUiThread(() =>
                    {
                        mAdapter = new MyStoreAdapter(this, stores);
                        mRecyclerView.SetAdapter(mAdapter);

                        mAdapter.NotifyDataSetChanged();
                    });
                }
            }
            finally
            {
                // Runs on success, on a null result and when the service throws, so the progress
                // dialog is always dismissed; an exception still ends the unawaited task.
                this.setActivityIndicator(false, dialog);
            }
        }

        /// <summary>
        /// The Home (up) item closes this activity and returns to the previous one; every other
        /// item goes to the base handling.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;

            if (id == Android.Resource.Id.Home)
            {
                this.Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        void BurgerIcon_Click(object sender, EventArgs e)
        {
            drawerLayout.OpenDrawer(Android.Support.V4.View.GravityCompat.End);
        }

        /// <summary>
        /// Each branch starts the chosen activity and attaches its intent to the menu item;
        /// nav_settings does nothing, but the drawer still closes. Choosing My Stores starts a new
        /// instance of this same activity.
        /// </summary>
        void NavigationView_NavigationItemSelected(object sender, Android.Support.Design.Widget.NavigationView.NavigationItemSelectedEventArgs e)
        {
            switch (e.MenuItem.ItemId)
            {
                case Resource.Id.nav_dashboard:
                    Intent dashboardIntent = new Intent(this, typeof(DashboardActivity));
                    StartActivity(dashboardIntent);
                    e.MenuItem.SetIntent(dashboardIntent);
                    break;
                case Resource.Id.nav_by_name:
                    Intent suppliersIntent = new Intent(this, typeof(SuppliersAZActivity));
                    StartActivity(suppliersIntent);
                    e.MenuItem.SetIntent(suppliersIntent);
                    break;
                case Resource.Id.nav_by_zone:
                    Intent supplierByZoneIntent = new Intent(this, typeof(SupplierByZoneActivity));
                    StartActivity(supplierByZoneIntent);
                    e.MenuItem.SetIntent(supplierByZoneIntent);
                    break;
                case Resource.Id.nav_settings:

                    break;
                case Resource.Id.nav_help:
                    Intent helpIntent = new Intent(this, typeof(HelpActivity));
                    StartActivity(helpIntent);
                    e.MenuItem.SetIntent(helpIntent);
                    break;
                case Resource.Id.nav_my_stores:
                    Intent myStoresIntent = new Intent(this, typeof(MyStoresActivity));
                    StartActivity(myStoresIntent);
                    e.MenuItem.SetIntent(myStoresIntent);
                    break;
            }

            drawerLayout.CloseDrawers();
        }

        public class MyStoreViewHolder : RecyclerView.ViewHolder
        {
            public TextView storeName { get; set; }
            public TextView quantity { get; set; }
            public TextView CasesFree { get; set; }
            public TextView EuroPrice { get; set; }
 
            public MyStoreViewHolder(View itemView, Action<int> listener) : base(itemView)
            {
                storeName = itemView.FindViewById<TextView>(Resource.Id.txt_my_store_name);
                quantity = itemView.FindViewById<TextView>(Resource.Id.txt_my_store_cases_ordered);
                CasesFree = itemView.FindViewById<TextView>(Resource.Id.txt_my_store_cases_free);
                EuroPrice = itemView.FindViewById<TextView>(Resource.Id.txt_my_store_euro_price);
                // AdapterPosition is read when the click happens, so the position reported matches
                // the row's current binding, not the one at creation.
                itemView.Click += (sender, e) => listener(this.AdapterPosition);
            }
        }

        public class MyStoreAdapter : RecyclerView.Adapter
        {
            public List<MyStore> stores;

            public event EventHandler<int> ItemClick;

            public Activity _context { get; set; }

            MyStore impersonateUser;

            public MyStoreAdapter(Activity context, List<MyStore> data)
            {
                this._context = context;
                // The adapter keeps its own sorted copy, so positions index this list and not the
                // caller's; for example, stores named Beta and Alpha appear as Alpha at 0 and Beta
                // at 1.
                this.stores = data.OrderBy(S => S.RetailerName).ToList<MyStore>();
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.my_store_detail_layout, parent, false);
                MyStoreViewHolder vh = new MyStoreViewHolder(itemView, OnClick);
                return vh;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                
                var item = holder as MyStoreViewHolder;

                item.storeName.Text = stores[position].RetailerName;
                item.CasesFree.Text = stores[position].QuantityFree.ToString();
                item.EuroPrice.Text = stores[position].TotalPrice.ToString();
                item.quantity.Text = stores[position].Quantity.ToString();

                var store = stores[position];

                // The impersonated user is read again on every bind, so calling
                // NotifyDataSetChanged after a change repaints the highlight on every visible row.
                impersonateUser = OrderSupport.getImpersonatedUser();

                if (impersonateUser != null && impersonateUser.RetailerId == store.RetailerId)
                {
                    holder.ItemView.SetBackgroundColor(Helpers.ApplicationExtensions.qualifiedColor());
                }
                else
                {
                    holder.ItemView.SetBackgroundColor(Android.Graphics.Color.White);
                }
            }

            public override int ItemCount
            {
                get { return stores.Count(); }
            }

            void OnClick(int position)
            {
                // The confirmation text puts the store's CBCode and retailer name on separate
                // lines inside the Messages.impersonateShopConfirmation format.
                string message = String.Format(Messages.impersonateShopConfirmation, stores[position].CBCode + "\n" + stores[position].RetailerName);

                var alert = new Android.Support.V7.App.AlertDialog.Builder(this._context);

                alert.SetTitle("Attention")
                    .SetMessage(message)
                    .SetPositiveButton("Ok", (senderAlert, args) =>
                    {
                        OrderSupport.setImporsonatedUser(stores[position]);
                        OrderSupport.getImpersonatedUser();
                        // Rebinding all rows moves the highlight to the newly chosen store and
                        // clears it from the previous one.
                        this.NotifyDataSetChanged();
                    })
                    .SetNegativeButton("No", (senderAlert, args) => alert.Dispose());
                Dialog dialog = alert.Create();
                dialog.Show();
            }
        }
    }
}
