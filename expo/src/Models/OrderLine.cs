namespace expo.Models
{
  /// <summary>
  /// One product line of an offer in an order, stored locally until it is synced.
  /// Barcode holds the product's EAN codes split by '|'.
  /// </summary>
  public class OrderLine : BaseDbRecord
  {
    public int SupplierID { get; set; }
    public int RetailerID { get; set; }
    public int OfferID { get; set; }
    public int OfferProductId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string ProductName { get; set; }
    public string ProductCode { get; set; }
    public string Barcode { get; set; }
    public decimal Price { get; set; }
    public int Quantity { get; set; }
    public int MinQuantity { get; set; }
    public int MaxQuantity { get; set; }
    public int StepQuantity { get; set; }
    public int FreeStockQualifyingQuantity { get; set; }
    public int FreeStockQuantity { get; set; }
    public bool IsFreeStock { get; set; }
    public bool IsSeasonal { get; set; }
    public bool IsSynced { get; set; }
    public OrderValidationResult Validation { get; set; }
  }
}
