/*
 * Wraps the address endpoints for the current user and business: it inserts, deletes and fetches
 * addresses, and builds billing and shipping views by filtering the fetched list. Every method
 * catches all exceptions and returns false or an empty list instead. The billing and shipping
 * getters each call getAddressList, so each one makes its own request.
 */
using Renberen.Entidades;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Renberen.Api
{
    public class AddressList
    {
        /// <summary>
        /// Sends a three-element JSON array: the address dictionary serialized as a nested JSON
        /// string, then the user id, then the business id. The elements have no keys, so their
        /// order carries the meaning. Returns true only for HTTP 200; any other status or any
        /// exception gives false.
        /// </summary>
        public static async Task<bool> InsertAddressList(Dictionary<String,String> addressInfo)
        {
            bool response = false;
            string jsonStr = string.Empty;
            List<string> addressInput = new List<string>();
            try
            {
                addressInput.Add(Newtonsoft.Json.JsonConvert.SerializeObject(addressInfo));
                addressInput.Add(AppSettings.User.Id);
                addressInput.Add(AppSettings.BusinessId);
                jsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(addressInput);

               using (var res = await GetJsonApi.PostAsJsonAsync("InsertAddressList", jsonStr))
                {
                    response = res.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
            catch (Exception) { }

            return response;
            
        }

        public static async Task<bool> deleteAddressList(String addressId)
        {
            bool response = false;
            try {
                // The address id is sent as a single key=value string with no user or business id,
                // so the id alone selects the record.
                using (var res = await GetJsonApi.GetPostResult("DeleteAddressList", String.Format("AddressId={0}",addressId)))
                {
                    response = res.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
            catch (Exception ) { }

            return response;
        }

        public static async Task<List<UserAddressVM>> getAddressList()
        {
            try
            {
                // The route argument is "userId/businessId", so user "u1" and business "b7" give
                // "u1/b7". Whatever GetResult returns, including null, is passed through
                // unchanged; only an exception becomes an empty list.
                return await GetJsonApi.GetResult<List<UserAddressVM>>("GetAddressList",AppSettings.User.Id +"/"+ AppSettings.BusinessId);
            }
            catch (Exception ) { return new List<UserAddressVM>(); }

        }

        public static async Task<List<UserAddressVM>> getBillingAddress()
        {
            List<UserAddressVM> addressList = new List<UserAddressVM>();
            try
            {
                addressList = await getAddressList();

                // A null or empty list skips filtering. Surviving entries are sorted by FirstName.
                if (addressList != null && addressList.Count > 0)
                {
                    // Entries typed "-" appear in both billing and shipping lists; one with no type
                    // in neither.
                    addressList = addressList.Where(address => "BILLINGADDRESS".Equals(address.AddresstypeType) || "-".Equals(address.AddresstypeType))
                        .OrderBy(address => address.FirstName).ToList();
                }
            }
            catch (Exception ) { }

            // Turns a null result from getAddressList into an empty list, so callers never get
            // null.
            return addressList ?? new List<UserAddressVM>();
        }

        public static async Task<List<UserAddressVM>> getShippingAddress()
        {
            List<UserAddressVM> addressList = new List<UserAddressVM>();
            try
            {
                addressList = await getAddressList();

                if (addressList != null && addressList.Count > 0)
                {
                    // Mirrors getBillingAddress with "SHIPPINGADDRESS". The comparison is
                    // case-sensitive, so a lowercase "shippingaddress" entry is dropped.
                    addressList = addressList.Where(address => "SHIPPINGADDRESS".Equals(address.AddresstypeType) || "-".Equals(address.AddresstypeType))
                        .OrderBy(address => address.FirstName).ToList();
                }
            }
            catch (Exception ) { }

            return addressList ?? new List<UserAddressVM>();
        }
    }
}
