/*
 * Fetches the business's referral settings from the JSON service by business id only, returning
 * null whenever the call throws.
 */
using System;
using Renberen.Entidades;

namespace Renberen.Api
{
    public class Referral
    {

        public async static System.Threading.Tasks.Task<ReferralVM> getReferral()
        {
            try
            {
                return await GetJsonApi.GetResult<ReferralVM>("referral", AppSettings.BusinessId);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
