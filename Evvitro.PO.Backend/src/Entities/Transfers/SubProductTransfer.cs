/*
 * Describes one sub-product within a transfer together with its candidate items, batches and
 * presentations, and derives formatted text and two check flags from its quantities. The
 * constructor creates empty Items, Batches and PresentationProducts lists and sets
 * IsTransferHasBeenSent to false, so the batch-based helpers read an empty list rather than null.
 * Quantity times ContentUnits gives the content to transfer, the batches supply the suggested
 * content and the stock check, and Quantity is compared with QuantityRequired.
 */
using Evvitro.PO.Backend.Entities.Inventory;
using Evvitro.PO.Backend.Entities.ProductionOrders;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Evvitro.PO.Backend.Entities.Transfers
{
    public class SubProductTransfer
    {
        public SubProductTransfer()
        {
            this.Items = new List<Item>();
            Batches = new List<DetailBatch>();
            PresentationProducts = new List<PresentationProduct>();
            IsTransferHasBeenSent = false;
        }
        public long SubProductId { get; set; }
        public string Name { get; set; }
        public Decimal Quantity { get; set; }
        public Decimal QuantityRequired { get; set; }
        public string InternalCode { get; set; }
        public long UnitOfMeasureId { get; set; }
        public string UnitOfMeasure { get; set; }
        public string BarCodePresentation { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public Item ItemSelected { get; set; }
        public List<Item> Items { get; set; }
        public List<DetailBatch> Batches { get; set; }
        public Decimal Units { get; set; }
        public Decimal TotalCost { get; set; }
        /// <summary>
        /// "{0:C}" uses the current culture's currency symbol and decimals.
        /// </summary>
        public string TotalCostFormat
        {
            get
            {
                return string.Format("{0:C}", TotalCost);
            }
        }
        public Decimal TotalCostInformative { get; set; }
        /// <summary>
        /// Plain two decimals without a currency symbol, unlike TotalCostFormat, e.g. 12.3456 gives
        /// "12.35".
        /// </summary>
        public string TotalCostInformativeFormat
        {
            get{
                return string.Format("{0:0.00}", TotalCostInformative);
            }
        }
        public string Content { get; set; }
        /// <summary>
        /// Quantity times ContentUnits followed by the unit, e.g. 3 × 2.5 with "kg" gives "7.5 kg".
        /// </summary>
        public string ContentUnitsToTransferNewText
        {
            get
            {
                return (this.Quantity * this.ContentUnits).ToString("#,##0.##########") + " " + this.UnitOfMeasure;
            }
        }
        /// <summary>
        /// Sums ContentUnitsToTransfer over all batches and prints the sum with default ToString,
        /// so it is not trimmed like the other formats. With no batches it gives "0" followed by a
        /// space and the unit.
        /// </summary>
        public string ContentUnitsToTransferSuggestedText
        {
            get
            {
                return this.Batches.Sum(c => c.ContentUnitsToTransfer).ToString() + " " + this.UnitOfMeasure;
            }
        }
        public Decimal ContentUnits { get; set; }
        public Decimal TotalCostWithProfitMargin { get; set; }
        /// <summary>
        /// Currency-formatted like TotalCostFormat, while the Informative variant below uses plain
        /// two decimals.
        /// </summary>
        public string TotalCostWithProfitMarginFormat
        {
            get
            {
                return string.Format("{0:C}", TotalCostWithProfitMargin);
            }
        }
        public Decimal TotalCostWithProfitMarginInformative { get; set; }
        public string TotalCostWithProfitMarginInformativeFormat
        {
            get
            {
                return string.Format("{0:0.00}", TotalCostWithProfitMarginInformative);
            }
        }
        public long TransferId { get; set; }
        public string QuantityFormat
        {
            get
            {
                return this.Quantity.ToString("#,##0.##########");
            }
        }
        /// <summary>
        /// Group separators and up to ten decimals with trailing zeros dropped, e.g. 1500.250 gives
        /// "1,500.25".
        /// </summary>
        public string QuantityRequiredFormat
        {
            get
            {
                return this.QuantityRequired.ToString("#,##0.##########");
            }
        }
        public List<PresentationProduct> PresentationProducts { get; set; }
        public string UnitsFormat
        {
            get
            {
                return this.Units.ToString("#,##0.##########");
            }
        }
        public Decimal CedisCost { get; set; }
        public bool IsTransferHasBeenSent { get; set; }
        /// <summary>
        /// Checked only once the transfer has been sent, and before that it always returns false.
        /// After sending it is true when any batch's QuantityProduced times Units exceeds
        /// StockCurrent, e.g. 4 × 3 = 12 against 10 in stock.
        /// </summary>
        public bool IsNotEnoughInventory
        {
            get
            {
                if (this.IsTransferHasBeenSent)
                {
                    return this.Batches.Where(c => (c.QuantityProduced * c.Units) > c.StockCurrent).ToList().Count > 0;
                }
                else
                {
                    return false;
                }
            }
        }
        public string PresentationName { get; set; }
        public long PresentationId { get; set; }
        /// <summary>
        /// True when QuantityRequired exceeds Quantity, e.g. 10 required against 8.
        /// </summary>
        public bool IsReceiveLessThanTransfered
        {
            get
            {
                return this.QuantityRequired > this.Quantity;
            }
        }
        public string DepartmentName { get; set; }
    }
}
