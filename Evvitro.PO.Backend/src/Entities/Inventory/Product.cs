/*
 * Flat product model holding catalogue data (codes, type, department, subsidiary, unit), costs and
 * taxes, stock levels for a warehouse, ordering quantities, pricing flags and its presentations.
 * Name fields such as DepartmentName sit beside the matching ids.
 */
using System.Collections.Generic;

namespace Evvitro.PO.Backend.Entities.Inventory
{
    public class Product
    {
        public long Id { get; set; }

        public string InternalCode { get; set; }

        public string Name { get; set; }

        public long UnitOfMeasureId { get; set; }

        public short ProductTypeId { get; set; }

        public long DepartmentId { get; set; }

        public int SubsidiaryId { get; set; }

        public bool Active { get; set; }

        public decimal BudgetedCost { get; set; }

        public bool WithTax { get; set; }

        public decimal Performance { get; set; }

        public decimal CedisCost { get; set; }

        public string DepartmentName { get; set; }

        public string ProductTypeName { get; set; }

        public string UnitOfMeasureName { get; set; }

        public decimal Quantity { get; set; }

        public decimal UnitCost { get; set; }

        public long SupplierId { get; set; }

        public decimal Stock { get; set; }

        public decimal Maxinum { get; set; }

        public decimal Mininum { get; set; }

        public long WarehouseId { get; set; }

        public decimal Balance { get; set; }

        public string Description { get; set; }

        public string SubsidiaryName { get; set; }

        public int FinalInventoryType { get; set; }

        public decimal IEPS { get; set; }

        /// <summary>
        /// A plain id; nothing here checks it against the presentationList entries or their Default
        /// flags.
        /// </summary>
        public long DefaultPresentationId { get; set; }

        public decimal QuantityUM { get; set; }

        public decimal SuggestedQuantity { get; set; }

        /// <summary>
        /// IsPriceRange and IsPriceByPresentation are ints, not bools; nothing here limits them to
        /// 0 or 1.
        /// </summary>
        public int IsPriceRange { get; set; }

        public decimal PriceMinUM { get; set; }

        public decimal PriceMaxUM { get; set; }

        public int IsPriceByPresentation { get; set; }
        
        /// <summary>
        /// Not initialised, so it stays null until assigned, unlike
        /// MatrixInputsByProduct.ListInput.
        /// </summary>
        public List<PresentationProduct> presentationList { get; set; }
    }
}
