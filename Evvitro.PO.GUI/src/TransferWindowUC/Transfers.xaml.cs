/*
 * Shows the current subsidiary's transfers in a paged grid that can be filtered by reference,
 * status and date range, and offers per-row export, cancel, view and edit actions. Window_Loaded
 * seeds the filters and paging state, then FillTransfersGrid asks TransferRepository for one page
 * and reads a JSON reply in which MessageType "1" means success. The filter object, PageSelected
 * and TotalPages are shared by the search, paging and page-size handlers, and each of them ends by
 * calling FillTransfersGrid again. Windows opened for creating or editing receive the same
 * TransferFilters instance and this window closes, so the filters can survive the round trip.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Evvitro.PO.Backend.Context;
using Evvitro.PO.Backend.Entities.Inventory;
using Evvitro.PO.Backend.Entities.Transfers;
using Evvitro.PO.Backend.Repositories;
using System;
using System.Windows;
using RALVEVEL.Common;
using RALVEVEL.Common.ExceptionManagement;

namespace Evvitro.PO.GUI.TransferWindowUC
{
    public partial class Transfers : Window
    {
        #region Atributos
        /// <summary>
        /// Can be assigned by the opening window before Show; when still null at load time it is
        /// replaced by defaults. The same instance is handed on to MakeTransfer and
        /// TransferSuggested.
        /// </summary>
        public TransferFilters TransferFilters { get; set; }
        /// <summary>
        /// Created lazily on first access, so every request made by this window goes through one
        /// repository instance unless the setter replaces it.
        /// </summary>
        public TransferRepository transferRepository
        {
            get
            {
                if (_transferRepository == null) { _transferRepository = new TransferRepository(); }
                return _transferRepository;
            }
            set { _transferRepository = value; }
        }
        private TransferRepository _transferRepository;
        /// <summary>
        /// Resolved lazily through Window.GetWindow and then cached; it is used as the owner of
        /// warnings and of the cancel confirmation dialog.
        /// </summary>
        private Window parent
        {
            get
            {
                if (_parent == null) { _parent = Window.GetWindow(this); }
                return _parent;
            }
            set { _parent = value; }
        }
        private Window _parent;
        /// <summary>
        /// One-based page number sent to the server, kept equal to txtPage's text whenever it is
        /// set through SetPage.
        /// </summary>
        public int PageSelected { get; set; }
        /// <summary>
        /// Taken from the server's "totalPages" on each successful load; it bounds the Next and
        /// Last buttons and the typed page number.
        /// </summary>
        public int TotalPages { get; set; }
        /// <summary>
        /// Set to false before the page-size list is filled, so that the first selection change
        /// only flips this flag instead of reloading the grid.
        /// </summary>
        public bool IsPageSizeSelected { get; set; }
        #endregion

        #region Métodos
        public Transfers()
        {
            InitializeComponent();
        }
        #endregion

        #region Eventos
        /// <summary>
        /// Sets up the filter controls from TransferFilters first, because FillTransfersGrid reads
        /// the filters and the page size combo box when it builds its request.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(TopBar, User.Name, Subsidiary.Name);

                // Defaults cover the current month so far: opened on the 15th, StartDate is the
                // 1st of that month at midnight and EndDate is the current moment; status "0" is
                // passed through to the status combo box as the selected value.
                if (TransferFilters == null)
                {
                    TransferFilters = new TransferFilters()
                    {
                        Reference = "",
                        StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 01),
                        EndDate = DateTime.Now,
                        TransferStatusId = "0"
                    };
                }

                txtTransferReference.Text = TransferFilters.Reference;
                dpStartDate.SelectedDate = TransferFilters.StartDate;
                dpEndDate.SelectedDate = TransferFilters.EndDate;
                UtilWindowUC.FillComboBoxStatusTransfer(cbTransferStatus, TransferFilters.TransferStatusId);

                // Page 1 and a single total page are assumed until the first reply replaces
                // TotalPages. If filling cbPageSize raises a selection change, the handler only
                // sets IsPageSizeSelected, so the grid is requested once, by the call below.
                SetPage(1);
                TotalPages = 1;
                IsPageSizeSelected = false;
                UtilWindowUC.FillPageSizeDDL(cbPageSize);
                FillTransfersGrid();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Declared async void, so callers cannot await it or catch its errors; every failure is
        /// handled here by ending the spinner and showing a warning. The request sends the page,
        /// the selected page size, the subsidiary id, the reference and status filters, and both
        /// dates formatted as yyyy-MM-dd.
        /// </summary>
        public async void FillTransfersGrid()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                JObject oJObject = JObject.Parse(await transferRepository.GetTransfersIssuedWithPending(PageSelected.ToString(), cbPageSize.SelectedValue.ToString(), Subsidiary.Id.ToString(), 
                                                                                                          TransferFilters.Reference, TransferFilters.TransferStatusId, 
                                                                                                          TransferFilters.StartDate.ToString("yyyy-MM-dd"), TransferFilters.EndDate.ToString("yyyy-MM-dd")));
                // Any MessageType other than "1" is treated as a failure, and its "Message" is
                // shown to the user.
                if (oJObject["MessageType"].ToString() == "1")
                {
                    System.Collections.Generic.List<Transfer> oTransfers = new System.Collections.Generic.List<Transfer>();
                    oTransfers = JsonConvert.DeserializeObject<System.Collections.Generic.List<Transfer>>(oJObject["transfers"].ToString());

                    // Clearing ItemsSource before assigning the new list makes the grid rebind
                    // even when the list's contents look alike.
                    dgTransfers.ItemsSource = null;
                    dgTransfers.ItemsSource = oTransfers;
                    dgTransfers.Visibility = Visibility.Visible;

                    TotalPages = Convert.ToInt32(oJObject["totalPages"].ToString());
                    lbTotalPages.Content = string.Format("de {0}", TotalPages.ToString());

                    // Covers a page that no longer exists, for example page 5 after a narrower
                    // filter leaves 3 pages; the page number returned by the server is adopted.
                    // The grid already holds the returned rows, so no second request is made.
                    if (PageSelected > TotalPages) 
                    {
                        PageSelected = Convert.ToInt32(oJObject["page"].ToString());
                        txtPage.Text = PageSelected.ToString();
                    }

                    if (oTransfers.Count > 0)
                    {
                        // Shows the server's row range, for example "Mostrando 11 - 20 de 45" for
                        // page 2 with 10 rows per page.
                        lbDetailRows.Content = string.Format("Mostrando {0} - {1} de {2}", oJObject["rowNumberStart"].ToString(), oJObject["rowNumberEnd"].ToString(), oJObject["totalRecords"].ToString());
                    }
                    else 
                    {
                        lbDetailRows.Content = "Sin registros que mostrar";
                        // An empty result resets the page counter to 1 without another request, so
                        // the next navigation starts from the first page.
                        SetPage(1);
                    }

                    Util.EndLoadingSpinner(gridMain, loadingSpinner);
                }
                else
                {
                    Util.EndLoadingSpinner(gridMain, loadingSpinner);
                    Util.ShowWarning(oJObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshTransfersGrid();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Validates both dates, copies the controls into TransferFilters and reloads while keeping
        /// the current page. Exceptions are rethrown, so each caller must catch them;
        /// btnSearch_Click and the cancel methods do.
        /// </summary>
        private void RefreshTransfersGrid()
        {
            try
            {
                // An empty date picker gives a null SelectedDate, which Convert.ToString turns
                // into an empty string, so TryParse fails and the search is stopped with a
                // warning.
                if (!DateTime.TryParse(Convert.ToString(dpStartDate.SelectedDate), out _))
                {
                    Util.ShowWarning("Fecha inicio incorrecta, favor de revisar.", parent);
                    return;
                }

                if (!DateTime.TryParse(Convert.ToString(dpEndDate.SelectedDate), out _))
                {
                    Util.ShowWarning("Fecha fin incorrecta, favor de revisar.", parent);
                    return;
                }

                TransferFilters.Reference = txtTransferReference.Text;
                // Safe to convert here because both values were checked above; only the filter
                // object changes, and the request picks it up in FillTransfersGrid.
                TransferFilters.StartDate = Convert.ToDateTime(dpStartDate.SelectedDate);
                TransferFilters.EndDate = Convert.ToDateTime(dpEndDate.SelectedDate);
                TransferFilters.TransferStatusId = cbTransferStatus.SelectedValue.ToString();

                FillTransfersGrid();
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void btnPDF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each row's button has the row's Transfer as its DataContext, which identifies
                // the transfer to act on.
                Transfer transfer = ((FrameworkElement)sender).DataContext as Transfer;
                ExportTransferPDF(Subsidiary.Id.ToString(), transfer.Id.ToString());
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Ends the spinner as soon as the reply arrives and before parsing, so the spinner is not
        /// left running while the PDF viewer opens. "FileStream" is converted to bytes by Json.NET,
        /// which reads a JSON string as base64, and the viewer is shown non-modally.
        /// </summary>
        public async void ExportTransferPDF(string subsidiaryId, string transferId)
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                string sResult = await transferRepository.ExportTransferPDF(subsidiaryId, transferId);
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject oJObject = JObject.Parse(sResult);
                if (oJObject["MessageType"].ToString() == "1")
                {
                    byte[] voucherPDF = oJObject["FileStream"].ToObject<byte[]>();

                    PdfViewer oVisorPDF = new PdfViewer(voucherPDF, Evvitro.PO.Backend.Constants.WPF.Window.TransferReceived);
                    oVisorPDF.Show();
                }
                else
                {
                    Util.ShowWarning(oJObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                // Also ends the spinner here, because an exception raised before the await
                // completes skips the call above.
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// The menu, subsidiary menu and login buttons each open the target window and close this
        /// one; none of them passes TransferFilters along.
        /// </summary>
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            Menu oMenu = new Menu();
            oMenu.Show();
            this.Close();
        }
        private void btnMenuSubsidiary_CustomClick(object sender, RoutedEventArgs e)
        {
            SubsidiaryMenu oSubsidiaryMenu = new SubsidiaryMenu();
            oSubsidiaryMenu.Show();
            this.Close();
        }
        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            Login oLogin = new Login();
            oLogin.Show();
            this.Close();
        }
        private void btnNewTransferSuggested_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Id 0 opens the suggested-transfer window for a new transfer; the filters are
                // passed on, and this window closes.
                TransferSuggested oTransferSuggested = new TransferSuggested(0);
                oTransferSuggested.TransferFilters = TransferFilters;
                oTransferSuggested.Show();
                this.Close();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Transfer transfer = ((FrameworkElement)sender).DataContext as Transfer;
                // Existing transfers are cancelled by subsidiary and transfer id, while drafts
                // need only their own id.
                if (transfer.IsTransferExisting) { CancelTransfer(Subsidiary.Id.ToString(), transfer.Id.ToString()); }
                else { CancelTransferDraft(transfer.Id.ToString()); }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Proceeds only when the confirmation dialog returns true; closing it or declining leaves
        /// the transfer untouched. The server's message is shown on success and on failure alike.
        /// </summary>
        public async void CancelTransfer(string subsidiaryId, string transferId)
        {
            try
            {
                RALVEVEL.Common.Windows.Message_Window oMessage_Window = new RALVEVEL.Common.Windows.Message_Window("Estás seguro que deseas cancelar la transferencia?", RALVEVEL.Common.Windows.MessageType.Confirmation, this.parent);
                bool? bResult = oMessage_Window.ShowDialog();
                if (bResult == true)
                {
                    Util.StartLoadingSpinner(gridMain, loadingSpinner);
                    string sResult = await transferRepository.CancelTransfer(subsidiaryId, transferId);
                    Util.EndLoadingSpinner(gridMain, loadingSpinner);

                    JObject oJObject = JObject.Parse(sResult);
                    if (oJObject["MessageType"].ToString() == "1")
                    {
                        // The refresh reads the filter controls again, so any filter text edited
                        // but not yet searched is applied by this reload as well.
                        RefreshTransfersGrid();
                    }
                    Util.ShowWarning(oJObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Works the same way as CancelTransfer, but calls the draft endpoint with the draft id
        /// only.
        /// </summary>
        public async void CancelTransferDraft(string transferDraftId)
        {
            try
            {
                RALVEVEL.Common.Windows.Message_Window oMessage_Window = new RALVEVEL.Common.Windows.Message_Window("Estás seguro que deseas cancelar la transferencia?", RALVEVEL.Common.Windows.MessageType.Confirmation, this.parent);
                bool? bResult = oMessage_Window.ShowDialog();
                if (bResult == true)
                {
                    Util.StartLoadingSpinner(gridMain, loadingSpinner);
                    string sResult = await transferRepository.CancelTransferDraft(transferDraftId);
                    Util.EndLoadingSpinner(gridMain, loadingSpinner);

                    JObject oJObject = JObject.Parse(sResult);
                    if (oJObject["MessageType"].ToString() == "1")
                    {
                        RefreshTransfersGrid();
                    }
                    Util.ShowWarning(oJObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Transfer transfer = ((FrameworkElement)sender).DataContext as Transfer;

                // The detail window opens next to this one, and this window stays open.
                TransferDetail oTransferDetail = new TransferDetail(transfer.Id);
                oTransferDetail.Show();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetPage(1);
                FillTransfersGrid();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // At page 1 the page number stays as it is, but the grid is still reloaded.
                if ((PageSelected - 1) >= 1) { SetPage(PageSelected - 1); }

                FillTransfersGrid();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Bounded by the TotalPages from the last reply; on the last page the current page
                // is simply reloaded.
                if ((PageSelected + 1) <= TotalPages) { SetPage(PageSelected + 1); }

                FillTransfersGrid();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Relies on TotalPages from the most recent reply, which is 1 before the first
                // load completes.
                SetPage(TotalPages);
                FillTransfersGrid();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        private void txtPage_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key.Equals(System.Windows.Input.Key.Return))
                {
                    int page;
                    // Accepts only whole numbers from 1 to TotalPages; with 4 pages, typing 7 or
                    // "abc" restores the previous page number in the box. The grid is reloaded in
                    // either case.
                    if (int.TryParse(((System.Windows.Controls.TextBox)sender).Text, out page) && (page > 0 && page <= TotalPages))
                    {
                        PageSelected = page;
                    }
                    else 
                    {
                        txtPage.Text = PageSelected.ToString();
                    }

                    FillTransfersGrid();
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Keeps PageSelected and the page text box in step; the paging handlers use this instead
        /// of setting the property directly.
        /// </summary>
        private void SetPage(int page) 
        {
            PageSelected = page;
            txtPage.Text = PageSelected.ToString();
        }
        private void cbPageSize_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // The first change is the one caused by filling the list at load; later changes
                // return to page 1, since the old page number may not exist at the new size.
                if (!IsPageSizeSelected)
                {
                    IsPageSizeSelected = true;
                }
                else 
                {
                    SetPage(1);
                    FillTransfersGrid();
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        private void btnNewTransfer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Id 0 opens MakeTransfer for a new transfer, carrying the current filters.
                MakeTransfer oMakeTransfer = new MakeTransfer(0);
                oMakeTransfer.TransferFilters = TransferFilters;
                oMakeTransfer.Show();
                this.Close();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            var transfer = ((FrameworkElement)sender).DataContext as Transfer;

            // Transfer types 1 and 2 are edited in TransferSuggested and type 4 in MakeTransfer;
            // any other type id leaves this window as it is.
            if (transfer.TransferTypeId == 1 || transfer.TransferTypeId == 2) 
            {
                TransferSuggested oTransferSuggested = new TransferSuggested(transfer.Id);
                oTransferSuggested.TransferFilters = TransferFilters;
                oTransferSuggested.Show();
                this.Close();
            }
            else if (transfer.TransferTypeId == 4)
            {
                MakeTransfer oMakeTransfer = new MakeTransfer(transfer.Id);
                oMakeTransfer.TransferFilters = TransferFilters;
                oMakeTransfer.Show();
                this.Close();
            }
        }
        private void btnXLS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Transfer transfer = ((FrameworkElement)sender).DataContext as Transfer;
                ExportTransferXLS(Subsidiary.Id.ToString(), transfer.Id.ToString(), transfer.Reference);
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Downloads the transfer as an XLS byte array and asks the user where to save it. The
        /// default name combines the reference with a yyyyMMddHHmmss timestamp, such as
        /// TransferenciaRealizada_T-10_ followed by the 14 timestamp digits and .xls. The file is
        /// written only when the dialog returns true.
        /// </summary>
        private async void ExportTransferXLS(string subsidiaryId, string transferId, string reference)
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                string sResult = await transferRepository.ExportTransferXLS(subsidiaryId, transferId);
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject oJObject = JObject.Parse(sResult);
                if (oJObject["MessageType"].ToString() == "1")
                {
                    byte[] voucherXLS = oJObject["FileStream"].ToObject<byte[]>();

                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.FileName = string.Format("TransferenciaRealizada_{0}_{1}.xls", reference, DateTime.Now.ToString("yyyyMMddHHmmss"));
                    saveFileDialog.DefaultExt = ".xls";

                    var dialogResult = saveFileDialog.ShowDialog();
                    if (dialogResult == true)
                    {
                        Util.ByteArrayToFile(saveFileDialog.FileName, voucherXLS);
                    }
                }
                else
                {
                    Util.ShowWarning(oJObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        #endregion
    }
}
