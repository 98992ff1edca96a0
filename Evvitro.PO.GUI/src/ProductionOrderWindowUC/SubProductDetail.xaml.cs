/*
 * Shows one sub-item of a production order in a window, with its batches in a grid and their total
 * in a header label, and lets the operator change batch quantities. The plus and minus handlers
 * change one batch and the matching sub-item total by one in the same step. The edit handler works
 * on a copy of the batch, writes one field back, and then rebuilds a total from the batch sums.
 * Context.AllowPartialLoadPO chooses which columns show and which quantity an edit keeps. Each
 * handler changes the passed SubProduct and its Batches in place, and after each change the grid
 * is rebound so it shows the new values.
 */
namespace Evvitro.PO.GUI.ProductionOrderWindowUC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Evvitro.PO.Backend;
    using Evvitro.PO.Backend.Entities.ProductionOrders;
    using Evvitro.PO.GUI.WindowUC;
    using RALVEVEL.Common;
    using RALVEVEL.Common.ExceptionManagement;
    using RALVEVEL.Common.Windows;

    /// <summary>
    /// Interaction logic for SubProductDetail.xaml
    /// </summary>
    public partial class SubProductDetail : Window
    {
        /// <summary>
        /// The sub-item every handler reads and changes in place. Its Batches list and its two
        /// totals are updated together.
        /// </summary>
        public SubProduct _SubProduct { get; set; }

        private Window _parent;
        /// <summary>
        /// Worked out on first use through Window.GetWindow and kept after that. It owns the
        /// confirmation dialogs, the edit dialog and the warning messages.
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
            set
            {
                this._parent = value;
            }
        }

        /// <summary>
        /// The sub-item is stored before InitializeComponent, and Window_Loaded reads it later. It
        /// must not be null by the time the window loads.
        /// </summary>
        public SubProductDetail(SubProduct subProduct)
        {
            this._SubProduct = subProduct;
            InitializeComponent();
        }

        /// <summary>
        /// Event thrown when control is loaded.
        /// </summary>
        /// <param name="sender">Sender object from which event is thrown.</param>
        /// <param name="e">Information about event.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any failure here, including a grid with fewer than seven columns, is published and
            // shown as a warning, and the window stays open.
            try
            {
                Util.SetInformationTopBar(TopBar, Context.User.Name, Context.Subsidiary.Name);
                lbName.Content = this._SubProduct.Name;
                // The header label shows produced plus pending, as every button and edit does.
                lbQuantityProduced.Content = (this._SubProduct.QuantityProduced + this._SubProduct.QuantityToProduce).ToString();
                // In partial-load mode, columns 1 and 3 are hidden, columns 4 to 6 are shown, and
                // column 2 is renamed. Otherwise the reverse holds.
                this.dgBatches.Columns[1].Visibility = Context.AllowPartialLoadPO ? Visibility.Collapsed : Visibility.Visible;
                this.dgBatches.Columns[2].Header = Context.AllowPartialLoadPO ? "Cant. Ingresada" : "Cant. Producida";
                this.dgBatches.Columns[3].Visibility = Context.AllowPartialLoadPO ? Visibility.Collapsed : Visibility.Visible;
                this.dgBatches.Columns[4].Visibility = Context.AllowPartialLoadPO ? Visibility.Visible : Visibility.Collapsed;
                this.dgBatches.Columns[5].Visibility = Context.AllowPartialLoadPO ? Visibility.Visible : Visibility.Collapsed;
                this.dgBatches.Columns[6].Visibility = Context.AllowPartialLoadPO ? Visibility.Visible : Visibility.Collapsed;
                this.dgBatches.ItemsSource = this._SubProduct.Batches;
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        private void btnMinus_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.dgBatches.SelectedItem == null)
                {
                    return;
                }

                // The grid row is matched back to the list by its Batch value, so when values
                // repeat the first match is changed. If nothing matches, detailSelected is null,
                // and the next use throws into the catch below.
                DetailBatch batchSelected = (DetailBatch)this.dgBatches.SelectedItem;
                var detailSelected = this._SubProduct.Batches.Where(c => c.Batch == batchSelected.Batch).FirstOrDefault();
                // Two buttons share this handler. Only the exact name "btnMinusToProduce" picks
                // the pending branch, and any other sender changes the produced quantity.
                if (((Button)sender).Name == "btnMinusToProduce")
                {
                    // Example: a batch with 0 produced and 1 pending would fall to 0 and 0.
                    // Instead the user is offered removal of the whole row.
                    if (detailSelected.QuantityProduced == 0 && detailSelected.QuantityToProduce == 1)
                    {
                        if (new Message_Window("Estás seguro que deseas eliminar el detalle de la lista?", MessageType.Question, this.parent).ShowDialog() == true)
                        {
                            this._SubProduct.Batches.Remove(detailSelected);
                        }
                        else
                        {
                            // On cancel, or when pending is already 0, the method
                            // returns before the total, beep and grid refresh. Nothing has changed
                            // in that case.
                            return;
                        }
                    }
                    else
                    {
                        if (detailSelected.QuantityToProduce > 0)
                        {
                            detailSelected.QuantityToProduce--;
                        }
                        else
                        {
                            return;
                        }
                    }

                    // Reached after a removal as well as after a decrement. A removed batch held
                    // exactly 1 pending, so the sub-item total drops by one in both cases.
                    this._SubProduct.QuantityToProduce--;
                    lbQuantityProduced.Content = (this._SubProduct.QuantityProduced + this._SubProduct.QuantityToProduce).ToString();
                }
                else
                {
                    // A produced value of 1 going to 0 offers removal of the whole batch. That
                    // removal drops the batch's pending quantity from the sub-item's pending total
                    // too. A produced value already at 0 stays there.
                    if (detailSelected.QuantityProduced == 1)
                    {
                        if (new Message_Window("Estás seguro que deseas eliminar el detalle de la lista?", MessageType.Question, this.parent).ShowDialog() == true)
                        {
                            this._SubProduct.QuantityToProduce -= detailSelected.QuantityToProduce;
                            this._SubProduct.Batches.Remove(detailSelected);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else if (detailSelected.QuantityProduced > 0)
                    {
                        detailSelected.QuantityProduced--;
                    }
                    else
                    {
                        return;
                    }

                    // After a removal, this accounts for the single produced unit the removed
                    // batch held.
                    this._SubProduct.QuantityProduced--;
                    // Example: a batch with 1 produced and 3 pending, in a sub-item with 10
                    // produced and 7 pending, is removed. The totals become 9 and 4, and the label
                    // shows 13.
                    lbQuantityProduced.Content = (this._SubProduct.QuantityProduced + this._SubProduct.QuantityToProduce).ToString();
                }

                UtilWindowUC.Alert("scannerBeep");
                // Setting the source to null first makes the grid read the changed list again.
                // Assigning the same list back directly would not refresh the rows.
                this.dgBatches.ItemsSource = null;
                this.dgBatches.ItemsSource = this._SubProduct.Batches;
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, this.parent);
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
                var detailSelected = this._SubProduct.Batches.Where(c => c.Batch == batchSelected.Batch).FirstOrDefault();
                // There is no upper limit. Each click adds one to both the batch and the sub-item,
                // keeping their sums in step.
                if (((Button)sender).Name == "btnPlusToProduce")
                {
                    detailSelected.QuantityToProduce++;
                    this._SubProduct.QuantityToProduce++;
                    lbQuantityProduced.Content = (this._SubProduct.QuantityProduced + this._SubProduct.QuantityToProduce).ToString();
                }
                else
                {
                    detailSelected.QuantityProduced++;
                    this._SubProduct.QuantityProduced++;
                    lbQuantityProduced.Content = (this._SubProduct.QuantityProduced + this._SubProduct.QuantityToProduce).ToString();
                }

                UtilWindowUC.Alert("scannerBeep");
                this.dgBatches.ItemsSource = null;
                this.dgBatches.ItemsSource = this._SubProduct.Batches;
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Closes without another save step. Every change was already applied to the SubProduct
            // object while the window was open.
            Close();
        }

        private void btnEditES_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.dgBatches.SelectedItem == null)
                {
                    return;
                }

                DetailBatch itemSelected = (DetailBatch)this.dgBatches.SelectedItem;
                // Exists and Find both match on the Batch value. If the selected row has no match,
                // the handler does nothing.
                if (this._SubProduct.Batches.Exists(x => x.Batch == itemSelected.Batch))
                {
                    var detailSelected = this._SubProduct.Batches.Find(x => x.Batch == itemSelected.Batch);
                    // The dialog edits this copy, so cancelling it leaves the real batch and the
                    // totals untouched.
                    DetailBatch clonDetailSelected = new DetailBatch
                    {
                        Batch = detailSelected.Batch,
                        QuantityProduced = detailSelected.QuantityProduced,
                        QuantityToProduce = detailSelected.QuantityToProduce
                    };

                    EditQuantity ventana = new EditQuantity(clonDetailSelected, MessageType.Question, this.parent, Context.AllowPartialLoadPO);
                    if (ventana.ShowDialog() == true)
                    {
                        // Each mode copies back only one edited field. A change to the other field
                        // in the copy is discarded.
                        if (Context.AllowPartialLoadPO == true)
                        {
                            // In partial mode, a batch is offered for removal only when both of
                            // its quantities are edited to zero.
                            if (clonDetailSelected.QuantityProduced == 0 && clonDetailSelected.QuantityToProduce == 0)
                            {
                                if (new Message_Window("Estás seguro que deseas eliminar el detalle de la lista?", MessageType.Question, this.parent).ShowDialog() == true)
                                {
                                    this._SubProduct.Batches.Remove(detailSelected);
                                }
                                else
                                {
                                    // Cancelling the removal returns without recomputing, so the
                                    // earlier values stay. The same applies in the branch below.
                                    return;
                                }
                            }
                            else
                            {
                                // Only the pending quantity is kept here. The batch's produced
                                // value stays as it was.
                                detailSelected.QuantityToProduce = clonDetailSelected.QuantityToProduce;
                            }
                        }
                        else
                        {
                            // Outside partial mode, a produced value of zero is enough to offer
                            // removal, whatever the pending quantity is.
                            if (clonDetailSelected.QuantityProduced == 0)
                            {
                                if (new Message_Window("Estás seguro que deseas eliminar el detalle de la lista?", MessageType.Question, this.parent).ShowDialog() == true)
                                {
                                    // The recompute below writes back only the produced total, so
                                    // the batch's pending quantity leaves the sub-item's total here.
                                    this._SubProduct.QuantityToProduce -= detailSelected.QuantityToProduce;
                                    this._SubProduct.Batches.Remove(detailSelected);
                                }
                                else
                                {
                                    return;
                                }
                            }
                            else
                            {
                                // Only the produced quantity is kept here. The pending quantity is
                                // left as it was.
                                detailSelected.QuantityProduced = clonDetailSelected.QuantityProduced;
                            }
                        }

                        // After either a removal or a write-back, the total for the active mode is
                        // rebuilt from the batch list.
                        this.UpdateQuantityProducedLbl();
                    }
                }


            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        /// <summary>
        /// Sums both quantities over the current batches, overwrites one sub-item total, and then
        /// refreshes the label and the grid.
        /// </summary>
        private void UpdateQuantityProducedLbl()
        {
            Decimal cantProduced = this._SubProduct.Batches.Sum(x => x.QuantityProduced);
            Decimal cantToProduce = this._SubProduct.Batches.Sum(x => x.QuantityToProduce);
            // Example: in partial mode, batches with 2 and 3 pending set the sub-item's pending
            // total to 5. The produced total is never changed here.
            if (Context.AllowPartialLoadPO)
            {
                this._SubProduct.QuantityToProduce = cantToProduce;
            }
            else
            {
                this._SubProduct.QuantityProduced = cantProduced;
            }
            // The label is built from the two batch sums, not from the sub-item fields. It can
            // therefore differ from the sub-item's own produced plus pending when the total left
            // untouched doesn't match its sum.
            lbQuantityProduced.Content = (cantProduced + cantToProduce).ToString();
            UtilWindowUC.Alert("scannerBeep");
            // Rebinds through null for the same reason as in the plus and minus handlers, so
            // edited values and removed rows show up.
            this.dgBatches.ItemsSource = null;
            this.dgBatches.ItemsSource = this._SubProduct.Batches;
        }
    }
}
