/*
 * Shows one production order in a window and, depending on ModeType, lets the user view it, edit
 * its warehouses, producer and ingredient calculation, or close it by scanning produced items,
 * with an optional partial load. Loading is a chain of async calls started from Window_Loaded:
 * GetProducers, then GetWarehouses, then FillProductionOrderDetail, and in close mode
 * GetSubProducts. Each step starts the next only when the server answers MessageType "1". Scans
 * parsed from composite barcodes add quantities to the order's SubProducts list, which the grid,
 * the save, the close and the ingredient calculation all read and send as JSON. A second set of
 * panels (the ES screen) scans one product into listSubProductsScanned and enters it into
 * inventory through InventoryRepository. Server replies are parsed as JSON objects whose
 * MessageType, Message and payload fields decide what the window does next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evvitro.PO.Backend.Entities.ProductionOrders;
using static Evvitro.PO.Backend.Constants.Web;
using Evvitro.PO.Backend.Repositories;
using RALVEVEL.Common.Windows;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Evvitro.PO.Backend.Entities;
using RALVEVEL.Common;
using RALVEVEL.Common.ExceptionManagement;
using Evvitro.PO.GUI.WindowUC;

namespace Evvitro.PO.GUI.ProductionOrderWindowUC
{
    /// <summary>
    /// Lógica de interacción para ProductionOrderDetail.xaml
    /// </summary>
    public partial class ProductionOrderDetail : Window
    {
        #region Propiedades y atributos publicos
        /// <summary>
        /// The order being shown. The caller must set it, with at least Id, before the window
        /// loads, because FillProductionOrderDetail fetches the order by that Id. Its SubProducts
        /// list is then replaced by the server's copy and becomes the shared state that scanning,
        /// saving and closing read and change.
        /// </summary>
        public Evvitro.PO.Backend.Entities.ProductionOrders.ProductionOrder _ProductionOrder { get; set; }
        /// <summary>
        /// Not used for loading here. It is handed back to the ProductionOrders window each time
        /// this one returns to the list (back, save, successful close), so that window receives the
        /// same filters.
        /// </summary>
        public ProductionOrderFilters ProductionOrderFilters { get; set; }
        /// <summary>
        /// Producer list filled by GetProducers. GetWarehouses binds it to cbProducer, so it has to
        /// be loaded first.
        /// </summary>
        public List<Item> listProducers { get; set; }
        /// <summary>
        /// Warehouse list filled by GetWarehouses and bound to the input and output combo boxes.
        /// GetSubProducts reuses it for the ES combo boxes.
        /// </summary>
        public List<Item> listWarehouses { get; set; }

        /// <summary>
        /// Decides what the window allows. EditProductionOrder enables editing and saving.
        /// DeleteCloseProductionOrder shows the scanning grid and the close buttons.
        /// DeleteProductionOrder, together with order status id 2, shows the quantity columns of
        /// the read-only grid. Set it before the window loads, because Window_Loaded and the
        /// loading chain read it.
        /// </summary>
        public ModeTypes ModeType { get; set; }

        private ProductionOrderRepository _productionOrderRepository;
        /// <summary>
        /// Created on first use and kept for the life of the window; the setter lets another
        /// instance be put in before first use.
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

        private Window _parent;
        /// <summary>
        /// Owner passed to every warning and dialog. It is resolved once through Window.GetWindow
        /// on this window and then cached.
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

        private InventoryRepository _inventoryRepository;
        /// <summary>
        /// Created on first use and kept for the life of the window, like
        /// productionOrderRepository.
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

        public ProductionOrderDetail()
        {
            InitializeComponent();
        }

        #region Controles
        #region Window
        /// <summary>
        /// Starts the loading chain. GetProducers is async void, so this handler does not wait for
        /// it; the combo boxes and the order detail fill in later, once the server calls return.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(TopBar, Evvitro.PO.Backend.Context.User.Name, Evvitro.PO.Backend.Context.Subsidiary.Name);
                // The ES handlers read Count on this list and add to it without creating it, so it
                // must exist before any ES scan.
                listSubProductsScanned = new List<SubProduct>();

                // In edit and close modes, leaving the window discards work. The back button is
                // therefore relabelled, and btnBack_Click asks for confirmation.
                if (ModeType == ModeTypes.DeleteCloseProductionOrder || ModeType == ModeTypes.EditProductionOrder)
                {
                    btnBack.Content = "Cancelar";
                }

                // Any failure inside the chain is shown by the chain's own catch blocks, not by
                // the catch below.
                GetProducers();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Runs each time the window gets focus, including when the user comes back from the
        /// non-modal SubProductDetail window opened by btnEditQuantityProduced_Click. The scanning
        /// grid is then rebound to the current state of the order's SubProducts.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            try
            {
                ReloadGrid();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        #endregion

        #region button
        /// <summary>
        /// In edit or close mode the user must confirm, and a No answer keeps the window open.
        /// Otherwise, or after Yes, a new list window opens with the saved filters and this window
        /// closes.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ModeType == ModeTypes.DeleteCloseProductionOrder || ModeType == ModeTypes.EditProductionOrder)
                {
                    // The question text uses the close wording or the edit wording according to
                    // ModeType.
                    Message_Window message = new Message_Window($"Estás seguro que deseas cancelar{(ModeType == ModeTypes.DeleteCloseProductionOrder ? " el cierre " : " la edición ")}de la orden de producción?", MessageType.Question, parent);

                    if (!(bool)message.ShowDialog())
                    {
                        return;
                    }
                }

                // The list window is shown before this one closes, so the application always has
                // an open window.
                ProductionOrders formProductionOrders = new ProductionOrders();
                formProductionOrders.ProductionOrderFilters = ProductionOrderFilters;

                formProductionOrders.Show();
                this.Close();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Recalculates ingredients for the current SubProducts using the chosen output warehouse.
        /// The button is visible only in edit mode, because InitControls hides it and
        /// FillProductionOrderDetail shows it for EditProductionOrder alone.
        /// </summary>
        private void btnCalculationIngredientes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Convert.ToInt64 turns a null SelectedValue into 0. No selection and the "Sin
                // Seleccionar" entry, which FillComboBox receives with value 0, are therefore both
                // refused.
                if (Convert.ToInt64(cbWarehouse.SelectedValue) == 0)
                {
                    Message_Window message = new Message_Window("Debe seleccionar un almacén de salida, favor de revisar.", MessageType.Information, parent);
                    message.ShowDialog();
                    return;
                }

                GetProductionOrderIngredient();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Saves edit-mode changes. Both warehouses must be chosen first, and the save is refused
        /// once any subproduct has QuantityProduced above zero. The warning describes such an order
        /// as already having partial loads.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Convert.ToInt64(cbWarehouseInput.SelectedValue) == 0)
                {
                    Util.ShowWarning("Debe seleccionar un almacén de entrada, favor de revisar.", parent);
                    return;
                }
                if (Convert.ToInt64(cbWarehouse.SelectedValue) == 0)
                {
                    Util.ShowWarning("Debe seleccionar un almacén de salida, favor de revisar.", parent);
                    return;
                }
                if (_ProductionOrder.SubProducts.Exists(c => c.QuantityProduced > 0))
                {
                    Util.ShowWarning("No se puede editar una orden de producción que cuenta con parcialidades, favor de revisar.", parent);
                    return;
                }

                // Every argument goes as a string. The production date is the yyyy-MM-dd text that
                // FillProductionOrderDetail put in the label. The order type is sent as "0". The
                // deep-search flag is the checkbox state turned into text.
                UpdProductionOrder(Evvitro.PO.Backend.Context.Subsidiary.Id.ToString(), cbWarehouse.SelectedValue.ToString(), cbWarehouseInput.SelectedValue.ToString(), _ProductionOrder.Id.ToString(),
                lbProductionDate.Content.ToString(), "0", lbDescription.Content.ToString(), cbProducer.SelectedValue.ToString(), chkIsSearchDeep.IsChecked.ToString());
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        #endregion

        #region txtBarCode
        /// <summary>
        /// Enter submits the code. Any exception that SearchBarCode rethrows clears the box before
        /// the warning is shown.
        /// </summary>
        private void txtBarCode_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key.Equals(Key.Return))
                {
                    SearchBarCode();
                }
            }
            catch (Exception ex)
            {
                // Clearing the box first means the next scan does not get appended to the text
                // that failed.
                txtBarCode.Text = "";
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Parses a scanned code and adds it to the matching subproduct of the order. A code that
        /// starts with the configured prefix and has exactly a composite length is cut into
        /// internal code, batch and, optionally, quantity at the positions held in Context. Any
        /// other code is taken whole as an internal code with an empty batch. Matching on internal
        /// code ignores case.
        /// </summary>
        private void SearchBarCode()
        {
            string barCode = txtBarCode.Text.Trim();

            try
            {
                // Layout of the composite code, read from Context on every scan. Positions are
                // zero-based start indexes for Substring.
                string prefixBarCode = Evvitro.PO.Backend.Context.PO_PrefixBarCode;
                short startPositionInternalCode = Evvitro.PO.Backend.Context.PO_StartPositionInternalCode;
                short lengthInternalCode = Evvitro.PO.Backend.Context.PO_LengthInternalCode;
                short startPositionBatch = Evvitro.PO.Backend.Context.PO_StartPositionBatch;
                short lengthBatch = Evvitro.PO.Backend.Context.PO_LengthBatch;
                short startPositionQtyInBarCode = Evvitro.PO.Backend.Context.PO_StartPositionQtyInBarCode;
                short lengthQtyInBarCode = Evvitro.PO.Backend.Context.PO_LengthQtyInBarCode;

                string internalCode = string.Empty;
                string batch = string.Empty;
                int qty = 1;

                // The composite length is the prefix plus the internal code plus the batch. The
                // quantity field adds to it only when PO_IncludeQtyInBarCode is on.
                int lengthWithoutIncludeQty = prefixBarCode.Length + lengthInternalCode + lengthBatch;
                // Example: prefix "P" (1 character), internal code 6, batch 5 and quantity 3 give
                // 12 without the quantity and 15 with it. With PO_IncludeQtyInBarCode off, both
                // lengths are 12.
                int lengthWithIncludeQty = Evvitro.PO.Backend.Context.PO_IncludeQtyInBarCode ? lengthWithoutIncludeQty + lengthQtyInBarCode : lengthWithoutIncludeQty;
                SubProduct subProduct = null;

                //Búsqueda por código interno o código del producto
                if (!string.IsNullOrEmpty(prefixBarCode) && barCode.ToLower().StartsWith(prefixBarCode.ToLower()))
                {
                    // A prefixed code of any other length is not split. It is looked up whole,
                    // with an empty batch, like an unprefixed code.
                    if (barCode.Length == lengthWithoutIncludeQty || barCode.Length == lengthWithIncludeQty)
                    {
                        // If the configured positions reach past the end of the code, Substring
                        // throws ArgumentOutOfRangeException, and the catch below reports it as a
                        // malformed composite code.
                        internalCode = barCode.Substring(startPositionInternalCode, lengthInternalCode);
                        batch = barCode.Substring(startPositionBatch, lengthBatch);

                        // The quantity is read only when the code ends exactly where the quantity
                        // field ends. Example: quantity at position 12 with length 3 needs a
                        // 15-character code. A 12-character code with the same layout falls to the
                        // else branch and counts as 1.
                        if (Evvitro.PO.Backend.Context.PO_IncludeQtyInBarCode && lengthQtyInBarCode > 0 && barCode.Length == startPositionQtyInBarCode + lengthQtyInBarCode)
                        {
                            string qtyStr = barCode.Substring(startPositionQtyInBarCode, lengthQtyInBarCode);
                            // int.TryParse leaves qty at 0 when the text is not numeric.
                            // ProcessSubProduct then raises any value of 0 or less to 1.
                            int.TryParse(qtyStr, out qty);
                        }
                        else
                        {
                            qty = 1;
                        }

                        // Only the order's own subproducts are searched, and the first whose
                        // internal code equals the parsed one, ignoring case, is taken.
                        subProduct = _ProductionOrder.SubProducts.Where(c => internalCode.ToLower() == c.InternalCode.ToLower()).FirstOrDefault();
                    }
                    else
                    {
                        subProduct = _ProductionOrder.SubProducts.Where(c => barCode.ToLower() == c.InternalCode.ToLower()).FirstOrDefault();
                        batch = "";
                    }
                }
                else
                {
                    // Without the prefix, or with an empty prefix setting, the whole trimmed code
                    // is treated as the internal code.
                    subProduct = _ProductionOrder.SubProducts.Where(c => barCode.ToLower() == c.InternalCode.ToLower()).FirstOrDefault();
                    batch = "";
                }

                // For an unknown code, the error sound plays, a warning shows the text as typed,
                // and the box is cleared for the next scan.
                if (subProduct == null)
                {
                    UtilWindowUC.Alert("scannerIncorrecto");
                    Util.ShowWarning(string.Format("No se encontró el Producto {0}", txtBarCode.Text), parent);
                    ResetBarCode();
                    return;
                }

                // Non-composite codes carry an empty batch, so all of them add up under one batch
                // entry whose name is the empty string.
                ProcessSubProduct(subProduct, batch, qty, txtBarCode);
            }
            catch (ArgumentOutOfRangeException)
            {
                // Raised by Substring when the code is shorter than the configured layout needs.
                // Other exceptions go up to txtBarCode_KeyDown.
                UtilWindowUC.Alert("scannerIncorrecto");
                Util.ShowWarning(string.Format("El Código de Barras compuesto {0} es incorrecto, favor de revisar", barCode), parent);
                ResetBarCode();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void ResetBarCode()
        {
            txtBarCode.Text = "";
            txtBarCode.Focus();
        }

        /// <summary>
        /// Rebinds the scanning grid to the order's SubProducts and returns focus to the barcode
        /// box. It runs after each scan and on every activation.
        /// </summary>
        private void ReloadGrid()
        {
            // Setting the source to null first makes the grid drop its items and read the list
            // again. Assigning the same list object alone does not raise a property change, so
            // quantities changed in place would not show.
            dgSubProductsIsClosing.ItemsSource = null;
            dgSubProductsIsClosing.ItemsSource = _ProductionOrder.SubProducts;
            ResetBarCode();
        }
        #endregion

        #region dgSubProductScanned
        /// <summary>
        /// Opens the detail window for the selected row, and does nothing when no row is selected.
        /// </summary>
        private void btnEditQuantityProduced_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgSubProductsIsClosing.SelectedItem == null)
                {
                    return;
                }

                SubProduct subProductSelected = (SubProduct)dgSubProductsIsClosing.SelectedItem;

                // The object passed is found in the order's SubProducts by SubProductId. The
                // detail window is opened non-modally, and Window_Activated rebinds the grid when
                // focus comes back.
                SubProductDetail formSubProductDetail = new SubProductDetail(_ProductionOrder.SubProducts.Find(c => c.SubProductId == subProductSelected.SubProductId));
                formSubProductDetail.Show();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        #endregion
        #endregion
        #region Metodos Globales
        /// <summary>
        /// First step of the loading chain: fetch the branch's producers. On MessageType "1" the
        /// "producers" array is stored and GetWarehouses continues the chain. Otherwise the server
        /// message is shown and loading stops there.
        /// </summary>
        public async void GetProducers()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                string result = await productionOrderRepository.GetProducers(Evvitro.PO.Backend.Context.Subsidiary.Id.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject jsonResult = JObject.Parse(result);
                // "1" is the success value in every reply this window checks.
                if (jsonResult["MessageType"].ToString() == "1")
                {
                    listProducers = JsonConvert.DeserializeObject<List<Item>>(jsonResult["producers"].ToString());
                    // GetWarehouses is started only after listProducers is set, because it binds
                    // that list to cbProducer.
                    GetWarehouses();
                }
                else
                {
                    Util.ShowWarning(jsonResult["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Second step of the loading chain: fetch the branch's warehouses, fill the combo boxes,
        /// and go on to the order detail. The combo boxes are filled before
        /// FillProductionOrderDetail runs, so its SelectedValue assignments find matching items.
        /// </summary>
        public async void GetWarehouses()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                string result = await inventoryRepository.GetWarehousesBySubsidiary(Evvitro.PO.Backend.Context.Subsidiary.Id.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject jsonResult = JObject.Parse(result);
                if (jsonResult["MessageType"].ToString() == "1")
                {
                    listWarehouses = JsonConvert.DeserializeObject<List<Item>>(jsonResult["warehouses"].ToString());

                    // Each combo box gets a "Sin Seleccionar" entry with value 0, and the button
                    // handlers treat that value as no selection.
                    UtilWindowUC.FillComboBox(cbWarehouseInput, listWarehouses, true, "Sin Seleccionar", 0, null);
                    UtilWindowUC.FillComboBox(cbProducer, listProducers, true, "Sin Seleccionar", 0, null);

                    // In close mode the output warehouse combo box is left unfilled. InitControls
                    // hides it, and only the other modes show it again.
                    if (ModeType != ModeTypes.DeleteCloseProductionOrder)
                    {
                        UtilWindowUC.FillComboBox(cbWarehouse, listWarehouses, true, "Sin Seleccionar", 0, null);
                    }

                    // FillProductionOrderDetail is reached only when both lists have loaded.
                    FillProductionOrderDetail();
                }
                else
                {
                    Util.ShowWarning(jsonResult["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Puts the order screen in its neutral state. The producer is locked, and the barcode
        /// entry, output warehouse, deep-search checkbox, ingredient calculation, ingredients grid
        /// and the save, partial close, export and close buttons are collapsed.
        /// FillProductionOrderDetail calls this first and then shows what the mode needs.
        /// </summary>
        private void InitControls()
        {
            #region Pantalla de la orden de producción
            cbProducer.IsEnabled = false;
            lblBarCode.Visibility = Visibility.Collapsed;
            txtBarCode.Visibility = Visibility.Collapsed;
            lbWarehouse.Visibility = Visibility.Collapsed;
            cbWarehouse.Visibility = Visibility.Collapsed;
            chkIsSearchDeep.Visibility = Visibility.Collapsed;
            btnCalculationIngredientes.Visibility = Visibility.Collapsed;
            dgIngredients.Visibility = Visibility.Collapsed;
            btnSave.Visibility = Visibility.Collapsed;
            btnPartialClose.Visibility = Visibility.Collapsed;
            btnExportOPDetail.Visibility = Visibility.Collapsed;
            btnClose.Visibility = Visibility.Collapsed;
            #endregion
        }

        /// <summary>
        /// Third step of the loading chain: load the full order and lay out the screen for
        /// ModeType. On success the server's subproducts replace those of _ProductionOrder, and
        /// scans and saves work on that list from then on. In close mode the spinner is left
        /// running and GetSubProducts ends it; the other modes stop it here.
        /// </summary>
        private async void FillProductionOrderDetail()
        {
            try
            {
                InitControls();
                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                // The order is fetched by the Id the caller placed in _ProductionOrder.
                string result = await productionOrderRepository.GetProductionOrder(_ProductionOrder.Id.ToString());

                JObject jsonResult = JObject.Parse(result);
                if (jsonResult["MessageType"].ToString() == "1")
                {
                    ProductionOrder productionOrder = JsonConvert.DeserializeObject<ProductionOrder>(jsonResult["productionOrder"].ToString());

                    lbDescription.Content = productionOrder.Description;
                    lbProductionOrderType.Content = productionOrder.ProductionOrderType;
                    // Stored as yyyy-MM-dd text, because btnSave_Click sends this label text back
                    // as the production date.
                    lbProductionDate.Content = productionOrder.ProductionDate.ToString("yyyy-MM-dd");
                    cbProducer.SelectedValue = productionOrder.ProducerId;
                    // From here on, the read-only grid bound below and _ProductionOrder both hold
                    // this same list object.
                    _ProductionOrder.SubProducts = productionOrder.SubProducts;
                    cbWarehouseInput.SelectedValue = productionOrder.WarehouseInputId;
                    cbWarehouse.SelectedValue = productionOrder.WarehouseId;
                    chkIsSearchDeep.IsChecked = productionOrder.IsSearchDeep;

                    // The two quantity columns of the read-only grid appear only for an order with
                    // status id 2 opened in DeleteProductionOrder mode.
                    bool isVisibleQuantityColumns = productionOrder.ProductionOrderStatusId == 2 && ModeType == ModeTypes.DeleteProductionOrder;

                    // Edit and close modes both let the producer be changed, since saving and
                    // closing send the chosen producer. Every other mode locks it.
                    switch (ModeType)
                    {
                        case ModeTypes.EditProductionOrder:
                            cbProducer.IsEnabled = true;
                            break;
                        case ModeTypes.DeleteCloseProductionOrder:
                            cbProducer.IsEnabled = true;
                            break;
                        default:
                            cbProducer.IsEnabled = false;
                            break;
                    }

                    // The close mode uses the scanning grid that GetSubProducts loads. The other
                    // modes show the read-only grid and the ingredients.
                    if (ModeType != ModeTypes.DeleteCloseProductionOrder)
                    {
                        #region Pantalla de la orden de producción
                        lbWarehouse.Visibility = Visibility.Visible;
                        cbWarehouse.Visibility = Visibility.Visible;
                        chkIsSearchDeep.Visibility = Visibility.Visible;
                        cbWarehouseInput.IsEnabled = ModeType == ModeTypes.EditProductionOrder;
                        cbWarehouse.IsEnabled = ModeType == ModeTypes.EditProductionOrder;
                        chkIsSearchDeep.IsEnabled = ModeType == ModeTypes.EditProductionOrder;

                        // Hidden rather than collapsed outside edit mode, so the button keeps its
                        // layout space.
                        btnCalculationIngredientes.Visibility = ModeType == ModeTypes.EditProductionOrder ? Visibility.Visible : Visibility.Hidden;

                        // Columns 4 and 5 are addressed by index, so the column order in the XAML
                        // has to stay as it is.
                        dgSubProducts.Columns[4].Visibility = isVisibleQuantityColumns ? Visibility.Visible : Visibility.Hidden;
                        dgSubProducts.Columns[5].Visibility = isVisibleQuantityColumns ? Visibility.Visible : Visibility.Hidden;
                        dgSubProducts.ItemsSource = productionOrder.SubProducts;
                        dgSubProducts.Visibility = Visibility.Visible;

                        dgIngredients.ItemsSource = productionOrder.Ingredients;
                        dgIngredients.Visibility = Visibility.Visible;

                        // Non-close modes need no further call, so the spinner stops here.
                        Util.EndLoadingSpinner(gridMain, loadingSpinner);
                        #endregion
                    }
                    else
                    {
                        // GetSubProducts finishes the close-mode screen once the branch catalog
                        // has loaded.
                        GetSubProducts();
                    }

                    // Save appears only in edit mode and close appears only in close mode, so each
                    // mode exposes a single way to send the order.
                    btnSave.Visibility = ModeType == ModeTypes.EditProductionOrder ? Visibility.Visible : Visibility.Hidden;
                    // Partial close and the batch detail export are offered only in close mode,
                    // and only when AllowPartialLoadPO is on.
                    btnPartialClose.Visibility = ModeType == ModeTypes.DeleteCloseProductionOrder && Evvitro.PO.Backend.Context.AllowPartialLoadPO ? Visibility.Visible : Visibility.Hidden;
                    btnExportOPDetail.Visibility = ModeType == ModeTypes.DeleteCloseProductionOrder && Evvitro.PO.Backend.Context.AllowPartialLoadPO ? Visibility.Visible : Visibility.Hidden;
                    btnClose.Visibility = ModeType == ModeTypes.DeleteCloseProductionOrder ? Visibility.Visible : Visibility.Hidden;

                    if (ModeType == ModeTypes.DeleteCloseProductionOrder)
                    {
                        #region Pantalla de la orden de producción
                        // Column 4 is headed "Cant. Ingresada" when AllowPartialLoadPO is on, the
                        // same setting under which ProcessSubProduct adds scans to
                        // QuantityToProduce. Column 5 is shown only with that setting.
                        dgSubProductsIsClosing.Columns[4].Header = Evvitro.PO.Backend.Context.AllowPartialLoadPO ? "Cant. Ingresada" : "Cant. Producida";
                        dgSubProductsIsClosing.Columns[5].Visibility = Evvitro.PO.Backend.Context.AllowPartialLoadPO ? Visibility.Visible : Visibility.Collapsed;
                        #endregion
                    }
                }
                else
                {
                    Util.EndLoadingSpinner(gridMain, loadingSpinner);
                    Util.ShowWarning(jsonResult["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Asks the server to compute ingredients for the current SubProducts and shows the result
        /// in dgIngredients. The server message is shown instead when MessageType is not "1".
        /// </summary>
        public async void GetProductionOrderIngredient()
        {
            try
            {
                InfoSubProducts infoSubProducts = new InfoSubProducts();
                infoSubProducts.SubProducts = _ProductionOrder.SubProducts;

                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                // The subproducts travel as a JSON InfoSubProducts object. The third argument is
                // always the text "True", followed by the deep-search checkbox state.
                string result = await productionOrderRepository.CalculationProductionOrderIngredients(Evvitro.PO.Backend.Context.Subsidiary.Id.ToString(), cbWarehouse.SelectedValue.ToString(), true.ToString(), chkIsSearchDeep.IsChecked.ToString(), JsonConvert.SerializeObject(infoSubProducts));

                JObject jsonResult = JObject.Parse(result);
                if (jsonResult["MessageType"].ToString() == "1")
                {
                    List<Ingredient> ingredients = JsonConvert.DeserializeObject<List<Ingredient>>(jsonResult["ingredients"].ToString());
                    dgIngredients.ItemsSource = ingredients;
                    Util.EndLoadingSpinner(gridMain, loadingSpinner);
                }
                else
                {
                    Util.EndLoadingSpinner(gridMain, loadingSpinner);
                    Util.ShowWarning(jsonResult["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Sends the edited header and the current SubProducts to the server. The reply's
        /// MessageType is not read. Its Message is shown, and then the window returns to the list
        /// and closes, as long as the call and the parse do not throw.
        /// </summary>
        public async void UpdProductionOrder(string subsidiaryId, string warehouseId, string warehouseInputId, string productionOrderId, string productionDate, string productionOrderTypeId, string description, string producerId, string isSearchDeep)
        {
            try
            {
                InfoSubProducts infoSubProducts = new InfoSubProducts();
                infoSubProducts.SubProducts = _ProductionOrder.SubProducts;

                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                // The spinner stops before the reply is parsed, so a parse error reaches the catch
                // with the spinner already stopped.
                string result = await productionOrderRepository.UpdProductionOrderSuggested(subsidiaryId, warehouseId, warehouseInputId, productionOrderId, productionDate, productionOrderTypeId, description, producerId, isSearchDeep, JsonConvert.SerializeObject(infoSubProducts));
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject jsonResult = JObject.Parse(result);
                Util.ShowWarning(jsonResult["Message"].ToString(), parent);

                ProductionOrders formProductionOrders = new ProductionOrders();
                formProductionOrders.ProductionOrderFilters = ProductionOrderFilters;

                formProductionOrders.Show();
                this.Close();
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Adds one scan to a subproduct of the order and to its batch entry. With
        /// AllowPartialLoadPO the quantity goes to QuantityToProduce, which partial and final loads
        /// send; without it, to QuantityProduced. Example: with partial loads off, two scans of
        /// batch "A" with quantity 10 leave QuantityProduced at 20 and one batch "A" holding 20.
        /// </summary>
        private void ProcessSubProduct(SubProduct subProduct, string batch, int qty, TextBox controlBarCode)
        {
            try
            {
                // Covers failed or zero quantity parses from SearchBarCode, so every accepted scan
                // counts at least 1.
                if (qty <= 0)
                {
                    qty = 1;
                }

                if (Evvitro.PO.Backend.Context.AllowPartialLoadPO)
                {
                    subProduct.QuantityToProduce += qty;
                }
                else
                {
                    subProduct.QuantityProduced += qty;
                }

                // Batch names are compared exactly here, including case. A new name adds a batch
                // entry with the scanned amount.
                if (subProduct.Batches.Count == 0 || subProduct.Batches.Where(c => c.Batch == batch).FirstOrDefault() == null)
                {
                    if (Evvitro.PO.Backend.Context.AllowPartialLoadPO)
                    {
                        subProduct.Batches.Add(new DetailBatch() { Batch = batch, QuantityToProduce = qty });
                    }
                    else
                    {
                        subProduct.Batches.Add(new DetailBatch() { Batch = batch, QuantityProduced = qty });
                    }
                }
                else
                {
                    // A known batch adds to whichever counter the partial-load setting selects,
                    // matching the product total above.
                    DetailBatch detailBatch = subProduct.Batches.Where(c => c.Batch == batch).FirstOrDefault();
                    if (Evvitro.PO.Backend.Context.AllowPartialLoadPO)
                    {
                        detailBatch.QuantityToProduce += qty;
                    }
                    else
                    {
                        detailBatch.QuantityProduced += qty;
                    }
                    
                }

                // The confirmation sound plays, then the grid is rebound so the new totals show
                // and focus returns to the barcode box.
                UtilWindowUC.Alert("scannerBeep");
                ReloadGrid();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Partial load: needs a producer and at least one subproduct with QuantityToProduce above
        /// zero.
        /// </summary>
        private void btnPartialClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Convert.ToInt64(cbProducer.SelectedValue) == 0)
                {
                    Util.ShowWarning("Debe seleccionar un productor, favor de revisar.", parent);
                    return;
                }
                if (_ProductionOrder.SubProducts.Exists(c => c.QuantityToProduce > 0) == false)
                {
                    Util.ShowWarning("Al menos un Producto requiere capturar la cantidad producida, favor de revisar.", parent);
                    return;
                }

                // Passing true makes CloseProductionOrder send only the subproducts with
                // QuantityToProduce above zero, and mark the load as not complete.
                CloseProductionOrder(Evvitro.PO.Backend.Context.Subsidiary.Id.ToString(), cbWarehouse.SelectedValue.ToString(), cbWarehouseInput.SelectedValue.ToString(), cbProducer.SelectedValue.ToString(), chkIsSearchDeep.IsChecked.ToString(), _ProductionOrder.Id.ToString(), true);
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Final close. A producer is required first.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Convert.ToInt64(cbProducer.SelectedValue) == 0)
                {
                    Util.ShowWarning("Debe seleccionar un productor, favor de revisar.", parent);
                    return;
                }

                // Without partial loads, a single subproduct with QuantityProduced at zero blocks
                // the close.
                if (!Evvitro.PO.Backend.Context.AllowPartialLoadPO && _ProductionOrder.SubProducts.Exists(c => c.QuantityProduced == 0))
                {
                    Util.ShowWarning("Al menos un Producto requiere capturar la cantidad producida, favor de revisar.", parent);
                    return;
                }

                // With partial loads, at least one subproduct needs QuantityToProduce above zero.
                // CloseProductionOrder then sends it as a partial load that also completes the
                // order.
                if (Evvitro.PO.Backend.Context.AllowPartialLoadPO && _ProductionOrder.SubProducts.Exists(c => c.QuantityToProduce > 0) == false)
                {
                    Util.ShowWarning("Al menos un Producto requiere capturar la cantidad producida, favor de revisar.", parent);
                    return;
                }

                // Passing false asks for a final close. CloseProductionOrder may still turn this
                // into a partial load that completes the order.
                CloseProductionOrder(Evvitro.PO.Backend.Context.Subsidiary.Id.ToString(), cbWarehouse.SelectedValue.ToString(), cbWarehouseInput.SelectedValue.ToString(), cbProducer.SelectedValue.ToString(), chkIsSearchDeep.IsChecked.ToString(), _ProductionOrder.Id.ToString(), false);
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Asks the user to confirm, builds the payload and sends the close. isPartialLoadComplete
        /// is true for a final close and false for a partial one. A final close under
        /// AllowPartialLoadPO with any QuantityToProduce above zero becomes a partial load, so that
        /// call carries isPartialLoad true and isPartialLoadComplete true.
        /// </summary>
        public async void CloseProductionOrder(string subsidiaryId, string warehouseId, string warehouseInputId, string producerId, string isSearchDeep, string productionOrderId, bool isPartialLoad)
        {
            try
            {
                Message_Window message = new Message_Window(isPartialLoad ? "Estás seguro que deseas realizar una carga parcial a la orden de producción?" : "Estás seguro que deseas cerrar la orden de producción?", MessageType.Question, parent);

                // A No answer ends here without calling the server.
                if ((bool)message.ShowDialog())
                {
                    bool isPartialLoadComplete = !isPartialLoad;

                    if (!isPartialLoad && Evvitro.PO.Backend.Context.AllowPartialLoadPO)
                    {
                        if (_ProductionOrder.SubProducts.Exists(c => c.QuantityToProduce > 0))
                        {
                            isPartialLoad = true;
                        }
                    }

                    // The payload is either a filtered copy or the live list, chosen by the
                    // possibly changed isPartialLoad.
                    InfoSubProducts infoSubProducts = new InfoSubProducts();

                    if (isPartialLoad)
                    {
                        // Copia profunda
                        ProductionOrder productionOrder = JsonConvert.DeserializeObject<ProductionOrder>(JsonConvert.SerializeObject(_ProductionOrder));

                        // Working on the copy means the quantities rewritten below never touch the
                        // order shown in the grid. Only subproducts with QuantityToProduce above
                        // zero are sent, each with QuantityProduced set to that amount and keeping
                        // only batches with QuantityToProduce above zero. Example: A with 5 to
                        // produce over batches L1 3, L2 2 and L3 0, plus B with 0, sends only A,
                        // with 5 produced and batches L1 3 and L2 2.
                        infoSubProducts.SubProducts = (productionOrder.SubProducts.Where(c => c.QuantityToProduce > 0).ToList());
                        infoSubProducts.SubProducts.ForEach(x =>
                        {
                            x.QuantityProduced = x.QuantityToProduce;
                            x.Batches = x.Batches.Where(y => y.QuantityToProduce > 0).ToList();
                        });
                        // Each kept batch likewise reports its QuantityToProduce as
                        // QuantityProduced.
                        infoSubProducts.SubProducts.ForEach(x =>
                        {
                            x.Batches.ForEach(y =>
                            {
                                y.QuantityProduced = y.QuantityToProduce;
                            });
                        });
                    }
                    else
                    {
                        // Without partial loads, the order's own list is sent as it is, with the
                        // scanned quantities in QuantityProduced.
                        infoSubProducts.SubProducts = _ProductionOrder.SubProducts;
                    }

                    Util.StartLoadingSpinner(gridMain, loadingSpinner);

                    // Both flags go to the repository alongside the JSON payload, so the server
                    // can tell a partial load, a completing partial load and a plain close apart.
                    string result = await productionOrderRepository.CloseProductionOrder(subsidiaryId, warehouseId, warehouseInputId, producerId, isSearchDeep, productionOrderId, JsonConvert.SerializeObject(infoSubProducts), isPartialLoad, isPartialLoadComplete);
                    
                    Util.EndLoadingSpinner(gridMain, loadingSpinner);

                    JObject jsonResult = JObject.Parse(result);

                    // "1" means done: the message is shown and the window goes back to the list.
                    // "3" only shows the message and keeps the window open. Any other value comes
                    // with an "Ingredients" array, which is shown in a
                    // ProductionOrderIngredientsDetail window after the message.
                    switch (jsonResult["MessageType"].ToString())
                    {
                        case "1":
                            Util.ShowWarning(jsonResult["Message"].ToString(), parent);

                            ProductionOrders formProductionOrders = new ProductionOrders();
                            formProductionOrders.ProductionOrderFilters = ProductionOrderFilters;

                            formProductionOrders.Show();
                            this.Close();
                            break;
                        case "3":
                            Util.ShowWarning(jsonResult["Message"].ToString(), parent);
                            break;
                        default:
                            List<Ingredient> ingredients = JsonConvert.DeserializeObject<List<Ingredient>>(jsonResult["Ingredients"].ToString());
                            Util.ShowWarning(jsonResult["Message"].ToString(), parent);

                            ProductionOrderIngredientsDetail formProductionOrderIngredientsDetail = new ProductionOrderIngredientsDetail();
                            formProductionOrderIngredientsDetail.Ingredients = ingredients;

                            formProductionOrderIngredientsDetail.Show();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        #endregion

        #region Ingresos de orden de producción mediante tiempo de recolección (DELETE)
        /// <summary>
        /// Obtiene los subproductos para llevar el inventario a la hora de escanear los productos producidos
        /// </summary>
        public List<SubProduct> listSubProducts { get; set; }
        /// <summary>
        /// Products scanned on the ES screen in the current session. It is created in
        /// Window_Loaded, added to by ProcessSubProductES, and replaced by an empty list through
        /// ResetSubProductsScannedES(0). EntryInventory sends it as it stands.
        /// </summary>
        public List<SubProduct> listSubProductsScanned { get; set; }
        /// <summary>
        /// Loads the branch's product catalog into listSubProducts, which SearchBarCodeES checks
        /// codes against. It then finishes the close-mode screen: ES warehouse combo boxes, the
        /// screen switch button, the scanning grid and the barcode box.
        /// </summary>
        public async void GetSubProducts()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                // The whole catalog for the branch is fetched, not only the products of this
                // order.
                string result = await productionOrderRepository.GetInfoSubProductsXMLBySubsidiaryId(Evvitro.PO.Backend.Context.Subsidiary.Id.ToString());

                JObject jsonResult = JObject.Parse(result);

                if (jsonResult["MessageType"].ToString() == "1")
                {
                    listSubProducts = JsonConvert.DeserializeObject<List<SubProduct>>(jsonResult["subProducts"].ToString());

                    // The ES combo boxes reuse listWarehouses from GetWarehouses, which has
                    // already run by the time the chain gets here.
                    UtilWindowUC.FillComboBox(cbWarehouseInputES, listWarehouses, true, "Sin Seleccionar", 0, null);
                    UtilWindowUC.FillComboBox(cbWarehouseES, listWarehouses, true, "Sin Seleccionar", 0, null);

                    // The switch to the ES screen is made visible only here, and this method runs
                    // only in close mode.
                    btnSwitchScreenProcessOP.Visibility = Visibility.Visible;

                    // The scanning grid is bound to the same list that scans update, so ReloadGrid
                    // can refresh it.
                    dgSubProductsIsClosing.ItemsSource = _ProductionOrder.SubProducts;
                    dgSubProductsIsClosing.Visibility = Visibility.Visible;
                    lblBarCode.Visibility = Visibility.Visible;
                    txtBarCode.Visibility = Visibility.Visible;

                    // This call ends the spinner left running by FillProductionOrderDetail for
                    // close mode.
                    Util.EndLoadingSpinner(gridMain, loadingSpinner, txtBarCode);
                }
                else
                {
                    Util.EndLoadingSpinner(gridMain, loadingSpinner);
                    Util.ShowWarning(jsonResult["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        #endregion

        #region Ingresos de orden de producción mediante tiempo de recolección (ES: Escaneo de salida, DELETE)
        #region txtBarCodeES
        /// <summary>
        /// Enter submits the ES code. Exceptions rethrown from SearchBarCodeES clear the box and
        /// are shown.
        /// </summary>
        private void txtBarCodeES_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key.Equals(Key.Return))
                {
                    SearchBarCodeES();
                }
            }
            catch (Exception ex)
            {
                txtBarCodeES.Text = "";
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Parses an ES scan the way SearchBarCode does, but checks it against the session instead
        /// of the order. A code is accepted when it matches the product and batch already scanned
        /// or, on an empty session, when its product exists in the branch catalog listSubProducts.
        /// The first accepted scan builds a new SubProduct from the catalog entry and names it in
        /// the ES labels.
        /// </summary>
        private void SearchBarCodeES()
        {
            string barCode = txtBarCodeES.Text.Trim();

            try
            {
                string prefixBarCode = Evvitro.PO.Backend.Context.PO_PrefixBarCode;
                short startPositionInternalCode = Evvitro.PO.Backend.Context.PO_StartPositionInternalCode;
                short lengthInternalCode = Evvitro.PO.Backend.Context.PO_LengthInternalCode;
                short startPositionBatch = Evvitro.PO.Backend.Context.PO_StartPositionBatch;
                short lengthBatch = Evvitro.PO.Backend.Context.PO_LengthBatch;
                short startPositionQtyInBarCode = Evvitro.PO.Backend.Context.PO_StartPositionQtyInBarCode;
                short lengthQtyInBarCode = Evvitro.PO.Backend.Context.PO_LengthQtyInBarCode;

                string internalCode = string.Empty;
                string batch = string.Empty;
                int qty = 1;

                int lengthWithoutIncludeQty = prefixBarCode.Length + lengthInternalCode + lengthBatch;
                int lengthWithIncludeQty = Evvitro.PO.Backend.Context.PO_IncludeQtyInBarCode ? lengthWithoutIncludeQty + lengthQtyInBarCode : lengthWithoutIncludeQty;

                SubProduct subProduct = null;

                //Búsqueda por código interno o código del producto
                if (!string.IsNullOrEmpty(prefixBarCode) && barCode.ToLower().StartsWith(prefixBarCode.ToLower()))
                {
                    if (barCode.Length == lengthWithoutIncludeQty || barCode.Length == lengthWithIncludeQty)
                    {
                        internalCode = barCode.Substring(startPositionInternalCode, lengthInternalCode);
                        batch = barCode.Substring(startPositionBatch, lengthBatch);

                        if (Evvitro.PO.Backend.Context.PO_IncludeQtyInBarCode && lengthQtyInBarCode > 0 && barCode.Length == startPositionQtyInBarCode + lengthQtyInBarCode)
                        {
                            string qtyStr = barCode.Substring(startPositionQtyInBarCode, lengthQtyInBarCode);
                            int.TryParse(qtyStr, out qty);
                        }
                        else
                        {
                            qty = 1;
                        }

                        // Within the session, a composite code must match both the internal code
                        // and a batch already held for it, with the batch compared ignoring case.
                        // Either miss leaves subProduct null.
                        subProduct = listSubProductsScanned.Where(c => internalCode.ToLower() == c.InternalCode.ToLower()).FirstOrDefault();
                        if (subProduct == null || subProduct.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault() == null)
                        {
                            subProduct = null;
                        }
                    }
                    else
                    {
                        // A prefixed code of another length is looked up whole. batch is still
                        // empty at this point, so the code matches only a product scanned with an
                        // empty batch.
                        subProduct = listSubProductsScanned.Where(c => barCode.ToLower() == c.InternalCode.ToLower()).FirstOrDefault();

                        if (subProduct != null && subProduct.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault() == null)
                        {
                            subProduct = null;
                        }

                        batch = "";
                    }
                }
                else
                {
                    // Unprefixed codes get the same whole-code lookup and the same empty-batch
                    // check.
                    subProduct = listSubProductsScanned.Where(c => barCode.ToLower() == c.InternalCode.ToLower()).FirstOrDefault();

                    if (subProduct != null && subProduct.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault() == null)
                    {
                        subProduct = null;
                    }

                    batch = "";
                }
                
                // Once the session holds a product, any scan that does not match it is rejected,
                // and the warning names the product and, if set, the batch from the ES labels. On
                // an empty session a null subProduct is expected and goes on to the catalog
                // checks.
                if (subProduct == null && listSubProductsScanned.Count > 0)
                {
                    UtilWindowUC.Alert("scannerIncorrecto");
                    // The middle placeholder adds " y lote <batch> " only when a batch was
                    // recorded, and otherwise a single space.
                    string message = string.Format("El Código de Barras {0} no corresponde al producto {1}{2}ya escaneado, favor de revisar.", txtBarCodeES.Text, lbProductNameScannedES.Content.ToString(), string.IsNullOrEmpty(lbBatchScannedES.Content.ToString()) ? " " : " y lote " + lbBatchScannedES.Content.ToString() + " ");
                    Util.ShowWarning(message, parent);
                    ResetBarCodeES();

                    return;
                }

                // A composite code must name a product that exists in the branch catalog loaded by
                // GetSubProducts. It does not have to be in this order.
                if (!string.IsNullOrEmpty(internalCode) && listSubProducts.Where(c => c.InternalCode.ToLower() == internalCode.ToLower()).FirstOrDefault() == null)
                {
                    UtilWindowUC.Alert("scannerIncorrecto");
                    Util.ShowWarning(string.Format("El producto con la clave {0} no existe en la sucursal, favor de revisar.", internalCode.ToLower()), parent);
                    ResetBarCodeES();

                    return;
                }

                // A whole-code scan is checked against the catalog in the same way, using the full
                // trimmed code.
                if (string.IsNullOrEmpty(internalCode) && listSubProducts.Where(c => c.InternalCode.ToLower() == barCode.ToLower()).FirstOrDefault() == null)
                {
                    UtilWindowUC.Alert("scannerIncorrecto");
                    Util.ShowWarning(string.Format("El producto con la clave {0} no existe en la sucursal, favor de revisar.", barCode.ToLower()), parent);
                    ResetBarCodeES();

                    return;
                }
                
                // Null here means the session was empty.
                if (subProduct == null)
                {
                    SubProduct subProductNew = null;
                    
                    if (!string.IsNullOrEmpty(internalCode))
                    {
                        subProductNew = listSubProducts.Where(c => c.InternalCode.ToLower() == internalCode.ToLower()).FirstOrDefault();
                    }
                    else
                    {
                        subProductNew = listSubProducts.Where(c => c.InternalCode.ToLower() == barCode.ToLower()).FirstOrDefault();
                    }

                    // Only the identity, name and unit are copied from the catalog entry, so the
                    // quantities and batches of the new object do not come from the catalog
                    // object.
                    subProduct = new SubProduct()
                    {
                        SubProductId = subProductNew.SubProductId,
                        InternalCode = subProductNew.InternalCode,
                        Name = subProductNew.Name,
                        UnitOfMeasureId = subProductNew.UnitOfMeasureId,
                        UnitOfMeasure = subProductNew.UnitOfMeasure
                    };

                    // These labels record what the session is scanning, and the mismatch warning
                    // above reads them back.
                    lbProductNameScannedES.Content = subProduct.Name;
                    lbBatchScannedES.Content = batch;
                }
                
                ProcessSubProductES(subProduct, batch, qty, txtBarCode);
            }
            catch (ArgumentOutOfRangeException)
            {
                UtilWindowUC.Alert("scannerIncorrecto");
                Util.ShowWarning(string.Format("El Código de Barras compuesto {0} es incorrecto, favor de revisar", barCode), parent);
                ResetBarCodeES();
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Adds an ES scan to both Quantity and QuantityProduced, raising quantities of 0 or less
        /// to 1. Example: a first scan of qty 5, batch "L1", sets both counters to 5, adds batch L1
        /// with 5 and appends the product to listSubProductsScanned. A second identical scan brings
        /// both counters and the batch to 10.
        /// </summary>
        private void ProcessSubProductES(SubProduct subProduct, string batch, int qty, TextBox controlBarCode)
        {
            try
            {
                if (qty <= 0)
                {
                    qty = 1;
                }

                subProduct.Quantity = subProduct.Quantity + qty;
                subProduct.QuantityProduced = subProduct.QuantityProduced + qty;

                // Batch names are compared exactly here, while SearchBarCodeES matched them
                // ignoring case.
                if (subProduct.Batches.Count == 0 || subProduct.Batches.Where(c => c.Batch == batch).FirstOrDefault() == null)
                {
                    subProduct.Batches.Add(new DetailBatch() { Batch = batch, QuantityProduced = qty });
                    // The product joins the session list when one of its batches is first seen.
                    listSubProductsScanned.Add(subProduct);
                }
                else
                {
                    // A known batch is located and its QuantityProduced increased by the scanned
                    // amount.
                    subProduct.Batches.Where(c => c.Batch == batch).FirstOrDefault().QuantityProduced = subProduct.Batches.Where(c => c.Batch == batch).FirstOrDefault().QuantityProduced + qty;
                }

                // The ES screen shows the running QuantityProduced of the session's product.
                lbQuantityScannedES.Content = subProduct.QuantityProduced.ToString();

                UtilWindowUC.Alert("scannerBeep");
                
                ResetBarCodeES();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void ResetBarCodeES()
        {
            txtBarCodeES.Text = "";
            txtBarCodeES.Focus();
        }

        /// <summary>
        /// Zero ends the session: the labels are cleared and the scanned list is replaced by an
        /// empty one. Any other value only updates the quantity label. Example: editing the
        /// quantity down to 0 through btnEditES_Click empties the session.
        /// </summary>
        private void ResetSubProductsScannedES(decimal quantityProduced)
        {
            if (quantityProduced == 0)
            {
                lbProductNameScannedES.Content = "";
                lbBatchScannedES.Content = "";
                listSubProductsScanned = new List<SubProduct>();
            }

            lbQuantityScannedES.Content = quantityProduced.ToString();
        }

        /// <summary>
        /// Edits the quantity of the session's first scanned product in an EditQuantity dialog.
        /// Nothing happens on an empty session.
        /// </summary>
        private void btnEditES_Click(object sender, RoutedEventArgs e)
        {
            if (listSubProductsScanned.Count == 0)
            {
                return;
            }
            
            SubProduct subProductSelected = listSubProductsScanned[0];

            EditQuantity formQuantity = new EditQuantity(listSubProductsScanned[0], RALVEVEL.Common.Windows.MessageType.Question, parent, UtilWindowUC.WindowId.SubProductInProcess);
            if ((bool)formQuantity.ShowDialog())
            {
                // After the dialog is accepted, QuantityProduced is taken as the new figure and
                // copied to Quantity, keeping the two counters equal.
                subProductSelected.Quantity = subProductSelected.QuantityProduced;

                if (subProductSelected.Batches.Count > 0)
                {
                    // Only the first batch is updated. On the ES screen, scans of a second batch
                    // are rejected while a product is in the session.
                    subProductSelected.Batches[0].QuantityProduced = subProductSelected.QuantityProduced;
                }

                // A result of 0 clears the whole session; any other value only refreshes the
                // label.
                ResetSubProductsScannedES(subProductSelected.QuantityProduced);
            }
        }

        /// <summary>
        /// Ingresa al inventario los subproductos escaneados con lote
        /// </summary>
        public async void EntryInventory()
        {
            try
            {
                // Sends the ES session to the inventory with the ES warehouses and deep-search
                // flag, as a JSON InfoSubProducts object.
                InfoSubProducts infoSubProducts = new InfoSubProducts();
                infoSubProducts.SubProducts = listSubProductsScanned;

                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                string result = await inventoryRepository.EntryInventory( Evvitro.PO.Backend.Context.Subsidiary.Id.ToString(),
                                                                             cbWarehouseES.SelectedValue.ToString(),
                                                                             cbWarehouseInputES.SelectedValue.ToString(),
                                                                             chkIsSearchDeepES.IsChecked.ToString(),
                                                                             JsonConvert.SerializeObject(infoSubProducts)
                                                                             );
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject jsonResult = JObject.Parse(result);

                // Reply codes follow CloseProductionOrder. "1" clears the session and the barcode
                // box, "3" only warns, and any other value shows the returned "Ingredients" list
                // in its own window.
                switch (jsonResult["MessageType"].ToString())
                {
                    case "1":
                        Util.ShowWarning(jsonResult["Message"].ToString(), parent);

                        ResetSubProductsScannedES(0);
                        ResetBarCodeES();

                        break;
                    case "3":
                        Util.ShowWarning(jsonResult["Message"].ToString(), parent);
                        break;
                    default:
                        List<Ingredient> ingredients = JsonConvert.DeserializeObject<List<Ingredient>>(jsonResult["Ingredients"].ToString());
                        Util.ShowWarning(jsonResult["Message"].ToString(), parent);

                        ProductionOrderIngredientsDetail formProductionOrderIngredientsDetail = new ProductionOrderIngredientsDetail();
                        formProductionOrderIngredientsDetail.Ingredients = ingredients;

                        formProductionOrderIngredientsDetail.Show();
                        break;
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Checks the ES inputs in order (warehouses, date, scans) and asks for confirmation before
        /// EntryInventory runs.
        /// </summary>
        private void btnAddToInventoryES_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the order screen, the value is compared as text against "0", the value given
            // to the "Sin Seleccionar" entry.
            if (cbWarehouseInputES.SelectedValue.ToString() == "0")
            {
                Util.ShowWarning("Debe seleccionar un almacén de entrada, favor de revisar.", parent);
                return;
            }

            if (cbWarehouseES.SelectedValue.ToString() == "0")
            {
                Util.ShowWarning("Debe seleccionar un almacén de salida, favor de revisar.", parent);
                return;
            }
            // A missing date becomes an empty string through Convert.ToString, which fails the
            // parse.
            if (DateTime.TryParse(Convert.ToString(dpRealDateES.SelectedDate), out DateTime result) == false)
            {
                Util.ShowWarning("Fecha incorrecta, favor de revisar.", parent);
                return;
            }
            // Solo se compara la fecha, sin la hora.
            if (Convert.ToDateTime(dpRealDateES.SelectedDate).Date > DateTime.Now.Date)
            {
                Util.ShowWarning("Debe seleccionar una fecha menor o igual al día actual, favor de revisar.", parent);
                return;
            }

            // An empty session, or a scanned product whose quantity was edited down to zero, blocks
            // the entry.
            if (!listSubProductsScanned.Any() || listSubProductsScanned.Where(c => c.QuantityProduced == 0).Count() > 0)
            {
                Util.ShowWarning("Debe escanear al menos un producto, favor de revisar.", parent);
                return;
            }

            Message_Window message = new Message_Window($"Estás seguro que deseas agregar el producto escaneado al Inventario del almacén {cbWarehouseInputES.Text} en la sucursal { Evvitro.PO.Backend.Context.Subsidiary.Name}", MessageType.Question, parent);
            {
                // The inner braces are a plain block that sets the dialog's size before it is
                // shown.
                message.Height = 350;
                message.Width = 600;
            }
            if ((bool)message.ShowDialog())
            {
                // EntryInventory is async void, so this handler returns before the server answers.
                EntryInventory();
            }
        }

        /// <summary>
        /// Asks before discarding a non-empty session; an empty session needs no action.
        /// </summary>
        private void btnResetES_Click(object sender, RoutedEventArgs e)
        {
            if (listSubProductsScanned.Count > 0)
            {
                Message_Window message = new Message_Window("Estás seguro que deseas eliminar lo que ha sido escaneado?", MessageType.Question, parent);
                {
                    message.Height = 350;
                    message.Width = 600;
                }
                if ((bool)message.ShowDialog())
                {
                    ResetSubProductsScannedES(0);
                    ResetBarCodeES();
                }
            }
        }
        #endregion

        #region Switch para el cambio del tercer proceso de la orden de producción
        /// <summary>
        /// Swaps the order screen for the ES screen by toggling the three panel pairs. Focus then
        /// moves to the ES barcode box so the next scan lands there.
        /// </summary>
        private void btnSwitchScreenProcessOP_Click(object sender, RoutedEventArgs e)
        {
            gridHeaderPO.Visibility = Visibility.Collapsed;
            gridContentPO.Visibility = Visibility.Collapsed;
            gridFooterPO.Visibility = Visibility.Collapsed;

            gridHeaderES.Visibility = Visibility.Visible;
            gridContentES.Visibility = Visibility.Visible;
            gridFooterES.Visibility = Visibility.Visible;

            txtBarCodeES.Focus();
        }

        /// <summary>
        /// The reverse swap returns focus to the order's barcode box.
        /// </summary>
        private void btnSwitchScreenProcessES_Click(object sender, RoutedEventArgs e)
        {
            gridHeaderPO.Visibility = Visibility.Visible;
            gridContentPO.Visibility = Visibility.Visible;
            gridFooterPO.Visibility = Visibility.Visible;

            gridHeaderES.Visibility = Visibility.Collapsed;
            gridContentES.Visibility = Visibility.Collapsed;
            gridFooterES.Visibility = Visibility.Collapsed;

            txtBarCode.Focus();
        }

        /// <summary>
        /// Choosing a warehouse or clicking the checkbox returns focus to the ES barcode box, so
        /// scanning can continue without a click.
        /// </summary>
        private void cbWarehouseInputES_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FocusBarCodeES();
        }

        private void cbWarehouseES_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FocusBarCodeES();
        }

        private void chkIsSearchDeepES_Click(object sender, RoutedEventArgs e)
        {
            FocusBarCodeES();
        }
        #endregion

        #region Metodos generales de Tercer proceso de la orden de producción
        /// <summary>
        /// The null check covers a call that arrives before the text box field is assigned, such as
        /// a SelectionChanged raised while the XAML is still loading.
        /// </summary>
        private void FocusBarCodeES()
        {
            if (txtBarCodeES != null)
            {
                txtBarCodeES.Focus();
            }
        }
        #endregion

        #region Exportar Reporte Partida de Producción / Partida de Producción Por Lotes
        /// <summary>
        /// Starts the batch detail report export. Its button is shown only in close mode with
        /// partial loads.
        /// </summary>
        private void btnExportOPDetail_Click(object sender, RoutedEventArgs e)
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
        /// Exporta el reporte de partida de producción
        /// </summary>
        public async void ExportReport()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                // Fetches the report for this order. The reply carries the file in "FileStream",
                // which Json.NET turns back into bytes from its base64 text.
                string result = await productionOrderRepository.ExportProductionOrderBatchDetailReport(Evvitro.PO.Backend.Context.Subsidiary.Id.ToString(), _ProductionOrder.Id.ToString());

                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject jsonResult = JObject.Parse(result);
                if (jsonResult["MessageType"].ToString() == "1")
                {
                    byte[] file = jsonResult["FileStream"].ToObject<byte[]>();

                    Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                    // The suggested name carries a yyyyMMddHHmmss timestamp, so repeated exports
                    // get different default names.
                    dialog.FileName = $"ReporteDetalleOrdenProduccionPorLote_{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                    dialog.DefaultExt = ".xls";

                    // Cancelling the save dialog discards the downloaded bytes.
                    if ((bool)dialog.ShowDialog())
                    {
                        RALVEVEL.Common.Util.ByteArrayToFile(dialog.FileName, file);
                    }
                }
                else
                {
                    Util.ShowWarning(jsonResult["Message"].ToString(), parent);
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
