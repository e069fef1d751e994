/*
 * Carries one combo variant as flat properties, each prefixed Combo except TaxAmount. ComboPrice
 * and TaxAmount are separate decimals, so any tax-inclusive total must be computed by the caller.
 */
namespace Renberen.Entidades
{
	public class ComboVariantsVM
	{
		public string ComboBusinessId { get; set; }
		public string ComboCode { get; set; }
		public string ComboParent { get; set; }
		public int ComboViewsCount { get; set; }
		public string ComboResourceLink { get; set; }
		public string ComboRedirectTo { get; set; }
		public decimal ComboPrice { get; set; }
		public int ComboQuantity { get; set; }
		public string ComboTags { get; set; }
		public string ComboName { get; set; }
		public decimal TaxAmount { get; set; }
		public string ComboDescription { get; set; }
		public string ComboAlternativeText { get; set; }


	}
}
