/*
 * Carries a production order's header data, its sub-product and ingredient lists, and its source
 * and input warehouses, and derives display values from those fields. ProductionDateFormat always
 * renders ProductionDate, and every button property decides its enabled state or colour only from
 * whether ProductionOrderStatusId equals the Pending constant. Assigning ProductionDateFormat,
 * IsEnabledBtn or ColorBtn does not change what they return, because each getter recomputes from
 * the date or the status. SubProducts and Ingredients are not initialized and start null.
 */
using System;
using System.Collections.Generic;

namespace Evvitro.PO.Backend.Entities.ProductionOrders
{
    public class ProductionOrder
    {
        private string productionDateFormat;
        private bool isEnabledBtn;
        private string colorBtn;
        public Int64 Id { get; set; }
        public Byte ProductionOrderTypeId { get; set; }
        public string ProductionOrderType { get; set; }
        public string ProductionOrderStatus { get; set; }
        public string Description { get; set; }
        public Int32 SubsidiaryId { get; set; }

        public DateTime ProductionDate { get; set; }
        /// <summary>
        /// Separate settable text, not derived from ProductionDate.
        /// </summary>
        public string ProductionDateView { get; set; }
        /// <summary>
        /// Zero-padded year-month-day taken from ProductionDate whatever value was last assigned.
        /// </summary>
        public string ProductionDateFormat
        {
            get
            {
                return this.ProductionDate.ToString("yyyy-MM-dd");
            }
            set
            {
                this.productionDateFormat = value;
            }
        }
        public int ProducerId { get; set; }
        public byte ProductionOrderStatusId { get; set; }

        public bool IsSearchDeep { get; set; }
        public string CreatedBy { get; set; }
        public string Subsidiary { get; set; }

        public List<SubProduct> SubProducts { get; set; }
        public List<Ingredient> Ingredients { get; set; }

        public long WarehouseId { get; set; }
        public string Warehouse { get; set; }

        public long WarehouseInputId { get; set; }
        public string WarehouseInput { get; set; }

        /// <summary>
        /// True only for the Pending status; any other status id disables the button.
        /// </summary>
        public bool IsEnabledBtn
        {
            get
            {
                if (this.ProductionOrderStatusId == (byte)ProductionOrdersStatusConstants.Pending)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                isEnabledBtn = value;
            }
        }
        /// <summary>
        /// Strong blue for Pending and pale blue otherwise, as hex colour strings.
        /// </summary>
        public string ColorBtn
        {
            get
            {
                if (this.ProductionOrderStatusId == (byte)ProductionOrdersStatusConstants.Pending)
                {
                    return "#3778d4"; // blue
                }
                else
                {
                    return "#93aaf5";
                }
            }
            set
            {
                colorBtn = value;
            }
        }
        /// <summary>
        /// Same Pending test, giving a strong green or a pale green.
        /// </summary>
        public string ColorBtnClose
        {
            get
            {
                if (this.ProductionOrderStatusId == (byte)ProductionOrdersStatusConstants.Pending)
                {
                    return "#19c764"; // green
                }
                else
                {
                    return "#c5edd7";
                }
            }
        }

        /// <summary>
        /// Same Pending test, giving a dark grey or a light grey.
        /// </summary>
        public string ColorBtnCancel
        {
            get
            {
                if (this.ProductionOrderStatusId == (byte)ProductionOrdersStatusConstants.Pending)
                {
                    return "#6e6d6d"; // black
                }
                else
                {
                    return "#c9c9c9";
                }
            }
        }
    }
}
