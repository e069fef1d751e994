using System;

namespace Renberen.Entidades
{
    /// <summary>
    /// An order header. Status is a resource key; StatusOrder is its text, set by the client.
    /// </summary>
    public class OrderVM
    {
        public string OrderId { get; set; }
        public string Status { get; set; }
        public string StatusOrder { get; set; }
        public decimal SubTotal { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal ShippingDiscount { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal ShippingAmount { get; set; }
        public decimal ShippingTax { get; set; }
        public DateTime LastModified { get; set; }
    }
}
