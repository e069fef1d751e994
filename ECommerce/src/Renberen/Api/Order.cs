/*
 * Loads the signed-in user's orders and one order's lines from the JSON service; every exception
 * is swallowed, so callers get a list, possibly empty, never an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renberen.Entidades;
using AppResources.Extensions;

namespace Renberen.Api
{
	public class Order
	{
		public async static System.Threading.Tasks.Task<List<OrderVM>> getOrderUser()
		{
			List<OrderVM> order = new List<OrderVM>();
			try
			{
				order = await GetJsonApi.GetResult<List<OrderVM>>("getorderuser", AppSettings.User.Id + "/" + AppSettings.BusinessId);
				// The raw status is the resource key, and a null or failed lookup keeps the raw
				// status. A null order list throws here and ends as an empty list.
				order.ForEach(x => { try { x.StatusOrder = Resources.GetString(x.Status) ?? x.Status; } catch (Exception) { x.StatusOrder = x.Status; } });

			}
			catch (Exception)
			{ }
			return order ?? new List<OrderVM>();
		}
		public async static System.Threading.Tasks.Task<List<OrderDetailVM>> getOrderDetail(string orderId)
		{
			List<OrderDetailVM> orderDetail = new List<OrderDetailVM>();
			List<OrderDetailGiftcard> giftItems = new List<OrderDetailGiftcard>();
			try
			{
				orderDetail = await GetJsonApi.GetResult<List<OrderDetailVM>>("getorderdetail", orderId) ?? new List<OrderDetailVM>();
                 
				giftItems = await GiftCard.getOrderDetailGiftCard(orderId);
				if (giftItems != null)
				{
					// Gift cards follow the regular lines as quantity 1 with no tax; if their
					// fetch throws, the regular lines already fetched are still returned.
					orderDetail.AddRange(
						giftItems.Select(
							gift => {
								return new OrderDetailVM
								{
									IdReference = gift.IdReference,
									Description = gift.Description,
									Comment = gift.Comment,
									IsGiftCard = true,
									OrderId = orderId,
									ImageUrl = gift.ImageUrl,
									Created = gift.Created,
									GroupItemID = gift.OrderDetailGiftCardId,
									UnitPriceAmount = gift.UnitPriceAmount,
									LastModified = gift.LastModified,
									Quantity = 1,
									QtyGeneralProduct = 1,
									UnitTaxAmount = 0
								};
							})
						);
				}
			}
			catch (Exception)
			{ }
			return orderDetail;
		}
    }
}
