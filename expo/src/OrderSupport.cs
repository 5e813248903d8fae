/*
 * Checks quantities against offer rules and keeps free stock in step with them. AmmendOrder
 * changes one line and checks the whole offer, then recomputes free stock and stores the result on
 * that line. getOfferStatus runs it with a zero increment on each line and combines the results.
 * getOrderStatus does this for each offer. The file also stores and loads the impersonated store
 * through the storage service, and filters lines by text, returning whole offers.
 */
using expo.Models;
using expo.Services;
using expo.Utility;
using System.Collections.Generic;
using System.Linq;
using Unity;

namespace expo
{
    public class OrderSupport : IOrderSupport
    {
        /// <summary>
        /// The line's OfferID must match at least one line in allLines, or First throws. The
        /// offer's limits are read from its first line only.
        /// </summary>
        public static OrderValidationResult AmmendOrder(List<OrderLine> allLines, OrderLine line, int increment)
        {
            OrderValidationResult result = new OrderValidationResult() { Status = OfferStatus.Normal };
            List<OrderLine> offerLines = allLines.Where(ln => ln.OfferID == line.OfferID).ToList();
            int maxqty = offerLines.First().MaxQuantity;
            int minqty = offerLines.First().MinQuantity;
            int step = offerLines.First().StepQuantity;
            int qualifying = offerLines.First().FreeStockQualifyingQuantity;
            int freeEach = offerLines.First().FreeStockQuantity;


            // Each line is kept between 0 and the offer maximum. Quantity 3 with increment -5
            // becomes 0. With max 10, quantity 8 plus 4 becomes 10.
            if ((line.Quantity + increment) < 0)
            {
                line.Quantity = 0;
            }
            else if (line.Quantity + increment > maxqty)
            {
                line.Quantity = maxqty;
            }
            else
            {
                line.Quantity = line.Quantity + increment;
            }
            // Free-stock lines are left out, so only paid quantities count toward the limits.
            int currqty = offerLines.Sum(ln => ln.IsFreeStock ? 0 : ln.Quantity);

            // Each failed check overwrites the message, so the last one wins. With min 6, step 4
            // and a total of 2, both checks fail and "Order in multiples of 4" is reported.
            // StepQuantity must not be zero, because modulo by zero throws DivideByZeroException.
            if (currqty > maxqty) result.SetError("Maximum quantity is " + maxqty);
            if (currqty < minqty) result.SetError("Minimum quantity is " + minqty);
            if (currqty % step != 0) result.SetError("Order in multiples of " + step);

            // Now ammend the free stock
            OrderLine freestockLine = offerLines.Where(ln => ln.IsFreeStock).FirstOrDefault();
            if (freestockLine != null && qualifying > 0)
            {
                // Integer division gives whole bundles only. With qualifying 6, free each 1 and a
                // total of 14, the free line gets 2. Only the first free-stock line is updated.
                freestockLine.Quantity = (currqty / qualifying) * freeEach;
            }

            // This sum includes free stock. Any quantity above zero with no error marks the offer
            // Qualified.
            if (offerLines.Sum(ln => ln.Quantity) > 0 && result.Status != OfferStatus.Unqualified)
                result.Status = OfferStatus.Qualified;

            // An empty offer is always Normal, even when the minimum check failed above.
            if (offerLines.Sum(ln => ln.Quantity) == 0)
                result.Status = OfferStatus.Normal;

            // Only the line passed in gets this result; other lines keep the result from their
            // last call.
            line.Validation = result;
            return result;

        }

        /// <summary>
        /// Gets the offer status.
        /// </summary>
        /// <param name="offerLines">The offer lines.</param>
        /// <returns></returns>
        public static OfferStatus getOfferStatus(List<OrderLine> offerLines)
        {
            if (offerLines == null || offerLines.Count == 0) return OfferStatus.Normal;
            foreach (OrderLine line in offerLines)
            {
                // A zero increment keeps each quantity within 0 and the maximum. It also refreshes
                // free stock and gives every line a current Validation.
                AmmendOrder(offerLines, line, 0);
            }

            var anyUnqualified = offerLines.Any(ln => ln.Validation != null && ln.Validation.Status == OfferStatus.Unqualified);
            if (anyUnqualified)
                return OfferStatus.Unqualified;

            if (!offerLines.Any(ln => ln.Validation != null && ln.Validation.Status == OfferStatus.Unqualified))
            {
                if (offerLines.Where(ln => ln.Validation != null).Any(ln => ln.Validation.Status == OfferStatus.Qualified))
                    return OfferStatus.Qualified;
            }
            return OfferStatus.Normal;

        }


