/*
 * Describes one raw material that a production order requires, with its required quantity and
 * stock. It derives display text and a shortage flag from two status strings: Status joins
 * StatusConversion and StatusStock, and IsNotEnoughInventory is true whenever that joined text is
 * not empty.
 */
using System;

namespace Evvitro.PO.Backend.Entities.ProductionOrders
{
    public class Ingredient
    {
        private string status;
        #region Helpers
        public string QuantityRequiredFormat
        {
            get
            {
                // Group separators and up to ten decimals with trailing zeros dropped, e.g.
                // 1234.5000 gives "1,234.5".
                return this.QuantityRequired.ToString("#,##0.##########");
            }
        }

        public string StockFormat
        {
            get
            {
                return this.Stock.ToString("0.00");
            }
        }

        /// <summary>
        /// True for any non-empty Status, so a conversion message alone also counts as a shortage.
        /// </summary>
        public bool IsNotEnoughInventory
        {
            get
            {
                return !string.IsNullOrEmpty(this.Status);
            }
        }
        #endregion
        public long RawMaterialId { get; set; }
        public string NameMaterial { get; set; }

        public string InternalCode { get; set; }
        public string UnitOfMeasure { get; set; }
        public long UnitOfMeasureIdPrimary { get; set; }
        public Byte ProductTypeId { get; set; }
        public string ProductType { get; set; }
        public decimal QuantityRequired { get; set; }

        public decimal Stock { get; set; }
        public string StatusConversion { get; set; }
        public string StatusStock { get; set; }
        // StatusConversion + "," + StatusStock
        // ej: Falta conversión, Falta inventario
        public string Status {
            // The getter recomputes from the two fields on every read. With StatusConversion empty
            // it returns StatusStock alone, which may be null; otherwise it joins them with a
            // comma, e.g. "A" and null give "A,".
            get {
                if (string.IsNullOrEmpty(this.StatusConversion))
                {
                    return this.StatusStock;
                }
                else 
                {
                    return this.StatusConversion + "," + this.StatusStock;
                }
            } 
            set {
                this.status = value;
            } 
        }
        public long WarehouseId { get; set; }
    }
}
