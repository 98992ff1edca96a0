/*
 * A WPF window that shows a paged report of production-order sub-products, filtered by subsidiary,
 * warehouse, product text and date range, and that exports the same filters to an .xls file. On
 * load it sets default dates, page 1 and the page-size choices, then fetches warehouses, and the
 * first grid page is requested only after that fetch succeeds. PageSelected and TotalPages hold
 * the paging state. The navigation buttons, the page text box and the page-size combo update that
 * state, then call the grid fill again. Each of the three backend calls returns a JSON string
 * where MessageType "1" means success; any other value shows its Message as a warning.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static Evvitro.PO.Backend.Context;
using Evvitro.PO.Backend.Entities;
using RALVEVEL.Common;
using RALVEVEL.Common.ExceptionManagement;
using Evvitro.PO.Backend.Repositories;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Input;
using Microsoft.Win32;
using Evvitro.PO.Backend.Entities.Inventory;

namespace Evvitro.PO.GUI.ReportsWindowUC
{
    /// <summary>
    /// Interaction logic for ProductionOrderReport.xaml
    /// </summary>
    public partial class ProductionOrderReport : Window
    {
        #region Attributes
        /// <summary>
        /// Backing field for inventoryRepository, created on first use unless a repository is
        /// assigned through the setter.
        /// </summary>
        private InventoryRepository _inventoryRepository;
        /// <summary>
        /// Cached owner window used as the parent of every warning dialog.
        /// </summary>
        private Window _parent;
        #endregion

        #region Constructors and destructors
        public ProductionOrderReport()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties
        public List<Item> listWarehouse { get; set; }
        public InventoryRepository inventoryRepository { get { if (_inventoryRepository == null) { _inventoryRepository = new InventoryRepository(); } return _inventoryRepository; } set { _inventoryRepository = value; } }
        /// <summary>
        /// Window.GetWindow runs on first access only, so the lookup must happen after the control
        /// is part of a window.
        /// </summary>
        private Window parent { get { if (_parent == null) { _parent = Window.GetWindow(this); } return _parent; } set { _parent = value; } }
        /// <summary>
        /// One-based page number sent to the backend, kept equal to txtPage by SetPage, or set from
        /// the backend's "page" when the requested page no longer exists.
        /// </summary>
        public int PageSelected { get; set; }
        /// <summary>
        /// Taken from the last response's "totalPages" and set to 1 on load; it bounds Next, Last
        /// and typed page numbers.
        /// </summary>
        public int TotalPages { get; set; }
        /// <summary>
        /// Lets the first page-size selection change after load pass without starting a query.
        /// </summary>
        public bool IsPageSizeSelected { get; set; }
        #endregion

        #region Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Util.SetInformationTopBar(TopBar, Backend.Context.User.Name, Backend.Context.Subsidiary.Name);
            // Default range runs from the first day of the current month to now, e.g. the 15th
            // gives 1st through 15th.
            dpStartDate.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            dpEndDate.SelectedDate = DateTime.Now;
            SetPage(1);
            TotalPages = 1;
            IsPageSizeSelected = false;
            UtilWindowUC.FillPageSizeDDL(cbPageSize);
            // Fire-and-forget async call; the grid load is chained inside it rather than here.
            GetWarehousesBySubsidiary();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Shows the spinner while awaiting the warehouse list. On success it fills the warehouse
        /// combo and then loads the grid, because the grid query reads cbWarehouse.SelectedValue.
        /// Parse or network failures hide the spinner and show the published exception's message.
        /// </summary>
        public async void GetWarehousesBySubsidiary()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                string response = await inventoryRepository.GetWarehousesBySubsidiary(Backend.Context.Subsidiary.Id.ToString());

                // The spinner is hidden before parsing, so a failed response never leaves it
                // running.
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                JObject result = JObject.Parse(response);
                if (result["MessageType"].ToString() == "1")
                {
                    listWarehouse = JsonConvert.DeserializeObject<List<Item>>(result["warehouses"].ToString());
                    UtilWindowUC.FillComboBox(cbWarehouse, listWarehouse, true, "Todos");
                    FillReportProductionOrderSubProductGrid();
                }
                else
                {
                    Util.ShowWarning(result["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Validates both dates, then asks the backend for one page using the current page, page
        /// size, warehouse and product filter. It rebinds the grid and updates the page count and
        /// row-range labels from the response.
        /// </summary>
        public async void FillReportProductionOrderSubProductGrid()
        {
            try
            {
                DateTime datevalidation;
                // A cleared picker yields an empty string, which fails TryParse, so the method
                // stops before any request is sent.
                if (!DateTime.TryParse(Convert.ToString(dpStartDate.SelectedDate), out datevalidation))
                {
                    Util.ShowWarning("Fecha inicio incorrecta, favor de revisar.", parent);
                    return;
                }
                if (!DateTime.TryParse(Convert.ToString(dpEndDate.SelectedDate), out datevalidation))
                {
                    Util.ShowWarning("Fecha fin incorrecta, favor de revisar.", parent);
                    return;
                }

                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                // Dates are sent as yyyy-MM-dd, so the time part of the end date is dropped; the
                // product text is trimmed.
                string response = await inventoryRepository.GetReportProductionOrderSubProduct(PageSelected.ToString(), cbPageSize.SelectedValue.ToString(),
                        Backend.Context.Subsidiary.Id.ToString(), cbWarehouse.SelectedValue.ToString(), txtProduct.Text.Trim(), Convert.ToDateTime(dpStartDate.SelectedDate).ToString("yyyy-MM-dd"),
                        Convert.ToDateTime(dpEndDate.SelectedDate).ToString("yyyy-MM-dd"));

                JObject result = JObject.Parse(response);
                if (result["MessageType"].ToString() == "1")
                {
                    List<InventoryProductionOrderSubProduct> listReportProductionOrder = new List<InventoryProductionOrderSubProduct>();
                    listReportProductionOrder = JsonConvert.DeserializeObject<List<InventoryProductionOrderSubProduct>>(result["reportProductionOrderSubProduct"].ToString());

                    // Clearing ItemsSource first makes the grid rebind even when the new list
                    // would be treated as equal.
                    dgInventory.ItemsSource = null;
                    dgInventory.ItemsSource = listReportProductionOrder;

                    dgInventory.Visibility = Visibility.Visible;

                    TotalPages = Convert.ToInt32(result["totalPages"].ToString());

                    lbTotalPages.Content = string.Format("de {0}", TotalPages.ToString());
                    // If narrower filters shrink the result below the requested page, the page
                    // number is corrected from the response. For example, a request for page 5
                    // that now has 2 pages adopts the backend's "page".
                    if (PageSelected > TotalPages)
                    {
                        PageSelected = Convert.ToInt32(result["page"].ToString());
                        txtPage.Text = PageSelected.ToString();
                    }

                    if (listReportProductionOrder.Count > 0)
                    {
                        // Row range comes straight from the backend, e.g. "Mostrando 11 - 20 de
                        // 45".
                        lbDetailRows.Content = string.Format("Mostrando {0} - {1} de {2}", result["rowNumberStart"].ToString(), result["rowNumberEnd"].ToString(),
                            result["totalRecords"].ToString());
                    }
                    else
                    {
                        lbDetailRows.Content = "Sin registros que mostrar";
                        // An empty result resets to page 1, so the next search starts at the
                        // beginning.
                        SetPage(1);
                    }

                    Util.EndLoadingSpinner(gridMain, loadingSpinner);
                }
                else
                {
                    Util.EndLoadingSpinner(gridMain, loadingSpinner);
                    Util.ShowWarning(result["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        #endregion

        #region WindowMethods
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            FillReportProductionOrderSubProductGrid();
        }

        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            // Each navigation button opens its target window and then closes this one.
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

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ExportReport reports its own errors through its internal catch.
                ExportReport();

            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Uses the same filters as the grid but without page or page size, so the whole result set
        /// goes into the file.
        /// </summary>
        public async void ExportReport()
        {
            try
            {
                DateTime datevalidation;
                if (!DateTime.TryParse(Convert.ToString(dpStartDate.SelectedDate), out datevalidation))
                {
                    Util.ShowWarning("Fecha inicio incorrecta, favor de revisar.", parent);
                    return;
                }
                if (!DateTime.TryParse(Convert.ToString(dpEndDate.SelectedDate), out datevalidation))
                {
                    Util.ShowWarning("Fecha fin incorrecta, favor de revisar.", parent);
                    return;
                }

                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                string response = await inventoryRepository.ExportReportProductionOrderSubProduct(Backend.Context.Subsidiary.Id.ToString(), cbWarehouse.SelectedValue.ToString(), txtProduct.Text.Trim(),
                        Convert.ToDateTime(dpStartDate.SelectedDate).ToString("yyyy-MM-dd"), Convert.ToDateTime(dpEndDate.SelectedDate).ToString("yyyy-MM-dd"));

                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                JObject result = JObject.Parse(response);

                if (result["MessageType"].ToString() == "1")
                {
                    // Json.NET turns a Base64 string token into the raw file bytes.
                    var bytes = result["FileStream"].ToObject<byte[]>();

                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    // Default file name carries a timestamp to the second, so repeated exports
                    // suggest different names.
                    saveFileDialog.FileName = string.Format("ReporteOrdenesDeProduccionDiferencias_{0}.xls", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    saveFileDialog.DefaultExt = ".xls";

                    // ShowDialog returns a nullable bool; cancelling writes nothing.
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        Util.ByteArrayToFile(saveFileDialog.FileName, bytes);
                    }
                }
                else
                {
                    Util.ShowWarning(result["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetPage(1);
                FillReportProductionOrderSubProductGrid();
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
                // On page 1 the page stays at 1, but the grid still reloads.
                if (PageSelected - 1 >= 1)
                {
                    SetPage(PageSelected - 1);
                }
                FillReportProductionOrderSubProductGrid();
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
                // On the last page the same page is requested again.
                if (PageSelected + 1 <= TotalPages)
                {
                    SetPage(PageSelected + 1);
                }
                FillReportProductionOrderSubProductGrid();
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
                // TotalPages comes from the last response, so Last goes to the final page as of
                // that query.
                SetPage(TotalPages);
                FillReportProductionOrderSubProductGrid();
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
                // Only Enter triggers navigation; other keys just edit the box.
                if (e.Key.Equals(Key.Return))
                {
                    int current = 0;
                    if (int.TryParse(((TextBox)sender).Text, out current))
                    {
                        // With TotalPages 4, typing 7 or 0 puts the current page back in the box,
                        // and the reload runs with the unchanged page.
                        if (current > 0 && current <= TotalPages)
                        {
                            // Set directly because the box already shows this value.
                            PageSelected = current;
                        }
                        else
                        {
                            txtPage.Text = PageSelected.ToString();
                        }
                    }
                    else
                    {
                        txtPage.Text = PageSelected.ToString();
                    }
                    FillReportProductionOrderSubProductGrid();
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Keeps PageSelected and the page text box in step.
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
                // Swallows the first change after load, presumably raised when the page-size list
                // is filled, because Window_Loaded starts its own query.
                if (!IsPageSizeSelected)
                {
                    IsPageSizeSelected = true;
                }
                else
                {
                    // A new page size resets to page 1, since the old page index may no longer
                    // exist.
                    SetPage(1);
                    FillReportProductionOrderSubProductGrid();
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        #endregion
    }
}
