/*
 * Drives a WPF window for building a suggested production order. Loading runs a fixed chain:
 * warehouses for the current subsidiary are fetched first, and only on success are the user's
 * subsidiaries fetched; that second step fills both the warehouse combo and the checkable
 * subsidiary list. Consulting validates the date, warehouse and checked subsidiaries, then
 * replaces the suggested sub-product lists from the server, and the grid rows can then be removed,
 * incremented, decremented or edited before saving or exporting to an .xls file. Changing the
 * date, the warehouse or any subsidiary checkbox clears the fetched rows. Every repository reply
 * is parsed as JSON, where a MessageType of "1" means success and anything else has its Message
 * shown as a warning.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Collections.Generic;
using Evvitro.PO.Backend.Entities.ProductionOrders;
using Evvitro.PO.Backend.Repositories;
using System.Windows;
using static Evvitro.PO.Backend.Context;
using Microsoft.Win32;
using System.Windows.Controls;
using RALVEVEL.Common.ExceptionManagement;
using RALVEVEL.Common.Windows;
using RALVEVEL.Common;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.GUI.WindowUC;

namespace Evvitro.PO.GUI.ProductionOrderWindowUC
{
    /// <summary>
    /// Interaction logic for ProductionOrderSuggested.xaml
    /// </summary>
    public partial class ProductionOrderSuggested : Window
    {
        /// <summary>
        /// Grid source for the suggested rows. It starts empty on load, is replaced by each consult
        /// and is mutated by the remove, plus, minus and edit actions. Save and export both refuse
        /// to run while it is empty.
        /// </summary>
        public List<SubProduct> SubProductsSuggested { get; set; }
        /// <summary>
        /// Filled from the same consult response as SubProductsSuggested but from a separate JSON
        /// array. Remove and reset act only on SubProductsSuggested, so this list keeps the rows of
        /// the last consult, and it is the list that export sends.
        /// </summary>
        public List<SubProduct> SubProductsSuggestedToExport { get; set; }
        private List<Evvitro.PO.Backend.Entities.Item> ItemList { get; set; }
        /// <summary>
        /// Comma-joined ids of the checked subsidiaries, for example "4,7" when ids 4 and 7 are
        /// checked. It is null until the first checkbox change and an empty string when nothing is
        /// checked, and IsValid rejects both.
        /// </summary>
        private string SubsidiaryIdsSelected { get; set; }
        /// <summary>
        /// Comma-joined names of the checked subsidiaries, kept in the same order as the ids and
        /// sent only by export.
        /// </summary>
        private string SubsidiaryNamesSelected { get; set; }
        public ProductionOrderFilters ProductionOrderFilters { get; set; }

        ProductionOrderRepository _productionOrderRepository;
        /// <summary>
        /// Created lazily on first use; the setter lets another instance be supplied in its place.
        /// </summary>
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
            set { _productionOrderRepository = value; }
        }

        Window _parent;
        /// <summary>
        /// Resolves the window that hosts this element once and caches it. It is passed as the
        /// owner to every warning and confirmation dialog.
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

        InventoryRepository _inventoryRepository;
        /// <summary>
        /// Created lazily like productionOrderRepository; it is used only to fetch warehouses.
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

        /// <summary>
        /// Set by GetWarehouses and read by GetSubsidiaries to fill cbWarehouse, which is why the
        /// two calls must run in that order.
        /// </summary>
        public List<Evvitro.PO.Backend.Entities.Item> listWarehouses { get; set; }

        public ProductionOrderSuggested()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both lists are created before any fetch, so the Count checks in save and export work
        /// even before a consult. GetWarehouses is async void and catches its own errors, so this
        /// try block covers only the synchronous setup.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(TopBar, Backend.Context.User.Name, Backend.Context.Subsidiary.Name);
                ItemList = new List<Item>();
                SubProductsSuggested = new List<SubProduct>();
                GetWarehouses();

            }
            catch (Exception ex)
            {
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// The spinner is ended right after the await and again in the catch, so a failed call or a
        /// parse error still unblocks the grid. On a non-success reply the subsidiaries are never
        /// requested and ItemList stays empty.
        /// </summary>
        public async void GetWarehouses()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await inventoryRepository.GetWarehousesBySubsidiary(Backend.Context.Subsidiary.Id.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject json = JObject.Parse(result);

                if (json["MessageType"].ToString() == "1")
                {
                    listWarehouses = JsonConvert.DeserializeObject<List<Item>>(json["warehouses"].ToString());
                    // Chained here rather than called from Window_Loaded, so that listWarehouses
                    // is filled before cbWarehouse is bound.
                    GetSubsidiaries();
                }
                else { Util.ShowWarning(json["Message"].ToString(), parent); }

            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Second step of the load chain. It replaces ItemList and binds both combos only when the
        /// reply succeeds.
        /// </summary>
        public async void GetSubsidiaries()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await productionOrderRepository.GetUserSubsidiary();
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject json = JObject.Parse(result);

                if (json["MessageType"].ToString() == "1")
                {
                    ItemList = JsonConvert.DeserializeObject<List<Item>>(json["subsidiaries"].ToString());
                    ItemList.Insert(0, new Item { Id = 0, Name = "Todos" });

                    // IsValid treats a selected warehouse value of 0 as no warehouse chosen.
                    UtilWindowUC.FillComboBox(cbWarehouse, listWarehouses, true, "Sin Seleccionar", 0, null);
                    FillSubsidiaryDDL();

                }
                else { Util.ShowWarning(json["Message"].ToString(), parent); }

            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// The source is set to null before the same list is assigned again, so WPF regenerates the
        /// item containers and shows IsChecked values that changed in code.
        /// </summary>
        public void FillSubsidiaryDDL()
        {
            cmbSubsidiary.ItemsSource = null;
            cmbSubsidiary.ItemsSource = ItemList;
        }

        private void cmbSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the selected value's text equals the full Item type name, the selection is
            // reset to an empty string. Selection is otherwise tracked through the checkboxes, not
            // through SelectedValue.
            if (cmbSubsidiary.SelectedValue != null && cmbSubsidiary.SelectedValue.ToString() == "Evvitro.PO.Backend.Entities.Item")
            {
                cmbSubsidiary.SelectedValue = "";
            }
        }

        private void cmbSubsidiary_TextChanged(object sender, TextChangedEventArgs e)
        {
            cmbSubsidiary.ItemsSource = ItemList.Where(x => x.Name.ToLower().StartsWith(cmbSubsidiary.Text.ToLower().Trim()));
        }

        /// <summary>
        /// Handles both checking and unchecking. Every change recomputes the selection and clears
        /// the fetched suggestions, because they were computed for the previous subsidiary set.
        /// </summary>
        private void chkSubsidiary_CheckedAndUnchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = (CheckBox)sender;

                if (checkBox.Content == "Todos")
                {
                    bool isChecked = checkBox.IsChecked != null ? Convert.ToBoolean(checkBox.IsChecked) : false;
                    foreach (Item item in ItemList)
                    {
                        item.IsChecked = isChecked;
                    }
                    FillSubsidiaryDDL();
                }

                // Counts only real subsidiaries (Id > 0): 0 gives the "none" text, 1 the singular
                // text, and for example 3 gives "3 sucursales seleccionadas".
                lbNSelected.Content = ItemList.Where(c => c.IsChecked == true && c.Id > 0).Count() == 0 ? "No existen sucursales seleccionadas" : ItemList.Where(c => c.IsChecked == true && c.Id > 0).Count() == 1 ? "1 sucursal seleccionada" : ItemList.Where(c => c.IsChecked == true && c.Id > 0).Count() + " sucursales seleccionadas";
                // Rebuilt before the rows are cleared, so SubsidiaryIdsSelected always matches the
                // current checkboxes when the next consult reads it.
                SetSubsidiariesSelected();
                ResetSubProductsSuggested();

            }
            catch (Exception ex)
            {
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Rebuilds the listbox of checked names and both joined strings from scratch, in ItemList
        /// order.
        /// </summary>
        private void SetSubsidiariesSelected()
        {
            try
            {
                List<long> listIds = new List<long>();
                List<string> listNames = new List<string>();
                lbxSubsidiariesSelected.Items.Clear();

                foreach (Item item in ItemList)
                {
                    if (item.IsChecked && item.Id > 0)
                    {
                        listIds.Add(item.Id);
                        listNames.Add(item.Name);
                        lbxSubsidiariesSelected.Items.Add(item.Name);
                    }
                }

                SubsidiaryIdsSelected = String.Join(",", listIds.ToArray());
                SubsidiaryNamesSelected = String.Join(",", listNames.ToArray());
            }
            catch (Exception)
            { throw; }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On confirmation, opens the production orders list with the filters this window
                // was given and then closes this window. Cancelling leaves everything unchanged.
                Message_Window message = new Message_Window("Estás seguro que deseas cancelar la creación de la orden de producción sugerida?", MessageType.Yes_No, parent);

                bool? result = message.ShowDialog();
                if (Convert.ToBoolean(result))
                {
                    new ProductionOrders { ProductionOrderFilters = this.ProductionOrderFilters }.Show();
                    this.Close();
                }

            }
            catch (Exception ex)
            {
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, so only one warning is shown: a
        /// missing date, then a date before today, then a warehouse value of 0, then no checked
        /// subsidiaries.
        /// </summary>
        private bool IsValid()
        {
            bool valid = true;

            DateTime validateCurrentDate;
            // A null SelectedDate converts to an empty string, which TryParse rejects, so a
            // cleared date picker fails here.
            if (!DateTime.TryParse(Convert.ToString(dpProductionDate.SelectedDate), out validateCurrentDate))
            {
                Util.ShowWarning("Fecha de producción incorrecta, favor de revisar.", parent);
                valid = false;
            }
            else
            {
                DateTime selectedDate = Convert.ToDateTime(dpProductionDate.SelectedDate).Date;
                DateTime currentDate = DateTime.Now.Date;

                // Only the dates are compared, so today passes and yesterday fails whatever the
                // time of day.
                if (selectedDate < currentDate.Date)
                {
                    Util.ShowWarning("Debe seleccionar una fecha de producción mayor o igual al día actual, favor de revisar.", parent);
                    valid = false;
                }
                else if (Convert.ToInt64(cbWarehouse.SelectedValue) == 0)
                {
                    Util.ShowWarning("Debe seleccionar un almacén de salida, favor de revisar.", parent);
                    valid = false;
                }
                else if (String.IsNullOrEmpty(SubsidiaryIdsSelected))
                {
                    Util.ShowWarning("Debe seleccionar al menos una sucursal, favor de revisar.", parent);
                    valid = false;
                }
            }

            return valid;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The date, warehouse and checkbox handlers all clear this list, so a non-empty
                // list means those inputs have not changed since the last consult. This is why
                // save does not call IsValid again.
                if (SubProductsSuggested.Count == 0)
                {
                    Util.ShowWarning("Debe existir al menos un Producto sugerido en la lista, favor de revisar.", parent);
                    return;
                }

                Message_Window message = new Message_Window("Estás seguro que deseas continuar con la generación de la orden de producción sugerida?", MessageType.Yes_No, parent);

                bool? result = message.ShowDialog();
                if (Convert.ToBoolean(result))
                {
                    SaveProductionOrderSuggested();
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Wraps the current, possibly edited, rows in InfoSubProducts and posts them as JSON. The
        /// posted values are the subsidiary id, the warehouse value, the date as yyyy-MM-dd, the
        /// fixed "3" and the deep-search checkbox as text, which is "True", "False", or empty when
        /// null. On success the server message is shown and the window returns to the orders list.
        /// </summary>
        private async void SaveProductionOrderSuggested()
        {
            try
            {
                //Creacion de la lista de SubProducts
                InfoSubProducts entity = new InfoSubProducts();
                entity.SubProducts = SubProductsSuggested;

                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await productionOrderRepository.SaveProductionOrderSuggested(Backend.Context.Subsidiary.Id.ToString(),
                                                                                           cbWarehouse.SelectedValue.ToString(),
                                                                                           Convert.ToDateTime(dpProductionDate.SelectedDate).ToString("yyyy-MM-dd"),
                                                                                           "3",
                                                                                           chkIsSearchDeep.IsChecked.ToString(),
                                                                                           JsonConvert.SerializeObject(entity));
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                JObject json = JObject.Parse(result);

                if (json["MessageType"].ToString() == "1")
                {
                    Util.ShowWarning(json["Message"].ToString(), parent);
                    new ProductionOrders { ProductionOrderFilters = this.ProductionOrderFilters }.Show();
                    this.Close();
                }
                else { Util.ShowWarning(json["Message"].ToString(), parent); }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// The fetch runs only when IsValid passes; IsValid shows its own warning otherwise.
        /// </summary>
        private void btnConsultProductionOrderSuggested_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsValid())
                {
                    GetProductionOrderSuggested();
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Sends the date and the comma-joined subsidiary ids, then replaces both suggestion lists
        /// from the infoSubProductsSuggested object.
        /// </summary>
        public async void GetProductionOrderSuggested()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await productionOrderRepository.GetProductionOrderSuggested(Convert.ToDateTime(dpProductionDate.SelectedDate).ToString("yyyy-MM-dd"),
                                                                                            SubsidiaryIdsSelected);
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                JObject json = JObject.Parse(result);

                if (json["MessageType"].ToString() == "1")
                {
                    InfoSubProductsSuggested infoSubProducts = JsonConvert.DeserializeObject<InfoSubProductsSuggested>(json["infoSubProductsSuggested"].ToString());
                    SubProductsSuggested = infoSubProducts.SubProducts;
                    SubProductsSuggestedToExport = infoSubProducts.SubProductsToExport;
                    // The grid is reloaded before the empty check, so an empty result clears any
                    // old rows before the warning appears.
                    ReloadGrid();
                    if (SubProductsSuggested.Count == 0)
                    {
                        Util.ShowWarning("No se requiere producción para las sucursales seleccionadas.", parent);
                        return;
                    }
                }
                else { Util.ShowWarning(json["Message"].ToString(), parent); }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// List&lt;T&gt; raises no change notifications, so every change is followed by this
        /// rebind. Setting the source to null first forces the grid to redraw even though the list
        /// reference does not change.
        /// </summary>
        private void ReloadGrid()
        {
            dgSubProductsSuggested.ItemsSource = null;
            dgSubProductsSuggested.ItemsSource = SubProductsSuggested;
        }

        /// <summary>
        /// Clears the list in place. The null check covers any event that fires before
        /// Window_Loaded creates the list.
        /// </summary>
        private void ResetSubProductsSuggested()
        {
            if (SubProductsSuggested != null)
            {
                SubProductsSuggested.Clear();
                ReloadGrid();
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The row button's DataContext is the SubProduct of its row. This removes that
                // row, not the grid's selected item.
                SubProduct subProduct = ((FrameworkElement)sender).DataContext as SubProduct;

                Message_Window message = new Message_Window("Estás seguro que deseas eliminar el Producto sugerido?", MessageType.Yes_No, parent);

                bool? result = message.ShowDialog();
                if (Convert.ToBoolean(result))
                {
                    SubProductsSuggested.Remove(subProduct);
                    ReloadGrid();
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Acts on the grid's selected row and does nothing when no row is selected. For example, 3
        /// becomes 2.
        /// </summary>
        private void btnMinus_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgSubProductsSuggested.SelectedItem == null)
                {
                    return;
                }

                SubProduct subProduct = (SubProduct)dgSubProductsSuggested.SelectedItem;

                // At 1, the row is removed if the user confirms and left at 1 if the user cancels.
                // After a removal the decrement below still runs on the detached object, which no
                // longer appears in the grid.
                if (subProduct.Quantity == 1)
                {
                    Message_Window message = new Message_Window("Estás seguro que deseas eliminar el Producto sugerido?", MessageType.Yes_No, parent);

                    bool? result = message.ShowDialog();
                    if (Convert.ToBoolean(result))
                    {
                        SubProductsSuggested.Remove(subProduct);
                    }
                    else { return; }
                }

                subProduct.Quantity -= 1;
                ReloadGrid();

            }
            catch (Exception ex)
            {
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Increments the selected row with no upper limit.
        /// </summary>
        private void btnPlus_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgSubProductsSuggested.SelectedItem == null)
                {
                    return;
                }

                SubProduct subProduct = (SubProduct)dgSubProductsSuggested.SelectedItem;
                subProduct.Quantity += 1;

                ReloadGrid();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// A new date makes the fetched rows stale, so they are cleared until the next consult.
        /// </summary>
        private void dpProductionDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ResetSubProductsSuggested();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// A new warehouse also clears the rows, which means save always sends a warehouse that was
        /// current when the rows were fetched.
        /// </summary>
        private void cbWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ResetSubProductsSuggested();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Checks SubProductsSuggested for emptiness, then export sends
        /// SubProductsSuggestedToExport.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SubProductsSuggested.Count == 0)
                {
                    Util.ShowWarning("No existe información para exportar, favor de revisar.", parent);
                    return;
                }

                ExportProductionOrderSuggested();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Sends the display texts (subsidiary name, warehouse text and joined subsidiary names),
        /// the date as yyyy-MM-dd and the export rows as JSON. The reply's FileStream is read as
        /// base64 into bytes.
        /// </summary>
        private async void ExportProductionOrderSuggested()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await productionOrderRepository.ExportProductionOrderSuggested(
                                                                                                 Backend.Context.Subsidiary.Name,
                                                                                                 Convert.ToDateTime(dpProductionDate.SelectedDate).ToString("yyyy-MM-dd"),
                                                                                                 cbWarehouse.Text,
                                                                                                 SubsidiaryNamesSelected,
                                                                                                 JsonConvert.SerializeObject(SubProductsSuggestedToExport)
                                                                                              );

                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                JObject json = JObject.Parse(result);

                if (json["MessageType"].ToString() == "1")
                {
                    byte[] bytes = json["FileStream"].ToObject<byte[]>();
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    // The default name carries a 14-digit local timestamp, for example
                    // OrdenDeProduccionSugerida_ followed by yyyyMMddHHmmss. If the dialog is
                    // cancelled, the bytes are discarded.
                    saveFileDialog.FileName = String.Format("OrdenDeProduccionSugerida_{0}.xls", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    saveFileDialog.DefaultExt = ".xls";
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        Util.ByteArrayToFile(saveFileDialog.FileName, bytes);
                    }
                }
                else { Util.ShowWarning(json["Message"].ToString(), parent); }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Rebinds the grid each time the window regains focus, which also picks up changes made in
        /// child dialogs.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            ReloadGrid();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (dgSubProductsSuggested.SelectedItem == null)
            {
                return;
            }

            // The selected SubProduct object itself is passed to the dialog, and the grid is
            // rebound only when the dialog returns true.
            EditQuantity editQuantity = new EditQuantity((SubProduct)dgSubProductsSuggested.SelectedItem, MessageType.Yes_No, parent);

            bool? result = editQuantity.ShowDialog();
            if (Convert.ToBoolean(result))
            {
                ReloadGrid();
            }
        }
    }
}
