/*
 * Requests the products of one subsidiary from ProductionOrderApp. It posts a token rebuilt from
 * Context.User, together with subsidiaryId, as form fields through Context.Client, and returns the
 * response body as text without checking the status code.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Evvitro.PO.Backend.Repositories
{
    public class ProductRepository
    {
        /// <summary>
        /// Exceptions from token building or the HTTP call pass straight through the rethrowing
        /// catch to the caller.
        /// </summary>
        public async Task<string> GetProductsBySubsidiary(string subsidiaryId)
        {
            try
            {
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/GetProductsBySubsidiary", new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("t", ctoken),
                    new KeyValuePair<string, string>("subsidiaryId", subsidiaryId)
                    }));
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
