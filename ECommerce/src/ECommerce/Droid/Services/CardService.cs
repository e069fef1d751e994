/*
 * Launches a card.io scan and reads the scanned card's details from InfoShareHelper. StartCapture
 * first sets the activity field from the current Forms context, then starts the scanner with
 * MainActivity.CardScanRequest. The three getters read InfoShareHelper.Instance.CardInfo and
 * return null while either of those is null.
 */
using Android.App;
using Android.Content;
using Xamarin.PayPal.Android.CardIO.Payment;
using ECommerce.IServices;

namespace ECommerce.Droid.Services
{
    public class CardService : ICardService
    {
        /// <summary>
        /// Set by InitCardService on each capture. It stays null before the first StartCapture and
        /// when the Forms context is not an Activity.
        /// </summary>
        Activity activity;
        public void StartCapture()
        {
            InitCardService();
            Intent sendCapture = new Intent(activity, typeof(CardIOActivity));

            // These extras skip expiry, CVV and postal code entry, require the cardholder name,
            // and hide the logo.
            sendCapture.PutExtra("io.card.payment.requireExpiry", false);
            sendCapture.PutExtra("io.card.payment.requireCVV", false);
            sendCapture.PutExtra("io.card.payment.requirePostalCode", false);
            sendCapture.PutExtra("io.card.payment.requireCardholderName", true);
            sendCapture.PutExtra("io.card.payment.hideLogo", true);
            sendCapture.PutExtra("io.card.payment.useCardIOLogo", false);
            // The result comes back to the activity's OnActivityResult under this request code.
            activity.StartActivityForResult(sendCapture, MainActivity.CardScanRequest);
        }

        public string GetCardholderName()
        {
            // The null-conditional chain yields null when there is no helper instance or no card
            // info.
            return InfoShareHelper.Instance?.CardInfo?.CardholderName;
        }

        public string GetCardNumber()
        {
            return InfoShareHelper.Instance?.CardInfo?.CardNumber;
        }

        /// <summary>
        /// Returns null when no card was scanned or its brand is none of the six listed, so callers keep
        /// their own choice.
        /// </summary>
        public string GetCardType()
        {
            // Each test repeats the null-conditional chain, and "== true" turns a null result into
            // false. A missing card or type therefore falls through every branch.
            string cardTypeString = null;

            if (InfoShareHelper.Instance?.CardInfo?.CardType?.Equals(CardType.Amex) == true)
            {
                cardTypeString = "American Express";
            }
            else if (InfoShareHelper.Instance?.CardInfo?.CardType?.Equals(CardType.Jcb) == true)
            {
                cardTypeString = "JCB";
            }
            else if (InfoShareHelper.Instance?.CardInfo?.CardType?.Equals(CardType.Visa) == true)
            {
                cardTypeString = "Visa";
            }
            else if (InfoShareHelper.Instance?.CardInfo?.CardType?.Equals(CardType.Mastercard) == true)
            {
                cardTypeString = "Master Card";
            }
            else if (InfoShareHelper.Instance?.CardInfo?.CardType?.Equals(CardType.Discover) == true)
            {
                cardTypeString = "Discover";
            }
            else if (InfoShareHelper.Instance?.CardInfo?.CardType?.Equals(CardType.Dinersclub) == true)
            {
                cardTypeString = "Diners Club";
            }

            return cardTypeString;
        }

        /// <summary>
        /// Re-read on every capture, so the current Forms activity launches the scanner.
        /// </summary>
        void InitCardService()
        {
            var context = Xamarin.Forms.Forms.Context;
            activity = context as Activity;
        }
    }
}
