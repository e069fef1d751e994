using System;

namespace Renberen.Entidades
{
    /// <summary>
    /// One order line. IdReference is the product or combo code; GroupItemID the cart line id.
    /// </summary>
    public class OrderDetailVM
    {
        public string OrderId { get; set; }
        public string IdReference { get; set; }
        public string GroupItemID { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public string ProductType { get; set; }
        public string Comment { get; set; }
        public decimal? Quantity { get; set; }
        public int QtyGeneralProduct { get; set; }
        public decimal UnitPriceAmount { get; set; }
        /// <summary>
        /// The amount off per unit.
        /// </summary>
        public decimal UnitDiscountAmount { get; set; }
        public decimal UnitTaxAmount { get; set; }
        public bool IsGiftCard { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastModified { get; set; }
    }
}
