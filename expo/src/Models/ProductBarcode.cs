/*
 * Maps a supplier's product code to its EAN code as a BaseDbRecord row.
 */
using expo.Services;

namespace expo.Models
{
  public class ProductBarcode : BaseDbRecord
  {
    public int supplier_code { get; set; }
    public string product_code { get; set; }
    public string ean_code { get; set; }
  }
}
