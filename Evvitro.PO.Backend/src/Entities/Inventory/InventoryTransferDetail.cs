/*
 * Row model for one line of an inventory transfer between warehouses and subsidiaries, with
 * product, batch, sent and accepted quantities. Read-only properties build display text on each
 * read: the date, a composite reference and the three quantities.
 */
using System;

namespace Evvitro.PO.Backend.Entities.Inventory
{
    public class InventoryTransferDetail
    {
        public long Id { get; set; }

        public long SourceWarehouseId { get; set; }

        public string SourceWarehouseName { get; set; }

        public long TargetWarehouseId { get; set; }

        public string TargetWarehouseName { get; set; }

        public long SourceSubsidiaryId { get; set; }

        public string SourceSubsidiaryName { get; set; }

        /// <summary>
        /// Typed int, while SourceSubsidiaryId is long.
        /// </summary>
        public int TargetSubsidiaryId { get; set; }

        public string TargetSubsidiaryName { get; set; }

        public DateTime TransferDate { get; set; }

        public string TransferDateFormat {
            get {
                return this.TransferDate.ToString("yyyy-MM-dd");
            }
        }

        public string InternalCode { get; set; }

        public string Name { get; set; }

        public string UnitOfMeasure { get; set; }

        public string Batch { get; set; }

        public decimal Quantity { get; set; }

        public decimal AcceptedQuantity { get; set; }

        /// <summary>
        /// Set by the caller; it is not derived from Quantity and AcceptedQuantity here.
        /// </summary>
        public decimal Difference { get; set; }

        public string Reference {
            get {
                // Joins source warehouse, target warehouse and row id with hyphens: 3, 7 and 42
                // give "3-7-42". Unset ids show as 0.
                return string.Format("{0}-{1}-{2}", this.SourceWarehouseId, this.TargetWarehouseId, this.Id);
            }
        }

        public string QuantityFormat {
            get {
                // Grouped, with up to ten decimals and trailing zeros dropped: 0.5000 gives 0.5.
                return this.Quantity.ToString("#,##0.##########");
            }
        }

        public string AcceptedQuantityFormat {
            get {
                return this.AcceptedQuantity.ToString("#,##0.##########");
            }
        }

        public string DifferenceFormat {
            get {
                return this.Difference.ToString("#,##0.##########");
            }
        }
        
    }
}
