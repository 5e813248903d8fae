// Stands in for the generated R class (Resource.designer.cs) that the Xamarin.Android build makes from Resources/.
namespace expo.Droid
{
	public partial class Resource
	{
		public partial class Attribute
		{
			public const int fontPath = 0x7f010000;
		}
		public partial class Drawable
		{
			public const int alerticon = 0x7f020000;
			public const int arrow_down = 0x7f020001;
			public const int arrow_up = 0x7f020002;
			public const int btn = 0x7f020003;
			public const int buttonSave = 0x7f020004;
			public const int cellback = 0x7f020005;
			public const int CellBackselect = 0x7f020006;
			public const int Down = 0x7f020007;
			public const int ic_action_help_red = 0x7f020008;
			public const int ic_launcher = 0x7f020009;
			public const int login_error = 0x7f02000a;
			public const int minus = 0x7f02000b;
			public const int plus = 0x7f02000c;
			public const int PlusButton = 0x7f02000d;
			public const int Up = 0x7f02000e;
		}
		public partial class Id
		{
			public const int acceptedTerms = 0x7f030000;
			public const int af = 0x7f030001;
			public const int AmountTextView = 0x7f030002;
			public const int barLayout = 0x7f030003;
			public const int barView = 0x7f030004;
			public const int btn_clearSearch = 0x7f030005;
			public const int btn_Search = 0x7f030006;
			public const int btn_seasonalOrders = 0x7f030007;
			public const int btn_suppliersAZ = 0x7f030008;
			public const int btn_suppliesbyZone = 0x7f030009;
			public const int btn_tradeShowOrders = 0x7f03000a;
			public const int btnEdit = 0x7f03000b;
			public const int btnMinus = 0x7f03000c;
			public const int btnPlus = 0x7f03000d;
			public const int btnSaveLine = 0x7f03000e;
			public const int buttonAllOrders = 0x7f03000f;
			public const int buttonChristmas = 0x7f030010;
			public const int buttonTradeShow = 0x7f030011;
			public const int casesFreeText = 0x7f030012;
			public const int CaseValue = 0x7f030013;
			public const int CellTitleTextView = 0x7f030014;
			public const int christmasButton = 0x7f030015;
			public const int clearSearch = 0x7f030016;
			public const int costtxt = 0x7f030017;
			public const int cs1txt = 0x7f030018;
			public const int cs2txt = 0x7f030019;
			public const int delete = 0x7f03001a;
			public const int drawer_layout = 0x7f03001b;
			public const int euroPriceText = 0x7f03001c;
			public const int firstname = 0x7f03001d;
			public const int footerTotalFreeQuantityCount = 0x7f03001e;
			public const int footerTotalPrices = 0x7f03001f;
			public const int footerTotalQuantity = 0x7f030020;
			public const int freeText = 0x7f030021;
			public const int FreeTextView = 0x7f030022;
			public const int FreeValue = 0x7f030023;
			public const int gl = 0x7f030024;
			public const int Gt = 0x7f030025;
			public const int header_title = 0x7f030026;
			public const int HeaderId = 0x7f030027;
			public const int HeaderImage = 0x7f030028;
			public const int headerLabel = 0x7f030029;
			public const int HeaderTitle = 0x7f03002a;
			public const int helpButton = 0x7f03002b;
			public const int imageView = 0x7f03002c;
			public const int imgArrow = 0x7f03002d;
			public const int imgSupplierLogo = 0x7f03002e;
			public const int inputSearch = 0x7f03002f;
			public const int listCart = 0x7f030030;
			public const int loginButton = 0x7f030031;
			public const int mr = 0x7f030032;
			public const int my_store_recycler = 0x7f030033;
			public const int my_toolbar = 0x7f030034;
			public const int nav_az = 0x7f030035;
			public const int nav_badge = 0x7f030036;
			public const int nav_barcodeIcon = 0x7f030037;
			public const int nav_burgerIcon = 0x7f030038;
			public const int nav_by_name = 0x7f030039;
			public const int nav_by_zone = 0x7f03003a;
			public const int nav_dashboard = 0x7f03003b;
			public const int nav_deliveredorders = 0x7f03003c;
			public const int nav_help = 0x7f03003d;
			public const int nav_logout = 0x7f03003e;
			public const int nav_my_stores = 0x7f03003f;
			public const int nav_mystores = 0x7f030040;
			public const int nav_sentorders = 0x7f030041;
			public const int nav_settings = 0x7f030042;
			public const int nav_unsendingorders = 0x7f030043;
			public const int nav_unsentorders = 0x7f030044;
			public const int nav_view = 0x7f030045;
			public const int nav_zone = 0x7f030046;
			public const int orderList = 0x7f030047;
			public const int pin = 0x7f030048;
			public const int PlaceOrder_btn = 0x7f030049;
			public const int PriceLabel = 0x7f03004a;
			public const int prizesPdfButton = 0x7f03004b;
			public const int ProductFree = 0x7f03004c;
			public const int ProductMinus = 0x7f03004d;
			public const int ProductName = 0x7f03004e;
			public const int ProductNumber = 0x7f03004f;
			public const int ProductPlus = 0x7f030050;
			public const int ProductPrice = 0x7f030051;
			public const int ProductQuantity = 0x7f030052;
			public const int QuantityLabel = 0x7f030053;
			public const int quantityText = 0x7f030054;
			public const int QuantityTextView = 0x7f030055;
			public const int rejectedTerms = 0x7f030056;
			public const int save = 0x7f030057;
			public const int searchEntry = 0x7f030058;
			public const int selectRetailer = 0x7f030059;
			public const int subTitle = 0x7f03005a;
			public const int supplierAZRecycler = 0x7f03005b;
			public const int supplierColor = 0x7f03005c;
			public const int supplierText = 0x7f03005d;
			public const int sz = 0x7f03005e;
			public const int termsOfUse = 0x7f03005f;
			public const int text_LookupResults = 0x7f030060;
			public const int textEroor = 0x7f030061;
			public const int textGroupShop = 0x7f030062;
			public const int textSupplierZone = 0x7f030063;
			public const int toolbar_title = 0x7f030064;
			public const int toolbarMainPage = 0x7f030065;
			public const int toolbarTitle = 0x7f030066;
			public const int tradeShowButton = 0x7f030067;
			public const int tradeshowCountdownHour = 0x7f030068;
			public const int tradeshowCountdownMin = 0x7f030069;
			public const int tradeshowCountdownSec = 0x7f03006a;
			public const int txt_christmasCases = 0x7f03006b;
			public const int txt_FreeProducts = 0x7f03006c;
			public const int txt_my_store_cases_free = 0x7f03006d;
			public const int txt_my_store_cases_ordered = 0x7f03006e;
			public const int txt_my_store_euro_price = 0x7f03006f;
			public const int txt_my_store_name = 0x7f030070;
			public const int txt_search = 0x7f030071;
			public const int txt_supplierMessage = 0x7f030072;
			public const int txt_suppliersAZ = 0x7f030073;
			public const int txt_tradeshowCases = 0x7f030074;
			public const int txt_tradeShowTotal = 0x7f030075;
			public const int txt_winterTotal = 0x7f030076;
			public const int txtFree = 0x7f030077;
			public const int txtItemId = 0x7f030078;
			public const int txtItemName = 0x7f030079;
			public const int txtPrice = 0x7f03007a;
			public const int txtQty = 0x7f03007b;
			public const int txtQuantity = 0x7f03007c;
			public const int txtTotalPrice = 0x7f03007d;
			public const int txtTradeName = 0x7f03007e;
			public const int UnitCellTitle = 0x7f03007f;
			public const int UnitValue = 0x7f030080;
			public const int userName = 0x7f030081;
			public const int webViewHelp = 0x7f030082;
			public const int welcomePdfButton = 0x7f030083;
		}
		public partial class Layout
		{
			public const int dashboard_retailer = 0x7f040000;
			public const int dashboard_supplier = 0x7f040001;
			public const int dashboard_totals = 0x7f040002;
			public const int EditQuantity = 0x7f040003;
			public const int expandableLayout = 0x7f040004;
			public const int help_activity = 0x7f040005;
			public const int Login = 0x7f040006;
			public const int my_orders_activity = 0x7f040007;
			public const int my_store_detail_layout = 0x7f040008;
			public const int my_store_layout = 0x7f040009;
			public const int Order_History_Details = 0x7f04000a;
			public const int Order_History_Row = 0x7f04000b;
			public const int OrderDetailLayout = 0x7f04000c;
			public const int OrderHeaderLayout = 0x7f04000d;
			public const int RetailerShopSuppliers = 0x7f04000e;
			public const int shoppingcart = 0x7f04000f;
			public const int ShoppingCartHeader = 0x7f040010;
			public const int ShoppingCartItemCell = 0x7f040011;
			public const int start_activity = 0x7f040012;
			public const int Supplier_cell = 0x7f040013;
			public const int TermsAndConditions = 0x7f040014;
			public const int toolbar = 0x7f040015;
			public const int UnitListLayout = 0x7f040016;
			public const int UnitListLayoutSmall = 0x7f040017;
		}
		public partial class Menu
		{
			public const int nav_menu = 0x7f050000;
			public const int store_menu = 0x7f050001;
		}
		public partial class Style
		{
			public const int AlertDialogStyle = 0x7f060000;
			public const int Theme_customHeader = 0x7f060001;
			public const int Theme_Splash = 0x7f060002;
		}
	}
}
