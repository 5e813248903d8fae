/*
 * Holds supplier order rows and supplier zones; the constructor starts both as empty lists, so
 * neither is null.
 */
using System.Linq.Expressions;
using System.Collections.Generic;
namespace expo
{
    public class OrderSummary
    {
        public OrderSummary()
        {
            Orders = new List<RetailerOrder>();
            Zones = new List<SupplierZone>();
        }
        public ICollection<RetailerOrder> Orders { get; set; }
        public ICollection<SupplierZone> Zones { get; set; }
    }
}
