/*
 * Runs catalog queries scoped to AppSettings.BusinessId. The catalog name list and the full
 * category list (with language) are fetched by form-style posts. A filtered, paginated catalog
 * page is fetched through a slash-separated GET route built from FilterFields. The list methods
 * return empty lists on exception, and getCategories returns an empty CatalogVM on exception or
 * null.
 */
using ECommerce.Model;
using Renberen.Entidades;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renberen.Api
{
    public class Categories
    {

        public static async Task<List<String>> getCatalogs()
        {
            try
            {
                return await GetJsonApi.PostResult<List<String>>("App/Catalogs", "businessId=" + AppSettings.BusinessId);
            }
            catch (Exception ) { return new List<String>(); }

        }

        public static async Task<List<CategoryVM>> getAllCategories()
        {
            try
            {
                return await GetJsonApi.PostResult<List<CategoryVM>>("App/Categories", "businessId=" + AppSettings.BusinessId + "&lng=" + AppSettings.Language);
            }
            catch (Exception ) { return new List<CategoryVM>(); }
        }


        public static async Task<CatalogVM> getCategories(FilterFields fields)
        {
            CatalogVM catalog = null;
            try
            {
                // Changes the caller's FilterFields in place: an empty or null Brand becomes "[]",
                // so the brand route segment is never blank.
                if (string.IsNullOrEmpty(fields.Brand))
                {
                    fields.Brand = Newtonsoft.Json.JsonConvert.SerializeObject(new List<string>());                    
                }

                // An empty Category is sent as two single quotes. For example, catalog "C", no
                // category, business "b7", language "es", no brand, prices 0 to 100, rating 4,
                // page 1 and size 20 give C/''/b7/es/filters/[]/Price/0/100/4/pagination/1/20.
                catalog = await GetJsonApi.GetResult<CatalogVM>("CatalogWithPagination", string.Format("{0}/{1}/{2}/{3}/filters/{4}/Price/{5}/{6}/{7}/pagination/{8}/{9}", fields.Catalogo, String.IsNullOrEmpty(fields.Category)? "''": fields.Category, AppSettings.BusinessId, AppSettings.Language, fields.Brand,fields.PriceFrom, fields.PriceTo, fields.Ratings, fields.PageIndex, fields.PageSize));
            }
            catch (Exception ) { }
            return catalog ?? new CatalogVM();
        }

        
    }
}
