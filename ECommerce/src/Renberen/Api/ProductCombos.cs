/*
 * Fetches one combo as a product, and the business's combo list, in the current language from the
 * JSON service.
 */
using System;
using System.Collections.Generic;
using Renberen.Entidades;

namespace Renberen.Api
{
    public class ProductCombos
    {

        public async static System.Threading.Tasks.Task<ProductVM> GetProductCombo(string ComboCode)
        {
            try
            {                
                // Same endpoint and path shape as ProductsApi.getProduct, with the combo code in
                // the product-code slot; any exception yields null.
                return await GetJsonApi.GetResult<ProductVM>("Product", ComboCode + "/" + AppSettings.BusinessId + "/" + AppSettings.Language);
            }
            catch (Exception)
            { }
            return null;
        }
        public async static System.Threading.Tasks.Task<List<ProductCombosVM>> GetProductCombos()
        {
            try
            {                
                return await GetJsonApi.GetResult<List<ProductCombosVM>>("ProductCombos", AppSettings.BusinessId + "/" + AppSettings.Language);
            }
            catch (Exception)
            {
                // Only a thrown exception gives the empty list; a null from the service passes
                // through.
                return new List<ProductCombosVM>();
            }
        }
        public async static System.Threading.Tasks.Task<List<ProductCombosVM>> getProductCombosUnmodifiable()
        {
            var result = new List<ProductCombosVM>();
            try
            {
                result = await GetProductCombos();
            }
            catch (Exception)
            {
            }
            // Wraps GetProductCombos so that a null result also becomes an empty list.
            return result ?? new List<ProductCombosVM>();
        }
    }
}
