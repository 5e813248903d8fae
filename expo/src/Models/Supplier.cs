/*
 * Supplier record stored through BaseDbRecord, holding its id, name, zone, header texts and a
 * color string.
 */
namespace expo.Models
{
  public class Supplier: BaseDbRecord
  {
    public string Name { get; set; }
    public int Id { get; set; }

    public string CBCode { get; set; }
    public int ZoneId { get; set; }

    public string Header { get; set; }
    public string SubHeader { get; set; }

    public string Color { get; set; }
  }

  
}
