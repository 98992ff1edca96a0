// Stand-in of the company server: production orders (search, detail, ingredients, suggestion,
// edit, cancel, partial loads and close, PDF and exports) and the entry of produced sub-products
// into inventory. Producing takes the recipe's ingredients out of the output warehouse and puts
// the product, by batch, into the input warehouse.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
    public static class ProductionOrders
    {
        public const byte Pending = 1, Closed = 2, Cancelled = 3;

        public static void Register(Dictionary<string, Handler> handlers)
        {
            handlers["ProductionOrderApp/GetProductionOrderTypes"] = r => Reply.Ok(new { productionOrdeTypes = r.Store.ProductionOrderTypes });
            handlers["ProductionOrderApp/GetProductionOrderStatus"] = r => Reply.Ok(new { productionOrdeStatus = r.Store.ProductionOrderStatus });
            handlers["ProductionOrderApp/GetProductionOrders"] = GetProductionOrders;
            handlers["ProductionOrderApp/GetProductionOrder"] = GetProductionOrder;
            handlers["ProductionOrderApp/GetProducers"] = r => Reply.Ok(new { producers = r.Store.Producers.Where(p => p.ParentId == r.Long("subsidiaryId")) });
            handlers["ProductionOrderApp/CalculationProductionOrderIngredients"] = r =>
                Reply.Ok(new { ingredients = Ingredients(r.Store, SubProducts(r, "jsonXmlInfoSubProducts").Select(p => (p.SubProductId, p.Quantity)), r.Bool("isSearchDeep"), r.Long("warehouseId")) });
            handlers["ProductionOrderApp/SaveProductionOrderSuggested"] = SaveProductionOrderSuggested;
            handlers["ProductionOrderApp/GetProductionOrderSuggested"] = GetProductionOrderSuggested;
            handlers["ProductionOrderApp/UpdProductionOrderSuggested"] = UpdProductionOrderSuggested;
            handlers["ProductionOrderApp/DownloadProductionOrderPdf"] = DownloadProductionOrderPdf;
            handlers["ProductionOrderApp/CancelProductionOrder"] = CancelProductionOrder;
            handlers["ProductionOrderApp/CloseProductionOrder"] = CloseProductionOrder;
            handlers["ProductionOrderApp/ExportProductionOrderSuggested"] = ExportProductionOrderSuggested;
            handlers["ProductionOrderApp/GetInfoSubProductsXMLBySubsidiaryId"] = r =>
                Reply.Ok(new { subProducts = r.Store.Products.Where(p => p.Recipe.Count > 0).Select(p => SubProduct(p, 0, 0, new List<LoadedBatch>())) });
            handlers["ProductionOrderApp/ExportProductionOrderBatchDetailReport"] = ExportProductionOrderBatchDetailReport;
            handlers["ProductionOrderApp/EntryInventory"] = EntryInventory;
        }

        #region Consulta
        private static object GetProductionOrders(Request r)
        {
            DateTime start = r.Date("startDate"), end = r.Date("endDate");
            long warehouse = r.Long("warehouseId"), type = r.Long("productionOrderTypeId"), status = r.Long("productionOrderStatusId");
            var orders = r.Store.ProductionOrders.Where(o => o.SubsidiaryId == r.Long("subsidiaryId")
                    && (warehouse == 0 || o.WarehouseId == warehouse) && (type == 0 || o.ProductionOrderTypeId == type) && (status == 0 || o.ProductionOrderStatusId == status)
                    && o.ProductionDate.Date >= start.Date && o.ProductionDate.Date <= end.Date)
                .OrderByDescending(o => o.ProductionDate).ThenByDescending(o => o.Id).Select(o => Header(r.Store, o)).ToList();
            return Reply.Paged("productionOrders", orders, r);
        }

        private static JObject Header(Store s, ProductionOrder o)
        {
            return JObject.FromObject(new
            {
                o.Id, o.ProductionOrderTypeId, ProductionOrderType = s.ProductionOrderTypes.FirstOrDefault(t => t.Id == o.ProductionOrderTypeId)?.Name,
                ProductionOrderStatus = s.ProductionOrderStatus.FirstOrDefault(t => t.Id == o.ProductionOrderStatusId)?.Name, o.Description, o.SubsidiaryId,
                o.ProductionDate, ProductionDateView = o.ProductionDate.ToString("yyyy-MM-dd"), o.ProducerId, o.ProductionOrderStatusId, o.IsSearchDeep, o.CreatedBy,
                Subsidiary = s.Subsidiary(o.SubsidiaryId)?.Name, o.WarehouseId, Warehouse = s.Warehouse(o.WarehouseId)?.Name,
                o.WarehouseInputId, WarehouseInput = s.Warehouse(o.WarehouseInputId)?.Name
            });
        }

        private static object SubProduct(Product p, decimal quantity, decimal produced, List<LoadedBatch> batches)
        {
            return new
            {
                SubProductId = p.Id, p.Name, Quantity = quantity, p.InternalCode, p.UnitOfMeasure, p.UnitOfMeasureId, QuantityProduced = produced, QuantityToProduce = 0,
                Difference = quantity - produced,
                Batches = batches.Select(b => new { b.Batch, b.QuantityProduced, QuantityToProduce = 0, SubProductId = p.Id, b.UserId, b.UserName, b.OperationDate })
            };
        }

        private static ProductionOrder Find(Request r, string key) => r.Store.ProductionOrders.FirstOrDefault(o => o.Id == r.Long(key));

        private static object GetProductionOrder(Request r)
        {
            Store s = r.Store;
            ProductionOrder o = Find(r, "ProductionOrderId");
            if (o == null)
                return Reply.Fail("La orden de producción no existe.");
            JObject order = Header(s, o);
            order["SubProducts"] = JArray.FromObject(o.SubProducts.Select(p => SubProduct(s.Product(p.SubProductId), p.Quantity, p.QuantityProduced, p.Batches)));
            order["Ingredients"] = JArray.FromObject(Ingredients(s, o.SubProducts.Select(p => (p.SubProductId, p.Quantity)), o.IsSearchDeep, o.WarehouseId));
            return Reply.Ok(new { productionOrder = order });
        }
        #endregion

        #region Ingredientes
        /// <summary>The sub-products of a json… field ({"SubProducts":[…]}).</summary>
        private static List<JObject> SubProductTokens(Request r, string key)
        {
            JToken json = r.Json(key);
            return (json is JObject ? json["SubProducts"] : json)?.Children<JObject>().ToList() ?? new List<JObject>();
        }

        private static IEnumerable<(long SubProductId, decimal Quantity)> SubProducts(Request r, string key)
        {
            return SubProductTokens(r, key).Select(p => ((long)p["SubProductId"], (decimal)p["Quantity"]));
        }

        /// <summary>Base units of each ingredient for the quantities; a deep search breaks sub-recipes down too.</summary>
        private static Dictionary<long, decimal> Requirements(Store s, IEnumerable<(long ProductId, decimal Quantity)> products, bool deep)
        {
            var need = new Dictionary<long, decimal>();
            void Expand(Product product, decimal quantity)
            {
                foreach (RecipeLine line in product.Recipe)
                {
                    Product ingredient = s.Product(line.ProductId);
                    if (deep && ingredient.Recipe.Count > 0)
                        Expand(ingredient, quantity * line.Quantity);
                    else
                        need[ingredient.Id] = need.GetValueOrDefault(ingredient.Id) + quantity * line.Quantity;
                }
            }
            foreach (var (productId, quantity) in products)
                Expand(s.Product(productId), quantity);
            return need;
        }

        /// <summary>The ingredients with their stock in the warehouse; a short one says "Falta inventario".</summary>
        public static List<object> Ingredients(Store s, IEnumerable<(long ProductId, decimal Quantity)> products, bool deep, long warehouseId)
        {
            return Requirements(s, products, deep).Select(n =>
            {
                Product p = s.Product(n.Key);
                decimal stock = s.StockOf(warehouseId, p.Id);
                return (object)new
                {
                    RawMaterialId = p.Id, NameMaterial = p.Name, p.InternalCode, p.UnitOfMeasure, UnitOfMeasureIdPrimary = p.UnitOfMeasureId, p.ProductTypeId, p.ProductType,
                    QuantityRequired = Math.Round(n.Value, 4), Stock = stock, StatusConversion = "", StatusStock = stock < n.Value ? "Falta inventario" : "", WarehouseId = warehouseId
                };
            }).ToList();
        }

        /// <summary>
        /// Produces the batches: checks every ingredient first and answers MessageType 2 with the
        /// ingredients when one is short, changing nothing; otherwise takes them and stocks the products.
        /// </summary>
        private static JObject Produce(Request r, List<(long ProductId, string Batch, decimal Quantity)> batches, long warehouseOut, long warehouseIn, bool deep, string kind)
        {
            Store s = r.Store;
            var products = batches.Select(b => (b.ProductId, b.Quantity)).ToList();
            var need = Requirements(s, products, deep);
            if (need.Any(n => s.StockOf(warehouseOut, n.Key) < n.Value))
                return Reply.Fail("No existe suficiente inventario de los ingredientes en el almacén de salida.", 2, new { Ingredients = Ingredients(s, products, deep, warehouseOut) });
            foreach (var (productId, batch, quantity) in batches)
            {
                decimal cost = 0;
                foreach (var n in Requirements(s, new[] { (productId, quantity) }, deep))
                    cost += s.Consume(r.Now, warehouseOut, n.Key, n.Value, kind).Sum(t => t.Quantity * t.UnitCost);
                s.Move(r.Now, warehouseIn, productId, batch, quantity, quantity == 0 ? 0 : cost / quantity, kind);
            }
            return null;
        }

        /// <summary>The batches of the sub-products sent; one without batches counts as batch "".</summary>
        private static List<(long ProductId, string Batch, decimal Quantity)> Batches(List<JObject> subProducts)
        {
            return subProducts.SelectMany(p => p["Batches"]?.HasValues == true
                    ? p["Batches"].Select(b => ((long)p["SubProductId"], (string)b["Batch"] ?? "", (decimal)b["QuantityProduced"]))
                    : new[] { ((long)p["SubProductId"], "", (decimal)p["QuantityProduced"]) })
                .Where(b => b.Item3 > 0).ToList();
        }

        private static object EntryInventory(Request r)
        {
            var batches = Batches(SubProductTokens(r, "JsonXmlInfoSubProducts"));
            if (batches.Count == 0)
                return Reply.Fail("No hay productos escaneados para ingresar.", 3);
            JObject shortage = Produce(r, batches, r.Long("WarehouseId"), r.Long("WarehouseInputId"), r.Bool("IsSearchDeep"), "Entrada de subproducto");
            return shortage ?? Reply.Ok(message: "Se ingresaron los productos al inventario.");
        }
        #endregion

        #region Sugerida y edición
        private static object GetProductionOrderSuggested(Request r)
        {
            Store s = r.Store;
            var branches = r["subsidiaryIds"].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(id => Parse.Decimal(id)).Select(id => (long)id).ToList();
            var rows = s.Products.Where(p => p.Recipe.Count > 0 && p.Maximum > 0).Select(p => new
            {
                Product = p,
                Need = branches.Sum(b => Math.Max(0, p.Maximum - s.WarehousesOf(b).Sum(w => s.StockOf(w, p.Id))))
            }).Where(x => x.Need > 0).Select(x => SubProduct(x.Product, x.Need, 0, new List<LoadedBatch>())).ToList();
            return Reply.Ok(new { infoSubProductsSuggested = new { SubProducts = rows, SubProductsToExport = rows } });
        }

        private static List<OrderSubProduct> OrderLines(Request r)
        {
            return SubProducts(r, "jsonXmlInfoSubProducts").Where(p => p.Quantity > 0).Select(p => new OrderSubProduct { SubProductId = p.SubProductId, Quantity = p.Quantity }).ToList();
        }

        private static object SaveProductionOrderSuggested(Request r)
        {
            Store s = r.Store;
            long warehouseOut = r.Long("warehouseId");
            var order = new ProductionOrder
            {
                Id = s.NextId(s.ProductionOrders, o => o.Id), SubsidiaryId = r.Long("subsidiaryId"), ProductionOrderTypeId = (byte)r.Long("productionOrderTypeId"),
                ProductionOrderStatusId = Pending, ProductionDate = r.Date("productionDate"), WarehouseId = warehouseOut, IsSearchDeep = r.Bool("isSearchDeep"),
                WarehouseInputId = s.WarehousesOf(r.Long("subsidiaryId")).FirstOrDefault(w => w != warehouseOut, warehouseOut),
                CreatedBy = r.User.Name, SubProducts = OrderLines(r)
            };
            if (order.SubProducts.Count == 0)
                return Reply.Fail("La orden de producción no tiene productos.");
            order.Description = "Orden sugerida para el " + order.ProductionDate.ToString("yyyy-MM-dd");
            s.ProductionOrders.Add(order);
            return Reply.Ok(message: string.Format("Se guardó la orden de producción {0}.", order.Id));
        }

        private static ProductionOrder PendingOrder(Request r, out object refusal)
        {
            ProductionOrder order = Find(r, "productionOrderId");
            refusal = order == null ? Reply.Fail("La orden de producción no existe.", 3)
                : order.ProductionOrderStatusId != Pending ? Reply.Fail(string.Format("La orden de producción {0} ya no está pendiente.", order.Id), 3) : null;
            return order;
        }

        /// <summary>Changes warehouses, producer, deep search and quantities; the type and date stay.</summary>
        private static object UpdProductionOrderSuggested(Request r)
        {
            ProductionOrder order = PendingOrder(r, out object refusal);
            if (refusal != null)
                return refusal;
            if (order.SubProducts.Any(p => p.QuantityProduced > 0))
                return Reply.Fail("No se puede editar una orden de producción que cuenta con parcialidades.");
            order.WarehouseId = r.Long("warehouseId");
            order.WarehouseInputId = r.Long("warehouseInputId");
            order.ProducerId = (int)r.Long("producerId");
            order.IsSearchDeep = r.Bool("isSearchDeep");
            order.SubProducts = OrderLines(r);
            return Reply.Ok(message: string.Format("Se actualizó la orden de producción {0}.", order.Id));
        }

        private static object CancelProductionOrder(Request r)
        {
            ProductionOrder order = PendingOrder(r, out object refusal);
            if (refusal != null)
                return refusal;
            if (order.SubProducts.Any(p => p.QuantityProduced > 0))
                return Reply.Fail("No se puede cancelar una orden de producción que cuenta con parcialidades.");
            order.ProductionOrderStatusId = Cancelled;
            return Reply.Ok(message: string.Format("Se canceló la orden de producción {0}.", order.Id));
        }
        #endregion

        #region Cierre
        /// <summary>
        /// A partial load books the quantities sent; a close without partial loads sends the scanned
        /// totals, of which only what was not booked yet is produced. closePartialPO closes the order.
        /// </summary>
        private static object CloseProductionOrder(Request r)
        {
            Store s = r.Store;
            ProductionOrder order = PendingOrder(r, out object refusal);
            if (refusal != null)
                return refusal;
            var warehouses = s.WarehousesOf(order.SubsidiaryId).ToList();
            if (!warehouses.Contains(r.Long("warehouseId")) || !warehouses.Contains(r.Long("warehouseInputId")))
                return Reply.Fail("Seleccione los almacenes de salida y de entrada de la sucursal de la orden.", 3);
            bool partial = r.Bool("isPartialLoad");
            var batches = Batches(SubProductTokens(r, "jsonXmlInfoSubProducts")).Select(b =>
            {
                decimal booked = partial ? 0 : order.SubProducts.Where(p => p.SubProductId == b.ProductId).SelectMany(p => p.Batches)
                    .Where(x => string.Equals(x.Batch, b.Batch, StringComparison.OrdinalIgnoreCase)).Sum(x => x.QuantityProduced);
                return (b.ProductId, b.Batch, Quantity: b.Quantity - booked);
            }).Where(b => b.Quantity > 0 && order.SubProducts.Any(p => p.SubProductId == b.ProductId)).ToList();
            JObject shortage = Produce(r, batches, r.Long("warehouseId"), r.Long("warehouseInputId"), r.Bool("isSearchDeep"), "Orden de producción " + order.Id);
            if (shortage != null)
                return shortage;
            foreach (var (productId, batch, quantity) in batches)
            {
                OrderSubProduct line = order.SubProducts.First(p => p.SubProductId == productId);
                line.QuantityProduced += quantity;
                LoadedBatch loaded = line.Batches.FirstOrDefault(x => string.Equals(x.Batch, batch, StringComparison.OrdinalIgnoreCase));
                if (loaded == null)
                    line.Batches.Add(loaded = new LoadedBatch { Batch = batch });
                loaded.QuantityProduced += quantity;
                loaded.UserId = r.User.Id;
                loaded.UserName = r.User.Name;
                loaded.OperationDate = r.Now;
            }
            order.ProducerId = (int)r.Long("producerId");
            order.WarehouseInputId = r.Long("warehouseInputId");
            if (r.Bool("closePartialPO"))
                order.ProductionOrderStatusId = Closed;
            return Reply.Ok(message: string.Format(order.ProductionOrderStatusId == Closed ? "Se cerró la orden de producción {0}." : "Se registró la carga parcial de la orden de producción {0}.", order.Id));
        }
        #endregion

        #region Documentos
        private static object DownloadProductionOrderPdf(Request r)
        {
            Store s = r.Store;
            ProductionOrder o = Find(r, "productionOrderId");
            if (o == null)
                return Reply.Fail("La orden de producción no existe.");
            JObject h = Header(s, o);
            var rows = o.SubProducts.Select(l =>
            {
                Product p = s.Product(l.SubProductId);
                return new[] { p.InternalCode, p.Name, p.UnitOfMeasure, l.Quantity.ToString("0.##"), l.QuantityProduced.ToString("0.##") };
            }).ToList();
            rows.Add(new[] { "", "Ingredientes", "", "Requerido", "Existencia" });
            rows.AddRange(Requirements(s, o.SubProducts.Select(p => (p.SubProductId, p.Quantity)), o.IsSearchDeep).Select(n =>
                new[] { s.Product(n.Key).InternalCode, s.Product(n.Key).Name, s.Product(n.Key).UnitOfMeasure, n.Value.ToString("0.####"), s.StockOf(o.WarehouseId, n.Key).ToString("0.##") }));
            byte[] pdf = Pdf.Table("Orden de producción " + o.Id,
                new[] { "Sucursal: " + h["Subsidiary"], "Tipo: " + h["ProductionOrderType"] + "    Estatus: " + h["ProductionOrderStatus"], "Fecha de producción: " + h["ProductionDateView"],
                    "Productor: " + s.Producers.FirstOrDefault(p => p.Id == o.ProducerId)?.Name, "Almacén de salida: " + h["Warehouse"] + "    Almacén de entrada: " + h["WarehouseInput"], "Descripción: " + o.Description },
                new[] { "Código", "Producto", "Unidad", "Cantidad", "Producido" }, new double[] { 70, 200, 80, 90, 90 }, rows);
            return Reply.File(pdf);
        }

        private static object ExportProductionOrderSuggested(Request r)
        {
            var rows = new List<IEnumerable<object>>
            {
                new object[] { "Sucursal", r["subsidiaryName"] }, new object[] { "Fecha de producción", r["productionDate"] },
                new object[] { "Almacén de salida", r["warehouseName"] }, new object[] { "Sucursales", r["subsidiaryNamesSelected"] }, new object[0],
                new object[] { "Código", "Producto", "Unidad", "Cantidad" }
            };
            rows.AddRange(r.Json("jsonSubProducts").Children<JObject>().Select(p => new object[] { p["InternalCode"], p["Name"], p["UnitOfMeasure"], p["Quantity"] }));
            return Reply.Sheet(new[] { "Orden de producción sugerida" }, rows);
        }

        private static object ExportProductionOrderBatchDetailReport(Request r)
        {
            Store s = r.Store;
            ProductionOrder o = Find(r, "productionOrderId");
            if (o == null || o.SubsidiaryId != r.Long("subsidiaryId"))
                return Reply.Fail("La orden de producción no existe.");
            return Reply.Sheet(new[] { "Código", "Producto", "Lote", "Cantidad", "Usuario", "Fecha" },
                o.SubProducts.SelectMany(p => p.Batches.Select(b => new object[] { s.Product(p.SubProductId).InternalCode, s.Product(p.SubProductId).Name, b.Batch, b.QuantityProduced, b.UserName, b.OperationDate.ToString("yyyy-MM-dd HH:mm") })));
        }
        #endregion
    }
}
