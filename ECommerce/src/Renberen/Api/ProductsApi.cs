/*
 * Wraps the catalogue endpoints of the JSON service: single products, listing and carousel sets,
 * keyword search and autocomplete, offer and random picks, and three posts for recommending a
 * product or asking the seller. Every path starts from AppSettings.BusinessId and, for reads,
 * usually AppSettings.Language. Read methods catch every exception and return null for a single
 * product or an empty collection otherwise; post methods return true only for HTTP 200. The
 * listing and carousel methods are instance methods, so callers need a ProductsApi object, while
 * the rest are static.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Linq;
using Renberen.Entidades;
using System.Collections.Generic;

namespace Renberen.Api
{
    public class ProductsApi
    {

        public async static Task<ProductVM> getProduct(string productCode)
        {
            try
            {
                // Path is code/business/language; a failed call gives null, and a null from the
                // service is returned as is.
                using (var response = GetJsonApi.GetResult<ProductVM>("Product", productCode + "/" + AppSettings.BusinessId + "/" + AppSettings.Language))
                    return await response;
            }
            catch (Exception)
            { }
            return null;
        }

        public async Task<List<ProductVM>> getMostViewedProducts()
        {
            try
            {
                // The three App/Products listings differ only in the first path segment, 0 here, 1
                // for recently added and 2 for featured, with the remaining segments fixed at 0/1.
                using (var task = GetJsonApi.GetResult<List<ProductVM>>("App/Products", AppSettings.BusinessId + "/" + AppSettings.Language + "/0/0/1"))
                    return await task;
            }
            catch (Exception)
            { }
            return new List<ProductVM>();
        }

        internal async Task<Dictionary<string, List<ProductVM>>> GetCarouselProducts()
        {
            try
            {
                // One call asks for three named groups with a count of 12 each, written as
                // NAME:count pairs separated by '|'; a failure gives an empty dictionary.
                using (var task = GetJsonApi.GetResult<Dictionary<string, List<ProductVM>>>("Products/GetCarouselProducts", AppSettings.BusinessId + "/" + AppSettings.Language + "/MOSTVIEWED:12|NEW:12|FEATURED:12"))
                    return await task;
            }
            catch (Exception)
            { }
            return new Dictionary<string, List<ProductVM>>();
        }

        public async Task<List<ProductVM>> getRecentlyAdded()
        {

            try
            {
                using (var task = GetJsonApi.GetResult<List<ProductVM>>("App/Products", AppSettings.BusinessId + "/" + AppSettings.Language + "/1/0/1"))
                    return await task;
            }
            catch (Exception)
            { }
            return new List<ProductVM>();
        }
        public async Task<List<ProductVM>> getFeaturedProducts()
        {
            try
            {
                using (var task = GetJsonApi.GetResult<List<ProductVM>>("App/Products", AppSettings.BusinessId + "/" + AppSettings.Language + "/2/0/1"))
                    return await task;
            }
            catch (Exception)
            { }
            return new List<ProductVM>();
        }
        public async static Task<List<ProductVM>> searchProducts(string keywords, int pageIndex = 1)
        {
            var result = new List<ProductVM>();
            // Null keywords make Uri.EscapeDataString throw ArgumentNullException, which ends as
            // an empty list.
            try
            {
                // Keywords go into the path escaped, so '/', '?' or '#' stay in the segment. The
                // result is never null.
                using (var task = GetJsonApi.GetResult<List<ProductVM>>("Search/SearchProducts",
                                    string.Format("{0}/{1}/{2}/{3}",
                                                  AppSettings.BusinessId,
                                                  Uri.EscapeDataString(keywords),
                                                  AppSettings.Language,
                                                  pageIndex)))
                    result = await task;
            }
            catch (Exception)
            { }
            return result ?? new List<ProductVM>();
        }
        public async static Task<List<string>> AutoComplete(string keywords, int pageIndex = 1)
        {
            List<ProductVM> result = new List<ProductVM>();
            List<string> words = new List<string>();
            try
            {
                // WebUtility.UrlEncode turns spaces into '+', so "red shoe" is sent as "red+shoe",
                // while searchProducts sends "red%20shoe".
                using (var task = GetJsonApi.GetResult<List<ProductVM>>("Search/SearchProducts",
                                    string.Format("{0}/{1}/{2}/false/8/{3}/",
                                                  AppSettings.BusinessId,
                                                  WebUtility.UrlEncode(keywords),
                                                  AppSettings.Language,
                                                  pageIndex)))
                    result = await task;
                // Matches are collected field by field, names first, then models, then brands; a
                // product matching in two fields adds two words, and duplicates are not removed.
                words.AddRange(result.Where(w => w.ProductName.IndexOf(keywords, StringComparison.InvariantCultureIgnoreCase) >= 0).Select(s => s.ProductName));
                // A null name, model or brand throws inside these filters, and the catch then
                // returns only the words added before it.
                words.AddRange(result.Where(w => w.Model.IndexOf(keywords, StringComparison.InvariantCultureIgnoreCase) >= 0).Select(s => s.Model));
                words.AddRange(result.Where(w => w.Brand.IndexOf(keywords, StringComparison.InvariantCultureIgnoreCase) >= 0).Select(s => s.Brand));
            }
            catch (Exception)
            {
            }
            return words ?? new List<string>();
        }

        public async static Task<List<ProductVM>> offerProducts()
        {
            List<ProductVM> result = new List<ProductVM>();
            try
            {
                using (var task = GetJsonApi.GetResult<List<ProductVM>>("App/Products/Offer", AppSettings.BusinessId + "/" + AppSettings.Language))
                    result = await task;
                // Each product's image list is replaced by a single featured image built from its
                // ResourceLink, discarding any images the service sent.
                if (result != null)
                    result.ForEach(x => x.Images = new List<ProductImagesVM>() { new ProductImagesVM() { Featured = true, ResourceLink = x.ResourceLink } });
            }
            catch (Exception)
            {
            }
            return result ?? new List<ProductVM>();
        }

        public async static Task<List<ProductVM>> getRandomProducts(int cantidad)
        {
            List<ProductVM> result = new List<ProductVM>();
            try
            {
                using (var task = GetJsonApi.GetResult<List<ProductVM>>("App/Products/Random", string.Format("{0}/{1}/{2}", AppSettings.BusinessId, AppSettings.Language, cantidad)))
                    result = await task;
                // Same image replacement as offerProducts; cantidad goes straight into the path as
                // the third segment.
                if (result != null)
                    result.ForEach(x => x.Images = new List<ProductImagesVM>() { new ProductImagesVM() { Featured = true, ResourceLink = x.ResourceLink } });
            }
            catch (Exception)
            {
            }
            return result ?? new List<ProductVM>();
        }
        public async static Task<bool> postRecommend(string productCode, string toEmail)
        {
            try
            {
                // The body is a JSON array of strings read by position: user id, business id,
                // product code, recipient email, language.
                string objectToSend = Newtonsoft.Json.JsonConvert.SerializeObject(new List<string>() { AppSettings.User.Id, AppSettings.BusinessId, productCode, toEmail, AppSettings.Language });
                using (var response = GetJsonApi.PostAsJsonAsync("Product/Recommend", objectToSend))
                {
                    // Only 200 counts as success; any other status, including other 2xx codes, or
                    // an exception returns false.
                    using (var httpResponse = (await response))
                        return httpResponse.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public async static Task<bool> PostAskSellerQuestion(string productCode, string question)
        {
            try
            {
                // Same positional array as postRecommend, with the question in the fourth slot.
                string objectToSend = Newtonsoft.Json.JsonConvert.SerializeObject(new List<string>() { AppSettings.User.Id, AppSettings.BusinessId, productCode, question, AppSettings.Language });
                using (var response = GetJsonApi.PostAsJsonAsync("Product/AskSellerQuestion", objectToSend))
                {
                    using (var httpResponse = (await response))
                        return httpResponse.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public async static Task<bool> PostAskSellerQuestionWithoutAuth(string userEmail, string productCode, string question)
        {
            try
            {
                // With no signed-in user, the given email takes the user-id slot, and the request
                // goes to Product/Quote rather than AskSellerQuestion.
                string objectToSend = Newtonsoft.Json.JsonConvert.SerializeObject(new List<string>() { userEmail, AppSettings.BusinessId, productCode, question, AppSettings.Language });
                using (var response = GetJsonApi.PostAsJsonAsync("Product/Quote", objectToSend))
                {
                    using (var httpResponse = (await response))
                        return httpResponse.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
