/*
 * Logs a user in against the server and decides from the reply whether login succeeded. On success
 * it copies the returned user and permissions into the shared Context. LoginStatus and
 * FillUserAccess each parse a reply string, and FillUserAccess sets Context.User, which every
 * other repository call reads for its token.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.Admin;
using Evvitro.PO.Backend.Security;

namespace Evvitro.PO.Backend.Repositories
{
    public class UserRepository
    {
        public async Task<string> RequestLogin(string userName, string userPassword)
        {
            try
            {
                HttpResponseMessage response = null;
                // Encrypts the given name and password rather than Context.User, which holds no
                // user before login.
                string content = AES.GetEncryptedLoginText(userName, userPassword);
                var values = new[]
                {
                    new KeyValuePair<string, string>("t",content)
                };

                response = await Context.Client.PostAsync("ProductionOrderApp/Login", new FormUrlEncodedContent(values));

                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                // Any failure returns an empty string instead of throwing; check for it before
                // passing the result to LoginStatus, whose JObject.Parse throws on empty text.
                return "";
            }
        }

        /// <summary>
        /// Determina si el usuario podrá ingresar
        /// </summary>
        /// <param name="jsonResult"></param>
        /// <returns></returns>
        public bool LoginStatus(string jsonResult)
        {
            JObject jObject = JObject.Parse(jsonResult);

            // Compares the text of MessageType, so a number 1 or a string "1" both pass; a missing
            // MessageType throws.
            if (jObject["MessageType"].ToString().Equals("1")) //Login Exitoso
                return true;

            return false;
        }

        /// <summary>
        /// Borrar el usuario de la memoria
        /// </summary>
        public void DeleteUserAppMemory()
        {
            Context.User = null;
        }

        /// <summary>
        /// Llenar los accesos del usuario
        /// </summary>
        /// <param name="jsonResult"></param>
        public void FillUserAccess(string jsonResult)
        {
            var user = new User();
            JObject jObject = JObject.Parse(jsonResult);

            user.Id = Convert.ToInt64(jObject["user"]["Id"].ToString());
            user.UserName = jObject["user"]["Username"].ToString();
            // Stores the password from the reply, and later calls encrypt that value for their
            // token.
            user.Password = jObject["user"]["Password"].ToString();
            user.ClientId= Convert.ToInt64(jObject["user"]["ClientId"].ToString());
            user.Status = Convert.ToBoolean(jObject["user"]["Status"].ToString());
            user.Name = jObject["user"]["Name"].ToString();
            user.Administrator = Convert.ToBoolean(jObject["user"]["Administrator"].ToString());
            user.Email = jObject["user"]["Email"].ToString();
            Context.User = user;
            // Clears the previous subsidiary so it does not carry over to the newly stored user.
            Context.Subsidiary = null;
            // Permissions come from a top-level "Permissions" array, not from inside "user".
            Context.Permissions = JsonConvert.DeserializeObject<List<Permission>>(jObject["Permissions"].ToString());

        }
    }
}
