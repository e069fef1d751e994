namespace ECommerce.Model
{
    /// <summary>
    /// The field and direction chosen on the sort page.
    /// </summary>
    public class SortFields
    {
        public enum SortType { PRICE, PRODUCTNAME, POINTS, MOSTVIEWED }

        public SortType type { get; set; }
        public bool IsAsc { get; set; }
    }
}
