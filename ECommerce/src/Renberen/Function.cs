using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Renberen.Entidades;
using Renberen.Storage;
using Xamarin.Forms;

namespace Renberen
{
    /// <summary>
    /// Helpers shared by the pages and the API client: dialogs, ids, language, session, push
    /// navigation, outside services and the card gateway.
    /// </summary>
    public static class Function
    {
        public enum HashTypeSession { store, google, facebook }

        #region Dialogs
        /// <summary>
        /// Shows or hides the loading dialog. The key is a resource key unless isResource is false.
        /// </summary>
        public static void showLoading(bool show, string key = "pleaseWait", bool isResource = true)
        {
            if (show)
                UserDialogs.Instance.ShowLoading(text(key, isResource));
            else
                UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Success, error and alert close the loading dialog first, since callers rely on it.
        /// </summary>
        public static void showSuccess(string message, bool isResource = true)
        {
            UserDialogs.Instance.HideLoading();
            UserDialogs.Instance.ShowSuccess(text(message, isResource));
        }

        public static void showError(string message, bool isResource = true)
        {
            UserDialogs.Instance.HideLoading();
            UserDialogs.Instance.ShowError(text(message, isResource));
        }

        /// <summary>
        /// The title is always a resource key; an empty one means no title.
        /// </summary>
        public static void showAlert(string title, string message, bool isResource = true)
        {
            UserDialogs.Instance.HideLoading();
            UserDialogs.Instance.Alert(text(message, isResource), string.IsNullOrEmpty(title) ? null : text(title, true));
        }

        private static string text(string key, bool isResource)
        {
            return !isResource || string.IsNullOrEmpty(key) ? key : AppResources.Extensions.Resources.GetString(key) ?? key;
        }
        #endregion

        public static bool validateEmail(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static void OpenApp(string url)
        {
            Device.OpenUri(new Uri(url));
        }

        public static T OnPlatform<T>(T iOS, T android)
        {
            return Device.RuntimePlatform == Device.iOS ? iOS : android;
        }

        #region Session
        public static string getSessionId()
        {
            return String.Format("_APP_{0}", Guid.NewGuid().ToString());
        }

        /// <summary>
        /// A new cart: the running app moves to it too, not only the caller.
        /// </summary>
        public static string getCartCookie()
        {
            AppSettings.CartCookie = Guid.NewGuid().ToString();
            return AppSettings.CartCookie;
        }

        /// <summary>
        /// The id settings are stored under. Before sign-in it comes from the stored session, where
        /// a guest is saved with an empty Id and the email "ANONIMO", the id a guest runs under.
        /// </summary>
        public static string getUserId()
        {
            if (AppSettings.User?.Id != null)
                return AppSettings.User.Id;
            UserLogin session = new DatabaseManager().getSession();
            if (session == null)
                return "ANONIMO";
            return session.IsAuthenticated ? session.Id : session.Email;
        }

        public static async Task UpsertSession(string userId)
        {
            if (!await Api.Sessions.UpdateSession(userId))
                await Api.Sessions.InsertSession(userId);
        }

        /// <summary>
        /// False once the "exp" (Unix seconds) in the token's payload has passed. A token that is
        /// not header.payload.signature with an "exp" counts as valid.
        /// </summary>
        public static bool ValidateExpirationToken()
        {
            string[] parts = (AppSettings.User?.Token ?? string.Empty).Split('.');
            if (parts.Length != 3)
                return true;
            try
            {
                string payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                long? exp = (long?)JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)))["exp"];
                return exp == null || DateTimeOffset.FromUnixTimeSeconds(exp.Value) > DateTimeOffset.UtcNow;
            }
            catch (Exception)
            {
                return true;
            }
        }
        #endregion

        #region Language
        public static string getCultureInfo()
        {
            return AppSettings.Language == "en" ? "en" : "es";
        }

