namespace ECommerce.Model
{
    /// <summary>
    /// One catalog page request. Brand is a JSON array of brand names; PageIndex starts at 1.
    /// </summary>
    public class FilterFields
    {
        public string Catalogo { get; set; }
        public string Category { get; set; }
        public string Brand { get; set; }
        public int PriceFrom { get; set; }
        public int PriceTo { get; set; }
        public float Ratings { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }
}
