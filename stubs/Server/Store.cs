// Stand-in of the company server: its state, loaded from data.json at start and changed by every
// write. Every stock change goes through Move, which also records the movement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public class Item
    {
        public long Id { get; set; }
        public string Name { get; set; }
        /// <summary>Owner of the entry where the catalogue depends on one (branch, type, account).</summary>
        public long ParentId { get; set; }
    }

    public class User
    {
        public long Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public long ClientId { get; set; }
        public bool Administrator { get; set; }
        public List<short> Permissions { get; set; }
        public List<long> Subsidiaries { get; set; }
    }

    public class Subsidiary
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string BusinessName { get; set; }
        public string LegalNumber { get; set; }
        public string Street { get; set; }
        public string Suburb { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public bool IssueElectronicInvoice { get; set; }
        /// <summary>The keys that GetConfiguration answers (barcode layout, partial loads).</summary>
        public JObject Configuration { get; set; }
    }

    public class Warehouse
    {
        public long Id { get; set; }
        public long SubsidiaryId { get; set; }
        public string Name { get; set; }
    }

    public class Presentation
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public decimal Content { get; set; }
        public string Barcode { get; set; }
    }

    public class RecipeLine
    {
        public long ProductId { get; set; }
        /// <summary>Base units of the ingredient for one base unit of the product.</summary>
        public decimal Quantity { get; set; }
    }

    public class Product
    {
        public long Id { get; set; }
        public string InternalCode { get; set; }
        public string Name { get; set; }
        public long UnitOfMeasureId { get; set; }
        public string UnitOfMeasure { get; set; }
        public long DepartmentId { get; set; }
        public byte ProductTypeId { get; set; }
        public string ProductType { get; set; }
        public decimal LastCost { get; set; }
        public decimal LastCostPercentage { get; set; }
        public decimal IdealCost { get; set; }
        public decimal IdealCostPercentage { get; set; }
        /// <summary>Stock a branch should hold; suggestions fill up to it.</summary>
        public decimal Maximum { get; set; }
        public List<Presentation> Presentations { get; set; } = new List<Presentation>();
        public List<RecipeLine> Recipe { get; set; } = new List<RecipeLine>();
    }

    public class StockRow
    {
        public long WarehouseId { get; set; }
        public long ProductId { get; set; }
        public string Batch { get; set; } = "";
        public decimal Quantity { get; set; }
        public decimal UnitCost { get; set; }
        public DateTime Date { get; set; }
    }

    public class Movement
    {
        public DateTime Date { get; set; }
        public long WarehouseId { get; set; }
        public long ProductId { get; set; }
        public string Batch { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitCost { get; set; }
        public string Kind { get; set; }
    }

    public class Line
    {
        public long Id { get; set; }
        public long ProductId { get; set; }
        public long PresentationId { get; set; }
        public string Batch { get; set; } = "";
        /// <summary>In presentation units.</summary>
        public decimal Quantity { get; set; }
        public decimal AcceptedQuantity { get; set; }
        /// <summary>Base units per presentation unit.</summary>
        public decimal Content { get; set; } = 1;
        public decimal UnitCost { get; set; }
        public decimal TotalCost { get; set; }
        public decimal TotalCostWithProfitMargin { get; set; }
    }

    public class PurchaseOrder
    {
        public int Id { get; set; }
        public long SubsidiaryId { get; set; }
        public long WarehouseId { get; set; }
        public long TargetSubsidiaryId { get; set; }
        public int SupplierId { get; set; }
        public string SupplierName { get; set; }
        public string SupplierLegalNumber { get; set; }
        public string SupplierStreet { get; set; }
        public string SupplierSuburb { get; set; }
        public string SupplierCity { get; set; }
        public string SupplierState { get; set; }
        public int DepartmentId { get; set; }
        public DateTime Date { get; set; }
        public short Status { get; set; }
        public long IssuerUserId { get; set; }
        public string ReceiverUserName { get; set; }
        public string Comment { get; set; }
        public List<Line> Lines { get; set; } = new List<Line>();
    }

    public class LoadedBatch
    {
        public string Batch { get; set; }
        public decimal QuantityProduced { get; set; }
        public long UserId { get; set; }
        public string UserName { get; set; }
        public DateTime OperationDate { get; set; }
    }

    public class OrderSubProduct
    {
        public long SubProductId { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityProduced { get; set; }
        public List<LoadedBatch> Batches { get; set; } = new List<LoadedBatch>();
    }

    public class ProductionOrder
    {
        public long Id { get; set; }
        public long SubsidiaryId { get; set; }
        public byte ProductionOrderTypeId { get; set; }
        public byte ProductionOrderStatusId { get; set; }
        public string Description { get; set; }
        public DateTime ProductionDate { get; set; }
        public int ProducerId { get; set; }
        public long WarehouseId { get; set; }
        public long WarehouseInputId { get; set; }
        public bool IsSearchDeep { get; set; }
        public string CreatedBy { get; set; }
        public List<OrderSubProduct> SubProducts { get; set; } = new List<OrderSubProduct>();
    }

    public class Transfer
    {
        public long Id { get; set; }
        public long SourceSubsidiaryId { get; set; }
        public long SourceWarehouseId { get; set; }
        public long TargetSubsidiaryId { get; set; }
        public long TargetWarehouseId { get; set; }
        public DateTime TransferDate { get; set; }
        public string Description { get; set; }
        public short Status { get; set; }
        public byte TransferTypeId { get; set; }
        public decimal ProfitMargin { get; set; }
        public bool IssueAnInvoice { get; set; }
        public string InvoiceData { get; set; }
        public long IssuerUserId { get; set; }
        public string IssuerUserName { get; set; }
        public string ReceiverUserName { get; set; }
        public List<Line> Lines { get; set; } = new List<Line>();
    }

    public class Draft
    {
        public long Id { get; set; }
        public long SubsidiaryIdSource { get; set; }
        public long WarehouseIdSource { get; set; }
        public long SubsidiaryIdDestination { get; set; }
        public long WarehouseIdDestination { get; set; }
        public DateTime TransferDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public byte TransferTypeId { get; set; }
        public decimal ProfitMargin { get; set; }
        public string Reason { get; set; }
        public bool IssueAnInvoices { get; set; }
        /// <summary>PAR_SIN_ENVIAR (10) for piece transfers, BORRADOR (11) for suggested ones, 0 once closed.</summary>
        public byte Status { get; set; }
        public string SubProductsTransfer { get; set; }
    }

    public class Devolution
    {
        public long Id { get; set; }
        public long TransferId { get; set; }
        public DateTime DevolutionDate { get; set; }
        public string Description { get; set; }
        /// <summary>1 open, 2 back in stock, 3 written off, 4 ignored.</summary>
        public short Status { get; set; }
        public long ReasonId { get; set; }
        public List<Line> Lines { get; set; } = new List<Line>();
    }

    public class Store
    {
        public const byte ParSinEnviar = 10, Borrador = 11;

        public List<User> Users { get; set; }
        public List<Subsidiary> Subsidiaries { get; set; }
        public List<Warehouse> Warehouses { get; set; }
        public List<Item> Departments { get; set; }
        public List<Item> PermissionCatalog { get; set; }
        public List<Product> Products { get; set; }
        public List<StockRow> InitialStock { get; set; }
        public List<PurchaseOrder> PurchaseOrders { get; set; }
        public List<ProductionOrder> ProductionOrders { get; set; }
        public List<Transfer> Transfers { get; set; } = new List<Transfer>();
        public List<Draft> Drafts { get; set; } = new List<Draft>();
        public List<Devolution> Devolutions { get; set; } = new List<Devolution>();
        public List<Item> ProductionOrderTypes { get; set; }
        public List<Item> ProductionOrderStatus { get; set; }
        public List<Item> Producers { get; set; }
        public List<Item> TransferTypes { get; set; }
        public List<Item> AdjustmentTypes { get; set; }
        public List<Item> Reasons { get; set; }
        public List<Item> PaymentMethods { get; set; }
        public List<JObject> CfdiReasons { get; set; }
        public List<Item> Accounts { get; set; }
        public List<Item> SubAccounts { get; set; }

        [JsonIgnore] public List<StockRow> Stock { get; } = new List<StockRow>();
        [JsonIgnore] public List<Movement> Movements { get; } = new List<Movement>();

        public static Store Load(string path)
        {
            var store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
            foreach (StockRow row in store.InitialStock)
                store.Move(row.Date, row.WarehouseId, row.ProductId, row.Batch, row.Quantity, row.UnitCost, "Inventario inicial");
            return store;
        }

        /// <summary>Adds (or with a negative quantity takes) stock and records the movement.</summary>
        public void Move(DateTime date, long warehouseId, long productId, string batch, decimal quantity, decimal unitCost, string kind)
        {
            batch = batch ?? "";
            StockRow row = Stock.FirstOrDefault(s => s.WarehouseId == warehouseId && s.ProductId == productId && string.Equals(s.Batch, batch, StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                row = new StockRow { WarehouseId = warehouseId, ProductId = productId, Batch = batch, UnitCost = unitCost, Date = date };
                Stock.Add(row);
            }
            if (quantity > 0 && row.Quantity + quantity > 0)
                row.UnitCost = (Math.Max(row.Quantity, 0) * row.UnitCost + quantity * unitCost) / (Math.Max(row.Quantity, 0) + quantity);
            row.Quantity += quantity;
            Movements.Add(new Movement { Date = date, WarehouseId = warehouseId, ProductId = productId, Batch = row.Batch, Quantity = quantity, UnitCost = quantity > 0 ? unitCost : row.UnitCost, Kind = kind });
        }

        /// <summary>Takes a quantity that the warehouse holds from any of its batches, oldest first; returns what each batch gave.</summary>
        public List<StockRow> Consume(DateTime date, long warehouseId, long productId, decimal quantity, string kind)
        {
            var taken = new List<StockRow>();
            foreach (StockRow row in Stock.Where(s => s.WarehouseId == warehouseId && s.ProductId == productId && s.Quantity > 0).OrderBy(s => s.Date).ThenBy(s => s.Batch).ToList())
            {
                if (quantity <= 0) break;
                decimal part = Math.Min(row.Quantity, quantity);
                taken.Add(new StockRow { WarehouseId = warehouseId, ProductId = productId, Batch = row.Batch, Quantity = part, UnitCost = row.UnitCost, Date = row.Date });
                Move(date, warehouseId, productId, row.Batch, -part, row.UnitCost, kind);
                quantity -= part;
            }
            return taken;
        }

        /// <summary>Stock in base units of a warehouse; a null batch counts every batch.</summary>
        public decimal StockOf(long warehouseId, long productId, string batch = null)
        {
            return Stock.Where(s => s.WarehouseId == warehouseId && s.ProductId == productId && (batch == null || string.Equals(s.Batch, batch, StringComparison.OrdinalIgnoreCase))).Sum(s => s.Quantity);
        }

        /// <summary>Unit cost of one batch of a warehouse, or the product's cost where it holds none.</summary>
        public decimal StockRowCost(long warehouseId, long productId, string batch)
        {
            StockRow row = Stock.FirstOrDefault(s => s.WarehouseId == warehouseId && s.ProductId == productId && string.Equals(s.Batch, batch ?? "", StringComparison.OrdinalIgnoreCase));
            return row != null ? row.UnitCost : CostOf(productId, warehouseId);
        }

        public decimal CostOf(long productId, long warehouseId = 0)
        {
            StockRow row = Stock.FirstOrDefault(s => s.ProductId == productId && (warehouseId == 0 || s.WarehouseId == warehouseId) && s.Quantity > 0);
            return row != null ? row.UnitCost : Product(productId).LastCost;
        }

        public Product Product(long id) => Products.FirstOrDefault(p => p.Id == id);
        public Subsidiary Subsidiary(long id) => Subsidiaries.FirstOrDefault(s => s.Id == id);
        public Warehouse Warehouse(long id) => Warehouses.FirstOrDefault(w => w.Id == id);
        public IEnumerable<long> WarehousesOf(long subsidiaryId) => Warehouses.Where(w => w.SubsidiaryId == subsidiaryId).Select(w => w.Id);

        /// <summary>Base units per unit of a presentation; presentation 0 is the base unit.</summary>
        public decimal ContentOf(long productId, long presentationId)
        {
            Presentation presentation = Product(productId)?.Presentations.FirstOrDefault(p => p.Id == presentationId);
            return presentation == null ? 1 : presentation.Content;
        }

        public string PresentationName(long productId, long presentationId)
        {
            Product product = Product(productId);
            return product?.Presentations.FirstOrDefault(p => p.Id == presentationId)?.Name ?? product?.UnitOfMeasure;
        }

        public long NextId<T>(IEnumerable<T> list, Func<T, long> id) => list.Select(id).DefaultIfEmpty(0).Max() + 1;
    }
}
