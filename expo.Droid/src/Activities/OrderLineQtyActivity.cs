/*
 * Lets the user change the quantity of one order line passed in as JSON, then returns the edited
 * line as JSON to the caller. OnCreate binds the views and handlers, and the first OnResume
 * deserializes the line and fills the screen through setupScreen. The quantity field is the
 * working value shared by the plus and minus buttons, the text box handler and save, and it is
 * kept at zero or above. Saving writes it back to the line and finishes with Result.Ok, putting
 * the line under QTY_RESULT.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Widget;
using Newtonsoft.Json;
using System;
using expo.Models;

namespace expo.Droid.Activities
{
    [Activity(Label = "Edit Quantity", Theme = "@style/Theme.customHeader", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.Navigation | Android.Content.PM.ConfigChanges.KeyboardHidden)]
    public class OrderLineQtyActivity : BaseActivity
    {
        EditText txtQty;
        TextView txtItemName, txtItemId, txtPrice;
        Button plusButton, minusButton, btnSaveLine;
        OrderLine OrderLine;
        int quantity;
 
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.EditQuantity);

            txtItemName = (TextView)FindViewById(Resource.Id.txtItemName);
            txtItemId = (TextView)FindViewById(Resource.Id.txtItemId);
            txtPrice = (TextView)FindViewById(Resource.Id.txtPrice);

            plusButton = (Button)FindViewById(Resource.Id.btnPlus);
            minusButton = (Button)FindViewById(Resource.Id.btnMinus);
            txtQty = (EditText)FindViewById(Resource.Id.txtQty);
            // Detaching before attaching keeps each handler from being attached twice to the same
            // view.
            txtQty.TextChanged -= TxtQty_TextChanged;
            txtQty.TextChanged += TxtQty_TextChanged;

            btnSaveLine = (Button)FindViewById(Resource.Id.btnSaveLine);

            minusButton.Click -= MinusButton_Click;
            plusButton.Click -= PlusButton_Click;

            minusButton.Click += MinusButton_Click;
            plusButton.Click += PlusButton_Click;

            btnSaveLine.Click -= save_clicked;
            btnSaveLine.Click += save_clicked;
        }

        protected override void OnResume()
        {
            base.OnResume();
            SetTitle("Edit Quantity");

            // The line to edit is passed in as JSON under "LINE". It is read on the first resume
            // only, so an edit survives a pause.
            if (OrderLine == null)
            {
                var lineString = this.Intent.GetStringExtra("LINE");
                OrderLine = JsonConvert.DeserializeObject<OrderLine>(lineString);

                setupScreen();
            }
        }

        public void setupScreen()
        {
            txtItemName.Text = OrderLine.ProductName;
            txtItemId.Text = OrderLine.ProductCode;
            txtPrice.Text = OrderLine.Price.ToString();
            txtQty.Text = OrderLine.Quantity.ToString();
            quantity = OrderLine.Quantity;
            // Setting Text above already fires TxtQty_TextChanged; increment(0) keeps the value,
            // rewrites it as a plain integer and moves the cursor to the end.
            increment(0);
        }

        void MinusButton_Click(object sender, EventArgs e)
        {
            increment(-1);
        }

        void PlusButton_Click(object sender, EventArgs e)
        {
            increment(1);
        }

        /// <summary>
        /// Adds i to quantity, clamps it at 0 and writes it back to the box. For example, quantity
        /// 0 with i = -1 gives -1, which is clamped to 0 and shown as "0". Writing Text fires
        /// TxtQty_TextChanged, which parses the same value back.
        /// </summary>
        void increment(int i)
        {
            quantity += i;
            if (quantity < 0)
                quantity = 0;

            txtQty.Text = quantity.ToString("0");
            if (txtQty.Text != null)
            {
                var pos = txtQty.Text.Length;
                txtQty.SetSelection(pos);
            }
        }

        /// <summary>
        /// Keeps quantity in step with typed text. Text that can't be parsed, such as an empty box,
        /// gives 0 because TryParse sets num to 0 on failure. A typed negative number gives 0.
        /// </summary>
        void TxtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            int num;

            if (Int32.TryParse(txtQty.Text, out num))
            {
                quantity = num < 0 ? 0 : num;
                return;
            }

            quantity = 0;
            quantity += num;
            if (quantity < 0)
                quantity = 0;


        }

        void save_clicked(object sender, EventArgs e)
        {
            // Only Quantity changes; the line's other fields go back as they were received, and
            // the caller reads the line from QTY_RESULT.
            OrderLine.Quantity = quantity;

            Intent resultIntent = new Intent();
            resultIntent.PutExtra("QTY_RESULT", JsonConvert.SerializeObject(OrderLine));
            SetResult(Result.Ok, resultIntent);
            this.Finish();
        }
    }
}
