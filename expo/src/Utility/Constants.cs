/*
 * Holds shared strings and numbers: API endpoint addresses built from one base address, local
 * storage keys, a database name, broadcast codes and an app version. The base address comes from
 * the EXPO_API_URL environment variable, with a built-in default when it is not set.
 */
namespace expo.Utility
{
    public class Constants
    {
        public Constants()
        { }

        /// <summary>
        /// Read once when the type is first used, so later changes to the variable have no effect.
        /// Static readonly fields are set in textual order, so this one must stay above every field
        /// built from it. Otherwise those fields would concatenate a null. The value needs a
        /// trailing slash: a base ending in "/api" would join as "apiData/".
        /// </summary>
        public static readonly string BaseUrl = System.Environment.GetEnvironmentVariable("EXPO_API_URL") ?? "https://api.example/api/";
        public static readonly string LoginAPI = BaseUrl + "Authorisation/Login/";

        public static readonly string BaseDataUrl = BaseUrl + "Data/";
        public static readonly string RetailerDashboard = BaseDataUrl + "RetailerDashboardData/";
        public static readonly string SupplierDashboard = BaseDataUrl + "SupplierDashboardData/";

        public static readonly string OffersModel = BaseUrl + "/";
        public static readonly string ProductsModel = BaseUrl + "/";
        public static readonly string GetRetailers = BaseDataUrl + "RetailersAll/";
        public static readonly string GetSuppliers = BaseDataUrl + "SuppliersAll/";
        public static readonly string GetAllOfferProducts = BaseDataUrl + "OfferProductsAll/";
        public static readonly string GetAllProductBarcodes = BaseDataUrl + "ProductBarcodes/";

        public static readonly string GetRetailerOrderSummary = BaseDataUrl + "RetailerOrderSummary/";
        public static readonly string GetRetailerStoresSummary = BaseDataUrl + "RetailerStoresSummary/";
        public static readonly string GetRetailerDetails = BaseDataUrl + "LookupRetailer/";
        /// <summary>
        /// Addresses ending in '?' begin a query string with whatever is appended to them.
        /// </summary>
        public static readonly string GetAllOrderlines = BaseDataUrl + "RetailerOrderSingle?";
        public static readonly string GetMyOrders = BaseDataUrl + "MyOrders?";
        public static readonly string DeleteOrder = BaseDataUrl + "DeleteOrder?";
        public static readonly string PostOrder = BaseDataUrl + "PostOrder?";
        public static readonly string PostOrderV2 = BaseDataUrl + "PostOrderV2?";
        public static readonly string IsDeviceUpToDate = BaseDataUrl + "IsDeviceUptoDate/";
        public static readonly string MarkDeviceUpdated = BaseDataUrl + "DeviceUpdated/";
        public static readonly string TestUrlOnline = BaseUrl + "Authorisation/Test/";
        /// <summary>
        /// Built from BaseUrl plus "Data/", so it starts with the same text as BaseDataUrl.
        /// </summary>
        public static readonly string TradeShowEnd = BaseUrl + "Data/TradeshowEndDate/";
        public static readonly string TermsAndConditions = BaseDataUrl + "TermsAndConditionsText";
        public static readonly string Help = BaseDataUrl + "HelpText";
        public static readonly string AcceptedTC = BaseDataUrl + "AcceptTC/";
        public static readonly string WelcomePdf = BaseDataUrl + "WelcomePdf";
        public static readonly string PrizePdf = BaseDataUrl + "PrizePdf";

        /// <summary>
        /// Key names for local storage; OrderSupport reads and writes the impersonated store under
        /// ImpersonatedUserKey.
        /// </summary>
        public static readonly string CurrentUserKey = "CURRENT_USER";
        public static readonly string ImpersonatedUserKey = "IMPERSONATED_USER";
        public static readonly string CurrentDeviceKey = "CURRENT_DEVICE";

        public static readonly string DbName = "expodb";
        public static readonly string DatafilesSync = "DATAFILE_SYNC";
        public static readonly string OrderUpdated = "ORDERS_UPDATED";
        public static readonly string BroadcastOfflineLogIn = "BROADCAST_OFFLINE_LOGIN";
        public static readonly string BroadcastUnauthorized = "BROADCAST_UNAUTHORIZED";


        public static readonly int AppVersion = 2;
    }
}
