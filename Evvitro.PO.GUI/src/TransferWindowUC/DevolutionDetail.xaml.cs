/*
 * Shows one devolution, lets the user confirm returned quantities by scanning barcodes or editing
 * rows, and posts the result through the transfer repository. On load the devolution is fetched as
 * JSON. Its detail lines are merged into SubProductTransfer rows, one per product and presentation
 * pair, each holding one DetailBatch per batch, and the grid is bound to that list. Scans raise
 * QuantityScanned on those batches, and ReloadGrid rebinds the grid after each change and on every
 * activation. Before either submit path, ValidationDevolution checks every batch and GetBodies
 * flattens the batches into ReturnedProduct records that are serialized and sent; on success the
 * window returns to a new Devolutions window.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evvitro.PO.Backend;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.Inventory;
using Evvitro.PO.Backend.Entities.ProductionOrders;
using Evvitro.PO.Backend.Entities.Transfers;
using Evvitro.PO.Backend.Repositories;
using RALVEVEL.Common;
using RALVEVEL.Common.ExceptionManagement;
using RALVEVEL.Common.Windows;

namespace Evvitro.PO.GUI.TransferWindowUC
{
    /// <summary>
    /// Lógica de interacción para DevolutionDetail.xaml
    /// </summary>
    public partial class DevolutionDetail : Window
    {
        #region Attributes
        /// <summary>
        /// Backing field for transferRepository; it is created on first read, and a value assigned
        /// through the setter replaces it.
        /// </summary>
        private TransferRepository _transferRepository;
        /// <summary>
        /// Backing field for parent, resolved once with Window.GetWindow and then cached; every
        /// warning and question dialog here uses it as owner.
        /// </summary>
        private Window _parent;
        #endregion
        #region Properties
        /// <summary>
        /// Set by the constructor before InitializeComponent, so it is already available when
        /// Loaded fires; ReturnByReason also sends it as the devolution id.
        /// </summary>
        public long DevolutionId { get; set; }
        /// <summary>
        /// Rows bound to dgDevolutionDetail. Window_Loaded creates the list before
        /// GetDevolutionById merges into it, and every scan, validation and submit works on these
        /// same row objects.
        /// </summary>
        public List<SubProductTransfer> SubProductsTransfer { get; set; }
        public TransferRepository transferRepository
        {
            get
            {
                if (this._transferRepository == null)
                {
                    this._transferRepository = new TransferRepository();
                }
                return this._transferRepository;
            }
            set
            {
                this._transferRepository = value;
            }
        }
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
        #endregion
        #region Constructor

        /// <summary>
        /// The id is stored first so that Window_Loaded, which runs after InitializeComponent
        /// builds the XAML, can fetch the devolution.
        /// </summary>
        public DevolutionDetail(long devolutionId)
        {
            this.DevolutionId = devolutionId;
            this.InitializeComponent();
        }

        #endregion

        #region Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(TopBar, Context.User.Name, Context.Subsidiary.Name);
                // The list must exist before GetDevolutionById runs, because that method looks up
                // existing rows in it while merging detail lines.
                this.SubProductsTransfer = new List<SubProductTransfer>();
                // GetDevolutionById is async void and returns at its first await, so errors raised
                // after that point are handled by its own catch, not by this one.
                GetDevolutionById(this.DevolutionId);
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        /// <summary>
        /// Fetches the devolution for the current subsidiary and builds the grid rows from its
        /// details. A MessageType of "1" takes the success path; any other value shows the
        /// response's Message and leaves the grid empty.
        /// </summary>
        public async void GetDevolutionById(long devolutionId)
        {
            try
            {
                Util.StartLoadingSpinner(this.gridMain, this.loadingSpinner);
                var jsonResponse = await this.transferRepository.GetDevolutionById(devolutionId.ToString(), Context.Subsidiary.Id.ToString());
                // The spinner is stopped before parsing, so a parse failure still relies on the
                // catch below to stop it again.
                Util.EndLoadingSpinner(this.gridMain, this.loadingSpinner);
                JObject jObject = JObject.Parse(jsonResponse);
                if (jObject["MessageType"].ToString() == "1")
                {
                    Devolution devolution = JsonConvert.DeserializeObject<Devolution>(jObject["Devolution"].ToString());
                    this.lbReference.Content = devolution.TransferReference;
                    this.lbTargetSubsidiaryName.Content = devolution.TargetSubsidiaryName;
                    this.lbSourceWarehouseName.Content = devolution.SourceWarehouseName;
                    this.lbDescription.Content = devolution.Description;
                    // The date comes from the top-level response object, not from the deserialized
                    // Devolution.
                    this.lbDevolutionDate.Content = jObject["DevolutionDate"].ToString();
                    // Lines with the same ProductId and PresentationId merge into one row, and
                    // within a row, batches with the same name merge regardless of case. Example:
                    // two lines for product 7, presentation 2, batch "A" with quantity 3 and batch
                    // "a" with quantity 2 give one row with QuantityRequired 5 and one batch "A"
                    // with QuantityProduced 5. That batch keeps the TransferDetailId of the first
                    // line.
                    foreach (Devolution.DevolutionDetail item in devolution.DevolutionDetails)
                    {
                        SubProductTransfer subProductTransfer = this.SubProductsTransfer.Where(c => c.SubProductId == item.ProductId && c.ItemSelected.Id == item.PresentationId).FirstOrDefault();
                        if (subProductTransfer == null)
                        {
                            subProductTransfer = new SubProductTransfer();
                            subProductTransfer.QuantityRequired = item.Quantity;
                            subProductTransfer.InternalCode = item.InternalCode;
                            subProductTransfer.Name = item.ProductName;
                            // The row is matched by ItemSelected.Id, so the presentation id is
                            // stored on a new Item rather than in a separate field.
                            subProductTransfer.ItemSelected = new Item(item.PresentationId);
                            subProductTransfer.UnitOfMeasure = item.PresentationName;
                            subProductTransfer.BarCodePresentation = item.BarCodePresentation;
                            subProductTransfer.TotalCost = item.TotalCost;
                            subProductTransfer.TotalCostInformative = item.TotalCost;
                            subProductTransfer.SubProductId = item.ProductId;
                            // Every row stores the devolution id, which AddInventoryForDevolution
                            // later reads back from the first row.
                            subProductTransfer.TransferId = devolutionId;
                            // A null or empty batch is stored as "", so the later ToLower
                            // comparisons in this method, in ProcessSubProductTransfer and in
                            // SearchBarCode have a string to work with.
                            subProductTransfer.Batches.Add(new DetailBatch
                            {
                                Batch = string.IsNullOrEmpty(item.Batch) ? "" : item.Batch,
                                QuantityProduced = item.Quantity,
                                TotalCost = item.TotalCost,
                                TransferDetailId = item.Id
                            });
                            this.SubProductsTransfer.Add(subProductTransfer);
                        }
                        else
                        {
                            // The row total grows for every merged line, whether or not its batch
                            // already exists.
                            subProductTransfer.QuantityRequired += item.Quantity;
                            // A null item batch is compared as "", matching how new batches were
                            // stored above.
                            if (subProductTransfer.Batches.Count == 0 || subProductTransfer.Batches.Where(c => c.Batch.ToLower() == (item.Batch ?? "").ToLower()).FirstOrDefault() == null)
                            {
                                subProductTransfer.Batches.Add(new DetailBatch
                                {
                                    Batch = string.IsNullOrEmpty(item.Batch) ? "" : item.Batch,
                                    QuantityProduced = item.Quantity,
                                    TotalCost = item.TotalCost,
                                    TransferDetailId = item.Id
                                });
                            }
                            else
                            {
                                // Quantity and cost both accumulate into the existing batch, so
                                // that batch's TotalCost is the sum over the merged lines.
                                var detailBatch = subProductTransfer.Batches.Where(c => c.Batch.ToLower() == (item.Batch ?? "").ToLower()).FirstOrDefault();
                                detailBatch.QuantityProduced += item.Quantity;
                                detailBatch.TotalCost += item.TotalCost;
                            }
                        }
                    }
                    // Binds the grid only after all lines have been merged.
                    this.ReloadGrid();
                }
                else
                    Util.ShowWarning(jObject["Message"].ToString(), this.parent);
            }
            catch (Exception ex)
            {
                // The spinner is stopped here as well, because the exception may come from the
                // request itself, before the spinner is stopped on the normal path.
                Util.EndLoadingSpinner(this.gridMain, this.loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        private void Window_Activated(object sender, System.EventArgs e)
        {
            try
            {
                // Rebinding on every activation makes the grid show changes made to the shared row
                // objects while another window, such as the scanned-detail window, had focus.
                ReloadGrid();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Only a dialog result of true leaves the window; false or null keeps the current
            // edits.
            Message_Window message_Window = new Message_Window("Estás seguro que deseas cancelar la edición de la devolución?",
            MessageType.Question, this.parent);
            var optionMessage = message_Window.ShowDialog();
            if (optionMessage != true)
                return;

            var devolutions = new Devolutions();
            devolutions.Show();
            this.Close();
        }

        /// <summary>
        /// Produces one ReturnedProduct per batch, not per row. Quantity carries the expected
        /// amount and ReturnedQuantity carries the scanned amount. Example: a row with batches "A"
        /// and "B" yields two records that share ProductId and PresentationId but have different Id
        /// and Batch values.
        /// </summary>
        private List<ReturnedProduct> GetBodies()
        {
            try
            {
                List<ReturnedProduct> listTransferDetail = new List<ReturnedProduct>();
                for (int i = 0; i < this.SubProductsTransfer.Count; i++)
                {
                    foreach (DetailBatch itemBatch in this.SubProductsTransfer[i].Batches)
                    {
                        listTransferDetail.Add(new ReturnedProduct
                        {
                            Quantity = itemBatch.QuantityProduced,
                            ReturnedQuantity = itemBatch.QuantityScanned,
                            ProductId = this.SubProductsTransfer[i].SubProductId,
                            PresentationId = this.SubProductsTransfer[i].ItemSelected.Id,
                            Id = itemBatch.TransferDetailId,
                            TotalCost = itemBatch.TotalCost,
                            Batch = itemBatch.Batch
                        });
                    }
                }
                return listTransferDetail;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns an empty string when every batch passes; otherwise it returns the message for
        /// the first failing product and stops looking. Each batch must have a non-zero
        /// QuantityScanned that is no larger than its QuantityProduced. An empty list passes with
        /// an empty string.
        /// </summary>
        private string ValidationDevolution()
        {
            try
            {
                string message = string.Empty;
                foreach (SubProductTransfer subProduct in this.SubProductsTransfer)
                {
                    if (subProduct.Batches.Where(c => c.QuantityScanned == 0M).FirstOrDefault() != null)
                    {
                        message = "No puede ingresar a inventario 0 " + subProduct.Name + ", como mínimo debe ser la cantidad de 1";
                        break;
                    }

                    // Example: a batch with QuantityProduced 5 and QuantityScanned 6 fails here,
                    // and the message quotes 6 as the attempted amount and 5 as the devolution
                    // amount.
                    if (subProduct.Batches.Where(c => c.QuantityScanned > c.QuantityProduced).FirstOrDefault() != null)
                    {
                        var item = subProduct.Batches.Where(c => c.QuantityScanned > c.QuantityProduced).FirstOrDefault();
                        string labelBatch = string.Empty;
                        // Only product-level rows (presentation Id 0) name the batch; presentation
                        // rows show the unit of measure instead.
                        if (subProduct.ItemSelected.Id == 0)
                            labelBatch = string.IsNullOrEmpty(item.Batch) ? "" : " (lote " + item.Batch + ")";

                        // The format "#,##0.##########" groups thousands and drops trailing zeros,
                        // so 1234.50 prints as "1,234.5".
                        message = "No puede aceptar " + item.QuantityScanned.ToString("#,##0.##########") +
                            " " + subProduct.Name + (subProduct.ItemSelected.Id != 0 ? " (" + subProduct.UnitOfMeasure + ") " : "") + labelBatch +
                            " debido a que la cantidad de devolución es " + item.QuantityProduced.ToString("#,##0.##########");
                        break;
                    }
                }

                return message;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Each of the three reason buttons passes its own code to ProcessReturnByReason; this one
        /// passes "4", which the confirmation text labels "por merma".
        /// </summary>
        private void btnReturnByDecrease_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProcessReturnByReason("4");
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        private void btnReturnForTheft_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProcessReturnByReason("5");
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        private void btnReturnByWaste_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProcessReturnByReason("6");
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        /// <summary>
        /// Validates first, then asks for confirmation with a label chosen from the code, then
        /// submits. A code outside "4", "5" and "6" gets an empty label but is still sent.
        /// </summary>
        private void ProcessReturnByReason(string returnType)
        {
            try
            {
                var validation = ValidationDevolution();
                if (string.IsNullOrEmpty(validation))
                {
                    string stringReturnType = string.Empty;
                    if (returnType == "4")
                        stringReturnType = "por merma";
                    else if (returnType == "5")
                        stringReturnType = "por robo";
                    else if (returnType == "6")
                        stringReturnType = "por desperdicio";

                    Message_Window message_Window = new Message_Window(string.Format("Estás seguro que deseas continuar con la devolución {0}?", stringReturnType),
                MessageType.Question, this.parent);
                    var optionMessage = message_Window.ShowDialog();
                    if (optionMessage == true)
                    {
                        // ReturnByReason is async void, so this call returns before the server
                        // answers.
                        this.ReturnByReason(returnType);
                    }
                    else
                        return;
                }
                else
                {
                    Util.ShowWarning(validation, this.parent);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the subsidiary, DevolutionId, the reason code, the date picker value as yyyy-MM-dd
        /// and the GetBodies JSON. With no date selected, Convert.ToDateTime receives null and
        /// yields DateTime.MinValue, so "0001-01-01" is sent.
        /// </summary>
        private async void ReturnByReason(string returnType)
        {
            try
            {
                Util.StartLoadingSpinner(this.gridMain, this.loadingSpinner);
                var jsonResponse = await this.transferRepository.ReturnByReason(Context.Subsidiary.Id.ToString(), this.DevolutionId.ToString(), returnType,
                    Convert.ToDateTime(this.dpRealDate.SelectedDate).ToString("yyyy-MM-dd"), JsonConvert.SerializeObject(GetBodies()));
                Util.EndLoadingSpinner(this.gridMain, this.loadingSpinner);
                JObject jObject = JObject.Parse(jsonResponse);
                if (jObject["MessageType"].ToString() == "1")
                {
                    // The success message is also shown through ShowWarning before the window
                    // navigates back to the list.
                    Util.ShowWarning(jObject["Message"].ToString(), this.parent);
                    var devolutions = new Devolutions();
                    devolutions.Show();
                    this.Close();
                }
                else
                    Util.ShowWarning(jObject["Message"].ToString(), this.parent);
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(this.gridMain, this.loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        /// <summary>
        /// Follows the same validate-then-confirm flow as ProcessReturnByReason, but the submit
        /// goes to AddInventoryForDevolution without a reason code.
        /// </summary>
        private void btnReturnInventory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var validation = ValidationDevolution();
                if (string.IsNullOrEmpty(validation))
                {
                    Message_Window message_Window = new Message_Window("Estás seguro que deseas continuar con la devolución a inventario?",
                    MessageType.Question, this.parent);
                    var optionMessage = message_Window.ShowDialog();
                    if (optionMessage == true)
                    {
                        this.AddInventoryForDevolution();
                    }
                    else
                        return;
                }
                else
                {
                    Util.ShowWarning(validation, this.parent);
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        private async void AddInventoryForDevolution()
        {
            try
            {
                Util.StartLoadingSpinner(this.gridMain, this.loadingSpinner);
                // The devolution id is read from the first row's TransferId, which
                // GetDevolutionById set to the devolution id. With no rows, the index throws, and
                // the catch below shows the warning.
                var jsonResponse = await this.transferRepository.AddInventoryForDevolution(Context.Subsidiary.Id.ToString(), this.SubProductsTransfer[0].TransferId.ToString(),
                    Convert.ToDateTime(this.dpRealDate.SelectedDate).ToString("yyyy-MM-dd"), JsonConvert.SerializeObject(GetBodies()));
                Util.EndLoadingSpinner(this.gridMain, this.loadingSpinner);
                JObject jObject = JObject.Parse(jsonResponse);
                if (jObject["MessageType"].ToString() == "1")
                {
                    Util.ShowWarning(jObject["Message"].ToString(), this.parent);
                    var devolutions = new Devolutions();
                    devolutions.Show();
                    this.Close();
                }
                else
                    Util.ShowWarning(jObject["Message"].ToString(), this.parent);
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(this.gridMain, this.loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        /// <summary>
        /// Opens the scanned-detail window without blocking for the selected row object. Because it
        /// gets the same instance, Window_Activated's rebind shows what it changed; with nothing
        /// selected nothing happens.
        /// </summary>
        private void btnEditQuantityScanned_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.dgDevolutionDetail.SelectedItem == null)
                    return;

                var subProductTransferScannedDetail = new SubProductTransferScannedDetail((SubProductTransfer)this.dgDevolutionDetail.SelectedItem, true);
                subProductTransferScannedDetail.Show();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        private void txtBarCode_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only the Enter key triggers a search. If the search throws, the catch below
                // clears the box.
                if (e.Key.Equals(Key.Return))
                {
                    this.SearchBarCode((TextBox)sender);
                }

            }
            catch (Exception ex)
            {
                ((TextBox)sender).Text = "";
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        /// <summary>
        /// Reads a composite barcode whose layout comes from the Context settings. Example: a
        /// prefix of length 2, internal code length 5 and batch length 4 give a base length of 11;
        /// with quantity included and a quantity length of 3, the total length is 14. Any other
        /// input is treated as a plain presentation barcode or internal code.
        /// </summary>
        private void SearchBarCode(TextBox controlBarCode)
        {
            string barCodeInput = controlBarCode.Text.Trim();
            try
            {
                var prefix = Context.PO_PrefixBarCode;
                var startPositionInternalCode = Context.PO_StartPositionInternalCode;
                var lengthInternalCode = Context.PO_LengthInternalCode;
                var startPositionBatch = Context.PO_StartPositionBatch;
                var lengthBatch = Context.PO_LengthBatch;
                var startPositionQty = Context.PO_StartPositionQtyInBarCode;
                var lengthQty = Context.PO_LengthQtyInBarCode;
                string internalCode = string.Empty;
                string batch = string.Empty;
                string barCode = string.Empty;
                // The quantity defaults to 1 when the code carries no quantity.
                int qty = 1;

                var baseLength = prefix.Length + lengthInternalCode + lengthBatch;
                var totalLength = Context.PO_IncludeQtyInBarCode ? baseLength + lengthQty : baseLength;
                SubProductTransfer subProductTransfer = null;
                // An input counts as composite only when the prefix is set, the input starts with
                // it ignoring case, and its length equals either the base length or the total
                // length.
                if (!string.IsNullOrEmpty(prefix) && barCodeInput.ToLower().StartsWith(prefix.ToLower()) && (barCodeInput.Length == baseLength || barCodeInput.Length == totalLength))
                {
                    // Positions come from the start settings, not from the prefix length; a
                    // position past the end makes Substring throw ArgumentOutOfRangeException,
                    // which the handler below reports as a malformed code.
                    internalCode = barCodeInput.Substring(startPositionInternalCode, lengthInternalCode);
                    batch = barCodeInput.Substring(startPositionBatch, lengthBatch);
                    if (Context.PO_IncludeQtyInBarCode && lengthQty > 0 && barCodeInput.Length == startPositionQty + lengthQty)
                    {
                        // A failed parse sets qty to 0, which ProcessSubProductTransfer then
                        // raises to 1.
                        int.TryParse(barCodeInput.Substring(startPositionQty, lengthQty), out qty);
                    }

                    // Composite codes can only match product-level rows (presentation Id 0), by
                    // internal code ignoring case.
                    subProductTransfer = this.SubProductsTransfer.Where(c => internalCode.ToLower() == c.InternalCode.ToLower() && c.ItemSelected.Id == 0).FirstOrDefault();
                }
                else
                {
                    // A plain code carries no batch, so it only matches batches stored as "". The
                    // code is first looked up as a presentation barcode and then as the internal
                    // code of a product-level row.
                    barCode = barCodeInput; batch = "";
                    subProductTransfer = this.SubProductsTransfer.Where(c => c.BarCodePresentation?.ToLower() == barCode.ToLower()).FirstOrDefault();
                    if (subProductTransfer == null)
                        subProductTransfer = this.SubProductsTransfer.Where(c => barCode.ToLower() == c.InternalCode.ToLower() && c.ItemSelected.Id == 0).FirstOrDefault();
                }

                // The error sound plays before the warning, and the box is reset so the next scan
                // starts clean.
                if (subProductTransfer == null)
                {
                    UtilWindowUC.Alert("scannerIncorrecto");
                    Util.ShowWarning(string.Format("No se encontró el Producto {0}, favor de revisar.", barCodeInput), this.parent);
                    this.ResetBarCode(); return;
                }
                this.ProcessSubProductTransfer(subProductTransfer, batch, qty, controlBarCode);
            }
            catch (ArgumentOutOfRangeException)
            {
                UtilWindowUC.Alert("scannerIncorrecto");
                Util.ShowWarning(string.Format("El Código de Barras compuesto {0} es incorrecto, favor de revisar.", barCodeInput),
                    this.parent);
                this.ResetBarCode();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Counts one scan against a row and batch. A quantity of zero or less becomes 1, the batch
        /// must exist (compared ignoring case), and the new scanned total must not exceed
        /// QuantityProduced. Example: produced 5, already scanned 4, scan of 2 gives 6, which is
        /// rejected and leaves both counters unchanged.
        /// </summary>
        private void ProcessSubProductTransfer(SubProductTransfer subProductTransfer, string batch, Int32 qty, TextBox controlBarCode)
        {
            try
            {
                if (qty <= 0)
                    qty = 1;

                if (subProductTransfer.Batches.Count == 0 || subProductTransfer.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault() == null)
                {
                    UtilWindowUC.Alert("scannerIncorrecto");
                    Util.ShowWarning(string.Format("No se encontró el Producto {0}, para el lote {1}, favor de revisar.", controlBarCode.Text, batch),
                        this.parent);
                    this.ResetBarCode(); return;
                }

                var detailBatch = subProductTransfer.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault();
                if (detailBatch.QuantityScanned + qty > detailBatch.QuantityProduced)
                {
                    UtilWindowUC.Alert("scannerIncorrecto");
                    string labelBatch = string.Empty;
                    if (subProductTransfer.ItemSelected.Id == 0)
                        labelBatch = string.IsNullOrEmpty(detailBatch.Batch) ? "" : string.Format(" (lote {0})", detailBatch.Batch);
                    Util.ShowWarning("No puede aceptar " + (detailBatch.QuantityScanned + qty).ToString("#,##0.##########") +
                        " " + subProductTransfer.Name + (subProductTransfer.ItemSelected.Id != 0 ? " (" + subProductTransfer.UnitOfMeasure + ") " : "") + labelBatch +
                        " debido a que la devolución es de " + detailBatch.QuantityProduced.ToString("#,##0.##########"), this.parent);
                    this.ResetBarCode(); return;
                }

                // The row's Quantity and the batch's QuantityScanned both grow by the same amount,
                // so they stay in step.
                subProductTransfer.Quantity += qty;
                detailBatch.QuantityScanned += qty;

                UtilWindowUC.Alert("scannerBeep");
                ReloadGrid();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void ResetBarCode()
        {
            // Clearing the box and returning focus to it lets the next scanner input land in the
            // barcode box.
            this.txtBarCode.Text = "";
            this.txtBarCode.Focus();
        }

        /// <summary>
        /// The grid is set to null before the list is assigned again because a List raises no
        /// change notifications; reassigning the same instance alone would not refresh the rows.
        /// This also resets the barcode box.
        /// </summary>
        public void ReloadGrid()
        {
            try
            {
                this.dgDevolutionDetail.ItemsSource = null;
                this.dgDevolutionDetail.ItemsSource = this.SubProductsTransfer;
                this.ResetBarCode();
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion


    }
}
