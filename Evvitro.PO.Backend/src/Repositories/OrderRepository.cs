/*
 * Sends purchase-order requests to a remote HTTP service and turns its JSON replies into entity
 * objects. Each async method creates its own HttpClient based at Context.Server. It builds a form
 * with an encrypted login token "t" made from Context.User plus request parameters, posts it to a
 * PurchaseOrderApp route, and reads the reply body as a string. Listing and detail calls hand that
 * string to the public parsers ReceivedOrdersListFromJson and ReceivedOrdersDetailListFromJson,
 * which depend on no Context state and can parse stored JSON on their own. Action calls read only
 * Message and MessageType into a Result. Context.Server and Context.User, plus Context.Subsidiary
 * for the three read calls that use it, must be set before any request.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Constants;
using Evvitro.PO.Backend.Security;

namespace Evvitro.PO.Backend.Repositories
{
    /// <summary>
    /// Holds no request state between calls: every method rebuilds its client, token and form from
    /// Context and its arguments, so the order of calls does not matter to this class.
    /// </summary>
    public class OrderRepository
    {
        /// <summary>
        /// Obtiene las ordenes de compras recibidas de acuerdo al usuario y la sucursal
        /// </summary>
        /// <returns>Una lista de PurchaseOrder</returns>
        public async Task<List<Entities.PurchaseOrder>> GetReceivedOrders()
        {
            // The client is disposed when the using block ends, which is after the body has been
            // read and parsed, so the whole exchange finishes inside this block.
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(Context.Server);
                // Credentials travel as the form field "t", not as a header, and the token is
                // rebuilt from the current Context.User on every request, so a changed user takes
                // effect on the next call.
                string crypt = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // sidx and sord ask the service to sort by PurchaseOrderDate ascending, and the
                // subsidiary comes from Context.Subsidiary, not from a parameter.
                var content = new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("t", crypt),
                    new KeyValuePair<string, string>("sidx", "PurchaseOrderDate"),
                    new KeyValuePair<string, string>("sord", "asc"),
                    new KeyValuePair<string, string>("subsidiaryId", Context.Subsidiary.Id.ToString())
                });

                // Whatever status code comes back, its body goes to the parser; a body that is not
                // a JSON object makes JObject.Parse throw a JsonReaderException.
                var response = await client.PostAsync("PurchaseOrderApp/GetPurchaseOrdersReceived", content);
                string jsonResult = await response.Content.ReadAsStringAsync();
                // Parsing goes through the public list parser, so this call and GetMadeOrders
                // share one mapping and must receive the same JSON shape.
                return ReceivedOrdersListFromJson(jsonResult);
            }
        }

        /// <summary>
        /// Expects a top-level object with an array under "order" and maps each element to a
        /// PurchaseOrder. An empty array yields an empty list, while a missing "order" property
        /// leaves the foreach with a null token to enumerate, and it throws.
        /// </summary>
        public List<Entities.PurchaseOrder> ReceivedOrdersListFromJson(string jsonResult)
        {
            List<Entities.PurchaseOrder> receivedOrders = new List<Entities.PurchaseOrder>();
            JObject jsonResultObject = JObject.Parse(jsonResult);
            // Elements are added in array order, so the list keeps the server's sorting, for
            // example the ascending date order requested by GetReceivedOrders.
            foreach (var jsonOrder in jsonResultObject["order"])
            {
                // The int, long and short casts throw if a property is missing or null, while the
                // (string) casts yield null. SubsidiaryName and WarehouseName use ToString
                // instead, which throws when the property is missing. Members not listed here,
                // such as SupplierName or TotalPurchase, keep their defaults in list results.
                receivedOrders.Add(new Entities.PurchaseOrder
                {
                    Id = (int)jsonOrder["Id"],
                    SubsidiaryId = (int)jsonOrder["SubsidiaryId"],
                    SubsidiaryName = jsonOrder["SubsidiaryName"].ToString(),
                    WarehouseId = (long)jsonOrder["WarehouseId"],
                    WarehouseName = jsonOrder["WarehouseName"].ToString(),
                    PurchaseOrderDate = Convert.ToDateTime(jsonOrder["PurchaseOrderDate"].ToString()),
                    Status = (short)jsonOrder["Status"],
                    IssuerUserId = (int)jsonOrder["IssuerUserId"],
                    IssuerUserName = (string)jsonOrder["IssuerUserName"],
                    TargetSubsidiaryId = (int)jsonOrder["TargetSubsidiaryId"],
                    TargetSubsidiaryName = (string)jsonOrder["TargetSubsidiaryName"],
                    InternalCode = (string)jsonOrder["InternalCode"],
                    SupplierLegalNumber = (string)jsonOrder["SupplierLegalNumber"],
                    SupplierStreet = (string)jsonOrder["SupplierStreet"],
                    SupplierState = (string)jsonOrder["SupplierState"],
                    SupplierCity = (string)jsonOrder["SupplierCity"],
                    SupplierSuburb = (string)jsonOrder["SupplierSuburb"]
                });
            }
            // The list is never null; when nothing is returned it is simply empty.
            return receivedOrders;
        }

        /// <summary>
        /// Fetches one order with its detail lines; the order and warehouse ids go to the service
        /// as plain decimal strings together with Context.Subsidiary.
        /// </summary>
        public async Task<PurchaseOrderComplete> GetReceivedOrdersDetail(int order, long warehouse)
        {
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(Context.Server);
                string crypt = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // Unlike the list request, no sort fields are sent, because the reply describes a
                // single order.
                var content = new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("t", crypt),
                    new KeyValuePair<string, string>("subsidiaryId", Context.Subsidiary.Id.ToString()),
                    new KeyValuePair<string, string>("purchaseOrderId", order.ToString()),
                    new KeyValuePair<string, string>("warehouseId", warehouse.ToString())
                });

                // The route name differs from the method name; this request fetches the order by
                // its id and warehouse.
                var response = await client.PostAsync("PurchaseOrderApp/GetPurchaseOrderById", content);
                string jsonResult = await response.Content.ReadAsStringAsync();
                // The detail reply has a different shape from the list reply, so it uses its own
                // parser.
                return ReceivedOrdersDetailListFromJson(jsonResult);
            }
        }

        /// <summary>
        /// Expects an object holding a "PurchaseOrder" object, a "PurchaseOrderDetails" array and
        /// the top-level values "PurchaseOrderDate", "IssueElectronicInvoice" and "CurrentDate",
        /// and builds one PurchaseOrderComplete from them.
        /// </summary>
        public PurchaseOrderComplete ReceivedOrdersDetailListFromJson(string jsonResult)
        {
            var result = new PurchaseOrderComplete();
            JObject jsonResultObject = JObject.Parse(jsonResult);
            // If "PurchaseOrder" is absent, orderJson is null and the first indexer in the
            // initializer below throws.
            var orderJson = jsonResultObject["PurchaseOrder"];
            // Every numeric, date and decimal member here is required, because the explicit casts
            // throw on missing or null values. PurchaseOrderDate is cast directly to DateTime
            // rather than parsed from text as in the list parser, so the two parsers can read the
            // same date text differently.
            var order = new Entities.PurchaseOrder
            {
                Id = (int)orderJson["Id"],
                SubsidiaryId = (int)orderJson["SubsidiaryId"],
                SubsidiaryName = (string)orderJson["SubsidiaryName"],
                WarehouseId = (long)orderJson["WarehouseId"],
                WarehouseName = (string)orderJson["WarehouseName"],
                TargetSubsidiaryId = (int)orderJson["TargetSubsidiaryId"],
                TargetSubsidiaryName = (string)orderJson["TargetSubsidiaryName"],
                SupplierId = (int)orderJson["SupplierId"],
                SupplierName = (string)orderJson["SupplierName"],
                SupplierLegalNumber = (string)orderJson["SupplierLegalNumber"],
                SupplierStreet = (string)orderJson["SupplierStreet"],
                SupplierState = (string)orderJson["SupplierState"],
                SupplierCity = (string)orderJson["SupplierCity"],
                SupplierSuburb = (string)orderJson["SupplierSuburb"],
                DepartmentId = (int)orderJson["DepartmentId"],
                PurchaseOrderDate = (DateTime)orderJson["PurchaseOrderDate"],
                Status = (short)orderJson["Status"],
                IssuerUserId = (int)orderJson["IssuerUserId"],
                IssuerUserName = (string)orderJson["IssuerUserName"],
                ReceiverUserName = (string)orderJson["ReceiverUserName"],
                DocumentId = (int)orderJson["DocumentId"],
                LegalNumber = (string)orderJson["LegalNumber"],
                SubsidiaryLegalNumber = (string)orderJson["SubsidiaryLegalNumber"],
                SubsidiaryLegalName = (string)orderJson["SubsidiaryLegalName"],
                SubsidiaryBussinesName = (string)orderJson["SubsidiaryBussinesName"],
                SubsidiaryStreet = (string)orderJson["SubsidiaryStreet"],
                SubsidiaryState = (string)orderJson["SubsidiaryState"],
                SubsidiaryCity = (string)orderJson["SubsidiaryCity"],
                SubsidiarySuburb = (string)orderJson["SubsidiarySuburb"],
                TotalPurchase = (decimal)orderJson["TotalPurchase"],
                InternalCode = (string)orderJson["InternalCode"],
                Comment = (string)orderJson["Comment"]
            };
            // The order is attached before its details are filled, so the detail lines are added
            // through result.Order.
            result.Order = order;
            // The detail list is created before the loop, so an order whose array is empty ends
            // with an empty list instead of a null one.
            result.Order.PurchaseOrderDetails = new List<PurchaseOrderDetail>();

            // Each detail entry becomes one PurchaseOrderDetail in server order. A missing
            // "PurchaseOrderDetails" property makes this foreach throw, just as a missing "order"
            // does in the list parser.
            foreach (var jsonDetail in jsonResultObject["PurchaseOrderDetails"])
            {
                // Quantities, stock, content and both unit costs are cast to decimal, so numeric
                // values keep their decimal precision. Any missing numeric field throws instead of
                // defaulting to zero.
                var orderDetail = new Entities.PurchaseOrderDetail
                {
                    Id = (int)jsonDetail["Id"],
                    UMName = (string)jsonDetail["UMName"],
                    ProductId = (int)jsonDetail["ProductId"],
                    ProductName = (string)jsonDetail["ProductName"],
                    PresentationName = (string)jsonDetail["PresentationName"],
                    PresentationId = (int)jsonDetail["PresentationId"],
                    PresentationContent = (decimal)jsonDetail["PresentationContent"],
                    Stock = (decimal)jsonDetail["Stock"],
                    QuantityInUM = (decimal)jsonDetail["QuantityInUM"],
                    Quantity = (decimal)jsonDetail["Quantity"],
                    UnitCostOrigen = (decimal)jsonDetail["UnitCostOrigen"],
                    UnitCost = (decimal)jsonDetail["UnitCost"],
                    InternalCode = (string)jsonDetail["InternalCode"],
                    Barcode = (string)jsonDetail["Barcode"]
                };
                // Lines go on the order itself, not on the PurchaseOrderComplete wrapper.
                result.Order.PurchaseOrderDetails.Add(orderDetail);
            }
            // OrderDate is read from the top level of the reply, separately from the
            // PurchaseOrderDate inside the order object, and the two are stored apart.
            result.OrderDate = (DateTime)jsonResultObject["PurchaseOrderDate"];
            // IssueElectronicInvoice must be present and convertible to bool, or the cast throws.
            result.ElectronicInvoice = (bool)jsonResultObject["IssueElectronicInvoice"];
            // CurrentDate is the date reported in the reply, not the local clock, so callers can
            // compare order dates with the service's own notion of today.
            result.CurrentDate = (DateTime)jsonResultObject["CurrentDate"];

            return result;
        }

        /// <summary>
        /// Obtiene las ordenes de compras emitidas de acuerdo al usuario y la sucursal con los criterios 
        /// ingresados
        /// </summary>
        /// <param name="orderReference">La referencia de la orden de compra</param>
        /// <param name="status">El estatus de la orden de compra</param>
        /// <param name="startDate">La fecha del rango de fechas inical</param>
        /// <param name="endDate">La fecha del rango de fechas final</param>
        /// <returns>Una lista de PurchaseOrder</returns>
        public async Task<List<Entities.PurchaseOrder>> GetMadeOrders(string orderReference,
                                                                        string status, 
                                                                        string startDate, 
                                                                        string endDate)
        {
            // Searches orders the current user and subsidiary issued, passing the four filters to
            // the service exactly as the caller formatted them; no filtering or date parsing
            // happens here.
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(Context.Server);
                string crypt = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // start and end are forwarded as strings, so their format must be one the service
                // accepts; this method does not check it.
                var content = new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("t", crypt),
                    new KeyValuePair<string, string>("sidx", "PurchaseOrderDate"),
                    new KeyValuePair<string, string>("sord", "asc"),
                    new KeyValuePair<string, string>("subsidiaryId", Context.Subsidiary.Id.ToString()),
                    new KeyValuePair<string, string>("orderReference", orderReference),
                    new KeyValuePair<string, string>("status", status),
                    new KeyValuePair<string, string>("start", startDate),
                    new KeyValuePair<string, string>("end", endDate)
                });

                // The reply is read as text even for an error status, as in the other calls.
                var response = await client.PostAsync("PurchaseOrderApp/GetPurchaseOrderIssued", content);
                string jsonResult = await response.Content.ReadAsStringAsync();
                // Issued orders are parsed with the received-orders parser, so this route's reply
                // must also carry an "order" array with the same property names.
                return ReceivedOrdersListFromJson(jsonResult);
            }
        }

        /// <summary>
        /// Recibir la compra en la orden de compra
        /// </summary>
        /// <param name="Reference">Referencia de la orden de compra</param>
        /// <param name="sourceSubsidiaryId">Sucursal de salida de la mercancia</param>
        /// <param name="sourceWarehouseId">Almacen de salida de la mercancia</param>
        /// <param name="targetSubsidiaryId">Sucursal de entrada de la mercancia</param>
        /// <param name="targetWarehouseId">Almacen de entrada de la mercancia</param>
        /// <param name="bodies">Body del mensaje, Productos y cantidades</param>
        /// <param name="purchaseOrderId">Id de la orden de compra, si no es compra directa</param>
        /// <param name="paymentMethod">Clave de metodo de pago del SAT si no es compra directa</param>
        /// <param name="paymentForm">Clave de la forma de pago del SAT si no es compra directa</param>
        /// <param name="paymentCondition">Clave de condiciones de pago del SAT si no es compra directa</param>
        /// <param name="subAccountId">Cuenta contable opcional</param>
        /// <param name="receiverCfdiUse">Uso del Cfdi del SAT</param>
        /// <param name="realDate">Fecha de Entrega</param>
        /// <param name="issueAnInvoice">Generar la factura electrónica</param>
        /// <param name="TotalDiscounted">Total del descuento global</param>
        /// <param name="discountPCT">Porcentaje del descuento global</param>
        /// <returns>Resultado y mensaje</returns>
        public async Task<Result> AcceptPurchaseOrder(string Reference,
                                                        string sourceSubsidiaryId,
                                                        string sourceWarehouseId,
                                                        string targetSubsidiaryId,
                                                        string targetWarehouseId,
                                                        string bodies,
                                                        string purchaseOrderId,
                                                        string paymentMethod,
                                                        string paymentForm,
                                                        string paymentCondition,
                                                        string subAccountId,
                                                        string receiverCfdiUse,
                                                        string realDate,
                                                        string issueAnInvoice,
                                                        string TotalDiscounted,
                                                        string discountPCT)
        {
            // Sends a purchase receipt with all sixteen values as preformatted strings. bodies is
            // forwarded unchanged as the product and quantity payload, so its serialization
            // belongs to the caller.
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(Context.Server);
                string crypt = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // Form keys mix plain names ("Reference", "paymentMethod", "receiverCfdiUse") and
                // underscore-prefixed ones, and each must match the name the service binds.
                // Renaming a key, even only its underscore, sends a field the service does not
                // read.
                var content = new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("t", crypt),
                    new KeyValuePair<string, string>("Reference", Reference),
                    new KeyValuePair<string, string>("_sourceSubsidiaryId", sourceSubsidiaryId),
                    new KeyValuePair<string, string>("_sourceWarehouseId", sourceWarehouseId),
                    new KeyValuePair<string, string>("_targetSubsidiaryId", targetSubsidiaryId),
                    new KeyValuePair<string, string>("_targetWarehouseId", targetWarehouseId),
                    new KeyValuePair<string, string>("_bodies", bodies),
                    new KeyValuePair<string, string>("_purchaseOrderId", purchaseOrderId),
                    new KeyValuePair<string, string>("paymentMethod", paymentMethod),
                    new KeyValuePair<string, string>("paymentForm", paymentForm),
                    new KeyValuePair<string, string>("paymentCondition", paymentCondition),
                    new KeyValuePair<string, string>("_subAccountId", subAccountId),
                    new KeyValuePair<string, string>("receiverCfdiUse", receiverCfdiUse),
                    new KeyValuePair<string, string>("_realDate", realDate),
                    new KeyValuePair<string, string>("_issueAnInvoice", issueAnInvoice),
                    new KeyValuePair<string, string>("_TotalDiscounted", TotalDiscounted),
                    new KeyValuePair<string, string>("_discountPCT", discountPCT)
                });

                // The reply is expected to be a JSON object even for this action route, since it
                // is parsed at once.
                var response = await client.PostAsync("PurchaseOrderApp/AcceptPurchaseOrder", content);
                var jsonResult = await response.Content.ReadAsStringAsync();
                JObject jsonObject = JObject.Parse(jsonResult);

                // Only Message and MessageType are read. MessageType must be an integer or the
                // cast throws, and the meaning of its values is left to callers of Result.
                var resultado = new Result
                {
                    mesage = (string)jsonObject["Message"],
                    type = (int)jsonObject["MessageType"]
                };
                // The Result is returned even when the service reports a failure; success or
                // failure is carried only by the type and message values.
                return resultado;
            }
        }

        /// <summary>
        /// Confirmar la orden de compra parcial
        /// </summary>
        /// <param name="subsidiaryId">Id de la sucursal</param>
        /// <param name="_purchaseOrderId">Id de la orden de compra</param>
        /// <returns>Resultado y mensaje</returns>
        public async Task<Result> PurchaseOrderConfirmation_Partial(string subsidiaryId,
                                                                    string _purchaseOrderId)
        {
            // Confirms a partial purchase order for the given subsidiary. Unlike the read calls,
            // the subsidiary comes from the caller, not from Context.Subsidiary.
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(Context.Server);
                string crypt = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // This route takes "subsidiaryId" without an underscore but "_purchaseOrderId"
                // with one, so the two keys follow different conventions and must stay as written.
                var content = new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("t", crypt),
                    new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                    new KeyValuePair<string, string>("_purchaseOrderId", _purchaseOrderId)
                });

                // The reply is handled like the other action calls: parsed as an object and
                // reduced to Message and MessageType.
                var response = await client.PostAsync("PurchaseOrderApp/PurchaseOrderConfirmation_Partial", content);
                var jsonResult = await response.Content.ReadAsStringAsync();
                JObject jsonObject = JObject.Parse(jsonResult);

                // A missing Message gives a null mesage, but a missing MessageType throws.
                var resultado = new Result
                {
                    mesage = (string)jsonObject["Message"],
                    type = (int)jsonObject["MessageType"]
                };
                return resultado;
            }
        }

        /// <summary>
        /// Agregar productos al proveedor
        /// </summary>
        /// <param name="subsidiaryId">Id de la sucursal</param>
        /// <param name="purchaseOrderId">Id de la orden de compra</param>
        /// <returns>Resultado y mensaje</returns>
        public async Task<Result> AddProducFromPurchaseOrderSupplier(string subsidiaryId,
                                                                    string purchaseOrderId,
                                                                    string supplierId,
                                                                    string warehouseId,
                                                                    string realDate,
                                                                    string bodies)
        {
            // Adds the products described in bodies to the supplier of the given order. All ids
            // and the date are passed through as caller-formatted strings.
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(Context.Server);
                string crypt = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // Every key except "t" carries a leading underscore on this route, unlike the
                // delete and confirmation routes.
                var content = new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("t",crypt),
                    new KeyValuePair<string, string>("_subsidiaryId",subsidiaryId),
                    new KeyValuePair<string, string>("_purchaseOrderId",purchaseOrderId),
                    new KeyValuePair<string, string>("_supplierId",supplierId),
                    new KeyValuePair<string, string>("_warehouseId",warehouseId),
                    new KeyValuePair<string, string>("_realDate",realDate),
                    new KeyValuePair<string, string>("_bodies",bodies)
                });

                // The route name is sent exactly as spelled, so it must match the service's path
                // character for character.
                var response = await client.PostAsync("PurchaseOrderApp/AddProducFromPurchaseOrderSupplier", content);
                var jsonResult = await response.Content.ReadAsStringAsync();
                JObject jsonObject = JObject.Parse(jsonResult);

                // Only the message and its numeric type come back; no product data is returned by
                // this call.
                var resultado = new Result
                {
                    mesage = (string)jsonObject["Message"],
                    type = (int)jsonObject["MessageType"]
                };
                return resultado;
            }
        }

        /// <summary>
        /// Eliminar OC parcial
        /// </summary>
        /// <param name="subsidiaryId">Id de la sucursal</param>
        /// <param name="purchaseOrderId">Id de la orden de compra</param>
        /// <returns>Resultado y mensaje</returns>
        public async Task<Result> DeletePurchaseOrder_Partial(string subsidiaryId,
                                                                    string purchaseOrderId)
        {
            // Deletes a partial purchase order identified by subsidiary and order id, returning
            // the service's message as a Result.
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(Context.Server);
                string crypt = AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);
                // Both keys here are plain, without underscores, even though the confirmation
                // route for the same partial order uses "_purchaseOrderId".
                var content = new FormUrlEncodedContent(new[] {
                    new KeyValuePair<string, string>("t",crypt),
                    new KeyValuePair<string, string>("subsidiaryId",subsidiaryId),
                    new KeyValuePair<string, string>("purchaseOrderId",purchaseOrderId)
                });

                // The delete request is sent as a form POST, like every other route in this class.
                var response = await client.PostAsync("PurchaseOrderApp/DeletePurchaseOrder_Partial", content);
                var jsonResult = await response.Content.ReadAsStringAsync();
                JObject jsonObject = JObject.Parse(jsonResult);

                // MessageType is required here too, as in every action call.
                var resultado = new Result
                {
                    mesage = (string)jsonObject["Message"],
                    type = (int)jsonObject["MessageType"]
                };
                return resultado;
            }
        }

        private System.Random generator = new Random();
    }
}
