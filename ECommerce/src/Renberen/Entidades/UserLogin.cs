using System;
using SQLite;

namespace Renberen.Entidades
{
    /// <summary>
    /// The stored session, one row at most. Id is empty for a guest, so the row has its own key.
    /// </summary>
    public class UserLogin
    {
        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }
        public string Id { get; set; }
        public string Email { get; set; }
        public string PasswordHash { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// "store", "google" or "facebook".
        /// </summary>
        public string AuthenticationType { get; set; }
        public string SessionId { get; set; }
        public string CartCookie { get; set; }
        public bool IsAuthenticated { get; set; }
        public DateTime LoginDate { get; set; }
    }
}
