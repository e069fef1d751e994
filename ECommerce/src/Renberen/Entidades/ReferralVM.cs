namespace Renberen.Entidades
{
    /// <summary>
    /// The referral offer. TypeRedemption is "COMPRA" when it applies to a purchase.
    /// </summary>
    public class ReferralVM
    {
        public string TypeDiscount { get; set; }
        public string TypeRedemption { get; set; }
        public decimal Amount { get; set; }
    }
}
