/*
 * Describes a business account and the services switched on for it, as plain property bags with no
 * behavior. Business carries identity, currency, payment-processor, mail and limit settings, and
 * reaches its BusinessService through Services. Services is marked SQLite.Ignore, so when a
 * Business goes through sqlite-net that property has no column and is not filled from the table.
 * Any services must therefore be loaded and assigned separately.
 */
namespace Renberen.Entidades
{
    public class Business
    {
        public string BusinessId { get; set; }
        public string BusinessType { get; set; }
        public string BusinessStatus { get; set; }
        public string MainCurrencyCode { get; set; }
        public string MainCurrencySymbol { get; set; }
        public string BusinessName { get; set; }
        public string Logo { get; set; }
        public string GoogleAnalyticsId { get; set; }
        public string SiteURL { get; set; }
        public string POSUrl { get; set; }
        public string POSUserName { get; set; }
        public string POSPrivateKey { get; set; }
        public string POSPublicKey { get; set; }
        public string POSProcessorIdUSD { get; set; }
        public string POSProcessorIdCOR { get; set; }
        public string SSLCode { get; set; }
        /// <summary>
        /// Tax is a decimal, so stored rates keep exact base-10 values with no binary rounding.
        /// </summary>
        public decimal Tax { get; set; }
        public string CheckoutMailFrom { get; set; }
        public string CheckoutMailCC { get; set; }
        public string CheckoutMailName { get; set; }
        public string CheckoutMailReplyToList { get; set; }
        public string CheckoutFailMailToList { get; set; }
        public string ContactMailToList { get; set; }
        public string ContactMailFrom { get; set; }
        public string ContactMailName { get; set; }
        public string BusinessAddress { get; set; }
        public bool AllowForeignPayments { get; set; }
        /// <summary>
        /// These limits are plain ints with no range checks here, so zero or negative values pass
        /// through unchanged.
        /// </summary>
        public int MaxFailedAttempts { get; set; }
        public int MaxProducts { get; set; }
        public string BusinessPhone { get; set; }
        public bool ForceHttps { get; set; }
        public bool NotificationOfLowStock { get; set; }
        public int MaxEmailPerMonth { get; set; }
        public string GoogleAnalyticsAccountId { get; set; }
        [SQLite.Ignore]
        public BusinessService Services { get; set; }
        public bool SkipPOSProcessorId { get; set; }
    }
    /// <summary>
    /// Holds per-business on/off switches, with BusinessId naming the business they belong to.
    /// </summary>
    public class BusinessService
    {
        public bool OnlinePayment { get; set; }
        public bool ShopingCenter { get; set; }
        public bool Store { get; set; }
        public string BusinessId { get; set; }
        public bool EmailMarketing { get; set; }
        public bool PosMovil { get; set; }
        public bool QuickService { get; set; }
        public bool OnlineForm { get; set; }
        /// <summary>
        /// From here down the flags are nullable: null means no value was supplied, which differs
        /// from an explicit false, so callers must handle null before treating them as bool.
        /// </summary>
        public bool? QuickServiceSimplePay { get; set; }
        public bool? QuickServiceCart { get; set; }
        public bool? QuickServiceContentWebsite { get; set; }
        public bool? OnlineDetailPayment { get; set; }
        public bool? OnlineRecurrent { get; set; }
        public bool? MobileStoreApplication { get; set; }
        public bool? MultipleCategoriesForQS { get; set; }
    }
}
