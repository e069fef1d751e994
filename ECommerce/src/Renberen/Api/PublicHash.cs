/*
 * Posts an empty body to fetch a hash string; on failure the exception's message is returned in
 * its place, so the result is text either way.
 */
using System;
using System.Threading.Tasks;

namespace Renberen.Api
{
    public class PublicHash
    {
        /// <summary>
        /// Retorna el texto/contenido del hash
        /// </summary>        
        public async static Task<string> GetHash()
        {
            try
            {
                return await GetJsonApi.PostResult<string>("App/Hash/getHash", string.Empty);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
