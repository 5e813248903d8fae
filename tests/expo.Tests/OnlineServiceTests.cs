/*
 * Exercises GenericDataService directly, without screens. It is wired to a newly named ForestDB
 * database and to a dictionary that holds the device preferences. The constructor restarts the
 * shared server and registers storage, the online service and device info in ServiceContainer, so
 * both the service field and any later Online() call resolve with these registrations. Tests log
 * in, read and write through the service, then check the server's answers and what landed in the
 * local store. Dispose drops the MessageHub subscriptions this instance made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Couchbase.Lite;
using expo.Models;
using expo.Services;
using expo.Utility;
using Unity;
using Xunit;

namespace expo.Tests
{
    /// <summary>
    /// GenericDataService as the app registers it (storage over the local database, the online service,
    /// device info), against the server stand-in restarted for each test with its seed and no orders.
    /// Seed users: corner/1111 retailer 201, village/2222 has not accepted the terms, newleaf/5555 not
    /// activated; supplier 101 offers crisps (10 cases earn 2 free) and a seasonal pudding.
    /// </summary>
    [Collection("app")]
    public class OnlineServiceTests : IDisposable
    {
        /// <summary>
        /// The store's save and load delegates write to and read from this dictionary, and a key
        /// that is not present reads as null.
        /// </summary>
        readonly Dictionary<string, string> prefs = new Dictionary<string, string>();
        readonly IStorageService store;
        readonly GenericDataService service;

        /// <summary>
        /// Fixed device values, so any call that reports the device sends known data.
        /// </summary>
        public class TestDevice : IDeviceInfoService
        {
            public DeviceInfoModel getDeviceInfo() => new DeviceInfoModel { Platform = "Android", Device = "Test[Phone]", Version = "9" };
        }

        public OnlineServiceTests()
        {
            TestSetup.EnsureServer();
            // Stopping and then starting the server gives each test the seed state with no orders.
            ExpoServer.Current.Stop();
            ExpoServer.Start(TestSetup.ServerUrl, false);
            GenericDataService.handler = null; // no sign-in cookie from an earlier test
            // The ForestDB plugin has to be registered before a database can be opened with that
            // storage type.
            Couchbase.Lite.Storage.ForestDB.Plugin.Register();
            // A new GUID in the name means no data carries over from one test to the next.
            var db = Manager.SharedInstance.OpenDatabase("online-" + Guid.NewGuid().ToString("N"), new DatabaseOptions { Create = true, StorageType = StorageEngineTypes.ForestDB });
            store = new CouchBaseDataService(() => db, (k, v) => prefs[k] = v, k => prefs.TryGetValue(k, out var v) ? v : null);
            ServiceContainer.Current.RegisterInstance<IStorageService>(store);
            // Registered as a type rather than an instance, so each resolve builds a new
            // GenericDataService; the unauthorised test relies on this.
            ServiceContainer.Current.RegisterType<IOnlineService, GenericDataService>();
            ServiceContainer.Current.RegisterType<IDeviceInfoService, TestDevice>();
            service = Online();
        }

        /// <summary>
        /// Unsubscribes every handler this instance added, so one test's handlers never receive the
        /// next test's messages.
        /// </summary>
        public void Dispose() => MessageHub.Current.Unsubscribe(this);

        static GenericDataService Online() => (GenericDataService)ServiceContainer.Current.Resolve<IOnlineService>();

        [Theory]
        [InlineData("corner", 1111, false, ValidationMessage.Valid)]
        [InlineData("corner", 1112, false, ValidationMessage.InValid)]
        [InlineData("newleaf", 5555, false, ValidationMessage.NotActivated)]
        [InlineData("village", 2222, false, ValidationMessage.NotAcceptedTermsConditions)]
        [InlineData("corner", 1111, true, ValidationMessage.EventClosed)]
        public async Task Login_gives_the_servers_outcome_and_keeps_only_the_users_it_lets_in(string name, int pin, bool over, ValidationMessage expected)
        {
            if (over) ExpoServer.Current.EventEnd = DateTime.UtcNow.AddMinutes(-1);
            var result = await service.Login(name, pin, store.GetDeviceId());

            Assert.Equal(expected, result.Messages.Single());
            Assert.Equal(expected == ValidationMessage.Valid, result.isValid());
            // Users refused for a wrong pin, for not being activated or for a closed event are not
            // kept. A user who still has to accept the terms is kept, along with a cookie.
            var letIn = expected == ValidationMessage.Valid || expected == ValidationMessage.NotAcceptedTermsConditions;
            Assert.Equal(letIn ? name : null, service.CurrentUser?.UserName);
            Assert.Equal(letIn, service.AuthCookie != null);
            // eventClosed reflects the server's event end, so it is true only in the last row.
            Assert.Equal(over, service.eventClosed());
        }

        [Fact]
        public async Task Offline_login_lets_in_only_the_stored_user_with_its_pin()
        {
            Assert.True((await service.Login("corner", 1111, store.GetDeviceId())).isValid());
            ExpoServer.Current.Stop();
            try
            {
                var offline = await service.Login("corner", 1111, store.GetDeviceId());
                // Offline, the stored user comes back as Valid with its id, 201.
                Assert.Equal((ValidationMessage.Valid, 201), (offline.Messages.Single(), offline.User.Id));
                // Offline refusals return null instead of a result with a message, both for a
                // wrong pin and for a user other than the stored one.
                Assert.Null(await service.Login("corner", 1112, store.GetDeviceId()));
                Assert.Null(await service.Login("village", 2222, store.GetDeviceId()));
            }
            finally { ExpoServer.Start(TestSetup.ServerUrl, false); }
        }

        [Fact]
        public async Task Unsent_lines_are_uploaded_by_the_sync_counted_by_the_server_and_deleted()
        {
            Assert.True((await service.Login("corner", 1111, store.GetDeviceId())).isValid());
            var lines = await service.getOrderlineData(101, 201);
            Assert.Equal(5, lines.Count);
            // Ten cases reach the qualifying quantity, which puts 2 free cases on the line for
            // product 13.
            OrderSupport.AmmendOrder(lines, lines.Single(l => l.OfferProductId == 11), 10); // earns 2 free on line 13
            OrderSupport.AmmendOrder(lines, lines.Single(l => l.OfferProductId == 31), 2); // seasonal
            // The saved lines count as one unsent order for the supplier 101, retailer 201 pair.
            Assert.True(await service.SaveOrder(lines));
            Assert.Equal(1, store.GetUnsentOrdersCount());

            using (var sync = new BackgroundService(store, service))
            {
                sync.Start(1000);
                // Waits at most 100 × 100 ms for the background sync to bring the unsent count to
                // zero. Leaving the using block disposes the sync.
                for (int i = 0; i < 100 && store.GetUnsentOrdersCount() > 0; i++) Thread.Sleep(100);
            }
            // Three lines are stored, all synced: the crisps, the free line and the pudding. The
            // two offers left at zero are not among them.
            Assert.Equal(new[] { true, true, true }, store.LoadOrdersFromLocalDb(101, 201).Select(l => l.IsSynced));

            var dash = await service.getRetailerDashboardData(201);
            // The order holds 10 crisp cases at 95 and 2 puddings at 48. TotalPrice is expected to
            // be 95, the pudding is counted in the seasonal figures, and the 2 free cases are
            // counted on their own.
            Assert.Equal((95m, 1, 48m, 1, 2), (dash.TotalPrice, dash.TotalOrders, dash.SeasonalPrice, dash.SeasonalOrders, dash.TotalFreeCases));
            Assert.Equal(95m, (await service.getSupplierDashboardData(101)).TotalPrice);
            var mine = (await service.GetOrderSummary(201, true)).OrderBy(t => t.ProductText).Select(t => (t.TraderName, t.ProductText, t.Quantity, t.QuantityFree, t.TotalPrice, t.isSeasonal));
            Assert.Equal(new[] { ("Acme Foods", "Christmas pudding 6x454g", 2, 0, 48m, true), ("Acme Foods", "Salted crisps 24x50g", 10, 2, 95m, false) }, mine);
            // Sorted by offer product id, the server's lines read 10 on product 11, the 2 free on
            // product 13 and 2 on the seasonal product 31, with the other two at 0.
            Assert.Equal(new[] { 10, 0, 2, 0, 2 }, (await service.getOrderlineData(101, 201)).OrderBy(l => l.OfferProductId).Select(l => l.Quantity));

            // Deleting the pair's order on the server clears both the dashboard total and the
            // summary.
            Assert.True(await service.DeleteOrder(101, 201));
            Assert.Equal(0m, (await service.getRetailerDashboardData(201)).TotalPrice);
            Assert.Empty(await service.GetOrderSummary(201, true));
        }

        [Fact]
        public async Task Datafiles_fill_the_local_database_once_and_mark_the_device_updated()
        {
            var device = store.GetDeviceId();
            // A device that has not downloaded yet is told to refresh its data.
            Assert.True((await service.Login("corner", 1111, device)).NeedsDataRefresh);
            DataSyncMessage synced = null;
            MessageHub.Current.Subscribe<DataSyncMessage>(this, m => synced = m);

            await service.getAllDatafiles();
            // The download's outcome is read from the DataSyncMessage it publishes.
            Assert.True(synced?.IsSuccess);
            Assert.True(await service.isDeviceUptoDate(device));
            Assert.False((await service.Login("corner", 1111, device)).NeedsDataRefresh);
            // Seed counts: 7 suppliers, and 5 cart lines for supplier 101 with retailer 201, built
            // offline from the stored offers.
            Assert.Equal(7, store.LoadAllFromLocalDbAsync<Supplier>(null).Count);
            Assert.Equal(("Corner Shop", true), (store.LoadFromLocalDbAsync<Retailer>("5001").Name, store.LoadFromLocalDbAsync<Retailer>("5001").Activated));
            Assert.Equal(5, store.LoadShoppingCartOffline(101, 201).Count);
            Assert.Equal("#E53935", store.LoadRetailOrderSummary().Zones.Single(z => z.Id == 1).Color);

            // Up to date: a second call downloads nothing.
            store.DeleteFromLocalDb<Supplier>();
            await service.getAllDatafiles();
            Assert.Null(store.LoadAllFromLocalDbAsync<Supplier>(null));
        }

        [Fact]
        public async Task Unauthorised_answer_and_an_event_over_publish_the_unauthorised_broadcast()
        {
            var got = new List<BroadCastMessage>();
            MessageHub.Current.Subscribe<BroadCastMessage>(this, m => { lock (got) got.Add(m); });
            Assert.True((await service.Login("corner", 1111, store.GetDeviceId())).isValid());

            GenericDataService.handler = null; // the sign-in cookie is gone
            // A service resolved after clearing the handler has no cookie, yet its CurrentUser
            // still comes from the store.
            var signedOut = Online();
            Assert.Null(await signedOut.getRetailerDashboardData(201));
            Assert.Null(await signedOut.getOrderlineData(101, 201));
            // Each refused call publishes its own broadcast, so two calls give two messages.
            Assert.Equal(2, got.Count(m => m.Code == Constants.BroadcastUnauthorized));

            // The stored user's event is over: no call is made, the same broadcast tells of it.
            var user = signedOut.CurrentUser;
            // The end time is read from the stored user, so the changed user has to be saved back
            // before the next call will see it.
            user.TradeshowEndTimes.TradeshowEnds = DateTime.Now.AddMinutes(-1);
            store.SaveToLocalStorage(Constants.CurrentUserKey, user);
            Assert.Null(await signedOut.getSupplierDashboardData(101));
            Assert.Contains("over", got.Last(m => m.Code == Constants.BroadcastUnauthorized).Message);
        }

        [Fact]
        public async Task Product_codes_are_stored_one_per_barcode_and_replaced_on_download()
        {
            Assert.True((await service.Login("corner", 1111, store.GetDeviceId())).isValid());
            // Downloading twice must not double the records, because the second download replaces
            // the first and leaves 14.
            Assert.True(await service.getAllProductCodes());
            Assert.True(await service.getAllProductCodes());
            Assert.Equal(14, store.LoadAllFromLocalDbAsync<ProductBarcode>(null).Count);
            // Product AC100 has two barcodes, and each is stored as its own record under supplier
            // 101.
            Assert.Equal(new[] { "5011111000011", "5011111000028" },
                store.LoadAllFromLocalDbAsync<ProductBarcode>("101").Where(b => b.product_code == "AC100").Select(b => b.ean_code).OrderBy(e => e));
        }
    }
}
