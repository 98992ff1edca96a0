/*
 * Describes a product's stock in one warehouse through settable quantities and costs. Read-only
 * helpers derive display strings and an average cost from Stock and Balance.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Evvitro.PO.Backend.Entities.Inventory
{
    public class InventoryProduct
    {
        public long Id { get; set; }
        public long ProductId { get; set; }
        public long WarehouseId { get; set; }
        public long UnitOfMeasureId { get; set; }
        public decimal Quantity { get; set; }
        public string WarehouseName { get; set; }
        public string ProductName { get; set; }
        public string ProductCode { get; set; }
        public long DepartmentId { get; set; }
        public string DepartmentName { get; set; }
        public string UnitOfMeasureName { get; set; }
        public decimal UnitCost { get; set; }
        public double Price1 { get; set; }
        public Decimal BudgetedCost { get; set; }
        public double Margin { get; set; }
        public decimal Stock { get; set; }

        /// <summary>
        /// Always two decimals in the current culture, e.g. a Stock of 3.456 gives "3.46".
        /// </summary>
        public string StockFormat
        {
            get
            {
                return this.Stock.ToString("0.00");
            }
        }
        /// <summary>
        /// Balance divided by Stock, e.g. 150 / 4 = 37.5; it returns 0 when either value is zero,
        /// which keeps zero stock from causing a division by zero.
        /// </summary>
        public decimal AverageCost
        {
            get
            {
                if (this.Balance != 0 && this.Stock != 0)
                    return this.Balance / this.Stock;
                else
                    return 0;
            }
        }
        public decimal Balance { get; set; }

        /// <summary>
        /// The "C" format takes the currency symbol and decimals from the current thread culture.
        /// </summary>
        public string BalanceFormat
        {
            get
            {
                return Balance.ToString("C");
            }
        }

        public DateTime InputDate { get; set; }
        public string Batch { get; set; }
    }
}
