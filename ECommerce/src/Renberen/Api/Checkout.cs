/*
 * Sends each checkout step to the web API as a POST whose body is a JSON array with no keys:
 * shipping orders, regular orders, PayPal orders, order payments, order conversions and failure
 * emails. Every method takes the same path. It collects its arguments and AppSettings values into
 * an ArrayList, serializes the list with Newtonsoft, passes the string to
 * GetJsonApi.PostAsJsonAsync, and returns true only when the status is exactly 200 OK. Every
 * method except SendEmailFailTransactionOnlinePayment then calls DatabaseManager.UpdateCartCookie.
 * The class holds no state of its own but reads AppSettings when called, so business, user and
 * language must be set beforehand. No method lets an exception escape.
 */
using System;
using System.Threading.Tasks;
using System.Collections;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.Specialized;
using Renberen.Entidades;
using Renberen.Storage;

namespace Renberen.Api
{
    public class Checkout
    {
        #region Métodos Públicos
        /// <summary>
        /// Posts to InsertShippingOrder. Because the JSON carries no names, only position
        /// identifies a value: index 0 is dataOrder, 1 orderId, 2 shippingTax, 3 the email, 4 ip, 5
        /// total and 6 shippingDiscount. Reordering the Add calls changes what sits at each index.
        /// </summary>
        public static async Task<bool> insertShippingOrder(string dataOrder, string orderId, string shippingTax, string emailAddess, string ip, string total, string shippingDiscount)
        {
            bool success = false;
            string paramList = string.Empty;
            // Used only to refresh the cart cookie after a 200 reply.
            DatabaseManager db = new DatabaseManager();
            // An untyped ArrayList lets strings and other values share one list, and Newtonsoft
            // writes each element by its runtime type.
            ArrayList lp = new ArrayList();
            try
            {
                lp.Add(dataOrder);
                lp.Add(orderId);
                lp.Add(shippingTax);
                lp.Add(emailAddess);
                lp.Add(ip);
                lp.Add(total);
                lp.Add(shippingDiscount);

                // dataOrder is added as a string, so if it already holds JSON it is embedded as an
                // escaped string element, not as a nested object.
                paramList = JsonConvert.SerializeObject(lp);

                // PostAsJsonAsync returns null when the request throws HttpRequestException.
                // Reading Content from null then throws NullReferenceException, which the catch
                // below turns into false.
                using (var message = await GetJsonApi.PostAsJsonAsync("InsertShippingOrder", paramList))
                {
                    var response = await message.Content.ReadAsStringAsync();
                    // Only 200 counts: a 201 Created or 204 No Content reply leaves success false
                    // and skips the cookie update.
                    if (message.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        success = true;
                        // success is already true here, so if UpdateCartCookie throws, the catch
                        // swallows it and the method still returns true.
                        db.UpdateCartCookie();
                    }
                }
            }
            catch (Exception ex) { }
            return success;
        }

        /// <summary>
        /// Same seven-element layout as insertShippingOrder, with shippingAmount at index 2, posted
        /// to InsertOrder.
        /// </summary>
        public static async Task<bool> InsertOrder(string dataOrder, string orderId, string shippingAmount, string emailAddess, string ip, string total, string shippingDiscount)
        {
            bool success = false;
            string paramList = string.Empty;
            DatabaseManager db = new DatabaseManager();
            ArrayList lp = new ArrayList();
            try
            {
                lp.Add(dataOrder);
                lp.Add(orderId);
                lp.Add(shippingAmount);
                lp.Add(emailAddess);
                lp.Add(ip);
                lp.Add(total);
                lp.Add(shippingDiscount);

                paramList = JsonConvert.SerializeObject(lp);

                using (var message = (await GetJsonApi.PostAsJsonAsync("InsertOrder", paramList)))
                {
                    var response = await message.Content.ReadAsStringAsync();
                    if (message.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        success = true;
                        db.UpdateCartCookie();
                    }
                }
            }
            catch (Exception ex) { }
            return success;
        }

        /// <summary>
        /// Same seven-element layout as InsertOrder, posted to Paypal/ReadyToCheckoutPaypal.
        /// </summary>
        public static async Task<bool> InsertPaypalOrder(string dataOrder, string orderId, string shippingAmount, string emailAddess, string ip, string total, string shippingDiscount)
        {
            bool success = false;
            string paramList = string.Empty;
            DatabaseManager db = new DatabaseManager();
            ArrayList lp = new ArrayList();
            try
            {
                lp.Add(dataOrder);
                lp.Add(orderId);
                lp.Add(shippingAmount);
                lp.Add(emailAddess);
                lp.Add(ip);
                lp.Add(total);
                lp.Add(shippingDiscount);

                paramList = JsonConvert.SerializeObject(lp);

                using (var message = (await GetJsonApi.PostAsJsonAsync("Paypal/ReadyToCheckoutPaypal", paramList)))
                {
                    var response = await message.Content.ReadAsStringAsync();
                    if (message.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        success = true;
                        db.UpdateCartCookie();
                    }
                }
            }
            catch (Exception ex) { }
            return success;
        }

