/*
 * Declares the local persistence contract: values saved and loaded by a string code, generic
 * records and lists in a local database, and order lines kept per supplier and retailer pair, with
 * queries for unsent orders and the device id. Also defines the OfferStatus enum.
 */
using expo.Models;
using System.Collections.Generic;

namespace expo
{
  public interface IStorageService
  {
    // Define methods in here that the implementation methods will need to fullfil
    bool ResetDatabase();
    bool SaveToLocalStorage<T>(string code, T record);

    T LoadFromLocalStorage<T>(string code);

    bool SaveToLocalDbAsync<T>(T record);

    bool SaveAllToLocalDb<T>(IList<T> list);

    List<OrderLine> LoadOrdersFromLocalDb(int supplierid, int retailerid);

    bool SaveOrdersToLocalDb(List<OrderLine> list, bool deleteExisting, bool resetSynced);

    bool DeleteOrdersFromLocaDb(int supplierid, int retailerid);

    T LoadFromLocalDbAsync<T>(string key);

    ICollection<T> LoadAllFromLocalDbAsync<T>(string Key);

    /// <summary>
    /// key defaults to null, so callers may omit it.
    /// </summary>
    bool DeleteFromLocalDb<T>(string key = null);

    string GetDeviceId();

    int GetUnsentOrdersCount();

    List<OrderLine> GetUnsent();

    OrderSummary LoadRetailOrderSummary();

    List<OrderLine> LoadShoppingCartOffline(int supplierId, int retailerId);

    bool isSavingOrder();
  }

  public enum OfferStatus
  {
    Unqualified ,
    Qualified ,
    Normal 
  }
}
