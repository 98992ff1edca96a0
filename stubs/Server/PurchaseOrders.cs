// Stand-in of the company server: purchase orders. A branch receives the orders whose target it
// is (it supplies them) and makes the orders it issues; accepting, receiving, rejecting and
// cancelling change their status and stock.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Server
{
    public static class PurchaseOrders
    {
        public const short InProcess = 1, Rejected = 2, Successful = 3, Cancelled = 4;

        public static void Register(Dictionary<string, Handler> handlers)
        {
            handlers["PurchaseOrderApp/GetPurchaseOrdersReceived"] = r => List(r, r.Store.PurchaseOrders.Where(o => o.TargetSubsidiaryId == r.Long("subsidiaryId")));
            handlers["PurchaseOrderApp/GetPurchaseOrderIssued"] = GetPurchaseOrderIssued;
            handlers["PurchaseOrderApp/GetPurchaseOrderById"] = GetPurchaseOrderById;
            handlers["PurchaseOrderApp/AcceptPurchaseOrder"] = AcceptPurchaseOrder;
            handlers["PurchaseOrderApp/PurchaseOrderConfirmation_Partial"] = r => ChangeStatus(r, r.Long("_purchaseOrderId"), Rejected, "La orden de compra {0} fue rechazada.");
            handlers["PurchaseOrderApp/AddProducFromPurchaseOrderSupplier"] = AddProducFromPurchaseOrderSupplier;
            handlers["PurchaseOrderApp/DeletePurchaseOrder_Partial"] = r => ChangeStatus(r, r.Long("purchaseOrderId"), Cancelled, "La orden de compra {0} fue cancelada.");
        }

        private static object GetPurchaseOrderIssued(Request r)
        {
            long status = r.Long("status");
            DateTime? start = Parse.Date(r["start"]), end = Parse.Date(r["end"]);
            var orders = r.Store.PurchaseOrders.Where(o => o.SubsidiaryId == r.Long("subsidiaryId")
                && (status == 0 || o.Status == status)
                && (start == null || o.Date.Date >= start.Value.Date)
                && (end == null || o.Date.Date <= end.Value.Date)
                && Reference(o).Contains(r["orderReference"].Trim()));
            return List(r, orders);
        }

        private static string Reference(PurchaseOrder o) => string.Format("{0}-{1}-{2}", o.SubsidiaryId, o.WarehouseId, o.Id);

        private static object List(Request r, IEnumerable<PurchaseOrder> orders)
        {
            Store s = r.Store;
            return new
            {
                order = orders.OrderBy(o => o.Date).Select(o => new
                {
                    o.Id, o.SubsidiaryId, SubsidiaryName = s.Subsidiary(o.SubsidiaryId)?.Name, o.WarehouseId, WarehouseName = s.Warehouse(o.WarehouseId)?.Name,
                    PurchaseOrderDate = o.Date, o.Status, o.IssuerUserId, IssuerUserName = s.Users.FirstOrDefault(u => u.Id == o.IssuerUserId)?.Name,
                    o.TargetSubsidiaryId, TargetSubsidiaryName = s.Subsidiary(o.TargetSubsidiaryId)?.Name ?? o.SupplierName, InternalCode = Reference(o),
                    o.SupplierLegalNumber, o.SupplierStreet, o.SupplierState, o.SupplierCity, o.SupplierSuburb
                })
            };
        }

        private static object GetPurchaseOrderById(Request r)
        {
            Store s = r.Store;
            long branch = r.Long("subsidiaryId");
            PurchaseOrder o = s.PurchaseOrders.FirstOrDefault(p => p.Id == r.Long("purchaseOrderId") && (p.SubsidiaryId == branch || p.TargetSubsidiaryId == branch));
            if (o == null)
                return Reply.Fail("La orden de compra no existe en la sucursal.");
            Subsidiary issuer = s.Subsidiary(o.SubsidiaryId);
            return new
            {
                PurchaseOrder = new
                {
                    o.Id, o.SubsidiaryId, SubsidiaryName = issuer.Name, o.WarehouseId, WarehouseName = s.Warehouse(o.WarehouseId)?.Name,
                    o.TargetSubsidiaryId, TargetSubsidiaryName = s.Subsidiary(o.TargetSubsidiaryId)?.Name ?? o.SupplierName,
                    o.SupplierId, o.SupplierName, o.SupplierLegalNumber, o.SupplierStreet, o.SupplierState, o.SupplierCity, o.SupplierSuburb,
                    o.DepartmentId, PurchaseOrderDate = o.Date, o.Status, o.IssuerUserId, IssuerUserName = s.Users.FirstOrDefault(u => u.Id == o.IssuerUserId)?.Name,
                    o.ReceiverUserName, DocumentId = 0, LegalNumber = issuer.LegalNumber, SubsidiaryLegalNumber = issuer.LegalNumber, SubsidiaryLegalName = issuer.BusinessName,
                    SubsidiaryBussinesName = issuer.BusinessName, SubsidiaryStreet = issuer.Street, SubsidiaryState = issuer.State, SubsidiaryCity = issuer.City,
                    SubsidiarySuburb = issuer.Suburb, TotalPurchase = o.Lines.Sum(l => l.Quantity * l.UnitCost), InternalCode = Reference(o), o.Comment
                },
                PurchaseOrderDetails = o.Lines.Select(l =>
                {
                    Product p = s.Product(l.ProductId);
                    return new
                    {
                        l.Id, UMName = p.UnitOfMeasure, l.ProductId, ProductName = p.Name, PresentationName = s.PresentationName(p.Id, l.PresentationId), l.PresentationId,
                        PresentationContent = s.ContentOf(p.Id, l.PresentationId), Stock = s.StockOf(o.WarehouseId, p.Id), l.Quantity, QuantityInUM = l.AcceptedQuantity, UnitCostOrigen = l.UnitCost, l.UnitCost,
                        p.InternalCode, Barcode = p.Presentations.FirstOrDefault(x => x.Id == l.PresentationId)?.Barcode ?? p.InternalCode
                    };
                }),
                PurchaseOrderDate = o.Date,
                IssueElectronicInvoice = s.Subsidiary(o.TargetSubsidiaryId)?.IssueElectronicInvoice ?? false,
                CurrentDate = r.Now
            };
        }

        /// <summary>The lines of _bodies: records ending in '|' of 14 '!'-separated fields.</summary>
        private static List<Line> Bodies(Request r)
        {
            return r["_bodies"].Split('|', StringSplitOptions.RemoveEmptyEntries).Select(record => record.Split('!')).Where(f => f.Length >= 14).Select(f => new Line
            {
                Quantity = Parse.Decimal(f[0]), UnitCost = Parse.Decimal(f[2]), ProductId = (long)Parse.Decimal(f[7]), PresentationId = (long)Parse.Decimal(f[8]), Content = Parse.Decimal(f[13])
            }).ToList();
        }

        private static PurchaseOrder InProcessOrder(Request r, long id, out object refusal)
        {
            PurchaseOrder order = r.Store.PurchaseOrders.FirstOrDefault(o => o.Id == id);
            refusal = order == null ? Reply.Fail("La orden de compra no existe.")
                : order.Status != InProcess ? Reply.Fail(string.Format("La orden de compra {0} ya no está en proceso.", id)) : null;
            return order;
        }

        /// <summary>The supplying branch sends the lines from its first warehouse to the ordering one.</summary>
        private static object AcceptPurchaseOrder(Request r)
        {
            Store s = r.Store;
            PurchaseOrder order = InProcessOrder(r, r.Long("_purchaseOrderId"), out object refusal);
            if (refusal != null)
                return refusal;
            long source = s.WarehousesOf(order.TargetSubsidiaryId).First();
            List<Line> lines = Bodies(r);
            Line missing = lines.FirstOrDefault(l => s.StockOf(source, l.ProductId) < lines.Where(x => x.ProductId == l.ProductId).Sum(x => x.Quantity * x.Content));
            if (missing != null)
                return Reply.Fail(string.Format("No existe suficiente inventario de {0} en {1}.", s.Product(missing.ProductId).Name, s.Warehouse(source).Name));
            foreach (Line line in lines)
                foreach (StockRow part in s.Consume(r.Now, source, line.ProductId, line.Quantity * line.Content, "Orden de compra " + order.Id))
                    s.Move(r.Now, order.WarehouseId, line.ProductId, part.Batch, part.Quantity, part.UnitCost, "Orden de compra " + order.Id);
            Received(r, order, lines);
            return Reply.Ok(message: string.Format("Se realizó la transferencia de la orden de compra {0}.", order.Id));
        }

        /// <summary>The supplier's goods enter the order's warehouse at the ordered cost.</summary>
        private static object AddProducFromPurchaseOrderSupplier(Request r)
        {
            PurchaseOrder order = InProcessOrder(r, r.Long("_purchaseOrderId"), out object refusal);
            if (refusal != null)
                return refusal;
            DateTime date = Parse.Date(r["_realDate"]) ?? r.Now;
            List<Line> lines = Bodies(r);
            foreach (Line line in lines)
                r.Store.Move(date, r.Long("_warehouseId"), line.ProductId, "", line.Quantity * line.Content, line.UnitCost / Math.Max(line.Content, 1), "Compra " + order.Id);
            Received(r, order, lines);
            return Reply.Ok(message: string.Format("Se recibió la mercancía de la orden de compra {0}.", order.Id));
        }

        /// <summary>Each order line keeps what the bodies booked of its product and presentation; the order is received.</summary>
        private static void Received(Request r, PurchaseOrder order, List<Line> lines)
        {
            foreach (Line line in order.Lines)
                line.AcceptedQuantity = lines.Where(l => l.ProductId == line.ProductId && l.PresentationId == line.PresentationId).Sum(l => l.Quantity);
            order.Status = Successful;
            order.ReceiverUserName = r.User.Name;
        }

        private static object ChangeStatus(Request r, long id, short status, string message)
        {
            PurchaseOrder order = InProcessOrder(r, id, out object refusal);
            if (refusal != null)
                return refusal;
            order.Status = status;
            return Reply.Ok(message: string.Format(message, id));
        }
    }
}
