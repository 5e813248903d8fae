/*
 * Fixed user-facing strings for login failures, retailer lookup, offline sync, order deletion and
 * placing orders on a store's behalf.
 */
namespace expo
{
    public static class Messages
    {
        public static readonly string loginNotActive = "User not active";
        public static readonly string loginBadDetails = "Invalid user name or pin";
        public static readonly string loginSystemError = "Failed to log in";

		public static readonly string offlineSyncedMessage = "Latest copy of expo offers is now available for offline use on your device";
		/// <summary>
		/// Contains a {0} composite-format placeholder, so it must go through string.Format with
		/// one argument before display.
		/// </summary>
		public static readonly string AlertOrderDeleteMessage = "This will clear ALL of your Standard AND Seasonal order data, for this {0}. Are you sure you wish to delete this information?";
		public static readonly string retailerLookupNotFound = "Retailer not found";
		public static readonly string retailerLookupCBInvalid = "Please enter retailer number";
		public static readonly string retailerLookupNotActive = "Retailer has not been activated.";
		/// <summary>
		/// Also holds a {0} placeholder that needs one string.Format argument.
		/// </summary>
		public static readonly string impersonateShopConfirmation = "Place orders as {0}?";
		public static readonly string impersonateShopNotSelected = "Please select your store using 'My Stores' option form the navigation menu";
    }
}
