/*
 * Holds one batch line of a production order: the quantities produced, scanned and still to
 * produce, the transfer detail, presentation and sub-product it links to, current stock, and the
 * user and date of the operation. The read-only properties derive display text and a shortage flag
 * from these stored values on every read. They therefore reflect any setter change at once.
 */
using System;

namespace Evvitro.PO.Backend.Entities.ProductionOrders
{
    /// <summary>
    /// Production batch with produced, scanned and to-produce quantities, stock and presentation.
    /// </summary>
    public class DetailBatch
    {
        public DetailBatch() {
            // Stock shortage is only reported after the transfer has been sent.
            this.IsTransferHasBeenSent = false;
        }

        public string Batch { get; set; }
        public decimal QuantityProduced { get; set; }

        /// <summary>
        /// The pattern groups thousands, keeps at least one integer digit and shows up to ten
        /// decimals with trailing zeros dropped, using the current culture's separators; with
        /// English separators 1234.50 gives "1,234.5" and 0 gives "0".
        /// </summary>
        public string QuantityProducedFormat
        {
            get
            {
                return this.QuantityProduced.ToString("#,##0.##########");
            }
        }

        public string QuantityScannedFormat
        {
            get
            {
                return this.QuantityScanned.ToString("#,##0.##########");
            }
        }
        public decimal TotalCost { get; set; }
        public decimal QuantityScanned { get; set; }
        public long TransferDetailId { get; set; }
        public String BarCode { get; set; }
        public decimal Units { get; set; }
        public long PresentationId { get; set; }
        public string StatusStock { get; set; }
        public decimal StockCurrent { get; set; }
        public bool IsTransferHasBeenSent { get; set; }

        #region Helpers
        /// <summary>
        /// With the transfer sent, produced 12 against stock 10 gives true; before it is sent the
        /// result is false whatever the quantities.
        /// </summary>
        public bool IsNotEnoughInventory
        {
            get
            {
                // Compares produced quantity with stock directly, while SubProductTransfer
                // multiplies by Units first.
                return IsTransferHasBeenSent && this.QuantityProduced > this.StockCurrent;
            }
        }

        public string UnitOfMeasure { get; set; }

        /// <summary>
        /// Content moved, e.g. 4 produced at 5 units each gives 20.
        /// </summary>
        public decimal ContentUnitsToTransfer
        {
            get
            {
                return this.QuantityProduced * this.Units;
            }
        }

        public string ContentUnitsToTransferText
        {
            get
            {
                // For example, 20 with unit "kg" gives "20 kg"; a null unit leaves the number
                // followed by a trailing space.
                return this.ContentUnitsToTransfer.ToString("#,##0.##########") + " " + this.UnitOfMeasure;
            }
        }
        #endregion

        public string PresentationName { get; set; }
        public long SubProductId { get; set; }
        public long UserId { get; set; }
        public string UserName { get; set; }
        public DateTime OperationDate { get; set; }
        public Decimal QuantityToProduce { get; set; }
        public string QuantityToProduceFormat
        {
            get
            {
                return this.QuantityToProduce.ToString("#,##0.##########");
            }
        }
    }
}