        /// <summary>
        /// Sends six elements: dataOrder, the user's email, ip, total, the user id and the business
        /// id. If AppSettings.User is null, the first access to it throws and the method returns
        /// false without posting.
        /// </summary>
        public static async Task<bool> InsertOrderPayment(string dataOrder, string ip, string total)
        {
            bool success = false;
            string paramList = string.Empty;
            DatabaseManager db = new DatabaseManager();
            ArrayList lp = new ArrayList();
            try
            {
                lp.Add(dataOrder);
                lp.Add(AppSettings.User.Email);
                lp.Add(ip);
                lp.Add(total);
                lp.Add(AppSettings.User.Id);
                lp.Add(AppSettings.BusinessId);

                paramList = JsonConvert.SerializeObject(lp);

                using (var message = ( await GetJsonApi.PostAsJsonAsync("InsertOrderPayment", paramList)))
                {
                    var response = await message.Content.ReadAsStringAsync();
                    if (message.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        success = true;
                        db.UpdateCartCookie();
                    }
                }
            }
            catch (Exception ex) { }
            return success;
        }

        /// <summary>
        /// Sends twelve elements, starting with the business id and the language and ending with
        /// the user id and orderId. dataOrder is serialized first, so a dictionary {"a":"1"} goes
        /// out as the string element "{\"a\":\"1\"}" inside the outer array.
        /// </summary>
        public async static Task<bool> convertToOrderPayment(string orderId, Dictionary<string, string> dataOrder, string total, string ip, string currentSymbol, NameValueCollection query)
        {
            bool success = false;
            string paramList = string.Empty;
            DatabaseManager db = new DatabaseManager();
            ArrayList lp = new ArrayList();
            try
            {
                lp.Add(AppSettings.BusinessId);
                lp.Add(AppSettings.Language);
                lp.Add(total);
                lp.Add(JsonConvert.SerializeObject(dataOrder));
                lp.Add(ip);
                // query must hold response, response_code, responsetext and authcode. A missing
                // key gives null from NameValueCollection, the ToString call then throws, and the
                // method returns false before anything is posted.
                lp.Add(query["response"].ToString());
                lp.Add(query["response_code"].ToString());
                lp.Add(query["responsetext"].ToString());
                lp.Add(currentSymbol);
                lp.Add(query["authcode"].ToString());
                lp.Add(AppSettings.User.Id);
                lp.Add(orderId);

                paramList = JsonConvert.SerializeObject(lp);

                using (var message = (await GetJsonApi.PostAsJsonAsync("App/InsertConvertToOrderpayment", paramList)))
                {
                    var response = await message.Content.ReadAsStringAsync();
                    if (message.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        success = true;
                        db.UpdateCartCookie();
                    }
                }
            }
            catch (Exception ex) { }
            return success;
        }

        /// <summary>
        /// Sends ten elements in a different order from convertToOrderPayment: orderId comes first
        /// and the language last, with no business or user id. The same four query keys are
        /// required.
        /// </summary>
        public async static Task<bool> convertToOrder(string orderId, Dictionary<string, string> dataOrder, string total, string ip, string currentSymbol, NameValueCollection query)
        {
            bool success = false;
            string paramList = string.Empty;
            DatabaseManager db = new DatabaseManager();
            ArrayList lp = new ArrayList();
            try
            {
                lp.Add(orderId);
                lp.Add(JsonConvert.SerializeObject(dataOrder));
                lp.Add(total);
                lp.Add(ip);
                lp.Add(query["response"].ToString());
                lp.Add(query["response_code"].ToString());
                lp.Add(query["responsetext"].ToString());
                lp.Add(currentSymbol);
                lp.Add(query["authcode"].ToString());
                lp.Add(AppSettings.Language);

                paramList = JsonConvert.SerializeObject(lp);

                using (var message = (await GetJsonApi.PostAsJsonAsync("App/ConvertToOrder", paramList)))
                {
                    var response = await message.Content.ReadAsStringAsync();
                    if (message.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        success = true;
                        db.UpdateCartCookie();
                    }
                }
            }
            catch (Exception ex) { }
            return success;
        }

