/*
 * Row model for one sub-product of a production order: producer, warehouse, batch and quantities.
 * Read-only properties turn the date and the three decimals into text each time they are read, so
 * they follow the stored values and cannot be set.
 */
using System;

namespace Evvitro.PO.Backend.Entities.Inventory
{
    public class InventoryProductionOrderSubProduct
    {
        public long Id { get; set; }

        public int ProducerId { get; set; }

        public string Producer { get; set; }

        public DateTime ProductionDate { get; set; }

        public string ProductionDateFormat {
            get {
                // The time of day is dropped, and month and day are zero-padded.
                return this.ProductionDate.ToString("yyyy-MM-dd");
            }
        }

        public long WarehouseId { get; set; }

        public string WarehouseName { get; set; }

        public decimal Quantity { get; set; }

        public string InternalCode { get; set; }

        public string Name { get; set; }

        public string UnitOfMeasure { get; set; }

        public string Batch { get; set; }

        public decimal QuantityProduced { get; set; }

        /// <summary>
        /// Stored as given; nothing here computes it from Quantity and QuantityProduced.
        /// </summary>
        public decimal Difference { get; set; }

        public string QuantityFormat {
            get {
                // Same pattern as Format.FORMAT_QUANTITY, under the current culture: 1234.5 gives
                // 1,234.5 and 2.0 gives 2.
                return this.Quantity.ToString("#,##0.##########");
            }
        }

        public string QuantityProducedFormat {
            get {
                return this.QuantityProduced.ToString("#,##0.##########");
            }
        }

        public string DifferenceFormat {
            get {
                return this.Difference.ToString("#,##0.##########");
            }
        }
    }
}
