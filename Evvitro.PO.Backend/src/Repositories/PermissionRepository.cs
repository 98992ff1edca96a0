/*
 * Fetches the current user's permissions from ProductionOrderApp over the shared Context.Client.
 * It authenticates with a token built fresh from Context.User on each call and returns the
 * response body as unparsed text, whatever the status code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Evvitro.PO.Backend.Repositories
{
    public class PermissionRepository
    {
        /// <summary>
        /// type defaults to "1" when omitted, and that text is posted as the type form field next
        /// to the token.
        /// </summary>
        public async Task<string> GetPermissionByUserId(string type = "1")
        {
            try
            {
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/GetPermissionByUserId", new FormUrlEncodedContent(new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("t", ctoken),
                    new KeyValuePair<string, string>("type", type)
                }.ToArray()));
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
