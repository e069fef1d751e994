namespace Renberen.Entidades
{
    /// <summary>
    /// A custom field value of a product variant. Color is a hex string.
    /// </summary>
    public class ProductCustomFieldsVariantVM
    {
        public string ProductCode { get; set; }
        public string CustomName { get; set; }
        public string CustomValue { get; set; }
        public string ResourceLink { get; set; }
        public string Color { get; set; }
    }
}
