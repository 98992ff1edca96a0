/*
 * Lets a user receive a transfer into the current subsidiary. It loads the transfer from the
 * repository and folds its detail lines into one grid row per product and presentation, each row
 * holding a list of batches. Received units are then counted by barcode scans, by the separate
 * scanned-quantity editor, or by accept-all. The row objects in SubProductsTransfer are shared
 * with the grid and the editor, so changes are shown by rebinding through ReloadGrid, which also
 * clears and refocuses the barcode box. Accepting flattens the rows back into one AcceptedProduct
 * per batch and sends them with the picked reception date, while rejecting sends only the date.
 * After a successful accept or reject, or a confirmed back, the transfer list window reopens with
 * the same filters and this window closes.
 */
using FontAwesome5;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALVEVEL.Common;
using RALVEVEL.Common.Windows;
using RALVEVEL.Common.ExceptionManagement;
using Evvitro.PO.Backend;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.Transfers;
using Evvitro.PO.Backend.Entities.Inventory;
using Evvitro.PO.Backend.Repositories;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RALVEVEL.Common.Controls;

namespace Evvitro.PO.GUI.TransferWindowUC
{
    public partial class InputByTransferDetail : Window
    {
        /// <summary>
        /// Backing fields for the lazy properties below; both stay null until first use.
        /// </summary>
        private TransferRepository _transferRepository = null;
        private Window _parent = null;

        public long TransferId { get; set; }

        public List<SubProductTransfer> SubProductsTransfer { get; set; }

        public InputsByTransferFilters InputsByTransferFilters { get; set; }

        /// <summary>
        /// Created on first read unless a repository was assigned beforehand through the setter;
        /// every server call in this window goes through it.
        /// </summary>
        public TransferRepository transferRepository
        {
            get
            {
                if (_transferRepository == null)
                {
                    _transferRepository = new TransferRepository();
                }

                return _transferRepository;
            }
            set { _transferRepository = value; }
        }

        /// <summary>
        /// Owner passed to every warning and dialog; resolved once through Window.GetWindow(this)
        /// and then cached.
        /// </summary>
        private Window parent
        {
            get
            {
                if (_parent == null)
                {
                    _parent = Window.GetWindow(this);
                }

                return _parent;
            }
            set { _parent = value; }
        }

        /// <summary>
        /// Only stores the id; the transfer is fetched in Window_Loaded, so a TransferId set after
        /// construction but before loading is the one used.
        /// </summary>
        public InputByTransferDetail(long transferId)
        {
            TransferId = transferId;
            
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(TopBar, Context.User.Name, Context.Subsidiary.Name);

                // Accept-all is shown only when the context flag allows it; Hidden keeps its
                // layout space.
                btnAcceptAll.Visibility = Context.IsShowAcceptAllTransfer ? 
                    System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;

                // The less-than-transferred column stays hidden until the first accept attempt,
                // which reveals it in btnAccept_Click.
                colIsReceiveLessThanTransfered.Visibility = System.Windows.Visibility.Hidden;
                // The list must exist before GetTransferById, whose merge loop searches it. That
                // call is not awaited, so loading finishes after this handler returns and reports
                // its own errors.
                SubProductsTransfer = new List<SubProductTransfer>();
                GetTransferById(TransferId);
            }
            catch (Exception exc)
            {
                Util.ShowWarning(ExceptionManagement.Publish(exc).Message, parent);
            }
        }

