/*
 * Keeps app records in a Couchbase Lite database and small JSON values in device storage, both
 * reached through delegates passed to the constructor. Every database operation first goes through
 * setupDb, which fetches the database and registers one map view per record type, named after the
 * upper-cased class name. Records are saved as dictionaries of their properties, one new document
 * per save. To load them, the code queries a view, filters the rows in memory and rebuilds each
 * document into an object by reflection. Order saves raise a volatile flag while they run and
 * publish an OrderUpdatedMessage on MessageHub once they succeed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Microsoft.AppCenter.Crashes;
using System.Reflection;
using expo.Utility;
using expo.Models;
using Newtonsoft.Json;
using Couchbase.Lite;

namespace expo
{
    public class CouchBaseDataService : IStorageService
	{
        /// <summary>
        /// Called on every setupDb, so each operation works on whatever database the delegate
        /// returns at that moment.
        /// </summary>
        Func<Database> getDbDelegate;
		string unsentOrdersViewName = "UNSENT_ORDERS";
        /// <summary>
        /// Passed as the version string to every SetMap; Couchbase Lite rebuilds a view's index
        /// when this string changes, so it must be bumped whenever a map function changes.
        /// </summary>
        int mappingVersion = 11;

        /// <summary>
        /// True only while SaveOrdersToLocalDb is running; volatile so other threads polling
        /// isSavingOrder see the change.
        /// </summary>
        public volatile bool _isSavingOrder = false;

		public CouchBaseDataService(Func<Database> getDatabase, Action<string, string> saveToDevice, Func<string, string> retrieveFromDevice)
		{
			getDbDelegate = getDatabase;
			SaveToDeviceDelegate = saveToDevice;
			RetrieveFromDeviceDelegate = retrieveFromDevice;
		}

        /// <summary>
        /// Reads properties through typeof(T), not the runtime type, so a derived object passed as
        /// its base type loses the derived-only properties. Values are stored as they are, without
        /// conversion.
        /// </summary>
        Dictionary<string, object> objectToDictionary<T>(T instance)
        {
            var doc = new Dictionary<string, object>();
            var props = typeof(T).GetRuntimeProperties();
            if (props != null)
            {
                foreach (var p in props)
                {
                    doc.Add(p.Name, p.GetValue(instance));
                }
            }
            return doc;
        }
     
        /// <summary>
        /// Builds a T with its parameterless constructor and copies each stored value whose key
        /// matches a property name, converting it with Convert.ChangeType. A value that fails to
        /// convert is skipped and the property keeps its constructor default; for example, a stored
        /// null for an int property throws inside ChangeType and leaves 0. If T cannot be created
        /// at all, default(T) is returned.
        /// </summary>
        T convertToObject<T>(Document doc)
        {
            try
            {
                T instance = Activator.CreateInstance<T>();
                if (doc != null && doc.Properties != null)
                {
                    IDictionary<string, object> props = doc.Properties;
                    //set the properties of the new instance by reading the doc's IDictionary item 
                    var publicProps = typeof(T).GetRuntimeProperties();
                    if (publicProps != null)
                    {
                        foreach (var property in publicProps)
                        {
                            try
                            {
                                if (props.ContainsKey(property.Name))
                                {
                                    object value = null;
                                    props.TryGetValue(property.Name, out value);
                                    // Convert.ChangeType cannot target Nullable<X> directly, so
                                    // for an int? property the value is converted to int instead.
                                    var t = IsNullableType(property.PropertyType) ? Nullable.GetUnderlyingType(property.PropertyType) : property.PropertyType;
                                    object safeValue = Convert.ChangeType(value, t);
                                    property.SetValue(instance, safeValue);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                return instance;
            }
            catch (Exception)
            {
                return default(T);
            }
        }
        /// <summary>
        /// True only for a closed Nullable&lt;X&gt; such as int?; false for other generics such as
        /// List&lt;int&gt;.
        /// </summary>
        static bool IsNullableType(Type type) => type.IsConstructedGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        /// <summary>
        /// Re-registers all views on each call, so any query that follows finds its view mapped.
        /// </summary>
        Database setupDb()
        {
            var db = getDbDelegate();
            setupViews(db);
            return db;
        }
        /// <summary>
        /// May be null; the storage methods check for that before calling.
        /// </summary>
        Func<string, string> RetrieveFromDeviceDelegate { get; set; }
        Action<string, string> SaveToDeviceDelegate { get; set; }

        #region Save
        /// <summary>
        /// Runs synchronously and always creates a new document, so saving the same record twice
        /// stores two copies.
        /// </summary>
        public bool SaveToLocalDbAsync<T>(T record)
        {
            var db = setupDb();
            var revision = saveDocument(db, record);
            return isSaveSuccess(revision);
        }
        /// <summary>
        /// A save counts as successful only when the returned revision carries a non-blank document
        /// Id.
        /// </summary>
        bool isSaveSuccess(SavedRevision revision)
        {
            return revision.Id != null && revision.Id.Trim().Length > 0;
        }
        SavedRevision saveDocument<T>(Database db, T record)
        {
            var doc = db.CreateDocument();
            // Every stored document expires 24 hours after it is written and is then purged by
            // Couchbase Lite.
            doc.ExpireAfter(new TimeSpan(24, 0, 0));
            var props = objectToDictionary(record);
            return doc.PutProperties(props);
        }
        /// <summary>
        /// Saves all records in one transaction and returns false if any revision lacks an Id; a
        /// false result from the delegate makes Couchbase Lite roll back the transaction. An empty
        /// list returns true.
        /// </summary>
        public bool SaveAllToLocalDb<T>(IList<T> list)
        {
            var db = setupDb();
            return db.RunInTransaction(() =>
            {
                bool result = true;
                foreach (var r in list)
                {
                    var revision = saveDocument(db, r);
                    result &= isSaveSuccess(revision);
                }
                return result;
            });
        }
        #endregion

        #region  orders
        /// <summary>
        /// Explicit interface member, so it can only be called through IStorageService. It returns
        /// an empty list, never null, when nothing matches.
        /// </summary>
        List<OrderLine> IStorageService.LoadOrdersFromLocalDb(int supplierid, int retailerid)
        {
            var orders = new List<OrderLine>();
            var db = setupDb();
            var stored = findAndConvertOrderlines(db, supplierid, retailerid);
            if (stored != null)
            {
                foreach (var o in stored)
                {
                    orders.Add(o);
                }
            }
            return orders;
        }

        public bool isSavingOrder()
        {
            return (_isSavingOrder);
        }

		/// <summary>
		/// Returns true without any work for a null or empty list. Returns false if saving fails or
		/// anything throws, and the flag is cleared in every case.
		/// </summary>
		public bool SaveOrdersToLocalDb(List<OrderLine> list, bool deleteExisting, bool resetSynced)
        {
            bool success = false;
            if (list == null || list.Count == 0)
                return true;
            try
            {
                _isSavingOrder = true;
                if (deleteExisting)
                {
                    // Only the first line's supplier and retailer are used, so the list is
                    // expected to hold a single supplier/retailer pair; the result of the delete
                    // is ignored.
                    DeleteOrdersFromLocaDb(list.First().SupplierID, list.First().RetailerID);
                }
                if (resetSynced == true)
                {
                    // Mutates the caller's OrderLine objects, not copies.
                    foreach (var line in list)
                    {
                       line.IsSynced = false;
                    }
                }
                success = SaveAllToLocalDb(list);

                if (success == true)
                {
                    // The message is published on a thread-pool task, so subscribers run off the
                    // caller's thread and this method returns without waiting for them.
                    var notifyUpdate = new Task(() =>
                    {
                        MessageHub.Current.Publish(new OrderUpdatedMessage() { Message = "new orders added" });
                    });
                    notifyUpdate.Start();
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
            finally
            {
                _isSavingOrder = false;
            }
            return false;
        }

        /// <summary>
        /// Deletes, in one transaction, every order line whose view key and value match both IDs.
        /// Returns true when there are none, and false only if an exception is thrown.
        /// </summary>
        public bool DeleteOrdersFromLocaDb(int supplierid, int retailerid)
        {
            try
            {
                var db = setupDb();
                var records = findOrderlines(db, supplierid, retailerid);
                if (records != null)
                {
                   return db.RunInTransaction(() =>
                    {
                        records.ForEach(d =>
                        {
                            d.Document.Delete();
                        });
                        return true;
                    });
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        #endregion

        #region Delete
        /// <summary>
        /// A null or blank key deletes every record in T's view. The transaction result is ignored,
        /// so true means only that nothing threw.
        /// </summary>
        public bool DeleteFromLocalDb<T>(string key)
        {
            try
            {
                var db = setupDb();
                var records = findRecords<T>(db, key);
                if (records != null)
                {
                    db.RunInTransaction(() =>
                    {
                        records.ForEach(d =>
                        {
                            d.Document.Delete();
                        });
                        return true;
                    });
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        #endregion

        #region Load
        /// <summary>
        /// The key here is a document id, not a view key.
        /// </summary>
        T loadByKey<T>(Database db, string key)
        {
            var doc = db.GetDocument(key);
            return convertToObject<T>(doc);
        }
        /// <summary>
        /// Returns the first match in view order. A blank key therefore yields the first record of
        /// that type, and default(T) is returned when there is none.
        /// </summary>
        public T LoadFromLocalDbAsync<T>(string key)
        {
            var list = LoadAllFromLocalDbAsync<T>(key);
            if (list != null && list.Count > 0)
                return list.First();
            else
                return default(T);
        }
        /// <summary>
        /// Runs the whole ORDERLINE view and filters in memory. The row key is SupplierID and the
        /// row value is RetailerID, both parsed as int; for example, key "12" and value "7" match
        /// (12, 7). Non-numeric or non-positive IDs never match, so asking for 0 returns an empty
        /// list.
        /// </summary>
        List<QueryRow> findOrderlines(Database db, int supplierId, int retailerid)
        {
            var lines = new List<QueryRow>();
            var viewName = viewName<OrderLine>();
            var view = db.GetView(viewName);
            var query = view.CreateQuery();
            var query_result = query.Run();
            if (query_result != null)
            {
                query_result.ToList().ForEach(row =>
                {
                    if (row.Key != null && row.Value != null)
                    {
                        int sup = 0;
                        int ret = 0;
                        int.TryParse(row.Key.ToString(), out sup);
                        int.TryParse(row.Value.ToString(), out ret);
                        if (sup > 0 && ret > 0 && sup == supplierId && ret == retailerid)
                        {
                            lines.Add(row);
                        }
                    }
                });
            }
            return lines;
        }

        /// <summary>
        /// The UNSENT_ORDERS view keys each order line by its IsSynced value. Rows with a null key
        /// are skipped, and each remaining row is loaded by document id unless its key parses as
        /// true. Any exception is swallowed, and the lines loaded so far are returned.
        /// </summary>
        public System.Collections.Generic.List<OrderLine> GetUnsent()
        {
            var loaded = new List<OrderLine>();
            try
            {
                var db = setupDb();
                var view = db.GetView(unsentOrdersViewName);
                var query = view.CreateQuery();
                var query_result = query.Run();
                if (query_result != null)
                {
                    query_result.ToList().ForEach(row =>
                   {
                       if (row.Key != null)
                       {
                           bool synced = false;
                           // TryParse accepts "True" or "False" in any case; a key that does not
                           // parse leaves synced false, so that line counts as unsent.
                           bool.TryParse(row.Key.ToString(), out synced);
                           if (!synced)
                           {
                               var doc = loadByKey<OrderLine>(db, row.DocumentId);
                               if (doc != null)
                               {
                                   loaded.Add(doc);
                               }
                           }
                       }
                   });
                }
            }
            catch (Exception e)
            {
            }
            return loaded;
        }

        public int GetUnsentOrdersCount()
        {
            var unsentOrders = GetUnsent();
            // Counts distinct supplier/retailer pairs, not lines; unsent lines for (1,2), (1,2)
            // and (1,3) give 2. Anonymous types compare by value, which makes Distinct work.
            return unsentOrders == null ? 0 : unsentOrders.Select(ln => new { supId = ln.SupplierID, retId = ln.RetailerID}).Distinct().Count();
        }

        /// <summary>
        /// Loads each matching row's document in row order; returns null only when findOrderlines
        /// does.
        /// </summary>
        List<OrderLine> findAndConvertOrderlines(Database db, int supplierId, int retailerid)
        {
            var found = findOrderlines(db, supplierId, retailerid);
            if (found != null)
            {
                var lines = new List<OrderLine>();
                found.ForEach(ln =>
                {
                    var line = loadByKey<OrderLine>(db, ln.DocumentId);
                    lines.Add(line);
                });
                return lines;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Uses the view named after T. A null or blank key returns every row; otherwise a row is
        /// kept only when its key's text equals the key exactly, case included. A
        /// CouchbaseLiteException gives null, while no matches give an empty list, and callers
        /// treat these two cases differently.
        /// </summary>
        List<QueryRow> findRecords<T>(Database db, string key)
        {
            var viewName = viewName<T>();
            var view = db.GetView(viewName);
            var query = view.CreateQuery();
            List<QueryRow> found = new List<QueryRow>();
            try
            {
                var results = query.Run();
                if (results != null)
                {
                    results.ToList().ForEach(r =>
                     {
                         if (key == null || key.Trim().Length == 0 || key == r.Key.ToString())
                         {
                             found.Add(r);
                         }
                     });
                }
                return found;
            }
            catch (CouchbaseLiteException e)
            {
            }
            return null;
        }
        /// <summary>
        /// Returns null when the query failed, otherwise one converted object per row.
        /// </summary>
        List<T> findAndConvert<T>(Database db, string key)
        {
            var found = findRecords<T>(db, key);
            if (found != null)
            {
                var records = new List<T>();
                found.ForEach(l =>
                {
                    var rc = loadByKey<T>(db, l.DocumentId);
                    records.Add(rc);
                });
                return records;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// OrderLine becomes "ORDERLINE", matching a name registered in setupViews; a type without
        /// a registration gets a view with no map.
        /// </summary>
        string viewName<T>()
        {
            var name = typeof(T).Name;
            return name.ToUpper();
        }

        /// <summary>
        /// Each map keeps only documents whose ObjectType equals a class name, the value
        /// BaseDbRecord sets, so records without that property are never indexed. Keys are:
        /// UserName for users, CBCode for suppliers and retailers, OfferId for offers, SupplierID
        /// with RetailerID as value for order lines, and supplier_code with product_code as value
        /// for barcodes.
        /// </summary>
        void setupViews(Database db)
        {
            db.GetView("USER").SetMap((doc, emit) =>
            {
                if (doc.ContainsKey("ObjectType") && doc["ObjectType"].ToString() == "User")
                {
                    emit((string)doc["UserName"], null);
                }

            }, mappingVersion.ToString());
            db.GetView("SUPPLIER").SetMap((doc, emit) =>
            {
                if (doc.ContainsKey("ObjectType") && doc["ObjectType"].ToString() == "Supplier")
                {
                    emit((string)doc["CBCode"], null);
                }
            }, mappingVersion.ToString());
            db.GetView("RETAILER").SetMap((doc, emit) =>
            {
                if (doc.ContainsKey("ObjectType") && doc["ObjectType"].ToString() == "Retailer")
                {
                    emit((string)doc["CBCode"], null);
                }
            }, mappingVersion.ToString());
            db.GetView("OFFERPRODUCTSMODEL").SetMap((doc, emit) =>
            {
                if (doc.ContainsKey("ObjectType") && doc["ObjectType"].ToString() == "OfferProductsModel")
                {
                    emit(doc["OfferId"], null);
                }
            }, mappingVersion.ToString());
            db.GetView("ORDERLINE").SetMap((doc, emit) =>
            {
                if (doc.ContainsKey("ObjectType") && doc["ObjectType"].ToString() == "OrderLine")
                {
                    // The key/value layout findOrderlines depends on when matching supplier and
                    // retailer.
                    emit(doc["SupplierID"], doc["RetailerID"]);
                }
            }, mappingVersion.ToString());
            db.GetView("PRODUCTBARCODE").SetMap((doc, emit) =>
            {
                if (doc.ContainsKey("ObjectType") && doc["ObjectType"].ToString() == "ProductBarcode")
                {
                    emit(doc["supplier_code"], doc["product_code"]);
                }
            }, mappingVersion.ToString());
            // Indexes the same OrderLine documents a second time, keyed by their sync flag, for
            // GetUnsent.
            db.GetView(unsentOrdersViewName).SetMap((doc, emit) =>
            {
                if (doc.ContainsKey("ObjectType") && doc["ObjectType"].ToString() == "OrderLine")
                {
                    emit(doc["IsSynced"], null);
                }
            }, mappingVersion.ToString());
        }
        /// <summary>
        /// Returns null, not an empty collection, when nothing is found or the query failed, so
        /// callers must check for null.
        /// </summary>
        public ICollection<T> LoadAllFromLocalDbAsync<T>(string key)
        {
            var db = setupDb();
            var result = findAndConvert<T>(db, key);
            if (result != null && result.Count > 0)
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns default(T) when there is no delegate, the stored text is blank, or the JSON does
        /// not deserialize to T.
        /// </summary>
        public T LoadFromLocalStorage<T>(string code)
        {
            if (RetrieveFromDeviceDelegate != null)
            {
                var value = RetrieveFromDeviceDelegate(code);
                if (value != null && value.Trim().Length > 0)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<T>(value);
                    }
                    catch(Exception)
                    {
                    }
                }
            }
            return default(T);
        }
        #endregion

        #region Save Local File
        /// <summary>
        /// Returns true even when there is no delegate and nothing is written.
        /// </summary>
        public bool SaveToLocalStorage<T>(string code, T record)
        {
            var json = JsonConvert.SerializeObject(record);
            if (SaveToDeviceDelegate != null)
            {
                SaveToDeviceDelegate(code, json);
            }
            return true;
        }
        #endregion

        /// <summary>
        /// The first call generates a GUID and stores it as JSON; it is serialized as a quoted
        /// string, so later calls read it back as that same text.
        /// </summary>
        public string GetDeviceId()
        {
            var currentID = LoadFromLocalStorage<string>(Constants.CurrentDeviceKey);
            if (currentID != null && currentID.Trim().Length > 0)
            {
                return currentID;
            }
            else
            {
                var generateUID = Guid.NewGuid();
                if (SaveToLocalStorage(Constants.CurrentDeviceKey, generateUID))
                {
                    return generateUID.ToString();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Deletes the whole database; later calls get whatever database getDbDelegate returns
        /// next.
        /// </summary>
        public bool ResetDatabase()
        {
            var db = setupDb();
            db.Delete();
            return true;
        }

        /// <summary>
        /// load the suppliers that have offers stored in the DB, together with the zones of all stored suppliers
        /// </summary>
        /// <returns>OrderSummary</returns>
        public OrderSummary LoadRetailOrderSummary()
        {
            var db = setupDb();
            var summary = new OrderSummary() { Orders = new List<RetailerOrder>(), Zones = new List<SupplierZone>() };
            var allOffered = findAndConvert<OfferProductsModel>(db, null);
            var suppliers = findAndConvert<Supplier>(db, null);
            if (allOffered != null && allOffered.Count > 0)
            {
                // One summary row per distinct SupplierId among the stored offers, with zeroed
                // totals. The name and zone come from the matching stored supplier, or are empty
                // and 0 when there is none.
                allOffered.GroupBy(o => o.SupplierId).Select(g => new { SupplierId = g.Key }).ForEach(o =>
                {
                    var matching = suppliers.Where(s => s.Id == o.SupplierId).FirstOrDefault();
                    summary.Orders.Add(new RetailerOrder()
                    {
                        SupplierID = o.SupplierId,
                        SupplierName = matching != null ? matching.Name : string.Empty,
                        TotalPrice = 0,
                        Quantity = 0,
			QuantityFree = 0,
                        ZoneId = matching != null ? matching.ZoneId : 0
                    });
                });

                // Zones are built from every stored supplier, not only those with offers, and only
                // when offers exist; otherwise the summary keeps empty lists. Max picks the
                // greatest value in each zone, so differing headers or colours among a zone's
                // suppliers collapse to one.
                var orderedZones = suppliers.GroupBy(s => s.ZoneId).Select(g => new SupplierZone
                {
                    SubHeader = g.Max(z => z.SubHeader),
                    Color = g.Max(z => z.Color),
                    Header = g.Max(z => z.Header),
                    Id = g.Key
                });

                summary.Zones = orderedZones.ToList();
            }
            return summary;
        }

        /// <summary>
        /// Turns each stored offer of the supplier into an unsynced order line with quantity 0 for
        /// the given retailer, copying the offer's limits and free-stock settings.
        /// </summary>
        public System.Collections.Generic.List<OrderLine> LoadShoppingCartOffline(int supplierId, int retailerId)
        {
            var stored = new System.Collections.Generic.List<OrderLine>();
            var db = setupDb();
            var loadedFiltered = findAndConvert<OfferProductsModel>(db, null).Where(s => s.SupplierId == supplierId).ToList();
            if (loadedFiltered != null)
            {
                loadedFiltered.ForEach(o => {
                    stored.Add(new OrderLine
                    {
                        OfferID = o.OfferId,
                        Description = o.OfferDescription,
                        FreeStockQualifyingQuantity = o.FreeStockQualifyingQuantity,
                        FreeStockQuantity = o.FreeStockQuantity,
                        IsFreeStock = o.IsFreeStock,
                        IsSeasonal = o.IsSeasonal,
                        IsSynced = false,
                        MaxQuantity = o.MaxQuantity,
                        MinQuantity = o.MinQuantity,
                        Name = o.OfferName,
                        OfferProductId = o.ProductId,
                        Price = o.OfferPrice,
                        ProductCode = o.ProductCode,
                        ProductName = o.ProductName,
                        Quantity = 0,
                        RetailerID = retailerId,
                        StepQuantity = o.StepQuantity,
                        SupplierID = supplierId
                    });
                });
            }
            return stored;
        }
    }
}
