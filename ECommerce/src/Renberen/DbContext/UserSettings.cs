using SQLite;

namespace Renberen.DbContext
{
    /// <summary>
    /// The language and notification choices of one user, keyed by Function.getUserId().
    /// </summary>
    public class UserSettings
    {
        [PrimaryKey]
        public string UserId { get; set; }
        public string Languaje { get; set; }
        public bool AllowNotifyNewProducts { get; set; }
        public bool AllowNotifyOrderStatusChanges { get; set; }
        public bool AllowNotifyPriceChanges { get; set; }
        public bool AllowNotifyDiscounts { get; set; }
    }
}
