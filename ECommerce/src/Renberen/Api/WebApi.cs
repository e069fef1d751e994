/*
 * Exposes the configured web API base address from AppSettings.WebApi.
 */
using Renberen.Entidades;

namespace Renberen.Api
{
    public class WebApi
    {
        public static string urlWebApi()
        {
            return AppSettings.WebApi;
        }
    }
}
