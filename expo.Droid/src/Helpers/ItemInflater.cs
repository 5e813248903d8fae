/*
 * Inflates list rows that show a title and three counts, and adds each row to a given view group.
 * A compact layout is used on narrow screens. The layout inflater and the size choice are fixed
 * when the inflater is built.
 */
using System;
using Android.Views;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using expo.Models;
using expo.Utility;
using Newtonsoft.Json;
using expo.Droid.Helpers;
using expo.Services;

namespace expo.Droid.Helpers
{
    class ItemInflater
    {
        LayoutInflater li;
        bool small;

        public ItemInflater(int screenWidth)
        {
            li = Application.Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            // Widths below 480 select the small row layout; a width of exactly 480 gets the
            // regular one.
            this.small = screenWidth < 480;
        }

        /// <summary>
        /// iconVals must hold at least three values, shown in order as the case, unit and free
        /// counts; fewer throws IndexOutOfRangeException.
        /// </summary>
        public void addView(ViewGroup vg, string title, int[] iconVals, bool expand)
        {
            View rsl;
            if (small)
            {
                rsl = li.Inflate(Resource.Layout.UnitListLayoutSmall, null);
                rsl.FindViewById<TextView>(Resource.Id.UnitCellTitle).Text = title;
                rsl.FindViewById<TextView>(Resource.Id.CaseValue).Text = iconVals[0].ToString();
                rsl.FindViewById<TextView>(Resource.Id.UnitValue).Text = iconVals[1].ToString();
                rsl.FindViewById<TextView>(Resource.Id.FreeValue).Text = iconVals[2].ToString();
            }
            else
            {
                rsl = li.Inflate(Resource.Layout.UnitListLayout, null);
                rsl.FindViewById<TextView>(Resource.Id.UnitCellTitle).Text = title;
                rsl.FindViewById<TextView>(Resource.Id.CaseValue).Text = iconVals[0].ToString();
                rsl.FindViewById<TextView>(Resource.Id.UnitValue).Text = iconVals[1].ToString();
                rsl.FindViewById<TextView>(Resource.Id.FreeValue).Text = iconVals[2].ToString();
            }
            // When expand is false, the Gt image is made invisible, which keeps its space in the
            // row instead of collapsing it.
            if (expand == false)
                rsl.FindViewById<ImageView>(Resource.Id.Gt).Visibility = ViewStates.Invisible;

            vg.AddView(rsl);
        }

        /// <summary>
        /// Values of 1000 or more are shortened to thousands with a "k" suffix and truncated
        /// decimals; smaller values print unchanged, so 999 gives "999".
        /// </summary>
        String formatQuantity(int qty, bool cases)
        {
            string strVal = qty.ToString();
            int bigPort = qty / 1000;
            int smallPort = (qty % 1000) / 100;

            if (bigPort > 0)
            {
                strVal = bigPort.ToString();

                // Cases keep one decimal: 1234 gives "1.2k" and 1050 gives "1k".
                if (cases == true)
                {
                    if (smallPort > 0)
                        strVal = strVal + "." + smallPort.ToString();
                }
                else
                {
                    // Other quantities keep up to two decimals: 1234 gives "1.23k", 1050 gives
                    // "1.05k" and 1200 gives "1.2k".
                    int tinyPort = ((qty % 100) / 10);
                    if (tinyPort > 0)
                        strVal = strVal + "." + smallPort.ToString() + tinyPort.ToString();
                    else
                        if (smallPort > 0)
                        strVal = strVal + "." + smallPort.ToString();
                }

                strVal = strVal + "k";
            }
            return strVal;
        }
    }
}