        /// <summary>
        /// async void, so callers cannot await it or see its exceptions, and every failure is shown
        /// from its own catch. A MessageType of "1" counts as success; any other value shows the
        /// server's Message and leaves the grid empty.
        /// </summary>
        public async void GetTransferById(long transferId)
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string response = await transferRepository.GetTransferById(transferId.ToString(), Context.Subsidiary.Id.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject jObject = JObject.Parse(response);
                
                if (jObject["MessageType"].ToString() == "1")
                {
                    var transfer = JsonConvert.DeserializeObject<Transfer>(jObject["Transfer"].ToString());
                    lbReference.Content = transfer.Reference;
                    lbSubsidiarySource.Content = transfer.SourceSubsidiaryName;
                    lbUser.Content = transfer.Issuer_UserName;
                    lbDescription.Content = transfer.Description;
                    // The date is read from the response envelope as text, not from the
                    // deserialized Transfer.
                    lbTransferDate.Content = jObject["TransferDate"].ToString();

                    foreach (Transfer.TransferDetail transferDetail in transfer.TransferDetails)
                    {
                        // Detail lines are grouped by product id plus presentation id. The first
                        // line of a group creates the row, and later ones merge into it.
                        var subProductTransfer = SubProductsTransfer.Where(c => c.SubProductId == transferDetail.ProductId && c.ItemSelected.Id == transferDetail.PresentationId).FirstOrDefault();

	                    if (subProductTransfer == null)
	                    {
	                        // A new row starts with one batch entry built from this line. A null
	                        // or empty batch is stored as "" so the ToLower comparisons below can
	                        // run on it.
	                        subProductTransfer = new SubProductTransfer();
		                        subProductTransfer.QuantityRequired = transferDetail.Quantity;
		                        subProductTransfer.InternalCode = transferDetail.InternalCode;
		                        subProductTransfer.Name = transferDetail.ProductName;
		                        subProductTransfer.ItemSelected = new Item(transferDetail.PresentationId);
		                        subProductTransfer.UnitOfMeasure = transferDetail.PresentationName;
		                        subProductTransfer.BarCodePresentation = transferDetail.BarCodePresentation;
		                        subProductTransfer.TotalCostWithProfitMargin = transferDetail.TotalCostWithProfitMargin;
		                        // The informative total keeps the first line's value, while
		                        // TotalCostWithProfitMargin is summed on each merge below.
		                        subProductTransfer.TotalCostWithProfitMarginInformative = transferDetail.TotalCostWithProfitMargin;
		                        subProductTransfer.SubProductId = transferDetail.ProductId;
		                        subProductTransfer.Batches.Add(new Backend.Entities.ProductionOrders.DetailBatch
		                        {
		                            Batch = string.IsNullOrEmpty(transferDetail.Batch) ? "" : transferDetail.Batch,
		                            QuantityProduced = transferDetail.Quantity,
		                            TotalCost = transferDetail.TotalCost,
		                            TransferDetailId = transferDetail.Id
		                        });

	                    	SubProductsTransfer.Add(subProductTransfer);
	                    }
	                    else
	                    {
	                        // Merging example: two lines of the same product and presentation with
	                        // batches "A" qty 2 and "a" qty 3 end as one row with QuantityRequired
	                        // 5 and a single batch "A" with QuantityProduced 5.
	                        subProductTransfer.QuantityRequired += transferDetail.Quantity;
	                        subProductTransfer.TotalCostWithProfitMargin += transferDetail.TotalCostWithProfitMargin;
	                        subProductTransfer.Content = subProductTransfer.TotalCostWithProfitMargin.ToString();

	                        // Batches inside a row are matched case-insensitively, so "L01" and
	                        // "l01" merge into one entry whose quantity and cost are summed; a null
	                        // batch matches the "" it is stored as.
	                        if(subProductTransfer.Batches.Count == 0 || subProductTransfer.Batches.Where(c => c.Batch.ToLower() == (transferDetail.Batch ?? "").ToLower()).FirstOrDefault() == null )
	                        {
	                            subProductTransfer.Batches.Add(new Backend.Entities.ProductionOrders.DetailBatch
	                            {
	                                Batch = string.IsNullOrEmpty(transferDetail.Batch) ? "" : transferDetail.Batch,
	                                QuantityProduced = transferDetail.Quantity,
	                                TotalCost = transferDetail.TotalCost,
	                                TransferDetailId = transferDetail.Id
	                            });
			                }
			                else
			                {
			                    // The merged batch keeps the TransferDetailId of its first line
			                    // only; the later line's quantity and cost are folded into it.
			                    var itemBatch = subProductTransfer.Batches.Where(c => c.Batch.ToLower() == (transferDetail.Batch ?? "").ToLower()).FirstOrDefault();
			                    itemBatch.QuantityProduced += transferDetail.Quantity;
			                    itemBatch.TotalCost += transferDetail.TotalCost;
			                }
	                    }
                    }

                    // Rebinding happens once, after all lines are grouped.
                    ReloadGrid();
                }
                else
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
            }
            catch (Exception exc)
            {
                // Ends the spinner here too, since the failure may come from the request itself or
                // from parsing the response after the spinner already stopped.
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(exc).Message, parent);
            }
            
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // The confirmation uses the Delete message style. Closing it or giving any answer
            // other than yes keeps the user on this window with the scans intact.
            Message_Window message = new Message_Window("Estás seguro que deseas cancelar la edición de la transferencia?", MessageType.Delete, parent);
            bool? result = message.ShowDialog();
            
            if (result != true)
                return;

            // The list window gets back the filters this window was handed, so it can show the
            // same search.
            new InputsByTransfer() { InputsByTransferFilters = InputsByTransferFilters }.Show();
            this.Close();
        }

        #region Barcode

        /// <summary>
        /// Only Enter triggers a lookup, so the scanner's trailing Return submits the code. When
        /// SearchBarCode rethrows an exception, the box is cleared here before the warning.
        /// </summary>
        private void txtBarCode_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key.Equals(Key.Return))
                    SearchBarCode((TextBox)sender);
            }
            catch (Exception exc)
            {
                ((TextBox)sender).Text = "";
                Util.ShowWarning(ExceptionManagement.Publish(exc).Message, parent);
            }
        }

	    /// <summary>
	    /// Resolves a scanned code to a row and batch, then hands them to
	    /// ProcessSubProductTransfer. A code is read as composite only when a prefix is configured,
	    /// the code starts with it ignoring case, and its length is exactly the minimum or the
	    /// maximum. Anything else is treated as a plain presentation barcode or internal code.
	    /// </summary>
	    private void SearchBarCode(TextBox controlBarCode)
	    {
	        string barCode = controlBarCode.Text.Trim();

	        try
	        {
	            string prefixBarCodeParameter = Context.PO_PrefixBarCode;
	            short startPositionInternalCodeParameter = Context.PO_StartPositionInternalCode;
	            short lengthInternalCodeParameter = Context.PO_LengthInternalCode;
	            short startPositionBatch = Context.PO_StartPositionBatch;
	            short lengthBatch = Context.PO_LengthBatch;
	            short startPositionQtyInBarCodeParameter = Context.PO_StartPositionQtyInBarCode;
	            short lengthQtyInBarCodeParameter = Context.PO_LengthQtyInBarCode;

	            var internalCode = string.Empty;
	            var batch = string.Empty;
	            var barcodeProduct = string.Empty;
	            int qty = 1;
	            // Worked example: a prefix of length 1, internal code length 6 and batch length 4
	            // give a minimum of 11. With quantity enabled and length 3 the maximum is 14, so
	            // only 11- or 14-character codes take the composite path.
	            var minLengthBarCode = prefixBarCodeParameter.Length + lengthInternalCodeParameter + lengthBatch;
	            var maxLengthBarCode = Context.PO_IncludeQtyInBarCode ? minLengthBarCode + lengthQtyInBarCodeParameter : minLengthBarCode;
	            SubProductTransfer subProductTransfer = null;

	            if (!string.IsNullOrEmpty(prefixBarCodeParameter) && barCode.ToLower().StartsWith(prefixBarCodeParameter.ToLower()) &&
	            (barCode.Length == minLengthBarCode || barCode.Length == maxLengthBarCode))
	            {
	                // Start positions come from configuration independently of the prefix length.
	                // A position past the end of the code throws ArgumentOutOfRangeException,
	                // which is handled below as a malformed code.
	                internalCode = barCode.Substring(startPositionInternalCodeParameter, lengthInternalCodeParameter);
	                batch = barCode.Substring(startPositionBatch, lengthBatch);

	                // Quantity is read only when the code ends exactly where the quantity field
	                // ends. A failed parse leaves qty at 0, which ProcessSubProductTransfer turns
	                // back into 1.
	                if (Context.PO_IncludeQtyInBarCode && lengthQtyInBarCodeParameter > 0 && barCode.Length == (startPositionQtyInBarCodeParameter + lengthQtyInBarCodeParameter))
	                    int.TryParse(barCode.Substring(startPositionQtyInBarCodeParameter, lengthQtyInBarCodeParameter), out qty);

	                // Composite codes only match rows whose presentation id is 0, comparing
	                // internal codes ignoring case.
	                subProductTransfer = SubProductsTransfer.Where(c => internalCode.ToLower() == c.InternalCode.ToLower() && c.ItemSelected.Id == 0).FirstOrDefault();
	            }
	            else
	            {
	                // Plain codes carry no batch, so they only succeed on rows that hold an
	                // empty-batch entry. The presentation barcode is compared case-sensitively
	                // first, then the internal code ignoring case on rows with presentation id 0.
	                barcodeProduct = barCode;
	                batch = "";
	                subProductTransfer = SubProductsTransfer.Where(c => c.BarCodePresentation == barcodeProduct).FirstOrDefault();

	                if (subProductTransfer == null)
	                    subProductTransfer = SubProductsTransfer.Where(c => barcodeProduct.ToLower() == c.InternalCode.ToLower() && c.ItemSelected.Id == 0).FirstOrDefault();
	            }

	            if (subProductTransfer == null)
	            {
	                // Plays the error sound before the modal warning, then clears and refocuses
	                // the box for the next scan.
	                UtilWindowUC.Alert("scannerIncorrecto");
	                Util.ShowWarning(string.Format("No se encontró el Producto {0}, favor de revisar.", controlBarCode.Text), parent);
	                ResetBarCode();
	                return;
	            }

	            ProcessSubProductTransfer(subProductTransfer, batch, qty, controlBarCode);
	        }
	        catch (ArgumentOutOfRangeException)
	        {
	            UtilWindowUC.Alert("scannerIncorrecto");
	            Util.ShowWarning(string.Format("El Código de Barras compuesto {0} es incorrecto, favor de revisar.", barCode), parent);
	            ResetBarCode();
	        }
	        catch (Exception)
	        {
	            throw;
	        }
	    }

	    /// <summary>
	    /// Counts qty units against one batch of the row. The batch must exist (matched ignoring
	    /// case), and the running scanned total may not exceed the transferred quantity. A scan
	    /// that would overshoot is refused whole: with 5 transferred and 4 scanned, a qty of 2 adds
	    /// nothing.
	    /// </summary>
	    private void ProcessSubProductTransfer(SubProductTransfer subProductTransfer, string batch, int qty, TextBox controlBarCode)
	    {
	        try
	        {
	            if (qty <= 0)
	                qty = 1;

	            if (subProductTransfer.Batches.Count == 0 || subProductTransfer.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault() == null)
	            {
	                UtilWindowUC.Alert("scannerIncorrecto");
	                Util.ShowWarning(string.Format("No se encontró el Producto {0}, para el lote {1}, favor de revisar.", controlBarCode.Text, batch), parent);
	                ResetBarCode();
	                return;
	            }
	            else
	            {
	                var detailBatch = subProductTransfer.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault();

	                if ((detailBatch.QuantityScanned + qty) > detailBatch.QuantityProduced)
	                {
	                    UtilWindowUC.Alert("scannerIncorrecto");
	                    var batchText = string.Empty;

	                    // The batch is named in the warning only for rows with presentation id 0
	                    // and a non-empty batch; rows with a presentation show the unit of measure
	                    // instead.
	                    if (subProductTransfer.ItemSelected.Id == 0)
	                        batchText = string.IsNullOrEmpty(detailBatch.Batch) ? "" : string.Format(" (lote {0})", detailBatch.Batch);

	                    // The number format shows thousands separators and up to ten decimals
	                    // without trailing zeros.
	                    Util.ShowWarning("No puede aceptar " + (detailBatch.QuantityScanned + qty).ToString("#,##0.##########") +
	                        " " + subProductTransfer.Name + (subProductTransfer.ItemSelected.Id != 0 ? " (" + subProductTransfer.UnitOfMeasure + ") " : "") +
	                        batchText + " debido a que la cantidad transferida es de " + detailBatch.QuantityProduced.ToString("#,##0.##########"), parent);
	                    ResetBarCode();
	                    return;
	                }

	                UtilWindowUC.Alert("scannerBeep");
	                // Row Quantity and batch QuantityScanned are raised together, so the row total
	                // stays the sum of its batch scans.
	                subProductTransfer.Quantity += qty;
	                subProductTransfer.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault().QuantityScanned += qty;
	                ReloadGrid();
	            }
	        }
	        catch (Exception)
	        {
	            throw;
	        }
	    }

        #endregion

        /// <summary>
        /// Opens the scanned-quantity editor on the selected row without blocking. The editor works
        /// on the same row object, and the grid picks up its changes when Window_Activated fires.
        /// </summary>
        private void btnEditQuantityScanned_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgInputByTransferDetail.SelectedItem == null)
                    return;

                SubProductTransferScannedDetail subProductTransferScannedDetail =
                    new SubProductTransferScannedDetail((SubProductTransfer)dgInputByTransferDetail.SelectedItem, false);
                subProductTransferScannedDetail.Show();
                
            }
            catch (Exception exc)
            {
                Util.ShowWarning(ExceptionManagement.Publish(exc).Message, parent);
            }
        }

        /// <summary>
        /// Fires whenever this window regains focus, such as when the editor opened from
        /// btnEditQuantityScanned_Click is left or closed, so the grid is rebound to show its
        /// edits.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            try
            {
                ReloadGrid();
            }
            catch (Exception exc)
            {
                Util.ShowWarning(ExceptionManagement.Publish(exc).Message, parent);
            }
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reveals the flag column on the first attempt, even if the user then cancels.
                colIsReceiveLessThanTransfered.Visibility = System.Windows.Visibility.Visible;

                // Only when a row is flagged as received short does the user get this extra
                // confirmation; AcceptTransfer then asks its own confirmation as well.
                if (SubProductsTransfer.Where(c => c.IsReceiveLessThanTransfered).ToList().Count > 0)
                {
                    Message_Window message = new Message_Window("Existen productos donde se acepta menos de lo transferido, estás seguro que deseas continuar?", MessageType.Delete, parent);
                    bool? result = message.ShowDialog();

                    if (result == true)
                        AcceptTransfer();
                    else
                        return;
                }
                else
                    AcceptTransfer();
            }
            catch (Exception exc)
            {
                Util.ShowWarning(ExceptionManagement.Publish(exc).Message, parent);
            }
        }

        /// <summary>
        /// Flattens rows into one AcceptedProduct per batch: Quantity is what was transferred and
        /// AcceptedQuantity is what was scanned. The cost sent under TotalCostWithProfitMargin is
        /// the batch TotalCost, and a merged batch reports only its first TransferDetailId. A row
        /// with three batches yields three entries.
        /// </summary>
        private List<AcceptedProduct> GetBodies()
        {
            try
            {
                List<AcceptedProduct> transferDetail = new List<AcceptedProduct>();

                for (int i = 0; i < SubProductsTransfer.Count; i++)
                {
                    foreach (var batch in SubProductsTransfer[i].Batches)
                    {
                        transferDetail.Add(new AcceptedProduct
                        {
                            Quantity = batch.QuantityProduced,
                            AcceptedQuantity = batch.QuantityScanned,
                            ProductId = SubProductsTransfer[i].SubProductId,
                            PresentationId = SubProductsTransfer[i].ItemSelected.Id,
                            TransferDetailId = batch.TransferDetailId,
                            TotalCostWithProfitMargin = batch.TotalCost,
                            Batch = batch.Batch
                        });
                    }

                }

                return transferDetail;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// async void like GetTransferById, and its own catch shows all failures. An empty date
        /// picker converts to an empty string, fails TryParse and stops before any confirmation.
        /// </summary>
        public async void AcceptTransfer()
        {
            try
            {
                DateTime receptionDate;

                if (!DateTime.TryParse(Convert.ToString(dpRealDate.SelectedDate), out receptionDate))
                {
                    Util.ShowWarning("Fecha de entrada incorrecta, favor de revisar.", parent);
                    return;
                }

                // The confirmation text shows today's date, while the request below sends the date
                // chosen in the picker.
                Message_Window message = new Message_Window(string.Format(
                        "Estás seguro que deseas aceptar la transferencia, ya que el movimiento quedará registrado con el usuario: {0}, con fecha de: {1}", Context.User.Name, DateTime.Now.ToString("yyyy-MM-dd")), MessageType.Delete, parent);
                bool? result = message.ShowDialog();

                if (result == true)
                {
                    Util.StartLoadingSpinner(gridMain, loadingSpinner);
                    // Sends the picked date as yyyy-MM-dd, the devolution text and the serialized
                    // per-batch bodies in one call.
                    string response = await transferRepository.AcceptTransfer(Context.Subsidiary.Id.ToString(), TransferId.ToString(), Convert.ToDateTime(dpRealDate.SelectedDate).ToString("yyyy-MM-dd"), txtDevolutionDescription.Text, JsonConvert.SerializeObject(GetBodies() ));
                    Util.EndLoadingSpinner(gridMain, loadingSpinner);

                    JObject jObject = JObject.Parse(response);
                    // On success the server message is shown, then the list window reopens with
                    // the same filters and this one closes. On failure the window stays open with
                    // the scans kept.
                    if (jObject["MessageType"].ToString() == "1")
                    {
                        Util.ShowWarning(jObject["Message"].ToString(), parent);
                        new InputsByTransfer() { InputsByTransferFilters = InputsByTransferFilters }.Show();
                        this.Close();
                    }
                    else
                    {
                        Util.ShowWarning(jObject["Message"].ToString(), parent);
                    }
                }
                else
                    return;
            }
            catch (Exception exc)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(exc).Message, parent);
            }
        }

        /// <summary>
        /// Sets every row and batch to its full transferred quantity before calling AcceptTransfer.
        /// If the user then fails the date check or cancels the confirmation, the filled quantities
        /// stay in place.
        /// </summary>
        private void btnAcceptAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (var transferDetail in SubProductsTransfer)
                {
                    transferDetail.Quantity = transferDetail.QuantityRequired;

                    foreach (var itemBatch in transferDetail.Batches)
                        itemBatch.QuantityScanned = itemBatch.QuantityProduced;
                }

                ReloadGrid();
                // AcceptTransfer is not awaited, so its failures are reported inside it, not by
                // this catch.
                AcceptTransfer();
            }
            catch (Exception exc)
            {
                Util.ShowWarning(ExceptionManagement.Publish(exc).Message, parent);
            }
        }

        /// <summary>
        /// Checks the date the same way as AcceptTransfer before confirming. Rejection sends no
        /// scanned quantities or description.
        /// </summary>
        private void btnReject_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DateTime receptionDate;

                if (!DateTime.TryParse(Convert.ToString(dpRealDate.SelectedDate), out receptionDate))
                {
                    Util.ShowWarning("Fecha de entrada incorrecta, favor de revisar.", parent);
                    return;
                }

                Message_Window message = new Message_Window(string.Format(
                        "Estás seguro que deseas rechazar la transferencia, ya que el movimiento quedará registrado con el usuario: {0}, con fecha de: {1}", 
                        Context.User.Name, DateTime.Now.ToString("yyyy-MM-dd")), MessageType.Delete, parent);
                bool? result = message.ShowDialog();

                if (result == true)
                    RejectTransfer();
            }
            catch (Exception exc)
            {
                Util.ShowWarning(ExceptionManagement.Publish(exc).Message, parent);
            }
        }

        /// <summary>
        /// Handles the request and response the same way as AcceptTransfer, but sends only the
        /// subsidiary, the transfer id and the picked date.
        /// </summary>
        public async void RejectTransfer()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string response = await transferRepository.RejectTransfer(Context.Subsidiary.Id.ToString(), TransferId.ToString(), Convert.ToDateTime(dpRealDate.SelectedDate).ToString("yyyy-MM-dd"));
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject jObject = JObject.Parse(response);
                if (jObject["MessageType"].ToString() == "1")
                {
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
                    new InputsByTransfer() { InputsByTransferFilters = InputsByTransferFilters }.Show();
                    this.Close();
                }
                else
                {
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
                }
            }
            catch (Exception exc)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(exc).Message, parent);
            }
        }

        /// <summary>
        /// Clears the box and returns focus to it so the next scan lands there.
        /// </summary>
        private void ResetBarCode()
        {
            txtBarCode.Text = "";
            txtBarCode.Focus();
        }

        /// <summary>
        /// Clearing ItemsSource before reassigning the same List forces the grid to re-read it,
        /// since a List raises no change notifications. Every reload also resets the barcode box,
        /// so focus is ready for the next scan.
        /// </summary>
        public void ReloadGrid()
        {
            try
            {
                dgInputByTransferDetail.ItemsSource = null;
                dgInputByTransferDetail.ItemsSource = SubProductsTransfer;
                ResetBarCode();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
