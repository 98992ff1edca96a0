/*
 * Shows one sub-product of a transfer with its batches in a grid, and lets the user change each
 * batch's produced quantity by one with plus and minus buttons, or to any value through an edit
 * dialog. The window changes the sub-product it was given in place: its Batches list, its
 * Quantity, its Content and the quantity label. Plus and minus both go through ProcessDetailBatch,
 * which moves the batch and the total together by one. The edit path instead sets the batch
 * directly and recomputes Quantity as the sum of all batches. A batch that would drop from one to
 * zero, or is edited to zero, is removed only after the user confirms.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using RALVEVEL.Common.ExceptionManagement;
using static Evvitro.PO.Backend.Context;
using System.Windows.Controls;
using RALVEVEL.Common;
using Evvitro.PO.Backend.Entities.ProductionOrders;
using Evvitro.PO.Backend.Repositories;
using RALVEVEL.Common.Windows;
using Evvitro.PO.GUI.WindowUC;
using Evvitro.PO.Backend.Models.Inventory;
using Evvitro.PO.Backend.Entities.Transfers;

namespace Evvitro.PO.GUI.TransferWindowUC
{
    public partial class SubProductTransferDetail : Window
    {
        private Window _parent;
        TransferRepository _transferRepository;
        TransferService _transferService;

        /// <summary>
        /// Found once through Window.GetWindow and then cached; it is the owner of every dialog and
        /// warning this window shows.
        /// </summary>
        Window parent
        {
            get { if (_parent == null) _parent = Window.GetWindow(this); return _parent; }
            set { _parent = value; }
        }

        public SubProductTransfer _SubProductTransfer { get; set; }
        public string WarehouseIdSourceSelected { get; set; }
        public string SubsidiaryIdDestinationSelected { get; set; }
        public List<SubProductTransfer> _SubProductsTransfer { get; set; }

        /// <summary>
        /// Created on first read unless a value was assigned first.
        /// </summary>
        public TransferRepository transferRepository
        {
            get { if (_transferRepository == null) _transferRepository = new TransferRepository(); return _transferRepository; }
            set { _transferRepository = value; }
        }

        public TransferService transferService
        {
            get { if (_transferService == null) _transferService = new TransferService(); return _transferService; }
            set { _transferService = value; }
        }

        /// <summary>
        /// The arguments are stored before InitializeComponent because Window_Loaded reads
        /// _SubProductTransfer, so it must be set by the time the window loads.
        /// </summary>
        public SubProductTransferDetail(SubProductTransfer subProductTransfer, string warehouseIdSourceSelected, string subsidiaryIdDestinationSelected, List<SubProductTransfer> subProductsTransfer)
        {
            _SubProductTransfer = subProductTransfer;
            WarehouseIdSourceSelected = warehouseIdSourceSelected;
            SubsidiaryIdDestinationSelected = subsidiaryIdDestinationSelected;
            _SubProductsTransfer = subProductsTransfer;

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(TopBar, User.Name, Subsidiary.Name);

                lbName.Content = _SubProductTransfer.Name;
                lbQuantity.Content = _SubProductTransfer.QuantityFormat;
                // The grid is bound to the caller's own Batches list, so any removal or quantity
                // change made here changes that list itself.
                dgBatches.ItemsSource = _SubProductTransfer.Batches;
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
                if (dgBatches.SelectedItem == null) return;

                var batchSelected = (DetailBatch)dgBatches.SelectedItem;
                // Batches are matched by name with case ignored, so a row "L01" finds an entry
                // "l01"; if several match, the first is used.
                var itemSelected = _SubProductTransfer.Batches.Where(c => c.Batch.ToLower() == batchSelected.Batch.ToLower()).FirstOrDefault();

                // At a quantity of one, a minus click asks before removing the batch. Declining
                // leaves everything unchanged; confirming removes the row and still goes on to the
                // decrement below.
                if (itemSelected.QuantityProduced == 1)
                {
                    var msg = new Message_Window("Estás seguro que deseas eliminar el detalle de la lista?", MessageType.Question, parent);

                    if (msg.ShowDialog() == true)
                    {
                        _SubProductTransfer.Batches.Remove(itemSelected);
                        // ItemsSource is cleared before the same list is set again so the grid
                        // rebuilds its rows; assigning the same reference alone would not refresh
                        // them.
                        dgBatches.ItemsSource = null;
                        dgBatches.ItemsSource = _SubProductTransfer.Batches;
                    }
                    else
                        return;
                }

                ProcessDetailBatch(itemSelected, false);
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
                if (dgBatches.SelectedItem == null) return;

                var batchSelected = (DetailBatch)dgBatches.SelectedItem;
                var itemSelected = _SubProductTransfer.Batches.Where(c => c.Batch.ToLower() == batchSelected.Batch.ToLower()).FirstOrDefault();

                ProcessDetailBatch(itemSelected, true);
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Moves the batch's QuantityProduced and the sub-product's Quantity by one in the same
        /// direction, so a total that matched the sum of the batches keeps matching it. No bound is
        /// checked here; btnMinus_Click handles the step from one to zero before it calls this
        /// method.
        /// </summary>
        public void ProcessDetailBatch(DetailBatch detailBatch, bool isPlus)
        {
            try
            {
                if (isPlus)
                {
                    detailBatch.QuantityProduced++;
                    _SubProductTransfer.Quantity++;
                }
                else
                {
                    detailBatch.QuantityProduced--;
                    _SubProductTransfer.Quantity--;
                }

                // Content is Quantity times Units, followed by the unit of measure: Quantity 3,
                // Units 5 and "kg" give "15 kg".
                _SubProductTransfer.Content = (_SubProductTransfer.Quantity * _SubProductTransfer.Units).ToString() + " " + _SubProductTransfer.UnitOfMeasure;
                lbQuantity.Content = _SubProductTransfer.QuantityFormat;

                UtilWindowUC.Alert("scannerBeep");

                dgBatches.ItemsSource = null;
                dgBatches.ItemsSource = _SubProductTransfer.Batches;
            }
            catch (Exception ex)
            {
                // The spinner is stopped on failure so the grid is not left in a loading state
                // behind the warning.
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnEditES_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var itemSelected = (DetailBatch)dgBatches.SelectedItem;

                if (itemSelected == null) return;

                if (_SubProductTransfer.Batches.Exists(c => c.Batch.ToLower() == itemSelected.Batch.ToLower()))
                {
                    var itemOrigin = _SubProductTransfer.Batches.Find(c => c.Batch.ToLower() == itemSelected.Batch.ToLower());

                    // The dialog edits a copy that holds only Batch and QuantityProduced, so
                    // cancelling it leaves the listed batch untouched.
                    var detailBatch = new DetailBatch() { Batch = itemOrigin.Batch, QuantityProduced = itemOrigin.QuantityProduced };

                    var editQuantity = new EditQuantity(detailBatch, MessageType.Question, parent);

                    if (editQuantity.ShowDialog() == true)
                    {
                        // An edit to zero asks whether to remove the batch. Declining throws away
                        // the whole edit; confirming removes the batch and still writes the zero
                        // to the removed entry.
                        if (detailBatch.QuantityProduced == 0)
                        {
                            var msg = new Message_Window("Estás seguro que deseas eliminar el detalle de la lista?", MessageType.Question, parent);

                            if (msg.ShowDialog() == true)
                            {
                                _SubProductTransfer.Batches.Remove(itemOrigin);
                                dgBatches.ItemsSource = null;
                                dgBatches.ItemsSource = _SubProductTransfer.Batches;
                            }
                            else
                                return;
                        }

                        itemOrigin.QuantityProduced = detailBatch.QuantityProduced;
                        // Unlike plus and minus, the total is rebuilt from all remaining batches:
                        // batches of 2 and 4 give a Quantity of 6, whatever it was before.
                        var quantitySum = _SubProductTransfer.Batches.Sum(x => x.QuantityProduced);
                        _SubProductTransfer.Quantity = quantitySum;
                        _SubProductTransfer.Content = (_SubProductTransfer.Quantity * _SubProductTransfer.Units).ToString() + " " + _SubProductTransfer.UnitOfMeasure;
                        lbQuantity.Content = _SubProductTransfer.QuantityFormat;

                        UtilWindowUC.Alert("scannerBeep");

                        dgBatches.ItemsSource = null;
                        dgBatches.ItemsSource = _SubProductTransfer.Batches;
                    }
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
    }
}
