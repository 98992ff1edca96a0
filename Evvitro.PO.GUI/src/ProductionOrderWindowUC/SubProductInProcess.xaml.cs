/*
 * Scans production sub-products into a one-product session and posts it as an inventory entry
 * between two chosen warehouses. On load the window fetches the subsidiary's warehouses into both
 * combo boxes and, only if that succeeds, the sub-product catalog. Each Enter in the barcode box
 * runs SearchBarCode, which checks the code against the session and the catalog and passes the
 * match to ProcessSubProduct to add quantity and batch. btnEdit_Click can overwrite the scanned
 * total. btnAddToInventory_Click validates warehouses, date and quantities before EntryInventory
 * sends the session as JSON. listSubProductsScanned is the state all these steps read and replace.
 */
using FontAwesome5;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RALVEVEL.Common;
using RALVEVEL.Common.ExceptionManagement;
using RALVEVEL.Common.Windows;
using Evvitro.PO.Backend;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.ProductionOrders;
using Evvitro.PO.Backend.Repositories;

namespace Evvitro.PO.GUI.ProductionOrderWindowUC
{
    /// <summary>
    /// Interaction logic for SubProductInProcess.xaml
    /// </summary>
    public partial class SubProductInProcess : Window
    {
        /// <summary>
        /// The current scan session. Window_Loaded creates it empty and ResetSubProductsScanned(0)
        /// replaces it with a new empty list. SearchBarCode, btnEdit_Click and EntryInventory all
        /// read it without a null check, so it must exist before the first scan or button click.
        /// </summary>
        public List<SubProduct> listSubProductsScanned { get; set; }
        /// <summary>
        /// Filled by GetWarehouses and bound to both combo boxes, each with an extra "Sin
        /// Seleccionar" entry.
        /// </summary>
        public List<Item> listWarehouses { get; set; }
        /// <summary>
        /// The subsidiary's sub-product catalog, used to validate scanned codes and to copy product
        /// data into new session entries. It stays null until GetSubProducts succeeds.
        /// </summary>
        public List<SubProduct> listSubProducts { get; set; }

        private ProductionOrderRepository _productionOrderRepository;
        /// <summary>
        /// Created on first read unless a repository was assigned earlier, so an instance can be
        /// supplied before the window loads.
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
            set
            {
                _productionOrderRepository = value;
            }
        }

        private Window _parent;
        /// <summary>
        /// Owner window for every warning and dialog in this class. It is resolved once through
        /// Window.GetWindow(this) and then cached.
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

        private InventoryRepository _inventoryRepository;
        /// <summary>
        /// Created lazily like productionOrderRepository. It serves both the warehouse lookup and
        /// the inventory entry.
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

        public SubProductInProcess()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the top bar with the current user and subsidiary, starts an empty session, then
        /// begins the load chain. GetWarehouses is async void, so it returns at its first await,
        /// and its own try/catch handles its later failures, not this one.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(TopBar, Context.User.Name, Context.Subsidiary.Name);

                listSubProductsScanned = new List<SubProduct>();

                GetWarehouses();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Loads the subsidiary's warehouses. The spinner is ended right after the await and again
        /// in the catch, so a failed request does not leave it running.
        /// </summary>
        public async void GetWarehouses()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                string responseJson = await inventoryRepository.GetWarehousesBySubsidiary(Context.Subsidiary.Id.ToString());

                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                Newtonsoft.Json.Linq.JObject jsonResult =
                        Newtonsoft.Json.Linq.JObject.Parse(responseJson);

                // "1" is treated as success. Any other value shows the server's Message and stops,
                // so the catalog is never requested and listSubProducts stays null.
                if (jsonResult["MessageType"].ToString() == "1")
                {
                    listWarehouses = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Item>>(jsonResult["warehouses"].ToString());
                    UtilWindowUC.FillComboBox(cbWarehouseInput, listWarehouses, true, "Sin Seleccionar");
                    UtilWindowUC.FillComboBox(cbWarehouse, listWarehouses, true, "Sin Seleccionar");

                    GetSubProducts();
                    return;
                }

