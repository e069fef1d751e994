/*
 * Wraps the calls to the web API. Each method creates its own HttpClient, sets the base address,
 * lets ValidateToken attach the bearer token and reset an expired session, sends one request and
 * disposes the client. The generic methods read the body and deserialize it into T with
 * Newtonsoft, returning default(T) on the failures they catch. The HttpResponseMessage methods
 * hand the raw reply to the caller, or null when HttpRequestException is thrown. The base URL
 * comes from AppSettings.WebApi or from WebApi.urlWebApi(), depending on the method, and each path
 * is relative to it.
 */
using Renberen.Entidades;
using Renberen.Storage;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;

namespace Renberen.Api
{
    public class GetJsonApi
    {
        #region Método Publico

        /// <summary>
        /// Envia y recibe información desde la WebApi
        /// </summary>
        /// <typeparam name="T">Tipo del objeto de respuesta</typeparam>
        /// <param name="path">Ruta de la URL</param>
        /// <param name="data">Datos a enviar a la WebApi</param>
        /// <returns></returns>
        public async static Task<T> PostResult<T>(string path, string data)
        {
            var responseEntity = string.Empty;
            string url = AppSettings.WebApi;

            try
            {
                using (var client = new HttpClient())
                {

                    HttpContent content = new StringContent(string.Empty, Encoding.UTF8, "application/json");

                    client.BaseAddress = new Uri(url);
                    ValidateToken(client);

                    // data is appended after a question mark with an empty body, so it must
                    // already be URL-encoded; path "X" with data "a=1&b=2" posts to X?a=1&b=2.
                    using (var message = client.PostAsync(string.Format("{0}?{1}", path, data), content))
                    {
                        // The status code is not checked: the body of an error reply goes to the
                        // deserializer, and any exception it throws becomes default(T).
                        var response = await (await message).Content.ReadAsStringAsync();

                        return JsonConvert.DeserializeObject<T>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                return default(T);

            }
        }

        /// <summary>
        /// Sends a GET, not a POST. path must be an absolute URI because it becomes the base
        /// address, and data is resolved against it.
        /// </summary>
        public async static Task<T> PostResultByAbsolutePath<T>(string path, string data)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(path);

                    ValidateToken(client);

                    using (var message = client.GetAsync(data))
                    {
                        var response = await (await message).Content.ReadAsStringAsync();

                        return JsonConvert.DeserializeObject<T>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                return default(T);

            }
        }

        /// <summary>
        /// Obtiene y envia la respuesta desde la WebApi
        /// </summary>
        /// <param name="path">Ruta de la URL</param>
        /// <param name="paramList">Datos a enviar</param>
        /// <returns>Retorna una respuesta HttpResponseMessage</returns>
        public async static Task<HttpResponseMessage> PostAsJsonAsync(string path, string paramList)
        {
            string url = AppSettings.WebApi;
            HttpResponseMessage message = null;
            try
            {
                using (var client = new HttpClient())
                {
                    // paramList becomes the body verbatim, so callers pass text that is already
                    // serialized; it is not serialized again.
                    HttpContent content = new StringContent(paramList, Encoding.UTF8, "application/json");

                    client.BaseAddress = new Uri(url);

                    ValidateToken(client);

                    using (var response = client.PostAsync(path, content))
                    {
                        // The reply is returned after the client is disposed. PostAsync buffers
                        // the body by default, so callers can still read Content.
                        message = await response;
                    }
                }
            }
            catch (HttpRequestException ex){}
            return message;
        }

        /// <summary>
        /// Obtiene y envia la respuesta desde la WebApi
        /// </summary>
        /// <param name="path">Ruta de la URL</param>
        /// <param name="paramList">Datos a enviar</param>
        /// <returns>Retorna una respuesta HttpResponseMessage</returns>
        public async static Task<HttpResponseMessage> GetPostResult(string path, string paramList)
        {
            HttpResponseMessage message = null;
            try
            {
                using (var client = new HttpClient())
                {
                    HttpContent content = new StringContent(string.Empty, Encoding.UTF8, "application/json");

                    // The base address comes from WebApi.urlWebApi(), not AppSettings.WebApi. As
                    // in PostResult, the parameters travel in the query string with an empty body.
                    client.BaseAddress = new Uri(WebApi.urlWebApi());

                    ValidateToken(client);

                    using (var response = client.PostAsync(string.Format("{0}?{1}", path, paramList), content))
                    {
                        message = await response;
                    }
                }
            }
            catch (HttpRequestException ex) { }
            return message;
        }

        /// <summary>
        /// Obtiene y envia la respuesta desde la WebApi
        /// </summary>
        /// <typeparam name="T">Tipo del objeto de respuesta</typeparam>
        /// <param name="path">Ruta de la URL</param>
        /// <param name="paramList">Datos a enviar</param>
        /// <returns>Retorna una respuesta genérica</returns>
        public async static Task<T> PostAsJsonAsync<T>(string path, string paramList)
        {
            string url = WebApi.urlWebApi();
            HttpResponseMessage message = null;
            try
            {
                using (var client = new HttpClient())
                {
                    HttpContent content = new StringContent(paramList, Encoding.UTF8, "application/json");

                    client.BaseAddress = new Uri(url);

                    ValidateToken(client);

                    using (var response = client.PostAsync(path, content))
                    {
                        message = await response;

                        var salida = await message.Content.ReadAsStringAsync();
                        // Deserializes without checking the status. Only HttpRequestException maps
                        // to default(T); a Newtonsoft parse error or any other exception reaches
                        // the caller.
                        return JsonConvert.DeserializeObject<T>(salida);
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Obtiene y envia la respuesta desde la WebApi
        /// </summary>
        /// <typeparam name="T">Tipo del objeto de respuesta</typeparam>
        /// <param name="path">Ruta de la URL</param>
        /// <param name="data">Datos a enviar</param>
        /// <returns>Retorna una respuesta genérica</returns>
        public async static Task<T> GetResult<T>(string path, string data)
        {
            string url = AppSettings.WebApi;
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(url);

                    ValidateToken(client);

                    // data is joined to path with a slash, so "GetGiftCardById" with "7/3"
                    // requests GetGiftCardById/7/3. Callers build multi-segment data with their
                    // own slashes.
                    using (var message = client.GetAsync(string.Format("{0}/{1}", path, data)))
                    {
                        var response = await (await message).Content.ReadAsStringAsync();

                        return JsonConvert.DeserializeObject<T>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including a deserialization error, returns default(T), which is
                // null for reference types, so callers must expect null rather than an exception.
                return default(T);

            }
        }

        /// <summary>
        /// When a token exists, attaches it as a Bearer header and then checks its expiry. On
        /// expiry it switches to an anonymous session, saves it locally, registers it with
        /// InsertSession and asks for login. Because it is async void, the caller cannot await it:
        /// the code before the first unfinished await runs synchronously, the login request can run
        /// after the caller's request is sent, and exceptions from that later part never reach the
        /// caller's catch.
        /// </summary>
        private async static void ValidateToken(HttpClient client)
        {
            if (!string.IsNullOrEmpty(AppSettings.User?.Token ?? string.Empty) )
            {
                // The header is set before the expiry check, so the current request still carries
                // the old token; the reset affects only clients created afterwards.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AppSettings.User?.Token ?? string.Empty);
                if (!Function.ValidateExpirationToken())
                {
                    DatabaseManager db = new DatabaseManager();
                    // Clears the token on the existing user object before AppSettings.User is
                    // replaced, so code still holding the old reference sees an empty token.
                    AppSettings.User.Token = string.Empty;
                    AppSettings.SessionId = Function.getSessionId();
                    AppSettings.User = new User { IsAuthenticated = false, Email = "ANONIMO", Id = "ANONIMO", Token = string.Empty };
                    AppSettings.IsEnteredAnonymously = true;
                    db.saveSession("ANONIMO", "", " ", " ", false, Function.HashTypeSession.store.ToString());
                    await Sessions.InsertSession("ANONIMO");
                    Function.RequestLogin(Xamarin.Forms.Application.Current.MainPage.Navigation, false);
                }
            }
        }

        #endregion
    }
}
