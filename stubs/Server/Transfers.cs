// Stand-in of the company server: transfers between branches and their returns. Sending takes the
// stock out of the source warehouse; the receiver accepts it into the target warehouse, and what it
// does not accept opens a return at the source, which puts it back in stock or writes it off.
// Drafts keep a transfer being built until it is sent or cancelled.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class Transfers
    {
        public const short InProcess = 1, Rejected = 2, Successful = 3, Cancelled = 4, AcceptedWithReturns = 5;
        private const byte PieceTransfer = 4, Closed = 0;

        public static void Register(Dictionary<string, Handler> handlers)
        {
            handlers["ProductionOrderApp/GetTargetSubsidiariesBySourceSubsidiary"] = GetTargetSubsidiariesBySourceSubsidiary;
            handlers["ProductionOrderApp/GetTransferTypes"] = r => Reply.Ok(new { transferTypes = r.Store.TransferTypes.Where(t => t.Id != PieceTransfer) });
            handlers["ProductionOrderApp/IssueElectronicInvoice"] = r =>
                Reply.Ok(new { issueElectronicInvoice = r.Store.Subsidiary(r.Long("subsidiaryId")).IssueElectronicInvoice, legalNumberSubsidiary = r.Store.Subsidiary(r.Long("subsidiaryId")).LegalNumber });
            handlers["ProductionOrderApp/GetPaymentMethods"] = r => Reply.Ok(new { paymentMethods = r.Store.PaymentMethods });
            handlers["ProductionOrderApp/GetCfdiReasons"] = r => Reply.Ok(new { defaultCfdiReason = r.Store.CfdiReasons.First()["code"], cfdiReasons = r.Store.CfdiReasons });
            handlers["ProductionOrderApp/GetAccountListBySubsidiary"] = r => Reply.Ok(new { accounts = r.Store.Accounts.Where(a => a.ParentId == r.Long("subsidiaryId")) });
            handlers["ProductionOrderApp/GetSubAccountByAccountId"] = r => Reply.Ok(new { subaccounts = r.Store.SubAccounts.Where(a => a.ParentId == r.Long("accountId")) });
            handlers["ProductionOrderApp/GetInfoProductsXMLBySubsidiaryId"] = r => Reply.Ok(new { infoProducts = r.Store.Products.Select(p => Line(r.Store, p, null)) });
            handlers["ProductionOrderApp/GetInfoPresentationProductsXMLBySubsidiaryId"] = r =>
                Reply.Ok(new { infoPresentationProducts = r.Store.Products.SelectMany(p => p.Presentations.Where(x => !string.IsNullOrEmpty(x.Barcode)).Select(x => Line(r.Store, p, x))) });
            handlers["ProductionOrderApp/GetProductByBarCode"] = GetProductByBarCode;
            handlers["ProductionOrderApp/GetProductPresentationToTransfer"] = GetProductPresentationToTransfer;
            handlers["ProductionOrderApp/ValidateStockByProducts"] = r => Reply.Ok(new { subProductTransfer = CheckStock(r.Store, r.Json("jsonXmlInfoProducts"), r.Long("warehouseId"), 0) });
            handlers["ProductionOrderApp/GetTransfersSuggested"] = GetTransfersSuggested;
            handlers["ProductionOrderApp/SaveTransferInventory"] = SaveTransferInventory;
            handlers["ProductionOrderApp/GetTransferDraft"] = GetTransferDraft;
            handlers["ProductionOrderApp/GetTransferDraftById"] = GetTransferDraftById;
            handlers["ProductionOrderApp/CancelTransferDraft"] = CancelTransferDraft;
            handlers["ProductionOrderApp/TransferInventory"] = TransferInventory;
            handlers["ProductionOrderApp/ExportTransferSuggested"] = ExportTransferSuggested;
            handlers["ProductionOrderApp/GetInventoryAndCost"] = GetInventoryAndCost;
            handlers["ProductionOrderApp/GetTransfersIssuedWithPending"] = r => Issued(r, true);
            handlers["ProductionOrderApp/GetTransferIssued"] = r => Issued(r, false);
            handlers["ProductionOrderApp/GetTransferById"] = GetTransferById;
            handlers["ProductionOrderApp/CancelTransfer"] = CancelTransfer;
            handlers["ProductionOrderApp/ExportTransferPDF"] = ExportTransferPDF;
            handlers["ProductionOrderApp/ExportTransferXLS"] = ExportTransferXLS;
            handlers["ProductionOrderApp/GetTransfersReceived"] = GetTransfersReceived;
            handlers["ProductionOrderApp/AcceptTransfer"] = AcceptTransfer;
            handlers["ProductionOrderApp/RejectTransfer"] = RejectTransfer;
            handlers["ProductionOrderApp/GetDevolutions"] = r =>
                Reply.Paged("receivedDevolutions", r.Store.Devolutions.Where(d => d.Status == InProcess && TransferOf(r.Store, d).SourceSubsidiaryId == r.Long("subsidiaryId")).Select(d => Devolution(r.Store, d)).ToList(), r);
            handlers["ProductionOrderApp/GetDevolutionById"] = GetDevolutionById;
            handlers["ProductionOrderApp/AddInventoryForDevolution"] = r => CloseDevolution(r, true);
            handlers["ProductionOrderApp/ReturnByReason"] = r => CloseDevolution(r, false);
            handlers["ProductionOrderApp/IgnoreDevolution"] = IgnoreDevolution;
        }

        #region Catálogos
        /// <summary>With isIncludeAllSubsidiaries every other branch; without it, the branches that sent transfers here.</summary>
        private static object GetTargetSubsidiariesBySourceSubsidiary(Request r)
        {
            long branch = r.Long("subsidiaryId");
            var others = r.Store.Subsidiaries.Where(s => s.Id != branch
                && (r.Bool("isIncludeAllSubsidiaries") || r.Store.Transfers.Any(t => t.SourceSubsidiaryId == s.Id && t.TargetSubsidiaryId == branch)));
            return Reply.Ok(new { subsidiaries = others.Select(s => new Item { Id = s.Id, Name = s.Name }) });
        }

        /// <summary>A transfer line of a product, in its base unit or in one of its presentations.</summary>
        private static JObject Line(Store s, Product p, Presentation presentation)
        {
            var items = new[] { new Item { Id = 0, Name = p.UnitOfMeasure } }.Concat(p.Presentations.Select(x => new Item { Id = x.Id, Name = x.Name })).ToList();
            return JObject.FromObject(new
            {
                SubProductId = p.Id, p.Name, Quantity = 0, QuantityRequired = 0, p.InternalCode, p.UnitOfMeasureId, p.UnitOfMeasure,
                BarCodePresentation = presentation?.Barcode, ItemSelected = items.First(i => i.Id == (presentation?.Id ?? 0)), Items = items, Batches = new object[0],
                ContentUnits = presentation?.Content ?? 1, PresentationName = presentation?.Name ?? p.UnitOfMeasure, PresentationId = presentation?.Id ?? 0,
                CedisCost = s.CostOf(p.Id), DepartmentName = s.Departments.FirstOrDefault(d => d.Id == p.DepartmentId)?.Name,
                PresentationProducts = p.Presentations.Select(x => new { x.Id, PresentationId = x.Id, ProductId = p.Id, x.Content, Barcode = x.Barcode ?? "", Default = false, PresentationName = x.Name })
            });
        }

        private static object GetProductByBarCode(Request r)
        {
            Product product = r.Store.Products.FirstOrDefault(p => p.Presentations.Any(x => x.Barcode == r["BarCode"].Trim()));
            return Reply.Ok(new { ProductId = product?.Id.ToString() ?? "" });
        }

        private static object GetProductPresentationToTransfer(Request r)
        {
            Store s = r.Store;
            Product byCode = s.Products.FirstOrDefault(p => r["internalCode"] != "" && string.Equals(p.InternalCode, r["internalCode"].Trim(), StringComparison.OrdinalIgnoreCase));
            Product byBarcode = s.Products.FirstOrDefault(p => r["barCode"] != "" && p.Presentations.Any(x => x.Barcode == r["barCode"].Trim()));
            if (byCode == null && byBarcode == null)
                return Reply.Fail("Producto no encontrado.");
            return Reply.Ok(new { subProductTransfer = byCode != null ? Line(s, byCode, null) : Line(s, byBarcode, byBarcode.Presentations.First(x => x.Barcode == r["barCode"].Trim())) });
        }

        private static object GetInventoryAndCost(Request r)
        {
            long product = r.Long("productId");
            decimal quantity = r.Decimal("quantity") * r.Store.ContentOf(product, r.Long("presentationId"));
            decimal stock = r.Store.StockOf(r.Long("warehouseId"), product, r["batch"]);
            decimal cost = r.Store.CostOf(product, r.Long("warehouseId"));
            return Reply.Ok(new { Stock = stock, UnitCost = cost, TotalCost = quantity * cost, IsEnoughInventory = stock >= quantity });
        }
        #endregion

        #region Armado y envío
        /// <summary>
        /// The lines as sent, each marked as checked, with the stock left for each batch in base units
        /// and its cost.
        /// </summary>
        private static JArray CheckStock(Store s, JToken lines, long warehouseId, decimal profitMargin)
        {
            var checkedLines = (JArray)lines.DeepClone();
            var taken = new Dictionary<(long, string), decimal>();
            foreach (JObject line in checkedLines.Children<JObject>())
            {
                long productId = (long)line["SubProductId"];
                decimal cost = s.CostOf(productId, warehouseId), total = 0;
                foreach (JObject batch in line["Batches"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                {
                    decimal units = (decimal)batch["QuantityProduced"] * ((decimal?)batch["Units"] ?? 1);
                    string batchName = ((string)batch["Batch"] ?? "").Trim();
                    decimal stock = s.StockOf(warehouseId, productId, batchName);
                    // Earlier lines of the same product and batch take their part first, as the send adds them up:
                    // the stock left for this one is what the client checks its units against.
                    var key = (productId, batchName.ToLowerInvariant());
                    decimal before = taken.GetValueOrDefault(key), left = Math.Max(0, stock - before);
                    taken[key] = before + units;
                    batch["StockCurrent"] = left;
                    batch["IsTransferHasBeenSent"] = true;
                    batch["StatusStock"] = left < units ? "Falta inventario" : "";
                    batch["TotalCost"] = units * cost;
                    total += units * cost;
                }
                line["IsTransferHasBeenSent"] = true;
                line["TotalCost"] = line["TotalCostInformative"] = total;
                line["TotalCostWithProfitMargin"] = line["TotalCostWithProfitMarginInformative"] = WithMargin(total, profitMargin);
            }
            return checkedLines;
        }

        private static decimal WithMargin(decimal cost, decimal profitMargin) => profitMargin <= 0 || profitMargin >= 100 ? cost : Math.Round(cost / (1 - profitMargin / 100), 2);

        /// <summary>Type 1 suggests the sub-products planned for that date, any other type every product; each up to what the target lacks.</summary>
        private static object GetTransfersSuggested(Request r)
        {
            Store s = r.Store;
            DateTime date = r.Date("transferDate");
            long warehouse = r.Long("warehouseIdDestination");
            var planned = s.ProductionOrders.Where(o => o.ProductionDate.Date == date.Date && o.ProductionOrderStatusId != ProductionOrders.Cancelled).SelectMany(o => o.SubProducts).Select(p => p.SubProductId).ToList();
            var lines = s.Products.Where(p => p.Maximum > 0 && (r.Long("transferTypeId") != 1 || planned.Contains(p.Id)))
                .Select(p => new { Product = p, Need = p.Maximum - s.StockOf(warehouse, p.Id) }).Where(x => x.Need > 0)
                .Select(x => { JObject line = Line(s, x.Product, null); line["QuantityRequired"] = x.Need; return line; });
            return Reply.Ok(new { transfersSuggested = lines });
        }

        private static object SaveTransferInventory(Request r)
        {
            Store s = r.Store;
            Draft draft = r.Long("transferDraftId") == 0 ? null : s.Drafts.FirstOrDefault(d => d.Id == r.Long("transferDraftId") && d.Status != Closed);
            if (r.Long("transferDraftId") != 0 && draft == null)
                return Reply.Fail("El borrador ya no está pendiente.");
            if (draft == null)
                s.Drafts.Add(draft = new Draft { Id = s.NextId(s.Drafts, d => d.Id), CreatedDate = r.Now, SubsidiaryIdSource = r.Long("subsidiaryIdSource") });
            if (draft.TransferTypeId == 0 || r.Bool("allowEditTypeAndDate"))
            {
                draft.TransferTypeId = (byte)r.Long("transferTypeId");
                draft.TransferDate = r.Date("transferDate");
            }
            draft.Status = draft.TransferTypeId == PieceTransfer ? Store.ParSinEnviar : Store.Borrador;
            draft.WarehouseIdSource = r.Long("warehouseIdSource");
            draft.SubsidiaryIdDestination = r.Long("subsidiaryIdDestination");
            draft.WarehouseIdDestination = r.Long("warehouseIdDestination");
            draft.ProfitMargin = r.Decimal("profitMargin");
            draft.Reason = r["reason"];
            draft.IssueAnInvoices = r.Bool("issueAnInvoices");
            draft.SubProductsTransfer = r["jsonXmlInfoProducts"];
            return Reply.Ok(new { Id = draft.Id }, string.Format("Se guardó el borrador {0}.", draft.Id));
        }

        private static string DraftStatus(Draft d) => d.Status == Store.ParSinEnviar ? "Pendiente de enviar" : "Borrador";

        /// <summary>The branch's open drafts whose status is among the codes sent.</summary>
        private static object GetTransferDraft(Request r)
        {
            var codes = r["strTransferTypeIds"].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(c => (long)Parse.Decimal(c)).ToList();
            var drafts = r.Store.Drafts.Where(d => d.Status != Closed && d.SubsidiaryIdSource == r.Long("subsidiaryId") && codes.Contains(d.Status));
            return Reply.Ok(new
            {
                transferDraft = drafts.Select(d => new Item { Id = d.Id, Name = string.Format("{0} - {1} - {2}", d.Id, r.Store.Subsidiary(d.SubsidiaryIdDestination)?.Name, d.TransferDate.ToString("yyyy-MM-dd")) })
            });
        }

        private static object GetTransferDraftById(Request r)
        {
            Draft d = r.Store.Drafts.FirstOrDefault(x => x.Id == r.Long("TransferDraftId"));
            if (d == null)
                return Reply.Fail("El borrador no existe.");
            return Reply.Ok(new
            {
                transferDate = d.TransferDate.ToString("yyyy-MM-dd"), profitMargin = d.ProfitMargin, description = d.Reason, sourceWarehouseId = d.WarehouseIdSource,
                targetSubsidiaryId = d.SubsidiaryIdDestination, targetWarehouseId = d.WarehouseIdDestination, transferTypeId = d.TransferTypeId,
                subProductsTransfer = string.IsNullOrEmpty(d.SubProductsTransfer) ? new JArray() : JToken.Parse(d.SubProductsTransfer)
            });
        }

        private static object CancelTransferDraft(Request r)
        {
            Draft d = r.Store.Drafts.FirstOrDefault(x => x.Id == r.Long("transferDraftId") && x.Status != Closed);
            if (d == null)
                return Reply.Fail("El borrador ya no está pendiente.");
            d.Status = Closed;
            return Reply.Ok(message: string.Format("Se canceló el borrador {0}.", d.Id));
        }

        /// <summary>Sends a transfer: the stock leaves the source warehouse, or a shortage answers MessageType 2 with the lines flagged.</summary>
        private static object TransferInventory(Request r)
        {
            Store s = r.Store;
            long source = r.Long("warehouseIdSource"), target = r.Long("warehouseIdDestination");
            if (s.Warehouse(source)?.SubsidiaryId != r.Long("subsidiaryIdSource") || s.Warehouse(target)?.SubsidiaryId != r.Long("subsidiaryIdDestination"))
                return Reply.Fail("Los almacenes no pertenecen a las sucursales de la transferencia.", 3);
            decimal margin = r.Decimal("profitMargin");
            var bodies = r.Json("jsonBodies").Children<JObject>()
                .GroupBy(b => ((long)b["SelectedProductId"], (long)b["SelectedPresentationId"], ((string)b["Batch"] ?? "").Trim().ToLowerInvariant()))
                .Select(g => new Line { ProductId = g.Key.Item1, PresentationId = g.Key.Item2, Batch = ((string)g.First()["Batch"] ?? "").Trim(), Quantity = g.Sum(b => (decimal)b["Quantity"]), Content = s.ContentOf(g.Key.Item1, g.Key.Item2) })
                .Where(l => l.Quantity > 0).ToList();
            if (bodies.Count == 0)
                return Reply.Fail("La transferencia no tiene productos.", 3);
            if (bodies.GroupBy(l => (l.ProductId, l.Batch.ToLower())).Any(g => s.StockOf(source, g.Key.ProductId, g.First().Batch) < g.Sum(l => l.Quantity * l.Content)))
                return Reply.Fail("No existe suficiente inventario en algún(os) producto(s).", 2,
                    new { subProductTransfer = CheckStock(s, r.Json("jsonXmlInfoProducts"), source, margin) });
            var transfer = new Transfer
            {
                Id = s.NextId(s.Transfers, t => t.Id), SourceSubsidiaryId = r.Long("subsidiaryIdSource"), SourceWarehouseId = source, TargetSubsidiaryId = r.Long("subsidiaryIdDestination"),
                TargetWarehouseId = target, TransferDate = r.Date("transferDate"), Description = r["reason"].Trim(), Status = InProcess, TransferTypeId = (byte)r.Long("transferTypeId"),
                ProfitMargin = margin, IssueAnInvoice = r.Bool("issueAnInvoices"), IssuerUserId = r.User.Id, IssuerUserName = r.User.Name,
                InvoiceData = r.Bool("issueAnInvoices") ? string.Join("|", r["paymentCondition"], r["formOfPayment"], r["paymentMethod"], r["receiverCfdiUse"], r["subAccount"]) : null
            };
            long lineId = s.NextId(s.Transfers.SelectMany(t => t.Lines), l => l.Id);
            foreach (Line line in bodies)
            {
                line.Id = lineId++;
                line.UnitCost = s.StockRowCost(source, line.ProductId, line.Batch);
                line.TotalCost = line.Quantity * line.Content * line.UnitCost;
                line.TotalCostWithProfitMargin = WithMargin(line.TotalCost, margin);
                s.Move(r.Now, source, line.ProductId, line.Batch, -line.Quantity * line.Content, line.UnitCost, "Transferencia enviada " + transfer.Id);
                transfer.Lines.Add(line);
            }
            s.Transfers.Add(transfer);
            Draft draft = s.Drafts.FirstOrDefault(d => d.Id == r.Long("transferDraftId"));
            if (draft != null)
                draft.Status = Closed;
            return Reply.Ok(new { Id = transfer.Id }, string.Format("Se realizó la transferencia {0}.", Reference(transfer)));
        }

        private static object ExportTransferSuggested(Request r)
        {
            var rows = new List<IEnumerable<object>>
            {
                new object[] { "Origen", r["subsidiaryNameSource"], r["warehouseNameSource"] }, new object[] { "Destino", r["subsidiaryNameTarget"], r["warehouseNameTarget"] },
                new object[] { "Tipo", r["transferType"] }, new object[] { "Fecha", r["transferDate"] }, new object[] { "Referencia", r["transferReference"] }, new object[0],
                new object[] { "Código", "Producto", "Unidad", "Cantidad sugerida", "Cantidad" }
            };
            rows.AddRange(r.Json("jsonSubProductsTransfer").Children<JObject>().Select(l => new object[] { l["InternalCode"], l["Name"], l["UnitOfMeasure"], l["QuantityRequired"], l["Quantity"] }));
            return Reply.Sheet(new[] { "Transferencia sugerida" }, rows);
        }
        #endregion

        #region Consulta
        public static string Reference(Transfer t) => string.Format("{0}-{1}-{2}", t.SourceWarehouseId, t.TargetWarehouseId, t.Id);

        private static string StatusName(short status) => status switch { 1 => "En proceso", 2 => "Rechazada", 3 => "Exitosa", 4 => "Cancelada", 5 => "Aceptada con devoluciones", _ => "" };

        private static JObject Header(Store s, long id, long sourceWarehouse, long targetWarehouse, DateTime date)
        {
            Warehouse source = s.Warehouse(sourceWarehouse), target = s.Warehouse(targetWarehouse);
            return JObject.FromObject(new
            {
                Id = id, SourceSubsidiaryId = source?.SubsidiaryId ?? 0, SourceSubsidiaryName = s.Subsidiary(source?.SubsidiaryId ?? 0)?.Name, SourceWarehouseId = sourceWarehouse,
                SourceWarehouseName = source?.Name, TargetSubsidiaryId = target?.SubsidiaryId ?? 0, TargetSubsidiaryName = s.Subsidiary(target?.SubsidiaryId ?? 0)?.Name,
                TargetWarehouseId = targetWarehouse, TargetWarehouseName = target?.Name, TransferDate = date
            });
        }

        private static JObject TransferJson(Store s, Transfer t)
        {
            JObject json = Header(s, t.Id, t.SourceWarehouseId, t.TargetWarehouseId, t.TransferDate);
            json.Merge(JObject.FromObject(new
            {
                TransferDraftStatusDescription = "", t.Description, t.Status, Issuer_UserId = t.IssuerUserId, Issuer_UserName = t.IssuerUserName, Receiver_UserName = t.ReceiverUserName,
                TransferDetails = t.Lines.Select(l => Detail(s, l)), TotalCostTransfer = t.Lines.Sum(l => l.TotalCost),
                TotalCostTransferWithProfitMargin = t.Lines.Sum(l => l.TotalCostWithProfitMargin), TotalDiscounted = 0, t.TransferTypeId, IsTransferExisting = true, PurchaseOrderReference = ""
            }));
            return json;
        }

        private static object Detail(Store s, Line l)
        {
            Product p = s.Product(l.ProductId);
            return new
            {
                l.Id, l.Quantity, l.ProductId, ProductName = p.Name, l.PresentationId, PresentationName = s.PresentationName(p.Id, l.PresentationId), l.TotalCost,
                l.TotalCostWithProfitMargin, TotalDiscount = 0, ProductTypeId = (short)p.ProductTypeId, p.UnitOfMeasureId, p.InternalCode, l.Batch,
                BarCodePresentation = p.Presentations.FirstOrDefault(x => x.Id == l.PresentationId)?.Barcode
            };
        }

        private static bool InDates(Request r, DateTime date) => date.Date >= r.Date("startDate").Date && date.Date <= r.Date("endDate").Date;

        /// <summary>The branch's transfers by reference, status and date; with drafts, its open drafts too (status -1 lists only them).</summary>
        private static object Issued(Request r, bool withDrafts)
        {
            Store s = r.Store;
            long branch = r.Long("subsidiaryId"), status = r.Long("status");
            string reference = r["transferReference"].Trim();
            var rows = s.Transfers.Where(t => t.SourceSubsidiaryId == branch && (status == 0 || t.Status == status) && InDates(r, t.TransferDate) && Reference(t).Contains(reference))
                .OrderByDescending(t => t.Id).Select(t => TransferJson(s, t)).ToList();
            if (withDrafts && (status == 0 || status == -1))
                rows.InsertRange(0, s.Drafts.Where(d => d.Status != Closed && d.SubsidiaryIdSource == branch && string.Format("{0}-{1}-{2}", d.WarehouseIdSource, d.WarehouseIdDestination, d.Id).Contains(reference)).OrderByDescending(d => d.Id).Select(d =>
                {
                    JObject json = Header(s, d.Id, d.WarehouseIdSource, d.WarehouseIdDestination, d.TransferDate);
                    json["Status"] = 0;
                    json["IsTransferExisting"] = false;
                    json["TransferTypeId"] = d.TransferTypeId;
                    json["TransferDraftStatusDescription"] = DraftStatus(d);
                    json["Description"] = d.Reason;
                    return json;
                }));
            return Reply.Paged("transfers", rows, r);
        }

        private static Transfer Find(Request r)
        {
            long branch = r.Long("subsidiaryId");
            return r.Store.Transfers.FirstOrDefault(t => t.Id == r.Long("transferId") && (t.SourceSubsidiaryId == branch || t.TargetSubsidiaryId == branch));
        }

        private static object GetTransferById(Request r)
        {
            Transfer t = Find(r);
            if (t == null)
                return Reply.Fail("La transferencia no existe en la sucursal.");
            return Reply.Ok(new { Transfer = TransferJson(r.Store, t), TransferDate = t.TransferDate.ToString("yyyy-MM-dd") });
        }

        /// <summary>Cancels a transfer still in process; its stock goes back to the source warehouse.</summary>
        private static object CancelTransfer(Request r)
        {
            Transfer t = Find(r);
            if (t == null || t.SourceSubsidiaryId != r.Long("subsidiaryId"))
                return Reply.Fail("La transferencia no existe en la sucursal.");
            if (t.Status != InProcess)
                return Reply.Fail(string.Format("La transferencia {0} ya no está en proceso.", Reference(t)));
            foreach (Line l in t.Lines)
                r.Store.Move(r.Now, t.SourceWarehouseId, l.ProductId, l.Batch, l.Quantity * l.Content, l.UnitCost, "Transferencia cancelada " + t.Id);
            t.Status = Cancelled;
            return Reply.Ok(message: string.Format("Se canceló la transferencia {0}.", Reference(t)));
        }

        private static object ExportTransferPDF(Request r)
        {
            Store s = r.Store;
            Transfer t = Find(r);
            if (t == null)
                return Reply.Fail("La transferencia no existe en la sucursal.");
            JObject h = TransferJson(s, t);
            byte[] pdf = Pdf.Table("Transferencia " + Reference(t),
                new[] { "Fecha: " + t.TransferDate.ToString("yyyy-MM-dd") + "    Estatus: " + StatusName(t.Status), "Origen: " + h["SourceSubsidiaryName"] + " / " + h["SourceWarehouseName"],
                    "Destino: " + h["TargetSubsidiaryName"] + " / " + h["TargetWarehouseName"], "Envió: " + t.IssuerUserName + "    Recibió: " + t.ReceiverUserName, "Motivo: " + t.Description,
                    "Costo total: " + t.Lines.Sum(l => l.TotalCostWithProfitMargin).ToString("0.00") },
                new[] { "Código", "Producto", "Presentación", "Lote", "Cantidad", "Aceptada" }, new double[] { 60, 170, 110, 60, 66, 66 },
                t.Lines.Select(l => new[] { s.Product(l.ProductId).InternalCode, s.Product(l.ProductId).Name, s.PresentationName(l.ProductId, l.PresentationId), l.Batch, l.Quantity.ToString("0.##"), l.AcceptedQuantity.ToString("0.##") }));
            return Reply.File(pdf);
        }

        private static object ExportTransferXLS(Request r)
        {
            Store s = r.Store;
            Transfer t = Find(r);
            if (t == null)
                return Reply.Fail("La transferencia no existe en la sucursal.");
            return Reply.Sheet(new[] { "Referencia", "Código", "Producto", "Presentación", "Lote", "Cantidad", "Aceptada", "Costo" },
                t.Lines.Select(l => new object[] { Reference(t), s.Product(l.ProductId).InternalCode, s.Product(l.ProductId).Name, s.PresentationName(l.ProductId, l.PresentationId), l.Batch, l.Quantity, l.AcceptedQuantity, l.TotalCostWithProfitMargin }));
        }
        #endregion

        #region Recepción
        /// <summary>Transfers to this branch by reference, status (-1: waiting to be received), origin and date.</summary>
        private static object GetTransfersReceived(Request r)
        {
            Store s = r.Store;
            long status = r.Long("statusId"), origin = r.Long("originSubsidiaryId"), originWarehouse = r.Long("originWarehouseId");
            var rows = s.Transfers.Where(t => t.TargetSubsidiaryId == r.Long("subsidiaryId") && (status == 0 || t.Status == (status == -1 ? InProcess : status))
                    && (origin == 0 || t.SourceSubsidiaryId == origin) && (originWarehouse == 0 || t.SourceWarehouseId == originWarehouse)
                    && InDates(r, t.TransferDate) && Reference(t).Contains(r["transferName"].Trim()))
                .OrderByDescending(t => t.Id).Select(t => TransferJson(s, t)).ToList();
            return Reply.Paged("receivedTransfers", rows, r);
        }

        private static Transfer ToReceive(Request r, out object refusal)
        {
            Transfer t = Find(r);
            refusal = t == null || t.TargetSubsidiaryId != r.Long("subsidiaryId") ? Reply.Fail("La transferencia no existe en la sucursal.")
                : t.Status != InProcess ? Reply.Fail(string.Format("La transferencia {0} ya no está en proceso.", Reference(t))) : null;
            return t;
        }

        /// <summary>
        /// The accepted quantities enter the target warehouse. All accepted makes the transfer
        /// successful; less makes it accepted with returns and opens a return of the rest at the source.
        /// </summary>
        private static object AcceptTransfer(Request r)
        {
            Store s = r.Store;
            Transfer t = ToReceive(r, out object refusal);
            if (refusal != null)
                return refusal;
            var accepted = r.Json("jsonBodies").Children<JObject>().ToList();
            foreach (Line l in t.Lines)
                l.AcceptedQuantity = Math.Min(l.Quantity, Math.Max(0, accepted.Where(a => (long)a["TransferDetailId"] == l.Id).Sum(a => (decimal)a["AcceptedQuantity"])));
            DateTime date = r.Date("realDate");
            foreach (Line l in t.Lines.Where(l => l.AcceptedQuantity > 0))
                s.Move(date, t.TargetWarehouseId, l.ProductId, l.Batch, l.AcceptedQuantity * l.Content, l.UnitCost, "Transferencia recibida " + t.Id);
            t.ReceiverUserName = r.User.Name;
            var missing = t.Lines.Where(l => l.AcceptedQuantity < l.Quantity).ToList();
            t.Status = missing.Count == 0 ? Successful : AcceptedWithReturns;
            if (missing.Count == 0)
                return Reply.Ok(message: string.Format("Se recibió la transferencia {0}.", Reference(t)));
            long lineId = s.NextId(s.Devolutions.SelectMany(d => d.Lines), l => l.Id);
            var devolution = new Devolution
            {
                Id = s.NextId(s.Devolutions, d => d.Id), TransferId = t.Id, DevolutionDate = date, Description = r["devolutionDescription"], Status = InProcess,
                Lines = missing.Select(l => new Line
                {
                    Id = lineId++, ProductId = l.ProductId, PresentationId = l.PresentationId, Batch = l.Batch, Quantity = l.Quantity - l.AcceptedQuantity, Content = l.Content,
                    UnitCost = l.UnitCost, TotalCost = (l.Quantity - l.AcceptedQuantity) * l.Content * l.UnitCost
                }).ToList()
            };
            s.Devolutions.Add(devolution);
            return Reply.Ok(message: string.Format("Se recibió la transferencia {0} con la devolución {1}.", Reference(t), devolution.Id));
        }

        /// <summary>Rejects the whole transfer: its stock goes back to the source warehouse.</summary>
        private static object RejectTransfer(Request r)
        {
            Transfer t = ToReceive(r, out object refusal);
            if (refusal != null)
                return refusal;
            foreach (Line l in t.Lines)
                r.Store.Move(r.Date("realDate"), t.SourceWarehouseId, l.ProductId, l.Batch, l.Quantity * l.Content, l.UnitCost, "Transferencia rechazada " + t.Id);
            t.Status = Rejected;
            t.ReceiverUserName = r.User.Name;
            return Reply.Ok(message: string.Format("Se rechazó la transferencia {0}.", Reference(t)));
        }
        #endregion

        #region Devoluciones
        private static Transfer TransferOf(Store s, Devolution d) => s.Transfers.First(t => t.Id == d.TransferId);

        private static JObject Devolution(Store s, Devolution d)
        {
            Transfer t = TransferOf(s, d);
            JObject json = Header(s, d.Id, t.SourceWarehouseId, t.TargetWarehouseId, d.DevolutionDate);
            json.Remove("TransferDate");
            json.Merge(JObject.FromObject(new { d.TransferId, d.DevolutionDate, d.Description, d.Status, DevolutionDetails = d.Lines.Select(l => Detail(s, l)) }));
            return json;
        }

        /// <summary>A return of the branch that sent the transfer.</summary>
        private static Devolution FindDevolution(Request r) => r.Store.Devolutions.FirstOrDefault(x => x.Id == r.Long("devolutionId") && TransferOf(r.Store, x).SourceSubsidiaryId == r.Long("subsidiaryId"));

        private static Devolution OpenDevolution(Request r, out object refusal)
        {
            Devolution d = FindDevolution(r);
            refusal = d == null ? Reply.Fail("La devolución no existe en la sucursal.") : d.Status != InProcess ? Reply.Fail(string.Format("La devolución {0} ya fue atendida.", d.Id)) : null;
            return d;
        }

        private static object GetDevolutionById(Request r)
        {
            Devolution d = FindDevolution(r);
            if (d == null)
                return Reply.Fail("La devolución no existe en la sucursal.");
            return Reply.Ok(new { Devolution = Devolution(r.Store, d), DevolutionDate = d.DevolutionDate.ToString("yyyy-MM-dd") });
        }

        /// <summary>Closes a return: back into the source warehouse, or written off under the reason.</summary>
        private static object CloseDevolution(Request r, bool toStock)
        {
            Store s = r.Store;
            Devolution d = OpenDevolution(r, out object refusal);
            if (refusal != null)
                return refusal;
            if (!toStock && !s.Reasons.Any(x => x.Id == r.Long("reasonId")))
                return Reply.Fail("El motivo no existe.");
            Transfer t = TransferOf(s, d);
            foreach (JObject returned in r.Json("jsonBodies").Children<JObject>())
            {
                Line line = d.Lines.FirstOrDefault(l => l.Id == (long)returned["Id"]);
                decimal quantity = Math.Min((decimal)returned["ReturnedQuantity"], line?.Quantity ?? 0);
                if (toStock && quantity > 0)
                    s.Move(r.Date("realDate"), t.SourceWarehouseId, line.ProductId, line.Batch, quantity * line.Content, line.UnitCost, "Devolución " + d.Id);
            }
            d.Status = toStock ? (short)2 : (short)3;
            d.ReasonId = toStock ? 0 : r.Long("reasonId");
            return Reply.Ok(message: toStock ? string.Format("Se regresó al inventario la devolución {0}.", d.Id)
                : string.Format("Se dio de baja la devolución {0} por {1}.", d.Id, s.Reasons.First(x => x.Id == d.ReasonId).Name.ToLower()));
        }

        private static object IgnoreDevolution(Request r)
        {
            Devolution d = OpenDevolution(r, out object refusal);
            if (refusal != null)
                return refusal;
            d.Status = 4;
            return Reply.Ok(message: string.Format("Se ignoró la devolución {0}.", d.Id));
        }
        #endregion
    }
}
