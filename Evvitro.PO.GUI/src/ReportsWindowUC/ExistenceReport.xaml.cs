/*
 * Shows a paged grid of inventory per product and batch for the current subsidiary, filtered by
 * product text, warehouse, department, batch text and a checkbox, and exports the same filtered
 * set to an .xls file. Loading runs as a chain of server calls: warehouses, then departments, then
 * both combos are filled, and then the first grid page is requested. That order matters because
 * the grid query reads the combos' SelectedValue. PageSelected and TotalPages hold the paging
 * state shared by the navigation buttons, the page box and the grid loader. Every server reply is
 * JSON, where MessageType "1" means success and any other value shows the reply's Message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;

using static Evvitro.PO.Backend.Context;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.Inventory;
using Evvitro.PO.Backend.Repositories;
using RALVEVEL.Common;
using RALVEVEL.Common.ExceptionManagement;
using System.Windows.Input;

namespace Evvitro.PO.GUI.ReportsWindowUC
{
    /// <summary>
    /// Lógica de interacción para ExistenceReport.xaml
    /// </summary>
    public partial class ExistenceReport : Window
    {
        #region Global variables

        /// <summary>
        /// Warehouses kept from the first call in the load chain and bound later, together with the
        /// departments.
        /// </summary>
        public List<Item> listWarehouse { get; set; }
        /// <summary>
        /// Departments from the second call in the load chain, bound to cbDepartment.
        /// </summary>
        public List<Item> listDepartment { get; set; }

        #endregion

        #region Repositories

        /// <summary>
        /// Backing field for inventoryRepository; stays null until the first read.
        /// </summary>
        private InventoryRepository _inventoryRepository;
        /// <summary>
        /// Created the first time it is read and then reused; the setter lets callers supply their
        /// own instance.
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
            set { _inventoryRepository = value; }
        }

        #endregion
        
        #region Window

        private Window _parent;
        /// <summary>
        /// Owner for warning dialogs, resolved through Window.GetWindow and cached only once it is
        /// non-null.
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
            set
            {
                _parent = value;
            }
        }

        #endregion

        #region Pagination

        /// <summary>
        /// The current page, 1-based, sent to the server with each grid request.
        /// </summary>
        public int PageSelected { get; set; }
        /// <summary>
        /// The page count reported by the last successful grid request, starting at 1.
        /// </summary>
        public int TotalPages { get; set; }
        /// <summary>
        /// False until the first page size selection change, which is consumed without reloading.
        /// </summary>
        public bool IsPageSizeSelected { get; set; }

        #endregion

        public ExistenceReport()
        {
            InitializeComponent();
        }

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Util.SetInformationTopBar(TopBar, Backend.Context.User.Name, Backend.Context.Subsidiary.Name);

            // SetPage also writes txtPage, so the page box shows 1 before any request is made.
            this.SetPage(1);
            this.TotalPages = 1;
            this.IsPageSizeSelected = false;
            // The page size combo must be filled before the grid request, which reads
            // cbPageSize.SelectedValue.
            UtilWindowUC.FillPageSizeDDL(cbPageSize);

            GetWarehousesBySubsidiary();
        }

        #endregion

        #region Consumptions

        /// <summary>
        /// First step of the load chain. It stores the warehouses but does not bind them, and only
        /// on success does it go on to load departments; a failure stops the chain, so the grid is
        /// never filled.
        /// </summary>
        public async void GetWarehousesBySubsidiary()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string responseWarehouse = await inventoryRepository.GetWarehousesBySubsidiary(Backend.Context.Subsidiary.Id.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);

                JObject jObject = JObject.Parse(responseWarehouse);
                if (jObject["MessageType"].ToString() == "1")
                {
                    this.listWarehouse = JsonConvert.DeserializeObject<List<Item>>(jObject["warehouses"].ToString());

                    GetDepartmentsBySubsidiary();
                }
                else
                {
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public async void GetDepartmentsBySubsidiary()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string responseDepartment = await inventoryRepository.GetDepartmentsBySubsidiary(Backend.Context.Subsidiary.Id.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);

                JObject jObject = JObject.Parse(responseDepartment);
                if (jObject["MessageType"].ToString() == "1")
                {
                    this.listDepartment = JsonConvert.DeserializeObject<List<Item>>(jObject["departments"].ToString());

                    // The warehouse combo is bound here, not in GetWarehousesBySubsidiary, so both
                    // filters become available only after both lists have arrived.
                    UtilWindowUC.FillComboBox(cbWarehouse, this.listWarehouse, true, "Todos (Consolidado)", 0, null);
                    UtilWindowUC.FillComboBox(cbDepartment, this.listDepartment, true, "Todos", 0, null);

                    FillReportInventoryBySubsidiaryGrid();
                }
                else
                {
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Requests one page of inventory with the current filters and page settings. It then binds
        /// the rows, updates the total, the page count and the row range label, and moves
        /// PageSelected back into range when needed.
        /// </summary>
        public async void FillReportInventoryBySubsidiaryGrid()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                // The checkbox state goes through Convert.ToBoolean, so an unset (null) IsChecked
                // is sent as False.
                JObject jObject = JObject.Parse(await inventoryRepository.GetReportInventoryByBatchBySubsidiary(PageSelected.ToString(), cbPageSize.SelectedValue.ToString(), Backend.Context.Subsidiary.Id.ToString(),
                                                                                                                  txtProduct.Text.Trim(), cbWarehouse.SelectedValue.ToString(), cbDepartment.SelectedValue.ToString(),
                                                                                                                  txtBatch.Text.Trim(), Convert.ToBoolean(chkIsShowExistingProducts.IsChecked).ToString()));
                if (jObject["MessageType"].ToString() == "1")
                {
                    lblTotalInventory.Content = jObject["total"].ToString();

                    List<InventoryProduct> inventoryProducts = new List<InventoryProduct>();
                    inventoryProducts = JsonConvert.DeserializeObject<List<InventoryProduct>>(jObject["inventoryProducts"].ToString());
                    // Clearing ItemsSource first makes the grid drop its old rows before the new
                    // list is bound.
                    dgInventory.ItemsSource = null;
                    dgInventory.ItemsSource = inventoryProducts;
                    dgInventory.Visibility = Visibility.Visible;

                    //Paginador
                    TotalPages = Convert.ToInt32(jObject["totalPages"].ToString());
                    lbTotalPages.Content = String.Format("de {0}", TotalPages.ToString());
                    // For example, if the user is on page 5 and a narrower filter leaves 3 pages,
                    // the page number returned by the server is taken and shown in the page box.
                    if (PageSelected > TotalPages) //Esto es para que cuando cambie el total de paginas y la que se encontraba seleccionada haya quedado fuera de rango, se le asigne la ultima página.
                    {
                        this.PageSelected = Convert.ToInt32(jObject["page"].ToString());
                        txtPage.Text = PageSelected.ToString();
                    }

                    // The row range and the record total come from the server, and the label uses
                    // them only when the page holds rows.
                    if (inventoryProducts.Count > 0)
                    {
                        lbDetailRows.Content = String.Format("Mostrando {0} - {1} de {2}", jObject["rowNumberStart"].ToString(), jObject["rowNumberEnd"].ToString(), jObject["totalRecords"].ToString());
                    }
                    else
                    {
                        lbDetailRows.Content = "Sin registros que mostrar";
                        // When there are no rows, the page is reset to 1 so the next search starts
                        // from the beginning.
                        SetPage(1);
                    }

                    // Unlike the load calls, this method stops the spinner only after the grid has
                    // been updated.
                    Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                }
                else
                {
                    Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The search always reloads the current PageSelected; it does not return to page 1.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            FillReportInventoryBySubsidiaryGrid();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ExportReport();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Sends the same filters as the grid but no page or page size, so the export is not
        /// limited to the visible page. On success it asks where to save the file.
        /// </summary>
        public async void ExportReport()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string response = await inventoryRepository.ExportReportInventoryByBatchBySubsidiary(Backend.Context.Subsidiary.Id.ToString(), txtProduct.Text.Trim(), cbWarehouse.SelectedValue.ToString(), cbDepartment.SelectedValue.ToString(),
                                                                                                          txtBatch.Text.Trim(), Convert.ToBoolean(chkIsShowExistingProducts.IsChecked).ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                JObject jObject = JObject.Parse(response);
                if (jObject["MessageType"].ToString() == "1")
                {
                    // Json.NET converts the FileStream token into the raw file bytes.
                    byte[] fileStream = jObject["FileStream"].ToObject<byte[]>();

                    var saveFileDialog = new SaveFileDialog
                    {
                        FileName = String.Format("ReporteExistencias_{0}.xls", DateTime.Now.ToString("yyyyMMddHHmmss")),
                        DefaultExt = ".xls"
                    };

                    // If the dialog is cancelled, nothing is written.
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        Util.ByteArrayToFile(saveFileDialog.FileName, fileStream);
                    }
                }
                else
                {
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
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
                SetPage(1);
                FillReportInventoryBySubsidiaryGrid();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// On page 1 the page stays the same, but the current page is still reloaded.
        /// </summary>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((PageSelected - 1) >= 1)
                {
                    SetPage(PageSelected - 1);
                }
                FillReportInventoryBySubsidiaryGrid();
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
                // For example, with TotalPages at 4 and page 4 selected, the page does not change,
                // but the grid is reloaded anyway.
                if ((PageSelected + 1) <= TotalPages)
                {
                    SetPage(PageSelected + 1);
                }
                FillReportInventoryBySubsidiaryGrid();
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
                SetPage(TotalPages);
                FillReportInventoryBySubsidiaryGrid();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Jumps to the typed page when Enter is pressed.
        /// </summary>
        private void txtPage_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key.Equals(Key.Enter))
                {
                    int page;
                    // Only whole numbers from 1 to TotalPages are accepted; for example, typing 7
                    // when there are 4 pages puts the current page back in the box. A valid entry
                    // already shows in the box, so only PageSelected is set.
                    if (int.TryParse(((TextBox)sender).Text, out page) && (page > 0) && (page <= TotalPages))
                    {
                        this.PageSelected = page;
                    }
                    else
                    {
                        txtPage.Text = PageSelected.ToString();
                    }
                    // The grid reloads on Enter whether or not the typed page was accepted.
                    FillReportInventoryBySubsidiaryGrid();
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Keeps PageSelected and the page box in step; every page change except a valid typed one
        /// goes through here.
        /// </summary>
        private void SetPage(int page)
        {
            this.PageSelected = page;
            txtPage.Text = PageSelected.ToString();
        }
        /// <summary>
        /// The first change after load only sets the flag and does not reload. Each later change
        /// goes back to page 1, because the old page may no longer exist with the new page size.
        /// </summary>
        private void cbPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!this.IsPageSizeSelected)
                {
                    this.IsPageSizeSelected = true;
                }
                else
                {
                    SetPage(1);
                    FillReportInventoryBySubsidiaryGrid();
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        #endregion

        #region Top Bar
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            // The target window is shown before this one closes, so there is always an open window
            // during the switch.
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
        #endregion
    }
}
