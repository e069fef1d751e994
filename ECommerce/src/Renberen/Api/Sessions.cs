/*
 * Records and refreshes the app session on the server by posting JSON arrays; both methods return
 * true only for an HTTP 200 reply and false on any other status or exception.
 */
using System;
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;
using Renberen.Entidades;
using Newtonsoft.Json;

namespace Renberen.Api
{
    public class Sessions
    {
        public async static Task<bool> InsertSession(string user)
        {
            bool result = false;
            string objectToSend = string.Empty;
            ArrayList sessionData = new ArrayList();
            HttpResponseMessage response = null;
            try
            {
                // Array order is session id, business id, local time, user; UpdateSession sends
                // user first and session id second, so the two endpoints take different orders.
                sessionData.Add(AppSettings.SessionId);
                sessionData.Add(AppSettings.BusinessId);
                // DateTime.Now.ToString() uses the device's current culture and local time, so the
                // timestamp text varies by locale.
                sessionData.Add(DateTime.Now.ToString());
                sessionData.Add(user);
                objectToSend = JsonConvert.SerializeObject(sessionData);
                using (response = await GetJsonApi.PostAsJsonAsync("User/InsertSession", objectToSend))
                {
                    if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
                        result = true;
                }
            }
            catch (Exception)
            { }
            return result;
        }
        public async static Task<bool> UpdateSession(string user)
        {
            bool result = false;
            string objectToSend = string.Empty;
            ArrayList sessionData = new ArrayList();
            HttpResponseMessage response = null;
            try
            {
                sessionData.Add(user);
                sessionData.Add(AppSettings.SessionId);
                objectToSend = JsonConvert.SerializeObject(sessionData);
                using (response = await GetJsonApi.PostAsJsonAsync("User/UpdateSession", objectToSend))
                {
                    // A non-200 reply throws, and the empty catch leaves result false; the
                    // assignment after the using is reached only on a 200 reply.
                    if (response != null && response.StatusCode == System.Net.HttpStatusCode.OK)
                        result = true;
                    else
                        throw new InvalidOperationException("No se pudo completar la operación.");
                }
                result = true;
            }
            catch (Exception)
            { }
            return result;
        }
    }
}
