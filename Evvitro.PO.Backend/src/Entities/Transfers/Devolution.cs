/*
 * Describes a return linked to a transfer, with source and target subsidiary and warehouse, a
 * date, a status and its detail lines. The constructor creates an empty DevolutionDetails list, so
 * lines can be added right away. DevolutionDateFormat renders the date as yyyy-MM-dd, and
 * TransferReference builds hyphenated text from the warehouse ids and the transfer id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Evvitro.PO.Backend.Entities.Transfers
{
    public class Devolution
    {
        private string devolutionDateFormat;
        public Devolution()
        {
            DevolutionDetails = new List<DevolutionDetail>();
        }
        #region Atributos
        public long Id { get; set; }
        public long TransferId { get; set; }
        public int SourceSubsidiaryId { get; set; }
        public string SourceSubsidiaryName { get; set; }
        public long SourceWarehouseId { get; set; }
        public string SourceWarehouseName { get; set; }
        public int TargetSubsidiaryId { get; set; }
        public string TargetSubsidiaryName { get; set; }
        public long TargetWarehouseId { get; set; }
        public string TargetWarehouseName { get; set; }
        public DateTime DevolutionDate { get; set; }
        public string DevolutionDateFormat
        {
            get
            {
                return this.DevolutionDate.ToString("yyyy-MM-dd");
            }
        }
        public String Description { get; set; }
        /// <summary>
        /// Short status code; unlike Transfer, nothing here maps it to text.
        /// </summary>
        public short Status { get; set; }
        public List<DevolutionDetail> DevolutionDetails { get; set; }
        #endregion

        #region Helpers
        public string TransferReference
        {
            get
            {
                // Joins source warehouse, target warehouse and TransferId with hyphens, e.g. 3, 7
                // and 120 give "3-7-120". The pattern matches Transfer.Reference, but this uses
                // the linked TransferId instead of its own Id.
                return String.Format("{0}-{1}-{2}", this.SourceWarehouseId, this.TargetWarehouseId, this.TransferId);
            }
        }
        #endregion

        #region Classes
        /// <summary>
        /// Nested line type holding quantity, product, presentation, total cost, batch and codes
        /// for each returned item.
        /// </summary>
        public class DevolutionDetail
        {
            public long Id { get; set; }
            public decimal Quantity { get; set; }
            public long ProductId { get; set; }
            public string ProductName { get; set; }
            public long PresentationId { get; set; }
            public string PresentationName { get; set; }
            public decimal TotalCost { get; set; }
            public string Batch { get; set; }
            public string InternalCode { get; set; }
            public string BarCodePresentation { get; set; }
        }
        #endregion
    }
}
