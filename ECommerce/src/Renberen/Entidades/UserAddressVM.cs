/*
 * Holds one saved address as plain strings with no checks, so every field, AddressId included, is
 * null until set, and the address's kind rests on AddresstypeType alone.
 */
namespace Renberen.Entidades
{
    /// <summary>
    /// A saved address. AddresstypeType is "BILLINGADDRESS", "SHIPPINGADDRESS" or "-".
    /// </summary>
    public class UserAddressVM
    {
        public string AddressId { get; set; }
        public string AddresstypeType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string EmailAddress { get; set; }
        public string Phone { get; set; }
        public string Country { get; set; }
        public string StateDepartment { get; set; }
        public string TownCity { get; set; }
        public string PostcodeZip { get; set; }
        public string DeliveryNote { get; set; }
    }
}
