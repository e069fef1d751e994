namespace Renberen.Entidades
{
    /// <summary>
    /// One product inside a combo. Quantity is the amount the user picks.
    /// </summary>
    public class ComboDetailVM
    {
        public string ProductFCCode { get; set; }
        public string productFCName { get; set; }
        public string ProductFCResourceLink { get; set; }
        public bool ProductFCInStock { get; set; }
        public decimal ProductFCPrice { get; set; }
        public int ComboDetailQuantity { get; set; }
        public int AllowedAmountForCombo { get; set; }
        public int Quantity { get; set; }
    }
}
