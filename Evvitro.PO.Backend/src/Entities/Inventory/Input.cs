/*
 * Describes one inventory input: product, presentation, unit, warehouse, quantity, cost and stock,
 * plus many display names and codes kept beside their ids, such as UserName beside UserId and
 * WarehouseName beside WarehouseId. It is a plain property bag with no logic, so ids and names are
 * not kept in step here, and whatever fills it must set both. Nullable ids and dates (DocumentId,
 * TransferId, PurchaseOrderId, ExpirationDate, RealDate) mark links or facts that an input may
 * lack.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Evvitro.PO.Backend.Entities.Inventory
{
    public class Input
    {
        public long Id { get; set; }
        public long ProductId { get; set; }
        public long PresentationId { get; set; }
        public long UnitOfMeasureId { get; set; }
        public Int32 UserId { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitCost { get; set; }
        /// <summary>
        /// Byte code with InputType as its text; nothing here checks that the two match.
        /// </summary>
        public Byte InputTypeId { get; set; }
        public string InputType { get; set; }
        public long? DocumentId { get; set; }
        public decimal Stock { get; set; }
        public DateTime InputDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string UserName { get; set; }
        public string UnitOfMeasure { get; set; }
        public string ProductName { get; set; }
        public string ProductCode { get; set; }
        public long? TransferId { get; set; }
        public string TransferReference { get; set; }
        public string DocumentLegalNumber { get; set; }
        /// <summary>
        /// Independent of Quantity and Stock; no rule in this class relates the three.
        /// </summary>
        public decimal QuantityToDiscount { get; set; }
        public Int32 SubsidiaryId { get; set; }
        public Int64 DepartmentId { get; set; }
        public Int64 WarehouseId { get; set; }
        public string WarehouseName { get; set; }
        public Int32? PurchaseOrderId { get; set; }
        public string Custom { get; set; }
        public string CustomsClearanceNumber { get; set; }
        public DateTime? DateCustomsClearance { get; set; }
        public string PurchaseOrderReference { get; set; }
        public bool ProductWithTax { get; set; }
        public DateTime? RealDate { get; set; }
        public Decimal IdealCost { get; set; }
        public string RfcSupplier { get; set; }
        public string Supplier { get; set; }
        public string Department { get; set; }
        public DateTime? DocumentExeditionDate { get; set; }
        public string SupplierOC { get; set; }
        public string RFCSuplierOC { get; set; }
        public string AccountWarehouse { get; set; }
        public string AccountDepartment { get; set; }
        public string UnitOfMeasureCode { get; set; }
        /// <summary>
        /// Not nullable, unlike TransferId, so an input without a target warehouse carries 0.
        /// </summary>
        public long TargetWarehouseId { get; set; }
        public string Batch { get; set; }
        public int Index { get; set; }
    }
}