        public static void setLanguajes()
        {
            CultureInfo culture = new CultureInfo(getCultureInfo());
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
        #endregion

        #region Navigation
        /// <summary>
        /// Opens the login tabs as a modal page; LoginPage and SignInPage close it when done.
        /// </summary>
        public static void RequestLogin(INavigation navigation, bool animated)
        {
            AppSettings.IsPopModal = true;
            Device.BeginInvokeOnMainThread(() => navigation.PushModalAsync(new ECommerce.View.AccountTabbed(), animated));
        }

        /// <summary>
        /// Opens the page a tapped push notification points to (see Entidades.Notification).
        /// </summary>
        public static async Task LoadNavigationOfNotify(string notification, string value, NavigationPage navigation)
        {
            switch (notification)
            {
                case Notification.NewProducts:
                    await navigation.PushAsync(new ECommerce.View.Products.ProductsPage(await new Api.ProductsApi().getRecentlyAdded(), navigation)
                    {
                        Title = AppResources.Extensions.Resources.GetString("newProducts")
                    });
                    break;
                case Notification.Discounts:
                    await navigation.PushAsync(new ECommerce.View.Offers.OffersPage(AppResources.Extensions.Resources.GetString("offers"), "", "offers.png"));
                    break;
                case Notification.OrderStatusChange:
                    await navigation.PushAsync(new ECommerce.View.Orden.OrdenPage());
                    break;
                case Notification.ChangeProductPrice:
                    await navigation.PushAsync(new ECommerce.View.ProductDetail.ProductDetailPage(JsonConvert.DeserializeObject<ChangedPrice>(value).ProductCode));
                    break;
            }
        }
        #endregion

        #region Outside services
        /// <summary>
        /// Geo-IP lookup of this device's public address; null on failure.
        /// </summary>
        public static async Task<Location> GetLocation()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    string json = await client.GetStringAsync(Environment.GetEnvironmentVariable("STORE_GEOIP") ?? "https://freegeoip.app/json/");
                    return JsonConvert.DeserializeObject<Location>(json);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string getIp()
        {
            return DependencyService.Get<ECommerce.IServices.IDevice>().GetIpAddress();
        }

        /// <summary>
        /// Synchronous GET; returns the body.
        /// </summary>
        public static string getResponse(string url)
        {
            return send(new HttpRequestMessage(HttpMethod.Get, url));
        }

        public static ECommerce.Model.FacebookUser GetUserInfoFacebook(string accessToken)
        {
            return JsonConvert.DeserializeObject<ECommerce.Model.FacebookUser>(getResponse((Environment.GetEnvironmentVariable("FACEBOOK_GRAPH") ?? "https://graph.facebook.com/") + "me?fields=email,first_name,last_name&access_token=" + Uri.EscapeDataString(accessToken)));
        }

        public static ECommerce.Model.InfoGoogleUser GetUserInfoGoogle(string accessToken)
        {
            JObject claims = JObject.Parse(getResponse((Environment.GetEnvironmentVariable("GOOGLE_OAUTH2") ?? "https://oauth2.googleapis.com/") + "tokeninfo?id_token=" + Uri.EscapeDataString(accessToken)));
            return new ECommerce.Model.InfoGoogleUser { DisplayName = (string)claims["name"] };
        }

        /// <summary>
        /// PayPal OAuth token for the app's client id and secret; null on failure.
        /// </summary>
        public static string getAccesToken()
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, AppSettings.PayPalApi + "oauth2/token")
                {
                    Content = new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("grant_type", "client_credentials") })
                };
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(AppSettings.PayPalClientId + ":" + AppSettings.PayPalSecretCode)));
                return (string)JObject.Parse(send(request))["access_token"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The payer id of a PayPal payment; null on failure.
        /// </summary>
        public static string getPayerId(string paymentId, string accessToken)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, AppSettings.PayPalApi + "payments/payment/" + paymentId);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                return (string)JObject.Parse(send(request))["payer"]["payer_info"]["payer_id"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string send(HttpRequestMessage request)
        {
            using (var client = new HttpClient())
            using (HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult())
            {
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }
        #endregion

        #region Card payment
        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text.
        /// </summary>
        public static string md5(string input)
        {
            using (MD5 hash = MD5.Create())
            {
                return string.Concat(hash.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// A sale at the card gateway (Business.POSUrl). The reply is a query string, returned as
        /// its fields (response "1" = approved, hash to be checked by the caller).
        /// </summary>
        public static NameValueCollection ProcesarPagoCredomatic(string orderId, decimal amount, string ccNumber, string expMonth, string expYear, string cvv, string address1, string address2)
        {
            Business business = AppSettings.Business;
            string amountText = amount.ToString("0.00", CultureInfo.InvariantCulture);
            string time = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            var fields = new System.Collections.Generic.Dictionary<string, string>
            {
                { "type", "sale" },
                { "key_id", business.POSPublicKey },
                { "time", time },
                { "hash", md5($"{orderId}|{amountText}|{time}|{business.POSPrivateKey}") },
                { "orderid", orderId },
                { "amount", amountText },
                { "ccnumber", ccNumber },
                { "ccexp", expMonth + expYear.Substring(expYear.Length - 2) },
                { "cvv", cvv },
                { "address1", address1 },
                { "address2", address2 }
            };
            if (!business.SkipPOSProcessorId)
                fields.Add("processor_id", business.MainCurrencyCode == "USD" ? business.POSProcessorIdUSD : business.POSProcessorIdCOR);

            string reply = send(new HttpRequestMessage(HttpMethod.Post, business.POSUrl) { Content = new FormUrlEncodedContent(fields) });
            var result = new NameValueCollection();
            foreach (string pair in reply.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] keyValue = pair.Split(new[] { '=' }, 2);
                result.Add(WebUtility.UrlDecode(keyValue[0]), keyValue.Length > 1 ? WebUtility.UrlDecode(keyValue[1]) : string.Empty);
            }
            return result;
        }

        /// <summary>
        /// After a failed payment: false once the failures logged for this user and business reach
        /// Business.MaxFailedAttempts and the wait time since the last one has not passed.
        /// </summary>
        public static bool canContinue()
        {
            DbContext.OrdersTransactionsLog log = new DatabaseManager().GetTransactionLog();
            return log == null
                || log.NumFailedTransaction < AppSettings.Business.MaxFailedAttempts
                || DateTime.Now >= log.LastTransactionDate.AddMinutes(log.WaitTime);
        }
        #endregion
    }
}
