/*
 * Shapes one catalog page. CatalogVM groups category and brand lists, the most-viewed products and
 * the page's products, plus meta tags, the selected category and a page count. ProductInCatalog is
 * the per-product entry shared by both MostViews and Products. None of the lists has an
 * initializer, so each is null until assigned and must be checked before iterating.
 */
using System.Collections.Generic;

namespace Renberen.Entidades
{
    public class CatalogVM
    {
        public List<CategoryVM> Categories { get; set; }

        public List<string> Brands { get; set; }

        public List<ProductInCatalog> MostViews { get; set; }

        public List<ProductInCatalog> Products { get; set; }

        public string metaDescription { get; set; }

        public string metaKeywords { get; set; }

        public string SelectedCategory { get; set; }

        public int TotalPages { get; set; }
    }
    public class ProductInCatalog
    {
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string ProductDescription { get; set; }
        public string FeaturedImage { get; set; }
        public string SecondImage { get; set; }
        public decimal Rating { get; set; }
        public string Brand { get; set; }
        public decimal Price { get; set; }
        public int ViewsCount { get; set; }
        public string ImageAlternativeText { get; set; }
        public string SecondImageAlternativeText { get; set; }
        public int SortOrder { get; set; }
        public string ProductType { get; set; }
        /// <summary>
        /// Like the page-level lists, images is null unless something assigns it.
        /// </summary>
        public List<ProductImagesVM> images { get; set; }
        /// <summary>
        /// WithDiscount, DiscountValue and Discount are independent fields, and nothing here
        /// derives one from another or from Price.
        /// </summary>
        public bool WithDiscount { get; set; }
        public decimal DiscountValue { get; set; }
        public string RoyaltiesType { get; set; }
        public decimal Discount { get; set; }
    }
}
