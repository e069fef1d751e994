// Stands in for PayPal.Forms (NuGet PayPal.Forms, not served here), a billing stand-in: Buy prints the
// payment and answers Cancelled, unless a test's own call has set PayPalManagerImplementation.NextResult,
// which answers that one payment only.
using System;
using System.Linq;
using System.Threading.Tasks;
using PayPal.Forms.Abstractions;
using PayPal.Forms.Abstractions.Enum;

namespace PayPal.Forms
{
    public static class CrossPayPalManager
    {
        public static PayPalConfiguration Configuration { get; private set; }

        public static IPayPalManager Current { get; set; } = new PayPalManagerImplementation();

        public static void Init(PayPalConfiguration config)
        {
            Configuration = config;
        }
    }

    public interface IPayPalManager
    {
        Task<PaymentResult> Buy(PayPalItem[] items, decimal shipping, decimal tax, ShippingAddress address = null, PaymentIntent intent = PaymentIntent.Sale);
    }

    public class PayPalManagerImplementation : IPayPalManager
    {
        /// <summary>Test-only: the answer to the next Buy; cleared when used.</summary>
        public static PaymentResult NextResult { get; set; }

        /// <summary>
        /// No payment sheet is shown, and the task is already complete when Buy returns; the
        /// plugin's Buy finishes only after the user leaves PayPal's screen.
        /// </summary>
        public Task<PaymentResult> Buy(PayPalItem[] items, decimal shipping, decimal tax, ShippingAddress address = null, PaymentIntent intent = PaymentIntent.Sale)
        {
            var result = NextResult ?? new PaymentResult(PayPalStatus.Cancelled);
            NextResult = null;
            var total = items.Sum(x => x.Quantity * x.Price) + shipping + tax;
            Console.WriteLine($"[paypal] {intent} of {items.Length} items, {total} {items.FirstOrDefault()?.Currency} ({CrossPayPalManager.Configuration?.Environment}): {result.Status}");
            return Task.FromResult(result);
        }
    }
}

namespace PayPal.Forms.Abstractions
{
    public class PayPalConfiguration
    {
        public PayPalConfiguration(PayPalEnvironment environment, string clientId)
        {
            Environment = environment;
            ClientId = clientId;
        }

        public PayPalEnvironment Environment { get; }

        public string ClientId { get; }

        public bool AcceptCreditCards { get; set; }

        public string MerchantName { get; set; }

        public string MerchantPrivacyPolicyUri { get; set; }

        public string MerchantUserAgreementUri { get; set; }

        public ShippingAddressOption ShippingAddressOption { get; set; }

        public string Language { get; set; }
    }

    public class PayPalItem
    {
        public PayPalItem(string name, uint quantity, decimal price, string currency, string sku)
        {
            Name = name;
            Quantity = quantity;
            Price = price;
            Currency = currency;
            Sku = sku;
        }

        public string Name { get; }

        public uint Quantity { get; }

        public decimal Price { get; }

        public string Currency { get; }

        public string Sku { get; }
    }

    public class ShippingAddress
    {
    }

    public class PaymentResult
    {
        public PaymentResult(PayPalStatus status, string paymentId = null)
        {
            Status = status;
            ServerResponse = new PaymentServerResponse { Response = new PaymentResponse { Id = paymentId } };
        }

        public PayPalStatus Status { get; }

        public PaymentServerResponse ServerResponse { get; }
    }

    public class PaymentServerResponse
    {
        public PaymentResponse Response { get; set; }
    }

    public class PaymentResponse
    {
        public string Id { get; set; }
    }
}

namespace PayPal.Forms.Abstractions.Enum
{
    public enum PayPalEnvironment
    {
        Sandbox,
        Production
    }

    public enum ShippingAddressOption
    {
        None
    }

    public enum PaymentIntent
    {
        Sale,
        Order
    }

    public enum PayPalStatus
    {
        Cancelled,
        Successful
    }
}
