// Stands in for Plugin.GoogleAnalytics (NuGet Plugin.GoogleAnalytics, not served here): the tracker records
// the transactions and items it is sent and prints one line for each instead of reporting them.
using System;
using System.Collections.Generic;
using Plugin.GoogleAnalytics.Abstractions;
using Plugin.GoogleAnalytics.Abstractions.Model;

namespace Plugin.GoogleAnalytics
{
    public static class GoogleAnalytics
    {
        public static IGoogleAnalytics Current { get; set; } = new GoogleAnalyticsImplementation();
    }

    public interface IGoogleAnalytics
    {
        TrackerConfig Config { get; }

        ITracker Tracker { get; }

        void InitTracker();
    }

    public class GoogleAnalyticsImplementation : IGoogleAnalytics
    {
        public TrackerConfig Config { get; } = new TrackerConfig();

        public ITracker Tracker { get; private set; }

        public void InitTracker()
        {
            Tracker = new RecordingTracker(Config.TrackingId);
            Console.WriteLine($"[analytics] tracker {Config.TrackingId} for {Config.AppName} {Config.AppVersion}");
        }
    }

    public class RecordingTracker : ITracker
    {
        readonly string trackingId;

        public RecordingTracker(string trackingId)
        {
            this.trackingId = trackingId;
        }

        public List<Transaction> Transactions { get; } = new List<Transaction>();

        public List<TransactionItem> TransactionItems { get; } = new List<TransactionItem>();

        public void SendTransaction(Transaction transaction)
        {
            Transactions.Add(transaction);
            Console.WriteLine($"[analytics] {trackingId} transaction {transaction.TransactionId}: {transaction.TotalCostInMicros / 1000000m} {transaction.CurrencyCode}");
        }

        public void SendTransactionItem(TransactionItem item)
        {
            TransactionItems.Add(item);
            Console.WriteLine($"[analytics] {trackingId} item {item.TransactionId}: {item.Quantity} x {item.SKU} {item.PriceInMicros / 1000000m} {item.CurrencyCode}");
        }
    }
}

namespace Plugin.GoogleAnalytics.Abstractions
{
    public class TrackerConfig
    {
        public string TrackingId { get; set; }

        public string AppId { get; set; }

        public string AppName { get; set; }

        public string AppVersion { get; set; }
    }

    public interface ITracker
    {
        void SendTransaction(Transaction transaction);

        void SendTransactionItem(TransactionItem item);
    }
}

namespace Plugin.GoogleAnalytics.Abstractions.Model
{
    public class Transaction
    {
        public string TransactionId { get; set; }

        public string Affiliation { get; set; }

        public long TotalCostInMicros { get; set; }

        public long TotalTaxInMicros { get; set; }

        public long ShippingCostInMicros { get; set; }

        public string CurrencyCode { get; set; }
    }

    public class TransactionItem
    {
        public string TransactionId { get; set; }

        public string Name { get; set; }

        public string SKU { get; set; }

        public long PriceInMicros { get; set; }

        public long Quantity { get; set; }

        public string CurrencyCode { get; set; }
    }
}
