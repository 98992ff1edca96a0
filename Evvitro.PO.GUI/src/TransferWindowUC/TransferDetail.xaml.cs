/*
 * Loads one transfer from the backend and shows its header and its lines, grouped by product and
 * presentation. Window_Loaded resets SubProductsTransfer and starts GetTransferById, which awaits
 * the repository's JSON and checks MessageType. On success it fills the header labels and folds
 * each transfer detail into a SubProductTransfer row, each row holding its own list of DetailBatch
 * entries. The grid is bound after all details are folded. Selecting a row and pressing the
 * quantity detail button opens TransferDetailDetail for that row.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALVEVEL.Common;
using RALVEVEL.Common.ExceptionManagement;
using static Evvitro.PO.Backend.Context;
using Evvitro.PO.Backend.Repositories;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evvitro.PO.Backend.Entities.Transfers;
using System.Collections.Generic;
using RALVEVEL.Common.Windows;
using Evvitro.PO.Backend.Entities.ProductionOrders;
using Evvitro.PO.Backend.Entities;
using RALVEVEL.Common.Controls;

namespace Evvitro.PO.GUI.TransferWindowUC
{
    public partial class TransferDetail : Window
    {
        /// <summary>
        /// Created on first access through transferRepository unless a caller assigns one
        /// beforehand.
        /// </summary>
        private Backend.Repositories.TransferRepository _transferRepository;
        private Window _parent;
        /// <summary>
        /// Identifier of the transfer to load, set by the constructor.
        /// </summary>
        public long TransferId { get; set; }
        /// <summary>
        /// Grid rows, one for each pair of product and presentation found in the transfer's
        /// details.
        /// </summary>
        public List<SubProductTransfer> SubProductsTransfer { get; set; }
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
        /// Resolved through Window.GetWindow on first read and cached; used as owner for warnings.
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


        public TransferDetail(long transferId)
        {
            this.TransferId = transferId;
            InitializeComponent();
        }

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(this.TopBar, Backend.Context.User.Name, Backend.Context.Subsidiary.Name);

                // A fresh list keeps the grouping from merging into rows left by an earlier load.
                this.SubProductsTransfer = new List<SubProductTransfer>();
                // GetTransferById is async void, so this call returns at its first await and its
                // errors are handled inside it, not by the catch below.
                GetTransferById(this.TransferId);
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public async void GetTransferById(long transferId)
        {
            try
            {
                Util.StartLoadingSpinner(this.gridMain, this.loadingSpinner);

                // Both ids are sent as strings; the subsidiary is the current one from
                // Backend.Context.
                string jsonResult = await this.transferRepository.GetTransferById(transferId.ToString(), Evvitro.PO.Backend.Context.Subsidiary.Id.ToString());

                // Stopped as soon as the response arrives; the catch stops it as well when the
                // request itself throws.
                Util.EndLoadingSpinner(this.gridMain, this.loadingSpinner);
                JObject jsonObject = JObject.Parse(jsonResult);
                // MessageType "1" takes the display path; any other value shows the response's
                // Message text and leaves the grid unchanged.
                if (jsonObject["MessageType"].ToString() == "1")
                {
                    Backend.Entities.Transfers.Transfer transfer = JsonConvert.DeserializeObject<Transfer>(jsonObject["Transfer"].ToString());

                    this.lbReference.Content = transfer.Reference;
                    this.lbStatusDescription.Content = transfer.StatusDescription;
                    this.lbIssuer_UserName.Content = transfer.Issuer_UserName;
                    this.lbReceiver_UserName.Content = transfer.Receiver_UserName;

                    this.lbSubsidiarySource.Content = transfer.SourceSubsidiaryName;
                    this.lbWarehouseSource.Content = transfer.SourceWarehouseName;
                    this.lbSubsidiaryTarget.Content = transfer.TargetSubsidiaryName;
                    this.lbWarehouseTarget.Content = transfer.TargetWarehouseName;
                    this.lbDescription.Content = transfer.Description;
                    // The date is read from the top level of the response, not from the Transfer
                    // object.
                    this.lbTransferDate.Content = jsonObject["TransferDate"].ToString();

                    foreach (Backend.Entities.Transfers.Transfer.TransferDetail transferDetail in transfer.TransferDetails)
                    {
                        // Rows are keyed by product id and presentation id: the first detail for a
                        // pair creates the row and later ones add to it.
                        SubProductTransfer subProductTransfer = this.SubProductsTransfer.Where(c => c.SubProductId == transferDetail.ProductId && c.ItemSelected.Id == transferDetail.PresentationId).FirstOrDefault();

                        if (subProductTransfer == null)
                        {
                            subProductTransfer = new SubProductTransfer();
                            // A new row starts with this detail's quantity and costs; the
                            // Informative cost copies are set only here, so later details do not
                            // change them.
                            subProductTransfer.QuantityRequired = transferDetail.Quantity;
                            subProductTransfer.InternalCode = transferDetail.InternalCode;
                            subProductTransfer.Name = transferDetail.ProductName;
                            subProductTransfer.ItemSelected = new Backend.Entities.Item(transferDetail.PresentationId);
                            subProductTransfer.UnitOfMeasure = transferDetail.PresentationName;
                            subProductTransfer.BarCodePresentation = transferDetail.BarCodePresentation;
                            subProductTransfer.TotalCost = transferDetail.TotalCost;
                            subProductTransfer.TotalCostInformative = transferDetail.TotalCost;
                            subProductTransfer.TotalCostWithProfitMargin = transferDetail.TotalCostWithProfitMargin;
                            subProductTransfer.TotalCostWithProfitMarginInformative = transferDetail.TotalCostWithProfitMargin;
                            subProductTransfer.SubProductId = transferDetail.ProductId;
                            // A null or empty batch is stored as "" so the lowercase comparisons
                            // below can run on it.
                            subProductTransfer.Batches.Add(new DetailBatch { Batch = String.IsNullOrEmpty(transferDetail.Batch) ? "" : transferDetail.Batch, QuantityProduced = transferDetail.Quantity, TotalCost = transferDetail.TotalCost });

                            this.SubProductsTransfer.Add(subProductTransfer);
                        }
                        else
                        {
                            subProductTransfer.QuantityRequired += transferDetail.Quantity;
                            subProductTransfer.TotalCost += transferDetail.TotalCost;
                            subProductTransfer.TotalCostWithProfitMargin += transferDetail.TotalCostWithProfitMargin;
                            // On a merge, Content is set to the row's running total with profit
                            // margin.
                            subProductTransfer.Content = subProductTransfer.TotalCostWithProfitMargin.ToString();
                            string batch = transferDetail.Batch ?? "";
                            // Batch names match regardless of case, and a null batch counts as "".
                            // For example, details with batch "A1" qty 3, "a1" qty 2 and no batch
                            // qty 1 give one row with QuantityRequired 6 and two batches: "A1" at
                            // 5 and "" at 1.
                            if (subProductTransfer.Batches.Count == 0 || subProductTransfer.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault() == null)
                            {
                                // A batch not yet in the row gets its own entry, which also
                                // records this detail's id.
                                subProductTransfer.Batches.Add(new DetailBatch { Batch = String.IsNullOrEmpty(transferDetail.Batch) ? "" : transferDetail.Batch, QuantityProduced = transferDetail.Quantity, TotalCost = transferDetail.TotalCost, TransferDetailId = transferDetail.Id });
                            }
                            else
                            {
                                // A matching batch adds this detail's quantity and cost to its
                                // totals.
                                DetailBatch detailBatch = subProductTransfer.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault();
                                detailBatch.QuantityProduced += transferDetail.Quantity;
                                detailBatch.TotalCost += transferDetail.TotalCost;
                            }
                        }
                    }

                    this.dgTransferDetail.ItemsSource = null;
                    // The grid is bound only after every detail is folded, so it shows the final
                    // totals.
                    this.dgTransferDetail.ItemsSource = this.SubProductsTransfer;
                }
                else
                {
                    // Shows the backend's own message text to the user.
                    Util.ShowWarning(jsonObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                // Stops the spinner even when the failure happened before or during the request.
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnViewQuantityDetail_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Without a selected row the click does nothing.
                if(this.dgTransferDetail.SelectedItem == null)
                {
                    return;
                }

                SubProductTransfer subProductTransferSelected = (SubProductTransfer)this.dgTransferDetail.SelectedItem;
                // The selected row object itself is passed, and Show opens the new window without
                // blocking this one.
                TransferDetailDetail transferDetailDetail = new TransferDetailDetail(subProductTransferSelected);
                transferDetailDetail.Show();
            }
            catch(Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        #endregion
    }
}
