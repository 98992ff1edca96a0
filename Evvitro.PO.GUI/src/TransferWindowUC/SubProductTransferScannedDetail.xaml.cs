/*
 * Shows one sub-product of a transfer or a return with its batches, and lets the user set how many
 * units of each batch were scanned, either with plus and minus buttons or through an edit dialog.
 * Each batch's QuantityScanned is held between zero and its QuantityProduced. A value outside that
 * range sounds an error alert, and a value above it also shows a warning that states the limit.
 * When a scanned count changes, Quantity follows it and Content is repriced as a per-unit cost
 * times Quantity. The IsDevolution flag picks TotalCost or TotalCostWithProfitMargin as that cost,
 * and it also picks the wording of the warning.
 */
using System;
using System.Linq;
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
    public partial class SubProductTransferScannedDetail : Window
    {
        private Window _parent;

        /// <summary>
        /// Found once through Window.GetWindow and then cached; it is the owner of every dialog and
        /// warning here.
        /// </summary>
        Window parent
        {
            get { if (_parent == null) _parent = Window.GetWindow(this); return _parent; }
            set { _parent = value; }
        }

        public SubProductTransfer _SubProductTransfer { get; set; }
        public bool IsDevolution { get; set; }

        /// <summary>
        /// Both values are kept for the handlers. Window_Loaded reads the sub-product, and
        /// IsDevolution decides the pricing and the warning wording.
        /// </summary>
        public SubProductTransferScannedDetail(SubProductTransfer subProductTransfer, bool isDevolution)
        {
            _SubProductTransfer = subProductTransfer;
            IsDevolution = isDevolution;

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(TopBar, User.Name, Subsidiary.Name);

                lbName.Content = _SubProductTransfer.Name;
                lbQuantity.Content = _SubProductTransfer.QuantityFormat;
                // The grid is bound to the caller's Batches list itself, so scanned counts changed
                // here are changed in that list.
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
                // Matched by batch name with case ignored; the first match is used.
                var itemSelected = _SubProductTransfer.Batches.Where(c => c.Batch.ToLower() == batchSelected.Batch.ToLower()).FirstOrDefault();

                // Zero is the floor: a minus click at zero only sounds the error alert and changes
                // nothing, and the batch is never removed from the list.
                if (itemSelected.QuantityScanned == 0)
                {
                    UtilWindowUC.Alert("scannerIncorrecto");
                    return;
                }

                itemSelected.QuantityScanned--;
                // Quantity drops together with the batch, so it stays the sum of the scanned
                // counts if it was before.
                _SubProductTransfer.Quantity--;
                lbQuantity.Content = _SubProductTransfer.QuantityFormat;

                // The per-unit cost is the total cost divided by QuantityRequired, then multiplied
                // by the new Quantity: TotalCost 120, QuantityRequired 10 and Quantity 4 give
                // "48.00".
                if (IsDevolution)
                    _SubProductTransfer.Content = (_SubProductTransfer.TotalCost / _SubProductTransfer.QuantityRequired * _SubProductTransfer.Quantity).ToString("0.00");
                else
                    _SubProductTransfer.Content = (_SubProductTransfer.TotalCostWithProfitMargin / _SubProductTransfer.QuantityRequired * _SubProductTransfer.Quantity).ToString("0.00");

                UtilWindowUC.Alert("scannerBeep");

                // The list is cleared first so that setting the same list again makes the grid
                // rebuild its rows.
                dgBatches.ItemsSource = null;
                dgBatches.ItemsSource = _SubProductTransfer.Batches;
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

                // A batch cannot be scanned beyond what was produced for it: with 5 produced and 5
                // scanned, 5 + 1 > 5 rejects the click.
                if (itemSelected.QuantityScanned + 1 > itemSelected.QuantityProduced)
                {
                    UtilWindowUC.Alert("scannerIncorrecto");

                    var batchText = string.Empty;
                    // The batch name is added only when ItemSelected.Id is 0; for any other Id,
                    // the unit of measure is shown in parentheses instead.
                    if (_SubProductTransfer.ItemSelected.Id == 0)
                        batchText = string.IsNullOrEmpty(itemSelected.Batch) ? "" : string.Format(" (lote {0})", itemSelected.Batch);

                    // Quantities get group separators and up to ten decimals, so 1234.5 shows as
                    // "1,234.5" in a culture that uses those separators.
                    Util.ShowWarning("No puede aceptar " + (itemSelected.QuantityScanned + 1).ToString("#,##0.##########") + " " + _SubProductTransfer.Name + (_SubProductTransfer.ItemSelected.Id != 0 ? " (" + _SubProductTransfer.UnitOfMeasure + ") " : "") + batchText
                        + " debido a que la " + (IsDevolution ? "devolución es de " : "cantidad transferida es de ") + itemSelected.QuantityProduced.ToString("#,##0.##########"), parent);

                    return;
                }

                // A plus click reprices Content as the minus click and an edit do.
                itemSelected.QuantityScanned++;
                // Quantity rises together with the batch, mirroring the minus click.
                _SubProductTransfer.Quantity++;
                lbQuantity.Content = _SubProductTransfer.QuantityFormat;

                if (IsDevolution)
                    _SubProductTransfer.Content = (_SubProductTransfer.TotalCost / _SubProductTransfer.QuantityRequired * _SubProductTransfer.Quantity).ToString("0.00");
                else
                    _SubProductTransfer.Content = (_SubProductTransfer.TotalCostWithProfitMargin / _SubProductTransfer.QuantityRequired * _SubProductTransfer.Quantity).ToString("0.00");

                UtilWindowUC.Alert("scannerBeep");

                dgBatches.ItemsSource = null;
                dgBatches.ItemsSource = _SubProductTransfer.Batches;
            }
            catch (Exception ex)
            {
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

                    var isAggregateProduct = false;
                    // The dialog edits a copy that holds only Batch and QuantityScanned, so
                    // cancelling it leaves the listed batch as it was.
                    var detailBatch = new DetailBatch() { Batch = itemOrigin.Batch, QuantityScanned = itemOrigin.QuantityScanned };

                    var editQuantity = new EditQuantity(detailBatch, MessageType.Question, parent, false, UtilWindowUC.WindowId.SubProductTransferScannedDetail);

                    if (editQuantity.ShowDialog() == true)
                    {
                        // Negative counts are rejected with the error alert only, and no message
                        // is shown.
                        if (detailBatch.QuantityScanned < 0)
                        {
                            UtilWindowUC.Alert("scannerIncorrecto");
                            return;
                        }

                        // This is the same upper bound as the plus button, with the same warning
                        // text. A count of zero is accepted, and the batch then stays in the list.
                        if (detailBatch.QuantityScanned > itemOrigin.QuantityProduced)
                        {
                            UtilWindowUC.Alert("scannerIncorrecto");

                            var batchText = string.Empty;
                            if (_SubProductTransfer.ItemSelected.Id == 0)
                                batchText = string.IsNullOrEmpty(itemOrigin.Batch) ? "" : string.Format(" (lote {0})", itemOrigin.Batch);

                            Util.ShowWarning("No puede aceptar " + detailBatch.QuantityScanned.ToString("#,##0.##########") + " " + _SubProductTransfer.Name + (_SubProductTransfer.ItemSelected.Id != 0 ? " (" + _SubProductTransfer.UnitOfMeasure + ") " : "") + batchText
                                + " debido a que la " + (IsDevolution ? "devolución es de " : "cantidad transferida es de ") + itemOrigin.QuantityProduced.ToString("#,##0.##########"), parent);

                            return;
                        }

                        // This is true when the new scanned value differs from the current one.
                        // Content is repriced then, matching the plus and minus buttons.
                        isAggregateProduct = itemOrigin.QuantityScanned != detailBatch.QuantityScanned;

                        itemOrigin.QuantityScanned = detailBatch.QuantityScanned;
                        // Quantity is rebuilt from every batch's scanned count, so batches at 2
                        // and 3 give 5. This happens even when the value did not change and
                        // Content is not repriced.
                        var quantitySum = _SubProductTransfer.Batches.Sum(x => x.QuantityScanned);
                        _SubProductTransfer.Quantity = quantitySum;
                        lbQuantity.Content = _SubProductTransfer.QuantityFormat;

                        if (isAggregateProduct)
                        {
                            if (IsDevolution)
                                _SubProductTransfer.Content = (_SubProductTransfer.TotalCost / _SubProductTransfer.QuantityRequired * _SubProductTransfer.Quantity).ToString("0.00");
                            else
                                _SubProductTransfer.Content = (_SubProductTransfer.TotalCostWithProfitMargin / _SubProductTransfer.QuantityRequired * _SubProductTransfer.Quantity).ToString("0.00");
                        }

                        // The confirmation beep sounds for every accepted edit, including one that
                        // leaves the count unchanged.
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
