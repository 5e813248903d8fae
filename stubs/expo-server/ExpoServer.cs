// A working replacement of the expo web API (not available here): each address GenericDataService calls, answered from seed.json and the orders posted to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using expo;
using expo.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

public class ExpoServer
{
    /// <summary>The server started last, so a test can reach the one it runs against.</summary>
    public static ExpoServer Current;
    public WebApplication App;
    /// <summary>The event's end, UTC; a test may move it.</summary>
    public DateTime EventEnd;

    // Addresses under Data/ that the login screen calls before anyone signs in.
    static readonly string[] Open = { "HelpText", "WelcomePdf", "PrizePdf", "TradeshowEndDate" };
    readonly Seed seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
    readonly Dictionary<string, int> sessions = new Dictionary<string, int>(); // .ASPXAUTH value -> user id
    readonly HashSet<string> updatedDevices = new HashSet<string>();
    readonly List<OrderLine> orders = new List<OrderLine>();
    readonly SemaphoreSlim gate = new SemaphoreSlim(1); // one request at a time over the state above

    /// <summary>Starts the server on url (e.g. http://127.0.0.1:5080); the event ends the seed's hours from now, or ended an hour ago.</summary>
    public static ExpoServer Start(string url, bool eventOver)
    {
        var s = new ExpoServer();
        s.EventEnd = DateTime.UtcNow.AddHours(eventOver ? -1 : s.seed.EventHours);
        s.seed.Suppliers.ForEach(p => { var z = s.seed.Zones.First(x => x.Id == p.ZoneId); p.Header = z.Header; p.SubHeader = z.SubHeader; p.Color = z.Color; });
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.ClearProviders();
        s.App = builder.Build();
        s.App.Urls.Add(url);
        s.Map(s.App);
        s.App.StartAsync().Wait();
        return Current = s;
    }

    public void Stop()
    {
        App.StopAsync().Wait();
        App.DisposeAsync().AsTask().Wait();
    }

