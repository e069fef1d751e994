/*
 * Registers or removes this device's push token on the web API by posting an anonymous object
 * serialized with Newtonsoft. Both methods are async void and swallow every exception, so callers
 * get no result and cannot await completion.
 */
using System;
using Renberen.Entidades;
using Renberen.Storage;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Xamarin.Forms;

namespace Renberen.Api
{
    public class UserNotification
    {
        /// <summary>
        /// Api que guarda e elimina los tokens de los dispositivos
        /// </summary>
        #region Métodos Públicos
        internal async static void SaveNotificationToken()
        {
            try
            {
                // Property names are sent exactly as spelled, with no casing policy. When there is
                // no user, the literal "ANONIMO" is sent as UserId.
                using (var message = (await GetJsonApi.PostAsJsonAsync("Notification/SaveToken", JsonConvert.SerializeObject(
                new
                {
                    businessId = AppSettings.BusinessId,
                    UserId = AppSettings.User?.Id ?? "ANONIMO",
                    deviceToken = AppSettings.SNSToken,
                    platfom = Device.RuntimePlatform,
                    DeviceId = CrossDeviceInfo.Current.Id,
                    cultureName = AppSettings.Language
                }))))
                {
                    var response = await message.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
            }
        }

        internal async static void RemoveToken()
        {
            try
            {
                // Removal sends only the business id, token and device id, with no user id.
                using (var message = (await GetJsonApi.PostAsJsonAsync("Notification/RemoveToken", JsonConvert.SerializeObject(
                new
                {
                    businessId = AppSettings.BusinessId,
                    deviceToken = AppSettings.SNSToken,
                    DeviceId = CrossDeviceInfo.Current.Id
                }))))
                {
                    var response = await message.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
    }
}
