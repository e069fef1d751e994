/*
 * Carries one product's data as plain settable properties with no logic or checks, so any field
 * the source omits keeps its default: null for strings and lists, zero for numbers and false for
 * flags.
 */
using System;
using System.Collections.Generic;

namespace Renberen.Entidades
{
    /// <summary>
    /// A full product, or a combo when ProductType is "COMBO".
    /// </summary>
    public class ProductVM
    {
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string ProductDescription { get; set; }
        /// <summary>
        /// The wish-list page compares this with "COMBO" exactly to choose the combo page over the
        /// detail page.
        /// </summary>
        public string ProductType { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public string Color { get; set; }
        public string BusinessId { get; set; }
        public string Tags { get; set; }
        /// <summary>
        /// A relative path: the wish-list page appends it to AppSettings.UrlS3, and a null or empty
        /// value makes it show noimage.png.
        /// </summary>
        public string ResourceLink { get; set; }
        public string ImageFileName { get; set; }
        public string ImageAlternativeText { get; set; }
        public string ImageRedirectTo { get; set; }
        public string UnitMeasureSize { get; set; }
        public string UnitMeasureWeight { get; set; }
        public string productGuide { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// The offer price, not the amount off.
        /// </summary>
        public decimal DiscountValue { get; set; }
        public decimal GiftWrapPrice { get; set; }
        public decimal GrossWeight { get; set; }
        public decimal NetWeight { get; set; }
        public decimal Height { get; set; }
        public decimal Length { get; set; }
        public decimal Width { get; set; }
        /// <summary>
        /// Units in stock.
        /// </summary>
        public int Quantity { get; set; }
        public int ViewsCount { get; set; }
        /// <summary>
        /// Only when this is true does the wish-list page show DiscountValue, as an offer line
        /// under the price.
        /// </summary>
        public bool WithDiscount { get; set; }
        public bool InStock { get; set; }
        public bool Active { get; set; }
        public bool CollectTax { get; set; }
        public bool GiftOptions { get; set; }
        public bool ShowInFeatured { get; set; }
        public bool ComboIsModifiable { get; set; }
        public DateTime CreationDate { get; set; }
        public List<ProductImagesVM> Images { get; set; }
        /// <summary>
        /// Holds further ProductVM objects, so a product's related items can carry their own
        /// Related lists.
        /// </summary>
        public List<ProductVM> Related { get; set; }
        public List<CommentVM> Comments { get; set; }
        public List<ProductCustomFieldsVariantVM> CustomFields { get; set; }
        public List<ComboDetailVM> ComboDetail { get; set; }
        public List<ComboVariantsVM> ComboVariants { get; set; }
    }
}