    void Map(WebApplication app)
    {
        app.Use(async (c, next) =>
        {
            // The app sends some paths with a doubled slash (LookupRetailer//code, DeviceUpdated//id).
            c.Request.Path = new PathString(Regex.Replace(c.Request.Path.Value, "//+", "/"));
            await gate.WaitAsync();
            try
            {
                var path = c.Request.Path.Value.TrimEnd('/');
                if (path.StartsWith("/api/Data/", StringComparison.OrdinalIgnoreCase) && !Open.Contains(path.Substring(10), StringComparer.OrdinalIgnoreCase)
                    && !sessions.ContainsKey(c.Request.Cookies[".ASPXAUTH"] ?? ""))
                    c.Response.StatusCode = 401;
                else
                    await next();
            }
            finally { gate.Release(); }
        });
        app.UseRouting();

        app.MapPost("/api/Authorisation/Login", async (HttpRequest q) => J(Login(await Body<LoginRequest>(q), q.HttpContext.Response)));
        app.MapGet("/api/Authorisation/Test", () => J("works"));
        const string d = "/api/Data/";
        app.MapGet(d + "RetailerDashboardData/{id:int}", (int id) => J(Dashboard(l => StoresOf(id).Contains(l.RetailerID))));
        app.MapGet(d + "SupplierDashboardData/{id:int}", (int id) => J(Dashboard(l => l.SupplierID == id)));
        app.MapGet(d + "RetailersAll", () => J(seed.Retailers));
        app.MapGet(d + "SuppliersAll", () => J(seed.Suppliers));
        app.MapGet(d + "OfferProductsAll", () => J(seed.Offers.SelectMany(o => o.Products.Select(p => new OfferProductsModel
        {
            SupplierId = o.SupplierId, OfferId = o.Id, OfferName = o.Name, OfferDescription = o.Description, OfferPrice = p.Price,
            ProductId = p.Id, ProductCode = p.Code, ProductName = p.Name, MinQuantity = o.Min, MaxQuantity = o.Max, StepQuantity = o.Step,
            FreeStockQualifyingQuantity = o.FreeQualifying, FreeStockQuantity = o.FreeQuantity, IsFreeStock = p.Free, IsSeasonal = o.Seasonal
        }))));
        app.MapGet(d + "ProductBarcodes", () => J(seed.Offers.SelectMany(o => o.Products.SelectMany(p => p.Ean.Split('|')
            .Select(e => new ProductBarcode { supplier_code = o.SupplierId, product_code = p.Code, ean_code = e })))
            .GroupBy(b => b.ean_code).Select(g => g.First())));
        app.MapGet(d + "RetailerOrderSummary/{id:int}", (int id) => J(new OrderSummary
        {
            Orders = seed.Suppliers.Where(s => seed.Offers.Any(o => o.SupplierId == s.Id)).Select(s =>
            {
                var l = Lines(x => x.SupplierID == s.Id && StoresOf(id).Contains(x.RetailerID));
                return new RetailerOrder { SupplierID = s.Id, SupplierName = s.Name, ZoneId = s.ZoneId, TotalPrice = Price(l), Quantity = Paid(l), QuantityFree = Free(l) };
            }).ToList(),
            Zones = seed.Zones
        }));
        app.MapGet(d + "RetailerStoresSummary/{id:int}", (int id) => J(seed.Retailers.Where(r => seed.Stores.TryGetValue(id, out var s) && s.Contains(r.Id)).Select(r =>
        {
            var l = Lines(x => x.RetailerID == r.Id);
            return new MyStore { RetailerId = r.Id, CBCode = int.Parse(r.CBCode), RetailerName = r.Name, TotalPrice = Price(l), Quantity = Paid(l), QuantityFree = Free(l) };
        })));
        app.MapGet(d + "LookupRetailer/{code}", (string code) => J(seed.Retailers.FirstOrDefault(r => r.CBCode == code)));
        app.MapGet(d + "RetailerOrderSingle", (int supplierId, int retailerId) => J(seed.Offers.Where(o => o.SupplierId == supplierId).SelectMany(o => o.Products.Select(p => new OrderLine
        {
            SupplierID = supplierId, RetailerID = retailerId, OfferID = o.Id, OfferProductId = p.Id, Name = o.Name, Description = o.Description,
            ProductName = p.Name, ProductCode = p.Code, Barcode = p.Ean, Price = p.Price, MinQuantity = o.Min, MaxQuantity = o.Max, StepQuantity = o.Step,
            FreeStockQualifyingQuantity = o.FreeQualifying, FreeStockQuantity = o.FreeQuantity, IsFreeStock = p.Free, IsSeasonal = o.Seasonal, IsSynced = true,
            Quantity = Lines(l => l.SupplierID == supplierId && l.RetailerID == retailerId && l.OfferID == o.Id && l.OfferProductId == p.Id).Sum(l => l.Quantity)
        }))));
        app.MapGet(d + "MyOrders", (int traderId, bool isRetailer) => J(Lines(l => (isRetailer ? l.RetailerID : l.SupplierID) == traderId)
            .GroupBy(l => (Trader: isRetailer ? l.SupplierID : l.RetailerID, l.ProductName, l.IsSeasonal)).Select(g => new OrderProductTotal
            {
                TraderID = g.Key.Trader, ProductText = g.Key.ProductName, isSeasonal = g.Key.IsSeasonal, TotalPrice = Price(g), Quantity = Paid(g), QuantityFree = Free(g),
                TraderName = isRetailer ? seed.Suppliers.FirstOrDefault(s => s.Id == g.Key.Trader)?.Name : seed.Retailers.FirstOrDefault(r => r.Id == g.Key.Trader)?.Name
            })));
        app.MapDelete(d + "DeleteOrder", (int supplierId, int retailerId) =>
        {
            orders.RemoveAll(l => l.SupplierID == supplierId && l.RetailerID == retailerId);
            return J(true);
        });
        app.MapPost(d + "PostOrderV2", async (HttpRequest q) =>
        {
            foreach (var g in (await Body<OrderModel>(q)).OrderLines.GroupBy(l => (l.SupplierID, l.RetailerID)))
            {
                orders.RemoveAll(l => l.SupplierID == g.Key.SupplierID && l.RetailerID == g.Key.RetailerID);
                orders.AddRange(g);
            }
            return J(true);
        });
        app.MapGet(d + "IsDeviceUptoDate/{id}", (string id) => J(updatedDevices.Contains(id)));
        app.MapPost(d + "DeviceUpdated/{id}", (string id) =>
        {
            updatedDevices.Add(id);
            return J(true);
        });
        app.MapGet(d + "TradeshowEndDate", () => J(EventEnd));
        app.MapGet(d + "TermsAndConditionsText", () => J(seed.Terms));
        app.MapGet(d + "HelpText", () => J(seed.Help));
        app.MapGet(d + "WelcomePdf", () => J(seed.WelcomePdf));
        app.MapGet(d + "PrizePdf", () => J(seed.PrizePdf));
        app.MapPost(d + "AcceptTC", async (HttpRequest q) =>
        {
            var id = await Body<int>(q);
            seed.Users.Where(u => u.Id == id).ToList().ForEach(u => u.AcceptTermsNConditions = true);
            return J(true);
        });
    }

