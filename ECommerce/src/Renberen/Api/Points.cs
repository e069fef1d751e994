/*
 * Reads the business's points settings and the signed-in user's points log and balance from the
 * JSON service, each returning null when the call throws.
 */
using System;
using System.Collections.Generic;
using Renberen.Entidades;

namespace Renberen.Api
{
	public class Points
	{
		public async static System.Threading.Tasks.Task<PointsSettingVM> GetPoint()
		{
			try
			{
				return await GetJsonApi.GetResult<PointsSettingVM>("GetPoint", AppSettings.BusinessId);
			}
			catch (Exception)
			{
				return null;
			}

		}

		public async static System.Threading.Tasks.Task<List<PointsTransactionVM>> GetpointLog()
		{
			try
			{
				return await GetJsonApi.GetResult<List<PointsTransactionVM>>("GetpointLog", AppSettings.User.Id + "/" + AppSettings.BusinessId);
			}
			catch (Exception)
			{
				return null;
			}

		}

		public async static System.Threading.Tasks.Task<PointsUserVM> GetPointsUser()
		{
			try
			{
				// The path is business id then user id, the reverse of GetpointLog, which sends
				// user id then business id.
				return await GetJsonApi.GetResult<PointsUserVM>("GetPointsUser", AppSettings.BusinessId + "/" + AppSettings.User.Id);
			}
			catch (Exception)
			{
				return null;
			}

		}
	}
}
