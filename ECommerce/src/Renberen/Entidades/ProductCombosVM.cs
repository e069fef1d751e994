/*
 * Holds a combo's fields as plain settable properties with no logic, so whatever the source omits
 * keeps its default, and the three lists stay null until filled.
 */
using System;
using System.Collections.Generic;

namespace Renberen.Entidades
{
    /// <summary>
    /// A combo as listed on the home page.
    /// </summary>
    public class ProductCombosVM
    {
        public string ComboCode { get; set; }
        public string ComboName { get; set; }
        public string ComboDescription { get; set; }
        public string ComboResourceLink { get; set; }
        public string ComboRedirectTo { get; set; }
        public string ComboTags { get; set; }
        /// <summary>
        /// Unlike ProductVM, it has no discount fields, only this single price and the gift-wrap
        /// price.
        /// </summary>
        public decimal ComboPrice { get; set; }
        public decimal ComboGiftWrapPrice { get; set; }
        public int ComboQuantity { get; set; }
        public int ComboViewsCount { get; set; }
        public bool ComboIsActive { get; set; }
        public bool ComboCollectTax { get; set; }
        public bool ComboGiftOption { get; set; }
        public bool ComboShowInFeatured { get; set; }
        public DateTime ComboCreationDate { get; set; }
        public List<ComboDetailVM> ComboDetail { get; set; }
        public List<CommentVM> Comments { get; set; }
        public List<ProductImagesVM> Images { get; set; }
    }
}