                Util.ShowWarning(jsonResult["Message"].ToString(), parent);
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }


        /// <summary>
        /// Loads the subsidiary's sub-product catalog. It is called only after the warehouses
        /// loaded. On success, focus moves to the barcode box so scanning can start.
        /// </summary>
        public async void GetSubProducts()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                string responseJson = await productionOrderRepository.GetInfoSubProductsXMLBySubsidiaryId(Context.Subsidiary.Id.ToString());

                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                Newtonsoft.Json.Linq.JObject jsonResult =
                        Newtonsoft.Json.Linq.JObject.Parse(responseJson);

                if (jsonResult["MessageType"].ToString() == "1")
                {
                    listSubProducts = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SubProduct>>(jsonResult["subProducts"].ToString());
                    txtBarCode.Focus();
                    return;
                }

                Util.ShowWarning(jsonResult["Message"].ToString(), parent);
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Each navigation handler opens another window and closes this one. The scan session is
        /// dropped without being sent.
        /// </summary>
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

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            Login window = new Login();
            window.Show();

            Close();
        }

        /// <summary>
        /// Only the Enter key triggers a lookup. SearchBarCode handles malformed compound codes
        /// itself and rethrows every other exception. Those land here: the box is cleared and the
        /// published message is shown.
        /// </summary>
        private void txtBarCode_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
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
                txtBarCode.Text = "";
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Resolves the typed code to a sub-product and records one scan. A code counts as compound
        /// when it starts with the configured prefix, ignoring case, and its length equals one of
        /// the two expected lengths. Otherwise the whole code is taken as an internal code with an
        /// empty batch. Checks then run in order: mismatch with the session, then missing from the
        /// catalog. Only after both pass is a new session entry built.
        /// </summary>
        private void SearchBarCode()
        {
            string barCode = txtBarCode.Text.Trim();
            try
            {
                string prefijo = Context.PO_PrefixBarCode;
                short InternalCodeStartPosition = Context.PO_StartPositionInternalCode;
                short InternalCodeLength = Context.PO_LengthInternalCode;

                short BatchStartPosition = Context.PO_StartPositionBatch;
                short BatchLength = Context.PO_LengthBatch;

                short QtyStartPosition = Context.PO_StartPositionQtyInBarCode;
                short QtyLength = Context.PO_LengthQtyInBarCode;

                string internalCode = string.Empty;
                string batch = string.Empty;
                // The default quantity of one scan. It is overwritten only when the barcode
                // carries a parsable quantity field.
                int QtyInBarCode = 1;

                //Indica el tamaño mínimo que debe tener un código de barras compuesto
                int MinLengthForCompoundBarCode = prefijo.Length + InternalCodeLength + BatchLength;

                //Indica el tamaño del código de barras compuesto si la cantidad viene incluida
                int MinLengthWithQtyCompoundBarCode = Context.PO_IncludeQtyInBarCode
                    ? MinLengthForCompoundBarCode + QtyLength
                    : MinLengthForCompoundBarCode;

                // Worked example: a prefix of 2 characters, a code length of 5 and a batch length
                // of 4 give 11. A quantity length of 3 adds a second accepted length of 14. A
                // 12-character code with that prefix matches neither, so it falls to the plain
                // branch. When the quantity is not included, both lengths are 11.
                SubProduct subProduct = null;

                /* Verificar si el código de barras comienza con el prefijo
                 * configurado en variables de entorno
                 * y que el tamaño del código de barras sea igual a alguno de los tamaños indicados
                 * */
                if (!string.IsNullOrEmpty(prefijo) && barCode.ToLower().StartsWith(prefijo.ToLower())
                    && (barCode.Length == MinLengthForCompoundBarCode
                    || barCode.Length == MinLengthWithQtyCompoundBarCode))
                {
                    //Obtener información del código de barras
                    internalCode = barCode.Substring(InternalCodeStartPosition, InternalCodeLength);
                    // The start positions count from the start of the whole barcode, and nothing
                    // ties them to the prefix length. A position or length that runs past the end
                    // throws ArgumentOutOfRangeException. Its catch below reports that as a
                    // malformed compound barcode.
                    batch = barCode.Substring(BatchStartPosition, BatchLength);

                    /* Si se indicó que la cantidad viene incluida en el código de barras y
                     * la longitud en los parámetros para obtener la cantidad es mayor a cero
                     * llenar la cantidad
                     * */
                    if (Context.PO_IncludeQtyInBarCode && QtyLength > 0
                        && barCode.Length == QtyStartPosition + QtyLength)
                    {
                        // The quantity is read only when the code ends exactly where the quantity
                        // field ends, so in the example an 11-character code keeps a quantity of
                        // 1. A field that fails to parse sets QtyInBarCode to 0, and
                        // ProcessSubProduct raises that to 1.
                        int.TryParse(barCode
                                            .Substring(QtyStartPosition, QtyLength), out QtyInBarCode);
                    }

                    // Finds the product in the session by internal code, ignoring case. A hit is
                    // kept only if that exact batch, also compared ignoring case, was already
                    // scanned.
                    subProduct = listSubProductsScanned.Where(
                                                    c => internalCode.ToLower() == c.InternalCode.ToLower())
                                                        .FirstOrDefault();

                    //Si el producto ya se escaneó con un lote diferente, tratarlo como no escaneado
                    if (subProduct != null && subProduct.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault() == null)
                    {
                        subProduct = null;
                    }
                }
                else
                {
                    // A plain code is compared whole against the session's internal codes. A hit
                    // is kept only if the session holds a batch exactly equal to the empty string,
                    // which means the product was also first scanned as a plain code.
                    subProduct = listSubProductsScanned
                                        .Where(
                                            c => barCode.ToLower() == c.InternalCode.ToLower())
                                                .FirstOrDefault();
                    batch = "";

                    //Si el producto ya se escaneó con lote, tratarlo como no escaneado
                    if (subProduct != null && subProduct.Batches.Where(c => c.Batch == batch).FirstOrDefault() == null)
                    {
                        subProduct = null;
                    }
                }

                // A miss while the session is non-empty means another product or batch is being
                // scanned, so it is rejected. A new entry is therefore built only for an empty
                // session, and within this window the session holds one product with one batch.
                // Example: for product P1 with batch L7 the message reads "...al producto P1 y
                // lote L7 ya escaneado...". With an empty batch, the " y lote" part becomes a
                // single space.
                if (subProduct == null && listSubProductsScanned.Count > 0)
                {
                    UtilWindowUC.Alert("scannerIncorrecto");
                    Util.ShowWarning(string.Format("El Código de Barras {0} no corresponde al producto {1}{2}ya escaneado, favor de revisar."
                        , txtBarCode.Text
                        , lbProductNameScanned.Content.ToString()
                        , string.IsNullOrEmpty(lbBatchScanned.Content.ToString()) ? " " : " y lote " + lbBatchScanned.Content.ToString() + " "), parent);
                    ResetBarCode();
                    return;
                }

                // Both existence checks run before the catalog lookup below. That lookup
                // therefore never yields null when its fields are read. If listSubProducts
                // is still null because loading failed, this line throws, and txtBarCode_KeyDown
                // shows the error.
                if (!string.IsNullOrEmpty(internalCode) && listSubProducts.Where(c => c.InternalCode.ToLower() == internalCode.ToLower()).FirstOrDefault() == null)
                {
                    UtilWindowUC.Alert("scannerIncorrecto");
                    Util.ShowWarning(string.Format("El producto con la clave {0} no existe en la sucursal, favor de revisar.", internalCode.ToLower()), parent);
                    ResetBarCode();
                    return;
                }

                // After the plain branch internalCode is empty, so this check looks up the whole
                // trimmed code instead. Its condition is the negation of the check above, so at
                // most one of the two runs.
                if (string.IsNullOrEmpty(internalCode) && listSubProducts.Where(c => c.InternalCode.ToLower() == barCode.ToLower()).FirstOrDefault() == null)
                {
                    UtilWindowUC.Alert("scannerIncorrecto");
                    Util.ShowWarning(string.Format("El producto con la clave {0} no existe en la sucursal, favor de revisar.", barCode.ToLower()), parent);
                    ResetBarCode();
                    return;
                }


                // The catalog entry is copied into a fresh object rather than added itself.
                // Quantities then accumulate on the session entry, and the matching object in
                // listSubProducts is left unchanged.
                if (subProduct == null)
                {
                    SubProduct findSubProduct = null;

                    if (!string.IsNullOrEmpty(internalCode))
                    {
                        findSubProduct = listSubProducts.Where(c => c.InternalCode.ToLower() == internalCode.ToLower()).FirstOrDefault();
                    }
                    else
                    {
                        findSubProduct = listSubProducts.Where(c => c.InternalCode.ToLower() == barCode.ToLower()).FirstOrDefault();
                    }

                    // ProcessSubProduct reads Batches on this object immediately, so SubProduct
                    // must give a new instance a non-null Batches collection.
                    subProduct = new SubProduct
                    {
                        SubProductId = findSubProduct.SubProductId,
                        InternalCode = findSubProduct.InternalCode,
                        Name = findSubProduct.Name,
                        UnitOfMeasureId = findSubProduct.UnitOfMeasureId,
                        UnitOfMeasure = findSubProduct.UnitOfMeasure,
                    };
                    // The labels are only set when a new product starts a session. Later scans of
                    // the same product leave them as they are. The rejection message above reads
                    // them back.
                    lbProductNameScanned.Content = subProduct.Name;
                    lbBatchScanned.Content = batch;
                }

                ProcessSubProduct(subProduct, batch, QtyInBarCode, txtBarCode);
            }
            catch (ArgumentOutOfRangeException)
            {
                UtilWindowUC.Alert("scannerIncorrecto");
                Util.ShowWarning(string.Format("El Código de Barras compuesto {0} es incorrecto, favor de revisar", barCode), parent);
                ResetBarCode();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Adds qty to Quantity and QuantityProduced, then records it on the batch. The first scan
        /// of a session takes the first branch: it creates the batch entry and adds the product to
        /// the session. Each later accepted scan already has its batch and only raises that batch's
        /// count. Example: three scans of a plain code give Quantity 3, QuantityProduced 3, and one
        /// batch "" holding 3. A successful scan ends with a beep and an empty, focused barcode
        /// box.
        /// </summary>
        private void ProcessSubProduct(SubProduct subProduct, string batch, int qty, TextBox controlBarCode)
        {
            try
            {
                // A zero or negative quantity, including one whose barcode field failed to parse,
                // counts as one unit.
                if (qty <= 0)
                {
                    qty = 1;
                }

                subProduct.Quantity += qty;
                subProduct.QuantityProduced += qty;

                if (subProduct.Batches.Count == 0 || subProduct.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault() == null)
                {
                    subProduct.Batches.Add(new DetailBatch
                    {
                        Batch = batch,
                        QuantityProduced = qty
                    });

                    listSubProductsScanned.Add(subProduct);
                }
                else
                {
                    // Batches are matched here ignoring case, as the lookup of the scan does.
                    subProduct.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault().QuantityProduced += qty;
                }

                // The label shows the product's running total, not the amount of this scan.
                lbQuantityScanned.Content = subProduct.QuantityProduced.ToString();

                UtilWindowUC.Alert("scannerBeep");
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
        /// With zero, the session is discarded and the product and batch labels are cleared. Any
        /// other value only updates the quantity label and keeps the session. EntryInventory and
        /// btnReset_Click pass 0. btnEdit_Click passes the edited total, so editing it to 0 also
        /// empties the session.
        /// </summary>
        private void ResetSubProductsScanned(decimal quantityProduced)
        {
            if (quantityProduced == 0)
            {
                lbProductNameScanned.Content = "";
                lbBatchScanned.Content = "";
                listSubProductsScanned = new List<SubProduct>();
            }

            lbQuantityScanned.Content = quantityProduced.ToString();
        }

        /// <summary>
        /// Edits the quantity of the session's product at index 0. The dialog receives that same
        /// session object. When the dialog returns true, QuantityProduced as it then stands is
        /// copied into Quantity and the first batch, so all three totals agree before they are
        /// shown or sent.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (listSubProductsScanned.Count == 0)
            {
                return;
            }

            SubProduct subProduct = listSubProductsScanned[0];
            WindowUC.EditQuantity window = new WindowUC.EditQuantity(listSubProductsScanned[0], MessageType.confirmation, parent, UtilWindowUC.WindowId.SubProductInProcess);
                    
            var result = window.ShowDialog();

            if (result == true)
            {
                subProduct.Quantity = subProduct.QuantityProduced;
                if (subProduct.Batches.Count > 0)
                {
                    subProduct.Batches[0].QuantityProduced = subProduct.QuantityProduced;

                }
                ResetSubProductsScanned(subProduct.QuantityProduced);
            }
        }

        /// <summary>
        /// Sends the session along with the subsidiary, the output warehouse (cbWarehouse), the
        /// input warehouse (cbWarehouseInput) and the deep-search flag. "1" clears the session. "3"
        /// only shows the message and keeps the session. Any other value is read as a list of
        /// ingredients, which opens in a non-modal detail window after the message, and the session
        /// is kept.
        /// </summary>
        public async void EntryInventory()
        {
            try
            {
                InfoSubProducts infoSubProducts = new InfoSubProducts();
                infoSubProducts.SubProducts = listSubProductsScanned;

                Util.StartLoadingSpinner(gridMain, loadingSpinner);

                // IsChecked is a bool?, so its text is "True", "False", or empty when the check
                // box is indeterminate. The SelectedValue reads rely on btnAddToInventory_Click
                // having rejected null selections first.
                string responseJson = await inventoryRepository.EntryInventory(Context.Subsidiary.Id.ToString(), cbWarehouse.SelectedValue.ToString(), cbWarehouseInput.SelectedValue.ToString(), chkIsSearchDeep.IsChecked.ToString(), Newtonsoft.Json.JsonConvert.SerializeObject(infoSubProducts));

                Util.EndLoadingSpinner(gridMain, loadingSpinner);


                Newtonsoft.Json.Linq.JObject jsonResult =
                        Newtonsoft.Json.Linq.JObject.Parse(responseJson);

                string resultOperation = jsonResult["MessageType"].ToString();
                if (resultOperation == "1")
                {
                    Util.ShowWarning(jsonResult["Message"].ToString(), parent);
                    ResetSubProductsScanned(0);
                    ResetBarCode();
                    return;
                }
                else if (resultOperation == "3")
                {
                    Util.ShowWarning(jsonResult["Message"].ToString(), parent);
                    return;
                }

                List<Evvitro.PO.Backend.Entities.ProductionOrders.Ingredient> lstIngredients =
                    Newtonsoft.Json.JsonConvert.DeserializeObject<List<Evvitro.PO.Backend.Entities.ProductionOrders.Ingredient>>(jsonResult["Ingredients"].ToString());

                Util.ShowWarning(jsonResult["Message"].ToString(), parent);
                
                ProductionOrderIngredientsDetail window = new ProductionOrderIngredientsDetail
                {
                    Ingredients = lstIngredients
                };

                window.Show();
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Validates in this order: input warehouse, output warehouse, a parsable date, a date not
        /// after today, and a non-empty session with no zero total. Each failure shows its own
        /// warning and stops. EntryInventory runs only when the confirmation dialog returns true.
        /// </summary>
        private void btnAddToInventory_Click(object sender, RoutedEventArgs e)
        {
            // A SelectedValue of "0", or none when the warehouses did not load, is treated as no
            // warehouse chosen.
            if (cbWarehouseInput.SelectedValue == null || cbWarehouseInput.SelectedValue.ToString() == "0")
            {
                Util.ShowWarning("Debe seleccionar un almacén de entrada, favor de revisar.", parent);
                return;
            }

            if (cbWarehouse.SelectedValue == null || cbWarehouse.SelectedValue.ToString() == "0")
            {
                Util.ShowWarning("Debe seleccionar un almacén de salida, favor de revisar.", parent);
                return;
            }

            DateTime realDate;
            // An unselected date converts to an empty string. That fails to parse and is reported
            // as an incorrect date.
            if (!DateTime.TryParse(Convert.ToString(dpRealDate.SelectedDate), out realDate))
            {
                Util.ShowWarning("Fecha incorrecta, favor de revisar.", parent);
                return;
            }

            DateTime convertedDate = Convert.ToDateTime(dpRealDate.SelectedDate);
            var eventDate = convertedDate.Date;
            // Only the date parts are compared, so any time today passes and tomorrow is rejected.
            var currentDate = DateTime.Now.Date;
            if (eventDate > currentDate)
            {
                Util.ShowWarning("Debe seleccionar una fecha menor o igual al día actual, favor de revisar.", parent);
                return;
            }

            if (!listSubProductsScanned.Any() || listSubProductsScanned.Where(c => c.QuantityProduced == 0).Count() > 0)
            {
                Util.ShowWarning("Debe escanear al menos un producto, favor de revisar.", parent);
                return;
            }

            // The confirmation names the input warehouse's displayed text and the subsidiary. The
            // result is a bool?, so closing the dialog without confirming skips the entry.
            var result = new RALVEVEL.Common.Windows.Message_Window(
                string.Format("Estás seguro que deseas agregar el producto escaneado al Inventario del almacén {0} en la sucursal {1}", cbWarehouseInput.Text, Context.Subsidiary.Name), MessageType.confirmation, parent
            )
            { Height = 350, Width = 600 }.ShowDialog();

            if (result == true)
            {
                EntryInventory();
            }

        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Menu window = new Menu ();
            window.Show();

            Close();
        }

        /// <summary>
        /// Asks for confirmation before clearing, and does nothing when the session is already
        /// empty.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            if (listSubProductsScanned.Count > 0)
            {
                var result = new RALVEVEL.Common.Windows.Message_Window(
                    string.Format("Estás seguro que deseas eliminar lo que ha sido escaneado?"), MessageType.confirmation, parent
                )
                { Height = 350, Width = 600 }.ShowDialog();

                if (result == true)
                {
                    ResetSubProductsScanned(0);
                    ResetBarCode();
                }
            }
        }

        private void cbWarehouseInput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Cambio de foco al código de barras
            FocusBarCode();
        }

        private void cbWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Cambio de foco al código de barras
            FocusBarCode();
        }

        private void chkIsSearchDeep_Click(object sender, RoutedEventArgs e)
        {
            //Cambio de foco al código de barras
            FocusBarCode();
        }

        /// <summary>
        /// The selection and check box handlers return focus here so scanning continues in the
        /// barcode box. The null check covers a call made before the txtBarCode field is assigned.
        /// </summary>
        private void FocusBarCode()
        {
            if (txtBarCode != null)
            {
                txtBarCode.Focus();
            }
        }
    }
}
