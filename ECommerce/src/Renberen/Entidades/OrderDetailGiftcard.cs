/*
 * Records one gift card line of an order, linked to it by OrderId, with a decimal unit price, a
 * comment, and created and last-modified timestamps that default to DateTime.MinValue when unset.
 */
using System;

namespace Renberen.Entidades
{
    public class OrderDetailGiftcard
    {
        public string OrderDetailGiftCardId { get; set; }
        public string OrderId { get; set; }
        public string IdReference { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public decimal UnitPriceAmount { get; set; }
        public string Comment { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastModified { get; set; }
    }
}
