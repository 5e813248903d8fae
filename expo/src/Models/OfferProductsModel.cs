/*
 * Holds one offer product's data as a plain set of properties on a BaseDbRecord, with no logic of
 * its own.
 */
namespace expo.Models
{
  /// <summary>
  /// A product of a supplier's offer, stored locally for building the cart offline.
  /// </summary>
  public class OfferProductsModel : BaseDbRecord
  {
    public int SupplierId { get; set; }
    public int OfferId { get; set; }
    public string OfferName { get; set; }
    public string OfferDescription { get; set; }
    public decimal OfferPrice { get; set; }
    public int ProductId { get; set; }
    public string ProductCode { get; set; }
    public string ProductName { get; set; }
    /// <summary>
    /// These quantity and free-stock fields, along with IsSeasonal, have the same names and types
    /// as the matching fields on OrderLine.
    /// </summary>
    public int MinQuantity { get; set; }
    public int MaxQuantity { get; set; }
    public int StepQuantity { get; set; }
    public int FreeStockQualifyingQuantity { get; set; }
    public int FreeStockQuantity { get; set; }
    public bool IsFreeStock { get; set; }
    public bool IsSeasonal { get; set; }
  }
}
