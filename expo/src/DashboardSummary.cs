/*
 * Plain data holder for dashboard figures: overall and seasonal price, cases and order counts,
 * plus free cases.
 */
namespace expo{
	public class DashboardSummary {
		public DashboardSummary(){
		}
		public decimal TotalPrice{get;set;}
		public int TotalCases{get;set;}
		public int TotalOrders{ get; set;}
		public decimal SeasonalPrice {get;set;}
		public int SeasonalCases {get;set;}
		public int SeasonalOrders {get;set;}
		public int TotalFreeCases {get;set;}	
	}
}
