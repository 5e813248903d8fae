/*
 * Drives the dashboards, the supplier lists, the CB code lookup and the group owner's stores
 * through AppDriver, as a user would, and checks the printed screens. Orders are placed in one of
 * two ways: through the cart followed by SaveAndSync, which waits until the local unsent count is
 * zero, or straight through IOnlineService.UploadOrder. The server's totals then feed the screens
 * under test. Some tests change shared state that later steps read: ExpoServer.Current.EventEnd
 * before login, and OrderSupport's impersonated user before the group owner signs in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using expo.Models;
using expo.Services;
using Unity;
using Xunit;

namespace expo.Tests
{
    /// <summary>
    /// Jobs 7 to 10 and 16 on the device engine against a fresh server stand-in: the dashboards, the
    /// supplier lists and the group owner's stores, driven as a person does. Supplier 101 (Acme Foods,
    /// zone A) offers crisps (cart group 0, 10 cases earn 2 free) and soup (group 1); its seasonal tab holds a pudding.
    /// </summary>
    [Collection("app")]
    public class DashboardJobsTests
    {
        /// <summary>
        /// The background tag of a highlighted row: a supplier with ordered cases in Suppliers A-Z,
        /// or the chosen store in My Stores. Rows without it print a different tag.
        /// </summary>
        const string Highlight = "bg=#647ed321";

        /// <summary>
        /// Takes one dump of the current screen, with no wait for any text to appear.
        /// </summary>
        static string Screen() => Device.Run("screen");

        /// <summary>The list row printed for the given position, e.g. "[1]".</summary>
        static string Row(string screen, string position) => screen.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(position + " ")) ?? "";

        /// <summary>Logs in and waits for the dashboard's totals from the server (its progress dialog is gone then).</summary>
        static string Login(string name, string pin) => AppDriver.Login(name, pin, "txt_winterTotal TextView \"€");

        /// <summary>
        /// Taps Save in the cart, waits until the background sync has sent the lines (it may take a
        /// cycle or two: it re-logs in on a 401), then goes back to the list.
        /// </summary>
        static void SaveAndSync()
        {
            // Tap and wait print nothing when all goes well, so any output fails the test here.
            Assert.Equal("", AppDriver.Run("tap save", "wait 1500").Trim());
            var storage = ServiceContainer.Current.Resolve<IStorageService>();
            // Polls every 100 ms for up to 20 s. The loop itself asserts nothing, so a sync that
            // never finishes shows up in the screen checks that follow.
            for (var end = DateTime.UtcNow.AddSeconds(20); storage.GetUnsentOrdersCount() > 0 && DateTime.UtcNow < end;) Thread.Sleep(100);
            // Back from the cart lands on Suppliers A-Z, since every caller opened the cart from
            // there.
            AppDriver.Run("back");
            AppDriver.Ready("SuppliersAZActivity");
        }

        /// <summary>Opens the cart of the first supplier in A-Z (Acme Foods) from the dashboard.</summary>
        static void OpenAcmeCart()
        {
            // Row 0 is Acme Foods because the A-Z list is sorted by name; Ready on Crisps deal
            // waits for its first offer.
            AppDriver.Run("tap btn_suppliersAZ");
            AppDriver.Ready("Acme Foods");
            AppDriver.Run("tap supplierAZRecycler 0");
            AppDriver.Ready("Crisps deal");
        }

        [Fact]
        public void RetailerDashboardCountsDownAndShowsTheServersTotalsOfAnOrderPlaced()
        {
            AppDriver.Launch();
            // Set before Login, since the login response carries EventEnd as the countdown's end;
            // 30 h 30 min ahead reads 30 in the hour field.
            ExpoServer.Current.EventEnd = DateTime.UtcNow.AddHours(30).AddMinutes(30);
            Login("corner", "1111");
            var screen = AppDriver.Ready("tradeshowCountdownHour TextView \"30\"");
            Assert.Contains("headerLabel TextView \"Spring Trade Show\"", screen);
            Assert.Contains("tradeshowCountdownHour TextView \"30\"", screen);
            // No order has been placed yet, so the trade show total starts at €0.
            Assert.Contains("txt_tradeShowTotal TextView \"€0\"", screen);

            OpenAcmeCart();
            // Ten salted crisps at 9.50 make €95 and earn 2 free; two puddings on the seasonal tab
            // make €48.
            AppDriver.Run(new[] { "expand orderList 0" }.Concat(Enumerable.Repeat("tap orderList 0.1 ProductPlus", 10)).ToArray());
            AppDriver.Run("tap christmasButton", "expand orderList 0", "tap orderList 0.0 ProductPlus", "tap orderList 0.0 ProductPlus");
            SaveAndSync();
            AppDriver.Run("back");
            // Back from A-Z returns to the dashboard, and Ready waits there until its totals read
            // €95.
            screen = AppDriver.Ready("€95");

            Assert.Contains("txt_tradeShowTotal TextView \"€95\"", screen);
            // Each tab counts distinct supplier and retailer pairs, so all of Acme Foods' lines
            // for this shop make 1 order.
            Assert.Contains("txt_tradeshowCases TextView \"1 orders\"", screen);
            Assert.Contains("txt_winterTotal TextView \"€48\"", screen);
            Assert.Contains("txt_christmasCases TextView \"1 orders\"", screen);
            Assert.Contains("txt_FreeProducts TextView \"2\"", screen);

            // The two order tabs: each opens My Orders on its own tab (the white button).
            AppDriver.Run("tap btn_tradeShowOrders");
            Assert.Contains("buttonTradeShow Button \"Trade Show\" bg=#ffffffff", AppDriver.Ready("MyOrdersActivity"));
            AppDriver.Run("back");
            AppDriver.Ready("DashboardActivity");
            AppDriver.Run("tap txt_christmasCases");
            Assert.Contains("buttonChristmas Button \"Seasonal\" bg=#ffffffff", AppDriver.Ready("MyOrdersActivity"));
        }

        [Fact]
        public void SupplierLooksUpARetailerByCbCodeAndOpensItsCart()
        {
            AppDriver.Launch();
            // A supplier's dashboard shows a welcome and no lookup result until a code is
            // searched.
            var screen = Login("acme", "1234");
            Assert.Contains("txt_supplierMessage TextView \"Welcome Acme Foods\"", screen);
            Assert.DoesNotContain("selectRetailer", screen);

            // 5001 is Corner Shop's CB code; the result replaces the welcome with the shop's name
            // and address.
            AppDriver.Run("type searchEntry 5001", "tap btn_Search");
            screen = AppDriver.Ready("selectRetailer");
            Assert.Contains("text_LookupResults TextView \"Corner Shop\\n1 Main Street, \\nKilkenny, \\nCo. Kilkenny\"", screen);
            Assert.DoesNotContain("txt_supplierMessage", screen);

            AppDriver.Run("tap selectRetailer");
            screen = AppDriver.Ready("Crisps deal");
            // Selecting the retailer opens its cart straight away, titled with the retailer's
            // name.
            Assert.StartsWith("ShoppingCartActivity", screen);
            Assert.Contains("toolbar_title TextView \"Corner Shop\"", screen);
        }

        /// <summary>
        /// Three failing codes: one that isn't a number, one no retailer has, and one whose
        /// retailer isn't activated. Each gives its own Lookup alert.
        /// </summary>
        [Theory]
        [InlineData("abc", "invalid CB Code")]
        [InlineData("9999", "could not find retailer")]
        [InlineData("5005", "Retailer has not been activated.")]
        public void SupplierLookupErrorsShowTheirAlertAndOkClearsTheSearch(string code, string message)
        {
            AppDriver.Launch();
            Login("acme", "1234");

            AppDriver.Run("type searchEntry " + code, "tap btn_Search");
            var screen = AppDriver.Ready("dialog \"Lookup\"");
            Assert.Contains($"dialog \"Lookup\" \"{message}\" [Ok]", screen);
            Assert.DoesNotContain("selectRetailer", screen);

            // Ok clears the search box and hides its clear button.
            AppDriver.Run("button Ok");
            screen = Screen();
            Assert.Contains("searchEntry EditText \"\"", screen);
            Assert.DoesNotContain("btn_clearSearch", screen);
        }

        [Fact]
        public async Task SuppliersAZShowsTotalsAndZoneColoursSearchesJumpsAndOpensTheCart()
        {
            AppDriver.Launch();
            Login("corner", "1111");
            // The line is uploaded straight through IOnlineService, without the cart. 4 cases of
            // juice at 14.40 make 57.60, printed as 57.6.
            var line = new OrderLine { SupplierID = 107, RetailerID = 201, OfferID = 8, OfferProductId = 81, ProductName = "Orange juice 12x1l", Price = 14.40m, Quantity = 4 };
            Assert.True(await ServiceContainer.Current.Resolve<IOnlineService>().UploadOrder(new List<OrderLine> { line }));

            AppDriver.Run("tap btn_suppliersAZ");
            var screen = AppDriver.Ready("Zest Juices");
            var names = Regex.Matches(screen, "supplierText TextView \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToList();
            // The names must already be in A-Z order, so sorting them changes nothing.
            Assert.Equal(names.OrderBy(n => n).ToList(), names);
            Assert.Equal(6, names.Count);
            // Zest Juices, the last of 6, is highlighted for its order and keeps its zone's colour
            // bar; Acme Foods in row 0 has no order and is not highlighted.
            var zest = Row(screen, "[5]");
            Assert.Contains("Zest Juices", zest);
            Assert.StartsWith("[5] " + Highlight + " | supplierColor ImageView bg=#ff43a047", zest);
            Assert.Contains("quantityText TextView \"4\" | casesFreeText TextView \"0\" | euroPriceText TextView \"57.6", zest);
            Assert.StartsWith("[0] bg=#ffffffff | supplierColor ImageView bg=#ffe53935", Row(screen, "[0]"));

            // Tapping sz and then mr scrolls the list, and the dump's top value changes to 4 and
            // then 3.
            Assert.Contains("supplierAZRecycler RecyclerView top=4", AppDriver.Run("tap sz", "screen"));
            Assert.Contains("supplierAZRecycler RecyclerView top=3", AppDriver.Run("tap mr", "screen"));

            // Typing DR leaves only Bright Drinks, shown unhighlighted because it has no order
            // yet.
            AppDriver.Run("type inputSearch DR");
            screen = AppDriver.Ready("clearSearch");
            Assert.Single(Regex.Matches(screen, "supplierText"));
            Assert.Contains("[0] bg=#ffffffff | supplierColor ImageView bg=#ff43a047 | supplierText TextView \"Bright Drinks\"", screen);

            AppDriver.Run("tap supplierAZRecycler 0");
            screen = AppDriver.Ready("Cola mix");
            Assert.Contains("toolbar_title TextView \"Bright Drinks\"", screen);
            // Six taps go on Cola mix's row 0.1.
            AppDriver.Run(new[] { "expand orderList 0" }.Concat(Enumerable.Repeat("tap orderList 0.1 ProductPlus", 6)).ToArray());
            SaveAndSync(); // back on the search, the row shows the new quantity
            screen = AppDriver.Ready("quantityText TextView \"6\"");
            Assert.Single(Regex.Matches(screen, "supplierText"));

            // Clearing the search brings back all 6 suppliers.
            AppDriver.Run("tap clearSearch");
            Assert.Equal(6, Regex.Matches(Screen(), "supplierText").Count);
        }

        [Fact]
        public void SuppliersByZoneExpandIntoTheirSuppliersAndATapOpensTheCart()
        {
            AppDriver.Launch();
            Login("corner", "1111");

            // The zones open collapsed: headers with their colour and hall, but no supplier cells.
            AppDriver.Run("tap btn_suppliesbyZone");
            var screen = AppDriver.Ready("Zone C");
            Assert.Contains("[0] barLayout LinearLayout bg=#ffe53935 | header_title TextView \"Zone A\" | subTitle TextView \"Hall 1 - Food\"", screen);
            Assert.DoesNotContain("CellTitleTextView", screen);

            // Zone A expands into its three suppliers, rows 0.0 to 0.2, each with the zone's
            // colour bar.
            AppDriver.Run("expand orderList 0");
            screen = Screen();
            Assert.Contains("[0.0] bg=#ffffffff | barView ImageView bg=#ffe53935 | CellTitleTextView TextView \"Acme Foods\"", screen);
            Assert.Contains("[0.2] bg=#ffffffff | barView ImageView bg=#ffe53935 | CellTitleTextView TextView \"Meadow Dairy\"", screen);
            Assert.DoesNotContain("[0.3]", screen);

            // Expanding another zone closes the one before.
            AppDriver.Run("expand orderList 1");
            screen = Screen();
            Assert.DoesNotContain("[0.0]", screen);
            Assert.Contains("[1.1] bg=#ffffffff | barView ImageView bg=#ff43a047 | CellTitleTextView TextView \"Zest Juices\"", screen);

            // Row 1.1 is Zest Juices, and tapping it opens that supplier's cart.
            AppDriver.Run("tap orderList 1.1");
            screen = AppDriver.Ready("Juice bundle");
            Assert.Contains("toolbar_title TextView \"Zest Juices\"", screen);

            // Back on the zones, a tap opens one cart: back from it returns to the zones.
            AppDriver.Run("back");
            AppDriver.Ready("Zone C");
            AppDriver.Run("expand orderList 1", "tap orderList 1.1");
            AppDriver.Ready("Juice bundle");
            AppDriver.Run("back");
            Assert.StartsWith("SupplierByZoneActivity", AppDriver.Ready("Zone C"));
        }

        [Fact]
        public void GroupOwnerPicksAStoreInMyStoresAndItsOrdersGoToThatStore()
        {
            AppDriver.Launch();
            OrderSupport.setImporsonatedUser(null); // a new device: no store chosen yet
            Login("groupmart", "9999");

            // Until a store is chosen the supplier lists are refused.
            AppDriver.Run("tap btn_suppliersAZ");
            // The refusal comes as an error alert with Messages.impersonateShopNotSelected; Ok
            // closes it before the drawer opens My Stores.
            Assert.Contains("dialog \"Error\" \"" + Messages.impersonateShopNotSelected + "\" [Ok]", Screen());
            AppDriver.Run("button Ok", "tap nav_burgerIcon", "menu nav_mystores");
            var screen = AppDriver.Ready("Group Mart South");
            Assert.Contains("[0] bg=#ffffffff | txt_my_store_name TextView \"Group Mart North\"", screen);

            // A store tap asks for confirmation, giving the store's CB code and name. No leaves
            // nothing chosen, so no row is highlighted and getImpersonatedUser still returns null.
            AppDriver.Run("tap my_store_recycler 0");
            Assert.Contains("dialog \"Attention\" \"Place orders as 5003\\nGroup Mart North?\" [Ok] [No]", Screen());
            AppDriver.Run("button No");
            Assert.DoesNotContain(Highlight, Screen());
            Assert.Null(OrderSupport.getImpersonatedUser());

            AppDriver.Run("tap my_store_recycler 1");
            Assert.Contains("Place orders as 5004\\nGroup Mart South?", Screen());
            // Ok chooses Group Mart South, so its row is highlighted and North's is not.
            AppDriver.Run("button Ok");
            screen = Screen();
            Assert.StartsWith("[1] " + Highlight + " | txt_my_store_name TextView \"Group Mart South\"", Row(screen, "[1]"));
            Assert.StartsWith("[0] bg=#ffffffff", Row(screen, "[0]"));

            // An order placed now belongs to the chosen store, as the server's store totals show.
            AppDriver.Run("back");
            AppDriver.Ready("DashboardActivity");
            Assert.Contains("  nav_az \"Suppliers A-Z\"", AppDriver.Run("tap nav_burgerIcon", "screen")); // shown again
            AppDriver.Run("back");
            OpenAcmeCart();
            // One soup at 11.00 is saved while South is the chosen store.
            AppDriver.Run("expand orderList 1", "tap orderList 1.0 ProductPlus");
            SaveAndSync();
            AppDriver.Run("back");
            AppDriver.Ready("DashboardActivity");
            AppDriver.Run("tap nav_burgerIcon", "menu nav_mystores");
            // My Stores takes its per-store totals from the server: South now has 1 case and 11.0,
            // North none.
            screen = AppDriver.Ready("euro_price TextView \"11");
            Assert.Contains("txt_my_store_name TextView \"Group Mart South\" | txt_my_store_cases_ordered TextView \"1\" | txt_my_store_cases_free TextView \"0\" | txt_my_store_euro_price TextView \"11.0\"", screen);
            Assert.Contains("txt_my_store_name TextView \"Group Mart North\" | txt_my_store_cases_ordered TextView \"0\"", screen);

            // With the server down the stores can't load, and the screen is not left blocked.
            AppDriver.Run("back");
            AppDriver.Ready("DashboardActivity");
            AppDriver.Offline(() =>
            {
                AppDriver.Run("tap nav_burgerIcon", "menu nav_mystores");
                Assert.StartsWith("MyStoresActivity", AppDriver.Ready("MyStoresActivity"));
            });
        }
    }
}
