using Xamarin.PayPal.Android.CardIO.Payment;

namespace ECommerce.Droid
{
    /// <summary>
    /// Hands the card card.io scanned from MainActivity.OnActivityResult to CardService. Instance stays null
    /// until the first scan comes back.
    /// </summary>
    public class InfoShareHelper
    {
        public static InfoShareHelper Instance { get; set; }

        public CreditCard CardInfo { get; set; }
    }
}
