using System;
using SQLite;

namespace Renberen.DbContext
{
    /// <summary>
    /// Failed card payments of one user (Id) in one business. WaitTime is in minutes.
    /// </summary>
    public class OrdersTransactionsLog
    {
        [PrimaryKey, AutoIncrement]
        public int LocalId { get; set; }
        public string Id { get; set; }
        public string BusinessId { get; set; }
        public DateTime LastTransactionDate { get; set; }
        public int NumFailedTransaction { get; set; }
        public double WaitTime { get; set; }
    }
}
