/*
 * Fetches a subsidiary's configuration from the backend: it posts an encrypted login token and the
 * subsidiary id as form data to ProductionOrderApp/GetConfiguration through the shared
 * Context.Client, and returns the response body as an unparsed string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Security;

namespace Evvitro.PO.Backend.Repositories
{
    public class ConfigurationRepository
    {
        public async Task<string> GetConfiguration(string subsidiaryId)
        {
            try
            {
                // The token is built from the current Context.User name and password on every
                // call.
                string encryptedKey = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                FormUrlEncodedContent queryString = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>{
                    new KeyValuePair<string, string>("t", encryptedKey),
                    new KeyValuePair<string, string>("subsidiaryId", subsidiaryId)
            }.ToArray());
                HttpResponseMessage response = await Context.Client.PostAsync("ProductionOrderApp/GetConfiguration", queryString);
                // An HTTP error status throws, so callers never read an error body as configuration.
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                // throw; rethrows the same exception with its stack trace, so callers see the
                // original HTTP or network failure.
                throw;
            }
        }
    }
}
