/*
 * Wraps the ProductionOrderApp inventory endpoints as thin asynchronous calls over the shared HTTP
 * client in Context.Client. Every method follows the same path. It builds a login token from
 * Context.User with Security.AES.GetEncryptedLoginText, posts it as field t together with its own
 * string arguments to a relative endpoint path, and hands the raw response body back as a string
 * for the caller to parse. The class has no fields, so one instance can serve any sequence of
 * calls; only Context.User and Context.Client are common to the methods. All methods except
 * EntryInventory send a form-urlencoded body, and EntryInventory sends JSON.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Evvitro.PO.Backend.Repositories
{
    /// <summary>
    /// Three of the reports come in pairs: the Get variant takes page and pageSize, and the Export
    /// variant posts the same filters without them. A filter added to one member of a pair has to
    /// be added to its partner by hand for the two requests to agree.
    /// </summary>
    public class InventoryRepository
    {
        /// <summary>
        /// Requests one page of the transfer detail report, filtered by subsidiaryId,
        /// targetSubsidiaryId, reference, product and a date range. page and pageSize go out
        /// verbatim as text. For example, page "2" with pageSize "50" is only interpreted on the
        /// server, and nothing here checks that either value is numeric or positive.
        /// </summary>
        public async Task<string> GetReportTransferDetail(string page, string pageSize, string subsidiaryId, string reference, string targetSubsidiaryId, string product, string startDate, string endDate)
        {
            try
            {
                // The token is rebuilt on every call from the current Context.User credentials, so
                // a change of user or password is picked up by the next request with no cached
                // value to reset.
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                // The path is relative, so Context.Client must carry a BaseAddress, because
                // HttpClient rejects a relative URI without one by throwing
                // InvalidOperationException. PostAsync throws only for transport failures,
                // cancellation or timeouts, not for error status codes.
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/GetReportTransferDetail", new FormUrlEncodedContent(new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("t", ctoken),
                    new KeyValuePair<string, string>("page", page),
                    new KeyValuePair<string, string>("pageSize", pageSize),
                    new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                    new KeyValuePair<string, string>("reference", reference),
                    new KeyValuePair<string, string>("targetSubsidiaryId", targetSubsidiaryId),
                    new KeyValuePair<string, string>("product", product),
                    new KeyValuePair<string, string>("startDate", startDate),
                    new KeyValuePair<string, string>("endDate", endDate)
                }.ToArray()));
                // The status code is not checked. A 4xx or 5xx response still reaches this line,
                // and its body is returned as if it were the report, so callers must recognise
                // error payloads themselves.
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, so exceptions from token creation
                // or the HTTP call reach the caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// Posts the same filters as GetReportTransferDetail with no paging fields.
        /// ReadAsStringAsync decodes the body as text using the charset from the response headers
        /// when one is given, so the export comes back as a string rather than bytes.
        /// </summary>
        public async Task<string> ExportReportTransferDetail(string subsidiaryId, string reference, string targetSubsidiaryId, string product, string startDate, string endDate)
        {
            try
            {
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/ExportReportTransferDetail", new FormUrlEncodedContent(new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("t", ctoken),
                    new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                    new KeyValuePair<string, string>("reference", reference),
                    new KeyValuePair<string, string>("targetSubsidiaryId", targetSubsidiaryId),
                    new KeyValuePair<string, string>("product", product),
                    new KeyValuePair<string, string>("startDate", startDate),
                    new KeyValuePair<string, string>("endDate", endDate)
                }.ToArray()));
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Paged report filtered by subsidiary, warehouse, product and date range. startDate and
        /// endDate are plain strings, so their layout is whatever the caller produced and must
        /// match what the endpoint parses.
        /// </summary>
        public async Task<string> GetReportProductionOrderSubProduct(string page, string pageSize, string subsidiaryId, string warehouseId, string product, string startDate, string endDate)
        {
            try
            {
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/GetReportProductionOrderSubProduct", new FormUrlEncodedContent(new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("t", ctoken),
                    new KeyValuePair<string, string>("page", page),
                    new KeyValuePair<string, string>("pageSize", pageSize),
                    new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                    new KeyValuePair<string, string>("warehouseId", warehouseId),
                    new KeyValuePair<string, string>("product", product),
                    new KeyValuePair<string, string>("startDate", startDate),
                    new KeyValuePair<string, string>("endDate", endDate)
                }.ToArray()));
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Export partner of GetReportProductionOrderSubProduct. It carries the same five filters
        /// in the same field names, without page and pageSize, and the reply is returned as
        /// undecoded report text.
        /// </summary>
        public async Task<string> ExportReportProductionOrderSubProduct(string subsidiaryId, string warehouseId, string product, string startDate, string endDate)
        {
            try
            {
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/ExportReportProductionOrderSubProduct", new FormUrlEncodedContent(new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("t", ctoken),
                    new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                    new KeyValuePair<string, string>("warehouseId", warehouseId),
                    new KeyValuePair<string, string>("product", product),
                    new KeyValuePair<string, string>("startDate", startDate),
                    new KeyValuePair<string, string>("endDate", endDate)
                }.ToArray()));
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends only t and subsidiaryId. An empty subsidiaryId still goes out as an empty field
        /// ("subsidiaryId=") rather than being left out of the form body.
        /// </summary>
        public async Task<string> GetWarehousesBySubsidiary(string subsidiaryId)
        {
            try
            {
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/GetWarehousesBySubsidiary", new FormUrlEncodedContent(new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("t", ctoken),
                    new KeyValuePair<string, string>("subsidiaryId", subsidiaryId)
                }.ToArray()));
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same two-field request shape as GetWarehousesBySubsidiary, aimed at the departments
        /// endpoint. The departmentId values taken by the batch inventory and Cardex methods are
        /// separate parameters, and this class enforces no link between them.
        /// </summary>
        public async Task<string> GetDepartmentsBySubsidiary(string subsidiaryId)
        {
            try
            {
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/GetDepartmentsBySubsidiary", new FormUrlEncodedContent(new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("t", ctoken),
                    new KeyValuePair<string, string>("subsidiaryId", subsidiaryId)
                }.ToArray()));
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// isShowExistingProducts is a string, not a bool, so the caller chooses its spelling (for
        /// example "true" or "1"), and that exact text is what the endpoint receives. batch and
        /// departmentId are likewise posted verbatim.
        /// </summary>
        public async Task<string> GetReportInventoryByBatchBySubsidiary(string page, string pageSize, string subsidiaryId, string product, string warehouseId, string departmentId, string batch, string isShowExistingProducts)
        {
            try
            {
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/GetReportInventoryByBatchBySubsidiary", new FormUrlEncodedContent(new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("t", ctoken),
                    new KeyValuePair<string, string>("page", page),
                    new KeyValuePair<string, string>("pageSize", pageSize),
                    new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                    new KeyValuePair<string, string>("product", product),
                    new KeyValuePair<string, string>("warehouseId", warehouseId),
                    new KeyValuePair<string, string>("departmentId", departmentId),
                    new KeyValuePair<string, string>("batch", batch),
                    new KeyValuePair<string, string>("isShowExistingProducts", isShowExistingProducts)
                }.ToArray()));
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Export partner of GetReportInventoryByBatchBySubsidiary. It posts the same six filters,
        /// including the string flag isShowExistingProducts, without paging.
        /// </summary>
        public async Task<string> ExportReportInventoryByBatchBySubsidiary(string subsidiaryId, string product, string warehouseId, string departmentId, string batch, string isShowExistingProducts)
        {
            try
            {
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/ExportReportInventoryByBatchBySubsidiary", new FormUrlEncodedContent(new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("t", ctoken),
                    new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                    new KeyValuePair<string, string>("product", product),
                    new KeyValuePair<string, string>("warehouseId", warehouseId),
                    new KeyValuePair<string, string>("departmentId", departmentId),
                    new KeyValuePair<string, string>("batch", batch),
                    new KeyValuePair<string, string>("isShowExistingProducts", isShowExistingProducts)
                }.ToArray()));
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes no filter, so the form body holds only t. It builds the pairs with an array
        /// literal instead of List.ToArray, which yields the same form body.
        /// </summary>
        public async Task<string> GetAdjustmentType()
        {
            try
            {
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/GetAdjustmentType", new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("t", ctoken)
                    }));
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts a single adjustmentTypeId. MakeAdjustment sends its reasonId independently, and
        /// nothing in this class checks that a reason belongs to the adjustment type sent alongside
        /// it.
        /// </summary>
        public async Task<string> GetReasonsByAdjustmentTypeId(string adjustmentTypeId)
        {
            try
            {
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/GetReasonsByAdjustmentTypeId", new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("t", ctoken),
                    new KeyValuePair<string, string>("adjustmentTypeId", adjustmentTypeId)
                    }));
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Asks for current stock of one product, warehouse and batch combination. batch is always
        /// posted, so an empty string is sent as an empty field, not omitted.
        /// </summary>
        public async Task<string> GetCurrentInventoryByProductAndWarehouse(string productId, string warehouseId, string batch)
        {
            try
            {
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/GetCurrentInventoryByProductAndWarehouse", new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("t", ctoken),
                    new KeyValuePair<string, string>("productId", productId),
                    new KeyValuePair<string, string>("warehouseId", warehouseId),
                    new KeyValuePair<string, string>("batch", batch)
                    }));
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

		/// <summary>
		/// Posts one inventory adjustment: eleven caller-supplied fields plus the token. quantity,
		/// unitCost and realDate are preformatted strings. For example, 1.5 written as "1,5" under
		/// a comma-decimal culture is sent as is, so the caller must format these values the way
		/// the endpoint parses them. The returned text is not examined here.
		/// </summary>
		public async Task<string> MakeAdjustment(string subsidiaryId, string comment, string adjustmentTypeId, string productId, string presentationId, string warehouseId, string reasonId, string quantity, string unitCost, string realDate, string batch)
        {
            try
            {
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/MakeAdjustment", new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("t", ctoken),
                    new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                    new KeyValuePair<string, string>("comment", comment),
                    new KeyValuePair<string, string>("adjustmentTypeId", adjustmentTypeId),
                    new KeyValuePair<string, string>("productId", productId),
                    new KeyValuePair<string, string>("presentationId", presentationId),
                    new KeyValuePair<string, string>("warehouseId", warehouseId),
                    new KeyValuePair<string, string>("reasonId", reasonId),
                    new KeyValuePair<string, string>("quantity", quantity),
                    new KeyValuePair<string, string>("unitCost", unitCost),
                    new KeyValuePair<string, string>("realDate", realDate),
                    new KeyValuePair<string, string>("batch", batch)
                    }));
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends currentCost along with subsidiary, product, unit of measure and warehouse. The
        /// reply comes back as raw text, so any yes/no answer has to be parsed from that string by
        /// the caller.
        /// </summary>
        public async Task<string> IsMoreHigherCost(string subsidiaryId, string productId, string unitOfMeasureId, string warehouseId, string currentCost)
        {
            try
            {
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/IsMoreHigherCost", new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("t", ctoken),
                    new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                    new KeyValuePair<string, string>("productId", productId),
                    new KeyValuePair<string, string>("unitOfMeasureId", unitOfMeasureId),
                    new KeyValuePair<string, string>("warehouseId", warehouseId),
                    new KeyValuePair<string, string>("currentCost", currentCost)
                    }));
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike the other report calls, this one filters by productName instead of a product
        /// field, and it has no paged counterpart in this class.
        /// </summary>
        public async Task<string> ExportCardexReport(string subsidiaryId, string productName, string departmentId, string startDate, string endDate)
        {
            try
            {
                var ctoken = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password);
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/ExportCardexReport", new FormUrlEncodedContent(new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("t", ctoken),
                    new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                    new KeyValuePair<string, string>("productName", productName),
                    new KeyValuePair<string, string>("departmentId", departmentId),
                    new KeyValuePair<string, string>("startDate", startDate),
                    new KeyValuePair<string, string>("endDate", endDate)
                }.ToArray()));
                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends JSON rather than a form, so the field names on the wire are the anonymous type's
        /// property names exactly as written: PascalCase, apart from t.
        /// </summary>
        public async Task<string> EntryInventory(string SubsidiaryId, string WarehouseId, string WarehouseInputId, string IsSearchDeep, string JsonXmlInfoSubProducts)
        {
            try
            {
                // Newtonsoft includes null properties by default, so a null argument is sent as
                // "Name": null rather than dropped. JsonXmlInfoSubProducts is a string, so even
                // when it holds JSON it is serialized as one escaped string value: [{"a":1}]
                // becomes "JsonXmlInfoSubProducts":"[{\"a\":1}]". IsSearchDeep is likewise a
                // string, not a JSON boolean.
                var data = new
                {
                    t = Security.AES.GetEncryptedLoginText(Evvitro.PO.Backend.Context.User.UserName, Evvitro.PO.Backend.Context.User.Password),
					SubsidiaryId = SubsidiaryId,
					WarehouseId = WarehouseId,
					WarehouseInputId = WarehouseInputId,
					IsSearchDeep = IsSearchDeep,
					JsonXmlInfoSubProducts = JsonXmlInfoSubProducts
                };

                // StringContent sets the Content-Type header to application/json; charset=utf-8
                // from the media type and encoding given here.
                var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                // Posts to the same relative base path as the form-based methods, so it depends on
                // the same Context.Client BaseAddress.
                var responseHttp = await Evvitro.PO.Backend.Context.Client.PostAsync("ProductionOrderApp/EntryInventory", content);

                return await responseHttp.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
