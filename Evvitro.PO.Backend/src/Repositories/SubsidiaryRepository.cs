/*
 * Fetches the subsidiaries for the current Context.User, turns the reply into Subsidiary objects,
 * and can clear the subsidiary held in Context.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Evvitro.PO.Backend.Security;
using Evvitro.PO.Backend.Entities;
using Newtonsoft.Json.Linq;

namespace Evvitro.PO.Backend.Repositories
{
    public class SubsidiaryRepository
    {
        public async Task<List<Subsidiary>> GetUserSubsidiary()
        {
            // Needs Context.User set; the token comes from its name and password.
            string content = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);

            var values = new[]
            {
                new KeyValuePair<string, string>("t",content)
            };

            HttpResponseMessage response =
                await Context.Client.PostAsync("ProductionOrderApp/GetSubsidiaries", new FormUrlEncodedContent(values));
            var result = await response.Content.ReadAsStringAsync();
            return PopulateListFromJson(result);
        }

        /// <summary>
        /// Expects an object with a "subsidiaries" array of items holding Value and Text. Value "7"
        /// becomes Id 7; a missing key or a non-numeric Value throws.
        /// </summary>
        public List<Subsidiary> PopulateListFromJson(string jsonResult)
        {
            List<Subsidiary> subsidiaries = new List<Subsidiary>();
            JObject jObject = JObject.Parse(jsonResult);

            foreach (var token in jObject["subsidiaries"])
            {
                Subsidiary subsidiary = new Subsidiary();
                subsidiary.Id = Convert.ToInt64(token["Value"].ToString());
                subsidiary.Name = token["Text"].ToString();
                subsidiaries.Add(subsidiary);
            }

            return subsidiaries;
        }

        //Borrar SubsidiaryApp de memoria
        public void DeleteSubsidiaryAppMemory()
        {
            // Clears only Context.Subsidiary; Context.User stays set.
            Context.Subsidiary = null;
        }
    }
}
