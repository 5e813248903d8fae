/*
 * Shows shopping-cart order lines grouped by offer in an expandable list. The constructor sorts
 * the lines and collects their distinct offer ids. A group position indexes that id list, and a
 * group's children are found by filtering the sorted lines for that id on every call. Headers show
 * per-offer totals and a colour for the offer's status. Child rows show line details and wire the
 * plus, minus and quantity taps, which hand the tagged line back to ShoppingCartActivity through
 * itemChanged or through a quantity editor started for a result. Drawing any child also sets the
 * activity's place-order button from the status of the whole cart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using expo.Droid.Activities;
using expo.Droid.Helpers;
using expo.Models;
using Newtonsoft.Json;

namespace expo.Droid.Adapters {
    [Activity(Label = "ExpandShoppingCartAdapter")]
    public class ExpandShoppingCartAdapter : BaseExpandableListAdapter {
        /// <summary>
        /// The owning activity serves for inflating rows, for itemChanged calls, for starting the
        /// quantity editor and for finding the place-order button, so this adapter only works
        /// inside ShoppingCartActivity.
        /// </summary>
        private ShoppingCartActivity _context;
        /// <summary>
        /// A sorted list built by ToList in the constructor, so later adds or removes on the
        /// caller's list are not seen here.
        /// </summary>
        private List<OrderLine> orders;
        /// <summary>
        /// Distinct OfferIDs in sorted order; a group position is an index into this list, so
        /// GroupCount is its length.
        /// </summary>
        private List<int> offerIds;

        /// <summary>
        /// The second orderby replaces the first, so lines are sorted by OfferID. The stable sort
        /// keeps free-stock lines first within each offer. Groups then follow that ascending
        /// OfferID order.
        /// </summary>
        public ExpandShoppingCartAdapter(ShoppingCartActivity context, List<OrderLine> _orders)
        {
            this._context = context;
            this.orders = (from ln in _orders
             orderby ln.IsFreeStock descending
             orderby ln.OfferID
             select  ln).ToList();

            // Distinct keeps first occurrences, so the ids come out ascending; for example, lines
            // with OfferIDs 7, 3 and 7 sort to 3, 7, 7 and give groups [3, 7].
            this.offerIds = (from o in orders select o.OfferID).Distinct().ToList();
        }

        public override int GroupCount
        {
            get { return offerIds.Count(); }
        }

        public override bool HasStableIds
        {
            // Group and child ids are plain positions, which shift when lines or offers change, so
            // they are not reported as stable.
            get { return false; }
        }



        /// <summary>
        /// Returns null; child data is read through getOrderChild instead.
        /// </summary>
        public override Java.Lang.Object GetChild(int groupPosition, int childPosition) {
            return null;
        }

        public override long GetChildId(int groupPosition, int childPosition) {
              // Positions restart at zero in each group, so children of different groups share
              // ids.
              return childPosition;
        }


        /// <summary>
        /// Uses the same filter as getOrderChild, so the count and the child indexes agree; the
        /// whole list is scanned on each call.
        /// </summary>
        public override int GetChildrenCount(int groupPosition) {
            var offerId = this.offerIds[groupPosition];
            var childOrders = orders.Where(o => o.OfferID == offerId).ToList();
            return childOrders.Count;
        }

        /// <summary>
        /// Binds one line to a ShoppingCartItemCell view, setting every field on both branches
        /// because the view may be recycled from a line of the other kind.
        /// </summary>
        void populateDetails(View view, OrderLine line) {

            var title = (TextView)view.FindViewById(Resource.Id.ProductName);
            var number = (TextView)view.FindViewById(Resource.Id.ProductNumber);
            var price = (TextView)view.FindViewById(Resource.Id.ProductPrice);
            var plusBtn = (Button)view.FindViewById(Resource.Id.ProductPlus);
            var minusBtn = (Button)view.FindViewById(Resource.Id.ProductMinus);
            var ProductQuantity = (TextView)view.FindViewById(Resource.Id.ProductQuantity);

            // Set on every bind, whichever branch follows.
            plusBtn.SetBackgroundResource(Resource.Drawable.PlusButton);

            if (line.IsFreeStock == false)
            {
                title.Text = line.ProductName;
                number.Text = line.ProductCode;
                price.Text = line.Price.ToString();
                ProductQuantity.Text = line.Quantity.ToString();

                // Removing handlers before adding them stops recycled views from stacking handlers
                // and firing more than once per tap.
                minusBtn.Click -= MinusButton_Click;
                plusBtn.Click -= PlusButton_Click;

                minusBtn.Click += MinusButton_Click;
                plusBtn.Click += PlusButton_Click;

                // Each view gets its own holder, because unwrapping disposes it.
                plusBtn.Tag = line.ToJavaObject<OrderLine>();
                minusBtn.Tag = line.ToJavaObject<OrderLine>();
                ProductQuantity.Tag = line.ToJavaObject<OrderLine>();
                ProductQuantity.Click -= Quantity_Click;
                ProductQuantity.Click += Quantity_Click;

                plusBtn.Visibility = ViewStates.Visible;
                minusBtn.Visibility = ViewStates.Visible;
                // Hides the free marker that a view recycled from a free line may still show.
                view.FindViewById<ImageView>(Resource.Id.freeText).Visibility = ViewStates.Gone;

            }
            else {
                // A recycled paid-line view brings its quantity handler, so it is removed: a free
                // line opens no editor.
                var freeText = view.FindViewById<ImageView>(Resource.Id.freeText);
                ProductQuantity.Click -= Quantity_Click;

                // Invisible rather than Gone, so the buttons still take their space and free rows
                // keep the same layout as paid rows.
                plusBtn.Visibility = ViewStates.Invisible;
                minusBtn.Visibility = ViewStates.Invisible;
                freeText.Visibility = ViewStates.Visible;

                title.Text = line.ProductName;
                number.Text = line.ProductCode;
                price.Text = line.Price.ToString();
                ProductQuantity.Text = line.Quantity.ToString();
            }

        }

        /// <summary>
        /// Unwraps the line from the button's Tag and asks the activity to change that line by −1;
        /// the activity decides what the change does to the cart.
        /// </summary>
        void MinusButton_Click(object sender, EventArgs e) {
            var button = sender as Button;
            var line = button.Tag.ToNetObject<OrderLine>();
            this._context.itemChanged(line, -1);
        }

        /// <summary>
        /// Same as the minus handler, with a change of +1.
        /// </summary>
        void PlusButton_Click(object sender, EventArgs e) {
            var button = sender as Button;
            var line = button.Tag.ToNetObject<OrderLine>();
            this._context.itemChanged(line, 1);
        }

        /// <summary>
        /// The line is sent as JSON and edited in OrderLineQtyActivity. The result comes back to
        /// ShoppingCartActivity with request code 1.
        /// </summary>
        void Quantity_Click(object sender, EventArgs e) {
            var text = sender as TextView;

            var line = text.Tag.ToNetObject<OrderLine> ();

            var intent = new Intent(this._context, typeof(OrderLineQtyActivity));
            // The editor gets a serialized copy, so its edits reach the cart only through the
            // activity result.
            intent.PutExtra("LINE", JsonConvert.SerializeObject(line));
            this._context.StartActivityForResult(intent, 1);
        }


        /// <summary>
        /// A childPosition at or past the group's count throws from the list indexer.
        /// </summary>
        public OrderLine getOrderChild(int groupPosition, int childPosition)
        {
            var offerId = this.offerIds[groupPosition];
            // The filter keeps sorted order, so free-stock lines come first among a group's
            // children.
            var childOrders = orders.Where(o => o.OfferID == offerId).ToList();
            return childOrders[childPosition];
        }


        public override View GetChildView (int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent) {

            if (convertView == null) {
                // Inflated without a parent, so the cell's root layout parameters are not applied
                // against the list.
                convertView = _context.LayoutInflater.Inflate (Resource.Layout.ShoppingCartItemCell, null);
            }
            var order = getOrderChild (groupPosition, childPosition);

            populateDetails (convertView, order);


            // The place-order button is enabled or disabled from the status of the whole cart,
            // worked out again as each child is drawn.
            var offerStatus = OrderSupport.getOfferStatus(this.orders);
            // Looked up in the activity's content view, not in the row; PlaceOrder_btn must be
            // present there.
            var placeOrderBtn = _context.FindViewById<Button>(Resource.Id.PlaceOrder_btn);

            if (offerStatus == OfferStatus.Unqualified) {
                placeOrderBtn.Enabled = false;
                placeOrderBtn.SetBackgroundColor(Helpers.ApplicationExtensions.unqualifiedColor());
            }
            else if(offerStatus == OfferStatus.Qualified) {
                placeOrderBtn.Enabled = true;
                placeOrderBtn.SetBackgroundResource(Resource.Drawable.buttonSave);
            }
            else {
                placeOrderBtn.Enabled = true;
                placeOrderBtn.SetBackgroundResource(Resource.Drawable.buttonSave);
            }
            return convertView;

        }

        public override Java.Lang.Object GetGroup(int groupPosition) {
            // Returns null; GetGroupView reads offerIds and orders directly instead.
            return null;
        }

        public override long GetGroupId(int groupPosition) {
            return groupPosition;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent) {
            // Reuses the recycled header view when one is given, otherwise inflates a new
            // ShoppingCartHeader.
            var view = convertView == null ? _context.LayoutInflater.Inflate (Resource.Layout.ShoppingCartHeader, null) : convertView;
            var title = (TextView)view.FindViewById (Resource.Id.HeaderTitle);
            var id = (TextView)view.FindViewById (Resource.Id.HeaderId);
            var img = (ImageView)view.FindViewById (Resource.Id.HeaderImage);

            var priceLabel = view.FindViewById<TextView>(Resource.Id.PriceLabel);
            var qtyLabel = view.FindViewById<TextView>(Resource.Id.QuantityLabel);
            var freeStock = view.FindViewById<TextView>(Resource.Id.ProductFree);

            var offerid = this.offerIds [groupPosition];
            // First cannot fail, since every id in offerIds came from at least one line; after
            // sorting, this is a free-stock line whenever the offer has one.
            var firstLine =  orders.Where (ln => ln.OfferID == offerid).First();

            var offerLines =  orders.Where (ln => ln.OfferID == offerid).ToList();

            title.Text = firstLine.Description;
            id.Text = firstLine.Name;
            // The price total counts only paid lines (quantity × price). The quantity total counts
            // every line including free ones, and the free total counts free lines only.
            priceLabel.Text = offerLines.Sum(ln => ln.IsFreeStock ? 0 : ln.Quantity*ln.Price).ToString();
            // Example: a paid line of quantity 2 at price 5 and a free line of quantity 1 give
            // price 10, quantity 3 and free 1.
            qtyLabel.Text = offerLines.Sum(ln => ln.Quantity).ToString();
            freeStock.Text = offerLines.Sum(ln => ln.IsFreeStock ? ln.Quantity : 0).ToString();

            if (isExpanded)
                img.SetImageResource (Resource.Drawable.minus);
            else
                img.SetImageResource (Resource.Drawable.plus);


            var offerList = this.orders.Where(o => o.OfferID == offerid).ToList();

            // The header colour comes from this offer's status alone: red when not available,
            // green when qualified, otherwise the default selectable background.
            var offerStatus = OrderSupport.getOfferStatus(offerList);
            if (offerStatus == OfferStatus.Unqualified)
            {
                view.SetBackgroundColor(Helpers.ApplicationExtensions.unqualifiedColor());
            }
            else if (offerStatus == OfferStatus.Qualified)
            {
                view.SetBackgroundColor(Helpers.ApplicationExtensions.qualifiedColor());
            }
            else
            {
                // Other statuses fall back to the selectable background, which also clears a
                // colour left on a recycled header.
                view.SetBackgroundResource(Resource.Drawable.CellBackselect);
            }

            return view;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition) {
            // Rows must be selectable for the list to report child clicks.
            return true;
        }





    }
}
