/*
 * Shows production orders one page at a time, filtered by subsidiary, warehouse, order type,
 * status and a date range. On load it keeps any filters the opener set, or builds defaults, and
 * then runs a chain of async lookups: order types, then statuses, then warehouses. Each link
 * starts the next only when the response's MessageType is "1". The last link fills the three combo
 * boxes and queries the first page. Every repository call returns a JSON string with MessageType,
 * Message and a payload key. PageSelected and TotalPages are shared by the query, the paging
 * buttons and the page text box.
 */
using RALVEVEL.Common;
using Common = RALVEVEL.Common;
using static Evvitro.PO.Backend.Constants.Web;
using static Evvitro.PO.Backend.Context;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.ProductionOrders;
using Evvitro.PO.Backend.Repositories;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Evvitro.PO.GUI.ProductionOrderWindowUC
{
    public partial class ProductionOrders : Window
    {
        /// <summary>
        /// Backing field for the lazily created repository behind productionOrderRepository.
        /// </summary>
        private ProductionOrderRepository _productionOrderRepository;
        /// <summary>
        /// Lookup lists filled by the load chain and read only when GetWarehouses fills the combo
        /// boxes.
        /// </summary>
        public List<Item> listProductionOrderType { get; set; }
        public List<Item> listProductionOrderStatus { get; set; }
        public List<Item> listWarehouse { get; set; }
        /// <summary>
        /// Created on first read. The setter lets a caller supply another instance before the first
        /// call.
        /// </summary>
        public ProductionOrderRepository productionOrderRepository
        {
            get
            {
                if (_productionOrderRepository == null)
                    _productionOrderRepository = new ProductionOrderRepository();
                return _productionOrderRepository;
            }
            set { _productionOrderRepository = value; }
        }
        private Window _parent;
        /// <summary>
        /// Owner passed to every warning and confirmation dialog. It is resolved on first use and
        /// then cached.
        /// </summary>
        private Window parent
        {
            get
            {
                if (_parent == null)
                    _parent = Window.GetWindow(this);
                return _parent;
            }
            set { _parent = value; }
        }
        private InventoryRepository _inventoryRepository;
        /// <summary>
        /// Created on first read, like productionOrderRepository. It is only used to load
        /// warehouses for the current subsidiary.
        /// </summary>
        public InventoryRepository inventoryRepository
        {
            get
            {
                if (_inventoryRepository == null)
                    _inventoryRepository = new InventoryRepository();
                return _inventoryRepository;
            }
            set { _inventoryRepository = value; }
        }
        /// <summary>
        /// Holds the values actually sent to the query; the combos reach it only through
        /// RefreshProductionOrdersGrid. The opener may set it before the window loads, and it is
        /// passed on to the windows opened from here.
        /// </summary>
        public ProductionOrderFilters ProductionOrderFilters { get; set; }
        /// <summary>
        /// PageSelected is 1-based. TotalPages is taken from the latest query response.
        /// IsPageSizeSelected makes the first page-size selection change do nothing.
        /// </summary>
        public int PageSelected { get; set; }
        public int TotalPages { get; set; }
        public bool IsPageSizeSelected { get; set; }

        public ProductionOrders()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(TopBar, Backend.Context.User.Name, Backend.Context.Subsidiary.Name);

                if (ProductionOrderFilters == null)
                {
                    ProductionOrderFilters = new ProductionOrderFilters
                    {
                        SubsidiaryId = Backend.Context.Subsidiary.Id.ToString(),
                        StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1),
                        EndDate = DateTime.Now,
                        WarehouseId = "0",
                        ProductionOrderTypeId = "0",
                        ProductionStatusId = "0",
                    };
                }

                // The date pickers show the stored filter dates, so returning with existing
                // filters restores the previous range.
                dpStartDate.SelectedDate = ProductionOrderFilters.StartDate;
                dpEndDate.SelectedDate = ProductionOrderFilters.EndDate;

                // Page 1 and a single total page are assumed until the first response gives real
                // values.
                SetPage(1);
                TotalPages = 1;
                // Reset before the page-size list is filled, so the first SelectionChanged of
                // cbPageSize only sets the flag. Without it, a query could run before the filters
                // and lookups exist.
                IsPageSizeSelected = false;

                UtilWindowUC.FillPageSizeDDL(cbPageSize);

                // Starts the async chain. Because the method is async void, Window_Loaded returns
                // at once, and errors inside the chain are handled there rather than by this
                // catch.
                GetProductionOrderType();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// First link of the load chain. The spinner is ended right after the await, so it is off
        /// on both the success path and the warning path. The catch ends it again when the call or
        /// the JSON parse fails. Any MessageType other than "1" stops the chain: the combos stay
        /// empty and no query runs.
        /// </summary>
        public async void GetProductionOrderType()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string stream = await productionOrderRepository.GetProductionOrderTypes();
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                JObject jsonStream = JObject.Parse(stream);
                if (jsonStream["MessageType"].ToString() == "1")
                {
                    // The key must match the response's JSON name exactly, so
                    // "productionOrdeTypes" is used as it stands.
                    listProductionOrderType = JsonConvert.DeserializeObject<List<Item>>(jsonStream["productionOrdeTypes"].ToString());
                    GetProductionOrderStatus();
                }
                else
                    Util.ShowWarning(jsonStream["Message"].ToString(), parent);
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Second link, with the same spinner and MessageType handling. Success continues with
        /// GetWarehouses, and a failure stops the chain here.
        /// </summary>
        public async void GetProductionOrderStatus()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string stream = await productionOrderRepository.GetProductionOrderStatus();
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                JObject jsonStream = JObject.Parse(stream);
                if (jsonStream["MessageType"].ToString() == "1")
                {
                    // Key used exactly as it stands, like "productionOrdeTypes".
                    listProductionOrderStatus = JsonConvert.DeserializeObject<List<Item>>(jsonStream["productionOrdeStatus"].ToString());
                    GetWarehouses();
                }
                else
                    Util.ShowWarning(jsonStream["Message"].ToString(), parent);
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Last link. It loads the warehouses of the current subsidiary. Only once all three lists
        /// are present does it fill the combos and run the first query.
        /// </summary>
        public async void GetWarehouses()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string stream = await inventoryRepository.GetWarehousesBySubsidiary(Backend.Context.Subsidiary.Id.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                JObject jsonStream = JObject.Parse(stream);
                if (jsonStream["MessageType"].ToString() == "1")
                {
                    listWarehouse = JsonConvert.DeserializeObject<List<Item>>(jsonStream["warehouses"].ToString());
                    UtilWindowUC.FillComboBox(cbProductionOrderType, listProductionOrderType, true, "Todos", 0, ProductionOrderFilters.ProductionOrderTypeId);
                    UtilWindowUC.FillComboBox(cbProductionOrderStatus, listProductionOrderStatus, true, "Todos", 0, ProductionOrderFilters.ProductionStatusId);
                    UtilWindowUC.FillComboBox(cbWarehouse, listWarehouse, true, "Todos", 0, ProductionOrderFilters.WarehouseId);
                    // The first page query runs only after the combos are filled, although it
                    // reads the stored filters, not the combos.
                    GetProductionOrders();
                }
                else
                    Util.ShowWarning(jsonStream["Message"].ToString(), parent);
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Queries one page using PageSelected, the selected page size and the stored filters, not
        /// the current combo values. Filters reach the query only through
        /// RefreshProductionOrdersGrid.
        /// </summary>
        public async void GetProductionOrders()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                // Dates are sent as yyyy-MM-dd, so the time part is dropped; an EndDate of now at
                // 17:42 becomes just that day. The page size comes from cbPageSize.SelectedValue,
                // which must already be set or the call throws and is caught below.
                string stream = await productionOrderRepository.GetProductionOrders(PageSelected.ToString(), cbPageSize.SelectedValue.ToString(), ProductionOrderFilters.SubsidiaryId, ProductionOrderFilters.WarehouseId, ProductionOrderFilters.ProductionOrderTypeId, ProductionOrderFilters.StartDate.ToString("yyyy-MM-dd"), ProductionOrderFilters.EndDate.ToString("yyyy-MM-dd"), ProductionOrderFilters.ProductionStatusId);
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                JObject jsonStream = JObject.Parse(stream);
                if (jsonStream["MessageType"].ToString() == "1")
                {
                    List<ProductionOrder> productionOrders = new List<ProductionOrder>();
                    productionOrders = JsonConvert.DeserializeObject<List<ProductionOrder>>(jsonStream["productionOrders"].ToString());
                    // Clearing ItemsSource first drops the previous page's list and view before
                    // the new list is bound.
                    dgProductionOrders.ItemsSource = null;
                    dgProductionOrders.ItemsSource = productionOrders;
                    dgProductionOrders.Visibility = Visibility.Visible;
                    TotalPages = Convert.ToInt32(jsonStream["totalPages"].ToString());
                    lbTotalPages.Content = string.Format("de {0}", TotalPages.ToString());
                    // If the filters shrank the result below the current page, the server's "page"
                    // value is used. For example, on page 4 when totalPages comes back as 2,
                    // PageSelected and the text box take the reported page. No second query runs.
                    if (PageSelected > TotalPages)
                    {
                        PageSelected = Convert.ToInt32(jsonStream["page"].ToString());
                        txtPage.Text = PageSelected.ToString();
                    }

                    // The row label uses the server's start, end and total counts, for example
                    // "Mostrando 11 - 20 de 57".
                    if (productionOrders.Count > 0)
                    {
                        lbDetailRows.Content = string.Format("Mostrando {0} - {1} de {2}", jsonStream["rowNumberStart"].ToString(), jsonStream["rowNumberEnd"].ToString(), jsonStream["totalRecords"].ToString());
                    }
                    else
                    {
                        lbDetailRows.Content = "Sin registros que mostrar";
                        // An empty result resets to page 1, so the next query starts from the
                        // beginning. lbTotalPages still shows whatever totalPages the server sent.
                        SetPage(1);
                    }
                }
                else
                    Util.ShowWarning(jsonStream["Message"].ToString(), parent);
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// RefreshProductionOrdersGrid rethrows its exceptions, so they surface in this catch.
        /// Errors inside the async query are handled by GetProductionOrders itself.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RefreshProductionOrdersGrid();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Copies the combo and date-picker values into ProductionOrderFilters, then queries the
        /// current PageSelected without resetting it to 1. Warehouse and type are copied before the
        /// dates are checked. An invalid date therefore returns with those two updated while the
        /// dates and status keep their old values.
        /// </summary>
        private void RefreshProductionOrdersGrid()
        {
            try
            {
                ProductionOrderFilters.WarehouseId = cbWarehouse.SelectedValue.ToString();
                ProductionOrderFilters.ProductionOrderTypeId = cbProductionOrderType.SelectedValue.ToString();

                DateTime fecha;
                // A null SelectedDate converts to an empty string, which fails TryParse and shows
                // the warning. The parsed value in fecha is only a check and is never used.
                if (!DateTime.TryParse(Convert.ToString(dpStartDate.SelectedDate), out fecha))
                {
                    Util.ShowWarning("Fecha inicio incorrecta, favor de revisar.", parent);
                    return;
                }

                if (!DateTime.TryParse(Convert.ToString(dpEndDate.SelectedDate), out fecha))
                {
                    Util.ShowWarning("Fecha fin incorrecta, favor de revisar.", parent);
                    return;
                }

                // Both pickers were checked above, so these conversions see non-null dates.
                ProductionOrderFilters.StartDate = Convert.ToDateTime(dpStartDate.SelectedDate);
                ProductionOrderFilters.EndDate = Convert.ToDateTime(dpEndDate.SelectedDate);
                ProductionOrderFilters.ProductionStatusId = cbProductionOrderStatus.SelectedValue.ToString();

                GetProductionOrders();
            }
            catch (Exception)
            {
                // Rethrown with the stack intact, for the caller's catch: btnSearch_Click, or the
                // catch in CancelProductionOrder.
                throw;
            }
        }

        private void btnNewPOSuggested_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each of these navigation handlers shows the next window before closing this one,
                // so a window stays open during the switch. The filters are handed over with it.
                var window = new ProductionOrderSuggested();

                window.ProductionOrderFilters = ProductionOrderFilters;

                window.Show();
                Close();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender is a button inside a grid row, and its DataContext is that row's
                // ProductionOrder from ItemsSource.
                var productionOrder = (sender as FrameworkElement).DataContext as ProductionOrder;
                var window = new ProductionOrderDetail();

                window._ProductionOrder = productionOrder;
                window.ProductionOrderFilters = ProductionOrderFilters;
                window.ModeType = ModeTypes.Show;

                window.Show();
                Close();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var productionOrder = (sender as FrameworkElement).DataContext as ProductionOrder;
                // Same as btnView_Click except that the detail window opens in ModeTypes.Edit.
                var window = new ProductionOrderDetail();

                window._ProductionOrder = productionOrder;
                window.ProductionOrderFilters = ProductionOrderFilters;
                window.ModeType = ModeTypes.Edit;

                window.Show();
                Close();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var productionOrder = (sender as FrameworkElement).DataContext as ProductionOrder;
                // Nothing is closed here. The detail window opens with ModeTypes.Close and handles
                // the order from there.
                var window = new ProductionOrderDetail();

                window._ProductionOrder = productionOrder;
                window.ProductionOrderFilters = ProductionOrderFilters;
                window.ModeType = ModeTypes.Close;

                window.Show();
                Close();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A sender without a ProductionOrder DataContext makes productionOrder null, and
                // the Id read throws into this catch.
                var productionOrder = (sender as FrameworkElement).DataContext as ProductionOrder;
                ValidateAndCancelProductionOrder(Backend.Context.Subsidiary.Id.ToString(), productionOrder.Id.ToString());
            }
            catch (Exception ex)
            {
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Fetches the order again from the server instead of using the row data, so the
        /// sub-product quantities are current. Cancellation goes on to the confirmation only if no
        /// sub-product has QuantityProduced above 0. For example, quantities 0 and 0 proceed, while
        /// 0 and 3 show the warning. This method starts no spinner of its own.
        /// </summary>
        private async void ValidateAndCancelProductionOrder(string subsidiaryId, string productionOrderId)
        {
            try
            {
                string stream = await productionOrderRepository.GetProductionOrder(productionOrderId);
                JObject jsonStream = JObject.Parse(stream);
                if (jsonStream["MessageType"].ToString() == "1")
                {
                    var productionOrder = JsonConvert.DeserializeObject<ProductionOrder>(jsonStream["productionOrder"].ToString());
                    if (productionOrder.SubProducts.Exists((subProduct) => subProduct.QuantityProduced > 0))
                    {
                        Util.ShowWarning("No se puede cancelar una orden de producción que cuenta con parcialidades, favor de revisar.", parent);
                    }
                    else
                    {
                        CancelProductionOrder(subsidiaryId, productionOrderId);
                    }
                }
                else
                {
                    Util.EndLoadingSpinner(gridMain, loadingSpinner);
                    Util.ShowWarning(jsonStream["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// The modal Yes/No dialog returns true only on yes; any other answer does nothing. After a
        /// successful cancel the grid is refreshed first, and then the server's Message is shown
        /// whether or not the cancel succeeded.
        /// </summary>
        public async void CancelProductionOrder(string subsidiaryId, string productionOrderId)
        {
            try
            {
                var window = new Common.Windows.Message_Window("Estás seguro que deseas cancelar la orden de producción?", Common.Windows.MessageType.YESNO, parent);
                if (window.ShowDialog() == true)
                {
                    Util.StartLoadingSpinner(gridMain, loadingSpinner);
                    string stream = await productionOrderRepository.CancelProductionOrder(subsidiaryId, productionOrderId);
                    Util.EndLoadingSpinner(gridMain, loadingSpinner);
                    JObject jsonStream = JObject.Parse(stream);
                    if (jsonStream["MessageType"].ToString() == "1")
                    {
                        // The refresh reads the current combo and picker values, not only the
                        // stored filters. If a picker is invalid, its warning appears before the
                        // server's message.
                        RefreshProductionOrdersGrid();
                    }
                    Util.ShowWarning(jsonStream["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnPDF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var productionOrder = (sender as FrameworkElement).DataContext as ProductionOrder;
                ExportProductionOrderPDF(productionOrder.Id.ToString());
            }
            catch (Exception ex)
            {
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Asks the server for the order's PDF and opens it in PdfViewer. The viewer is passed the
        /// ProductionOrders window constant along with the bytes.
        /// </summary>
        public async void ExportProductionOrderPDF(string productionOrderId)
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string stream = await productionOrderRepository.ExportProductionOrderPDF(productionOrderId);
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                JObject jsonStream = JObject.Parse(stream);
                if (jsonStream["MessageType"].ToString() == "1")
                {
                    // Json.NET reads FileStream into byte[] from an array of byte values or a
                    // base64 string alike, so it carries the PDF bytes. The viewer opens as a separate window and this list stays open.
                    var window = new PdfViewer(jsonStream["FileStream"].ToObject<byte[]>(), Backend.Constants.WPF.Window.ProductionOrders);
                    window.Show();
                }
                else
                    Util.ShowWarning(jsonStream["Message"].ToString(), parent);
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Back and Menu both open Menu and close this window. These four navigation handlers have
        /// no try/catch and pass no filters on.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Menu window = new Menu();
            window.Show();
            Close();
        }

        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// Logging out opens Login and closes this window without carrying any state over.
        /// </summary>
        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            Login window = new Login();
            window.Show();
            Close();
        }

        /// <summary>
        /// Each paging action changes PageSelected and then queries. All of them reuse the stored
        /// filters, not the combo values.
        /// </summary>
        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetPage(1);
                GetProductionOrders();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On page 1 the page stays 1, but the query still runs and reloads that page.
                if ((PageSelected - 1) >= 1)
                {
                    SetPage(PageSelected - 1);
                }
                GetProductionOrders();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Bounded by TotalPages from the last response. On page 3 of 3 the page stays 3
                // and is reloaded.
                if ((PageSelected + 1) <= TotalPages)
                {
                    SetPage(PageSelected + 1);
                }
                GetProductionOrders();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Jumps to TotalPages as reported by the latest response.
                SetPage(TotalPages);
                GetProductionOrders();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void txtPage_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only the Return key acts; other keys just edit the text.
                if (e.Key.Equals(Key.Return))
                {
                    int selectedPage;
                    if (int.TryParse(((TextBox)sender).Text, out selectedPage))
                    {
                        // Accepts 1 through TotalPages. With TotalPages 5, typing 9 or "abc"
                        // restores the current page in the box and reloads it. A valid entry sets
                        // PageSelected directly, because the box already shows that value.
                        if (selectedPage > 0 && selectedPage <= TotalPages)
                            PageSelected = selectedPage;
                        else
                            txtPage.Text = PageSelected.ToString();
                    }
                    else
                        txtPage.Text = PageSelected.ToString();
                    GetProductionOrders();
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Keeps PageSelected and the page text box in step. Every page change except a typed page
        /// goes through here.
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
                // The first change only sets the flag, so initializing the list does not trigger a
                // query.
                if (!IsPageSizeSelected)
                {
                    IsPageSizeSelected = true;
                }
                else
                {
                    // A new page size restarts at page 1, because the old page number may not
                    // exist under the new size. For example, page 4 at size 10 exceeds the 2 pages
                    // that 57 rows make at size 50.
                    SetPage(1);
                    GetProductionOrders();
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }
    }
}
