namespace expo
{
    /// <summary>
    /// A retailer's store with its order totals. It is also stored locally as the impersonated
    /// user.
    /// </summary>
    public class MyStore
    {
        /// <summary>
        /// Gets or sets the retailer identifier.
        /// </summary>
        /// <value>
        /// The retailer identifier.
        /// </value>
        public int RetailerId { get; set; }

        /// <summary>
        /// Gets or sets the cb code.
        /// </summary>
        /// <value>
        /// The cb code.
        /// </value>
        public int CBCode { get; set; }

        /// <summary>
        /// Gets or sets the name of the retailer.
        /// </summary>
        /// <value>
        /// The name of the retailer.
        /// </value>
        public string RetailerName { get; set; }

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
    }

    /// <summary>
    /// Order totals for one product from one trader.
    /// </summary>
    public class OrderProductTotal
    {
        public OrderProductTotal()
        { }

        /// <summary>
        /// Gets or sets the trader identifier.
        /// </summary>
        /// <value>
        /// The trader identifier.
        /// </value>
        public int TraderID { get; set; }

        /// <summary>
        /// Gets or sets the name of the trader.
        /// </summary>
        /// <value>
        /// The name of the trader.
        /// </value>
        public string TraderName { get; set; }

        /// <summary>
        /// Gets or sets the total price.
        /// </summary>
        /// <value>
        /// The total price.
        /// </value>
        public decimal TotalPrice { get; set; }

        /// <summary>
        /// Gets or sets the product text.
        /// </summary>
        /// <value>
        /// The product text.
        /// </value>
        public string ProductText { get; set; }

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
        /// Marks the product total as seasonal.
        /// </summary>
        public bool isSeasonal { get; set; }
    }
}
