namespace ECommerce.Model
{
    /// <summary>
    /// One business phone with the social links shown beside it.
    /// </summary>
    public class Phone
    {
        public string Facebook { get; set; }
        public string Instragram { get; set; }
        public string Whatsapp { get; set; }
        public string PhoneNumber { get; set; }
    }
}
