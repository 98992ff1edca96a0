/*
 * Holds a product made by a production order with its batch lines, its required, produced and
 * to-produce quantities, and its expiry, lot and warehouse data. The Format properties turn each
 * stored decimal into text with one shared pattern. Nothing here sums Batches or derives one
 * quantity from another, so these totals are filled in from outside.
 */
using System;
using System.Collections.Generic;

namespace Evvitro.PO.Backend.Entities.ProductionOrders
{
    /// <summary>
    /// Product made by a production order, with batches, quantities, expiry date and difference.
    /// </summary>
    public class SubProduct
    {
        public SubProduct()
        {
            // Batches start empty so they can be added without a null check.
            Batches = new List<DetailBatch>();
        }
        public long SubProductId { get; set; }
        public string Name { get; set; }

        public decimal Quantity { get; set; }

        public string InternalCode { get; set; }
        public string UnitOfMeasure { get; set; }
        public decimal QuantityProduced { get; set; }
        public decimal QuantityRequired { get; set; }
        /// <summary>
        /// ExpiryDateFormat is stored separately and is not built from this date, so both must be
        /// set to stay in step.
        /// </summary>
        public DateTime ExpiryDate { get; set; }
        public string ExpiryDateFormat { get; set; }
        public string Lote { get; set; }
        /// <summary>
        /// Stored as given, not computed from QuantityRequired and QuantityProduced.
        /// </summary>
        public decimal Difference { get; set; }
        public long WarehouseId { get; set; }
        public long UnitOfMeasureId { get; set; }
        /// <summary>
        /// The constructor fills this, but the setter also accepts null.
        /// </summary>
        public List<DetailBatch> Batches { get; set; }

        #region Helpers
        public string QuantityFormat
        {
            get
            {
                // All quantity texts share the ten-decimal format without trailing zeros.
                return this.Quantity.ToString("#,##0.##########"); 
            }
        }

        public string QuantityProducedFormat
        { 
            get 
            {
                return this.QuantityProduced.ToString("#,##0.##########");
            }
        }

        public string QuantityRequiredFormat
        { 
            get 
            {
                return this.QuantityRequired.ToString("#,##0.##########");
                    }
        }

        public string DifferenceFormat
        {
            get
            {
                // A negative difference keeps its sign, so -2.5 gives "-2.5".
                return this.Difference.ToString("#,##0.##########");
            }
        }

        public Decimal RemainingCEDIS { get; set; }

        public decimal QuantityToProduce { get; set; }
        public string QuantityToProduceFormat
        {
            get
            {
                return this.QuantityToProduce.ToString("#,##0.##########");
            }
        }
        #endregion
    }
}
