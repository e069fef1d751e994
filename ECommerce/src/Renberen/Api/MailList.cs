/*
 * Fetches the business's mailing list and subscribes an email to it through the web API.
 * getMailList returns null for a list flagged Deleted, and insertSubscriber maps the reply status
 * to a result string.
 */
using Renberen.Entidades;
using Renberen.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Renberen.Api
{
    public class MailList
    {
        #region Métodos Públicos
        public async static Task<MailListVM> getMailList()
        {
            MailListVM mailList = new MailListVM();
            try
            {
                // GetResult gives null on failure and replaces the empty instance. That instance
                // is returned only if reading AppSettings throws before the call.
                mailList = await GetJsonApi.GetResult<MailListVM>("GetMailListSubscriber", AppSettings.BusinessId);
                if (mailList != null)
                {
                    // A deleted list is reported as null, the same as a failed read, so callers
                    // cannot tell the two apart.
                    mailList = !mailList.Deleted ? mailList : null;
                }
            }
            catch (Exception ex) { }
            return mailList;
        }

        /// <summary>
        /// The result is one of the literal strings "Success", "Exists" or "Error" that callers compare
        /// against.
        /// </summary>
        public async static Task<string> insertSubscriber(string userName, string email, string mailId)
        {
            string paramList = string.Empty;
            string result = "Error";
            try
            {
                paramList = JsonConvert.SerializeObject(new List<string> { userName, email, AppSettings.Language, mailId });

                using (var response = await GetJsonApi.PostAsJsonAsync("InsertSubscriber", paramList))
                {
                    // 200 gives Success and 409 Conflict gives Exists. Any other status, a null
                    // reply or an exception leaves Error.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        result = "Success";
                    } else if(response.StatusCode == System.Net.HttpStatusCode.Conflict)
                    {
                        result = "Exists";
                    }
                }
            }
            catch (Exception ex) { }
            return result;
        }
        #endregion
    }
}
