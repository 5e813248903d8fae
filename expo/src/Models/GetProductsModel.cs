/*
 * Groups supplier, retailer and offer ids with a free-stock exclusion flag into one mutable
 * parameter object.
 */
namespace expo.Models
{
  public class GetProductsModel
  {
    public int SupplierId
    {
      get;
      set;
    }
    public int RetailerId
    {
      get;
      set;
    }

    public int offerId
    {
      get;
      set;
    }

    public bool ExcludeFreeStock
    {
      get;
      set;
    }
  }
}
