/*
 * Wraps the server's production order endpoints: each method builds a request, posts it through
 * the shared Context.Client and returns the response body as an unparsed string. Every request
 * carries a field "t" holding text from AES.GetEncryptedLoginText, built from the current
 * Context.User's name and password on each call, so a user must be stored in Context.User before
 * any method runs. Simple lookups send form-encoded fields, while calls carrying subproduct data
 * send a JSON object. Bodies are returned whatever the status code, and every catch block
 * rethrows, so transport failures reach the caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using Evvitro.PO.Backend.Security;
using Newtonsoft.Json;

namespace Evvitro.PO.Backend.Repositories
{
    /// <summary>
    /// Keeps no fields; each method reads Context.User and Context.Client at call time, so changing
    /// the stored user between calls changes the credentials sent.
    /// </summary>
    public class ProductionOrderRepository
    {
        /// <summary>
        /// Consulta las órdenes de producción
        /// </summary>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <param name="subsidiaryId"></param>
        /// <param name="warehouseId"></param>
        /// <param name="productionOrderTypeId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="productionOrderStatusId"></param>
        /// <returns></returns>
        public async Task<string> GetProductionOrders(string page, string pageSize, string subsidiaryId, string warehouseId,
            string productionOrderTypeId, string startDate, string endDate, string productionOrderStatusId)
        {
            try
            {
                // Context.User must be non-null here. The token is rebuilt from its current name
                // and password each time, never cached.
                string content = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // All eight filters are passed through as the given strings with no parsing or
                // checking, so date and id formats are left to the caller and the server.
                var values = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("t",content),
                    new KeyValuePair<string, string>("page",page),
                    new KeyValuePair<string, string>("pageSize",pageSize),
                    new KeyValuePair<string, string>("subsidiaryId",subsidiaryId),
                    new KeyValuePair<string, string>("warehouseId",warehouseId),
                    new KeyValuePair<string, string>("productionOrderTypeId",productionOrderTypeId),
                    new KeyValuePair<string, string>("startDate",startDate),
                    new KeyValuePair<string, string>("endDate",endDate),
                    new KeyValuePair<string, string>("productionOrderStatusId",productionOrderStatusId),
                };

                // The path is relative, so it resolves against Context.Client's base address; the
                // pairs are form-encoded in the order listed.
                HttpResponseMessage response = await Context.Client.PostAsync("ProductionOrderApp/GetProductionOrders",
                    new FormUrlEncodedContent(values.ToArray()));
                // The body is read as text whatever the HTTP status, so an error reply comes back
                // the same way as a result.
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                // A bare throw keeps the original stack trace for the caller; the same pattern
                // closes every method in this class.
                throw;
            }
        }

        /// <summary>
        /// Consulta los tipos de producción
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetProductionOrderTypes()
        {
            try
            {
                string content = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // Only the token is sent, so a fixed array is enough and no list is built.
                var values = new[]
                {
                    new KeyValuePair<string, string>("t",content)
                };

                // Same request shape as the status lookup below; only the endpoint differs.
                HttpResponseMessage response = await Context.Client.PostAsync("ProductionOrderApp/GetProductionOrderTypes",
                    new FormUrlEncodedContent(values));
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Consulta los estatus sde producción
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetProductionOrderStatus()
        {
            try
            {
                string content = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // Sends the token alone, like the production order types lookup.
                var values = new[]
                {
                    new KeyValuePair<string, string>("t",content)
                };

                // Returns the raw status list text; callers parse it themselves.
                HttpResponseMessage response = await Context.Client.PostAsync("ProductionOrderApp/GetProductionOrderStatus",
                    new FormUrlEncodedContent(values));
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Consulta el detalle de una orden de producción
        /// </summary>
        /// <param name="productionOrderId"></param>
        /// <returns></returns>
        public async Task<string> GetProductionOrder(string productionOrderId)
        {
            try
            {
                string content = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // The id is sent under the key "ProductionOrderId" with a capital P, unlike the
                // lower-case key used by the PDF export and the cancel call.
                var values = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("t",content),
                    new KeyValuePair<string, string>("ProductionOrderId",productionOrderId),
                };

                // The id string is passed through unchecked, so an empty or non-numeric id still
                // reaches the server.
                HttpResponseMessage response = await Context.Client.PostAsync("ProductionOrderApp/GetProductionOrder",
                    new FormUrlEncodedContent(values.ToArray()));
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Consulta los productores
        /// </summary>
        /// <param name="subsidiaryId"></param>
        /// <returns></returns>
        public async Task<string> GetProducers(string subsidiaryId)
        {
            try
            {
                string content = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // Producers are filtered by the one subsidiaryId field sent beside the token.
                var values = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("t",content),
                    new KeyValuePair<string, string>("subsidiaryId",subsidiaryId),
                };

                // The reply text is returned unparsed, like every other lookup here.
                HttpResponseMessage response = await Context.Client.PostAsync("ProductionOrderApp/GetProducers",
                    new FormUrlEncodedContent(values.ToArray()));
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Calcula los insumos de la orden de producción
        /// </summary>
        /// <param name="subsidiaryId"></param>
        /// <param name="warehouseId"></param>
        /// <param name="isCalculation"></param>
        /// <param name="isSearchDeep"></param>
        /// <param name="jsonXmlInfoSubProducts"></param>
        /// <returns></returns>
        public async Task<string> CalculationProductionOrderIngredients(string subsidiaryId, string warehouseId,
            string isCalculation, string isSearchDeep, string jsonXmlInfoSubProducts)
        {
            try
            {
                // Unlike the form calls, this sends a JSON object. Newtonsoft writes the anonymous
                // type's property names as written, so the server sees t, subsidiaryId,
                // warehouseId and the rest in this casing.
                var content = new StringContent (JsonConvert.SerializeObject(new
                {
                    t = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password),
                    subsidiaryId = subsidiaryId,
                    warehouseId = warehouseId,
                    isCalculation = isCalculation,
                    isSearchDeep = isSearchDeep,
                    jsonXmlInfoSubProducts = jsonXmlInfoSubProducts
                }), Encoding.UTF8, "application/json");

                HttpResponseMessage response =
                    await Context.Client.PostAsync("ProductionOrderApp/CalculationProductionOrderIngredients", content);
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Crear la orden de producción
        /// </summary>
        /// <param name="subsidiaryId"></param>
        /// <param name="warehouseId"></param>
        /// <param name="productionDate"></param>
        /// <param name="productionOrderTypeId"></param>
        /// <param name="isSearchDeep"></param>
        /// <param name="jsonXmlInfoSubProducts"></param>
        /// <returns></returns>
        public async Task<string> SaveProductionOrderSuggested(string subsidiaryId, string warehouseId, string productionDate,
            string productionOrderTypeId, string isSearchDeep, string jsonXmlInfoSubProducts)
        {
            try
            {
                // Same JSON shape as the calculation call plus productionDate and
                // productionOrderTypeId. With default serializer settings, a null argument is
                // written as JSON null rather than dropped.
                var content = new StringContent(JsonConvert.SerializeObject(new
                {
                    t = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password),
                    subsidiaryId = subsidiaryId,
                    warehouseId = warehouseId,
                    productionDate = productionDate,
                    productionOrderTypeId = productionOrderTypeId,
                    isSearchDeep = isSearchDeep,
                    jsonXmlInfoSubProducts = jsonXmlInfoSubProducts
                }), Encoding.UTF8, "application/json");

                // Posts to SaveProductionOrderSuggested and returns its reply text unparsed.
                HttpResponseMessage response =
                    await Context.Client.PostAsync("ProductionOrderApp/SaveProductionOrderSuggested", content);
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Consultar la orden de producción sugerida
        /// </summary>
        /// <param name="ProductionDate"></param>
        /// <param name="SubsidiaryIds"></param>
        /// <returns></returns>
        public async Task<string> GetProductionOrderSuggested(string ProductionDate,string SubsidiaryIds)
        {
            try
            {
                string content = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // The capitalized parameters go out under the lower-case keys productionDate and
                // subsidiaryIds.
                var values = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("t",content),
                    new KeyValuePair<string, string>("productionDate",ProductionDate),
                    new KeyValuePair<string, string>("subsidiaryIds",SubsidiaryIds),
                };

                HttpResponseMessage response =
                    await Context.Client.PostAsync("ProductionOrderApp/GetProductionOrderSuggested", new FormUrlEncodedContent(values.ToArray()));
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Actualiza la orden de producción
        /// </summary>
        /// <param name="subsidiaryId"></param>
        /// <param name="warehouseId"></param>
        /// <param name="productionDate"></param>
        /// <param name="productionOrderTypeId"></param>
        /// <param name="description"></param>
        /// <param name="producerId"></param>
        /// <param name="isSearchDeep"></param>
        /// <param name="jsonXmlInfoSubProducts"></param>
        /// <returns></returns>
        public async Task<string> UpdProductionOrderSuggested(string subsidiaryId, string warehouseId, string warehouseInputId, string productionOrderId, string productionDate,
            string productionOrderTypeId, string description, string producerId, string isSearchDeep, string jsonXmlInfoSubProducts)
        {
            try
            {
                // Carries the fields of the save call plus warehouseInputId, productionOrderId,
                // description and producerId, all as JSON strings.
                var content = new StringContent(JsonConvert.SerializeObject(new
                {
                    t = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password),
                    subsidiaryId = subsidiaryId,
                    warehouseId = warehouseId,
                    warehouseInputId = warehouseInputId,
                    productionOrderId = productionOrderId,
                    productionDate = productionDate,
                    productionOrderTypeId = productionOrderTypeId,
                    description = description,
                    producerId = producerId,
                    isSearchDeep = isSearchDeep,
                    jsonXmlInfoSubProducts = jsonXmlInfoSubProducts
                }), Encoding.UTF8, "application/json");

                // Posts to UpdProductionOrderSuggested; the reply text comes back unparsed for the
                // caller to interpret.
                HttpResponseMessage response =
                    await Context.Client.PostAsync("ProductionOrderApp/UpdProductionOrderSuggested", content);
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Exporta la orden de producción a PDF del lado del servidor
        /// </summary>
        /// <param name="productionOrderId"></param>
        /// <returns></returns>
        public async Task<string> ExportProductionOrderPDF(string productionOrderId)
        {
            try
            {
                string content = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // Only the order id and token are sent; the key here is the lower-case
                // "productionOrderId".
                var values = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("t",content),
                    new KeyValuePair<string, string>("productionOrderId",productionOrderId),
                };

                // Posts to DownloadProductionOrderPdf. The reply is read with ReadAsStringAsync,
                // so whatever the server returns arrives as text, not as bytes.
                HttpResponseMessage response =
                    await Context.Client.PostAsync("ProductionOrderApp/DownloadProductionOrderPdf", new FormUrlEncodedContent(values.ToArray()));
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Cancela la orden de producción
        /// </summary>
        /// <param name="SubsidiaryId"></param>
        /// <param name="ProductionOrderId"></param>
        /// <returns></returns>
        public async Task<string> CancelProductionOrder(string SubsidiaryId, string ProductionOrderId)
        {
            try
            {
                string content = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // The capitalized parameters go out under the lower-case keys subsidiaryId and
                // productionOrderId.
                var values = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("t",content),
                    new KeyValuePair<string, string>("subsidiaryId",SubsidiaryId),
                    new KeyValuePair<string, string>("productionOrderId",ProductionOrderId),
                };

                // Posts to CancelProductionOrder and returns the reply as is; no check on the
                // outcome happens here.
                HttpResponseMessage response = await Context.Client.PostAsync("ProductionOrderApp/CancelProductionOrder",
                    new FormUrlEncodedContent(values.ToArray()));
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Obtiene las subsidiarias que pertenecen al usuario loggeado
        /// </summary>
        /// <returns></returns>
        public async Task<string> GetUserSubsidiary()
        {
            try
            {
                string content = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);

                // Only the token is sent, so the subsidiaries returned depend on the credentials
                // in Context.User.
                var values = new[]
                {
                    new KeyValuePair<string, string>("t",content)
                };

                // Returns the raw reply of GetSubsidiariesByUserId.
                // SubsidiaryRepository.GetUserSubsidiary posts to GetSubsidiaries instead and
                // parses its reply into a list.
                HttpResponseMessage response =
                    await Context.Client.PostAsync("ProductionOrderApp/GetSubsidiariesByUserId", new FormUrlEncodedContent(values));
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Cierra la orden de producción
        /// </summary>
        /// <param name="SubsidiaryId"></param>
        /// <param name="WarehouseId"></param>
        /// <param name="WarehouseInputId"></param>
        /// <param name="ProducerId"></param>
        /// <param name="IsSearchDeep"></param>
        /// <param name="ProductionOrderId"></param>
        /// <param name="JsonXmlInfoSubProducts"></param>
        /// <param name="IsPartialLoad"></param>
        /// <param name="ClosePartialPO"></param>
        /// <returns></returns>
        public async Task<string> CloseProductionOrder(string SubsidiaryId,string WarehouseId,string WarehouseInputId,string ProducerId,string IsSearchDeep,
            string ProductionOrderId,string JsonXmlInfoSubProducts,bool IsPartialLoad,bool ClosePartialPO)
        {
            try
            {
                // Capitalized parameters are written under lower-case JSON names, e.g.
                // SubsidiaryId becomes subsidiaryId and ClosePartialPO becomes closePartialPO.
                var content = new StringContent(JsonConvert.SerializeObject(new
                {
                    t = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password),
                    subsidiaryId = SubsidiaryId,
                    warehouseId = WarehouseId,
                    warehouseInputId = WarehouseInputId,
                    producerId = ProducerId,
                    isSearchDeep = IsSearchDeep,
                    productionOrderId = ProductionOrderId,
                    jsonXmlInfoSubProducts = JsonXmlInfoSubProducts,
                    isPartialLoad = IsPartialLoad,
                    closePartialPO = ClosePartialPO
                }), Encoding.UTF8, "application/json");

                // Posts to CloseProductionOrder and returns the reply text unparsed.
                HttpResponseMessage response =
                    await Context.Client.PostAsync("ProductionOrderApp/CloseProductionOrder", content);
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Exporta la  orden de producción sugerida
        /// </summary>
        /// <param name="subsidiaryName"></param>
        /// <param name="productionDate"></param>
        /// <param name="warehouseName"></param>
        /// <param name="subsidiaryNamesSelected"></param>
        /// <param name="jsonSubProducts"></param>
        /// <returns></returns>
        public async Task<string> ExportProductionOrderSuggested(string subsidiaryName, string productionDate, string warehouseName, 
            string subsidiaryNamesSelected, string jsonSubProducts)
        {
            try
            {
                // Sends display names rather than ids, plus the subproduct data as a JSON string
                // under jsonSubProducts.
                var content = new StringContent(JsonConvert.SerializeObject(new
                {
                    t = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password),
                    subsidiaryName = subsidiaryName,
                    productionDate = productionDate,
                    warehouseName = warehouseName,
                    subsidiaryNamesSelected = subsidiaryNamesSelected,
                    jsonSubProducts = jsonSubProducts
                }), Encoding.UTF8, "application/json");

                // Posts to ExportProductionOrderSuggested; the export result comes back as reply
                // text.
                HttpResponseMessage response =
                    await Context.Client.PostAsync("ProductionOrderApp/ExportProductionOrderSuggested", content);
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }


        /// <summary>
        /// Obtiene la XML de subproductos seleccionados por subsidiaria
        /// </summary>
        /// <param name="subsidiaryId"></param>
        /// <returns></returns>
        public async Task<string> GetInfoSubProductsXMLBySubsidiaryId(string subsidiaryId)
        {
            try
            {
                string content = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // Sends the subsidiaryId beside the token and returns the reply text without
                // reading any XML from it.
                var values = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("t",content),
                    new KeyValuePair<string, string>("subsidiaryId",subsidiaryId),
                };

                // Posts to GetInfoSubProductsXMLBySubsidiaryId; any parsing of the returned text
                // is left to the caller.
                HttpResponseMessage response =
                    await Context.Client.PostAsync("ProductionOrderApp/GetInfoSubProductsXMLBySubsidiaryId", new FormUrlEncodedContent(values.ToArray()));
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the subsidiary and order ids to ExportProductionOrderBatchDetailReport and returns
        /// the reply body as text, in the same form-encoded way as the other id-based calls.
        /// </summary>
        public async Task<string> ExportProductionOrderBatchDetailReport(string subsidiaryId, string productionOrderId)
        {
            try
            {
                string content = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                var values = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("t",content),
                    new KeyValuePair<string, string>("subsidiaryId",subsidiaryId),
                    new KeyValuePair<string, string>("productionOrderId",productionOrderId),
                };

                HttpResponseMessage response =
                    await Context.Client.PostAsync("ProductionOrderApp/ExportProductionOrderBatchDetailReport", new FormUrlEncodedContent(values.ToArray()));
                var result = await response.Content.ReadAsStringAsync();
                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }


    }
}
