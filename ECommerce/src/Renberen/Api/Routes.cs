/*
 * Reads route data from the JSON service: all routes for the business, the fares and route type
 * for one destination, and a total-weight amount for an order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renberen.Entidades;

namespace Renberen.Api
{
	public class Routes
	{
		public async static System.Threading.Tasks.Task<List<RouteVM>> GetRoute()
		{
			try
			{
				return await GetJsonApi.GetResult<List<RouteVM>>("GetRoute", AppSettings.BusinessId);
			}
			catch (Exception)
			{
				return new List<RouteVM>();
			}
		}

		public async static System.Threading.Tasks.Task<List<FareVM>> GetRouteByDestination(string destinationId)
		{
			var result = new List<FareVM>();
			try
			{
				result = await GetJsonApi.GetResult<List<FareVM>>("GetRouteByDestination", destinationId);
				// Deleted fares are dropped on the client; a null or failed response ends as an
				// empty list.
				if (result != null)
					result = result.Where(x => !x.IsDeleted).ToList();
			}
			catch (Exception)
			{
			}
			return result ?? new List<FareVM>();
		}
		public async static System.Threading.Tasks.Task<string> GetRouteType(string destinationId)
		{
			try
			{
				return await GetJsonApi.GetResult<string>("GetTypeRoute", destinationId);
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}
		public async static System.Threading.Tasks.Task<decimal?> getAmountTotalWeight(string order, string BID, string lng)
		{
			try
			{
				// Business id and language come from the arguments, not AppSettings; a failure
				// returns 0, while a null from the service is returned as null.
				return await GetJsonApi.GetResult<decimal?>("GetAmountTotalWeight", order + "/" + BID + "/" + lng);
			}
			catch (Exception)
			{
				return 0;
			}
		}

	}
}
