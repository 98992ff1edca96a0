/*
 * Records a manual inventory adjustment for the current subsidiary in a WPF window. On load it
 * chains asynchronous calls that fetch products, then warehouses, then adjustment types, then the
 * reasons for the first type, and each step starts only when the previous response has MessageType
 * "1". Choosing a product or warehouse fetches current stock and unit of measure, and a product
 * change also loads that product's presentations, whose Content factor turns the typed quantity
 * into product units. Saving validates the form and asks for confirmation; for type 1 the server
 * first compares the unit cost with the last and ideal costs, and then MakeAdjustment posts the
 * data. Every server call shows the spinner over gridMain while it waits and reports failures
 * through Util.ShowWarning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static Evvitro.PO.Backend.Context;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.Inventory;
using Evvitro.PO.Backend.Repositories;
using RALVEVEL.Common;
using RALVEVEL.Common.ExceptionManagement;
using RALVEVEL.Common.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evvitro.PO.GUI.AuditWindowUC
{
    /// <summary>
    /// Lógica de interacción para Adjustment.xaml
    /// </summary>
    public partial class Adjustment : Window
    {
        #region Properties

        /// <summary>
        /// Warehouses from GetWarehouseSource; nothing shows them until GetAdjustmentType fills
        /// cbWarehouse from this list.
        /// </summary>
        public List<Item> listWarehouseSource { get; set; }
        public List<Item> listAdjustmentType { get; set; }
        public List<Item> listReasonByAdjustmentType { get; set; }
        /// <summary>
        /// Presentations of the selected product, with the Content factor that ReCalculateQuantity
        /// multiplies by; that method searches this list, so it must not be null once the
        /// presentation combo can raise events.
        /// </summary>
        public List<PresentationProduct> listPresentationByProductId { get; set; }
        /// <summary>
        /// The same presentations shaped as combo items; InitPresentations resets it to an empty
        /// list.
        /// </summary>
        public List<Item> listPresentations { get; set; }
        /// <summary>
        /// Full product catalog for the subsidiary; the product combo's filter handlers rebuild
        /// their items from it on every keystroke or paste.
        /// </summary>
        public List<Product> listAllProducts { get; set; }
        /// <summary>
        /// Assigned the same list instance as listAllProducts, not a copy.
        /// </summary>
        public List<Product> listGridProducts { get; set; }

        InventoryRepository _inventoryRepository;
        /// <summary>
        /// Each of the three repository properties creates its instance on first read and then
        /// keeps it; assigning one before that first read replaces the default.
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

        ProductRepository _productRepository;
        public ProductRepository productRepository
        {
            get
            {
                if (_productRepository == null)
                {
                    _productRepository = new ProductRepository();
                }
                return _productRepository;
            }
            set { _productRepository = value; }
        }

        PresentationRepository _presentationRepository;
        public PresentationRepository presentationRepository
        {
            get
            {
                if (_presentationRepository == null)
                {
                    _presentationRepository = new PresentationRepository();
                }
                return _presentationRepository;
            }
            set { _presentationRepository = value; }
        }

        private Window _parent;
        /// <summary>
        /// Owner window passed to every warning and dialog; Window.GetWindow resolves it on first
        /// use and the result is cached.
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
        /// Unit of measure returned by the last stock lookup; IsMoreHigherCost sends it with the
        /// cost, and choosing the placeholder product sets it back to 0.
        /// </summary>
        public long UnitOfMeasureId { get; set; }

        #endregion

        public Product ProductSelected { get; set; }

        /// <summary>
        /// Each flag starts false on load and makes its combo's SelectionChanged handler swallow
        /// the first event, setting the flag instead of acting on it.
        /// </summary>
        public bool IsWarehouseSelected { get; set; }
        public bool IsProductSelected { get; set; }
        public bool IsAdjustmentType { get; set; }


        #region Constructor

        public Adjustment()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this window's own public properties.
            this.DataContext = this;
        }

        #endregion

        #region Form Functions

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Util.SetInformationTopBar(TopBar, Backend.Context.User.Name, Backend.Context.Subsidiary.Name);
            // Reset before any combo is filled, so each combo's first selection change is consumed
            // by its handler.
            IsWarehouseSelected = false;
            IsProductSelected = false;
            IsAdjustmentType = false;
            // Created empty before InitPresentations fills cbPresentation, so ReCalculateQuantity
            // searches an empty list and finds no match rather than failing on null.
            listPresentationByProductId = new List<PresentationProduct>();
            InitPresentations();
            // Starts the load chain of products, warehouses, adjustment types and reasons; the
            // method is async void, so Window_Loaded returns before any response arrives.
            GetProductsBySubsidiary();
        }

        private void InitPresentations()
        {
            listPresentations = new List<Item>();
            // The placeholder gets the value -1, which btnSave_Click treats as "no presentation
            // chosen".
            UtilWindowUC.FillComboBox(cbPresentation, listPresentations, true, "Sin Seleccionar", -1);
        }

        /// <summary>
        /// Checks the inputs in a fixed order and stops with a warning at the first failure; only
        /// when every check passes does it ask for confirmation and branch on the adjustment type.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            #region Inputs validation

            // Convert.ToByte of a null SelectedValue yields 0, so an empty combo is caught here
            // just like an item whose value is 0.
            if (Convert.ToByte(cbAdjustmentType.SelectedValue) == 0)
            {
                Util.ShowWarning("Debe seleccionar el tipo de ajuste, favor de revisar.", parent);
                return;
            }

            // Reasons also use 0 as "no selection"; cbReason only holds the reasons of the type
            // currently selected.
            if (Convert.ToInt64(cbReason.SelectedValue) == 0)
            {
                Util.ShowWarning("Debe seleccionar un motivo, favor de revisar.", parent);
                return;
            }

            // A null SelectedDate converts to an empty string, which TryParse rejects, so a blank
            // date picker stops the save here.
            DateTime dateTest;
            string validationDate = Convert.ToString(dpRealDate.SelectedDate);
            if (!DateTime.TryParse(validationDate, out dateTest))
            {
                Util.ShowWarning("Fecha entrada incorrecta, favor de revisar.", parent);
                return;
            }

            // Only the date parts are compared, so today passes and tomorrow is rejected.
            var inputDate = Convert.ToDateTime(dpRealDate.SelectedDate).Date;
            var currentDate = DateTime.Now.Date;
            if (inputDate > currentDate.Date)
            {
                Util.ShowWarning("Debe seleccionar una fecha menor o igual a la de hoy, favor de revisar.", parent);
                return;
            }


            // Warehouse and product use 0 as "no selection"; the product filter handlers add their
            // placeholder with key 0.
            if (Convert.ToInt64(cbWarehouse.SelectedValue) == 0)
            {
                Util.ShowWarning("Debe seleccionar un almacén, favor de revisar.", parent);
                return;
            }

            if (Convert.ToInt64(cbProduct.SelectedValue) == 0)
            {
                Util.ShowWarning("Debe seleccionar un producto, favor de revisar.", parent);
                return;
            }

            // Text made only of spaces counts as empty because it is trimmed first.
            if (string.IsNullOrEmpty(txtQuantity.Text.Trim()))
            {
                Util.ShowWarning("Debe capturar la cantidad, favor de revisar.", parent);
                return;
            }

            // Example: "abc" fails to parse here, while "0" or "-2" parse but fail the next check,
            // and "2.5" passes both.
            decimal quantity;
            if (!decimal.TryParse(txtQuantity.Text.Trim(), out quantity))
            {
                Util.ShowWarning("Debe indicar un valor numérico para la cantidad, favor de revisar.", parent);
                return;
            }

            if (quantity <= 0)
            {
                Util.ShowWarning("Debe indicar un valor mayor a 0 para la cantidad, favor de revisar.", parent);
                return;
            }

            // Presentation uses -1 as "no selection", the same value that InitPresentations and
            // GetPresentationProducts pass for the placeholder.
            if (Convert.ToInt64(cbPresentation.SelectedValue) == -1)
            {
                Util.ShowWarning("Debe seleccionar la presentación, favor de revisar.", parent);
                return;
            }

            decimal unitCost;
            // Type 1 is the inventory entry flow, going by its confirmation text. It needs a
            // numeric unit cost and a server-side cost check before saving. The parsed unitCost
            // serves only as validation, because MakeAdjustment sends the trimmed text.
            if (Convert.ToByte(cbAdjustmentType.SelectedValue) == 1)
            {
                if (string.IsNullOrEmpty(txtUnitCost.Text.Trim()))
                {
                    Util.ShowWarning("Debe capturar el costo unitario, favor de revisar.", parent);
                    return;
                }

                if (!decimal.TryParse(txtUnitCost.Text.Trim(), out unitCost))
                {
                    Util.ShowWarning("Debe indicar un valor numérico para costo unitario, favor de revisar.", parent);
                    return;
                }

                Message_Window message = new Message_Window("Estás seguro que deseas continuar con la entrada de inventario?", MessageType.Question, parent);
                var dialogResult = message.ShowDialog();
                if (dialogResult == true)
                {
                    // IsMoreHigherCost decides whether a second confirmation is needed and calls
                    // MakeAdjustment itself.
                    IsMoreHigherCost();
                }
                return;
            }
            else
            {
                // Every type other than 1 takes this exit path, which has a single confirmation
                // and no cost check.
                Message_Window message = new Message_Window("Estás seguro que deseas continuar con la salida de inventario?", MessageType.Question, parent);
                var dialogResult = message.ShowDialog();
                if (dialogResult == true)
                {
                    // The unit cost box is hidden for these types; setting "0" makes the request
                    // carry a numeric cost instead of the cleared text.
                    txtUnitCost.Text = "0";
                    MakeAdjustment();
                }
                return;
            }

            #endregion
        }

        #endregion

        #region Buttons Menu Events

        /// <summary>
        /// Each navigation button opens its target window and then closes this one.
        /// </summary>
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            Menu menu = new Menu();
            menu.Show();
            Close();
        }

        private void btnMenuSubsidiary_CustomClick(object sender, RoutedEventArgs e)
        {
            SubsidiaryMenu subsidiaryMenu = new SubsidiaryMenu();
            subsidiaryMenu.Show();
            Close();
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            Login login = new Login();
            login.Show();
            Close();
        }

        #endregion

        /// <summary>
        /// First link of the load chain. The spinner ends right after the await, before parsing,
        /// and again in the catch, so a parse error still clears it. If MessageType is not "1", the
        /// server's Message is shown and the chain stops, which leaves every combo unfilled.
        /// </summary>
        public async void GetProductsBySubsidiary()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string jsonContent = await productRepository.GetProductsBySubsidiary(Backend.Context.Subsidiary.Id.ToString());

                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var jObject = JObject.Parse(jsonContent);

                if (jObject["MessageType"].ToString() == "1")
                {
                    listAllProducts = JsonConvert.DeserializeObject<List<Product>>(jObject["products"].ToString());
                    listGridProducts = listAllProducts;

                    // Warehouses are requested only after the products arrive, because
                    // GetAdjustmentType needs both lists to fill the combos.
                    GetWarehouseSource();
                }
                else
                {
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Second link: stores the warehouses without showing them and hands over to
        /// GetAdjustmentType.
        /// </summary>
        public async void GetWarehouseSource()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string jsonContent = await inventoryRepository.GetWarehousesBySubsidiary(Backend.Context.Subsidiary.Id.ToString());

                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var jObject = JObject.Parse(jsonContent);

                if (jObject["MessageType"].ToString() == "1")
                {
                    listWarehouseSource = JsonConvert.DeserializeObject<List<Item>>(jObject["warehouses"].ToString());
                    GetAdjustmentType();
                }
                else
                {
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public string UnitCost { get; set; }

        /// <summary>
        /// Third link: fills the type, warehouse and product combos together, so all three appear
        /// at once and only after all three requests succeeded.
        /// </summary>
        public async void GetAdjustmentType()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string jsonContent = await inventoryRepository.GetAdjustmentType();

                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var jObject = JObject.Parse(jsonContent);

                if (jObject["MessageType"].ToString() == "1")
                {
                    listAdjustmentType = JsonConvert.DeserializeObject<List<Item>>(jObject["adjustmentTypes"].ToString());
                    UtilWindowUC.FillComboBox(cbAdjustmentType, listAdjustmentType);
                    UtilWindowUC.FillComboBox(cbWarehouse, listWarehouseSource);
                    UtilWindowUC.FillComboBox(cbProduct, listAllProducts, true, "Sin Seleccionar");

                    // Must run after cbAdjustmentType is filled, because it reads that combo's
                    // SelectedValue.
                    ShowHideUnitCost();

                    // Reasons for the first type are loaded here directly, while the type combo's
                    // handler ignores its first selection change because of IsAdjustmentType.
                    if (listAdjustmentType.Count > 0)
                    {
                        GetReasonsByAdjustmentTypeId(listAdjustmentType[0].Id.ToString());
                    }
                }
                else
                {
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Shows the unit cost label, symbol and box only when the type value is "1"; Hidden keeps
        /// their layout space. The box is cleared on every call, so switching the type discards any
        /// cost already typed.
        /// </summary>
        private void ShowHideUnitCost()
        {
            txtUnitCost.Text = "";
            lbUnitCost.Visibility = cbAdjustmentType.SelectedValue.ToString() == "1" ? Visibility.Visible : Visibility.Hidden;
            lbUnitCostSymbol.Visibility = cbAdjustmentType.SelectedValue.ToString() == "1" ? Visibility.Visible : Visibility.Hidden;
            txtUnitCost.Visibility = cbAdjustmentType.SelectedValue.ToString() == "1" ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Replaces cbReason's items with the reasons of the given type; it runs on load and on
        /// each type change after the first.
        /// </summary>
        public async void GetReasonsByAdjustmentTypeId(string adjustmentTypeId)
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string jsonContent = await inventoryRepository.GetReasonsByAdjustmentTypeId(adjustmentTypeId);

                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var jObject = JObject.Parse(jsonContent);

                if (jObject["MessageType"].ToString() == "1")
                {
                    listReasonByAdjustmentType = JsonConvert.DeserializeObject<List<Item>>(jObject["reasons"].ToString());
                    UtilWindowUC.FillComboBox(cbReason, listReasonByAdjustmentType);
                }
                else
                {
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Queries stock for the product, the warehouse and the trimmed batch text, then shows
        /// stock and unit of measure. Only the product handler passes isGetPresentations as true;
        /// warehouse changes and refresh pass false because presentations depend only on the
        /// product.
        /// </summary>
        public async void GetCurrentInventoryByProductAndWarehouse(string productId, string warehouseId, bool isGetPresentations = true)
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string jsonContent = await inventoryRepository.GetCurrentInventoryByProductAndWarehouse(productId, warehouseId, txtBatch.Text.Trim());

                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var jObject = JObject.Parse(jsonContent);

                if (jObject["MessageType"].ToString() == "1")
                {
                    lbCurrentStock.Content = jObject["Stock"].ToString();
                    // Kept for IsMoreHigherCost, which sends it along with the unit cost.
                    UnitOfMeasureId = Convert.ToInt64(jObject["UnitOfMeasureId"].ToString());
                    lbUnitOfMeasure.Content = jObject["UnitOfMeasureName"].ToString();

                    if (isGetPresentations)
                    {
                        // Presentations are requested only after a successful stock lookup; if the
                        // lookup fails, cbPresentation keeps whatever it held before.
                        GetPresentationProducts(productId);
                    }
                }
                else
                {
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Deserializes the same presentations array twice: as PresentationProduct to keep the
        /// Content factor for ReCalculateQuantity, and as Item to fill cbPresentation with the -1
        /// placeholder.
        /// </summary>
        public async void GetPresentationProducts(string productId)
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string jsonContent = await presentationRepository.GetPresentationsByProduct(productId);

                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var jObject = JObject.Parse(jsonContent);

                if (jObject["MessageType"].ToString() == "1")
                {
                    listPresentationByProductId = JsonConvert.DeserializeObject<List<PresentationProduct>>(jObject["presentations"].ToString());
                    listPresentations = JsonConvert.DeserializeObject<List<Item>>(jObject["presentations"].ToString());
                    UtilWindowUC.FillComboBox(cbPresentation, listPresentations, true, "Sin Seleccionar", -1);
                }
                else
                {
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }


        /// <summary>
        /// Both a presentation change and each key release in the quantity box recompute the
        /// quantity in product units.
        /// </summary>
        private void cbPresentation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReCalculateQuantity();
        }

        private void txtQuantity_KeyUp(object sender, KeyEventArgs e)
        {
            ReCalculateQuantity();
        }

        /// <summary>
        /// Finds the selected presentation by Id; with the -1 placeholder or no match, nothing
        /// changes. An empty quantity is first set to "1". Id 0 counts as factor 1; any other
        /// presentation multiplies by Content, so 3 of a presentation with Content 12 shows 36 in
        /// lbQuantityOfProduct.
        /// </summary>
        private void ReCalculateQuantity()
        {
            var presentationProduct = listPresentationByProductId.Where(c => c.Id == Convert.ToInt64(cbPresentation.SelectedValue)).FirstOrDefault();
            if (presentationProduct != null)
            {
                txtQuantity.Text = string.IsNullOrEmpty(txtQuantity.Text.Trim()) ? "1" : txtQuantity.Text;
                lbQuantityOfProduct.Content = (Convert.ToDecimal(txtQuantity.Text) * (presentationProduct.Id == 0 ? 1 : presentationProduct.Content)).ToString();
            }
        }

        /// <summary>
        /// Posts the adjustment with values read straight from the controls, sending the date as
        /// yyyy-MM-dd and the batch text untrimmed. btnSave_Click calls it for non-entry types, and
        /// IsMoreHigherCost calls it for entries.
        /// </summary>
        public async void MakeAdjustment()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string jsonContent = await inventoryRepository.MakeAdjustment(
                                                                                            Backend.Context.Subsidiary.Id.ToString(),
                                                                                            txtComment.Text.Trim(),
                                                                                            cbAdjustmentType.SelectedValue.ToString(),
                                                                                            cbProduct.SelectedValue.ToString(),
                                                                                            cbPresentation.SelectedValue.ToString(),
                                                                                            cbWarehouse.SelectedValue.ToString(),
                                                                                            cbReason.SelectedValue.ToString(),
                                                                                            txtQuantity.Text.Trim(),
                                                                                            txtUnitCost.Text.Trim(),
                                                                                            Convert.ToDateTime(dpRealDate.SelectedDate).ToString("yyyy-MM-dd"),
                                                                                            txtBatch.Text
                                                                                              );

                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var jObject = JObject.Parse(jsonContent);

                // Controls are reset only on success, but the server's Message is shown in both
                // cases.
                if (jObject["MessageType"].ToString() == "1")
                {
                    ResetControls();
                }

                Util.ShowWarning(jObject["Message"].ToString(), parent);
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }


        /// <summary>
        /// Asks the server whether the entry's unit cost is acceptable against the product's last
        /// and ideal costs for this warehouse and unit of measure. A Result of "1" saves at once;
        /// any other result builds a question from the two flags and saves only if the user
        /// confirms.
        /// </summary>
        public async void IsMoreHigherCost()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string jsonContent = await inventoryRepository.IsMoreHigherCost(
                                                                                            Backend.Context.Subsidiary.Id.ToString(),
                                                                                            cbProduct.SelectedValue.ToString(),
                                                                                            UnitOfMeasureId.ToString(),
                                                                                            cbWarehouse.SelectedValue.ToString(),
                                                                                            txtUnitCost.Text.Trim()                                                                                            
                                                                                              );

                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var jObject = JObject.Parse(jsonContent);

                if (jObject["MessageType"].ToString() == "1")
                {
                    if (jObject["Result"].ToString() == "1")
                    {
                        MakeAdjustment();
                    }
                    else
                    {
                        // Going by the message texts, a flag of 1 means below the stated
                        // percentage of that cost, 2 means above it, and 0 leaves that cost out of
                        // the message. For example, IsMinUnitCost "1" with IsMinIdealCost "0"
                        // mentions only LastCostPercentageValue and LastCost.
                        string message = string.Empty;
                        if (jObject["IsMinUnitCost"].ToString() == "1" && jObject["IsMinIdealCost"].ToString() == "0")
                        {
                            message = string.Format("¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es menor al {1}% del último costo del producto: ${2}?", txtUnitCost.Text,
                                          jObject["LastCostPercentageValue"].ToString(), jObject["LastCost"].ToString());
                        }
                        else if (jObject["IsMinUnitCost"].ToString() == "1" && jObject["IsMinIdealCost"].ToString() == "1")
                        {
                            message = string.Format("¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es menor al {1}% del último costo del producto: ${2} y es menor al {3}% del costo ideal del producto: ${4}?",
                                            txtUnitCost.Text,
                                            jObject["LastCostPercentageValue"].ToString(), jObject["LastCost"].ToString(), jObject["IdealCostPercentageValue"].ToString(), jObject["IdealCost"].ToString());
                        }
                        else if (jObject["IsMinUnitCost"].ToString() == "2" && jObject["IsMinIdealCost"].ToString() == "0")
                        {
                            message = string.Format("¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es mayor al {1}% del último costo del producto: ${2}?", txtUnitCost.Text,
                                          jObject["LastCostPercentageValue"].ToString(), jObject["LastCost"].ToString());
                        }
                        else if (jObject["IsMinUnitCost"].ToString() == "1" && jObject["IsMinIdealCost"].ToString() == "2")
                        {
                            message = string.Format("¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es menor al {1}% del último costo del producto: ${2} y es mayor al {3}% del costo ideal del producto: ${4}?",
                                            txtUnitCost.Text,
                                            jObject["LastCostPercentageValue"].ToString(), jObject["LastCost"].ToString(), jObject["IdealCostPercentageValue"].ToString(), jObject["IdealCost"].ToString());
                        }
                        else if (jObject["IsMinUnitCost"].ToString() == "0" && jObject["IsMinIdealCost"].ToString() == "1")
                        {
                            message = string.Format("¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es menor al {1}% del costo ideal del producto: ${2}?",
                                            txtUnitCost.Text,
                                            jObject["IdealCostPercentageValue"].ToString(), jObject["IdealCost"].ToString());
                        }
                        else if (jObject["IsMinUnitCost"].ToString() == "0" && jObject["IsMinIdealCost"].ToString() == "2")
                        {
                            message = string.Format("¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es mayor al {1}% del costo ideal del producto: ${2}?",
                                            txtUnitCost.Text,
                                            jObject["IdealCostPercentageValue"].ToString(), jObject["IdealCost"].ToString());
                        }
                        else if (jObject["IsMinUnitCost"].ToString() == "2" && jObject["IsMinIdealCost"].ToString() == "1")
                        {
                            message = string.Format("¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es mayor al {1}% del último costo del producto: ${2} y es menor al {3}% del costo ideal del producto: ${4}?",
                                            txtUnitCost.Text,
                                            jObject["LastCostPercentageValue"].ToString(), jObject["LastCost"].ToString(), jObject["IdealCostPercentageValue"].ToString(), jObject["IdealCost"].ToString());
                        }
                        else
                        {
                            // Reached for "2" and "2" and for any pair not matched above, such as
                            // "0" and "0"; this text always names both costs as exceeded.
                            message = string.Format("¿Estás seguro que deseas ingresar el costo unitario de ${0}, porque es mayor al {1}% del último costo del producto: ${2} y es mayor al {3}% del costo ideal del producto: ${4}?",
                                            txtUnitCost.Text,
                                            jObject["LastCostPercentageValue"].ToString(), jObject["LastCost"].ToString(), jObject["IdealCostPercentageValue"].ToString(), jObject["IdealCost"].ToString());
                        }

                        Message_Window message_Window = new Message_Window(message, MessageType.Question, parent);
                        var result = message_Window.ShowDialog();
                        if (result == true)
                        {
                            MakeAdjustment();
                        }
                        return;
                    }
                }
                else
                {
                    // When MessageType is not "1", nothing is saved and the server's Message is
                    // shown.
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }


        /// <summary>
        /// Clears comment, batch and unit cost and refills the product combo from the full list;
        /// type, reason, warehouse, date, quantity and presentation keep their values.
        /// </summary>
        private void ResetControls()
        {
            try
            {
                txtComment.Text = "";
                UtilWindowUC.FillComboBox(cbProduct, listAllProducts, true, "Sin Seleccionar");
                txtBatch.Text = "";
                txtUnitCost.Text = "";
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void cbAdjustmentType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The first change is skipped; each later change toggles the unit cost controls
                // and reloads reasons for the new type.
                if(IsAdjustmentType == false) { IsAdjustmentType = true; return; }
                ShowHideUnitCost();
                GetReasonsByAdjustmentTypeId(cbAdjustmentType.SelectedValue.ToString());
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void cbWarehouse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // With the placeholder product (0) there is nothing to look up; otherwise stock is
                // reloaded for the new warehouse without touching presentations.
                if(IsWarehouseSelected == false) { IsWarehouseSelected = true; return; }
                if (cbProduct.SelectedValue.ToString() == "0")
                {
                    return;
                }
                GetCurrentInventoryByProductAndWarehouse(cbProduct.SelectedValue.ToString(), cbWarehouse.SelectedValue.ToString(), false);
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void cbProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (IsProductSelected == false) { IsProductSelected = true; return; }
                // A null selection returns before ToString is called on it.
                if (cbProduct.SelectedValue == null) { return; }

                // Choosing the placeholder clears stock, unit of measure and presentations and
                // sets quantity to "1"; a real product loads stock and then its presentations.
                if (cbProduct.SelectedValue.ToString() == "0")
                {
                    txtQuantity.Text = "1";
                    lbCurrentStock.Content = "";
                    UnitOfMeasureId = 0;
                    lbUnitOfMeasure.Content = "";
                    InitPresentations();
                    return;
                }
                GetCurrentInventoryByProductAndWarehouse(cbProduct.SelectedValue.ToString(), cbWarehouse.SelectedValue.ToString());
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Blocks a typed character unless it parses as a decimal on its own, and allows a dot only
        /// if the current text followed by the dot parses. Example: "12" then "." gives "12." and
        /// is allowed, while "1.5" then "." gives "1.5." and is blocked. The dot is checked as if
        /// appended at the end, whatever the caret position.
        /// </summary>
        private void txtQuantity_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            decimal num = 0;
            bool hasError = false;
            if (e.Text.Trim() == "." && !decimal.TryParse(txtQuantity.Text.Trim() + e.Text.Trim(), out num))
            {
                //Not valid
                hasError = true;
            }
            else if (e.Text.Trim() != "." && !decimal.TryParse(e.Text.Trim(), out num))
            {
                //Not valid
                hasError = true;
            }
            e.Handled = hasError;
        }

        /// <summary>
        /// VALIDACIÓN DE CARACTEROS NUMÉRICOS PARA COSTO UNITARIO
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtUnitCost_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same rule as the quantity box, applied to the unit cost text.
            decimal num = 0;

            bool hasError = false;
            if (e.Text.Trim() == "." && !decimal.TryParse(txtUnitCost.Text.Trim() + e.Text.Trim(), out num))
            {
                //Not valid
                hasError = true;
            }
            else if (e.Text.Trim() != "." && !decimal.TryParse(e.Text.Trim(), out num))
            {
                //Not valid
                hasError = true;
            }
            e.Handled = hasError;
        }

        /// <summary>
        /// Filters the product combo while typing. Because this Preview event fires before the
        /// character lands, the search text is built by inserting the typed text at the caret of
        /// the combo's inner TextBox. Items are rebuilt as the 0 placeholder plus every product
        /// whose name contains that text, ignoring case; with no text at all, every product is
        /// listed.
        /// </summary>
        private void cbProduct_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var cmb = sender as ComboBox;
            cmb.IsDropDownOpen = true;
            if (!string.IsNullOrEmpty(cmb.Text))
            {
                var fullText = cmb.Text.Insert(UtilWindowUC.GetChildOfType<TextBox>(cmb).CaretIndex, e.Text);
                cmb.Items.Clear();
                var lst = listAllProducts.Where(c => c.Name.IndexOf(fullText, StringComparison.InvariantCultureIgnoreCase) != -1).ToList();
                cmb.Items.Add(new KeyValuePair<long, string>(0, "Sin Seleccionar"));
                foreach (var item in lst)
                {
                    cmb.Items.Add(new KeyValuePair<long, string>(item.Id, item.Name));
                }
            }
            else if (!string.IsNullOrEmpty(e.Text))
            {
                cmb.Items.Clear();
                var lst = listAllProducts.Where(c => c.Name.IndexOf(e.Text, StringComparison.InvariantCultureIgnoreCase) != -1).ToList();
                cmb.Items.Add(new KeyValuePair<long, string>(0, "Sin Seleccionar"));
                foreach (var item in lst)
                {
                    cmb.Items.Add(new KeyValuePair<long, string>(item.Id, item.Name));
                }
            }
            else
            {
                    cmb.Items.Clear();
                    cmb.Items.Add(new KeyValuePair<long, string>(0, "Sin Seleccionar"));
                    foreach (var item in listAllProducts)
                    {
                        cmb.Items.Add(new KeyValuePair<long, string>(item.Id, item.Name));
                    }
            }
        }
        /// <summary>
        /// Fires after each key is processed, so deletions such as Backspace also re-filter, using
        /// the text as it now stands.
        /// </summary>
        private void cbProduct_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            var cmb = sender as ComboBox;
            cmb.IsDropDownOpen = true;
            if (!string.IsNullOrEmpty(cmb.Text))
            {
                cmb.Items.Clear();
                var lst = listAllProducts.Where(c => c.Name.IndexOf(cmb.Text, StringComparison.InvariantCultureIgnoreCase) != -1).ToList();
                cmb.Items.Add(new KeyValuePair<long, string>(0, "Sin Seleccionar"));
                foreach (var item in lst)
                {
                    cmb.Items.Add(new KeyValuePair<long, string>(item.Id, item.Name));
                }
            }
            else
            {
                cmb.Items.Clear();
                cmb.Items.Add(new KeyValuePair<long, string>(0, "Sin Seleccionar"));
                foreach (var item in listAllProducts)
                {
                    cmb.Items.Add(new KeyValuePair<long, string>(item.Id, item.Name));
                }
            }
        }
        /// <summary>
        /// Pasted text is inserted at the caret just as a typed character is, and the list is
        /// filtered by the result; an empty result lists every product.
        /// </summary>
        private void cbProduct_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            var cmb = sender as ComboBox;
            cmb.IsDropDownOpen = true;
            var pastedText = (string)e.DataObject.GetData(typeof(string));
            var fullText = cmb.Text.Insert(UtilWindowUC.GetChildOfType<TextBox>(cmb).CaretIndex, pastedText);

            if (!string.IsNullOrEmpty(fullText))
            {
                cmb.Items.Clear();
                var lst = listAllProducts.Where(c => c.Name.IndexOf(fullText, StringComparison.InvariantCultureIgnoreCase) != -1).ToList();
                cmb.Items.Add(new KeyValuePair<long, string>(0, "Sin Seleccionar"));
                foreach (var item in lst)
                {
                    cmb.Items.Add(new KeyValuePair<long, string>(item.Id, item.Name));
                }
            }
            else
            {
                    cmb.Items.Clear();
                    cmb.Items.Add(new KeyValuePair<long, string>(0, "Sin Seleccionar"));
                    foreach (var item in listAllProducts)
                    {
                        cmb.Items.Add(new KeyValuePair<long, string>(item.Id, item.Name));
                    }
            }
        }


        /// <summary>
        /// Runs the same warehouse and product checks as save, then reloads only the stock, leaving
        /// presentations as they are.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (Convert.ToInt64(cbWarehouse.SelectedValue) == 0)
            {
                Util.ShowWarning("Debe seleccionar un almacén, favor de revisar.", parent);
                return;
            }

            if (Convert.ToInt64(cbProduct.SelectedValue) == 0)
            {
                Util.ShowWarning("Debe seleccionar un producto, favor de revisar.", parent);
                return;
            }

            GetCurrentInventoryByProductAndWarehouse(cbProduct.SelectedValue.ToString(), cbWarehouse.SelectedValue.ToString(), false);
        }
    }
}
