using Renberen.Entidades;

namespace ECommerce.Model
{
    /// <summary>
    /// A gift card with the amount chosen on its chips.
    /// </summary>
    public class ItemGiftCard
    {
        public GiftCardVM GiftCard { get; set; }
        public decimal Amount { get; set; }
    }
}
