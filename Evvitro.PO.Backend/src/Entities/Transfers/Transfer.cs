/*
 * Describes a stock transfer between a source and a target subsidiary and warehouse, with its
 * detail lines, per-cost lines, totals and status. Read-only helpers turn these fields into status
 * text, a reference string, and enabled flags and colours for action buttons. The constructor
 * creates both detail lists empty. The button helpers compare Status with TransferStatus members,
 * while StatusDescription maps the raw numbers 1 to 5 itself, and only when IsTransferExisting is
 * true. The nested classes hold per-product lines, per-cost lines and a per-date summary row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Evvitro.PO.Backend.Entities.Transfers
{
    public class Transfer
    {
        public Transfer()
        {
            TransferDetails = new List<TransferDetail>();
            TransferDetailByProductCosts = new List<TransferDetailByProductCost>();
        }
        #region Atributos
        public long Id { get; set; }
        public int SourceSubsidiaryId { get; set; }
        public string SourceSubsidiaryName { get; set; }
        public long SourceWarehouseId { get; set; }
        public string SourceWarehouseName { get; set; }
        public int TargetSubsidiaryId { get; set; }
        public string TargetSubsidiaryName { get; set; }
        public long TargetWarehouseId { get; set; }
        public string TargetWarehouseName { get; set; }
        public DateTime TransferDate { get; set; }
        /// <summary>
        /// Zero-padded year-month-day taken from TransferDate.
        /// </summary>
        public string TransferDateFormat
        {
            get
            {
                return this.TransferDate.ToString("yyyy-MM-dd");
            }
        }
        public String TransferDraftStatusDescription { get; set; }
        /// <summary>
        /// When IsTransferExisting is false it returns the draft text as-is. Otherwise it maps
        /// codes 1 to 5 to fixed Spanish labels, e.g. Status 3 gives "Exitosa", and any other code,
        /// including 0, gives an empty string.
        /// </summary>
        public string StatusDescription
        {
            get
            {
                if (!this.IsTransferExisting) return this.TransferDraftStatusDescription;
                switch (Status)
                {
                    case 1:
                        return "En proceso";
                    case 2:
                        return "Rechazada";
                    case 3:
                        return "Exitosa";
                    case 4:
                        return "Cancelada";
                    case 5:
                        return "Aceptada con devoluciones";
                    default:
                        return "";
                }
            }
        }
        public String Description { get; set; }
        /// <summary>
        /// Read as a raw number by StatusDescription and against TransferStatus members by the
        /// button helpers.
        /// </summary>
        public short Status { get; set; }
        public int Issuer_UserId { get; set; }
        public string Issuer_UserName { get; set; }
        public string Receiver_UserName { get; set; }
        public List<TransferDetail> TransferDetails { get; set; }
        public List<TransferDetailByProductCost> TransferDetailByProductCosts { get; set; }
        public decimal TotalCostTransfer { get; set; }
        public decimal TotalCostTransferWithProfitMargin { get; set; }
        public decimal TotalDiscounted { get; set; }
        public Byte TransferTypeId { get; set; }
        public bool IsTransferExisting { get; set; }
        #endregion
        #region Helpers
        /// <summary>
        /// Joins the source warehouse id, the target warehouse id and this transfer's Id with
        /// hyphens, e.g. 3, 7 and 120 give "3-7-120"; an unsaved transfer with Id 0 ends in "-0".
        /// </summary>
        public string Reference
        {
            get
            {
                return String.Format("{0}-{1}-{2}", this.SourceWarehouseId, this.TargetWarehouseId, this.Id);
            }
        }

        /// <summary>
        /// Enabled only when Status equals TransferStatus.Pended.
        /// </summary>
        public bool IsEnabledBtn
        {
            get
            {
                if (this.Status == (short)TransferStatus.Pended)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Each colour helper mirrors its IsEnabled twin, giving strong blue when the condition
        /// holds and pale blue otherwise.
        /// </summary>
        public string ColorBtn
        {
            get
            {
                if (this.Status == (short)TransferStatus.Pended)
                    return "#3778d4";
                return "#93aaf5";
            }
        }
        /// <summary>
        /// Cancel is allowed for both Pended and Draft.
        /// </summary>
        public bool IsEnabledBtnCancel
        {
            get
            {
                if (this.Status == (short)TransferStatus.Pended || this.Status == (short)TransferStatus.Draft)
                    return true;
                return false;
            }
        }
        public string ColorBtnCancel
        {
            get
            {
                if (this.Status == (short)TransferStatus.Pended || this.Status == (short)TransferStatus.Draft)
                    return "#3778d4";
                return "#93aaf5";
            }
        }
        /// <summary>
        /// View, PDF and XLS share one rule: enabled when Status is numerically greater than Draft.
        /// The numeric order of TransferStatus members therefore decides which statuses pass.
        /// </summary>
        public bool IsEnabledBtnView
        {
            get
            {
                if (this.Status > (short)TransferStatus.Draft)
                    return true;
                return false;
            }
        }
        public string ColorBtnView
        {
            get
            {
                if (this.Status > (short)TransferStatus.Draft)
                    return "#3778d4";
                return "#93aaf5";
            }
        }
        public bool IsEnabledBtnPDF
        {
            get
            {
                if (this.Status > (short)TransferStatus.Draft)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Red pair for PDF, with the strong shade when enabled.
        /// </summary>
        public string ColorBtnPDF
        {
            get
            {
                if (this.Status > (short)TransferStatus.Draft)
                    return "#eb1000";
                return "#fc8279";
            }
        }
        public bool IsEnabledBtnXLS
        {
            get
            {
                if (this.Status > (short)TransferStatus.Draft)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Green pair for XLS, with the strong shade when enabled.
        /// </summary>
        public string ColorBtnXLS
        {
            get
            {
                if (this.Status > (short)TransferStatus.Draft)
                    return "#217346";
                return "#77bd96";
            }
        }
        /// <summary>
        /// Depends on IsTransferExisting, not on Status, so only transfers that do not yet exist
        /// can be edited.
        /// </summary>
        public bool IsEnabledBtnEdit
        {
            get
            {
                if (!this.IsTransferExisting)
                    return true;
                return false;
            }
        }
        public string ColorBtnEdit
        {
            get
            {
                if (!this.IsTransferExisting)
                    return "#3778d4";
                return "#93aaf5";
            }
        }
        public string PurchaseOrderReference { get; set; }
        #endregion

        #region Classes
        /// <summary>
        /// One product line of the transfer with quantity, cost, profit-margin cost, discount,
        /// batch and codes.
        /// </summary>
        public class TransferDetail
        {
            public long Id { get; set; }
            public decimal Quantity { get; set; }
            public long ProductId { get; set; }
            public string ProductName { get; set; }
            public long PresentationId { get; set; }
            public string PresentationName { get; set; }
            public decimal TotalCost { get; set; }

            public decimal TotalCostWithProfitMargin { get; set; }
            public decimal TotalDiscount { get; set; }
            public short ProductTypeId { get; set; }
            public long UnitOfMeasureId { get; set; }
            public string InternalCode { get; set; }
            public string Batch { get; set; }
            public string BarCodePresentation { get; set; }
            #region Helpers
            /// <summary>
            /// Group separators and up to ten decimals with trailing zeros dropped, e.g. 2.5000
            /// gives "2.5".
            /// </summary>
            public string QuantityFormat
            {
                get
                {
                    return this.Quantity.ToString("#,##0.##########");
                }
            }
            #endregion
        }

        /// <summary>
        /// Per-cost line with quantity and product plus Cost, CostWithProfitMargin, TotalImport,
        /// Discount and customs data. InputId is nullable, so a line need not reference an input.
        /// </summary>
        public class TransferDetailByProductCost
        {
            public long Id { get; set; }
            public decimal Quantity { get; set; }
            public long ProductId { get; set; }
            public string ProductName { get; set; }
            public long PresentationId { get; set; }
            public string PresentationName { get; set; }
            public decimal Cost { get; set; }
            public decimal CostWithProfitMargin { get; set; }
            public decimal TotalImport { get; set; }
            public decimal Discount { get; set; }
            public long UnitOfMeasureId { get; set; }
            public long? InputId { get; set; }
            public string Custom{ get; set; }
            public string CustomsClearanceNumber { get; set; }
            public DateTime? DateCustomsClearance { get; set; }
            #region Helpers
            public string QuantityFormat
            {
                get
                {
                    return this.Quantity.ToString("#,##0.##########");
                }
            }
            #endregion
        }

        /// <summary>
        /// Summary row with a transfer id, subsidiary names, a department code and a total cost.
        /// </summary>
        public class TransfersByDate
        {
            public long TransferId { get; set; }
            public string SourceSubsidiary{ get; set; }
            public string TargetSubsidiary { get; set; }
            public string DepartmentCode { get; set; }
            public decimal TotalCost { get; set; }
        }
        #endregion

    }
}
