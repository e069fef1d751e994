/*
 * Lists, adds and removes wish-list products for the signed-in user through the JSON service. Add
 * and remove post a JSON array of product code, user id and business id, and return a success flag
 * paired with a message to show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Renberen.Entidades;
using AppResources.Extensions;

namespace Renberen.Api
{
    public class WishList
    {
        /// <summary>
        /// Obtiene la lista de productos del wish-list
        /// </summary>
        public async static Task<List<ProductVM>> GetWishList()
        {
            try
            {
                // The path segment is spelled Whishlist; a failure yields an empty list, while a
                // null from the service passes through.
                return await GetJsonApi.GetResult<List<ProductVM>>("Whishlist", AppSettings.User.Id + "/" + AppSettings.BusinessId + "/" + AppSettings.Language);
            }
            catch (Exception)
            {
                return new List<ProductVM>();
            }
        }

        /// <summary>
        /// Inserta un producto con su código en la lista de deseos
        /// </summary>
        public async static Task<Tuple<bool, string>> InsertWish(string productCode)
        {
            // The error text stays as the result when the call throws or the response is null.
            string result = Resources.GetString("errorProcess");
            bool success = false;
            string objectToSend = string.Empty;
            HttpResponseMessage response = null;

            try
            {
                // This array order, product code, user id, business id, is the same one DeleteWish
                // sends.
                var lsArtWish = new ArrayList();
                lsArtWish.Add(productCode);
                lsArtWish.Add(AppSettings.User.Id);
                lsArtWish.Add(AppSettings.BusinessId);
                objectToSend = JsonConvert.SerializeObject(lsArtWish);

                using (response = await GetJsonApi.PostAsJsonAsync("Catalog/InsertWish", objectToSend))
                {
                    if (response != null)
                    {
                        // A 409 Conflict is treated as success and gets the same added message.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK || response.StatusCode == System.Net.HttpStatusCode.Conflict)
                        {
                            success = true;
                            result = Resources.GetString("addedToWishList");
                        }
                        else
                        {
                            success = false;
                            result = Resources.GetString("NotAddToWishList");
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
            return new Tuple<bool, string>(success, result);
        }

        public async static Task<Tuple<bool, string>> DeleteWish(string productCode)
        {
            // As in InsertWish, the error text is kept if the call throws or no response arrives.
            string result = Resources.GetString("errorProcess");
            bool success = false;
            string objectToSend = string.Empty;
            HttpResponseMessage response = null;
            try
            {
                var lsArtWish = new ArrayList();
                lsArtWish.Add(productCode);
                lsArtWish.Add(AppSettings.User.Id);
                lsArtWish.Add(AppSettings.BusinessId);
                objectToSend = JsonConvert.SerializeObject(lsArtWish);
                using (response = await GetJsonApi.PostAsJsonAsync("Catalog/deleteWish", objectToSend))
                {
                    if (response != null)
                    {
                        // Unlike InsertWish, the message is the raw response body, not a resource
                        // string, whatever the status.
                        success = response.StatusCode == System.Net.HttpStatusCode.OK;
                        // If reading the body throws, the success flag already set stays, while
                        // the message remains the error text.
                        result = await response.Content.ReadAsStringAsync();
                    }

                }

            }
            catch (Exception)
            {
            }
            return new Tuple<bool, string>(success, result);
        }
    }
}