        /// <summary>
        /// Gets the order status.
        /// </summary>
        /// <param name="allLines">All lines.</param>
        /// <returns></returns>
        public static OfferStatus getOrderStatus(List<OrderLine> allLines)
        {
            // Returns Unqualified at the first failing offer; otherwise it returns Normal, even
            // when offers qualify. As a side effect, it rewrites free stock and Validation on
            // every line.
            foreach (int offerid in allLines.Select(ln => ln.OfferID).Distinct())
            {
                OfferStatus stat = getOfferStatus(allLines.Where(ol => ol.OfferID == offerid).ToList());
                if (stat == OfferStatus.Unqualified)
                    return stat;
            }
            return OfferStatus.Normal;
        }

        /// <summary>
        /// Gets the impersonated user.
        /// </summary>
        /// <returns></returns>
        public static MyStore getImpersonatedUser()
        {
            // Resolves storage from the container on each call; the setter below uses the same
            // key.
            return ServiceContainer.Current.Resolve<IStorageService>()
                .LoadFromLocalStorage<MyStore>(Constants.ImpersonatedUserKey);
        }

        /// <summary>
        /// Sets the impersonated user.
        /// </summary>
        /// <param name="store">The store.</param>
        /// <returns></returns>
        public static MyStore setImporsonatedUser(MyStore store)
        {
            ServiceContainer.Current.Resolve<IStorageService>()
                .SaveToLocalStorage<MyStore>(Constants.ImpersonatedUserKey, store);

            // Returns the same instance that was passed in.
            return store;
        }

        /// <summary>
        /// Filters the specified filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        public IList<OrderLine> Filter(string filter, IList<OrderLine> source)
        {
            // A null or empty filter returns source as it is, even when source is null.
            if (string.IsNullOrEmpty(filter))
            {
                return source;
            }
            if (source == null)
            {
                return new List<OrderLine>();
            }

            // Description, name and code match on a case-insensitive substring. A barcode field is
            // split on '|' and one part must equal the filter: for "ABC|123", "123" matches but
            // "12" does not.
            IEnumerable<int> offerIds = source.Where(i =>
                                (!string.IsNullOrEmpty(i.Description) && i.Description.ToLower().Contains(filter.ToLower())
                                || (!string.IsNullOrEmpty(i.ProductName) && i.ProductName.ToLower().Contains(filter.ToLower()))
                                || (!string.IsNullOrEmpty(i.ProductCode) && i.ProductCode.ToLower().Contains(filter.ToLower()))
                                || (!string.IsNullOrEmpty(i.Barcode) && i.Barcode.ToLower().Split('|').Contains(filter.ToLower()))
                                )).Select(i => i.OfferID);

            // Returns every line of any offer that has at least one match, so an offer is never
            // split.
            return source.Where(i => offerIds.Contains(i.OfferID)).ToList();
        }

        public struct orderParams
        {
            public int supplierId { get; set; }
            public int retailerId { get; set; }
        }
    }

    /// <summary>
    /// Status and message from one validation; SetError always sets the status to Unqualified.
    /// </summary>
    public class OrderValidationResult
    {
        public OrderValidationResult()
        {

        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public OfferStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }

        /// <summary>
        /// Sets the error.
        /// </summary>
        /// <param name="message">The message.</param>
        public void SetError(string message)
        {
            Status = OfferStatus.Unqualified;
            Message = message;
        }

        public override string ToString()
        {
            // For example: "Unqualified Minimum quantity is 6".
            return string.Format("{0} {1}", Status, Message);
        }
    }

    public class OrderUpdatedMessage : BroadCastMessage
    {
        public OrderUpdatedMessage()
        { }


    }

    public class BroadCastMessage
    {
        public BroadCastMessage()
        { }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; }

    }


}
