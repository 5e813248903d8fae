/*
 * Holds a supplier id, a retailer id and a seasonal flag as one parameter object.
 */
namespace expo.Models
{
  public class GetOffersModel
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

    public bool IsSeasonal
    {
      get;
      set;
    }

  }
}
