/*
 * Contract with StartCapture plus getters for card number, cardholder name and type.
 */
namespace ECommerce.IServices
{
    public interface ICardService
    {
        void StartCapture();
        string GetCardNumber();
        string GetCardholderName();
        string GetCardType();
    }
}
