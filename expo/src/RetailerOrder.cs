namespace expo
{
    /// <summary>
    /// Summary of one supplier's part of a retailer order, holding totals for paid and free
    /// quantities.
    /// </summary>
    public class RetailerOrder
    {
        /// <summary>
        /// Gets or sets the supplier identifier.
        /// </summary>
        /// <value>
        /// The supplier identifier.
        /// </value>
        public int SupplierID { get; set; }

        /// <summary>
        /// Gets or sets the name of the supplier.
        /// </summary>
        /// <value>
        /// The name of the supplier.
        /// </value>
        public string SupplierName { get; set; }

        /// <summary>
        /// Gets or sets the total price.
        /// </summary>
        /// <value>
        /// The total price.
        /// </value>
        public decimal TotalPrice { get; set; }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>
        /// The quantity.
        /// </value>
        public int Quantity { get; set; }

        /// <summary>
        /// Gets or sets the quantity free.
        /// </summary>
        /// <value>
        /// The quantity free.
        /// </value>
        public int QuantityFree { get; set; }

        /// <summary>
        /// Zone the supplier belongs to, matching a SupplierZone Id.
        /// </summary>
        public int ZoneId { get; set; }
    }

    /// <summary>
    /// Display grouping for suppliers, with a header, sub-header and colour shown together.
    /// </summary>
    public class SupplierZone
    {
        public int Id { get; set; }
        public string Header { get; set; }
        public string SubHeader { get; set; }
        public string Color { get; set; }
    }


}
