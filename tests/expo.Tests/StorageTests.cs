/*
 * Tests CouchBaseDataService on its own, without the app or the server. It covers records, order
 * lines, offline views built from stored suppliers and offers, preference storage and resetting
 * the database. Open builds a service on the database named by the per-test field, so calling Open
 * again reopens the same data, which the reopening test relies on. Preferences live in a
 * dictionary reached through the save and load delegates. The class is not in the "app"
 * collection, so its tests may run alongside others, and the unique names keep them from sharing a
 * database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Couchbase.Lite;
using expo.Models;
using Xunit;

namespace expo.Tests
{
    /// <summary>
    /// The storage service over the local database, joined as ApplicationSupport.RegisterServices does:
    /// a database opened with CouchbaseDatabaseSupport's options, device preferences as delegates.
    /// Every test gets its own database name in the test data folder.
    /// </summary>
    public class StorageTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so this name gives every test its
        /// own database.
        /// </summary>
        readonly string name = "expo-" + Guid.NewGuid().ToString("N");
        readonly Dictionary<string, string> prefs = new Dictionary<string, string>();
        readonly IStorageService store;

        public StorageTests() { store = Open(); }

        IStorageService Open()
        {
            // Both storage plugins are registered before the manager's storage type is set and a
            // ForestDB database is opened.
            Couchbase.Lite.Storage.CustomSQLite.Plugin.Register();
            Couchbase.Lite.Storage.ForestDB.Plugin.Register();
            var manager = Manager.SharedInstance;
            manager.StorageType = "ForestDB";
            var db = manager.OpenDatabase(name, new DatabaseOptions { Create = true, StorageType = StorageEngineTypes.ForestDB });
            return new CouchBaseDataService(() => db, (k, v) => prefs[k] = v, k => prefs.TryGetValue(k, out var v) ? v : null);
        }

        /// <summary>
        /// Every line costs 2.5 and is named after its offer, so assertions can tell the lines
        /// apart by name.
        /// </summary>
        static OrderLine Line(int sup, int ret, int offer, int qty, bool synced = false) =>
            new OrderLine { SupplierID = sup, RetailerID = ret, OfferID = offer, Quantity = qty, Price = 2.5m, Name = "Offer " + offer, IsSynced = synced };

        /// <summary>
        /// Product id 0 marks the free-stock entry. Every other field is fixed, so the cart test
        /// can check each value that gets copied.
        /// </summary>
        static OfferProductsModel Offered(int sup, int offer, int product) => new OfferProductsModel
        {
            SupplierId = sup, OfferId = offer, OfferName = "Deal " + offer, OfferDescription = "Desc", OfferPrice = 12.75m, ProductId = product,
            ProductCode = "P" + product, ProductName = "Product " + product, MinQuantity = 2, MaxQuantity = 20, StepQuantity = 2,
            FreeStockQualifyingQuantity = 10, FreeStockQuantity = 1, IsFreeStock = product == 0, IsSeasonal = true
        };

        [Fact]
        public void RecordsAreSavedLoadedByKeyAndDeleted()
        {
            Assert.True(store.SaveToLocalDbAsync(new Retailer { Id = 7, CBCode = "CB7", Name = "Corner Shop", Activated = true }));
            Assert.True(store.SaveAllToLocalDb(new List<Supplier> { new Supplier { Id = 1, CBCode = "S1", Name = "Acme" }, new Supplier { Id = 2, CBCode = "S2", Name = "Best" } }));

            var retailer = store.LoadFromLocalDbAsync<Retailer>("CB7");
            // ObjectType reads back as the record's type name.
            Assert.Equal((7, "Corner Shop", true, "Retailer"), (retailer.Id, retailer.Name, retailer.Activated, retailer.ObjectType));
            Assert.Equal("Best", store.LoadFromLocalDbAsync<Supplier>("S2").Name);
            Assert.Equal(2, store.LoadAllFromLocalDbAsync<Supplier>(null).Count);
            // A missing key gives null from both loads, not an empty list.
            Assert.Null(store.LoadFromLocalDbAsync<Supplier>("S9"));
            Assert.Null(store.LoadAllFromLocalDbAsync<Supplier>("S9"));

            // A download replaces the stored records of its type: all are deleted, then saved anew.
            Assert.True(store.DeleteFromLocalDb<Supplier>("S1"));
            Assert.Equal("S2", store.LoadAllFromLocalDbAsync<Supplier>(null).Single().CBCode);
            // Called with no key, the delete removes every supplier while the retailer stays.
            Assert.True(store.DeleteFromLocalDb<Supplier>());
            Assert.Null(store.LoadAllFromLocalDbAsync<Supplier>(null));
            Assert.NotNull(store.LoadFromLocalDbAsync<Retailer>("CB7"));
        }

        [Fact]
        public void OrderLinesAreReplacedPerSupplierAndRetailerAndCountedUntilSynced()
        {
            Assert.True(store.SaveOrdersToLocalDb(new List<OrderLine> { Line(1, 2, 10, 4, true), Line(1, 2, 11, 6, true) }, true, true));
            Assert.True(store.SaveOrdersToLocalDb(new List<OrderLine> { Line(3, 2, 30, 2) }, true, true));
            // Saving again replaces that pair's lines and leaves the other pair's.
            Assert.True(store.SaveOrdersToLocalDb(new List<OrderLine> { Line(1, 2, 12, 8) }, true, true));
            var lines = store.LoadOrdersFromLocalDb(1, 2);
            // The replacing save leaves only offer 12, and its IsSynced reads false, as it was
            // given.
            Assert.Equal((12, 8, 2.5m, "Offer 12", false), (lines.Single().OfferID, lines[0].Quantity, lines[0].Price, lines[0].Name, lines[0].IsSynced));
            Assert.Single(store.LoadOrdersFromLocalDb(3, 2));
            // The unsent lines are offer 12 and offer 30, both saved unsynced.
            Assert.Equal(2, store.GetUnsent().Count);
            Assert.Equal(2, store.GetUnsentOrdersCount());

            // The sync marks lines synced by saving them without resetting the flag.
            var sent = store.LoadOrdersFromLocalDb(1, 2);
            sent.ForEach(l => l.IsSynced = true);
            Assert.True(store.SaveOrdersToLocalDb(sent, true, false));
            // Only offer 30, under supplier 3, is left unsent.
            Assert.Equal(30, store.GetUnsent().Single().OfferID);
            Assert.Equal(1, store.GetUnsentOrdersCount());

            // Deleting the supplier 3, retailer 2 pair removes the last unsent line and leaves the
            // other pair untouched.
            Assert.True(store.DeleteOrdersFromLocaDb(3, 2));
            Assert.Empty(store.LoadOrdersFromLocalDb(3, 2));
            Assert.Equal(0, store.GetUnsentOrdersCount());
            Assert.Single(store.LoadOrdersFromLocalDb(1, 2));
        }

        [Fact]
        public void OfflineSummaryAndCartComeFromStoredOffersAndSuppliers()
        {
            store.SaveAllToLocalDb(new List<Supplier>
            {
                new Supplier { Id = 1, CBCode = "S1", Name = "Acme", ZoneId = 5, Header = "Zone A", SubHeader = "Hall 1", Color = "#ff0000" },
                new Supplier { Id = 2, CBCode = "S2", Name = "Best", ZoneId = 5, Header = "Zone A", SubHeader = "Hall 1", Color = "#ff0000" },
                new Supplier { Id = 3, CBCode = "S3", Name = "Cook", ZoneId = 6, Header = "Zone B", SubHeader = "Hall 2", Color = "#00ff00" },
            });
            // Offers exist only for suppliers 1 and 2, so supplier 3 is left out of the summary
            // orders, while its zone 6 still appears among the zones.
            store.SaveAllToLocalDb(new List<OfferProductsModel> { Offered(1, 10, 100), Offered(1, 10, 101), Offered(2, 20, 200) });

            var summary = store.LoadRetailOrderSummary();
            Assert.Equal(new[] { (1, "Acme", 5), (2, "Best", 5) }, summary.Orders.Select(o => (o.SupplierID, o.SupplierName, o.ZoneId)).OrderBy(o => o.Item1));
            Assert.Equal(new[] { (5, "Zone A", "#ff0000"), (6, "Zone B", "#00ff00") }, summary.Zones.Select(z => (z.Id, z.Header, z.Color)).OrderBy(z => z.Item1));

            // Retailer 9 has no stored data. The cart is built from supplier 1's offered products,
            // with the retailer id filled in and a quantity of 0.
            var cart = store.LoadShoppingCartOffline(1, 9);
            Assert.Equal(new[] { 100, 101 }, cart.Select(l => l.OfferProductId).OrderBy(i => i));
            var line = cart[0];
            // Each line copies the offer's fields: offer 10, price 12.75, minimum 2, maximum 20,
            // step 2, and 1 free case per 10.
            Assert.Equal((10, 1, 9, "Deal 10", "Desc", 12.75m, 2, 20, 2, 10, 1, true, 0),
                (line.OfferID, line.SupplierID, line.RetailerID, line.Name, line.Description, line.Price, line.MinQuantity, line.MaxQuantity,
                 line.StepQuantity, line.FreeStockQualifyingQuantity, line.FreeStockQuantity, line.IsSeasonal, line.Quantity));
        }

        [Fact]
        public void LocalStorageGoesThroughTheDeviceDelegates()
        {
            Assert.True(store.SaveToLocalStorage(Utility.Constants.ImpersonatedUserKey, new MyStore { RetailerId = 4, CBCode = 44 }));
            // The stored value is text that holds the CBCode 44.
            Assert.Contains("44", prefs[Utility.Constants.ImpersonatedUserKey]);
            Assert.Equal(4, store.LoadFromLocalStorage<MyStore>(Utility.Constants.ImpersonatedUserKey).RetailerId);
            // A key that was never saved loads as null.
            Assert.Null(store.LoadFromLocalStorage<MyStore>("missing"));

            var id = store.GetDeviceId();
            // The device id parses as a GUID and stays the same across calls.
            Assert.True(Guid.TryParse(id, out _));
            Assert.Equal(id, store.GetDeviceId());
        }

        [Fact]
        public void DataSurvivesReopeningUntilTheDatabaseIsReset()
        {
            store.SaveOrdersToLocalDb(new List<OrderLine> { Line(1, 2, 10, 4) }, true, true);
            store.SaveToLocalDbAsync(new Supplier { Id = 1, CBCode = "S1", Name = "Acme" });

            // Opening with the same name reopens the data saved above.
            var reopened = Open();
            Assert.Equal(4, reopened.LoadOrdersFromLocalDb(1, 2).Single().Quantity);
            Assert.Equal("Acme", reopened.LoadFromLocalDbAsync<Supplier>("S1").Name);

            Assert.True(reopened.ResetDatabase());
            // The reset deletes the database files, which are found by name in the couchbase
            // folder under the EXPO_DEVICE_DATA directory.
            Assert.Empty(Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("EXPO_DEVICE_DATA"), "couchbase"), name + "*"));
            Assert.Empty(Open().LoadOrdersFromLocalDb(1, 2));
            // After the reset the same service still saves, into a new empty database of the same
            // name, which a fresh Open can see.
            Assert.True(reopened.SaveToLocalDbAsync(new Supplier { Id = 2, CBCode = "S2" }));
            Assert.Null(reopened.LoadFromLocalDbAsync<Supplier>("S1"));
            Assert.NotNull(Open().LoadFromLocalDbAsync<Supplier>("S2"));
        }
    }
}
