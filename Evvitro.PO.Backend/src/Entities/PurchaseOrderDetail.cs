/*
 * Describes one purchase order line with product, supplier, presentation, warehouse and cost data,
 * and derives helper values from its quantities. StockPct places Stock within the Minimun–Maximun
 * range as a percentage. Diference compares QuantityInUM with Quantity, and Amount and Receivable
 * price each of those two quantities at UnitCostOrigen.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Evvitro.PO.Backend.Entities
{
    public class PurchaseOrderDetail
    {
        public int Id { get; set; }
        public string InternalCode { get; set; }
        public string ProductName { get; set; }
        public long UnitOfMeasureId { get; set; }
        public string UnitOfMeasureName { get; set; }
        public decimal Quantity { get; set; }
        public long ProductId { get; set; }
        public long SupplierId { get; set; }
        public string SupplierName { get; set; }
        public decimal Stock { get; set; }
        public decimal Minimun { get; set; }
        public decimal Maximun { get; set; }
        public decimal UnitCost { get; set; }
        public decimal TotalCost { get; set; }
        public long PresentationId { get; set; }
        public string PresentationName { get; set; }
        public decimal PresentationContent { get; set; }
        public long DepartmentId { get; set; }
        public int SubsidiaryId { get; set; }
        public int WarehouseId { get; set; }
        public int PurchaseOrderId { get; set; }
        public DateTime PurchaseOrderDate { get; set; }
        public int IssuerUserId { get; set; }
        public decimal TotalPurchase { get; set; }
        public string WarehouseName { get; set; }
        public decimal CedisCost { get; set; }
        public decimal QuantityInUM { get; set; }
        public string UMName { get; set; }
        public decimal UnitCostOrigen { get; set; }
        public string Barcode { get; set; }
        public bool Indicted { get; set; }

        #region HELPERS

        /// <summary>
        /// Gives how far Stock lies from Minimun toward Maximun, e.g. Stock 30 with limits 10 and
        /// 50 gives 20 * 100 / 40 = 50. Zero stock gives 0, and when both limits are zero it
        /// returns the raw Stock rather than a percentage.
        /// </summary>
        public decimal StockPct
        {
            get
            {
                if (this.Stock == 0) return 0;
                if (this.Maximun == 0 && this.Minimun == 0)
                   return this.Stock;
                // Equal limits would make the range zero, so it divides by Minimun instead, e.g.
                // Stock 15 with both limits at 10 gives 50. Both limits being zero is already
                // handled above, so Minimun is non-zero here.
                if (this.Maximun == this.Minimun)
                    return (this.Stock - this.Minimun) * 100 / this.Minimun;
                return (this.Stock - this.Minimun) * 100 / (this.Maximun - this.Minimun);
            }
        }
        /// <summary>
        /// Fixed at 10 and independent of every field.
        /// </summary>
        public decimal YellowMargin
        {
            get
            {
                return 10;
            }
        }
        /// <summary>
        /// Positive when QuantityInUM exceeds Quantity, e.g. 12 - 10 = 2.
        /// </summary>
        public decimal Diference
        {
            get
            {
                return this.QuantityInUM - this.Quantity;
            }
        }

        public decimal Amount
        {
            get
            {
                return this.Quantity * this.UnitCostOrigen;
            }
        }

        /// <summary>
        /// Prices QuantityInUM where Amount prices Quantity, e.g. 12 × 5 = 60 against 10 × 5 = 50.
        /// </summary>
        public decimal Receivable
        {
            get
            {
                return this.QuantityInUM * this.UnitCostOrigen;
            }
        }
        #endregion
    }
}
