/*
 * Shows a paged, filterable list of transfers received by the current subsidiary, using a JSON web
 * API reached through lazily created repositories. On load it fills the filters, page size and
 * status combos, then fetches the source subsidiaries, and only once those arrive does it run the
 * first grid query. Search, paging, page-size and page-number changes all copy state into
 * InputsByTransferFilters and PageSelected and then call FillTransfersReceivedGrid, which reads
 * both. Each response is parsed as a JObject: a MessageType of "1" leads to reading the payload,
 * and any other value shows the server's Message as a warning. Row buttons open detail windows or
 * export a transfer as PDF or XLS.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using RALVEVEL.Common;
using static Evvitro.PO.Backend.Context;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.Inventory;
using Evvitro.PO.Backend.Entities.Transfers;
using Evvitro.PO.Backend.Repositories;
using ExceptionManagement = RALVEVEL.Common.ExceptionManagement;

namespace Evvitro.PO.GUI.TransferWindowUC
{
    /// <summary>
    /// Interaction logic for InputsByTransfer.xaml
    /// </summary>
    public partial class InputsByTransfer : Window
    {
        /// <summary>
        /// Backing fields for the lazy properties below; a null field means the object is created
        /// on the next read.
        /// </summary>
        private TransferRepository _transferRepository;
        private ProductionOrderRepository _productionOrderRepository;
        private Window _parent;
        private InventoryRepository _inventoryRepository;

        /// <summary>
        /// Items loaded from the API for the two source combos; listWarehouseSource starts as an
        /// empty list in GetSubsidiarySource and is cleared when the subsidiary changes.
        /// </summary>
        public List<Item> listSubsidiarySource { get; set; }
        public List<Item> listWarehouseSource { get; set; }
        /// <summary>
        /// Filter state shared with InputByTransferDetail through btnEdit_Click; if a caller sets
        /// it before the window loads, Window_Loaded keeps it instead of applying defaults.
        /// </summary>
        public InputsByTransferFilters InputsByTransferFilters { get; set; }
        /// <summary>
        /// The setter lets a caller supply a repository; otherwise the getter creates one on first
        /// access and reuses it afterwards.
        /// </summary>
        public TransferRepository transferRepository
        {
            get
            {//Lazy loading
                if (_transferRepository == null)
                {
                    _transferRepository = new TransferRepository();
                }
                return _transferRepository;
            }
            set { _transferRepository = value; }
        }
        
        public ProductionOrderRepository productionOrderRepository
        {
            get
            {//Lazy loading
                if (_productionOrderRepository == null)
                {
                    _productionOrderRepository = new ProductionOrderRepository();
                }
                return _productionOrderRepository;
            }
            set { _productionOrderRepository = value; }
        }

        /// <summary>
        /// Owner passed to every warning; Window.GetWindow is called once and its result is cached.
        /// </summary>
        private Window parent
        {
            get
            {//Lazy loading
                if (_parent == null)
                {
                    _parent = Window.GetWindow(this);
                }
                return _parent;
            }
            set { _parent = value; }
        }
        public InventoryRepository inventoryRepository
        {
            get
            {//Lazy loading
                if (_inventoryRepository == null)
                {
                    _inventoryRepository = new InventoryRepository();
                }
                return _inventoryRepository;
            }
            set { _inventoryRepository = value; }
        }
        /// <summary>
        /// Set to false just before the matching combo is filled; its SelectionChanged handler only
        /// records the first change after the reset and acts on later ones.
        /// </summary>
        public bool IsSubsidiarySourceSelected { get; set; }
        /// <summary>
        /// One-based page number sent to the API; SetPage keeps it and txtPage in step.
        /// </summary>
        public int PageSelected { get; set; }
        /// <summary>
        /// Upper bound for the Next, Last and typed-page navigation, refreshed from "totalPages" on
        /// every grid fill.
        /// </summary>
        public int TotalPages { get; set; }
        public bool IsPageSizeSelected { get; set; }

        public InputsByTransfer()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(TopBar, Backend.Context.User.Name, Backend.Context.Subsidiary.Name);

                // Defaults cover the current month up to this moment, with an empty reference and
                // "0" for status, subsidiary and warehouse ids.
                if (InputsByTransferFilters == null)
                    InputsByTransferFilters = new InputsByTransferFilters { Reference = "", StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1), EndDate = DateTime.Now, TransferStatusId = "0", SubsidiarySourceId = "0", WarehouseSourceId = "0" };

                dpStartDate.SelectedDate = InputsByTransferFilters.StartDate;
                dpEndDate.SelectedDate = InputsByTransferFilters.EndDate;
                txtTransferName.Text = InputsByTransferFilters.Reference;
                UtilWindowUC.FillComboBoxStatusTransfer(cbTransferStatus, InputsByTransferFilters.TransferStatusId);

                // Page and page size must be ready here because the grid query started from
                // GetSubsidiarySource reads PageSelected and cbPageSize.SelectedValue.
                SetPage(1);
                TotalPages = 1;
                // Reset before FillPageSizeDDL so that the first selection change on the page-size
                // combo does not start a second grid query.
                IsPageSizeSelected = false;
                UtilWindowUC.FillPageSizeDDL(cbPageSize);

                // Reset before GetSubsidiarySource fills the combo, so the first change does not
                // clear the warehouse list.
                IsSubsidiarySourceSelected = false;
                GetSubsidiarySource();
            }
            catch (Exception exception)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }

        /// <summary>
        /// Async void, so callers go on without waiting and any error is handled inside. It runs
        /// the first grid query only after a valid subsidiary response, which means a failure here
        /// leaves the grid unfilled.
        /// </summary>
        public async void GetSubsidiarySource()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string response = await transferRepository.GetTargetSubsidiariesBySourceSubsidiary(Backend.Context.Subsidiary.Id, false, false);//Request to WEB API
                // The spinner is ended before parsing, so FillTransfersReceivedGrid can start its
                // own spinner cleanly.
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                JObject objectJson = JObject.Parse(response);
                if (objectJson["MessageType"].ToString() == "1")
                {
                    listSubsidiarySource = JsonConvert.DeserializeObject<List<Item>>(objectJson["subsidiaries"].ToString());
                    // The warehouse combo starts out filled from an empty list; warehouses are
                    // loaded only after a subsidiary is picked.
                    listWarehouseSource = new List<Item>();

                    UtilWindowUC.FillComboBox(cbSubsidiarySource, listSubsidiarySource);
                    UtilWindowUC.FillComboBox(cbWarehouseSource, listWarehouseSource);
                    FillTransfersReceivedGrid();
                }
                else
                {
                    Util.ShowWarning(objectJson["Message"].ToString(), parent);
                }
            }
            catch (Exception exception)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }


        }
        private void cbSubsidiarySource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The first change after the flag is reset is only recorded and does nothing else.
                if (!IsSubsidiarySourceSelected)
                    IsSubsidiarySourceSelected = true;
                else
                {
                    // The previous warehouses are removed from both the combo and the list before
                    // loading new ones or showing the single key-0 entry.
                    cbWarehouseSource.Items.Clear();
                    listWarehouseSource.Clear();

                    // A value of "0" gets no API call. Instead one key-0 entry is added and
                    // selected, so RefreshTransfersGrid reads "0" as WarehouseSourceId.
                    if (cbSubsidiarySource.SelectedValue.ToString() != "0")
                        GetWarehouseSource();
                    else
                    {
                        cbWarehouseSource.SelectedValuePath = "Key";
                        cbWarehouseSource.DisplayMemberPath = "Value";
                        cbWarehouseSource.Items.Add(new KeyValuePair<long, string>(0, "Todos"));
                        cbWarehouseSource.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception exception)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }
        /// <summary>
        /// Asks the API for the warehouses of the subsidiary currently selected and replaces
        /// listWarehouseSource with the result.
        /// </summary>
        public async void GetWarehouseSource()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string response = await inventoryRepository.GetWarehousesBySubsidiary(cbSubsidiarySource.SelectedValue.ToString());//Request to WEB API
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                JObject objectJson = JObject.Parse(response);
                if (objectJson["MessageType"].ToString() == "1")
                {
                    listWarehouseSource = JsonConvert.DeserializeObject<List<Item>>(objectJson["warehouses"].ToString());
                    UtilWindowUC.FillComboBox(cbWarehouseSource, listWarehouseSource);
                }
                else
                {
                    Util.ShowWarning(objectJson["Message"].ToString(), parent);
                }
            }
            catch (Exception exception)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }
        /// <summary>
        /// Checks the dates, copies every filter control into InputsByTransferFilters and queries
        /// again. PageSelected is left unchanged, and a page beyond the new total is corrected by
        /// FillTransfersReceivedGrid.
        /// </summary>
        private void RefreshTransfersGrid()
        {
            try
            {
                // A cleared DatePicker gives a null SelectedDate, which Convert.ToString turns
                // into an empty string; TryParse then fails, a warning is shown and no query is
                // sent.
                if (!DateTime.TryParse(Convert.ToString(dpStartDate.SelectedDate), out DateTime dtStartDate))
                {
                    Util.ShowWarning("Fecha inicio incorrecta, favor de revisar.", parent);
                    return;
                }
                if (!DateTime.TryParse(Convert.ToString(dpEndDate.SelectedDate), out DateTime dtEndDate))
                {
                    Util.ShowWarning("Fecha fin incorrecta, favor de revisar.", parent);
                    return;
                }

                InputsByTransferFilters.Reference = txtTransferName.Text;
                InputsByTransferFilters.StartDate = Convert.ToDateTime(dpStartDate.SelectedDate);
                InputsByTransferFilters.EndDate = Convert.ToDateTime(dpEndDate.SelectedDate);
                InputsByTransferFilters.TransferStatusId = cbTransferStatus.SelectedValue.ToString();
                InputsByTransferFilters.SubsidiarySourceId = cbSubsidiarySource.SelectedValue.ToString();
                InputsByTransferFilters.WarehouseSourceId = cbWarehouseSource.SelectedValue.ToString();
                FillTransfersReceivedGrid();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the page, page size, subsidiary and filters, with dates formatted yyyy-MM-dd, then
        /// binds the "receivedTransfers" array to dgTransfers and updates the paging labels from
        /// "totalPages", "page", "rowNumberStart", "rowNumberEnd" and "totalRecords".
        /// </summary>
        public async void FillTransfersReceivedGrid()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string response = await transferRepository.GetTransfersReceived(this.PageSelected.ToString(), cbPageSize.SelectedValue.ToString(), Backend.Context.Subsidiary.Id.ToString(), InputsByTransferFilters.StartDate.ToString("yyyy-MM-dd"), InputsByTransferFilters.EndDate.ToString("yyyy-MM-dd"), InputsByTransferFilters.Reference, InputsByTransferFilters.TransferStatusId, InputsByTransferFilters.SubsidiarySourceId, InputsByTransferFilters.WarehouseSourceId);//Request to WEB API
                JObject objectJson = JObject.Parse(response);
                if (objectJson["MessageType"].ToString() == "1")
                {

                    List<Transfer> listTransfers = new List<Transfer>();

                    //Restore new list
                    listTransfers = JsonConvert.DeserializeObject<List<Transfer>>(objectJson["receivedTransfers"].ToString());

                    // Setting ItemsSource to null first makes the grid rebind even when the new
                    // list has the same contents.
                    dgTransfers.ItemsSource = null;
                    dgTransfers.ItemsSource = listTransfers;
                    dgTransfers.Visibility = Visibility.Visible;

                    TotalPages = Convert.ToInt32(objectJson["totalPages"].ToString());
                    lbTotalPages.Content = string.Format("de {0}", TotalPages);
                    // Example: viewing page 5 when a narrower filter leaves 3 pages; PageSelected
                    // becomes the server's "page" value and txtPage is updated to match.
                    if (PageSelected > TotalPages)
                    {
                        PageSelected = Convert.ToInt32(objectJson["page"].ToString());
                        txtPage.Text = PageSelected.ToString();
                    }
                    if (listTransfers.Count > 0)
                    {
                        lbDetailRows.Content = string.Format("Mostrando {0} - {1} de {2}", objectJson["rowNumberStart"].ToString(), objectJson["rowNumberEnd"].ToString(), objectJson["totalRecords"].ToString());
                    }
                    else
                    {
                        lbDetailRows.Content = "Sin registros que mostrar";
                        // With no rows, paging is reset to page 1 so the next query starts from
                        // the beginning.
                        SetPage(1);
                    }


                    Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                }
                else
                {
                    Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                    Util.ShowWarning(objectJson["Message"].ToString(), parent);
                }
            }
            catch (Exception exception)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
                
            }
        }
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshTransfersGrid();
            }
            catch (Exception exception)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            Menu menu = new Menu();
            menu.Show();
            this.Close();
        }
        private void btnMenuSubsidiary_CustomClick(object sender, RoutedEventArgs e)
        {
            SubsidiaryMenu subsidiaryMenu = new SubsidiaryMenu();
            subsidiaryMenu.Show();
            this.Close();
        }
        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            Login login = new Login();
            login.Show();
            this.Close();
        }
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Transfer transfer = (sender as FrameworkElement).DataContext as Transfer;

                // The current filters are passed along, which lets the detail window carry the
                // list's search state; this window then closes.
                InputByTransferDetail inputByTransferDetail = new InputByTransferDetail(transfer.Id) { InputsByTransferFilters = this.InputsByTransferFilters };

                inputByTransferDetail.Show();
                this.Close();
            }
            catch (Exception exception)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }
        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Transfer transfer = (sender as FrameworkElement).DataContext as Transfer;
                // Opens alongside this window, which stays open with its filters and page.
                TransferDetail transferDetail = new TransferDetail(transfer.Id);
                transferDetail.Show();
            }
            catch (Exception exception)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetPage(1);
                FillTransfersReceivedGrid();
            }
            catch (Exception exception)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On page 1 the page stays the same, but the grid is still queried again.
                if (this.PageSelected - 1 >= 1)
                    SetPage(this.PageSelected - 1);

                FillTransfersReceivedGrid();
            }
            catch (Exception exception)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The page only moves forward while it stays within TotalPages from the last
                // response; at the end the same page is reloaded.
                if (this.PageSelected + 1 <= TotalPages)
                    SetPage(this.PageSelected + 1);

                FillTransfersReceivedGrid();
            }
            catch (Exception exception)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetPage(TotalPages);
                FillTransfersReceivedGrid();
            }
            catch (Exception exception)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }
        /// <summary>
        /// Enter accepts a page from 1 to TotalPages. Example: with 4 pages, typing 7 puts the
        /// current page back into the box and reloads that page.
        /// </summary>
        private void txtPage_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key.Equals(System.Windows.Input.Key.Return))
                {
                    int page;
                    if (int.TryParse(((TextBox)sender).Text, out page) && page > 0 && page <= TotalPages)
                    {
                        // txtPage already shows this number, so only the field is updated, without
                        // going through SetPage.
                        PageSelected = page;
                    }
                    else
                        txtPage.Text = PageSelected.ToString();

                    FillTransfersReceivedGrid();
                }
            }
            catch (Exception exception)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }
        private void SetPage(int page)
        {
            PageSelected = page;
            txtPage.Text = PageSelected.ToString();
        }
        private void cbPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Skips the first selection change after load; after that, a new page size always
                // goes back to page 1.
                if (!IsPageSizeSelected)
                    IsPageSizeSelected = true;
                else
                {
                    SetPage(1);
                    FillTransfersReceivedGrid();
                }
            }
            catch (Exception exception)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }
        private void btnPDF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Transfer transfer = (sender as FrameworkElement).DataContext as Transfer;
                ExportTransferPDF(Backend.Context.Subsidiary.Id.ToString(), transfer.Id.ToString());
            }
            catch (Exception exception)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }
        /// <summary>
        /// Asks the API for the transfer as a PDF and opens a PdfViewer on the returned bytes,
        /// passing the constant that names this window.
        /// </summary>
        public async void ExportTransferPDF(string subsidiaryId, string transferId)
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string response = await transferRepository.ExportTransferPDF(subsidiaryId, transferId);//Request to WEB API
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                JObject objectJson = JObject.Parse(response);
                if (objectJson["MessageType"].ToString() == "1")
                {
                    // Json.NET reads a base64 string token into a byte array.
                    byte[] fileStreamResult = objectJson["FileStream"].ToObject<byte[]>();
                    PdfViewer pdfViewer = new PdfViewer(fileStreamResult, Evvitro.PO.Backend.Constants.WPF.Window.InputsByTransfer, null, false);
                    pdfViewer.Show();
                }
                else
                {
                    Util.ShowWarning(objectJson["Message"].ToString(), parent);
                }
            }
            catch (Exception exception)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }
        private void btnXLS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Transfer transfer = (sender as FrameworkElement).DataContext as Transfer;
                ExportTransferXLS(Backend.Context.Subsidiary.Id.ToString(), transfer.Id.ToString(), transfer.Reference);
            }
            catch (Exception exception)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }
        /// <summary>
        /// Fetches the XLS bytes and asks the user where to save them; if the dialog is cancelled,
        /// nothing is written.
        /// </summary>
        private async void ExportTransferXLS(string subsidiaryId, string transferId, string reference)
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string response = await transferRepository.ExportTransferXLS(subsidiaryId, transferId);//Request to WEB API
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);

                JObject objectJson = JObject.Parse(response);
                if (objectJson["MessageType"].ToString() == "1")
                {
                    byte[] fileStreamResult = objectJson["FileStream"].ToObject<byte[]>();

                    Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                    // The name is the transfer reference followed by a yyyyMMddHHmmss timestamp,
                    // so repeated exports of one transfer get different default names.
                    saveFileDialog.FileName = string.Format("TransferenciaRecibida_{0}_{1}.xls", reference, DateTime.Now.ToString("yyyyMMddHHmmss"));
                    saveFileDialog.DefaultExt = ".xls";
                    var result = saveFileDialog.ShowDialog();

                    // ShowDialog returns a nullable bool, so a false or null result skips the
                    // write.
                    if (result == true)
                    {
                        Util.ByteArrayToFile(saveFileDialog.FileName, fileStreamResult);
                    }
                }
                else
                {
                    Util.ShowWarning(objectJson["Message"].ToString(), parent);
                }
            }
            catch (Exception exception)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(exception).Message, parent);
            }
        }
    }

}
