/*
 * Shows the batches of one sub-product chosen for a transfer and lets the user raise or lower a
 * batch's quantity one unit at a time. The constructor takes the sub-product and its transfer
 * context, and Window_Loaded binds the name, formatted quantity and batch grid. The plus and minus
 * handlers find the selected row's batch inside _SubProductTransfer.Batches and pass it to
 * ProcessDetailBatch. That method changes the batch and the sub-product total together, rebuilds
 * the Content text and rebinds the grid. Every change is made on the object the caller passed in,
 * so the caller sees it once this window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALVEVEL.Common;
using System.Windows;
using RALVEVEL.Common.Windows;
using System.Windows.Controls;
using RALVEVEL.Common.Controls;
using RALVEVEL.Common.ExceptionManagement;
using Evvitro.PO.Backend.Entities;
using static Evvitro.PO.Backend.Context;
using Evvitro.PO.Backend.Models.Inventory;
using Evvitro.PO.Backend.Repositories;
using Evvitro.PO.Backend.Entities.ProductionOrders;
using Evvitro.PO.Backend.Entities.Transfers;

namespace Evvitro.PO.GUI.TransferWindowUC
{
    public partial class SubProductTransferSuggestedDetail : Window
    {
        /// <summary>
        /// Owner for warnings and dialogs, filled in lazily by the parent property.
        /// </summary>
        private Window _parent;
        private Backend.Models.Inventory.TransferService _transferService;
        private Backend.Repositories.TransferRepository _transferRepository;
        /// <summary>
        /// The sub-product under edit; its Batches list, Quantity and Content are changed directly
        /// by this window.
        /// </summary>
        public Backend.Entities.Transfers.SubProductTransfer _SubProductTransfer { get; set; }
        public string WarehouseIdSourceSelected { get; set; }
        public string SubsidiaryIdDestinationSelected { get; set; }
        public List<Backend.Entities.Transfers.SubProductTransfer> _SubProductsTransfer { get; set; }
        /// <summary>
        /// Compared with TransferType.TRASPASO to decide how a grid row is matched back to a batch.
        /// </summary>
        public string TransferTypeId { get; set; }
        /// <summary>
        /// Resolved through Window.GetWindow on first read and cached after that, unless a value is
        /// assigned first.
        /// </summary>
        private Window parent
        {
            get
            {
                if (this._parent == null)
                {
                    this._parent = Window.GetWindow(this);
                }
                return this._parent;
            }
            set { this._parent = value; }
        }
        /// <summary>
        /// Created on first access unless a caller assigns one beforehand.
        /// </summary>
        public Backend.Models.Inventory.TransferService transferService
        {
            get
            {
                if (this._transferService == null)
                {
                    this._transferService = new Backend.Models.Inventory.TransferService();
                }
                return this._transferService;
            }
            set { this._transferService = value; }
        }
        public Backend.Repositories.TransferRepository transferRepository
        {
            get
            {
                if (this._transferRepository == null)
                {
                    this._transferRepository = new Backend.Repositories.TransferRepository();
                }
                return this._transferRepository;
            }
            set { this._transferRepository = value; }
        }


        /// <summary>
        /// transferTypeId is "1" when omitted; the context is stored first and the data is bound
        /// later, in Window_Loaded.
        /// </summary>
        public SubProductTransferSuggestedDetail(Backend.Entities.Transfers.SubProductTransfer subProductTransfer, string warehouseIdSourceSelected, string subsidiaryIdDestinationSelected, List<Backend.Entities.Transfers.SubProductTransfer> subProductsTransfer, string transferTypeId = "1")
        {
            this._SubProductTransfer = subProductTransfer;
            this.WarehouseIdSourceSelected = warehouseIdSourceSelected;
            this.SubsidiaryIdDestinationSelected = subsidiaryIdDestinationSelected;
            this._SubProductsTransfer = subProductsTransfer;
            this.TransferTypeId = transferTypeId;
            InitializeComponent();
        }



        #region Events

        /// <summary>
        /// Fills the top bar with the current user and subsidiary from Backend.Context, then shows
        /// the sub-product and its batches.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(this.TopBar, Backend.Context.User.Name, Backend.Context.Subsidiary.Name);

                this.lbName.Content = this._SubProductTransfer.Name;
                this.lbQuantity.Content = this._SubProductTransfer.QuantityFormat;
                this.dgBatches.ItemsSource = this._SubProductTransfer.Batches;
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnMinus_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a selected row the click does nothing.
                if(this.dgBatches.SelectedItem == null)
                {
                    return;
                }
                DetailBatch batchSelected = (DetailBatch)this.dgBatches.SelectedItem;
                // The row is looked up again in Batches with case-insensitive comparison and the
                // first match wins: for TRASPASO only the batch name must match, otherwise the bar
                // code must match too, so rows with the same batch but different bar codes stay
                // apart.
                DetailBatch detailBatch = this.TransferTypeId == ((byte)TransferType.TRASPASO).ToString() ?
                    this._SubProductTransfer.Batches.Where(c => c.Batch.ToLower() == batchSelected.Batch.ToLower()).FirstOrDefault() : this._SubProductTransfer.Batches.Where(c => c.Batch.ToLower() == batchSelected.Batch.ToLower() && c.BarCode.ToLower() == batchSelected.BarCode.ToLower()).FirstOrDefault();

                // At a quantity of 1 the user must confirm. On yes the batch leaves the list and
                // the decrement below still runs on it, so Quantity 4 becomes 3 and the row
                // disappears. On no nothing changes.
                if(detailBatch.QuantityProduced == 1)
                {
                    Message_Window message = new Message_Window("Estás seguro que deseas eliminar el detalle de la lista?", MessageType.Confirmation, parent);
                    bool? result = message.ShowDialog();

                    if (result == true)
                    {
                        this._SubProductTransfer.Batches.Remove(detailBatch);
                    }
                    else
                    {
                        return;
                    }
                }

                ProcessDetailBatch(detailBatch, false);
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnPlus_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.dgBatches.SelectedItem == null)
                {
                    return;
                }

                DetailBatch batchSelected = (DetailBatch)this.dgBatches.SelectedItem;
                // Same lookup rule as the minus handler, so both buttons act on the same batch for
                // a given row.
                DetailBatch detailBatch = this.TransferTypeId == ((byte)TransferType.TRASPASO).ToString() ?
                    this._SubProductTransfer.Batches.Where(c => c.Batch.ToLower() == batchSelected.Batch.ToLower()).FirstOrDefault() : this._SubProductTransfer.Batches.Where(c => c.Batch.ToLower() == batchSelected.Batch.ToLower() && c.BarCode.ToLower() == batchSelected.BarCode.ToLower()).FirstOrDefault();

                ProcessDetailBatch(detailBatch, true);
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Moves one batch and the sub-product total by exactly one unit in the same direction, so
        /// Quantity keeps pace with the sum of batch changes.
        /// </summary>
        public void ProcessDetailBatch(DetailBatch detailBatch, bool isPlus)
        {
            try
            {
                if (isPlus)
                {
                    detailBatch.QuantityProduced += 1;
                    this._SubProductTransfer.Quantity += 1;
                }
                else
                {
                    detailBatch.QuantityProduced -= 1;
                    this._SubProductTransfer.Quantity -= 1;
                }

                // Content becomes Quantity times Units, then the unit of measure; for example,
                // Quantity 3 and Units 12 with "kg" give "36 kg".
                this._SubProductTransfer.Content = (this._SubProductTransfer.Quantity * this._SubProductTransfer.Units).ToString() + " " + this._SubProductTransfer.UnitOfMeasure;
                this.lbQuantity.Content = this._SubProductTransfer.QuantityFormat;

                // Audible feedback for each change, the same as for a scan.
                UtilWindowUC.Alert("scannerBeep");
                // Clearing and resetting ItemsSource makes the grid reread the list, showing new
                // quantities and dropping a removed batch.
                this.dgBatches.ItemsSource = null;
                this.dgBatches.ItemsSource = this._SubProductTransfer.Batches;
            }
            catch (Exception ex)
            {
                // Stops the loading spinner so the window stays usable after a failure.
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Changes were already applied to the shared object, so closing needs no save step.
            this.Close();
        }
        #endregion
    }
}
