/*
 * Shows the retailer's order summary as a supplier list sorted by name, with a search box that
 * filters it and four letter buttons that jump within it. Each resume fetches the summary on a
 * background task, builds a new adapter on the UI thread, reapplies any search text and scrolls
 * back to the last tapped row. The adapter keeps two lists: suppliers is what is shown, and
 * fullList is taken from it on the first filter run, so later searches run over the unfiltered
 * data. Tapping a row records its position and opens the shopping cart for that supplier.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using expo.Droid.Helpers;
using expo.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace expo.Droid.Activities
{
    [Activity(Label = "SuppliersAZActivity", Theme = "@style/Theme.customHeader", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.KeyboardHidden, WindowSoftInputMode = Android.Views.SoftInput.StateHidden)]
    public class SuppliersAZActivity : BaseActivity
    {
        RecyclerView mRecyclerView;
        RecyclerView.LayoutManager mLayoutManager;
        SuppliersAdapter mAdapter;
        /// <summary>
        /// Position of the last tapped row, -1 until a row is tapped; the adapter's OnClick sets it
        /// and SetupScreen scrolls back to it after a reload.
        /// </summary>
        int lastPoistion = -1;
        /// <summary>
        /// Latest summary from the service, replaced on each resume.
        /// </summary>
        OrderSummary OrginalData;

        /// <summary>
        /// Clicking these scrolls to the first supplier whose name starts with A, G, M or S, in
        /// that order.
        /// </summary>
        TextView af, gl, mr, sz;
        EditText inputSearch;
        Button clearSearch;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.RetailerShopSuppliers);

            mRecyclerView = FindViewById<RecyclerView>(Resource.Id.supplierAZRecycler);
            mLayoutManager = new LinearLayoutManager(this);
            mRecyclerView.SetLayoutManager(mLayoutManager);

            inputSearch = (EditText)FindViewById(Resource.Id.inputSearch);
            clearSearch = FindViewById<Button>(Resource.Id.clearSearch);
            //Setup Search EditText            
            inputSearch.TextChanged += InputSearch_TextChanged;
            // Clearing runs the filter with an empty string, which every name contains, so the
            // whole list is shown again.
            clearSearch.Click += delegate
            {
                inputSearch.Text = string.Empty;
                mAdapter.Filter.InvokeFilter(inputSearch.Text);
            };

            af = (TextView)FindViewById(Resource.Id.af);
            gl = (TextView)FindViewById(Resource.Id.gl);
            mr = (TextView)FindViewById(Resource.Id.mr);
            sz = (TextView)FindViewById(Resource.Id.sz);

            af.Click += Af_Click;
            gl.Click += Gl_Click;
            mr.Click += Mr_Click;
            sz.Click += Sz_Click;
        }


        protected override void OnResume()
        {
            base.OnResume();
            // With search text present, the reloaded list is refiltered, so the user's filtered
            // view is kept on return from the cart.
            if (inputSearch.Text != string.Empty)
            {
                clearSearch.Visibility = ViewStates.Visible;
            }
            // The summary is fetched again so totals and quantities changed in the cart are shown.
            SetupScreen().ConfigureAwait(false);

            SetTitle("Suppliers A-Z");
 

        }
        private void Sz_Click(object sender, EventArgs e)
        {
            buttonSZClicked();
        }

        private void Mr_Click(object sender, EventArgs e)
        {
            buttonMRClicked();
        }

        private void Gl_Click(object sender, EventArgs e)
        {
            buttonGLClicked();
        }

        private void Af_Click(object sender, EventArgs e)
        {
            buttonAFClicked();
        }            

        private void InputSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box hides the clear button and returns before filtering, so only a
            // non-empty search reaches the adapter's filter.
            if (inputSearch.Text == string.Empty)
            {
                clearSearch.Visibility = ViewStates.Invisible;
                return;
            }
            else
            {
                clearSearch.Visibility = ViewStates.Visible;
            }

            mAdapter.Filter.InvokeFilter(inputSearch.Text);
        }

        private void buttonAFClicked()
        {
            scrollToCell("A");
        }

        private void buttonGLClicked()
        {
            scrollToCell("G");
        }

        private void buttonMRClicked()
        {
            scrollToCell("M");
        }

        private void buttonSZClicked()
        {
            scrollToCell("S");
        }

        /// <summary>
        /// Finds the first supplier in the list as shown whose name starts with the letter, using a
        /// case-sensitive invariant-culture comparison. It then scrolls that row to 5 pixels below
        /// the top, and does nothing when no name matches. For example, with Apple, Brown and Green
        /// shown, "G" scrolls to index 2.
        /// </summary>
        private void scrollToCell(string letter)
        {

            var selectedItem = mAdapter.suppliers.Where(s => s.SupplierName.StartsWith(letter, StringComparison.InvariantCulture)).FirstOrDefault();

            if (selectedItem == null)
                return;

            var cellIndex = mAdapter.suppliers.IndexOf(selectedItem);
            ((LinearLayoutManager)mLayoutManager).ScrollToPositionWithOffset(cellIndex, 5);

        }

        /// <summary>
        /// Shows a progress dialog and loads the summary off the UI thread. Back on the UI thread
        /// it swaps in a new adapter, refilters by any search text, refreshes the options menu and
        /// restores the last tapped row. The finally block hides the dialog whether or not the
        /// fetch throws; the error itself is not handled here.
        /// </summary>
        async Task SetupScreen()
        {
            var dialog = new ProgressDialog(this);
            this.setActivityIndicator(true, dialog);

            await Task.Run(async () =>
            {
                try
                {
                    this.OrginalData = await service.getRetailerOrderSummary(currentUser.Id);
                    RunOnUiThread(() =>
                    {
                        // A new adapter per load starts with fullList null, so the next filter run
                        // takes the freshly loaded, unfiltered list as its base.
                        mAdapter = new SuppliersAdapter(this, OrginalData);
                        mRecyclerView.SetAdapter(mAdapter);
                        if (inputSearch.Text != string.Empty)
                            mAdapter.Filter.InvokeFilter(inputSearch.Text);
                        this.InvalidateOptionsMenu();

                    // Returns the user to the row they last opened, as recorded by the adapter's
                    // OnClick.
                    if (lastPoistion != -1)
                        {
                            ((LinearLayoutManager)mLayoutManager).ScrollToPositionWithOffset(lastPoistion, 5);
                        }
                    });
                }
                finally
                {
                    RunOnUiThread(() =>
                    {
                        this.setActivityIndicator(false, dialog);
                    });
                }
            });
        }

        /// <summary>
        /// Holds one cell's views; a click on the cell reports the holder's current adapter
        /// position to the listener, which is the adapter's OnClick.
        /// </summary>
        public class SupplierViewHolder : RecyclerView.ViewHolder
        {
            public TextView SupplierName { get; set; }
            public TextView quantity { get; set; }
            public TextView CasesFree { get; set; }
            public TextView EuroPrice { get; set; }
            public ImageView supplierColor { get; set; }

            public SupplierViewHolder(View itemView, Action<int> listener) : base(itemView)
            {
                SupplierName = itemView.FindViewById<TextView>(Resource.Id.supplierText);
                quantity = itemView.FindViewById<TextView>(Resource.Id.quantityText);
                CasesFree = itemView.FindViewById<TextView>(Resource.Id.casesFreeText);
                EuroPrice = itemView.FindViewById<TextView>(Resource.Id.euroPriceText);
                supplierColor = itemView.FindViewById<ImageView>(Resource.Id.supplierColor);

                itemView.Click += (sender, e) => listener(base.AdapterPosition);
            }
        }

        public class SuppliersAdapter : RecyclerView.Adapter, IFilterable
        {
            /// <summary>
            /// Unfiltered list, null until the first filter run copies the suppliers reference into
            /// it.
            /// </summary>
            public List<RetailerOrder> fullList;
            /// <summary>
            /// List currently shown and counted by ItemCount; PublishResults replaces it with the
            /// filter results.
            /// </summary>
            public List<RetailerOrder> suppliers;
            public List<SupplierZone> zones;

            public Filter Filter { get; private set; }

            public SuppliersAZActivity _context { get; set; }

            /// <summary>
            /// A null summary returns early and leaves the lists, Filter and _context unset.
            /// Otherwise orders are sorted by SupplierName with the default string comparer, and
            /// zones are copied for the colour lookup.
            /// </summary>
            public SuppliersAdapter(SuppliersAZActivity context, OrderSummary summary)
            {
                if (summary == null)
                    return;

                _context = context;
                suppliers = summary.Orders.OrderBy(S => S.SupplierName).ToList();
                zones = summary.Zones.ToList();
                Filter = new SuppliersFilter(this);
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {

                View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.Supplier_cell, parent, false);
                var vh = new SupplierViewHolder(itemView, OnClick);
                return vh;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                SupplierViewHolder vh = holder as SupplierViewHolder;
                vh.SupplierName.Text = suppliers[position].SupplierName;
                vh.CasesFree.Text = suppliers[position].QuantityFree.ToString();
                vh.EuroPrice.Text = suppliers[position].TotalPrice.ToString();
                vh.quantity.Text = suppliers[position].Quantity.ToString();

                // Rows with any quantity ordered get the qualified colour and all others white;
                // the colour is set on every bind because recycled views keep the last one.
                if (suppliers[position].Quantity > 0)
                {
                    holder.ItemView.SetBackgroundColor(ApplicationExtensions.qualifiedColor());
                }
                else
                {
                    holder.ItemView.SetBackgroundColor(global::Android.Graphics.Color.White);
                }

                var zoneId = suppliers[position].ZoneId;

                // The zone with the order's ZoneId gives the marker colour; First throws if no
                // zone matches, and ParseColor needs a colour string such as #RRGGBB.
                string hexColor = zones.Where(z => z.Id == zoneId).First().Color;
                var color = Android.Graphics.Color.ParseColor(hexColor);

                vh.supplierColor.SetBackgroundColor(color);
            }

            public override int ItemCount
            {
                get { return suppliers.Count; }
            }

            /// <summary>
            /// Records the tapped position for the scroll on return. It then opens
            /// ShoppingCartActivity with the supplier's id and name, serialized as a KeyValuePair
            /// under TRADER.
            /// </summary>
            void OnClick(int position)
            {
                _context.lastPoistion = position;

                var selectedSupplier = suppliers[position];
                var trader = new System.Collections.Generic.KeyValuePair<int, string>(selectedSupplier.SupplierID, selectedSupplier.SupplierName);

                Intent intent = new Intent(Android.App.Application.Context, typeof(ShoppingCartActivity));
                intent.PutExtra("TRADER", JsonConvert.SerializeObject(trader));
                _context.StartActivity(intent);
            }

            /// <summary>
            /// Filters by case-insensitive substring match on SupplierName over fullList. Android
            /// runs PerformFiltering off the UI thread and PublishResults on it, so results cross
            /// between them as Java objects made with ToJavaObject and read back with ToNetObject.
            /// </summary>
            private class SuppliersFilter : Filter
            {
                private SuppliersAdapter _adapter;

                public SuppliersFilter(SuppliersAdapter adapter)
                {
                    _adapter = adapter;
                }
                protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
                {
                    FilterResults returnObj = new FilterResults();
                    List<RetailerOrder> filteredList = new List<RetailerOrder>();

                    // On the first run the shown list becomes the base list; for a freshly built
                    // adapter that list is still unfiltered.
                    if (_adapter.fullList == null)
                        _adapter.fullList = _adapter.suppliers;

                    // A null constraint returns results with no values or count set.
                    if (constraint == null)
                        return returnObj;

                    if (_adapter.fullList != null && _adapter.fullList.Any())
                    {
                        // Both sides are lowercased, so "ro" matches "Brown" and "ROSE" alike.
                        filteredList.AddRange(_adapter.fullList.Where(supplier => supplier.SupplierName.ToLower().Contains(constraint.ToString().ToLower())));
                    }

                    returnObj.Values = Java.Lang.Object.FromArray(filteredList.Select(r => r.ToJavaObject()).ToArray());
                    returnObj.Count = filteredList.Count;


                    constraint.Dispose();

                    return returnObj;
                }

                protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
                {
                    // Only the shown list is replaced; fullList keeps the full data for the next
                    // search.
                    using (var values = results.Values)
                        _adapter.suppliers = values.ToArray<Java.Lang.Object>()
                            .Select(r => r.ToNetObject<RetailerOrder>()).ToList();

                    _adapter.NotifyDataSetChanged();
                    //Dispose of the Java side bits
                    constraint.Dispose();
                    results.Dispose();
                }
            }
        }

        /// <summary>
        /// Collapsing the menu item runs an empty filter so the full list returns; both callbacks
        /// return true so the expand or collapse goes ahead.
        /// </summary>
        class SearchViewExpandListener : Java.Lang.Object, MenuItemCompat.IOnActionExpandListener
        {
            private readonly IFilterable _adapter;

            public SearchViewExpandListener(IFilterable adapter)
            {
                _adapter = adapter;
            }

            public bool OnMenuItemActionCollapse(IMenuItem item)
            {
                _adapter.Filter.InvokeFilter("");
                return true;
            }

            public bool OnMenuItemActionExpand(IMenuItem item)
            {
                return true;
            }
        }
    }
}
