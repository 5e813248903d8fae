/*
 * Gives the app its data over HTTP: each call hits a REST endpoint named in Constants, reads the
 * JSON body with Newtonsoft.Json and may mirror the result into the IStorageService, which is
 * resolved lazily from ServiceContainer. Most public calls first run CallAllowed, which reads the
 * stored current user and refuses the call once the tradeshow end time has passed. Every
 * HttpClient this class makes shares one static HttpClientHandler and its CookieContainer, so the
 * auth cookie that Login receives is sent by all later requests. Most replies are handled in a
 * ContinueWith on the request task: a finished request is deserialized, a fault that is401Error
 * recognises publishes a "please log in" broadcast, and anything else gives null, false or an
 * empty list. getAllDatafiles downloads the offline data sets and then marks the device as updated
 * on the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;
using Plugin.Connectivity;
using expo.Utility;
using expo.Models;

using Newtonsoft.Json;
using System.Text;
using Unity;

namespace expo.Services
{
    /// <summary>
    /// Sample online service that uses a rest endpoint to get a list of items
    /// </summary>
    public class GenericDataService : IOnlineService, IDisposable
    {
        /// <summary>
        /// timeout for http calls is 2 mins.
        /// </summary>
        TimeSpan timeout = TimeSpan.FromSeconds(120);

        /// <summary>
        /// this is the storage instance to be used in this service
        /// </summary>
        IStorageService storage = null;
        /// <summary>
        /// Resolves the storage service on first use and then reuses it. This getter is the only
        /// place that assigns the storage field, and CallAllowed reads it, so methods that call
        /// CallAllowed first can then use the storage field directly.
        /// </summary>
        IStorageService serviceStorage
        {
            get
            {
                if (storage == null)
                    storage = ServiceContainer.Current.Resolve<IStorageService>();
                return storage;
            }
        }
        /// <summary>
        /// Returns false only when a user is stored and that user's tradeshow has ended, and it
        /// publishes an unauthorized broadcast each time it refuses. With no stored user it always
        /// returns true, so calls are allowed before anyone logs in.
        /// </summary>
        public bool CallAllowed()
        {   
            var user = serviceStorage.LoadFromLocalStorage<User>(Constants.CurrentUserKey);
            if(user!=null)
            {
                // A remaining time of zero or less counts as over, so the call is refused at the
                // exact end moment as well as after it.
                if (SupportFunctions.TimeRemaining(user.TradeshowEndTimes.TradeshowEnds).TotalSeconds <= 0)
                {
                    MessageHub.Current.Publish<BroadCastMessage>(new BroadCastMessage() { Code = Constants.BroadcastUnauthorized, Message = "Tradeshow is over. You will be redirected to login" });            
                    return false;
                }
            }           
            return true;
        }

        #region Login/Logout

        /// <summary>
        /// Runs on the thread pool and posts the credentials as JSON. If the server answers, the
        /// result comes from the response. If no response arrives at all, the cached user is
        /// checked offline instead. A successful login leaves the .ASPXAUTH cookie in the shared
        /// handler, and AuthCookie and UploadOrder rely on that cookie.
        /// </summary>
        public Task<ValidationResult> Login(string UserName, int Pin, string deviceId)
        {
            return Task.Run<ValidationResult>(async() =>
            {
                ValidationResult rslt = null;
                LoginRequest request = new LoginRequest(UserName, Pin, deviceId);
                var content = SerializeClass<LoginRequest>(request);
                // Replaces the httpClient field that every other method uses. The new client is
                // built on the same static handler, so the cookies already stored are kept.
                initHttp();
                HttpResponseMessage response = null;
                // The continuation swallows faults and cancellations, so response stays null
                // whenever the request did not complete. That null is what selects the offline
                // branch below.
                await httpClient.PostAsync(Constants.LoginAPI, content).ContinueWith((t) =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        response = t.Result;
                    }
                    else if (t.Status == TaskStatus.Faulted)
                    {
                        var ex = t.Exception;
                    }
                });
                // The impersonated user is cleared on every login attempt, whether it succeeds,
                // fails or runs offline.
                OrderSupport.setImporsonatedUser(null);
                if (response != null)
                {
                    // The body is read even when the status is not a success. rslt is only
                    // assigned on a success status, so any other status leads to a null return at
                    // the end.
                    var responseContent = response.Content.ReadAsStringAsync().Result;
                    if (response.IsSuccessStatusCode)
                    {
                        rslt = JsonConvert.DeserializeObject<ValidationResult>(responseContent);
                    }
                    // If the server reports EventClosed, nothing is saved and the deserialized
                    // result is returned unchanged at the end of the method.
                    if (rslt != null && rslt.User != null && !rslt.Messages.Any(m => m == ValidationMessage.EventClosed))
                    {
                        // Since EventClosed is excluded here, this returns the same rslt object,
                        // with the User flags set to true for every check the server did not fail.
                        var amendedResult = setTermsAndActiveStatus(rslt); //set user account status based on validation error to generate tailored response
                        // The user is persisted only when the result is Valid or only lacks
                        // accepted terms. For example, a result holding just NotActivated is
                        // returned but not saved, so CurrentUser stays as it was.
                        if (rslt.Messages.Any(m => m == ValidationMessage.Valid)
                            || rslt.Messages.Any(m => m == ValidationMessage.NotAcceptedTermsConditions))
                        {
                            serviceStorage.SaveToLocalStorage<User>(Constants.CurrentUserKey, rslt.User);
                        }
                        return amendedResult;
                    }
                }
                else
                {
                    //try with offline since request did not reach server
                    var usr = this.CurrentUser;
                    // The offline login succeeds only if the name and pin both match the last
                    // stored user. Example: the stored user has Activated false and terms
                    // accepted, which gives Messages [NotActivated]. With both flags true,
                    // Messages is [Valid].
                    if (usr != null && usr.UserName == UserName && usr.Pin == Pin)
                    {
                        rslt = new ValidationResult();
                        rslt.User = usr;
                        if (!usr.Activated) rslt.Messages.Add(ValidationMessage.NotActivated);
                        if (!usr.AcceptTermsNConditions) rslt.Messages.Add(ValidationMessage.NotAcceptedTermsConditions);
                        if (rslt.Messages.Count == 0) rslt.Messages.Add(ValidationMessage.Valid);
                    }
                }
                return rslt;
            });
        }


        /// <summary>
        /// Reads from storage on every access and keeps no cached copy, so a user saved by Login is
        /// visible right away.
        /// </summary>
        public User CurrentUser
        {
            get { return serviceStorage.LoadFromLocalStorage<User>(Constants.CurrentUserKey); }
        }
        #endregion
        #region private methods

        /// <summary>
        /// Builds a UTF-8 application/json body. A plain value works too: AcceptTC passes an int,
        /// so 42 becomes the body 42.
        /// </summary>
        StringContent SerializeClass<T>(T request)
        {
            string json = JsonConvert.SerializeObject(request);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            return content;
        }
        /// <summary>
        /// Looks up the .ASPXAUTH cookie stored for BaseUrl in the shared container. It stays null
        /// until a login response has set that cookie.
        /// </summary>
        public Cookie AuthCookie
        {
            get
            {   // returns cookies  generated after successful request
                if (handler != null && handler.CookieContainer != null)
                    return handler.CookieContainer.GetCookies(new Uri(Constants.BaseUrl))[".ASPXAUTH"];
                return null;
            }
        }
        static HttpClientHandler _handler;
        /// <summary>
        /// The handler is static, so every instance and every client from initHttp shares one
        /// CookieContainer. Clients are created with disposeHandler false, so disposing a client
        /// leaves the handler and its cookies alive. Assigning a new handler only affects clients
        /// created after the assignment.
        /// </summary>
        public static HttpClientHandler handler
        {
            get
            {
                if (_handler == null) _handler = new HttpClientHandler { CookieContainer = new CookieContainer() };
                return _handler;
            }
            set { _handler = value; }
        }
        HttpClient httpClient;

        /// <summary>
        /// The client built here is used until the first Login call, which replaces it through
        /// initHttp.
        /// </summary>
        public GenericDataService()
        {
            httpClient = new HttpClient(handler, false);
            httpClient.Timeout = timeout;
        }
        /// <summary>
        /// Disposes only the current client. The shared static handler is left alive for other
        /// instances.
        /// </summary>
        public void Dispose()
        {
            httpClient.Dispose();
        }


        void initHttp()
        {
            httpClient = new HttpClient(handler, false);
            httpClient.Timeout = timeout;
        }

        

        #endregion
        #region public caller methods
        
        /// <summary>
        /// Returns a completed null task when the tradeshow is over. Otherwise the id is appended
        /// to the endpoint, for example RetailerDashboard followed by 15.
        /// </summary>
        public Task<DashboardSummary> getRetailerDashboardData(int id)
        {
            if (!CallAllowed())            
                return Task.FromResult<DashboardSummary>(null); 
                     
            var uri = Constants.RetailerDashboard + id.ToString();
            return getDashboardData(uri);            
        }
        public Task<DashboardSummary> getSupplierDashboardData(int id)
        {
            if (!CallAllowed())
                return Task.FromResult<DashboardSummary>(null);

            var uri = Constants.SupplierDashboard + id.ToString();
            return getDashboardData(uri);
        }
        /// <summary>
        /// When the call is refused, this returns an empty list rather than null. Otherwise
        /// isOnline, which makes its own test request, decides between the server and the locally
        /// stored shopping cart.
        /// </summary>
        public Task<List<OrderLine>> getOrderlineData(int supplierId, int retailerId)
        {
            if (!CallAllowed())
                return Task.FromResult<List<OrderLine>>(new List<OrderLine>());

            return Task.Run(async () =>
            {
                if (isOnline())
                {
                    // The query parameters are appended directly to the constant with no separator
                    // added here, for example supplierId=3&retailerId=7.
                    string url = Constants.GetAllOrderlines
                    + "supplierId=" + supplierId.ToString()
                    + "&retailerId=" + retailerId.ToString();

                    return await getAllOrderLines(url);
                }
                else
                {
                    // The storage field is already set at this point, because CallAllowed above
                    // read serviceStorage.
                    return storage.LoadShoppingCartOffline(supplierId, retailerId);
                }
            });
        }
        /// <summary>
        /// The local order summary is used only when the request fails for a reason other than a
        /// 401, such as a cancellation or timeout. A 401 publishes the broadcast and returns null,
        /// and an exception from the local load also gives null.
        /// </summary>
        public async Task<OrderSummary> getRetailerOrderSummary(int retailerId)
        {
            if (!CallAllowed())
                return new OrderSummary();

            string url = Constants.GetRetailerOrderSummary + retailerId.ToString();

            return await httpClient.GetStringAsync(url).ContinueWith<OrderSummary>((t) =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    var json = t.Result;
                    if (json != null) return JsonConvert.DeserializeObject<OrderSummary>(json);
                }
                else if (t.Status == TaskStatus.Faulted && t.Exception != null && is401Error(t.Exception))
                {
                    brodcastUserUnauthorizedMessage();
                }
                else
                    try
                    {
                        return storage.LoadRetailOrderSummary();
                    }
                    catch (Exception)
                    {
                        //do nothing;
                    }
                return null;
            });
        }

        /// <summary>
        /// Has no 401 handling: any failed or cancelled request returns null. A refused call
        /// returns an empty list instead.
        /// </summary>
        public async Task<List<MyStore>> getMyStoresSummary(int ownerId)
        {
            if (!CallAllowed())
                return new List<MyStore>();

            string url = Constants.GetRetailerStoresSummary + ownerId.ToString();

            return await  httpClient.GetStringAsync(url).ContinueWith<List<MyStore>>((t) =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        var json = t.Result;
                        if (json != null) return JsonConvert.DeserializeObject<List<MyStore>>(json);
                    }
                    return null;
                });
        }

        /// <summary>
        /// Shared by both dashboard calls. A recognised 401 publishes the login broadcast, and
        /// every failure returns null.
        /// </summary>
        private Task<DashboardSummary> getDashboardData(string url)
        {
            return Task.Run(async () =>
            {
                return await httpClient.GetStringAsync(url).ContinueWith<DashboardSummary>((t) =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        var json = t.Result;
                        if (json != null) return JsonConvert.DeserializeObject<DashboardSummary>(json);
                    }
                    else if (t.Status == TaskStatus.Faulted && t.Exception!=null && is401Error(t.Exception))
                    {
                        brodcastUserUnauthorizedMessage();
                    }
                    return null;
                });                

            });
        }

        /// <summary>
        /// ContinueWith hands a faulted task's error over as an AggregateException, so its inner
        /// exceptions are searched. GetStringAsync raises HttpRequestException for non-success
        /// statuses and includes the status code in the message, so a message containing 401 counts
        /// as unauthorized. An error that is not an AggregateException always gives false.
        /// </summary>
        bool is401Error(Exception exception)
        {
            // get the aggregate exception object
            if (exception != null)
            {
                var ex = exception as AggregateException;
                if (ex != null && ex.InnerExceptions != null)
                {
                    foreach (var error in ex.InnerExceptions)
                    {
                        var convertedToHttpException= error as HttpRequestException;
                        if (convertedToHttpException != null && 
                            convertedToHttpException.Message != null && 
                            convertedToHttpException.Message.Contains("401"))
                        {
                            return true;
                        }
                    }
                }
            }          
            return false;
        }

        /// <summary>
        /// The same broadcast code that CallAllowed uses, but with text asking the user to log in
        /// again.
        /// </summary>
        void brodcastUserUnauthorizedMessage()
        {
            MessageHub.Current.Publish<BroadCastMessage>(new BroadCastMessage() { Code = Constants.BroadcastUnauthorized, Message = "Device is now online. Please log in." });
        }
        /// <summary>
        /// Online means two things: the connectivity plugin reports a connection, and the test URL
        /// returns a JSON string that contains "works". The request blocks the calling thread for
        /// up to the 120 second timeout. Any exception, including a null deserialized value, gives
        /// false. The method is virtual so it can be overridden.
        /// </summary>
        public virtual bool isOnline()
        {
            if (!CrossConnectivity.Current.IsConnected) return false;

            try
            {
                var json = httpClient.GetStringAsync(Constants.TestUrlOnline).Result;
                if (json != null)
                {
                    // The body must be a JSON string literal. A bare word that is not valid JSON
                    // throws here and is caught below as offline.
                    var result = JsonConvert.DeserializeObject<string>(json);

                    if (result.Contains("works"))
                    {
                        return true;
                    }
                    else
                        return false;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Blocks while it waits for the server's end time and compares it with the current UTC
        /// time. A failed request is not caught here, so it reaches the caller as an exception.
        /// </summary>
        public bool eventClosed()
        {            
            var json = httpClient.GetStringAsync(Constants.TradeShowEnd).Result;
            if (json != null)
            {
                var tradeEnd = JsonConvert.DeserializeObject<DateTime>(json);
                return (tradeEnd <= DateTime.UtcNow);
            }
            return false;
        }
        /// <summary>
        /// Changes the passed User in place and returns the same object, or null when EventClosed
        /// is present. valResult.User must be non-null. Example: Messages [NotActivated] sets
        /// AcceptTermsNConditions to true and leaves Activated unchanged.
        /// </summary>
        public ValidationResult setTermsAndActiveStatus(ValidationResult valResult)
        {

            if (!valResult.Messages.Contains(ValidationMessage.EventClosed))
            {
                if (!valResult.Messages.Contains(ValidationMessage.NotAcceptedTermsConditions))
                    valResult.User.AcceptTermsNConditions = true;
                if (!valResult.Messages.Contains(ValidationMessage.NotActivated))
                    valResult.User.Activated = true;
            }
            else
                return null;
            return valResult;
        }
        /// <summary>
        /// The callback gets the deserialized list, which may be null, before anything is saved
        /// locally. The result is the outcome of replacing the local supplier table, and any
        /// failure returns false.
        /// </summary>
        public async Task<bool> getAllSuppliers(Action<List<Supplier>> callback)
        {
            if (!CallAllowed())
                return false;

            return await httpClient.GetStringAsync(Constants.GetSuppliers).ContinueWith<bool>((t) =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        var json = t.Result;
                        if (json != null)
                        {
                            var suppliers = JsonConvert.DeserializeObject<List<Supplier>>(json);
                            if (callback != null)
                                callback(suppliers);
                            if (suppliers != null)
                            {
                                // The local table is cleared before the new rows are written, so
                                // after this step it holds only the downloaded suppliers.
                                serviceStorage.DeleteFromLocalDb<Supplier>();
                                return serviceStorage.SaveAllToLocalDb<Supplier>(suppliers);
                            }
                        }
                    }
                    return false;
                });
        }

        /// <summary>
        /// The body is read with bool.TryParse, so only true (in any letter case) counts as up to
        /// date. Any other body, or a failed request, gives false, which makes getAllDatafiles
        /// download again.
        /// </summary>
        public Task<bool> isDeviceUptoDate(string id)
        {
            return Task.Run<bool>(async () =>
                {
                    return await httpClient.GetStringAsync(Constants.IsDeviceUpToDate + id)
                        .ContinueWith<bool>((t) =>
                        {
                            if (t.Status == TaskStatus.RanToCompletion)
                            {
                                var json = t.Result;
                                if (json != null)
                                {
                                    bool result = false;
                                    bool.TryParse(json, out result);
                                    return result;
                                }
                            }
                            return false;
                        });
                });
        }
        /// <summary>
        /// Works like getAllSuppliers without the callback: the local retailer table is replaced,
        /// and the result is whether the save succeeded.
        /// </summary>
        public async Task<bool> getAllRetailers()
        {
            if (!CallAllowed())
                return false;

            return await httpClient.GetStringAsync(Constants.GetRetailers).ContinueWith<bool>((t) =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    var json = t.Result;
                    if (json != null)
                    {
                        var retailers = JsonConvert.DeserializeObject<List<Retailer>>(json);
                        if (retailers != null)
                        {
                            serviceStorage.DeleteFromLocalDb<Retailer>();
                            return serviceStorage.SaveAllToLocalDb<Retailer>(retailers);
                        }
                    }
                }
                return false;
            });
        }
        /// <summary>
        /// Has no CallAllowed check and no continuation, so a failed request throws to the caller.
        /// It is not part of the getAllDatafiles batch.
        /// </summary>
        public async Task<bool> getAllProductCodes()
        {
            var json = await httpClient.GetStringAsync(Constants.GetAllProductBarcodes);
            var codes = JsonConvert.DeserializeObject<List<ProductBarcode>>(json);
            if (codes != null)
            {
                serviceStorage.DeleteFromLocalDb<ProductBarcode>();
                return serviceStorage.SaveAllToLocalDb<ProductBarcode>(codes);
            }
            return false;
        }

        /// <summary>
        /// Replaces the local offer products table in the same way, returning false on any failure
        /// or refused call.
        /// </summary>
        public async Task<bool> getAllOfferProducts()
        {
            if (!CallAllowed())
                return false;

            return await httpClient.GetStringAsync(Constants.GetAllOfferProducts).ContinueWith<bool>((t) =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    var json = t.Result;
                    if (json != null)
                    {
                        var offers = JsonConvert.DeserializeObject<List<OfferProductsModel>>(json);
                        if (offers != null)
                        {
                            serviceStorage.DeleteFromLocalDb<OfferProductsModel>();
                            return serviceStorage.SaveAllToLocalDb<OfferProductsModel>(offers);
                        }
                    }
                }
                return false;
            });
        }

        /// <summary>
        /// The order matters. First the tradeshow check, then the server's up-to-date flag, then
        /// the three downloads. The device is marked updated only when all three return true, and
        /// the sync message is published only when the server confirms that mark.
        /// </summary>
        public async Task getAllDatafiles()
        {
            if (!CallAllowed())
                return;

            if (await isDeviceUptoDate(storage.GetDeviceId()))
                return; //the device is up to date so don't fetch what has already been fetched...

            // Each call starts its request as soon as it is created, so the three downloads run at
            // the same time on the shared client.
            var tasks = new Task<bool>[]{
                getAllSuppliers(null),
             getAllRetailers(),
             getAllOfferProducts()
            };

            if ((await Task.WhenAll(tasks)).All(r => r == true))
            {

                if (await setDeviceUpdated(serviceStorage.GetDeviceId()))
                {
                    //all data files are up to date on device so publish sync complete message....
                    MessageHub.Current.Publish<DataSyncMessage>(new DataSyncMessage() { Code = Constants.DatafilesSync, IsSuccess = true, Message = "Data successfully sync for offline use" });
                }
            }

        }

        /// <summary>
        /// Failure handling lives in parseOrderLines, which returns null on any failure.
        /// </summary>
        async Task<List<OrderLine>> getAllOrderLines(string url)
        {
            return await httpClient.GetStringAsync(url).ContinueWith<List<OrderLine>>(parseOrderLines);

        }

        /// <summary>
        /// Posts with no body to MarkDeviceUpdated/DeviceId. It returns true only for a success
        /// status whose body parses as true. A 401 publishes the login broadcast.
        /// </summary>
        public async Task<bool> setDeviceUpdated(string DeviceId)
        {
            bool result = false;
            return await httpClient.PostAsync(Constants.MarkDeviceUpdated + "/" + DeviceId, null).ContinueWith<bool>((t) =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    var response = t.Result;
                    var json = response.Content.ReadAsStringAsync().Result;
                    if (response.IsSuccessStatusCode) { bool.TryParse(json, out result); return result; }
                }
                else if (t.Status == TaskStatus.Faulted && t.Exception != null && is401Error(t.Exception))
                {
                    brodcastUserUnauthorizedMessage();
                }
                return result;
            });
        }
        /// <summary>
        /// Posts the id as a bare JSON number. Only a success status with a body of true gives
        /// true.
        /// </summary>
        public async Task<bool> AcceptTC(int id)
        {
            StringContent content = SerializeClass<int>(id);
            bool result = false;
            return await httpClient.PostAsync(Constants.AcceptedTC, content).ContinueWith((t) =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    var response = t.Result;
                    var json = response.Content.ReadAsStringAsync().Result;
                    if (response.IsSuccessStatusCode) { bool.TryParse(json, out result);  }
                }
                else if (t.Status == TaskStatus.Faulted && t.Exception != null && is401Error(t.Exception))
                {
                    brodcastUserUnauthorizedMessage();
                }
                return result;

            });
        }

        /// <summary>
        /// The body must be a JSON string. An empty body or a failed request returns null.
        /// </summary>
        public async Task<string> getHelpText()
        {
            return await httpClient.GetStringAsync(Constants.Help).ContinueWith<string>((t) =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    string json = t.Result;
                    if (json != null && json.Length > 0)
                    {
                        var helptext = JsonConvert.DeserializeObject<string>(json);
                        return helptext;
                    }
                }
                return null;
            });
        }

        /// <summary>
        /// Failure handling and the 401 broadcast happen in parseTermsAndConditions.
        /// </summary>
        public async Task<string> getTermsAndConditions()
        {
            return await httpClient.GetStringAsync(Constants.TermsAndConditions).ContinueWith<string>(parseTermsAndConditions);
           
        }
        /// <summary>
        /// The code is appended after a slash. Failures, empty bodies and refused calls all return
        /// null, and no 401 broadcast is made here.
        /// </summary>
        public async Task<Retailer> lookupRetailer(int code)
        {
            if (!CallAllowed())
                return null;

            return await httpClient.GetStringAsync(Constants.GetRetailerDetails + "/" + code)
                .ContinueWith<Retailer>((t) =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        string json = t.Result;
                        if (json != null && json.Length > 0)
                        {
                            var retailer = JsonConvert.DeserializeObject<Retailer>(json);
                            return retailer;
                        }
                    }
                    return null;
                });
        }
        /// <summary>
        /// Only a 200 status counts as deleted. A 204, for example, gives false, and so does a
        /// cancelled request such as a timeout.
        /// </summary>
        public async Task<bool> DeleteOrder(int supplierId, int retailerId)
        {
            if (!CallAllowed())
                return false;

            string url = Constants.DeleteOrder
                         + "supplierId=" + supplierId.ToString()
                         + "&retailerId=" + retailerId.ToString();
            return await httpClient.DeleteAsync(url).ContinueWith<bool>((t) =>
                 {
                     if (t.Status == TaskStatus.Faulted)
                     {
                         if (t.Exception != null && is401Error(t.Exception))
                         {
                             brodcastUserUnauthorizedMessage();
                         }
                         return false;
                     }
                     if (t.Status != TaskStatus.RanToCompletion || t.Result.StatusCode != HttpStatusCode.OK) return false;
                     return true;
                 });
        }

        IDeviceInfoService _deviceInfoService;

        /// <summary>
        /// Resolves the device info service only if it is registered, otherwise it returns null.
        /// While the field is null, each access tries the registration check again.
        /// </summary>
        IDeviceInfoService serviceDeviceInfo
        {
            get
            {
                if (_deviceInfoService != null) return _deviceInfoService;
                if (ServiceContainer.Current.IsRegistered<IDeviceInfoService>())
                    _deviceInfoService = ServiceContainer.Current.Resolve<IDeviceInfoService>();
                return _deviceInfoService;
            }
        }
        /// <summary>
        /// Makes sure there is an auth cookie before posting. If none exists and a user is stored,
        /// it logs in again with the stored name and pin. If there is still no cookie after that,
        /// the upload is not attempted and false is returned.
        /// </summary>
        public async Task<bool> UploadOrder(List<OrderLine> lines)
        {
            if (!CallAllowed())
                return false;

            OrderModel model = new OrderModel() { OrderLines = lines };
            model.DeviceInfo = serviceDeviceInfo.getDeviceInfo();
            var content = SerializeClass<OrderModel>(model);
            var currentUser = CurrentUser;            
            // The Login result is ignored: success is detected only by the cookie appearing. Login
            // also replaces httpClient, so the post below uses the new client.
            if (AuthCookie == null && currentUser != null)
            {
                //get the cookie
                var deviceId = storage.GetDeviceId();
                await Login(currentUser.UserName, currentUser.Pin, deviceId);//this will set login cookie
            }

            if (AuthCookie != null)//only allow if this user is logged in.
            {
                return await httpClient.PostAsync(Constants.PostOrderV2, content).ContinueWith<bool>(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        var response = t.Result;
                        if (response.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            //try to login again....
                            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                            {
                                // On a 401 this logs in again synchronously, so the next upload
                                // has a fresh cookie. The current upload still returns false.
                                var deviceId = storage.GetDeviceId();  Login(currentUser.UserName, currentUser.Pin, deviceId).Wait();//this will set login cookie
                            }
                            return false;
                        }
                        if (response != null && response.Content != null)
                        {
                            bool result = false;
                            // The server confirms the upload with a body of true. Any other body
                            // is treated as failure.
                            bool.TryParse(response.Content.ReadAsStringAsync().Result, out result);
                            return result;
                        }
                    }
                    else if (t.Status == TaskStatus.Faulted && t.Exception != null && is401Error(t.Exception))
                    {
                        brodcastUserUnauthorizedMessage();
                    }
                    return false;
                });
            }
            return false;            
        }

        /// <summary>
        /// This performs the async save to local db in a non-blocking method.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public Task<bool> SaveOrder(List<OrderLine> list)
        {
            // Lines with zero or negative quantity are dropped. The rest are grouped by distinct
            // supplier and retailer pair, compared by value through the anonymous type. Example:
            // lines for (1,2), (1,2) and (1,3) are saved as two groups of 2 and 1. The task
            // returns true whenever the call is allowed.
            if (!CallAllowed())
                return Task.FromResult<bool>(false);

            return Task.Run<bool>(() =>
            {

                //hack: filter away all zero quantities in this list
                var orderlines = list.Where(ln => ln.Quantity > 0).ToList(); //quantity can be a negative value
                                                                             //now create a grouping based on supplierId and retailerId as these are unique sets of records

                var savedOrdersGrouping = orderlines.Select(ln => new { supplierId = ln.SupplierID, retailerId = ln.RetailerID }).Distinct().ToList();
                foreach (var grp in savedOrdersGrouping)
                {
                    var ordersInGroup = orderlines.Where(ln => ln.SupplierID == grp.supplierId
                    && ln.RetailerID == grp.retailerId)
                        .ToList();
                    serviceStorage.SaveOrdersToLocalDb(ordersInGroup, true, true);
                }

                return true;
            });
        }

        /// <summary>
        /// The query is built as, for example, traderId=5&amp;isRetailer=true. A non-200 status
        /// returns null, while a fault or cancellation returns an empty list, after a broadcast if
        /// the fault is a 401.
        /// </summary>
        public async Task<List<OrderProductTotal>> GetOrderSummary(int ownerId, bool isRetailer)
        {
            if (!CallAllowed())
                return new List<OrderProductTotal>();

            string url = Constants.GetMyOrders + "traderId=" + ownerId.ToString() + "&isRetailer=" + (isRetailer ? "true" : "false");
            return await httpClient.GetAsync(url).ContinueWith<List<OrderProductTotal>>((t) =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        var response = t.Result;
                        if (response.StatusCode != System.Net.HttpStatusCode.OK) return null;

                        return JsonConvert.DeserializeObject<List<OrderProductTotal>>(response.Content.ReadAsStringAsync().Result);
                    }
                    else if (t.Status == TaskStatus.Faulted && t.Exception != null && is401Error(t.Exception))
                    {
                        brodcastUserUnauthorizedMessage();
                    }
                    return new List<OrderProductTotal>();
                });
        }

        /// <summary>
        /// The body is a JSON string holding the URL. Request failures are not caught here and
        /// reach the caller.
        /// </summary>
        public async Task<string> WelcomePdfUrl()
        {
            var json = await httpClient.GetStringAsync(Constants.WelcomePdf);
            if (json != null)
            {
                return JsonConvert.DeserializeObject<string>(json);                
            }
            return null;            
        }

        /// <summary>
        /// Same pattern as WelcomePdfUrl, using the prize PDF endpoint.
        /// </summary>
        public async Task<string> PrizesPdfUrl()
        {
            var json = await httpClient.GetStringAsync(Constants.PrizePdf);
            if (json != null)
            {
                return JsonConvert.DeserializeObject<string>(json);                
            }
            return null;
        }

        /// <summary>
        /// Used as the continuation for order line requests. It returns null on any failure or
        /// empty deserialization and broadcasts on a 401.
        /// </summary>
        List<OrderLine> parseOrderLines(Task<string> t)
        {
            if (t.Status == TaskStatus.RanToCompletion)
            {
                var json = t.Result;
                if (json != null)
                {
                    var list = JsonConvert.DeserializeObject<List<OrderLine>>(json);
                    if (list != null) return list;
                }
            }
            else if (t.Status == TaskStatus.Faulted && t.Exception != null && is401Error(t.Exception))
            {
                brodcastUserUnauthorizedMessage();
            }
            return null;
        }

        /// <summary>
        /// Used as the continuation for the terms request. It expects a JSON string body, returns
        /// null on failure or an empty body, and broadcasts on a 401.
        /// </summary>
        string parseTermsAndConditions(Task<string> t)
        {
            if (t.Status == TaskStatus.RanToCompletion)
            {
                var json = t.Result;
                if (json != null && json.Length > 0)
                {
                    var terms = JsonConvert.DeserializeObject<string>(json);
                    return terms;
                }
            }
            else if (t.Status == TaskStatus.Faulted && t.Exception != null && is401Error(t.Exception))
            {
                brodcastUserUnauthorizedMessage();
            }
            return null;
        }

        #endregion
    }
}
