/*
 * Drives the app's cart, quantity editor, My Orders and offline paths through AppDriver commands,
 * as a user would, and checks the screen dumps that Run and Ready return. Most tests start from
 * OpenCartAsRetailer, which launches, signs in as corner and opens Acme Foods' cart; the supplier
 * test signs in as acme instead. Each result is checked in up to three places: the screen text,
 * the local store reached through Storage, and the orders ExpoServer.Current holds. Server and
 * ServerOrder read those orders over their own HTTP session. Uploads run in the background, so
 * checks on the server or the store go through Until instead of asserting at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.Host;
using expo.Models;
using Newtonsoft.Json;
using Unity;
using Xunit;
using static expo.Tests.AppDriver;

namespace expo.Tests
{
    /// <summary>
    /// Jobs 11-15 on the device: the shopping cart, editing a quantity, my orders, the background
    /// sync and the offline data. Corner Shop (retailer 201) orders from Acme Foods (supplier 101):
    /// offer 0 "Crisps deal" (min 5, max 50, step 5, 10 paid earn 2 free; rows 0.0 free, 0.1 salted,
    /// 0.2 cheese), offer 1 "Tomato soup" (min 1, max 20, 11.00), and a seasonal pudding (step 2, 24.00).
    /// </summary>
    [Collection("app")]
    public class CartJobsTests
    {
        /// <summary>
        /// Background tags the dump prints on an offer's header row. Red marks a group whose total
        /// breaks the offer's rules (below the minimum, or not a multiple of the step), and Green
        /// one that keeps them. A disabled Save prints yet another tag, so only these two are
        /// matched for the header.
        /// </summary>
        const string Red = "bg=#37ff6666", Green = "bg=#647ed321";

        /// <summary>
        /// Resolved on every use rather than cached, so it reads through whatever
        /// ServiceContainer.Current is at that moment.
        /// </summary>
        static IStorageService Storage => ServiceContainer.Current.Resolve<IStorageService>();

        /// <summary>
        /// Each Ready waits for text from the screen the last tap leads to, so the next tap doesn't
        /// land on the screen before it. The returned dump is the cart of row 0 of Suppliers A-Z,
        /// once its Tomato soup offer shows.
        /// </summary>
        static string OpenCartAsRetailer()
        {
            Launch();
            Login("corner", "1111", "btn_suppliersAZ");
            Ready("Spring Trade Show");
            Run("tap btn_suppliersAZ");
            Ready("Acme Foods");
            Run("tap supplierAZRecycler 0");
            return Ready("Tomato soup");
        }

        /// <summary>
        /// Sends all taps in one Run and returns its output; for example, Tap("orderList 0.1
        /// ProductPlus", 4) runs four identical tap commands in a row.
        /// </summary>
        static string Tap(string target, int times) => Run(Enumerable.Repeat("tap " + target, times).ToArray());

        static void Until(Func<bool> done, int ms = 15000)
        {
            // Polls every 200 ms until done() holds or ms have passed (15 s by default); a timeout
            // doesn't throw here.
            for (var end = DateTime.UtcNow.AddMilliseconds(ms); !done() && DateTime.UtcNow < end;) Thread.Sleep(200);
            // done() is checked once more after the loop, so a condition that turns true during
            // the last sleep still passes, and a timeout fails as an assertion. Conditions that
            // call the server therefore make one extra request.
            Assert.True(done());
        }

        /// <summary>Asks the server stand-in, signed in on its own, as a second device would.</summary>
        static string Server(string path)
        {
            // A new HttpClient with its own CookieContainer is made per call, so the .ASPXAUTH
            // cookie set by the login below is sent with the GET, and nothing is shared with the
            // app's session.
            using var http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(TestSetup.ServerUrl) };
            var login = JsonConvert.SerializeObject(new LoginRequest("corner", 1111, "test-probe"));
            // Blocks on .Result. EnsureSuccessStatusCode throws on a failed login, so the GET is
            // never sent without a session.
            http.PostAsync("/api/Authorisation/Login", new StringContent(login, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
            // The path is appended to /api/Data/, so callers pass only what follows it, such as
            // IsDeviceUptoDate/ plus a device id.
            return http.GetStringAsync("/api/Data/" + path).Result;
        }

        /// <summary>
        /// RetailerOrderSingle returns every product of the supplier's offers, with quantity 0
        /// where nothing was ordered, so only lines with a positive quantity are kept. After two
        /// soups are saved, the list holds one line: AC200 with 2.
        /// </summary>
        static List<OrderLine> ServerOrder(int supplier, int retailer) =>
            JsonConvert.DeserializeObject<List<OrderLine>>(Server($"RetailerOrderSingle?supplierId={supplier}&retailerId={retailer}")).Where(l => l.Quantity > 0).ToList();

        /// <summary>The hub's subscriptions that refresh an unsent-order badge.</summary>
        static int BadgeSubscriptions() => ((System.Collections.IEnumerable)typeof(MessageHub).GetField("handlers", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(MessageHub.Current)).Cast<object>().Count(h => (Type)h.GetType().GetProperty("Type").GetValue(h) == typeof(OrderUpdatedMessage));

        [Fact]
        public void CartPlusAndMinusApplyTheOfferRulesWithColoursAndTotals()
        {
            // The cart opens with its offer groups collapsed, each header showing the offer's
            // free-stock rule beside its name.
            var screen = OpenCartAsRetailer();
            Assert.Contains("toolbar_title TextView \"Acme Foods\"", screen);
            Assert.Contains("[0] HeaderTitle TextView \"10 cases earn 2 free\" | HeaderId TextView \"Crisps deal\"", screen);

            // A row can only be tapped once its group is expanded, since the dump addresses rows
            // as group.child.
            Run("expand orderList 0", "tap orderList 0.1 ProductPlus");
            screen = Run("screen");
            Assert.Contains($"[0] {Red}", screen); // 1 is below the minimum of 5
            Assert.Contains("save Button \"Save\" bg=#7fff6666 disabled", screen);

            // Four more taps make 5 salted at 9.50 each, 47.50 in all. This meets both the minimum
            // of 5 and the step of 5, so the header turns Green.
            Tap("orderList 0.1 ProductPlus", 4);
            screen = Run("screen");
            Assert.Contains($"[0] {Green} | HeaderTitle TextView \"10 cases earn 2 free\" | HeaderId TextView \"Crisps deal\" | HeaderImage ImageView img=minus | PriceLabel TextView \"47.50\" | QuantityLabel TextView \"5\"", screen);
            // The line ends right after "Save", so neither the disabled flag nor the other
            // background is printed.
            Assert.Contains("save Button \"Save\"\n", screen);

            Tap("orderList 0.2 ProductPlus", 1);
            Assert.Contains($"[0] {Red}", Run("screen")); // 6 is not a multiple of 5

            // Four more cheese bring the group to 10 paid cases, a multiple of 5 within the
            // maximum of 50.
            Tap("orderList 0.2 ProductPlus", 4);
            screen = Run("screen");
            Assert.Contains($"[0] {Green}", screen);
            // 10 paid is one whole block of 10, which earns 2 cases on the free row 0.0 at price
            // 0.0.
            Assert.Contains("[0.0] ProductName TextView \"Salted crisps 24x50g\" | ProductNumber TextView \"AC100\" | ProductPrice TextView \"0.0\" | ProductQuantity TextView \"2\"", screen);
            // 95.00 is the cost of the 10 paid cases. cs1txt counts 12, paid and free together,
            // and cs2txt counts the 2 free.
            Assert.Contains("costtxt TextView \"95.00\"\ncs1txt TextView \"12\"\ncs2txt TextView \"2\"", screen);

            Tap("orderList 0.2 ProductMinus", 1); // 9 paid: no whole block of 10, so no free stock
            screen = Run("screen");
            Assert.Contains("[0.0] ProductName TextView \"Salted crisps 24x50g\" | ProductNumber TextView \"AC100\" | ProductPrice TextView \"0.0\" | ProductQuantity TextView \"0\"", screen);
            Assert.Contains("cs2txt TextView \"0\"", screen);

            Run("expand orderList 1");
            // 21 taps against a maximum of 20 leave the quantity at 20, so the extra tap adds
            // nothing.
            Tap("orderList 1.0 ProductPlus", 21);
            Assert.Contains("[1.0] ProductName TextView \"Tomato soup 12x400g\" | ProductNumber TextView \"AC200\" | ProductPrice TextView \"11.00\" | ProductMinus Button \"-\" | ProductQuantity TextView \"20\"", Run("screen"));
        }

        [Fact]
        public void CartTabsSearchAndAScannedBarcodeNarrowTheOffers()
        {
            OpenCartAsRetailer();

            // The seasonal tab lists only seasonal offers and the trade show tab only the others.
            // Each Run returns the dump taken after its last command.
            var seasonal = Run("tap christmasButton", "screen");
            Assert.Contains("HeaderId TextView \"Christmas puddings\"", seasonal);
            Assert.DoesNotContain("Tomato soup", seasonal);
            var show = Run("tap tradeShowButton", "screen");
            Assert.Contains("Tomato soup", show);
            Assert.DoesNotContain("Christmas puddings", show);

            // Typing cheese keeps the offer that holds a cheese product and drops those without
            // one; the wait gives the filter time before the dump is taken.
            var found = Run("type txt_search cheese", "wait 200", "screen");
            Assert.Contains("Crisps deal", found);
            Assert.DoesNotContain("Tomato soup", found);

            // Typing nothing first clears the search, so the scanned code alone decides the
            // filter; scan hands the barcode to the scanner that the icon opened.
            Run("type txt_search ", "wait 200", "tap nav_barcodeIcon", "scan 5011111000042");
            Assert.Contains("dialog \"Barcode\" \"Lookup 5011111000042\" [Scan again] [Yes]", Run("screen"));
            // Yes copies the code into the search box, which narrows the cart to the offer whose
            // product carries that barcode.
            var scanned = Run("button Yes", "wait 200", "screen");
            Assert.Contains("txt_search EditText \"5011111000042\"", scanned);
            Assert.Contains("Tomato soup", scanned);
            Assert.DoesNotContain("Crisps deal", scanned);
        }

        [Fact]
        public void SupplierCartSaveStoresTheOrderAndDeleteAsksThenClearsItOnTheServer()
        {
            // Signed in as the supplier acme, the cart is reached through the CB code lookup
            // instead of the supplier lists, and its title shows the retailer.
            Launch();
            Login("acme", "1234", "searchEntry");
            Ready("Spring Trade Show");
            Run("type searchEntry 5001", "tap btn_Search");
            Ready("selectRetailer");
            Run("tap selectRetailer");
            Assert.Contains("toolbar_title TextView \"Corner Shop\"", Ready("Tomato soup"));

            Run("expand orderList 1");
            Tap("orderList 1.0 ProductPlus", 2);
            // Save stores the lines locally at once and uploads them in the background, so the
            // local line is asserted directly while the server's copy is polled.
            Assert.Contains("progress \"Congratulations!, Order saved\"", Run("tap save", "screen"));
            var stored = Storage.LoadOrdersFromLocalDb(101, 201).Single();
            Assert.Equal(("AC200", 2), (stored.ProductCode, stored.Quantity));
            Until(() => ServerOrder(101, 201).Count == 1);

            Ready("ShoppingCartActivity");
            Run("tap delete");
            Assert.Contains("dialog \"Warning\" \"This will clear ALL of your Standard AND Seasonal order data, for this retailer.", Run("screen"));
            // No closes the warning and leaves the server's order as it was; the wait gives any
            // request time to reach the server before the check.
            Run("button No", "wait 300");
            Assert.Single(ServerOrder(101, 201));

            // Yes deletes on the server. Once Order deleted shows, ServerOrder has no lines, and
            // after OK the cart's case total reads 0.
            Run("tap delete", "button Yes");
            var screen = Ready("Order deleted");
            Assert.Contains("dialog \"Success\" \"Order deleted\" [OK]", screen);
            Assert.Empty(ServerOrder(101, 201));
            Assert.Contains("cs1txt TextView \"0\"", Run("wait 500", "button OK", "screen"));
        }

        [Fact]
        public void DeleteWithTheServerDownSaysItCouldNot()
        {
            OpenCartAsRetailer();
            // With the server unreachable the delete fails, and the dialog says so under the same
            // Success title that a deletion gets.
            Offline(() =>
            {
                Run("tap delete", "button Yes");
                Assert.Contains("dialog \"Success\" \"Unable to delete Order\" [OK]", Ready("Unable to delete Order"));
            });
        }

        [Fact]
        public void EditQuantityTakesPlusMinusOrTypedAndSaveBringsItBack()
        {
            OpenCartAsRetailer();
            // Tapping a row's quantity opens the editor for that product.
            Run("expand orderList 0", "tap orderList 0.1 ProductQuantity");
            var screen = Ready("OrderLineQtyActivity");
            Assert.Contains("txtItemName TextView \"Salted crisps 24x50g\"\ntxtItemId TextView \"AC100\"\ntxtPrice TextView \"9.50\"", screen);

            // Minus at 0 stays at 0; then plus, plus, minus gives 1.
            Assert.Contains("txtQty EditText \"0\"", Run("tap btnMinus", "screen"));
            Assert.Contains("txtQty EditText \"1\"", Run("tap btnPlus", "tap btnPlus", "tap btnMinus", "screen"));
            // Typing 7 and opening Help from the drawer pauses the editor without saving.
            Run("type txtQty 7", "tap nav_burgerIcon", "menu nav_help");
            Ready("HelpActivity");
            Assert.Contains("txtQty EditText \"7\"", Run("back", "wait 300", "screen")); // an edit survives a pause
            Run("back");
            Assert.Contains("cs1txt TextView \"0\"", Ready("ShoppingCartActivity")); // back keeps the cart as it was

            // Typing 10 and tapping btnSaveLine writes the quantity back to the cart. 10 salted at
            // 9.50 make 95.00, and with the 2 free that is 12 cases.
            Run("expand orderList 0", "tap orderList 0.1 ProductQuantity", "type txtQty 10", "tap btnSaveLine");
            screen = Ready("ShoppingCartActivity");
            Assert.Contains($"[0] {Green}", screen);
            Assert.Contains("costtxt TextView \"95.00\"\ncs1txt TextView \"12\"\ncs2txt TextView \"2\"", screen);
        }

        [Fact]
        public void MyOrdersShowsTheServersLinesPerTraderByTabAndEditOpensTheCart()
        {
            OpenCartAsRetailer();
            // Two soups at 11.00 (22.00) go on the trade show tab and two puddings at 24.00
            // (48.00) on the seasonal tab, all saved with one Save.
            Run("expand orderList 1");
            Tap("orderList 1.0 ProductPlus", 2);
            Run("tap christmasButton", "expand orderList 0");
            Tap("orderList 0.0 ProductPlus", 2);
            Run("tap save");
            // Two product lines reach the server, one per tab.
            Until(() => ServerOrder(101, 201).Count == 2);

            Ready("ShoppingCartActivity");
            // Backing out twice returns to the dashboard, whose drawer offers the unsent orders
            // screen.
            Run("back");
            Ready("SuppliersAZActivity");
            Run("back");
            Ready("btn_suppliersAZ");
            Run("tap nav_burgerIcon", "menu nav_unsentorders");
            var screen = Ready("txtTradeName");
            // My Orders groups the server's lines per trader: 4 paid cases and 70.00 in all. The
            // footer prints whole numbers without decimals.
            Assert.Contains("[0] txtTradeName TextView \"Acme Foods\" | txtQuantity TextView \"4\" | txtFree TextView \"0\" | txtTotalPrice TextView \"70.00\"", screen);
            Assert.Contains("footerTotalPrices TextView \"70\"\nfooterTotalQuantity TextView \"4\"", screen);

            // Expanding the trader lists each product, then a total row that carries the Edit
            // button, here [0.2] after the two products.
            screen = Run("expand listCart 0", "screen");
            Assert.Contains("txtTradeName TextView \"Christmas pudding 6x454g\" | txtQuantity TextView \"2\" | txtFree TextView \"0\" | txtTotalPrice TextView \"48.00\"", screen);
            Assert.Contains("txtTradeName TextView \"Tomato soup 12x400g\" | txtQuantity TextView \"2\"", screen);
            Assert.Contains("[0.2] btnEdit Button \"Edit\" | txtTradeName TextView \"Total Acme Foods:\"", screen);

            // The tabs split the totals: 48 on the seasonal tab and 22 on the trade show tab,
            // matching the product rows above.
            screen = Run("tap buttonChristmas", "screen");
            Assert.Contains("footerTotalPrices TextView \"48\"", screen);
            Assert.DoesNotContain("Tomato soup", screen);
            screen = Run("tap buttonTradeShow", "screen");
            Assert.Contains("footerTotalPrices TextView \"22\"", screen);
            Assert.DoesNotContain("Christmas pudding", screen);

            // Edit opens that trader's cart; the second Ready waits on 70.00 itself rather than
            // only on the cart screen opening.
            Run("tap listCart 0.1 btnEdit");
            screen = Ready("ShoppingCartActivity");
            Assert.Contains("toolbar_title TextView \"Acme Foods\"", screen);
            Assert.Contains("costtxt TextView \"70.00\"\ncs1txt TextView \"4\"", Ready("70.00"));

            // A load that fails (the server restarted: the session is gone) is told in an alert.
            Run("back");
            Ready("MyOrdersActivity");
            Run("back");
            Ready("DashboardActivity");
            // Stop and a new Start replace ExpoServer.Current with a server whose sessions and
            // orders are empty. The app's cookie then no longer signs it in, and its /api/Data/
            // requests get 401.
            ExpoServer.Current.Stop();
            ExpoServer.Start(TestSetup.ServerUrl, false);
            Run("tap nav_burgerIcon", "menu nav_unsentorders");
            Assert.Contains("dialog \"Error\" \"Unable to load Orders\" [Ok]", Ready("MyOrdersActivity"));
        }

        [Fact]
        public void UnsentOrdersShowOnTheBadgeAndInTheDrawerUntilTheSyncUploadsThem()
        {
            // One soup is tapped before going offline, so only the save itself happens while the
            // server can't be reached.
            OpenCartAsRetailer();
            Run("expand orderList 1", "tap orderList 1.0 ProductPlus");
            Offline(() =>
            {
                Run("tap save", "wait 1200");
                Assert.Contains("nav_badge TextView \"1\"", Run("wait 3500", "screen")); // an upload failed meanwhile
                Assert.Contains("nav_unsendingorders \"Offline order count: 1\"", Run("tap nav_burgerIcon", "wait 300", "screen"));
                Run("back");
            });

            // Once Offline returns, the background sync uploads the line. The three Untils wait
            // for each effect in turn: the server holds quantity 1, the local unsent count is 0,
            // then the badge is gone from the screen.
            Until(() => ServerOrder(101, 201).SingleOrDefault()?.Quantity == 1);
            Until(() => Storage.GetUnsentOrdersCount() == 0);
            Until(() => !Run("screen").Contains("nav_badge"));

            // Reopening the cart through the list builds new screens with their own badges.
            // BadgeSubscriptions counts them by reflection on MessageHub's private handlers field
            // and each entry's Type property, so renaming either breaks this check.
            Run("back");
            Ready("SuppliersAZActivity");
            Run("tap supplierAZRecycler 0");
            Ready("Tomato soup");
            Assert.Equal(1, BadgeSubscriptions()); // the badges of the screens left behind are let go
        }

        [Fact]
        public void OfflineTheCartAndTheZonesComeFromTheDataStoredAtLogin()
        {
            Launch();
            Login("corner", "1111", "btn_suppliersAZ");
            Ready("Spring Trade Show");
            // The device id is read from local storage, so the server can be asked whether this
            // device has reported its download.
            var device = Storage.GetDeviceId();
            // IsDeviceUptoDate turns true only once the app has posted DeviceUpdated for this id;
            // the test waits for that before counting the local tables.
            Until(() => Server("IsDeviceUptoDate/" + device) == "true");
            // These are the counts of suppliers, retailers and offer products that must be stored
            // on the device before going offline.
            Assert.Equal((7, 5, 15), (Storage.LoadAllFromLocalDbAsync<Supplier>(null).Count,
                Storage.LoadAllFromLocalDbAsync<Retailer>(null).Count, Storage.LoadAllFromLocalDbAsync<OfferProductsModel>(null).Count));

            // With the server unreachable, the zone list and both cart tabs still fill from the
            // stored data.
            Offline(() =>
            {
                Run("tap btn_suppliesbyZone");
                var zones = Ready("Zone C");
                Assert.Contains("[0] barLayout LinearLayout bg=#ffe53935 | header_title TextView \"Zone A\" | subTitle TextView \"Hall 1 - Food\"", zones);

                Run("back");
                Ready("DashboardActivity");
                Run("tap btn_suppliersAZ");
                Ready("Acme Foods");
                Run("tap supplierAZRecycler 0");
                var cart = Ready("Soup single");
                Assert.Contains("HeaderId TextView \"Crisps deal\"", cart);
                Assert.Contains("HeaderId TextView \"Christmas puddings\"", Run("tap christmasButton", "screen"));
            });
        }
    }
}
