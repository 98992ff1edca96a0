/*
 * Shows a paged, filterable report of inventory transfer details for the current subsidiary, and
 * exports the same filtered data to an .xls file. On load it sets the date range, fills the
 * page-size list and requests the destination subsidiaries; once those arrive it runs the first
 * search. FillReportTransferDetailGrid reads page, page size, reference, destination, product and
 * dates from the controls and binds the returned rows, and the paging buttons and page box change
 * PageSelected before calling it again. The repositories are created on first access unless a
 * caller assigns one. Each response is a JSON object whose "MessageType" equal to "1" marks
 * success; otherwise its "Message" is shown as a warning.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evvitro.PO.Backend.Repositories;
using RALVEVEL.Common.ExceptionManagement;
using RALVEVEL.Common;
using Evvitro.PO.Backend;
using Evvitro.PO.Backend.Constants;
using Evvitro.PO.Backend.Entities;

namespace Evvitro.PO.GUI.ReportsWindowUC
{
    /// <summary>
    /// Interaction logic for TransferReport.xaml
    /// </summary>
    public partial class TransferReport : Window
    {
        /// <summary>
        /// Backing field for inventoryRepository; stays null until the getter first runs or a
        /// caller assigns an instance.
        /// </summary>
        private InventoryRepository _inventoryRepository;
        private Window _parent;

        public List<Item> listSubsidiaryDestination { get; set; }
        /// <summary>
        /// The getter creates a repository on first read and reuses it afterwards, so tests or
        /// callers can inject one through the setter beforehand.
        /// </summary>
        public InventoryRepository inventoryRepository
        {
            get
            {
                if (_inventoryRepository == null)
                {
                    _inventoryRepository = new InventoryRepository();
                }

                return _inventoryRepository;
            }

            set
            {
                _inventoryRepository = value;
            }
        }

        /// <summary>
        /// Owner passed to every warning dialog; resolved once with Window.GetWindow(this) and then
        /// cached in _parent.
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

        private ProductionOrderRepository _productionOrderRepository;
        public ProductionOrderRepository productionOrderRepository
        {
            get
            {
                if (_productionOrderRepository == null)
                {
                    _productionOrderRepository = new ProductionOrderRepository();
                }

                return _productionOrderRepository;
            }

            set
            {
                _productionOrderRepository = value;
            }
        }

        private TransferRepository _transferRepository;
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

            set
            {
                _transferRepository = value;
            }
        }

        /// <summary>
        /// PageSelected is the 1-based page requested on the next search; TotalPages is taken from
        /// the last successful response and bounds the Next, Last and page-box navigation.
        /// </summary>
        public int PageSelected { get; set; }
        public int TotalPages { get; set; }
        /// <summary>
        /// Starts false on load so the first page-size SelectionChanged only sets it to true; later
        /// selection changes go back to page 1 and search again.
        /// </summary>
        public bool IsPageSizeSelected { get; set; }

        public TransferReport()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Util.SetInformationTopBar(TopBar, Backend.Context.User.Name, Backend.Context.Subsidiary.Name);
            // The default range runs from the first day of the current month up to the current
            // moment.
            dpStartDate.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            dpEndDate.SelectedDate = DateTime.Now;
            // SetPage also writes txtPage, so the box shows 1 before any data arrives; TotalPages
            // is 1 until a response replaces it.
            SetPage(1);
            TotalPages = 1;
            IsPageSizeSelected = false;
            UtilWindowUC.FillPageSizeDDL(cbPageSize);
            // The first grid search is started from inside GetSubsidiaryDestination, not here;
            // being async void, it returns before the request completes.
            GetSubsidiaryDestination();
        }

        /// <summary>
        /// Exceptions are caught inside because an async void method cannot be awaited by
        /// Window_Loaded.
        /// </summary>
        public async void GetSubsidiaryDestination()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                string response = await transferRepository.GetTargetSubsidiariesBySourceSubsidiary(Backend.Context.Subsidiary.Id, false, true);
                // The spinner is stopped before parsing; if parsing throws, the catch block ends
                // it again and shows the published message.
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);                
                JObject oReturn = JObject.Parse(response);
                if (oReturn["MessageType"].ToString() == "1")
                {
                    listSubsidiaryDestination = JsonConvert.DeserializeObject<List<Item>>(oReturn["subsidiaries"].ToString());
                    // The combo must be filled before the grid search, because
                    // FillReportTransferDetailGrid calls
                    // cbSubsidiaryDestination.SelectedValue.ToString(), which throws when nothing
                    // is selected.
                    UtilWindowUC.FillComboBox(cbSubsidiaryDestination, listSubsidiaryDestination, true, "Todos", 0, null);
                    FillReportTransferDetailGrid();
                }
                else
                {
                    Util.ShowWarning(oReturn["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public async void FillReportTransferDetailGrid()
        {
            try
            {
                DateTime dtOut = new DateTime();

                // Only checks that each picker holds a date: a cleared picker gives a null value,
                // Convert.ToString turns it into an empty string, TryParse fails and the search
                // stops with a warning.
                if (!DateTime.TryParse(Convert.ToString(dpStartDate.SelectedDate),out dtOut))
                {
                    Util.ShowWarning("Fecha inicio incorrecta, favor de revisar.", parent);
                    return;
                }

                if (!DateTime.TryParse(Convert.ToString(dpEndDate.SelectedDate), out dtOut))
                {
                    Util.ShowWarning("Fecha fin incorrecta, favor de revisar.", parent);
                    return;
                }

                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                // Dates are sent as yyyy-MM-dd and all other filters as strings;
                // cbPageSize.SelectedValue must already be set, or ToString throws and the catch
                // shows the message.
                string response = await inventoryRepository
                    .GetReportTransferDetail(PageSelected.ToString(), cbPageSize.SelectedValue.ToString(),
                    Backend.Context.Subsidiary.Id.ToString(), txtReference.Text.Trim(),cbSubsidiaryDestination.SelectedValue.ToString(), txtProduct.Text.Trim(),
                    Convert.ToDateTime(dpStartDate.SelectedDate).ToString("yyyy-MM-dd"), Convert.ToDateTime(dpEndDate.SelectedDate).ToString("yyyy-MM-dd"));
                JObject oReturn = JObject.Parse(response);

                if (oReturn["MessageType"].ToString() == "1")
                {
                    List<Evvitro.PO.Backend.Entities.Inventory.InventoryTransferDetail> listInventory = new List<Backend.Entities.Inventory.InventoryTransferDetail>();
                    listInventory = JsonConvert.DeserializeObject<List<Evvitro.PO.Backend.Entities.Inventory.InventoryTransferDetail>>(oReturn["reportTransferDetail"].ToString());
                    
                    // Clearing ItemsSource first makes the grid rebind even if the same list
                    // reference were assigned.
                    dgInventory.ItemsSource = null;
                    dgInventory.ItemsSource = listInventory;
                    dgInventory.Visibility = Visibility.Visible;

                    TotalPages = Convert.ToInt32(oReturn["totalPages"].ToString());

                    lbTotalPages.Content = string.Format("de {0}", TotalPages.ToString());

                    // When filters shrink the result, the requested page can exceed the new total;
                    // for example, with page 5 requested and totalPages now 3, the server's "page"
                    // value is adopted and written back to the page box.
                    if (PageSelected > TotalPages)
                    {
                        PageSelected = Convert.ToInt32(oReturn["page"].ToString());
                        txtPage.Text = PageSelected.ToString();
                    }

                    // The row label uses the server's start, end and total counts; on an empty
                    // result the page resets to 1 so the next search does not ask for a page
                    // beyond the data.
                    if (listInventory.Count > 0)
                    {
                        lbDetailRows.Content = string.Format("Mostrando {0} - {1} de {2}", oReturn["rowNumberStart"].ToString(),
                            oReturn["rowNumberEnd"].ToString(), oReturn["totalRecords"].ToString());
                    }
                    else
                    {
                        lbDetailRows.Content = "Sin registros que mostrar";
                        SetPage(1);
                    }

                    Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                }
                else
                {
                    Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                    Util.ShowWarning(oReturn["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            // Navigation opens the target window before closing this one.
            Menu window = new Menu();
            window.Show();
            Close();
        }

        private void btnMenuSubsidiary_CustomClick(object sender, RoutedEventArgs e)
        {
            SubsidiaryMenu window = new SubsidiaryMenu();
            window.Show();
            Close();
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            Login window = new Login();
            window.Show();
            Close();
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            FillReportTransferDetailGrid();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            ExportReport();
        }

        /// <summary>
        /// Sends the same filters as the grid search but without page or page size, so the export
        /// covers the whole filtered set rather than the visible page.
        /// </summary>
        public async void ExportReport()
        {
            try
            {
                DateTime dtOut = new DateTime();

                if (!DateTime.TryParse(Convert.ToString(dpStartDate.SelectedDate), out dtOut))
                {
                    Util.ShowWarning("Fecha inicio incorrecta, favor de revisar.", parent);
                    return;
                }

                if (!DateTime.TryParse(Convert.ToString(dpEndDate.SelectedDate), out dtOut))
                {
                    Util.ShowWarning("Fecha fin incorrecta, favor de revisar.", parent);
                    return;
                }

                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                string response = await inventoryRepository
                    .ExportReportTransferDetail(Backend.Context.Subsidiary.Id.ToString(), txtReference.Text.Trim(), cbSubsidiaryDestination.SelectedValue.ToString(), txtProduct.Text.Trim(),
                    Convert.ToDateTime(dpStartDate.SelectedDate).ToString("yyyy-MM-dd"), Convert.ToDateTime(dpEndDate.SelectedDate).ToString("yyyy-MM-dd"));

                // The spinner is stopped before the save dialog opens, so it is not showing while
                // the user picks a path.
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);

                JObject oReturn = JObject.Parse(response);

                if (oReturn["MessageType"].ToString() == "1")
                {
                    // "FileStream" holds the file contents, converted to a byte array through
                    // Newtonsoft's ToObject.
                    byte[] FileStreamExcel = oReturn["FileStream"].ToObject<byte[]>();

                    SaveFileDialog savefiledialog = new SaveFileDialog();
                    // The suggested file name carries a yyyyMMddHHmmss timestamp, so repeated
                    // exports do not propose the same name.
                    savefiledialog.FileName = string.Format("ReporteTransferenciasDiferencias_{0}.xls",DateTime.Now.ToString("yyyyMMddHHmmss"));
                    savefiledialog.DefaultExt = ".xls";
                    // ShowDialog returns a nullable bool; cancelling or closing the dialog gives
                    // false, and nothing is written.
                    if (savefiledialog.ShowDialog() == true)
                    {
                        Util.ByteArrayToFile(savefiledialog.FileName, FileStreamExcel);
                    }
                }
                else
                {
                    Util.ShowWarning(oReturn["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SetPage only updates state and the page box; the explicit search call is what
                // reloads the grid.
                SetPage(1);
                FillReportTransferDetailGrid();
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
                // The page is decremented only while it stays at least 1; on page 1 the search
                // still runs and reloads page 1.
                if ((PageSelected - 1) >= 1)
                {
                    SetPage(PageSelected - 1);
                }

                FillReportTransferDetailGrid();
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
                // The page only advances while it stays within TotalPages; for example, with page
                // 3 of 3 it stays on 3 and the same page is reloaded.
                if ((PageSelected + 1) <= TotalPages)
                {
                    SetPage(PageSelected + 1);
                }

                FillReportTransferDetailGrid();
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
                // TotalPages comes from the last successful response, so before any data arrives
                // this jumps to page 1.
                SetPage(TotalPages);
                FillReportTransferDetailGrid();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void txtPage_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only the Return key triggers navigation; other keys just edit the box.
                if (e.Key.Equals(Key.Return))
                {
                    int page;
                    // A number from 1 to TotalPages is accepted as typed; anything else, such as
                    // 0, text or a page past the total, restores the box to the current page.
                    if (int.TryParse(((TextBox)sender).Text, out page) && page > 0 && page <= TotalPages)
                    {
                        PageSelected = page;
                    }
                    else
                    {
                        txtPage.Text = PageSelected.ToString();
                    }

                    // The search runs whether or not the typed value was accepted, so an invalid
                    // entry reloads the current page.
                    FillReportTransferDetailGrid();
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Keeps PageSelected and the page box in step; it does not trigger a search by itself.
        /// </summary>
        private void SetPage(int page)
        {
            PageSelected = page;
            txtPage.Text = PageSelected.ToString();
        }

        private void cbPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (IsPageSizeSelected)
                {
                    SetPage(1);
                    FillReportTransferDetailGrid();
                }
                else
                {
                    IsPageSizeSelected = true;
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
    }
}
