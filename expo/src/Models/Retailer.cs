namespace expo.Models
{
  /// <summary>
  /// Retailer record stored locally; CBCode is the string code the RETAILER view is keyed on.
  /// </summary>
  public class Retailer : BaseDbRecord
  {
    public int Id { get; set; }
    public string CBCode { get; set; }
    public string Name { get; set; }
    public string Address1 { get; set; }
    public string Address2 { get; set; }
    public string Address3 { get; set; }
    public bool Activated { get; set; }
  }
}
