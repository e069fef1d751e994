/*
 * Reads gift cards and gift-card order lines from the web API, and adds or removes a gift card in
 * the current cart. Business, user, cart cookie and language come from AppSettings. Reads go
 * through GetJsonApi.GetResult with slash-joined segments. Writes post positional JSON arrays
 * through PostAsJsonAsync and succeed only on a 200 reply.
 */
using Renberen.Entidades;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;
using Renberen.Storage;
using Newtonsoft.Json;

namespace Renberen.Api
{
    public class GiftCard
    {
        #region Métodos Públicos

        public async static Task<List<GiftCardVM>> getGiftCards()
        {
            List<GiftCardVM> list_GiftCard = new List<GiftCardVM>();
            try
            {
                list_GiftCard = await GetJsonApi.GetResult<List<GiftCardVM>>("GetGiftCard", AppSettings.BusinessId);

                if (list_GiftCard != null)
                {
                    // Keeps cards that are active and whose start and end dates include the
                    // current local time, with both ends inclusive. A card ending exactly now
                    // passes, and one starting a second later does not. DateTime.Now is read again
                    // for each card.
                    list_GiftCard = list_GiftCard.Where(_giftCard => _giftCard.GiftCardActive && _giftCard.GiftCardStartDate <= DateTime.Now && _giftCard.GiftCardEndDate >= DateTime.Now).ToList();
                }
            }
            catch (Exception ex) { }
            // Never returns null: a failed read gives an empty list.
            return list_GiftCard ?? new List<GiftCardVM>();
        }

        public async static Task<GiftCardVM> getGiftCardById(string giftCardId)
        {
            try
            {
                var data = giftCardId + "/" + AppSettings.BusinessId;
                // Requests GetGiftCardById/{giftCardId}/{BusinessId}. GetResult already turns
                // failures into null, so the catch covers only errors thrown before the call.
                return await GetJsonApi.GetResult<GiftCardVM>("GetGiftCardById", data);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public async static Task<List<OrderDetailGiftcard>> getOrderDetailGiftCard(string orderId)
        {
            try
            {
                var data = orderId + "/" + AppSettings.BusinessId + "/" + AppSettings.Language;
                // On an API or parse failure this returns the null from GetResult, not the empty
                // list; the catch handles only exceptions thrown in this method.
                return await GetJsonApi.GetResult<List<OrderDetailGiftcard>>("GetOrderDetailGiftCard", data);
            }
            catch (Exception ex)
            {
                return new List<OrderDetailGiftcard>();
            }
        }

        public async static Task<Boolean> insertGiftCard(string giftCardId, decimal amount)
        {
            string paramList = string.Empty;
            try
            {
                // Element order is email, cart cookie, business id, card id, amount (as a JSON
                // number), language, ip. A null reply makes StatusCode throw, which returns false.
                paramList = JsonConvert.SerializeObject(new List<object> { AppSettings.User.Email, AppSettings.CartCookie, AppSettings.BusinessId, giftCardId, amount, AppSettings.Language, Function.getIp()});
                using (var res = await GetJsonApi.PostAsJsonAsync("InsertGiftCard", paramList))
                {
                    return res.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async static Task<Boolean> deleteGiftCard(string giftCardId)
        {
            string paramList = string.Empty;
            try
            {
                // Removal sends card id, language and business id in that order, a different
                // layout from insertGiftCard.
                paramList = JsonConvert.SerializeObject(new List<object> { giftCardId, AppSettings.Language, AppSettings.BusinessId });
                using (var res = await GetJsonApi.PostAsJsonAsync("DeleteItemGift", paramList))
                {
                    return res.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        #endregion
    }
}
