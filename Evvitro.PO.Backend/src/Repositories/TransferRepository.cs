/*
 * Wraps remote ProductionOrderApp endpoints for inventory transfers, transfer drafts, devolutions,
 * account lookups and electronic invoicing. Each endpoint is an async method that posts one
 * request through the shared Context.Client and returns the raw response body as a string. Every
 * method first builds a login token from Context.User's user name and password with
 * Security.AES.GetEncryptedLoginText and sends it under the key "t". It then adds its own
 * arguments, as URL-encoded form fields or, in the seven methods whose arguments include JSON
 * text, as a JSON object built with Newtonsoft.Json. The class keeps no state, so calls are
 * independent and can come in any order; the only shared state is Context.User, read on every
 * call, and Context.Client, which sends the posts.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using System.Text;

namespace Evvitro.PO.Backend.Repositories
{
    /// <summary>
    /// Has no fields and no constructor logic, so one instance can serve any number of calls,
    /// including overlapping ones. Each method repeats the same steps in order: derive the token,
    /// pack the arguments, post to a fixed relative path, and read the body as text. Nothing is
    /// parsed or cached, so a caller always gets the server's current answer.
    /// </summary>
    public class TransferRepository
    {
        /// <summary>
        /// Asks the server to issue an electronic invoice for one subsidiary, sending only the
        /// token and subsidiaryId as form fields. The returned string is whatever the server
        /// replied, success or failure alike, so the caller must inspect its content to learn the
        /// outcome.
        /// </summary>
        public async Task<string> IssueElectronicInvoice(string subsidiaryId)
        {
            try
            {
                // Derived again on every call from the current Context.User, so a change of user
                // or password takes effect on the next request without touching this class.
                // Context.User must therefore be set before the first call of any method here,
                // because every method reads it before sending anything.
                string encryptedLogin = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);

                // FormUrlEncodedContent writes the pairs in list order as key=value joined by '&',
                // percent-escapes reserved characters and turns spaces into '+'. Any character in
                // the token therefore reaches the server intact after decoding. Example: a
                // subsidiaryId of "12" gives the body t=<escaped token>&subsidiaryId=12 with
                // Content-Type application/x-www-form-urlencoded. The ToArray here is List<T>'s
                // own method, so no LINQ import is needed.
                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", encryptedLogin),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId)
                    }.ToArray());

                // The path is relative, so Context.Client must already hold the server's base
                // address. Transport failures and timeouts surface from this await. No status code
                // is checked, so an error response flows on to the next line exactly like a
                // success.
                var response = await Context.Client.PostAsync("ProductionOrderApp/IssueElectronicInvoice", content);
                // Reads the whole body into one string with no parsing, so callers receive exactly
                // what the server sent, including any error payload.
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                // A bare throw rethrows the same exception object with its original stack trace.
                // Callers see the failure where it arose, whether in token creation, sending or
                // reading.
                throw;
            }
        }

        /// <summary>
        /// Fetches payment methods with a form that carries the token alone. Two calls differ only
        /// through the user behind the token, so any filtering by user happens on the server's side
        /// of the request.
        /// </summary>
        public async Task<string> GetPaymentMethods()
        {
            try
            {
                string encryptedLogin = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);

                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", encryptedLogin)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetPaymentMethods", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends subsidiaryId and customerRfc verbatim as form fields next to the token. No
        /// trimming, case change or format check happens here, so any normalization of the RFC
        /// value must be done by the caller before the call.
        /// </summary>
        public async Task<string> GetCfdiReasons(string subsidiaryId, string customerRfc)
        {
            try
            {
                string encryptedLogin = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);

                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", encryptedLogin),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                        new KeyValuePair<string, string>("customerRfc", customerRfc)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetCfdiReasons", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Lists accounts for a subsidiary, with type sent as its own form field. The method passes
        /// any string for type without validation, so the set of meaningful values is fixed only by
        /// what the server accepts.
        /// </summary>
        public async Task<string> GetAccountListBySubsidiary(string subsidiaryId, string type)
        {
            try
            {
                string encryptedLogin = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);

                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", encryptedLogin),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                        new KeyValuePair<string, string>("type", type)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetAccountListBySubsidiary", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Looks up sub-accounts for one account within a subsidiary. Both identifiers travel as
        /// caller-supplied strings and are not checked for format, so a malformed accountId reaches
        /// the server exactly as typed.
        /// </summary>
        public async Task<string> GetSubAccountByAccountId(string subsidiaryId, string accountId)
        {
            try
            {
                string encryptedLogin = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);

                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", encryptedLogin),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                        new KeyValuePair<string, string>("accountId", accountId)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetSubAccountByAccountId", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same single-subsidiary form shape as IssueElectronicInvoice but a different
        /// path. The reply is returned unparsed whatever format the server uses, so the caller
        /// decides how to read it, and for jsonXmlInfoProducts arguments elsewhere the caller must
        /// serialize it again itself.
        /// </summary>
        public async Task<string> GetInfoProductsXMLBySubsidiaryId(string subsidiaryId)
        {
            try
            {
                string encryptedLogin = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);

                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", encryptedLogin),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetInfoProductsXMLBySubsidiaryId", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Differs from GetInfoProductsXMLBySubsidiaryId only in the endpoint path: the form fields
        /// and their order are identical. Swapping the two calls at a call site compiles and runs,
        /// but it queries a different resource.
        /// </summary>
        public async Task<string> GetInfoPresentationProductsXMLBySubsidiaryId(string subsidiaryId)
        {
            try
            {
                string encryptedLogin = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);

                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", encryptedLogin),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetInfoPresentationProductsXMLBySubsidiaryId", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }        
        }

        /// <summary>
        /// Sends internalCode and barCode together in one form, after subsidiaryId. The method sets
        /// no rule that either code be filled, so a caller looking up by only one code still sends
        /// both keys, one of them empty or as given.
        /// </summary>
        public async Task<string> GetProductPresentationToTransfer(string subsidiaryId, string internalCode, string barCode)
        {
            try
            {
                string encryptedLogin = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);

                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", encryptedLogin),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                        new KeyValuePair<string, string>("internalCode",internalCode),
                        new KeyValuePair<string, string>("barCode", barCode)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetProductPresentationToTransfer", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Switches to a JSON body because jsonXmlInfoProducts is already serialized text.
        /// Newtonsoft escapes it and embeds it as a string value, not as a nested object, so the
        /// server must parse that field a second time. warehouseId, subsidiaryId and
        /// targetSubsidiaryId travel beside it as plain strings.
        /// </summary>
        public async Task<string> ValidateStockByProducts(string jsonXmlInfoProducts, string warehouseId, string subsidiaryId, string targetSubsidiaryId)
        {
            try
            {
                // Anonymous-type property names come from the variable names, so the JSON keys are
                // exactly t, jsonXmlInfoProducts, warehouseId, subsidiaryId and
                // targetSubsidiaryId, in that order. Renaming a parameter silently renames the key
                // the server receives. Under Newtonsoft's default settings a null argument becomes
                // JSON null. Example: jsonXmlInfoProducts "[1]" is written as
                // "jsonXmlInfoProducts":"[1]", quoted. The StringContent is UTF-8 encoded with
                // media type application/json.
                StringContent content = new StringContent(JsonConvert.SerializeObject(new
                {
                    t = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password),
                    jsonXmlInfoProducts,
                    warehouseId,
                    subsidiaryId,
                    targetSubsidiaryId
                }), Encoding.UTF8, "application/json");

                var response = await Context.Client.PostAsync("ProductionOrderApp/ValidateStockByProducts", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts nine form fields: the token plus eight caller strings, with quantity and
        /// quantityToValidate as separate values. Numbers arrive already formatted by the caller,
        /// so the decimal separator and precision the server sees are whatever the caller's
        /// formatting produced. batch goes last and unvalidated.
        /// </summary>
        public async Task<string> GetInventoryAndCost(string presentationId, string productId, string quantity, string quantityToValidate, string warehouseId, string subsidiaryId, string targetSubsidiaryId, string batch)
        {
            try
            {
                string encryptedLogin = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);

                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", encryptedLogin),
                        new KeyValuePair<string, string>("presentationId", presentationId),
                        new KeyValuePair<string, string>("productId", productId),
                        new KeyValuePair<string, string>("quantity", quantity),
                        new KeyValuePair<string, string>("quantityToValidate", quantityToValidate),
                        new KeyValuePair<string, string>("warehouseId", warehouseId),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                        new KeyValuePair<string, string>("targetSubsidiaryId", targetSubsidiaryId),
                        new KeyValuePair<string, string>("batch", batch)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetInventoryAndCost", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts a full transfer as one JSON object: seventeen caller strings plus the token,
        /// eighteen keys in all. Flags and amounts such as issueAnInvoices and profitMargin are
        /// strings too, so the caller fixes their text form. transferDraftId uses the same key that
        /// SaveTransferInventory and CancelTransferDraft send.
        /// </summary>
        public async Task<string> TransferInventory(string subsidiaryIdSource,
                                                    string warehouseIdSource,
                                                    string subsidiaryIdDestination,
                                                    string warehouseIdDestination,
                                                    string transferDate,
                                                    string transferTypeId,
                                                    string profitMargin,
                                                    string reason,
                                                    string paymentCondition,
                                                    string formOfPayment,
                                                    string paymentMethod,
                                                    string receiverCfdiUse,
                                                    string subAccount,
                                                    string issueAnInvoices,
                                                    string jsonBodies,
                                                    string jsonXmlInfoProducts,
                                                    string transferDraftId)
        {
            try
            {
                // jsonBodies and jsonXmlInfoProducts are each escaped into a JSON string, so the
                // request holds serialized JSON inside serialized JSON. Key order follows the
                // initializer, with t first and transferDraftId last. The token is computed inside
                // the initializer, before serialization begins.
                StringContent content = new StringContent(JsonConvert.SerializeObject(new
                {
                    t = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password),
                    subsidiaryIdSource,
                    warehouseIdSource,
                    subsidiaryIdDestination,
                    warehouseIdDestination,
                    transferDate,
                    transferTypeId,
                    profitMargin,
                    reason,
                    paymentCondition,
                    formOfPayment,
                    paymentMethod,
                    receiverCfdiUse,
                    subAccount,
                    issueAnInvoices,
                    jsonBodies,
                    jsonXmlInfoProducts,
                    transferDraftId
                }), Encoding.UTF8, "application/json");
                
                // The request goes out only after serialization succeeds. A failure while building
                // the body, such as an unset Context.User, stops the method before anything is
                // sent.
                var response = await Context.Client.PostAsync("ProductionOrderApp/TransferInventory", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Paged query over issued transfers. page and pageSize go out as strings with no bounds
        /// check. Empty filter values are sent as empty fields rather than left out, so the server
        /// sees all eight keys on every call.
        /// </summary>
        public async Task<string> GetTransferIssued(string page,
                                                    string pageSize,
                                                    string subsidiaryId,
                                                    string transferReference,
                                                    string status,
                                                    string startDate,
                                                    string endDate)
        {
            try
            {
                // The token call sits inline in the first pair, so it runs while the list is built
                // and before the post. Any exception there prevents the request from being sent.
                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password)),
                        new KeyValuePair<string, string>("page",page),
                        new KeyValuePair<string, string>("pageSize",pageSize),
                        new KeyValuePair<string, string>("subsidiaryId",subsidiaryId),
                        new KeyValuePair<string, string>("transferReference",transferReference),
                        new KeyValuePair<string, string>("status",status),
                        new KeyValuePair<string, string>("startDate",startDate),
                        new KeyValuePair<string, string>("endDate",endDate)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetTransferIssued", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Filters received transfers with ten form fields. The filter keys differ from
        /// GetTransferIssued: transferName and statusId replace transferReference and status, and
        /// originSubsidiaryId and originWarehouseId are added. The two queries cannot share one set
        /// of arguments.
        /// </summary>
        public async Task<string> GetTransfersReceived(string page,
                                                        string pageSize,
                                                        string subsidiaryId,
                                                        string startDate,
                                                        string endDate,
                                                        string transferName,
                                                        string statusId,
                                                        string originSubsidiaryId,
                                                        string originWarehouseId)
        {
            try
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password)),
                        new KeyValuePair<string, string>("page",page),
                        new KeyValuePair<string, string>("pageSize",pageSize),
                        new KeyValuePair<string, string>("subsidiaryId",subsidiaryId),
                        new KeyValuePair<string, string>("startDate",startDate),
                        new KeyValuePair<string, string>("endDate",endDate),
                        new KeyValuePair<string, string>("transferName",transferName),
                        new KeyValuePair<string, string>("statusId",statusId),
                        new KeyValuePair<string, string>("originSubsidiaryId",originSubsidiaryId),
                        new KeyValuePair<string, string>("originWarehouseId",originWarehouseId)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetTransfersReceived", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The only method here taking typed arguments, which are turned into text before sending.
        /// bool.ToString gives "True" or "False" with a capital letter, and long.ToString gives
        /// plain digits. Example: subsidiaryId 12 with onlyCEDIS true and the default third
        /// argument posts subsidiaryId=12&amp;onlyCEDIS=True&amp;isIncludeAllSubsidiaries=False
        /// after the token.
        /// </summary>
        public async Task<string> GetTargetSubsidiariesBySourceSubsidiary(long subsidiaryId, bool onlyCEDIS, bool isIncludeAllSubsidiaries = false)
        {
            try
            {
                // Builds the pairs from an array literal instead of a List converted with ToArray.
                // FormUrlEncodedContent takes either, and the field order is the array order.
                FormUrlEncodedContent content = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                        new KeyValuePair<string, string>("t", Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password)),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId.ToString()),
                        new KeyValuePair<string, string>("onlyCEDIS", onlyCEDIS.ToString()),
                        new KeyValuePair<string, string>("isIncludeAllSubsidiaries" , isIncludeAllSubsidiaries.ToString())
                    });

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetTargetSubsidiariesBySourceSubsidiary", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Cancels a transfer by subsidiaryId and transferId. No local status check is made, so a
        /// refusal from the server comes back only as response text, which the caller has to read.
        /// </summary>
        public async Task<string> CancelTransfer(string subsidiaryId, string transferId)
        {
            try
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                        new KeyValuePair<string, string>("t", Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password)),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                        new KeyValuePair<string, string>("transferId", transferId)
                    });

                var response = await Context.Client.PostAsync("ProductionOrderApp/CancelTransfer", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Requests a PDF export of one transfer. The reply is decoded into a string like every
        /// other method here, so whatever form the server gives the file reaches the caller as
        /// text.
        /// </summary>
        public async Task<string> ExportTransferPDF(string subsidiaryId, string transferId)
        {
            try
            {
                string encryptedLogin = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);

                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", encryptedLogin),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                        new KeyValuePair<string, string>("transferId",transferId)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/ExportTransferPDF", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Requests suggested transfers toward one destination subsidiary and warehouse, for a date
        /// and a transfer type. transferDate is sent in whatever text format the caller supplies,
        /// since no parsing or formatting happens here.
        /// </summary>
        public async Task<string> GetTransfersSuggested(string transferDate,
                                                        string subsidiaryIdDestination,
                                                        string warehouseIdDestination,
                                                        string transferTypeId)
        {
            try
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                        new KeyValuePair<string, string>("t",   Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password)),
                        new KeyValuePair<string, string>("transferDate", transferDate),
                        new KeyValuePair<string, string>("subsidiaryIdDestination", subsidiaryIdDestination),
                        new KeyValuePair<string, string>("warehouseIdDestination", warehouseIdDestination),
                        new KeyValuePair<string, string>("transferTypeId", transferTypeId)
                    });

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetTransfersSuggested", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends transferId before subsidiaryId, the reverse of the signature order in
        /// CancelTransfer. Form order does not affect key lookup, but both are plain strings, so
        /// swapping them at a call site compiles and goes unnoticed.
        /// </summary>
        public async Task<string> GetTransferById(string transferId, string subsidiaryId)
        {
            try
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                        new KeyValuePair<string, string>("t", Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password)),
                        new KeyValuePair<string, string>("transferId", transferId),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId)
                    });

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetTransferById", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Accepts a received transfer as a JSON body so that jsonBodies travels escaped as a
        /// string value. realDate and devolutionDescription ride along as caller-formatted text,
        /// and the keys follow the parameter names exactly.
        /// </summary>
        public async Task<string> AcceptTransfer(string subsidiaryId, string transferId, string realDate, string devolutionDescription, string jsonBodies)
        {
            try
            {
                StringContent content = new StringContent(JsonConvert.SerializeObject(new
                {
                    t = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password),
                    subsidiaryId,
                    transferId,
                    realDate,
                    devolutionDescription,
                    jsonBodies
                }), Encoding.UTF8, "application/json");

                var response = await Context.Client.PostAsync("ProductionOrderApp/AcceptTransfer", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rejects a transfer with a form carrying only the two identifiers and realDate.
        /// AcceptTransfer also posts devolutionDescription and jsonBodies; here no line details are
        /// sent.
        /// </summary>
        public async Task<string> RejectTransfer(string subsidiaryId, string transferId, string realDate)
        {
            try
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                        new KeyValuePair<string, string>("t", Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password)),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                        new KeyValuePair<string, string>("transferId", transferId),
                        new KeyValuePair<string, string>("realDate", realDate)
                    });

                var response = await Context.Client.PostAsync("ProductionOrderApp/RejectTransfer", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Paged list of devolutions scoped by subsidiary alone, with no date or status filters.
        /// page and pageSize are passed through as given.
        /// </summary>
        public async Task<string> GetDevolutions(string page, string pageSize, string subsidiaryId)
        {
            try
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t",   Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password)),
                        new KeyValuePair<string, string>("page",page),
                        new KeyValuePair<string, string>("pageSize",pageSize),
                        new KeyValuePair<string, string>("subsidiaryId",subsidiaryId)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetDevolutions", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches one devolution, with devolutionId placed ahead of subsidiaryId in the form. That
        /// mirrors GetTransferById, and the same risk of swapping two string arguments at a call
        /// site applies.
        /// </summary>
        public async Task<string> GetDevolutionById(string devolutionId, string subsidiaryId)
        {
            try
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                        new KeyValuePair<string, string>("t", Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password)),
                        new KeyValuePair<string, string>("devolutionId", devolutionId),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId)
                    });

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetDevolutionById", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts devolution inventory as JSON with subsidiaryId, devolutionId, realDate and
        /// jsonBodies. The jsonBodies text is escaped into a string value, and the key names must
        /// stay in step with the parameter names, because the serializer takes them from the
        /// variables.
        /// </summary>
        public async Task<string> AddInventoryForDevolution(string subsidiaryId, string devolutionId, string realDate, string jsonBodies)
        {
            try
            {
                StringContent content = new StringContent(JsonConvert.SerializeObject(new
                {
                    t = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password),
                    subsidiaryId,
                    devolutionId,
                    realDate,
                    jsonBodies
                }), Encoding.UTF8, "application/json");

                var response = await Context.Client.PostAsync("ProductionOrderApp/AddInventoryForDevolution", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends only the identifiers, with no date or line details, unlike
        /// AddInventoryForDevolution and ReturnByReason, which both also post realDate and
        /// jsonBodies.
        /// </summary>
        public async Task<string> IgnoreDevolution(string subsidiaryId, string devolutionId)
        {
            try
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                        new KeyValuePair<string, string>("t", Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password)),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                        new KeyValuePair<string, string>("devolutionId", devolutionId)
                    });

                var response = await Context.Client.PostAsync("ProductionOrderApp/IgnoreDevolution", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Like AddInventoryForDevolution, but adds reasonId between devolutionId and realDate. Key
        /// order in the JSON follows the initializer, and every value, including reasonId, is a
        /// caller-supplied string.
        /// </summary>
        public async Task<string> ReturnByReason(string subsidiaryId, string devolutionId, string reasonId, string realDate, string jsonBodies)
        {
            try
            {
                StringContent content = new StringContent(JsonConvert.SerializeObject(new
                {
                    t = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password),
                    subsidiaryId,
                    devolutionId,
                    reasonId,
                    realDate,
                    jsonBodies
                }), Encoding.UTF8, "application/json");

                var response = await Context.Client.PostAsync("ProductionOrderApp/ReturnByReason", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The form key is written "BarCode" with a capital B, unlike the lowercase "barCode" sent
        /// by GetProductPresentationToTransfer. Editing either literal changes exactly what the
        /// server receives.
        /// </summary>
        public async Task<string> GetProductByBarCode(string subsidiaryId, string barCode)
        {
            try
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                        new KeyValuePair<string, string>("t", Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password)),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                        new KeyValuePair<string, string>("BarCode", barCode)
                    });

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetProductByBarCode", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the list of transfer types with a form holding only the token, so the request
        /// carries no per-subsidiary scope.
        /// </summary>
        public async Task<string> GetTransferTypes()
        {
            try
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                        new KeyValuePair<string, string>("t", Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password))
                    });

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetTransferTypes", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends display names for the source and target subsidiary and warehouse, not their ids,
        /// plus the transfer type, date, reference and draft id. jsonSubProductsTransfer is
        /// embedded as an escaped JSON string, like the other JSON-bearing fields here.
        /// </summary>
        public async Task<string> ExportTransferSuggested(string subsidiaryNameSource,
                                                            string warehouseNameSource,
                                                            string subsidiaryNameTarget,
                                                            string warehouseNameTarget,
                                                            string transferType,
                                                            string transferDate,
                                                            string jsonSubProductsTransfer,
                                                            string transferReference,
                                                            string transferDraftId)
        {
            try
            {
                StringContent content = new StringContent(JsonConvert.SerializeObject(new
                {
                    t = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password),
                    subsidiaryNameSource,
                    warehouseNameSource,
                    subsidiaryNameTarget,
                    warehouseNameTarget,
                    transferType,
                    transferDate,
                    jsonSubProductsTransfer,
                    transferReference,
                    transferDraftId
                }), Encoding.UTF8, "application/json");

                var response = await Context.Client.PostAsync("ProductionOrderApp/ExportTransferSuggested", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Near twin of TransferInventory. It puts transferDraftId first, adds allowEditTypeAndDate
        /// and has no jsonBodies, giving seventeen keys with the token. Because keys come from
        /// parameter names, the shared fields use the same JSON names as TransferInventory, so one
        /// caller-side model can feed both.
        /// </summary>
        public async Task<string> SaveTransferInventory(string transferDraftId,
                                                        string subsidiaryIdSource,
                                                        string warehouseIdSource,
                                                        string subsidiaryIdDestination,
                                                        string warehouseIdDestination,
                                                        string transferDate,
                                                        string transferTypeId,
                                                        string profitMargin,
                                                        string reason,
                                                        string paymentCondition,
                                                        string formOfPayment,
                                                        string paymentMethod,
                                                        string receiverCfdiUse,
                                                        string subAccount,
                                                        string issueAnInvoices,
                                                        string jsonXmlInfoProducts,
                                                        string allowEditTypeAndDate)
        {
            try
            {
                StringContent content = new StringContent(JsonConvert.SerializeObject(new
                {
                    t = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password),
                    transferDraftId,
                    subsidiaryIdSource,
                    warehouseIdSource,
                    subsidiaryIdDestination,
                    warehouseIdDestination,
                    transferDate,
                    transferTypeId,
                    profitMargin,
                    reason,
                    paymentCondition,
                    formOfPayment,
                    paymentMethod,
                    receiverCfdiUse,
                    subAccount,
                    issueAnInvoices,
                    jsonXmlInfoProducts,
                    allowEditTypeAndDate
                }), Encoding.UTF8, "application/json");

                var response = await Context.Client.PostAsync("ProductionOrderApp/SaveTransferInventory", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the same eight form fields in the same order as GetTransferIssued and differs only
        /// in the endpoint path. Argument lists built for one work unchanged for the other.
        /// </summary>
        public async Task<string> GetTransfersIssuedWithPending(string page,
                                                                string pageSize,
                                                                string subsidiaryId,
                                                                string transferReference,
                                                                string status,
                                                                string startDate,
                                                                string endDate)
        {
            try
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password)),
                        new KeyValuePair<string, string>("page",page),
                        new KeyValuePair<string, string>("pageSize",pageSize),
                        new KeyValuePair<string, string>("subsidiaryId",subsidiaryId),
                        new KeyValuePair<string, string>("transferReference",transferReference),
                        new KeyValuePair<string, string>("status",status),
                        new KeyValuePair<string, string>("startDate",startDate),
                        new KeyValuePair<string, string>("endDate",endDate)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetTransfersIssuedWithPending", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Lists drafts for a subsidiary within a date range. strTransferTypeIds is one string
        /// holding whatever type ids the caller combined, and it is sent without splitting or
        /// checks.
        /// </summary>
        public async Task<string> GetTransferDraft(string subsidiaryId, string startDate, string endDate, string strTransferTypeIds)
        {
            try
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password)),
                        new KeyValuePair<string, string>("subsidiaryId",subsidiaryId),
                        new KeyValuePair<string, string>("startDate",startDate),
                        new KeyValuePair<string, string>("endDate",endDate),
                        new KeyValuePair<string, string>("strTransferTypeIds",strTransferTypeIds)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetTransferDraft", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The form key here is "TransferDraftId" with a capital T, while CancelTransferDraft sends
        /// "transferDraftId". Each literal is exactly what the server receives, so each must be
        /// kept as it is when editing.
        /// </summary>
        public async Task<string> GetTransferDraftById(string transferDraftId)
        {
            try
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password)),
                        new KeyValuePair<string, string>("TransferDraftId",transferDraftId)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/GetTransferDraftById", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Cancels a draft by its id alone, with no subsidiary field, unlike CancelTransfer, which
        /// also sends subsidiaryId.
        /// </summary>
        public async Task<string> CancelTransferDraft(string transferDraftId)
        {
            try
            {
                FormUrlEncodedContent content = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                        new KeyValuePair<string, string>("t", Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password)),
                        new KeyValuePair<string, string>("transferDraftId", transferDraftId)
                    });

                var response = await Context.Client.PostAsync("ProductionOrderApp/CancelTransferDraft", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the same three form fields as ExportTransferPDF and differs only in the path. The
        /// reply, like every other reply here, comes back as a decoded string.
        /// </summary>
        public async Task<string> ExportTransferXLS(string subsidiaryId, string transferId)
        {
            try
            {
                string encryptedLogin = Security.AES.GetEncryptedLoginText(Context.User.UserName, Context.User.Password);

                FormUrlEncodedContent content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("t", encryptedLogin),
                        new KeyValuePair<string, string>("subsidiaryId", subsidiaryId),
                        new KeyValuePair<string, string>("transferId",transferId)
                    }.ToArray());

                var response = await Context.Client.PostAsync("ProductionOrderApp/ExportTransferXLS", content);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
