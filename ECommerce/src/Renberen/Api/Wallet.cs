/*
 * Redeems a code into the signed-in user's wallet and reads the wallet balance and log from the
 * JSON service.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using Renberen.Entidades;
using Newtonsoft.Json;
using Renberen.Encryptor;

namespace Renberen.Api
{
	public class Wallet
	{
		public async static System.Threading.Tasks.Task<bool> setCodeRedeemUser(string code)
		{
			HttpResponseMessage response;
			string objectToSend = string.Empty;
			try
			{
				// Only the code is encrypted, by EncryptorRSA with AppSettings.Hash; business id
				// and user id go as plain text in the same array.
				objectToSend = JsonConvert.SerializeObject(new List<string> { AppSettings.BusinessId, AppSettings.User.Id, EncryptorRSA.encrypter(code, AppSettings.Hash, 1024, false) });
				using (response = await GetJsonApi.PostAsJsonAsync("App/SetCodeRedeemUser", objectToSend))
				{
					// A null response throws here, and the catch returns false.
					return response.StatusCode == System.Net.HttpStatusCode.OK;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}
		/// <summary>
		/// Balance and log return null, not an empty object or list, when the call throws.
		/// </summary>
		public async static System.Threading.Tasks.Task<WalletVM> GetBalance()
		{
			try
			{
				return await GetJsonApi.GetResult<WalletVM>("GetWalletUser", AppSettings.User.Id + "/" + AppSettings.BusinessId);
			}
			catch (Exception)
			{
				return null;
			}

		}
		public async static System.Threading.Tasks.Task<List<WalletLogVM>> GetWalletLog()
		{
			try
			{
				return await GetJsonApi.GetResult<List<WalletLogVM>>("GetwalletLog", AppSettings.User.Id + "/" + AppSettings.BusinessId);
			}
			catch (Exception)
			{
				return null;
			}

		}
	}
}
