/*
 * Shows retailer orders grouped by supplier zone in an expandable list. A group position indexes
 * the zones list, and a group's children are the orders whose ZoneId equals that zone's Id, found
 * by filtering the orders list on each call. Headers show the zone's header, subheader, colour bar
 * and an up or down arrow. Child rows show supplier name, quantity, free quantity and total price,
 * with the zone's colour on a side bar. GetGroup and GetChild wrap items in a JavaHolder through
 * ToJavaObject.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Graphics;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using System;
using expo.Droid.Activities;
using expo.Droid.Helpers;
using Android.Support.V7.Widget;
using expo.Models;
using expo.Utility;
using Newtonsoft.Json;
using expo.Services;

namespace expo.Droid.Adapters
{
    [Activity(Label = "ExpandableListAdapter")]
    public class ExpandableListAdapter : BaseExpandableListAdapter
    {
        /// <summary>
        /// Used here only for its LayoutInflater.
        /// </summary>
        private Activity _context;
        private List<SupplierZone> zones;
        private List<RetailerOrder> orders;

        /// <summary>
        /// The lists are referenced, not copied. Changes made by the caller show after
        /// NotifyDataSetChanged.
        /// </summary>
        public ExpandableListAdapter(Activity context, List<SupplierZone> _zones, List<RetailerOrder> _orders) {
            this._context = context;
            this.zones = _zones;
            this.orders = _orders;
        }

        /// <summary>
        /// Children are the orders whose ZoneId matches the zone at this group position, kept in
        /// list order. The list is filtered again on every call, which is O(orders) per cell.
        /// </summary>
        public RetailerOrder getOrderChild(int groupPosition, int childPosition)
        {
           
            var headerId = zones[groupPosition].Id;
            // A zone with no matching orders has zero children, and an order whose ZoneId matches
            // no zone never appears.
            var childOrders = orders.Where(o => o.ZoneId == headerId).ToList();
            return childOrders[childPosition];
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            // Each call wraps the order in a new holder, which ToNetObject unwraps once.
            return getOrderChild(groupPosition, childPosition).ToJavaObject<RetailerOrder>();
        }

        /// <summary>
        /// Ids are only positions, which is why HasStableIds returns false.
        /// </summary>
        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }

        /// <summary>
        /// Binds one order to an OrderDetailLayout row; the background is set on every call, so a
        /// recycled row never keeps the previous order's tint.
        /// </summary>
        void populateDetails(View view, RetailerOrder order, string cellColor) {
            var title = (TextView)view.FindViewById(Resource.Id.CellTitleTextView);
            var quantity = (TextView)view.FindViewById(Resource.Id.QuantityTextView);
            var free = (TextView)view.FindViewById(Resource.Id.FreeTextView);
            var amount = (TextView)view.FindViewById(Resource.Id.AmountTextView);
            var bar = (ImageView)view.FindViewById(Resource.Id.barView);

            // Rows with a positive quantity are tinted as qualified; zero or negative quantities
            // stay white.
            if (order.Quantity > 0)
                view.SetBackgroundColor(Helpers.ApplicationExtensions.qualifiedColor());
            else
                view.SetBackgroundColor(Color.White);

            quantity.Text = order.Quantity.ToString();
            title.Text = order.SupplierName;
            free.Text = order.QuantityFree.ToString();
            amount.Text = order.TotalPrice.ToString();
            // The zone colour must be a string Color.ParseColor accepts, such as "#RRGGBB", or the
            // call throws.
            bar.SetBackgroundColor(Color.ParseColor(cellColor));
        }

        public override Android.Views.View GetChildView(int groupPosition, int childPosition, bool isLastChild, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {
            if (convertView == null)
            {
                // Inflated without a parent, so the row's root layout parameters are not applied
                // against the list.
                convertView = _context.LayoutInflater.Inflate(Resource.Layout.OrderDetailLayout, null);
            }
            var order = getOrderChild(groupPosition, childPosition);

            // The group's zone colour is passed in, so the child bar matches its header bar.
            this.populateDetails(convertView, order, this.zones[groupPosition].Color);

            return convertView;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            // Same filter as getOrderChild, so the count and the child indexes agree.
            var headerId = zones[groupPosition].Id;
            var childOrders = orders.Where(o => o.ZoneId == headerId).ToList();
            return childOrders.Count;

        }

        public SupplierZone getHeader(int groupPosition)
        {
            // A position outside the zones list throws from the indexer.
            return zones[groupPosition];
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            // Wrapped in a new JavaHolder on each call.
            return zones[groupPosition].ToJavaObject<SupplierZone>();
        }

        //Override to set the group count
        public override int GroupCount
        {
            get { return zones.Count; }
        }

        public override long GetGroupId (int groupPosition)
        {
            return groupPosition;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            var zone = getHeader(groupPosition);
            if (convertView == null)
                convertView = _context.LayoutInflater.Inflate(Resource.Layout.OrderHeaderLayout, null);

            TextView headerTitle = (TextView)convertView.FindViewById(Resource.Id.header_title);
            TextView subTitle = (TextView)convertView.FindViewById(Resource.Id.subTitle);
            LinearLayout bar = (LinearLayout)convertView.FindViewById(Resource.Id.barLayout);
            ImageView img = (ImageView)convertView.FindViewById(Resource.Id.imageView);

            headerTitle.Text = zone.Header;
            subTitle.Text = zone.SubHeader;
            // Same ParseColor format rule as the child bar, here applied to the zone's Color.
            bar.SetBackgroundColor(Color.ParseColor(zone.Color));

            if (isExpanded)
                img.SetImageResource(Resource.Drawable.Up);
            else
                img.SetImageResource(Resource.Drawable.Down);

            return convertView;
        }

        public override bool HasStableIds
        {
            get { return false; }
        }

        private class ViewHolderItem : Java.Lang.Object
        {
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            // Rows must be selectable for the list to report child clicks.
            return true;
        }
    }
}