    ValidationResult Login(LoginRequest r, HttpResponse response)
    {
        var result = new ValidationResult();
        var u = seed.Users.FirstOrDefault(x => x.UserName == r.UserName && x.Pin == r.Pin);
        if (u == null)
        {
            result.Messages.Add(ValidationMessage.InValid);
            return result;
        }
        var ends = EventEnd.ToLocalTime(); // the app counts down against its local clock
        u.TradeshowEndTimes = new TradeshowEndTimes { TradeshowEnds = ends, TradeShowOrderWindowEnds = ends };
        u.EventName = seed.EventName;
        u.LastLoginDate = DateTime.Now;
        result.User = u;
        result.NeedsDataRefresh = !updatedDevices.Contains(r.Device?.Id ?? "");
        result.Messages.Add(EventEnd <= DateTime.UtcNow ? ValidationMessage.EventClosed : !u.Activated ? ValidationMessage.NotActivated
            : !u.AcceptTermsNConditions ? ValidationMessage.NotAcceptedTermsConditions : ValidationMessage.Valid);
        if (result.Messages[0] == ValidationMessage.Valid || result.Messages[0] == ValidationMessage.NotAcceptedTermsConditions)
        {
            var token = Guid.NewGuid().ToString("N");
            sessions[token] = u.Id;
            response.Cookies.Append(".ASPXAUTH", token, new CookieOptions { Path = "/", HttpOnly = true });
        }
        return result;
    }

    List<int> StoresOf(int id) => seed.Stores.TryGetValue(id, out var s) ? s : new List<int> { id };
    List<OrderLine> Lines(Func<OrderLine, bool> f) => orders.Where(l => l.Quantity > 0 && f(l)).ToList();

    DashboardSummary Dashboard(Func<OrderLine, bool> f)
    {
        var all = Lines(f);
        var show = all.Where(l => !l.IsSeasonal).ToList();
        var seasonal = all.Where(l => l.IsSeasonal).ToList();
        return new DashboardSummary
        {
            TotalPrice = Price(show), TotalCases = Paid(show), TotalOrders = Count(show),
            SeasonalPrice = Price(seasonal), SeasonalCases = Paid(seasonal), SeasonalOrders = Count(seasonal), TotalFreeCases = Free(all)
        };
    }

    static decimal Price(IEnumerable<OrderLine> l) => l.Where(x => !x.IsFreeStock).Sum(x => x.Quantity * x.Price);
    static int Paid(IEnumerable<OrderLine> l) => l.Where(x => !x.IsFreeStock).Sum(x => x.Quantity);
    static int Free(IEnumerable<OrderLine> l) => l.Where(x => x.IsFreeStock).Sum(x => x.Quantity);
    static int Count(IEnumerable<OrderLine> l) => l.Select(x => (x.SupplierID, x.RetailerID)).Distinct().Count();

    static IResult J(object o) => Results.Content(JsonConvert.SerializeObject(o), "application/json");
    static async Task<T> Body<T>(HttpRequest q) => JsonConvert.DeserializeObject<T>(await new StreamReader(q.Body).ReadToEndAsync());

    class Seed
    {
        public string EventName, Help, Terms, WelcomePdf, PrizePdf;
        public int EventHours;
        public List<SupplierZone> Zones;
        public List<Supplier> Suppliers;
        public List<Retailer> Retailers;
        public List<User> Users;
        public Dictionary<int, List<int>> Stores; // group owner's user id -> the retailer ids of its stores
        public List<Offer> Offers;
    }

    /// <summary>An offer's rules apply to all its products; a Free product is the free stock line.</summary>
    class Offer
    {
        public int Id, SupplierId, Min, Max, Step, FreeQualifying, FreeQuantity;
        public string Name, Description;
        public bool Seasonal;
        public List<Product> Products;
    }

    class Product
    {
        public int Id;
        public string Code, Name, Ean; // Ean: the product's EAN codes split by '|'
        public decimal Price;
        public bool Free;
    }
}
