/*
 * Loads the menu options for the current business and language.
 */
using Renberen.Entidades;
using Renberen.Storage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renberen.Api
{
    public class Menu
    {
        /// <summary>
        /// Api para obtener las opciones del Menu
        /// </summary>
        #region Métodos Públicos
        public async static Task<List<MenuDTO>> GetMenu()
        {
            try
            {
                // Requests Menu/GetMenu/{BusinessId}/{Language}. GetResult returns null on
                // failure, so the empty list follows only an exception outside that call.
                return await GetJsonApi.GetResult<List<MenuDTO>>("Menu/GetMenu", AppSettings.BusinessId + "/" + AppSettings.Language);
            }
            catch (Exception ex) { return new List<MenuDTO>(); }
        }
        #endregion
    }
}
