/*
 * Fetches the configured business record and its language list by AppSettings.BusinessId. Both
 * methods return null on any exception, so callers must check for null.
 */
using Renberen.Api;
using Renberen.Entidades;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renberen.Api
{
    public class Business
    {
        public static async Task<Entidades.Business> getBusiness()
        {
            try
            {
                return await GetJsonApi.GetResult<Entidades.Business>("GetBusiness",AppSettings.BusinessId);
            }
            catch (Exception ) { return null; }

        }

        public static async Task<List<BusinessLanguagesVM>> getBusinessLanguages()
        {
            try
            {
                return await GetJsonApi.GetResult<List<BusinessLanguagesVM>>("GetBusinessLanguages", AppSettings.BusinessId);
            }
            catch (Exception ) { return null; }
        }

    }
}