        /// <summary>
        /// Sends nine elements. jsonDataUser is already a string and is added unchanged.
        /// pointsIsChecked is sent as a string, not a JSON boolean. No query collection is
        /// involved, so only a null AppSettings value or a failed request yields false.
        /// </summary>
        public static async Task<bool> convertPayPalToOrder(string orderId, string jsonDataUser, string ip, string total,
           string paymentId, string payerId, string walletId, string pointsIsChecked)
        {
            bool success = false;
            string paramList = string.Empty;
            ArrayList lp = new ArrayList();
            DatabaseManager db = new DatabaseManager();
            try
            {
                lp.Add(orderId);
                lp.Add(total);
                lp.Add(paymentId);
                lp.Add(payerId);
                lp.Add(AppSettings.Language);
                lp.Add(jsonDataUser);
                lp.Add(walletId);
                lp.Add(pointsIsChecked);
                lp.Add(ip);

                paramList = JsonConvert.SerializeObject(lp);

                using (var message = (await GetJsonApi.PostAsJsonAsync("Paypal/ConvertToOrder", paramList)))
                {
                    var response = await message.Content.ReadAsStringAsync();
                    if (message.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        success = true;
                        db.UpdateCartCookie();
                    }
                }
            }
            catch (Exception ex) { }
            return success;

        }

        /// <summary>
        /// Sends eleven elements with orderId first and the user id last, and needs the same four
        /// query keys. On a 200 reply it only sets success; unlike every other method here it
        /// leaves the cart cookie untouched.
        /// </summary>
        public async static Task<bool> SendEmailFailTransactionOnlinePayment(string orderId, Dictionary<string, string> dataOrder, string total, string ip, string currentSymbol, NameValueCollection query)
        {
            bool success = false;
            string paramList = string.Empty;
            DatabaseManager db = new DatabaseManager();
            ArrayList lp = new ArrayList();
            try
            {
                lp.Add(orderId);
                lp.Add(AppSettings.Language);
                lp.Add(total);
                lp.Add(JsonConvert.SerializeObject(dataOrder));
                lp.Add(ip);
                lp.Add(query["response"].ToString());
                lp.Add(query["response_code"].ToString());
                lp.Add(query["responsetext"].ToString());
                lp.Add(currentSymbol);
                lp.Add(query["authcode"].ToString());
                lp.Add(AppSettings.User.Id);

                paramList = JsonConvert.SerializeObject(lp);

                using (var message = (await GetJsonApi.PostAsJsonAsync("App/SenEmailFailTransactionOnlinePayment", paramList)))
                {
                    var response = await message.Content.ReadAsStringAsync();
                    if (message.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        success = true;
                    }
                }
            }
            catch (Exception ex) { }
            return success;
        }

        /// <summary>
        /// Sends seven elements. shippingAmount is a decimal, so it is written as a JSON number
        /// while the other elements are strings. AppSettings.Business must be non-null or the
        /// method returns false.
        /// </summary>
        public async static Task<bool> convertOrderWallet(string orderId, Dictionary<string, string> dataOrder, string total, string ip, string currentSymbo, decimal shippingAmount)
        {
            bool success = false;
            string paramList = string.Empty;
            DatabaseManager db = new DatabaseManager();
            ArrayList lp = new ArrayList();
            try
            {
                lp.Add(JsonConvert.SerializeObject(dataOrder));
                lp.Add(orderId);
                lp.Add(total);
                lp.Add(ip);
                lp.Add(shippingAmount);
                lp.Add(AppSettings.Business.MainCurrencySymbol);
                lp.Add(AppSettings.Language);

                paramList = JsonConvert.SerializeObject(lp);

                using (var message = (await GetJsonApi.PostAsJsonAsync("ConvertOrderWallet", paramList)))
                {
                    var response = await message.Content.ReadAsStringAsync();
                    if (message.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        success = true;
                        db.UpdateCartCookie();
                    }
                }
            }
            catch (Exception ex) { }
            return success;
        }

        /// <summary>
        /// Same ten-element layout and query keys as convertToOrder, but posted to
        /// App/SendEmailFailTransaction. It refreshes the cart cookie on a 200 reply.
        /// </summary>
        public async static Task<bool> SendEmailFailTransaction(string orderId, Dictionary<string, string> dataOrder, string total, string ip, string currentSymbol, NameValueCollection query)
        {
            bool success = false;
            string paramList = string.Empty;
            DatabaseManager db = new DatabaseManager();
            ArrayList lp = new ArrayList();
            try
            {
                lp.Add(orderId);
                lp.Add(JsonConvert.SerializeObject(dataOrder));
                lp.Add(total);
                lp.Add(ip);
                lp.Add(query["response"].ToString());
                lp.Add(query["response_code"].ToString());
                lp.Add(query["responsetext"].ToString());
                lp.Add(currentSymbol);
                lp.Add(query["authcode"].ToString());
                lp.Add(AppSettings.Language);

                paramList = JsonConvert.SerializeObject(lp);

                using (var message = (await GetJsonApi.PostAsJsonAsync("App/SendEmailFailTransaction", paramList)))
                {
                    var response = await message.Content.ReadAsStringAsync();
                    if (message.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        success = true;
                        db.UpdateCartCookie();
                    }
                }
            }
            catch (Exception ex) { }
            return success;
        }
        #endregion
    }
}
