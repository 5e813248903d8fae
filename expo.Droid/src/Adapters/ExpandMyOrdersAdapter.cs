/*
 * Feeds an expandable list of order lines grouped by trader. On every call it reads the trader id
 * list and the filtered lines directly from the owning MyOrdersActivity, so it shows that
 * activity's current data. Each group row shows a trader's name with summed price, quantity and
 * free quantity. A group's children are that trader's lines, one per row, followed by an extra
 * total row with an edit button that hands the trader's first line back to the activity through
 * itemChanged. Group and child objects are never exposed, and ids are plain positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using expo.Droid.Activities;
using expo.Droid.Helpers;
using expo.Models;

namespace expo.Droid.Adapters
{
    public class ExpandMyOrdersAdapter : BaseExpandableListAdapter
    {
        private MyOrdersActivity _context;

        public ExpandMyOrdersAdapter(MyOrdersActivity context)
            : base()
        {
            this._context = context;
        }

        public override int GroupCount
        {
            // Each entry is a trader id that is later used to filter filteredLines for that group.
            get { return _context.traders.Count(); }
        }

        public override bool HasStableIds
        {
            // False because the ids are positions, which shift whenever the activity's data
            // changes.
            get { return false; }
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            // No backing object is returned; child views are built straight from the activity's
            // data in GetChildView.
            return null;
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            int traderId = _context.traders[groupPosition];
            // Adds one child for the total row. Example: a trader with 3 lines has 4 children,
            // positions 0 to 2 for the lines and 3 for the total.
            return _context.filteredLines.Where(o => o.TraderID == traderId).ToList().Count + 1;

        }

        private void populateDetails(View view, int groupPosition, int childPosition, bool isLastChild)
        {

            Button btnEdit = (Button)view.FindViewById(Resource.Id.btnEdit);
            TextView txtTraderName = (TextView)view.FindViewById(Resource.Id.txtTradeName);
            TextView txtQuantity = (TextView)view.FindViewById(Resource.Id.txtQuantity);
            TextView txtFree = (TextView)view.FindViewById(Resource.Id.txtFree);
            TextView txtTotalPrice = view.FindViewById<TextView>(Resource.Id.txtTotalPrice);

            int traderId = _context.traders[groupPosition];

            var traderLines = _context.filteredLines.Where(ln => ln.TraderID == traderId).ToList();
            // The last child is always the extra total row because the count adds one; every other
            // position indexes the trader's lines directly.
            if (isLastChild)
            {
                // Removing before adding keeps a single handler when a recycled view is populated
                // again.
                btnEdit.Click -= EditButton_Click;
                btnEdit.Click += EditButton_Click;
                btnEdit.Visibility = ViewStates.Visible;
                btnEdit.SetBackgroundResource(Resource.Drawable.btn);
                btnEdit.SetTextColor(Color.White);

                RelativeLayout.LayoutParams lp = (RelativeLayout.LayoutParams)txtTraderName.LayoutParameters;
                // Lays the trader name out to the left of the edit button on the total row.
                lp.AddRule(LayoutRules.LeftOf, Resource.Id.btnEdit);
                txtTraderName.LayoutParameters = lp;

                // First() needs at least one filtered line for this trader; the name is taken from
                // that first line.
                txtTraderName.Text = "Total " + traderLines.First().TraderName + ":";
                txtTotalPrice.Text = String.Format("{0:0.00}", traderLines.Sum(ln => ln.TotalPrice));
                txtFree.Text = traderLines.Sum(ln => ln.QuantityFree).ToString();
                txtQuantity.Text = traderLines.Sum(ln => ln.Quantity).ToString();
                // The first line is stored on the button as a Java object so the click handler can
                // turn it back into an OrderProductTotal with ToNetObject.
                btnEdit.Tag = traderLines.First().ToJavaObject();
            }
            else
            {
                // Invisible rather than Gone, so line rows keep the same layout space as the total
                // row.
                btnEdit.Visibility = ViewStates.Invisible;
                OrderProductTotal line = traderLines[childPosition];
                txtTraderName.Text = line.ProductText;
                txtTotalPrice.Text = String.Format("{0:0.00}", line.TotalPrice);
                txtFree.Text = line.QuantityFree.ToString();
                txtQuantity.Text = line.Quantity.ToString();
            }
        }


        void EditButton_Click(object sender, EventArgs e)
        {
            Button button = sender as Button;
            // Reads back the line stored in the tag when the total row was populated.
            OrderProductTotal line = button.Tag.ToNetObject<OrderProductTotal>();
            _context.itemChanged(line);
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild,
            View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                // A recycled view is reused as it is, and populateDetails then overwrites the text
                // and edit button on every call.
                convertView = _context.LayoutInflater.Inflate (Resource.Layout.Order_History_Details, null);
            }

            populateDetails(convertView, groupPosition, childPosition, isLastChild);
            return convertView;
        }

       

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return null;
        }

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView,
            ViewGroup parent)
        {
            // Reuses a recycled row when given, otherwise inflates a new one; the trader's totals
            // are recomputed from filteredLines on each call.
            View view = (convertView == null) ? _context.LayoutInflater.Inflate(Resource.Layout.Order_History_Row, null) : convertView;
            TextView txtTraderName = (TextView)view.FindViewById(Resource.Id.txtTradeName);
            ImageView imgARrow = (ImageView)view.FindViewById(Resource.Id.imgArrow);
            TextView txtTotal = view.FindViewById<TextView>(Resource.Id.txtTotalPrice);
            TextView txtQuantity = view.FindViewById<TextView>(Resource.Id.txtQuantity);
            TextView txtFree = view.FindViewById<TextView>(Resource.Id.txtFree);
            int traderid = _context.traders[groupPosition];
            List<OrderProductTotal> traderLines = _context.filteredLines.Where(ln => ln.TraderID == traderid).ToList();
            txtTraderName.Text = traderLines.First().TraderName;
            txtTotal.Text = String.Format("{0:0.00}", traderLines.Sum(ln => ln.TotalPrice));
            txtQuantity.Text = traderLines.Sum(ln => ln.Quantity).ToString();
            txtFree.Text = traderLines.Sum(ln => ln.QuantityFree).ToString();

            if (isExpanded)
            {
                imgARrow.SetImageResource(Resource.Drawable.arrow_up);
            }
            else
            {
                imgARrow.SetImageResource(Resource.Drawable.arrow_down);
            }
            return view;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            // Every child can be selected, including the total row.
            return true;
        }
    }
}
