// Stand-in of the company server: inventory adjustments (stock, cost check, entries and exits)
// and the reports computed from the stored stock, orders, transfers and movements: stock by batch,
// production orders, transfers and the cardex.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Server
{
    public static class Inventory
    {
        private const long Entry = 1;

        public static void Register(Dictionary<string, Handler> handlers)
        {
            handlers["ProductionOrderApp/GetAdjustmentType"] = r => Reply.Ok(new { adjustmentTypes = r.Store.AdjustmentTypes });
            handlers["ProductionOrderApp/GetReasonsByAdjustmentTypeId"] = r => Reply.Ok(new { reasons = r.Store.Reasons.Where(x => x.ParentId == r.Long("adjustmentTypeId")) });
            handlers["ProductionOrderApp/GetCurrentInventoryByProductAndWarehouse"] = GetCurrentInventoryByProductAndWarehouse;
            handlers["ProductionOrderApp/IsMoreHigherCost"] = IsMoreHigherCost;
            handlers["ProductionOrderApp/MakeAdjustment"] = MakeAdjustment;
            handlers["ProductionOrderApp/GetReportInventoryByBatchBySubsidiary"] = r =>
            {
                var rows = StockRows(r);
                return Reply.Paged("inventoryProducts", rows, r, new { total = rows.Sum(x => (decimal)x.Balance).ToString("C2", CultureInfo.GetCultureInfo("es-MX")) });
            };
            handlers["ProductionOrderApp/ExportReportInventoryByBatchBySubsidiary"] = r => Reply.Sheet(new[] { "Almacén", "Código", "Producto", "Departamento", "Lote", "Unidad", "Existencia", "Costo unitario", "Saldo" },
                StockRows(r).Select(x => new object[] { x.WarehouseName, x.ProductCode, x.ProductName, x.DepartmentName, x.Batch, x.UnitOfMeasureName, x.Stock, x.UnitCost, x.Balance }));
            handlers["ProductionOrderApp/GetReportProductionOrderSubProduct"] = r => Reply.Paged("reportProductionOrderSubProduct", ProductionRows(r), r);
            handlers["ProductionOrderApp/ExportReportProductionOrderSubProduct"] = r => Reply.Sheet(new[] { "Orden", "Fecha", "Productor", "Almacén", "Código", "Producto", "Unidad", "Lotes", "Planeado", "Producido", "Diferencia" },
                ProductionRows(r).Select(x => new object[] { x.Id, x.ProductionDate.ToString("yyyy-MM-dd"), x.Producer, x.WarehouseName, x.InternalCode, x.Name, x.UnitOfMeasure, x.Batch, x.Quantity, x.QuantityProduced, x.Difference }));
            handlers["ProductionOrderApp/GetReportTransferDetail"] = r => Reply.Paged("reportTransferDetail", TransferRows(r), r);
            handlers["ProductionOrderApp/ExportReportTransferDetail"] = r => Reply.Sheet(new[] { "Referencia", "Fecha", "Destino", "Código", "Producto", "Presentación", "Lote", "Enviado", "Aceptado", "Diferencia" },
                TransferRows(r).Select(x => new object[] { x.Reference, x.TransferDate.ToString("yyyy-MM-dd"), x.TargetSubsidiaryName, x.InternalCode, x.Name, x.UnitOfMeasure, x.Batch, x.Quantity, x.AcceptedQuantity, x.Difference }));
            handlers["ProductionOrderApp/ExportCardexReport"] = ExportCardexReport;
        }

        #region Ajustes
        /// <summary>Stock in base units of a product in a warehouse: of one batch, or of all when none is given.</summary>
        private static object GetCurrentInventoryByProductAndWarehouse(Request r)
        {
            Product product = r.Store.Product(r.Long("productId"));
            if (product == null)
                return Reply.Fail("El producto no existe.");
            string batch = r["batch"].Trim();
            decimal stock = r.Store.StockOf(r.Long("warehouseId"), product.Id, batch == "" ? null : batch);
            return Reply.Ok(new { Stock = stock, product.UnitOfMeasureId, UnitOfMeasureName = product.UnitOfMeasure });
        }

        /// <summary>0 within the tolerance of the reference cost, 1 below it, 2 above it.</summary>
        private static string Compare(decimal cost, decimal reference, decimal percentage)
        {
            return cost < reference * (1 - percentage / 100) ? "1" : cost > reference * (1 + percentage / 100) ? "2" : "0";
        }

        /// <summary>The typed unit cost against the last cost of the product in the warehouse and its ideal cost.</summary>
        private static object IsMoreHigherCost(Request r)
        {
            Product p = r.Store.Product(r.Long("productId"));
            if (p == null)
                return Reply.Fail("El producto no existe.");
            decimal cost = r.Decimal("currentCost");
            decimal last = r.Store.Movements.LastOrDefault(m => m.ProductId == p.Id && m.WarehouseId == r.Long("warehouseId") && m.Quantity > 0)?.UnitCost ?? p.LastCost;
            string lastCheck = Compare(cost, last, p.LastCostPercentage), idealCheck = Compare(cost, p.IdealCost, p.IdealCostPercentage);
            return Reply.Ok(new
            {
                Result = lastCheck == "0" && idealCheck == "0" ? "1" : "0", IsMinUnitCost = lastCheck, IsMinIdealCost = idealCheck,
                LastCostPercentageValue = p.LastCostPercentage, LastCost = Math.Round(last, 2), IdealCostPercentageValue = p.IdealCostPercentage, IdealCost = p.IdealCost
            });
        }

        /// <summary>An entry adds quantity × content at the typed cost of the base unit; an exit takes it, from the batch given or from any.</summary>
        private static object MakeAdjustment(Request r)
        {
            Store s = r.Store;
            Product product = s.Product(r.Long("productId"));
            Item reason = s.Reasons.FirstOrDefault(x => x.Id == r.Long("reasonId") && x.ParentId == r.Long("adjustmentTypeId"));
            long warehouse = r.Long("warehouseId");
            decimal quantity = r.Decimal("quantity") * (product == null ? 1 : s.ContentOf(product.Id, r.Long("presentationId")));
            string batch = r["batch"].Trim();
            if (product == null || reason == null || s.Warehouse(warehouse)?.SubsidiaryId != r.Long("subsidiaryId") || quantity <= 0)
                return Reply.Fail("Los datos del ajuste no son válidos, favor de revisar.");
            string kind = string.Format("Ajuste de {0}: {1}{2}", r.Long("adjustmentTypeId") == Entry ? "entrada" : "salida", reason.Name, r["comment"] == "" ? "" : " - " + r["comment"]);
            DateTime date = r.Date("realDate").Date + r.Now.TimeOfDay;
            if (r.Long("adjustmentTypeId") == Entry)
                s.Move(date, warehouse, product.Id, batch, quantity, r.Decimal("unitCost"), kind);
            else if (s.StockOf(warehouse, product.Id, batch == "" ? null : batch) < quantity)
                return Reply.Fail(string.Format("No existe suficiente inventario de {0} para el ajuste.", product.Name));
            else if (batch == "")
                s.Consume(date, warehouse, product.Id, quantity, kind);
            else
                s.Move(date, warehouse, product.Id, batch, -quantity, s.StockRowCost(warehouse, product.Id, batch), kind);
            return Reply.Ok(message: "Se realizó el ajuste de inventario.");
        }
        #endregion

        #region Reportes
        private static bool Matches(Product p, string text) => text == "" || p.Name.Contains(text, StringComparison.OrdinalIgnoreCase) || p.InternalCode.Contains(text, StringComparison.OrdinalIgnoreCase);

        /// <summary>Stock by product and batch of the branch's warehouses, or of all of them together (warehouse 0).</summary>
        private static List<dynamic> StockRows(Request r)
        {
            Store s = r.Store;
            long warehouse = r.Long("warehouseId"), department = r.Long("departmentId");
            var warehouses = s.WarehousesOf(r.Long("subsidiaryId")).Where(w => warehouse == 0 || w == warehouse).ToList();
            return s.Stock.Where(x => warehouses.Contains(x.WarehouseId) && (!r.Bool("isShowExistingProducts") || x.Quantity > 0) && x.Batch.Contains(r["batch"].Trim(), StringComparison.OrdinalIgnoreCase))
                .Select(x => new { Row = x, Product = s.Product(x.ProductId) })
                .Where(x => Matches(x.Product, r["product"].Trim()) && (department == 0 || x.Product.DepartmentId == department))
                .GroupBy(x => (warehouse == 0 ? 0 : x.Row.WarehouseId, x.Product.Id, x.Row.Batch.ToLower()))
                .OrderBy(g => g.First().Product.Name).ThenBy(g => g.Key.Item3)
                .Select(g =>
                {
                    Product p = g.First().Product;
                    decimal stock = g.Sum(x => x.Row.Quantity), balance = g.Sum(x => x.Row.Quantity * x.Row.UnitCost);
                    return (dynamic)new
                    {
                        Id = p.Id, ProductId = p.Id, WarehouseId = g.Key.Item1, WarehouseName = warehouse == 0 ? "Consolidado" : s.Warehouse(g.Key.Item1).Name, ProductName = p.Name, ProductCode = p.InternalCode,
                        UnitOfMeasureId = p.UnitOfMeasureId, UnitOfMeasureName = p.UnitOfMeasure, p.DepartmentId, DepartmentName = s.Departments.FirstOrDefault(d => d.Id == p.DepartmentId)?.Name,
                        Quantity = stock, Stock = stock, UnitCost = stock == 0 ? 0 : Math.Round(balance / stock, 4), BudgetedCost = p.IdealCost, Balance = Math.Round(balance, 2),
                        InputDate = g.Min(x => x.Row.Date), Batch = g.First().Row.Batch
                    };
                }).ToList();
        }

        /// <summary>Planned against produced quantities of each sub-product of the branch's production orders in the period.</summary>
        private static List<dynamic> ProductionRows(Request r)
        {
            Store s = r.Store;
            long warehouse = r.Long("warehouseId");
            DateTime start = r.Date("startDate").Date, end = r.Date("endDate").Date;
            return s.ProductionOrders.Where(o => o.SubsidiaryId == r.Long("subsidiaryId") && o.ProductionOrderStatusId != ProductionOrders.Cancelled && (warehouse == 0 || o.WarehouseId == warehouse)
                    && o.ProductionDate.Date >= start && o.ProductionDate.Date <= end)
                .OrderBy(o => o.ProductionDate).ThenBy(o => o.Id)
                .SelectMany(o => o.SubProducts.Select(l => new { Order = o, Line = l, Product = s.Product(l.SubProductId) }))
                .Where(x => Matches(x.Product, r["product"].Trim()))
                .Select(x => (dynamic)new
                {
                    x.Order.Id, x.Order.ProducerId, Producer = s.Producers.FirstOrDefault(p => p.Id == x.Order.ProducerId)?.Name, x.Order.ProductionDate, x.Order.WarehouseId,
                    WarehouseName = s.Warehouse(x.Order.WarehouseId)?.Name, x.Line.Quantity, x.Product.InternalCode, x.Product.Name, x.Product.UnitOfMeasure,
                    Batch = string.Join(", ", x.Line.Batches.Select(b => b.Batch)), x.Line.QuantityProduced, Difference = x.Line.Quantity - x.Line.QuantityProduced
                }).ToList();
        }

        /// <summary>Sent against accepted quantities of each line of the branch's transfers in the period.</summary>
        private static List<dynamic> TransferRows(Request r)
        {
            Store s = r.Store;
            long target = r.Long("targetSubsidiaryId");
            DateTime start = r.Date("startDate").Date, end = r.Date("endDate").Date;
            return s.Transfers.Where(t => t.SourceSubsidiaryId == r.Long("subsidiaryId") && t.Status != Transfers.Cancelled && (target == 0 || t.TargetSubsidiaryId == target)
                    && t.TransferDate.Date >= start && t.TransferDate.Date <= end && Transfers.Reference(t).Contains(r["reference"].Trim()))
                .OrderBy(t => t.TransferDate).ThenBy(t => t.Id)
                .SelectMany(t => t.Lines.Select(l => new { Transfer = t, Line = l, Product = s.Product(l.ProductId) }))
                .Where(x => Matches(x.Product, r["product"].Trim()))
                .Select(x =>
                {
                    Transfer t = x.Transfer;
                    // Only a received transfer has accepted quantities; one still in process shows none.
                    decimal accepted = t.Status == Transfers.InProcess || t.Status == Transfers.Rejected ? 0 : x.Line.AcceptedQuantity;
                    return (dynamic)new
                    {
                        t.Id, t.SourceWarehouseId, SourceWarehouseName = s.Warehouse(t.SourceWarehouseId)?.Name, t.TargetWarehouseId, TargetWarehouseName = s.Warehouse(t.TargetWarehouseId)?.Name,
                        t.SourceSubsidiaryId, SourceSubsidiaryName = s.Subsidiary(t.SourceSubsidiaryId)?.Name, TargetSubsidiaryId = (int)t.TargetSubsidiaryId, TargetSubsidiaryName = s.Subsidiary(t.TargetSubsidiaryId)?.Name,
                        t.TransferDate, x.Product.InternalCode, x.Product.Name, UnitOfMeasure = s.PresentationName(x.Product.Id, x.Line.PresentationId), x.Line.Batch, x.Line.Quantity,
                        AcceptedQuantity = accepted, Difference = x.Line.Quantity - accepted, Reference = Transfers.Reference(t)
                    };
                }).ToList();
        }

        /// <summary>The stock movements of the period in the branch's warehouses, each with the balance it leaves.</summary>
        private static object ExportCardexReport(Request r)
        {
            Store s = r.Store;
            long department = r.Long("departmentId");
            DateTime start = r.Date("startDate").Date, end = r.Date("endDate").Date;
            var warehouses = s.WarehousesOf(r.Long("subsidiaryId")).ToList();
            var balance = new Dictionary<(long, long, string), decimal>();
            var rows = new List<IEnumerable<object>>();
            foreach (Movement m in s.Movements.Where(m => warehouses.Contains(m.WarehouseId)).OrderBy(m => m.Date))
            {
                var key = (m.WarehouseId, m.ProductId, m.Batch.ToLower());
                balance[key] = balance.GetValueOrDefault(key) + m.Quantity;
                Product p = s.Product(m.ProductId);
                if (m.Date.Date >= start && m.Date.Date <= end && Matches(p, r["productName"].Trim()) && (department == 0 || p.DepartmentId == department))
                    rows.Add(new object[] { m.Date.ToString("yyyy-MM-dd HH:mm"), s.Warehouse(m.WarehouseId).Name, p.InternalCode, p.Name, m.Batch, m.Kind, m.Quantity, Math.Round(m.UnitCost, 4), balance[key] });
            }
            return Reply.Sheet(new[] { "Fecha", "Almacén", "Código", "Producto", "Lote", "Movimiento", "Cantidad", "Costo unitario", "Existencia" }, rows);
        }
        #endregion
    }
}
