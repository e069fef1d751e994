/*
 * Describes one product category for listing and navigation. ParentCategory stores another
 * category's code as a string, not a reference, so a hierarchy has to be built by looking parents
 * up by code.
 */
namespace Renberen.Entidades
{
    public class CategoryVM
    {
        public string CategoryCode { get; set; }
        public string CategoryName { get; set; }
        public string CategoryDescription { get; set; }
        public string CategoryMetadescription { get; set; }
        public string CategoryMetakeywords { get; set; }
        public string ParentCategory { get; set; }
        public string RedirectTo { get; set; }
        public string ImageFileName { get; set; }
        public int ProductsCount { get; set; }
        public int SortOrder { get; set; }
        public string DetailType { get; set; }
        public int TotalPages { get; set; }
    }
}
