/*
 * Runs a WPF window that builds an inventory transfer from a warehouse of the current subsidiary
 * to another subsidiary's warehouse, either new or resumed from a draft, by loading suggested
 * lines and scanning products against them. Startup is a chain of async void calls, each starting
 * the next only when the JSON reply has MessageType "1", and it ends with the pending drafts and
 * the chosen draft. Scans pass through SearchBarCode and ProcessSubProduct into the Batches of a
 * line in SubProductsTransfer. Most selection handlers clear that list, so code that sets combos
 * or the date must assign lines last.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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
using static Evvitro.PO.Backend.Context;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.Inventory;
using Evvitro.PO.Backend.Entities.ProductionOrders;
using Evvitro.PO.Backend.Entities.Transfers;
using Evvitro.PO.Backend.Models.Inventory;
using Evvitro.PO.Backend.Repositories;
using Window = System.Windows.Window;

namespace Evvitro.PO.GUI.TransferWindowUC
{
    /// <summary>
    /// Lógica de interacción para TransferSuggested.xaml
    /// </summary>
    public partial class TransferSuggested : Window
    {
        /// <summary>
        /// Created on first read; the setter lets another instance be supplied instead. The other
        /// repository and service properties below follow the same lazy pattern.
        /// </summary>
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
            set => _productionOrderRepository = value;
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
            set => _transferRepository = value;
        }

        /// <summary>
        /// Owner passed to every warning and confirmation dialog. It is resolved once with
        /// Window.GetWindow and then cached.
        /// </summary>
        private Window _parent;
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
            set => _parent = value;
        }

        private TransferService _transferService = null;
        public TransferService transferService
        {
            get
            {
                if (_transferService == null)
                {
                    _transferService = new TransferService();
                }
                return _transferService;
            }
            set => _transferService = value;
        }

        private InventoryRepository _inventoryRepository;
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
            set => _inventoryRepository = value;
        }

        /// <summary>
        /// Lines shown in dgSubProductsSuggested. Scans, removals, stock validation, export, draft
        /// saves and sending all work on this list. It stays null until Window_Loaded runs.
        /// Whenever the server returns a new list, that list replaces this one rather than being
        /// merged into it.
        /// </summary>
        public List<SubProductTransfer> SubProductsTransfer { get; set; }
        /// <summary>
        /// Lines of the loaded draft, held until the destination warehouse is selected.
        /// SubProductsTransfer is then pointed at this same list object, so a later Clear on
        /// SubProductsTransfer empties this list too.
        /// </summary>
        public List<SubProductTransfer> SubProductsTransferDraft { get; set; }
        /// <summary>
        /// Whether the current subsidiary issues electronic invoices, read in
        /// GetIssueElectronicInvoice. btnSave_Click combines it with the checkbox to choose between
        /// the invoice window and a direct send.
        /// </summary>
        public bool IsFE { get; set; }
        public string SourceSubsidiaryRfc { get; set; }
        public List<Item> listWarehouseSource { get; set; }
        public List<Item> listSubsidiaryDestination { get; set; }
        public List<Item> listWarehouseDestination { get; set; }
        public List<Item> listTransferTypes { get; set; }
        public TransferFilters TransferFilters { get; set; }
        /// <summary>
        /// 0 means a new transfer; any other value is the draft being edited. It skips the date and
        /// type checks on save and draft, is sent with every server call that saves, and is set
        /// from the server's Id after the first draft save of a new transfer.
        /// </summary>
        public long TransferDraftId { get; set; }
        /// <summary>
        /// Pending drafts shown in cbTransferDraft. It stays null for a window opened without a
        /// draft. TransferInventory and SaveTransferInventory use that null to tell a new transfer
        /// from draft editing.
        /// </summary>
        public List<Item> listTransferPending { get; set; }
        /// <summary>
        /// One-shot flags. The matching SelectionChanged handler only flips its flag on its first
        /// call after Window_Loaded resets it, and handles later calls normally.
        /// </summary>
        public bool IsSubsidiaryDestinationSelected { get; set; }
        public bool IsTransferPendingSelected { get; set; }
        /// <summary>
        /// Sent with each draft save. It is false until a new transfer gets its draft id from the
        /// first save, and it is set back to false after such a transfer is sent.
        /// </summary>
        public bool AllowEditTypeAndDate { get; set; }
        public string WarehouseSourceId { get; set; }
        public string SubsidiaryDestinationId { get; set; }
        public string WarehouseDestinationId { get; set; }
        /// <summary>
        /// Tells GetWarehouseDestination, on its next successful reply, to select
        /// WarehouseDestinationId and show the draft lines. It is cleared as soon as it has been
        /// used.
        /// </summary>
        public bool SetWarehouseDestinationIdFromDraft { get; set; }
        public TransferSuggested(long transferPendingId)
        {
            InitializeComponent();
            TransferDraftId = transferPendingId;

            // A draft id of 0 opens a blank transfer. Any other id means the destination warehouse
            // must come from the draft once the destination list loads.
            if (TransferDraftId == 0)
            {
                SetWarehouseDestinationIdFromDraft = false;
            }
            else
            {
                SetWarehouseDestinationIdFromDraft = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Lists and flags are reset here rather than in the constructor. The one-shot
                // selection flags must be false before the combos are filled later in the load
                // chain.
                Util.SetInformationTopBar(TopBar, Context.User.Name, Context.Subsidiary.Name);

                SubProductsTransfer = new List<SubProductTransfer>();
                SubProductsTransferDraft = new List<SubProductTransfer>();
                IsSubsidiaryDestinationSelected = false;
                IsTransferPendingSelected = false;
                AllowEditTypeAndDate = false;
              
                // With a draft, the transfer type is shown read-only in lbTransferType and the
                // draft picker is visible; a new transfer gets the editable cbTransferType
                // instead. Hidden, unlike Collapsed, keeps the space of the control that is not
                // shown.
                lbTransferType.Visibility = TransferDraftId > 0 ? Visibility.Visible : Visibility.Hidden;
                cbTransferType.Visibility = TransferDraftId == 0 ? Visibility.Visible : Visibility.Hidden;
                lbTransferDraft.Visibility = TransferDraftId > 0 ? Visibility.Visible : Visibility.Hidden;
                cbTransferDraft.Visibility = TransferDraftId > 0 ? Visibility.Visible : Visibility.Hidden;

                // Starts the load chain. The call returns at its first await, so Window_Loaded
                // finishes before any data arrives.
                GetWarehouseSource();

            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public async void GetWarehouseSource()
        {
            try
            {
                // The spinner is stopped right after the await and again in the catch, so it is
                // cleared whether the call returns or throws. Every server call in this window
                // follows the same pattern.
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                var result = await inventoryRepository.GetWarehousesBySubsidiary(Context.Subsidiary.Id.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject message = JObject.Parse(result);
                // Any MessageType other than "1" shows the server's Message and stops the chain
                // here, leaving all later combos unfilled.
                if (message["MessageType"].ToString() == "1")
                {
                    // Kept in a property only. The combo is filled later in
                    // GetIssueElectronicInvoice, once every list has arrived.
                    listWarehouseSource = JsonConvert.DeserializeObject<List<Item>>(message["warehouses"].ToString());
                    GetSubsidiaryDestination();
                }
                else
                {
                    Util.ShowWarning((string)message["Message"], parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public async void GetSubsidiaryDestination()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                var result = await transferRepository.GetTargetSubsidiariesBySourceSubsidiary(Context.Subsidiary.Id, false, true);
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject message = JObject.Parse(result);
                if (message["MessageType"].ToString() == "1")
                {
                    listSubsidiaryDestination = JsonConvert.DeserializeObject<List<Item>>(message["subsidiaries"].ToString());
                    // Each step calls the next only inside its success branch. A warning or an
                    // exception here leaves every later step unrun.
                    GetTransferTypes();
                }
                else
                {
                    Util.ShowWarning((string)message["Message"], parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public async void GetTransferTypes()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                // The loaded types only fill cbTransferType. Scan handling later compares the
                // selected value with TransferType.TRASPASO to choose how scans are parsed.
                var result = await transferRepository.GetTransferTypes();
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject message = JObject.Parse(result);
                if (message["MessageType"].ToString() == "1")
                {
                    listTransferTypes = JsonConvert.DeserializeObject<List<Item>>(message["transferTypes"].ToString());
                    GetIssueElectronicInvoice();
                }
                else
                {
                    Util.ShowWarning((string)message["Message"], parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public async void GetIssueElectronicInvoice()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                // The reply also carries the subsidiary's legal number, kept in
                // SourceSubsidiaryRfc for the invoice window opened on save.
                var result = await transferRepository.IssueElectronicInvoice(Context.Subsidiary.Id.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject message = JObject.Parse(result);
                if (message["MessageType"].ToString() == "1")
                {
                    // Compared as lowercase text, so a JSON true (whose ToString gives "True") and
                    // the string "true" both set the flag; any other value clears it.
                    IsFE = message["issueElectronicInvoice"].ToString().ToLower() == "true";
                    SourceSubsidiaryRfc = message["legalNumberSubsidiary"].ToString();

                    // The checkbox is made visible only for invoicing subsidiaries. Otherwise it
                    // keeps its XAML visibility and is unchecked, and IsFE being false keeps
                    // btnSave_Click from opening the invoice window.
                    if (IsFE)
                    {
                        chkIssueAnInvoice.IsChecked = true;
                        chkIssueAnInvoice.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        chkIssueAnInvoice.IsChecked = false;
                    }

                    // Combos are filled only here, after every list has loaded. The destination
                    // warehouse combo starts with just its placeholder because no destination
                    // subsidiary is chosen yet.
                    UtilWindowUC.FillComboBox(cbWarehouseSource, listWarehouseSource, true, "Sin Seleccionar");
                    UtilWindowUC.FillComboBox(cbSubsidiaryDestination, listSubsidiaryDestination, true, "Sin Seleccionar");
                    listWarehouseDestination = new List<Item>();
                    UtilWindowUC.FillComboBox(cbWarehouseDestination, listWarehouseDestination, true, "Sin Seleccionar");
                    UtilWindowUC.FillComboBox(cbTransferType, listTransferTypes, false, "");
                    
                    // A new transfer is now ready for scanning. A draft window continues the
                    // chain: it creates listTransferPending, which switches the save and send
                    // logic into draft mode, and loads the pending drafts.
                    if(TransferDraftId == 0)
                    {
                        txtBarCode.Focus();
                    }
                    else
                    {
                        listTransferPending = new List<Item>();
                        cbTransferDraft.Visibility = Visibility.Visible;
                        GetTransferPending();
                    }
                    
                }
                else
                {
                    Util.ShowWarning((string)message["Message"], parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public async void GetTransferPending(string transferId = null)
        {
            try
            {
                // Drafts in status BORRADOR or ERROR are requested, as their byte codes joined by
                // commas, within the TransferFilters date range formatted as yyyy-MM-dd.
                // TransferFilters must be set by the window that opens this one before this runs.
                string[] statuses = { Convert.ToString((byte)TransferHeaderStatus.BORRADOR), Convert.ToString((byte)TransferHeaderStatus.ERROR) };

                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                var result = await transferRepository.GetTransferDraft(Context.Subsidiary.Id.ToString(),
                                                   TransferFilters.StartDate.ToString("yyyy-MM-dd"),
                                                   TransferFilters.EndDate.ToString("yyyy-MM-dd"),
                    string.Join(",", statuses));
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject message = JObject.Parse(result);
                if (message["MessageType"].ToString() == "1")
                {
                    listTransferPending = JsonConvert.DeserializeObject<List<Item>>(message["transferDraft"].ToString());

                    // Only TransferInventory passes transferId, after a draft was sent while other
                    // drafts were pending. If the refreshed list is empty, the sent transfer's PDF
                    // is shown instead. Otherwise the first draft returned becomes the one to
                    // load; for example, a list of 15 and 18 selects 15.
                    if (transferId != null)
                    {
                        if(listTransferPending.Count == 0)
                        {
                            ExportTransferPDF(Context.Subsidiary.Id.ToString(), transferId);
                            return;
                        }
                        else
                        {
                            TransferDraftId = listTransferPending[0].Id;
                        }
                    }

                    // Filling the combo raises SelectionChanged. cbTransferDraft_SelectionChanged
                    // ignores the first event and any that selects the current draft, so the
                    // draft is loaded only by the call below.
                    UtilWindowUC.FillComboBox(cbTransferDraft, listTransferPending, false, "", 0, TransferDraftId.ToString());
                    GetTransferDraftById();
                }
                else
                {
                    Util.ShowWarning((string)message["Message"], parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public async void GetTransferDraftById()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                // The draft id is read from cbTransferDraft.SelectedValue, not from
                // TransferDraftId, so the combo must already show the wanted draft.
                var result = await transferRepository.GetTransferDraftById(cbTransferDraft.SelectedValue.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject message = JObject.Parse(result);
                if (message["MessageType"].ToString() == "1")
                {
                    // The type name for the read-only label is looked up in listTransferTypes. An
                    // id with no match leaves the label empty.
                    var transferType = listTransferTypes.Where(c => c.Id == Convert.ToInt64(message["transferTypeId"].ToString())).FirstOrDefault();

                    lbTransferType.Content = transferType == null ? "" : transferType.Name;
                    // Setting the date, the type and the source warehouse raises their change
                    // handlers when the value changes, and each handler clears
                    // SubProductsTransfer. For that reason the draft lines are assigned only after
                    // all of these are set.
                    dpTransferDate.SelectedDate = Convert.ToDateTime(message["transferDate"].ToString());
                    cbTransferType.SelectedValue = Convert.ToByte(message["transferTypeId"].ToString());
                    // Formatted with group separators and up to ten decimals, dropping trailing
                    // zeros. For example, 15.2500 becomes "15.25", and 1234 becomes "1,234" under
                    // a culture that groups with commas.
                    txtProfitMargin.Text = Convert.ToDecimal(message["profitMargin"].ToString()).ToString("#,##0.##########");
                    txtReason.Text = message["description"].ToString();
                    cbWarehouseSource.SelectedValue = Convert.ToInt64(message["sourceWarehouseId"].ToString());
                    // Kept as text until the destination warehouse list is ready to select it.
                    WarehouseDestinationId = message["targetWarehouseId"].ToString();
                    SubProductsTransferDraft = JsonConvert.DeserializeObject<List<SubProductTransfer>>(message["subProductsTransfer"].ToString());

                    // When the draft's subsidiary differs from the current one, changing the combo
                    // reloads the destination warehouses asynchronously. GetWarehouseDestination
                    // then selects WarehouseDestinationId and shows the draft lines because the
                    // flag is set. When the subsidiary is already selected, nothing reloads, so
                    // the draft's warehouse is selected and the lines are shown here.
                    if(message["targetSubsidiaryId"].ToString() != cbSubsidiaryDestination.SelectedValue.ToString())
                    {
                        SetWarehouseDestinationIdFromDraft = true;
                        cbSubsidiaryDestination.SelectedValue = Convert.ToInt64(message["targetSubsidiaryId"].ToString());
                    }
                    else
                    {
                        SetWarehouseDestinationIdFromDraft = false;
                        // Selecting the warehouse raises its change handler, which clears the list
                        // before the draft lines are assigned on the next line. From then on
                        // SubProductsTransfer and SubProductsTransferDraft are the same list.
                        cbWarehouseDestination.SelectedValue = WarehouseDestinationId;
                        SubProductsTransfer = SubProductsTransferDraft;
                        ReloadGrid();
                    }

                }
                else
                {
                    Util.ShowWarning((string)message["Message"], parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void cbSubsidiaryDestination_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                // The first event after Window_Loaded only sets the flag and leaves the warehouse
                // combo as GetIssueElectronicInvoice filled it.
                if (!IsSubsidiaryDestinationSelected)
                {
                    IsSubsidiaryDestinationSelected = true;
                    return;
                }

                // Both the combo items and the backing list are emptied before reloading, so no
                // warehouse of the previous subsidiary stays listed.
                cbWarehouseDestination.Items.Clear();
                listWarehouseDestination.Clear();

                // Items are KeyValuePair<long, string>, and key 0 is the "Sin Seleccionar"
                // placeholder. For the placeholder no server call is made, and the warehouse combo
                // gets a single placeholder entry added by hand.
                if (((KeyValuePair<long, string>)e.AddedItems[0]).Key != 0)
                {
                    GetWarehouseDestination(((KeyValuePair<long, string>)e.AddedItems[0]).Key);
                }
                else
                {
                    cbWarehouseDestination.SelectedValuePath = "Key";
                    cbWarehouseDestination.DisplayMemberPath = "Value";
                    cbWarehouseDestination.Items.Add(new KeyValuePair<long, string>(0, "Sin Seleccionar"));
                    cbWarehouseDestination.SelectedIndex = 0;
                }

                // Runs after GetWarehouseDestination has reached its await, so the old lines are
                // cleared before the reply arrives. Draft lines assigned when that reply comes
                // back are therefore kept.
                ResetSubProductsSuggested();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public async void GetWarehouseDestination(long subsidiaryDestinationId)
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                // Same endpoint as GetWarehouseSource, keyed by the chosen destination subsidiary
                // instead of the current one.
                var result = await inventoryRepository.GetWarehousesBySubsidiary(subsidiaryDestinationId.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject message = JObject.Parse(result);
                if (message["MessageType"].ToString() == "1")
                {
                    listWarehouseDestination = JsonConvert.DeserializeObject<List<Item>>(message["warehouses"].ToString());

                    // In the draft case the combo is filled with WarehouseDestinationId selected.
                    // The flag is then cleared, so a later subsidiary change by the user loads a
                    // plain list. The draft lines are assigned after the fill because a selection
                    // change in the warehouse combo clears the list.
                    if(!SetWarehouseDestinationIdFromDraft)
                    {
                        UtilWindowUC.FillComboBox(cbWarehouseDestination, listWarehouseDestination, true, "Sin Seleccionar");
                    }
                    else
                    {
                        UtilWindowUC.FillComboBox(cbWarehouseDestination, listWarehouseDestination, true, "Sin Seleccionar", 0, WarehouseDestinationId);
                        SetWarehouseDestinationIdFromDraft = false;
                        SubProductsTransfer = SubProductsTransferDraft;
                        ReloadGrid();
                    }
                }
                else
                {
                    Util.ShowWarning((string)message["Message"], parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Message_Window window = new Message_Window("Estás seguro que deseas regresar, los cambios no guardados se perderán?", RALVEVEL.Common.Windows.MessageType.Question, parent);
                bool? result = window.ShowDialog();

                // A negative answer keeps the user here. On a positive answer the transfer list
                // opens with the same filters and this window closes without saving anything.
                if (!result.Value)
                {
                    return;
                }

                new Transfers() { TransferFilters = this.TransferFilters }.Show();
                this.Close();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks stop at the first failure, each with its own warning. Convert.ToInt64
                // turns a null SelectedValue into 0, so an empty combo counts as unselected, the
                // same as the placeholder.
                if (Convert.ToInt64(cbWarehouseSource.SelectedValue) == 0)
                {
                    Util.ShowWarning("Debe seleccionar un almacén origen, favor de revisar.", parent);
                    return;
                }

                if (Convert.ToInt64(cbSubsidiaryDestination.SelectedValue) == 0)
                {
                    Util.ShowWarning("Debe seleccionar una sucursal destino, favor de revisar.", parent);
                    return;
                }

                if (Convert.ToInt64(cbWarehouseDestination.SelectedValue) == 0)
                {
                    Util.ShowWarning("Debe seleccionar un almacén destino, favor de revisar.", parent);
                    return;
                }

                // Date and type are checked only for a new transfer. A draft brings its own
                // values, and its type is shown in a read-only label.
                if(TransferDraftId == 0)
                {
                    if (!DateTime.TryParse(Convert.ToString(dpTransferDate.SelectedDate), out _))
                    {
                        Util.ShowWarning("Fecha de transferencia incorrecta, favor de revisar.", parent);
                        return;
                    }

                    // Only the date part is compared, so today passes at any hour and yesterday
                    // fails.
                    if (Convert.ToDateTime(dpTransferDate.SelectedDate).Date < DateTime.Now.Date)
                    {
                        Util.ShowWarning("Debe seleccionar una fecha de transferencia mayor o igual al día actual, favor de revisar.", parent);
                        return;
                    }

                    if (Convert.ToInt64(cbTransferType.SelectedValue) == 0)
                    {
                        Util.ShowWarning("Debe seleccionar un tipo, favor de revisar.", parent);
                        return;
                    }
                }

                if (string.IsNullOrEmpty(txtProfitMargin.Text.Trim()))
                {
                    Util.ShowWarning("Debe capturar el Margen de utilidad (%), favor de revisar.", parent);
                    return;
                }

                // Only an upper bound applies: 99.99 passes, and 100 or more is refused. Parsing
                // uses the current culture.
                if (!decimal.TryParse(txtProfitMargin.Text.Trim(), out decimal profitMargin))
                {
                    Util.ShowWarning("Debe indicar un valor numérico para el Margen de utilidad (%), favor de revisar.", parent);
                    return;
                }

                if (profitMargin >= 100)
                {
                    Util.ShowWarning("Debe indicar un valor menor a 100 para el Margen de utilidad (%), favor de revisar.", parent);
                    return;
                }

                if (string.IsNullOrEmpty(txtReason.Text.Trim()))
                {
                    Util.ShowWarning("Debe capturar el Motivo, favor de revisar.", parent);
                    return;
                }

                // Sending needs every line to be scanned. A line whose Quantity is still 0 blocks
                // the send, whereas btnDraft_Click saves lines that have not been scanned.
                if (SubProductsTransfer.Count == 0)
                {
                    Util.ShowWarning("Debe existir al menos un Suproducto sugerido, favor de revisar.", parent);
                    return;
                }

                if (SubProductsTransfer.Where(c => c.Quantity == 0).FirstOrDefault() != null)
                {
                    Util.ShowWarning("Existen Productos sugeridos sin escanear, favor de revisar.", parent);
                    return;
                }

                // For invoicing subsidiaries with the box checked, the send is handed to
                // IssueElectronicInvoiceDetail with every form value as text. This window stays
                // open and sends nothing itself.
                if (IsFE && Convert.ToBoolean(chkIssueAnInvoice.IsChecked))
                {
                    IssueElectronicInvoiceDetail window = new IssueElectronicInvoiceDetail(SubProductsTransfer,
                                                                                           SourceSubsidiaryRfc,
                                                                                           cbWarehouseSource.SelectedValue.ToString(),
                                                                                           cbSubsidiaryDestination.SelectedValue.ToString(),
                                                                                           cbSubsidiaryDestination.Text,
                                                                                           cbWarehouseDestination.SelectedValue.ToString(),
                                                                                           Convert.ToDateTime(dpTransferDate.SelectedDate).ToString("yyyy-MM-dd"),
                                                                                           cbTransferType.SelectedValue.ToString(),
                                                                                           txtProfitMargin.Text.Trim(),
                                                                                           txtReason.Text.Trim(),
                                                                                           chkIssueAnInvoice.IsChecked.ToString(),
                                                                                           TransferDraftId.ToString());

                    window.Show();
                }
                else
                {
                    // The confirmation total sums Quantity over all lines; for example, lines with
                    // 2 and 3 read as 5 productos. The date shown is today's, not the chosen
                    // transfer date.
                    bool? result = new Message_Window("Estás seguro que deseas realizar la transferencia de " +
                                                          SubProductsTransfer.Sum(c => c.Quantity).ToString() + " productos desde la sucursal " +
                                                          Context.Subsidiary.Name + " a la sucursal " +
                                                          cbSubsidiaryDestination.Text +
                                                          $" ? {Environment.NewLine + Environment.NewLine}" +
                                                          "El movimiento quedará registrado con el usuario " +
                                                          Context.User.Name + " , con fecha de: " + DateTime.Now.Date.ToString("yyyy-MM-dd"),
                                                          RALVEVEL.Common.Windows.MessageType.Question,
                                                          parent)
                    { Height = 350, Width = 600 }.ShowDialog();

                    // A positive answer starts the asynchronous send; any other answer leaves the
                    // form as it is.
                    if (result.Value)
                    {
                        TransferInventory();
                    }
                }

            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public async void TransferInventory()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                // The five "0" arguments are constant values in positions the repository defines.
                // Lines are sent twice: as the bodies built by UtilWindowUC.GetBodies and as the
                // full serialized list. TransferDraftId is sent as well, 0 for a new transfer.
                var result = await transferRepository.TransferInventory(Context.Subsidiary.Id.ToString(),
                                                                        cbWarehouseSource.SelectedValue.ToString(),
                                                                        cbSubsidiaryDestination.SelectedValue.ToString(),
                                                                        cbWarehouseDestination.SelectedValue.ToString(),
                                                                        Convert.ToDateTime(dpTransferDate.SelectedDate).ToString("yyyy-MM-dd"),
                                                                        cbTransferType.SelectedValue.ToString(),
                                                                        txtProfitMargin.Text,
                                                                        txtReason.Text,
                                                                        "0",
                                                                        "0",
                                                                        "0",
                                                                        "0",
                                                                        "0",
                                                                        chkIssueAnInvoice.IsChecked.ToString(),
                                                                        JsonConvert.SerializeObject(UtilWindowUC.GetBodies(SubProductsTransfer)),
                                                                        JsonConvert.SerializeObject(SubProductsTransfer),
                                                                        TransferDraftId.ToString());

                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                JObject message = JObject.Parse(result);
                var messageType = message["MessageType"].ToString();
              
                if (messageType == "1")
                {
                    // On success the form is cleared for another transfer. Resetting the combos
                    // and the date raises their change handlers, which clear the list again and
                    // rebuild the destination warehouse combo.
                    SubProductsTransfer.Clear();
                    cbTransferType.SelectedIndex = 0;
                    cbWarehouseSource.SelectedIndex = 0;
                    cbSubsidiaryDestination.SelectedIndex = 0;
                    cbWarehouseDestination.SelectedIndex = 0;
                    txtReason.Text = "";
                    txtProfitMargin.Text = "0";
                    dpTransferDate.SelectedDate = DateTime.Now.Date;
                    // The invoice box is checked again only for invoicing subsidiaries, matching
                    // its state after load.
                    if (IsFE)
                        chkIssueAnInvoice.IsChecked = true;
                    // The grid is unbound here. The emptied list is bound again on the next
                    // ReloadGrid, for example when the window regains focus.
                    dgSubProductsSuggested.ItemsSource = null;
                    txtBarCode.Text = "";
                    
                    Util.ShowWarning((string)message["Message"], parent);

                    // A new transfer saved as a draft and then sent leaves no draft id behind for
                    // the next transfer of this window.
                    if (listTransferPending == null)
                    {
                        TransferDraftId = 0;
                        AllowEditTypeAndDate = false;
                    }

                    // One pending draft, or none (no pending list loaded), means the PDF of the saved transfer is shown.
                    // With more drafts, the list is refreshed so the next draft can be opened.
                    if (TransferDraftId == 0 || listTransferPending == null || listTransferPending.Count == 1)
                    {
                        ExportTransferPDF(Context.Subsidiary.Id.ToString(), message["Id"].ToString());
                    }
                    else if (listTransferPending != null && listTransferPending.Count > 1)
                    {
                        GetTransferPending(message["Id"].ToString());
                    }
                }
                else if (messageType == "2")
                {
                    // MessageType "2" is a stock rejection. The server returns the list with
                    // IsNotEnoughInventory set per line, and that list replaces the local one and
                    // is shown in the grid.
                    SubProductsTransfer = JsonConvert.DeserializeObject<List<SubProductTransfer>>(message["subProductTransfer"].ToString());
                    ReloadGrid();

                    if (SubProductsTransfer.Where(c => c.IsNotEnoughInventory).ToList().Count > 0)
                    {
                        Util.ShowWarning("No existe suficiente inventario en algún(os) producto(s), favor de revisar.", parent);
                        return;
                    }
                }
                else
                {
                    Util.ShowWarning((string)message["Message"], parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public async void ExportTransferPDF(string subsidiaryId, string transferId)
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                var result = await transferRepository.ExportTransferPDF(subsidiaryId, transferId);
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject message = JObject.Parse(result);
                if (message["MessageType"].ToString() == "1")
                {
                    // FileStream arrives as a base64 JSON string, which ToObject<byte[]> decodes.
                    // This window closes only after the viewer has been opened, so a failed export
                    // keeps the form and its lines.
                    PdfViewer window = new PdfViewer(message["FileStream"].ToObject<byte[]>(),
                                                     Evvitro.PO.Backend.Constants.WPF.Window.AddTransfer, TransferFilters, true);
                    window.Show();
                    this.Close();
                }
                else
                {
                    Util.ShowWarning((string)message["Message"], parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private bool IsValid()
        {
            // Unlike btnSave_Click, this reports only the first problem through an else-if chain
            // and returns false instead of returning early. As there, the date checks apply only
            // to new transfers. Type, margin and reason are not checked here.
            bool isValid = true;

            if (Convert.ToInt64(cbWarehouseSource.SelectedValue) == 0)
            {
                Util.ShowWarning("Debe seleccionar un almacén origen, favor de revisar.", parent);
                isValid = false;
            }
            else if (Convert.ToInt64(cbSubsidiaryDestination.SelectedValue) == 0)
            {
                Util.ShowWarning("Debe seleccionar una sucursal destino, favor de revisar.", parent);
                isValid = false;
            }
            else if (Convert.ToInt64(cbWarehouseDestination.SelectedValue) == 0)
            {
                Util.ShowWarning("Debe seleccionar un almacén destino, favor de revisar.", parent);
                isValid = false;
            }
            else if (TransferDraftId == 0 && !DateTime.TryParse(Convert.ToString(dpTransferDate.SelectedDate), out _))
            {
                Util.ShowWarning("Fecha de transferencia incorrecta, favor de revisar.", parent);
                isValid = false;
            }
            else if (TransferDraftId == 0 && Convert.ToDateTime(dpTransferDate.SelectedDate).Date < DateTime.Now.Date)
            {
                Util.ShowWarning("Debe seleccionar una fecha de transferencia mayor o igual al día actual, favor de revisar.", parent);
                isValid = false;
            }

            return isValid;
        }

        private void btnConsultTransferSuggested_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsValid())
                {
                    // Asks before replacing the list only when at least one line has a scanned
                    // quantity. An untouched suggestion is replaced without asking.
                    if (SubProductsTransfer.Where(c => c.Quantity > 0).FirstOrDefault() != null)
                    {
                        Message_Window window = new Message_Window("Está seguro que desea consultar nuevamente, lo escaneado se perderá?", RALVEVEL.Common.Windows.MessageType.Question, parent);
                        bool? result = window.ShowDialog();

                        if (!result.Value)
                        {
                            return;
                        }
                    }

                    GetTransfersSuggested();
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public async void GetTransfersSuggested()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                // Suggestions depend on the date, the destination subsidiary, the destination
                // warehouse and the type, which is why changing any of them clears the lines. The
                // returned list replaces SubProductsTransfer, which then no longer shares the
                // draft list.
                var result = await transferRepository.GetTransfersSuggested(Convert.ToDateTime(dpTransferDate.SelectedDate).ToString("yyyy-MM-dd"),
                                                                            cbSubsidiaryDestination.SelectedValue.ToString(),
                                                                            cbWarehouseDestination.SelectedValue.ToString(),
                                                                            cbTransferType.SelectedValue.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                JObject message = JObject.Parse(result);
                if (message["MessageType"].ToString() == "1")
                {
                    SubProductsTransfer = JsonConvert.DeserializeObject<List<SubProductTransfer>>(message["transfersSuggested"].ToString());

                    ReloadGrid();

                    // An empty reply is a normal result, not an error: the grid is emptied and the
                    // user is told that no transfer is needed.
                    if (SubProductsTransfer.Count == 0)
                    {
                        Util.ShowWarning("No se requiere transferencia sugerida para la almacén destino seleccionado.", parent);
                    }
                }
                else
                {
                    Util.ShowWarning((string)message["Message"], parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnEditQuantityScanned_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing happens without a selected row. The detail window receives the row, the
                // whole list and the current source, subsidiary and type, and it is shown without
                // blocking; Window_Activated rebinds the grid when this window gets focus back.
                if (dgSubProductsSuggested.SelectedItem == null)
                {
                    return;
                }

                SubProductTransferSuggestedDetail window = new SubProductTransferSuggestedDetail((SubProductTransfer)dgSubProductsSuggested.SelectedItem,
                                                                                                      cbWarehouseSource.SelectedValue.ToString(),
                                                                                                      cbSubsidiaryDestination.SelectedValue.ToString(),
                                                                                                      SubProductsTransfer,
                                                                                                      cbTransferType.SelectedValue.ToString());
                window.Show();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked button's DataContext is its row's item, so the row to remove is
                // found without the grid selection. Remove works by reference on the current list.
                var selectedItem = ((FrameworkElement)sender).DataContext as SubProductTransfer;

                Message_Window window = new Message_Window("Estás seguro que deseas eliminar el producto de la lista?", RALVEVEL.Common.Windows.MessageType.Question, parent);
                bool? result = window.ShowDialog();

                if (result.Value)
                {
                    SubProductsTransfer.Remove(selectedItem);
                    ReloadGrid();
                }

            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }


        private void txtBarCode_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Enter triggers a lookup; other keys just type into the box.
                if (e.Key.Equals(Key.Return))
                {
                    SearchBarCode((TextBox)sender);
                }

            }
            catch (Exception ex)
            {
                ((TextBox)sender).Text = "";
                // Exceptions rethrown by SearchBarCode end here after the box has been cleared, so
                // the next scan starts empty.
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void SearchBarCode(TextBox controlBarCode)
        {
            // Read before the try so the catch can quote the whole scanned text.
            string barCodeFull = controlBarCode.Text.Trim();

            try
            {
                // The layout of composite codes comes from Context: a prefix, then zero-based
                // start positions and lengths for the internal code, the batch and an optional
                // quantity.
                string poPrefixBarCode = Context.PO_PrefixBarCode;
                short poStartPositionInternalCode = Context.PO_StartPositionInternalCode;
                short poLengthInternalCode = Context.PO_LengthInternalCode;
                short poStartPositionBatch = Context.PO_StartPositionBatch;
                short poLengthBatch = Context.PO_LengthBatch;
                short poStartPositionQtyInBarCode = Context.PO_StartPositionQtyInBarCode;
                short poLengthQtyInBarCode = Context.PO_LengthQtyInBarCode;

                var internalCode = string.Empty;
                var batch = string.Empty;
                var barCode = string.Empty;
                var qty = 1;

                // These are the accepted composite lengths. For example, a 2-character prefix, 6
                // characters of internal code and 4 of batch give 12 characters, or 15 when a
                // 3-character quantity is included. A scan of any other length is read as a plain
                // internal code.
                var barCodeLength = poPrefixBarCode.Length + poLengthInternalCode + poLengthBatch;
                var barCodeLengthWithQty = Context.PO_IncludeQtyInBarCode ? barCodeLength + poLengthQtyInBarCode : barCodeLength;


                SubProductTransfer subProductTransfer = null;

                // TRASPASO scans are matched by internal code and grouped by batch. Every other
                // type matches presentation barcodes first, then falls back to the internal code.
                if (cbTransferType.SelectedValue.ToString() == ((byte)TransferType.TRASPASO).ToString())
                {
                    // The prefix match ignores case. An empty prefix turns off composite parsing,
                    // so each scan is read as a plain internal code.
                    if (!string.IsNullOrEmpty(poPrefixBarCode) && barCodeFull.ToLower().StartsWith(poPrefixBarCode.ToLower()))
                    {
                        if (barCodeFull.Length == barCodeLength || barCodeFull.Length == barCodeLengthWithQty)
                        {
                            // Substring throws ArgumentOutOfRangeException when a configured
                            // position runs past the end of the scan; the catch below turns that
                            // into an invalid-barcode warning.
                            internalCode = barCodeFull.Substring(poStartPositionInternalCode, poLengthInternalCode);
                            batch = barCodeFull.Substring(poStartPositionBatch, poLengthBatch);

                            // The quantity is read only when its field ends exactly at the end of
                            // the scan. TryParse sets qty to 0 when the field is not a number, so
                            // such a scan adds nothing to the line's quantity; in every other case
                            // qty stays 1.
                            if (Context.PO_IncludeQtyInBarCode && poLengthQtyInBarCode > 0 && barCodeFull.Length == poStartPositionQtyInBarCode + poLengthQtyInBarCode)
                            {
                                int.TryParse(barCodeFull.Substring(poStartPositionQtyInBarCode, poLengthQtyInBarCode), out qty);
                            }
                        }
                        else
                        {
                            internalCode = barCodeFull;
                            batch = "";
                        }
                    }
                    else
                    {
                        internalCode = barCodeFull;
                        batch = "";
                    }

                    // Only lines already in the list can be scanned. The match on InternalCode
                    // ignores case.
                    subProductTransfer = SubProductsTransfer.Where(c => internalCode.ToLower() == c.InternalCode.ToLower()).FirstOrDefault();

                    if (subProductTransfer == null)
                    {
                        UtilWindowUC.Alert("scannerIncorrecto");
                        Util.ShowWarning($"No se encontró el Producto {controlBarCode.Text}", parent);
                        ResetBarCode();
                        return;
                    }
                    else
                    {
                        ProcessSubProduct(subProductTransfer, batch, qty, controlBarCode, 0);
                    }

                }
                else
                {
                    barCode = barCodeFull;
                    batch = "";

                    // Defaults used when the scan matches an internal code rather than a
                    // presentation barcode: no presentation and a content of 1.
                    long presentationId = 0;
                    string presentationName = string.Empty;
                    decimal presentationContent = 1;
                    bool existsBarCode = false;

                    // Stops at the first line that has a presentation with this barcode, ignoring
                    // case. Later lines with the same barcode are never reached.
                    for (int i = 0; i < SubProductsTransfer.Count && existsBarCode == false; i++)
                    {
                        var barCodePresentation = SubProductsTransfer[i].PresentationProducts.Where(c => c.Barcode.ToLower() == barCode.ToLower()).FirstOrDefault();
                        if (barCodePresentation != null)
                        {
                            presentationId = barCodePresentation.PresentationId;
                            presentationName = barCodePresentation.PresentationName;
                            presentationContent = barCodePresentation.Content;
                            subProductTransfer = SubProductsTransfer[i];
                            existsBarCode = true;
                        }
                    }

                    if (subProductTransfer == null)
                    {
                        // Fallback to the internal code, using the line's unit of measure as the
                        // presentation name.
                        subProductTransfer = SubProductsTransfer.Where(c => barCode.ToLower() == c.InternalCode.ToLower()).FirstOrDefault();

                        if(subProductTransfer != null)
                        {
                            presentationName = subProductTransfer.UnitOfMeasure;
                        }
                    }

                    if (subProductTransfer == null)
                    {
                        UtilWindowUC.Alert("scannerIncorrecto");
                        Util.ShowWarning($"No se encontró el Producto {barCodeFull}", parent);
                        ResetBarCode();
                        return;
                    }
                    else
                    {
                        // qty is always 1 on this path; quantities inside composite codes exist
                        // only for TRASPASO.
                        ProcessSubProduct(subProductTransfer, batch, qty, controlBarCode, presentationId, barCode, presentationContent, presentationName);
                    }

                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // Only out-of-range errors from the composite layout are handled here. Everything
                // else is rethrown to txtBarCode_KeyDown.
                UtilWindowUC.Alert("scannerIncorrecto");
                Util.ShowWarning($"El Código de Barras compuesto {barCodeFull} es incorrecto, favor de revisar.", parent);
                ResetBarCode();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// presentationContent is stored as Units on a new batch row. Quantity is raised first, so the grid total changes even when the batch
        /// update that follows throws.
        /// </summary>
        public void ProcessSubProduct(SubProductTransfer subProductTransfer, string batch, decimal qty, TextBox controlBarCode, long presentationId,
                                      string barCode = null, decimal presentationContent = 0, string presentationName = null)
        {
            try
            {
                // PresentationId is overwritten on each scan, so it holds the presentation of the
                // latest scan only.
                subProductTransfer.Quantity += qty;
                subProductTransfer.PresentationId = presentationId;

                // The type is read again here and matches the branch SearchBarCode took, because
                // both read cbTransferType during the same key press.
                if (cbTransferType.SelectedValue.ToString() == ((byte)TransferType.TRASPASO).ToString())
                {
                    ProcessSubProductTransfer(subProductTransfer, batch, qty, controlBarCode, presentationId);
                }
                else
                {
                    ProcessSubProductTransferByBarCode(subProductTransfer, barCode, qty, controlBarCode, presentationContent, presentationId, presentationName);
                }
            }
            catch (Exception ex)
            {
                // Errors from the batch update end here, so SearchBarCode does not see them and
                // the barcode box keeps its text.
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void ProcessSubProductTransfer(SubProductTransfer subProductTransfer, string batch, decimal qty, TextBox controlBarCode, long presentationId)
        {
            try
            {
                // Batches are matched by batch text, ignoring case. Plain scans carry an empty
                // batch, so they all add to one row. For example, two scans of batch A7 with qty 1
                // give one row with QuantityProduced 2.
                if ((subProductTransfer.Batches.Count == 0) || (subProductTransfer.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault() == null))
                {
                    // A new row stores Units 1 and the line's unit of measure as its presentation
                    // name; TRASPASO scans pass presentation id 0.
                    subProductTransfer.Batches.Add(new DetailBatch
                    {
                        Batch = batch,
                        BarCode = string.Empty,
                        QuantityProduced = qty,
                        Units = 1,
                        PresentationId = presentationId,
                        UnitOfMeasure = subProductTransfer.UnitOfMeasure,
                        PresentationName = subProductTransfer.UnitOfMeasure,
                        SubProductId = subProductTransfer.SubProductId
                    });
                }
                else
                {
                    subProductTransfer.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault().QuantityProduced += qty;
                }

                // A beep confirms the scan. ReloadGrid then rebinds the grid and clears and
                // focuses the box for the next scan.
                UtilWindowUC.Alert("scannerBeep");
                ReloadGrid();
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void ProcessSubProductTransferByBarCode(SubProductTransfer subProductTransfer, string barCode, decimal qty, TextBox controlBarCode, decimal presentationContent, long presentationId, string presentationName)
        {
            try
            {
                // Rows are keyed by the scanned text, ignoring case, whether it matched a
                // presentation barcode or an internal code. For example, a presentation with
                // Content 12 scanned twice gives one row with QuantityProduced 2 and Units 12.
                if ((subProductTransfer.Batches.Count == 0) || (subProductTransfer.Batches.Where(c => c.BarCode.ToLower() == barCode.ToLower()).FirstOrDefault() == null))
                {

                    subProductTransfer.Batches.Add(new DetailBatch
                    {
                        Batch = "",
                        BarCode = barCode,
                        QuantityProduced = qty,
                        Units = presentationContent,
                        PresentationId = presentationId,
                        UnitOfMeasure = subProductTransfer.UnitOfMeasure,
                        PresentationName = presentationName,
                        SubProductId = subProductTransfer.SubProductId
                    });
                }
                else
                {
                    subProductTransfer.Batches.Where(c => c.BarCode.ToLower() == barCode.ToLower()).FirstOrDefault().QuantityProduced += qty;
                }

                UtilWindowUC.Alert("scannerBeep");
                ReloadGrid();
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
        /// SubProductsTransfer is a plain List&lt;T&gt;, which raises no change notifications, so
        /// the grid is rebound through null to make it redraw. The barcode box is cleared as well,
        /// so every refresh readies the next scan.
        /// </summary>
        private void ReloadGrid()
        {
            dgSubProductsSuggested.ItemsSource = null;
            dgSubProductsSuggested.ItemsSource = SubProductsTransfer;
            ResetBarCode();
        }

        /// <summary>
        /// SubProductsTransfer stays null until Window_Loaded runs, so selection events before then
        /// do nothing. Clear empties the list object in place, including the draft list while the
        /// two are shared.
        /// </summary>
        private void ResetSubProductsSuggested()
        {
            if(SubProductsTransfer != null)
            {
                SubProductsTransfer.Clear();
                ReloadGrid();
            }
        }
        /// <summary>
        /// Runs whenever the window gains focus, including after dialogs and the detail window, so
        /// the grid shows the current state of the list.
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

        private void cbWarehouseSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A new source warehouse makes the lines and their scanned batches obsolete. The
                // date, destination warehouse and type handlers below do the same for their own
                // fields.
                ResetSubProductsSuggested();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void dpTransferDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ResetSubProductsSuggested();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void cbWarehouseDestination_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ResetSubProductsSuggested();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // At least one line is required. The list is exported as it stands, whether or not
                // its lines have been scanned.
                if (SubProductsTransfer.Count == 0)
                {
                    Util.ShowWarning("No existe información para exportar, favor de revisar.", parent);
                    return;
                }

                ExportTransferSuggested();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private async void ExportTransferSuggested()
        {
            try
            {
                string reference = string.Empty;

                // A reference is built only for drafts, joining the source warehouse, the
                // destination warehouse and the draft id with hyphens, for example 3-7-15. New
                // transfers send an empty reference.
                if(TransferDraftId > 0)
                {
                    reference = $"{cbWarehouseSource.SelectedValue.ToString()}-{cbWarehouseDestination.SelectedValue.ToString()}-{TransferDraftId.ToString()}";
                }

                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                // The combos' display texts are sent rather than their ids, along with the current
                // subsidiary name and the serialized lines.
                var result = await transferRepository.ExportTransferSuggested(Context.Subsidiary.Name,
                                                                              cbWarehouseSource.Text,
                                                                              cbSubsidiaryDestination.Text,
                                                                              cbWarehouseDestination.Text,
                                                                              cbTransferType.Text,
                                                                              Convert.ToDateTime(dpTransferDate.SelectedDate).ToString("yyyy-MM-dd"),
                                                                              JsonConvert.SerializeObject(SubProductsTransfer),
                                                                              reference,
                                                                              TransferDraftId.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject message = JObject.Parse(result);
                if (message["MessageType"].ToString() == "1")
                {
                    byte[] bytesDownload = message["FileStream"].ToObject<byte[]>();
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    // The suggested file name carries a timestamp down to the second. Nothing is
                    // written when the dialog is cancelled.
                    saveFileDialog.FileName = $"TransferenciaSugerida_{DateTime.Now.ToString("yyyyMMddHHmmss")}.xls";
                    saveFileDialog.DefaultExt = ".xls";

                    if (saveFileDialog.ShowDialog() == true)
                    {
                        Util.ByteArrayToFile(saveFileDialog.FileName, bytesDownload);
                    }
                }
                else
                {
                    Util.ShowWarning((string)message["Message"], parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }


        private void btnValidateStock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selected values are compared as text against "0". Only the source warehouse
                // and the destination subsidiary are required here, not the destination warehouse.
                if (cbWarehouseSource.SelectedValue.ToString() == "0")
                {
                    Util.ShowWarning("Debe seleccionar un almacén origen, favor de revisar.", parent);
                    return;
                }

                if (cbSubsidiaryDestination.SelectedValue.ToString() == "0")
                {
                    Util.ShowWarning("Debe seleccionar una sucursal destino, favor de revisar.", parent);
                    return;
                }

                if (SubProductsTransfer.Count == 0)
                {
                    Util.ShowWarning("No existe información para calcular costo total, favor de revisar.", parent);
                    return;
                }

                ValidateStockByProducts();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public async void ValidateStockByProducts()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                // The server checks the list against the source warehouse and returns it with
                // IsNotEnoughInventory set per line. The reply replaces SubProductsTransfer.
                var result = await transferRepository.ValidateStockByProducts(JsonConvert.SerializeObject(SubProductsTransfer),
                                                                              cbWarehouseSource.SelectedValue.ToString(),
                                                                              Context.Subsidiary.Id.ToString(),
                                                                              cbSubsidiaryDestination.SelectedValue.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                JObject message = JObject.Parse(result);
                if (message["MessageType"].ToString() == "1")
                {
                    SubProductsTransfer = JsonConvert.DeserializeObject<List<SubProductTransfer>>(message["subProductTransfer"].ToString());
                    ReloadGrid();

                    if (SubProductsTransfer.Where(c => c.IsNotEnoughInventory).ToList().Count > 0)
                    {
                        Util.ShowWarning("No existe suficiente inventario en algún(os) producto(s), favor de revisar.", parent);
                        return;
                    }
                }
                else
                {
                    // A failed check plays the scanner error sound and returns focus to the
                    // barcode box.
                    UtilWindowUC.Alert("scannerIncorrecto");
                    Util.ShowWarning((string)message["Message"], parent);
                    ResetBarCode();
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void cbTransferType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Scans are parsed and grouped differently depending on the type, so lines
                // gathered under one type are dropped when it changes.
                ResetSubProductsSuggested();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnDraft_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same checks, in the same order, as btnSave_Click, except the scanned-quantity
                // check, so a draft may hold lines that have not been scanned yet.
                if (Convert.ToInt64(cbWarehouseSource.SelectedValue) == 0)
                {
                    Util.ShowWarning("Debe seleccionar un almacén origen, favor de revisar.", parent);
                    return;
                }

                if (Convert.ToInt64(cbSubsidiaryDestination.SelectedValue) == 0)
                {
                    Util.ShowWarning("Debe seleccionar una sucursal destino, favor de revisar.", parent);
                    return;
                }

                if (Convert.ToInt64(cbWarehouseDestination.SelectedValue) == 0)
                {
                    Util.ShowWarning("Debe seleccionar un almacén destino, favor de revisar.", parent);
                    return;
                }

                if (TransferDraftId == 0)
                {
                    if (!DateTime.TryParse(Convert.ToString(dpTransferDate.SelectedDate), out _))
                    {
                        Util.ShowWarning("Fecha de transferencia incorrecta, favor de revisar.", parent);
                        return;
                    }

                    if (Convert.ToDateTime(dpTransferDate.SelectedDate).Date < DateTime.Now.Date)
                    {
                        Util.ShowWarning("Debe seleccionar una fecha de transferencia mayor o igual al día actual, favor de revisar.", parent);
                        return;
                    }

                    if (Convert.ToInt64(cbTransferType.SelectedValue) == 0)
                    {
                        Util.ShowWarning("Debe seleccionar un tipo, favor de revisar.", parent);
                        return;
                    }
                }

                if (string.IsNullOrEmpty(txtProfitMargin.Text.Trim()))
                {
                    Util.ShowWarning("Debe capturar el Margen de utilidad (%), favor de revisar.", parent);
                    return;
                }

                if (!decimal.TryParse(txtProfitMargin.Text.Trim(), out decimal profitMargin))
                {
                    Util.ShowWarning("Debe indicar un valor numérico para el Margen de utilidad (%), favor de revisar.", parent);
                    return;
                }

                if (profitMargin >= 100)
                {
                    Util.ShowWarning("Debe indicar un valor menor a 100 para el Margen de utilidad (%), favor de revisar.", parent);
                    return;
                }

                if (string.IsNullOrEmpty(txtReason.Text.Trim()))
                {
                    Util.ShowWarning("Debe capturar el Motivo, favor de revisar.", parent);
                    return;
                }

                if (SubProductsTransfer.Count == 0)
                {
                    Util.ShowWarning("Debe existir al menos un Suproducto sugerido, favor de revisar.", parent);
                    return;
                }

                SaveTransferInventory();
               
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public async void SaveTransferInventory()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                // TransferDraftId is 0 for a transfer never saved, otherwise the id of the draft
                // being edited. AllowEditTypeAndDate is sent as text.
                var result = await transferRepository.SaveTransferInventory(TransferDraftId.ToString(),
                                                                        Context.Subsidiary.Id.ToString(),
                                                                        cbWarehouseSource.SelectedValue.ToString(),
                                                                        cbSubsidiaryDestination.SelectedValue.ToString(),
                                                                        cbWarehouseDestination.SelectedValue.ToString(),
                                                                        Convert.ToDateTime(dpTransferDate.SelectedDate).ToString("yyyy-MM-dd"),
                                                                        cbTransferType.SelectedValue.ToString(),
                                                                        txtProfitMargin.Text,
                                                                        txtReason.Text,
                                                                        "0",
                                                                        "0",
                                                                        "0",
                                                                        "0",
                                                                        "0",
                                                                        chkIssueAnInvoice.IsChecked.ToString(),
                                                                        JsonConvert.SerializeObject(SubProductsTransfer),
                                                                        AllowEditTypeAndDate.ToString());

                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                JObject message = JObject.Parse(result);
                if (message["MessageType"].ToString() == "1")
                {
                    Util.ShowWarning((string)message["Message"], parent);

                    // After the first save of a new transfer, the returned Id is kept so the next
                    // draft save or send carries it, and AllowEditTypeAndDate turns true for later
                    // saves.
                    if(TransferDraftId == 0)
                    {
                        TransferDraftId = Convert.ToInt64(message["Id"].ToString());
                        AllowEditTypeAndDate = true;
                    }

                    // With zero or one pending drafts the user goes back to the transfer list. A
                    // new transfer (no list loaded) or a draft with other drafts pending stays
                    // open.
                    if (listTransferPending != null && listTransferPending.Count < 2)
                    {
                        new Transfers() { TransferFilters = this.TransferFilters }.Show();
                        this.Close();
                    }
                }
                else
                {
                    Util.ShowWarning((string)message["Message"], parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// The first event comes from filling the combo in GetTransferPending, which loads the
        /// draft itself, as it does after a refill that selects the current draft. Only changes by
        /// the user to another draft load it.
        /// </summary>
        private void cbTransferDraft_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!IsTransferPendingSelected)
                {
                    IsTransferPendingSelected = true;
                    return;
                }

                // SelectedValue is null when the combo is emptied or refilled without a match.
                // Reloading the draft already shown is skipped.
                if (cbTransferDraft.SelectedValue != null && Convert.ToInt64(cbTransferDraft.SelectedValue) != TransferDraftId)
                {
                    TransferDraftId = Convert.ToInt64(cbTransferDraft.SelectedValue);
                    GetTransferDraftById();
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
    }
}
