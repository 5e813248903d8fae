using System.Collections.Generic;
using System.Linq;
using expo.Models;
using Xunit;

namespace expo.Tests
{
    /// <summary>The offer rules the cart applies on + and - (job 11) and its search (text or barcode).</summary>
    public class OrderSupportTests
    {
        // One offer: min 4, max 10, step 2, one free case per 4 paid; two paid lines and a free line.
        static List<OrderLine> Offer(int a, int b, int offerId = 1) => new List<OrderLine>
        {
            Line(offerId, a, false), Line(offerId, b, false), Line(offerId, 1, true)
        };

        static OrderLine Line(int offerId, int qty, bool free) => new OrderLine
        {
            OfferID = offerId, Quantity = qty, IsFreeStock = free,
            MinQuantity = 4, MaxQuantity = 10, StepQuantity = 2, FreeStockQualifyingQuantity = 4, FreeStockQuantity = 1
        };

        [Theory]
        [InlineData(0, 0, -2, 0, 0, OfferStatus.Normal, null)]                       // clamped at 0, nothing ordered
        [InlineData(8, 0, 6, 10, 2, OfferStatus.Qualified, null)]                    // clamped at max, 10/4 free
        [InlineData(4, 4, 0, 4, 2, OfferStatus.Qualified, null)]                     // free stock from the offer total
        [InlineData(0, 0, 2, 2, 0, OfferStatus.Unqualified, "Minimum quantity is 4")] // free units do not count
        [InlineData(4, 0, 1, 5, 1, OfferStatus.Unqualified, "Order in multiples of 2")]
        [InlineData(6, 6, 0, 6, 3, OfferStatus.Unqualified, "Maximum quantity is 10")] // offer total over max
        public void AmmendOrderAppliesTheOfferRules(int a, int b, int increment, int expected, int free, OfferStatus status, string message)
        {
            var lines = Offer(a, b);
            var result = OrderSupport.AmmendOrder(lines, lines[0], increment);
            Assert.Equal(expected, lines[0].Quantity);
            Assert.Equal(free, lines[2].Quantity);
            Assert.Equal(status, result.Status);
            if (status != OfferStatus.Normal) Assert.Equal(message, result.Message);
            Assert.Same(result, lines[0].Validation);
        }

        [Fact]
        public void OfferAndOrderStatus()
        {
            var good = Offer(4, 4, 1);
            var bad = Offer(3, 0, 2);
            Assert.Equal(OfferStatus.Qualified, OrderSupport.getOfferStatus(good));
            Assert.Equal(OfferStatus.Unqualified, OrderSupport.getOfferStatus(bad));
            Assert.Equal(OfferStatus.Normal, OrderSupport.getOfferStatus(new List<OrderLine>()));
            Assert.Equal(OfferStatus.Unqualified, OrderSupport.getOrderStatus(good.Concat(bad).ToList()));
            // A qualified order is reported as Normal: only Unqualified offers stand out.
            Assert.Equal(OfferStatus.Normal, OrderSupport.getOrderStatus(good.Concat(Offer(0, 0, 2)).ToList()));
        }

        [Theory]
        [InlineData("CHOC", "1")]             // description, case-insensitive, keeps the whole offer
        [InlineData("mint", "2")]             // product name
        [InlineData("ab-2", "1")]             // product code substring
        [InlineData("5000000000002", "1,2")]  // one of a line's '|' barcodes, exactly
        [InlineData("500000000000", "")]      // part of a barcode finds nothing
        public void FilterKeepsWholeOffers(string filter, string offers)
        {
            var source = new List<OrderLine>
            {
                new OrderLine { OfferID = 1, Description = "Chocolate deal", ProductName = "Bar", ProductCode = "AB-1", Barcode = "5000000000001" },
                new OrderLine { OfferID = 1, Description = "Chocolate deal", ProductName = "Box", ProductCode = "AB-2", Barcode = "5000000000009|5000000000002" },
                new OrderLine { OfferID = 1, IsFreeStock = true, ProductName = "Free bar" },
                new OrderLine { OfferID = 2, Description = "Sweets", ProductName = "Mints", ProductCode = "CD-1", Barcode = "5000000000002" },
            };
            var found = new OrderSupport().Filter(filter, source);
            var expected = source.Where(l => offers.Split(',').Contains(l.OfferID.ToString())).ToList();
            Assert.Equal(expected, found);
            Assert.Same(source, new OrderSupport().Filter("", source));
        }
    }
}
