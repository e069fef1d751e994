/*
 * Holds one delivery fare linked to a route through RouteId, with a decimal rate, a decimal amount
 * and an IsDeleted flag.
 */
namespace Renberen.Entidades
{
    public class FareVM
    {
        public string FareId { get; set; }
        public string RouteId { get; set; }
        public string FareDeliveryOption { get; set; }
        public decimal FareRate { get; set; }
        public decimal FareAmount { get; set; }
        public bool IsDeleted { get; set; }
    }
}
