/*
 * Builds a positional JSON array from the signed-in user's id, the comment fields, the business id
 * and the rating, and posts it to Comment/Add through GetJsonApi.PostAsJsonAsync, reporting
 * whether the reply was 200.
 */
using Renberen.Entidades;
using Renberen.Storage;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Net.Http;
using System.Threading.Tasks;

namespace Renberen.Api
{
    public class Comment
    {
        #region Métodos Públicos
        /// <summary>
        /// Inserta un nuevo comentario
        /// </summary>
        /// <param name="name">Nombre del usuario</param>
        /// <param name="resume">Titulo del comentario</param>
        /// <param name="comment">contenido del comentario</param>
        /// <param name="productCode">código del producto</param>
        /// <returns></returns>
        public static async Task<bool> createComment(string name, string resume, string comment, string productCode, double points)
        {
            bool result = false;
            string paramList = string.Empty;
            ArrayList lp = new ArrayList();
            try
            {
                // Position is the only key: user id, name, resume, comment, product code, business
                // id, points. points is a double and goes out as a JSON number.
                lp.Add(AppSettings.User.Id);
                lp.Add(name);
                lp.Add(resume);
                lp.Add(comment);
                lp.Add(productCode);
                lp.Add(AppSettings.BusinessId);
                lp.Add(points);

                paramList = JsonConvert.SerializeObject(lp);

                using (var message = (await GetJsonApi.PostAsJsonAsync("Comment/Add", paramList)))
                {
                    var response = await message.Content.ReadAsStringAsync();
                    // Any status other than 200 returns false. result stays false and is returned
                    // only when an exception reaches the catch, such as a null AppSettings.User or
                    // a null reply.
                    if (message.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex){}
            return result;
        }
        #endregion
    }
}
