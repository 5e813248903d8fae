/*
 * Declares the server-facing contract: login returning a ValidationResult, dashboard and order
 * summaries, downloads of suppliers, retailers and offer products, saving, uploading and deleting
 * orders, and text or PDF URLs. Connectivity and event state are exposed as synchronous checks,
 * and the logged-in user through CurrentUser.
 */
using System;
using System.Collections.Generic;
using expo.Models;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace expo.Services
{
  public interface IOnlineService
  {
    Task<ValidationResult> Login(string UserName, int Pin, string DeviceId);

    Task<DashboardSummary> getRetailerDashboardData(int id);

    Task<DashboardSummary> getSupplierDashboardData(int id);


    bool isOnline();

    bool eventClosed();

    /// <summary>
    /// The supplier list is delivered through the callback; the task result carries only a bool.
    /// </summary>
    Task<bool> getAllSuppliers(Action<List<Supplier>> suppliers);
    Task<bool> getAllRetailers();

    Task<bool> getAllOfferProducts();

    Task getAllDatafiles();

    Task<List<OrderLine>> getOrderlineData(int supplierId, int retailerId);

    Task<OrderSummary> getRetailerOrderSummary(int retailerId);

    Task<List<MyStore>> getMyStoresSummary(int ownerId);

    Task<Retailer> lookupRetailer(int code);

    Task<bool> setDeviceUpdated(string DeviceId);

    Task<bool> AcceptTC(int id);

    Task<string> getTermsAndConditions();
    Task<string> getHelpText();

    User CurrentUser
    {
      get;
    }

    Task<bool> isDeviceUptoDate(string id);

    Task<bool> DeleteOrder(int supplierId, int retailerId);

    Task<bool> SaveOrder(List<OrderLine> lines);

    Task<bool> UploadOrder(List<OrderLine> lines);

    Task<List<OrderProductTotal>> GetOrderSummary(int TraderId, bool isRetailer);
    Task<string> WelcomePdfUrl();
    Task<string> PrizesPdfUrl();
  }
}
