/*
 * Client calls for the current cart and order, identified by AppSettings.CartCookie together with
 * the user email (or "Anonimo") and the business id. Writes build positional string lists,
 * serialize them to a JSON array and post that through GetJsonApi.PostAsJsonAsync, and only HTTP
 * 200 counts as success. Reads use slash-separated routes or form-style strings. A merge refreshes
 * the local cart cookie through DatabaseManager, and order detail combines regular lines with gift
 * card lines from GiftCard.
 */
using AppResources.Extensions;
using ECommerce.Model;
using Renberen.Entidades;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Renberen.Api
{
    public class Cart
    {
        /// <summary>
        /// Builds a seven-element positional array: email or "Anonimo" when not authenticated, cart
        /// cookie, business id, product code, quantity, language and client IP. Item2 starts as the
        /// "errorProcess" text and becomes "addedToCart" or "notAddedToCar" once a response
        /// arrives. If the post throws, the inner catch keeps false and "errorProcess". An
        /// exception while building the list, such as a null item.Product, is rethrown to the
        /// caller.
        /// </summary>
        public static async Task<Tuple<bool, string>> inserCart(ItemCart item)
        {
            string errorMesg = Resources.GetString("errorProcess");
            bool process = false;
            string jsonStr = string.Empty;
            List<string> cartinput = new List<string>();
            try
            {
                cartinput.Add(AppSettings.User.IsAuthenticated ? AppSettings.User.Email : "Anonimo");
                cartinput.Add(AppSettings.CartCookie);
                cartinput.Add(AppSettings.BusinessId);
                cartinput.Add(item.Product.ProductCode);
                cartinput.Add(item.Quantity.ToString());
                cartinput.Add(AppSettings.Language);
                cartinput.Add(Function.getIp());
                jsonStr = JsonConvert.SerializeObject(cartinput);

                try
                {
                    using (HttpResponseMessage res = await GetJsonApi.PostAsJsonAsync("InsertCartItem", jsonStr))
                    {
                        // A null response counts as failure rather than throwing.
                        process = res != null && res.StatusCode == System.Net.HttpStatusCode.OK;
                    }

                    if (process)
                    {
                        errorMesg = Resources.GetString("addedToCart");
                    }
                    else
                    {
                        errorMesg = Resources.GetString("notAddedToCar");
                    }
                }
                catch (Exception ) { }
                
                return new Tuple<bool, string>(process, errorMesg);
            }
            catch (Exception )
            {
                throw ;
            }
        }
        
        /// <summary>
        /// Uses the same first seven positions as inserCart, with the combo code in place of the
        /// product code, then adds "COMBO", an empty string and jsonDetal serialized as a nested
        /// string (empty when jsonDetal is null). For example, {"A1":2} is sent as the text
        /// {"A1":2} inside the array. Messages and exception handling match inserCart.
        /// </summary>
        public static async Task<Tuple<bool, string>> insertComboToCart(ItemCartCombo item, Dictionary<string, int> jsonDetal = null)
        {
            string errorMesg = Resources.GetString("errorProcess");
            bool process = false;
            string jsonStr = string.Empty;
            List<string> cartInput = new List<string>();
            try
            {
                cartInput.Add(AppSettings.User.IsAuthenticated ? AppSettings.User.Email : "Anonimo");
                cartInput.Add(AppSettings.CartCookie);
                cartInput.Add(AppSettings.BusinessId);
                cartInput.Add(item.Combo.ProductCode);
                cartInput.Add(item.Quantity.ToString());
                cartInput.Add(AppSettings.Language);
                cartInput.Add(Function.getIp());
                cartInput.Add("COMBO"); //  product Type
                cartInput.Add(string.Empty);
                cartInput.Add(jsonDetal == null ? string.Empty : JsonConvert.SerializeObject(jsonDetal));

                jsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(cartInput);

                try
                {
                    using (HttpResponseMessage res = await GetJsonApi.PostAsJsonAsync("InsertCartItem", jsonStr))
                    {
                        process = res != null && res.StatusCode == System.Net.HttpStatusCode.OK;
                    }

                    if (process)
                    {
                        errorMesg = Resources.GetString("addedToCart");
                    }
                    else
                    {
                        errorMesg = Resources.GetString("notAddedToCar");
                    }

                }
                catch (Exception ) { }

                return new Tuple<bool, string>(process, errorMesg);
            }
            catch (Exception )
            {
                throw ;
            }
        }


        /// <summary>
        /// Posts [orderId, businessId, couponId] and returns true only for HTTP 200. Exceptions,
        /// including a null response failing at StatusCode, reach the caller instead of becoming
        /// false.
        /// </summary>
        public static async Task<bool> insertCoupon(String orderId, String couponId)
        {
            bool process = false;
            List<string> ids = new List<string>();
            try
            {
                ids.Add(orderId);
                ids.Add(AppSettings.BusinessId);
                ids.Add(couponId);

                using (HttpResponseMessage res = await GetJsonApi.PostAsJsonAsync("InsertCoupon", Newtonsoft.Json.JsonConvert.SerializeObject(ids)))
                {
                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        process = true;
                    }
                    else
                        process = false;
                }

            }
            catch (Exception )
            {
                throw ;
            }
            return process;
        }

        /// <summary>
        /// Sends only the order id, with no business id. Status and exception handling match
        /// insertCoupon.
        /// </summary>
        public static async Task<bool> RemoveCoupon(String orderId)
        {
            bool process = false;
            List<string> ids = new List<string>();
            try
            {
                ids.Add(orderId);

                using (HttpResponseMessage res = await GetJsonApi.PostAsJsonAsync("DeleteCoupon", Newtonsoft.Json.JsonConvert.SerializeObject(ids)))
                {
                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        process = true;
                    }
                    else
                        process = false;
                }

            }
            catch (Exception )
            {
                throw ;
            }
            return process;
        }

        /// <summary>
        /// Posts OrderId, UserId and BID in form style, using the cart cookie as the order id. An
        /// email exactly equal to "ANONIMO" is replaced by "Anonimo", the spelling the insert
        /// methods send for unauthenticated users, and the result is encrypted with
        /// AppSettings.Hash. On exception this returns an empty OrderVM, not null.
        /// </summary>
        public static async Task<OrderVM> getOrderHeader()
        {
            try
            {
                return await GetJsonApi.PostResult<OrderVM>("App/orderheader", String.Format("OrderId={0}&UserId={1}&BID={2}",AppSettings.CartCookie, Encryptor.EncryptorRSA.encrypter(AppSettings.User.Email.Equals("ANONIMO") ? "Anonimo" : AppSettings.User.Email, AppSettings.Hash, 1024, true), AppSettings.BusinessId));
            }
            catch (Exception ) { return new OrderVM(); }
        }

        public static async Task<int> getItemCount()
        {
            try
            {
                // The route is email/businessId/cartCookie, using the raw email with no "ANONIMO"
                // mapping. A null count becomes 0, and so does any exception.
                return (await GetJsonApi.GetResult<int?>("Orders/GetItemCount", AppSettings.User.Email + "/" + AppSettings.BusinessId + "/" + AppSettings.CartCookie)).GetValueOrDefault();
            }
            catch (Exception ) { return 0; }
        }

        public static async Task<OrderVM> getOrderHeaderPayment()
        {
            try
            {
                // Uses the same identifiers as getOrderHeader, but as a GET route
                // cartCookie/email/businessId with the email not encrypted. Returns null on
                // exception, unlike getOrderHeader.
                return await GetJsonApi.GetResult<OrderVM>("getorderpaymentonline", AppSettings.CartCookie+"/"+ (AppSettings.User.Email.Equals("ANONIMO") ? "Anonimo" : AppSettings.User.Email) +"/"+ AppSettings.BusinessId);

            }
            catch (Exception ) { return null;  }
        }
        
        /// <summary>
        /// Loads regular lines first and then appends gift card lines. If the gift card call
        /// throws, the regular lines are still returned. If getorderdetail yields null, AddRange
        /// throws inside the try and the method returns an empty list, even when gift cards exist.
        /// </summary>
        public static async Task<List<OrderDetailVM>> GetOrderDetail(String orderId)
        {
            List<OrderDetailVM> orderList = new List<OrderDetailVM>();
            List<OrderDetailGiftcard> giftCardList = new List<OrderDetailGiftcard>();
            try
            {
                orderList = await GetJsonApi.GetResult<List<OrderDetailVM>>("getorderdetail", orderId + "/" + AppSettings.BusinessId + "/" + AppSettings.Language);
                giftCardList = await GiftCard.getOrderDetailGiftCard(orderId);

                if (giftCardList != null)
                {
                    // Each gift card becomes one line with quantity 1, zero tax and IsGiftCard
                    // set. GroupItemID takes the gift card detail id so the line can be told apart
                    // from regular items.
                    orderList.AddRange(giftCardList.Select(gift => new OrderDetailVM
                    {
                        IdReference = gift.IdReference,
                        Description = gift.Description,
                        Comment = gift.Comment,
                        IsGiftCard = true,
                        OrderId = orderId,
                        ImageUrl = gift.ImageUrl,
                        Quantity = 1,
                        Created = gift.Created,
                        LastModified = gift.LastModified,
                        QtyGeneralProduct = 1,
                        UnitTaxAmount = 0,
                        GroupItemID = gift.OrderDetailGiftCardId,
                        UnitPriceAmount = gift.UnitPriceAmount

                    }));
                }
            }
            catch (Exception ) { }

            return orderList ?? new List<OrderDetailVM>();
        }
        

        /// <summary>
        /// Posts [itemId, language, businessId]. Returns true only for HTTP 200, and exceptions
        /// give false.
        /// </summary>
        public static async Task<bool> deleteItem(String itemId)
        {
            List<string> lst = new List<string>();
            bool result = false;
            try
            {
                lst.Add(itemId);
                lst.Add(AppSettings.Language);
                lst.Add(AppSettings.BusinessId);

                using (HttpResponseMessage res = await GetJsonApi.PostAsJsonAsync("DeleteItem", Newtonsoft.Json.JsonConvert.SerializeObject(lst)))
                {
                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        result = true;
                    }
                }


            }
            catch (Exception ) { }

            return result;
        }

        /// <summary>
        /// The quantity sits second, between the item id and the language, and is sent as text, so
        /// 3 becomes "3". No range check is made here, so zero or negative values go to the server
        /// as given.
        /// </summary>
        public static async Task<bool> UpdateItem(string itemId, int quantity)
        {
            try
            {
                List<string> lst = new List<string>();
                lst.Add(itemId);
                lst.Add(quantity.ToString());
                lst.Add(AppSettings.Language);
                lst.Add(AppSettings.BusinessId);

                using (HttpResponseMessage res = await GetJsonApi.PostAsJsonAsync("UpdateCartItem", Newtonsoft.Json.JsonConvert.SerializeObject(lst)))
                {
                    return res.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
            catch (Exception ) { return false; }
        }

        /// <summary>
        /// The order here is email, cookie, business id, IP, then language, which puts IP and
        /// language the other way round from the insert lists. UpdateCartCookie runs only after
        /// HTTP 200, so a failed merge leaves the local cookie unchanged. If UpdateCartCookie
        /// throws, the method returns false even though the server merged.
        /// </summary>
        public static async Task<bool> mergeCartItem()
        {
            var db = new Renberen.Storage.DatabaseManager();
            try
            {
                List<string> lst = new List<string>();
                lst.Add(AppSettings.User.IsAuthenticated ? AppSettings.User.Email : "Anonimo");
                lst.Add(AppSettings.CartCookie);
                lst.Add(AppSettings.BusinessId);
                lst.Add(Function.getIp());
                lst.Add(AppSettings.Language);
                using (HttpResponseMessage res = await GetJsonApi.PostAsJsonAsync("MergeCartItem", Newtonsoft.Json.JsonConvert.SerializeObject(lst)))
                {
                    if (res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        db.UpdateCartCookie();
                        return true;
                    }
                    else
                        return false;
                }

            }
            catch (Exception ) { return false; }
        }


        /// <summary>
        /// Posts [orderId, comboCode, businessId, language, jsonComboDetail]. The detail is
        /// expected to be serialized already and is nested as a string inside the array.
        /// </summary>
        public static async Task<bool> updateComboItem(string orderId, string comboCode, string jsonComboDetail)
        {
            try
            {
                List<string> cartinput = new List<string>();
                cartinput.Add(orderId);
                cartinput.Add(comboCode);
                cartinput.Add(AppSettings.BusinessId);
                cartinput.Add(AppSettings.Language);
                cartinput.Add(jsonComboDetail);

                using (HttpResponseMessage res = await GetJsonApi.PostAsJsonAsync("UpdateComboItem", Newtonsoft.Json.JsonConvert.SerializeObject(cartinput)))
                {
                    return res.StatusCode == System.Net.HttpStatusCode.OK;

                };


            }
            catch (Exception ) { return false; }
        }

    }
}
