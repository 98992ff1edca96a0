/*
 * Drives a WPF window that builds an inventory transfer from the current subsidiary to another
 * one, either new or resumed from a saved draft. Loading runs as a chain of async calls, and each
 * step starts only after the previous server reply carries MessageType "1". The chain loads the
 * product catalog, the presentation catalog, the source warehouses, the destination subsidiaries
 * and the invoicing flag, and for drafts also the pending draft list and the chosen draft. Rows
 * enter the shared SubProductsTransfer list by barcode scan: they are matched first against rows
 * already in the grid, then against the two catalogs, and each change rebinds the grid. The draft
 * button stores the rows for later. The save button either hands the rows to the invoice detail
 * window, or posts the transfer and then opens its PDF, which closes this window.
 */
using FontAwesome5;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evvitro.PO.Backend;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.Inventory;
using Evvitro.PO.Backend.Entities.ProductionOrders;
using Evvitro.PO.Backend.Entities.Transfers;
using Evvitro.PO.Backend.Models.Inventory;
using Evvitro.PO.Backend.Repositories;
using RALVEVEL.Common;
using RALVEVEL.Common.ExceptionManagement;
using RALVEVEL.Common.Windows;

namespace Evvitro.PO.GUI.TransferWindowUC
{
    /// <summary>
    /// Interaction logic for MakeTransfer.xaml
    /// </summary>
    public partial class MakeTransfer : System.Windows.Window
    {
        #region Properties
        /// <summary>
        /// Backing field for parent; filled on first read of the property and then reused as the
        /// owner of the warning and message dialogs.
        /// </summary>
        System.Windows.Window _parent = null;
        /// <summary>
        /// Backing fields for the lazily created repositories and service; each stays null until
        /// its property is first read, and a setter can put another instance in place before that.
        /// </summary>
        SubsidiaryRepository _subsidiaryRepository = null;
        ProductionOrderRepository _productionOrderRepository = null;
        TransferRepository _transferRepository = null;
        TransferService _transferService = null;
        InventoryRepository _inventoryRepository = null;
        /// <summary>
        /// Rows shown in the grid and sent to the server on draft save, stock check and posting.
        /// Scans add to it and removal deletes from it. Server replies to a stock check, or a "2"
        /// reply to a posting, replace it with a fresh list.
        /// </summary>
        public List<SubProductTransfer> SubProductsTransfer { get; set; }
        /// <summary>
        /// Rows of the loaded draft, held aside until the draft's destination warehouse is in
        /// place; SubProductsTransfer is then pointed at this same list.
        /// </summary>
        public List<SubProductTransfer> SubProductsTransferDraft { get; set; }
        /// <summary>
        /// Product catalog of the current subsidiary, searched by internal code when a scan is not
        /// yet in the grid; only entries whose ItemSelected.Id is 0 can match.
        /// </summary>
        public List<SubProductTransfer> SubProductsTransfer_ByProducts { get; set; }
        /// <summary>
        /// Presentation catalog of the current subsidiary, searched by exact presentation barcode
        /// before the product catalog is tried.
        /// </summary>
        public List<SubProductTransfer> SubProductsTransfer_ByPresentationProducts { get; set; }
        /// <summary>
        /// Set by comparing the server's issueElectronicInvoice text, lower-cased, with "true".
        /// When set, the invoice checkbox is shown and checked, and saving can go through the
        /// invoice detail window.
        /// </summary>
        public bool IsFE { get; set; }
        /// <summary>
        /// Legal number of the source subsidiary from the same reply; passed on to the invoice
        /// detail window.
        /// </summary>
        public string SourceSubsidiaryRfc { get; set; }
        /// <summary>
        /// Combo sources. The destination warehouse list starts empty and is refilled each time a
        /// destination subsidiary is picked.
        /// </summary>
        public List<Item> listWarehouseSource { get; set; }
        public List<Item> listSubsidiaryDestination { get; set; }
        public List<Item> listWarehouseDestination { get; set; }
        /// <summary>
        /// Not assigned in this window. Its StartDate and EndDate bound the pending draft query,
        /// and it is handed back to the transfer list and the PDF viewer.
        /// </summary>
        public TransferFilters TransferFilters { get; set; }
        /// <summary>
        /// Id of the draft being edited, 0 for a new transfer. It changes when another draft is
        /// picked, when the first pending draft is taken after a posting, and when a new draft is
        /// saved for the first time.
        /// </summary>
        public long TransferDraftId { get; set; }
        /// <summary>
        /// Pending drafts shown in cbTransferDraft. It stays null for a new transfer, and after a
        /// posting or draft save its count decides whether the window moves to the PDF, the next
        /// draft or the transfer list.
        /// </summary>
        public List<Item> listTransferPending { get; set; }
        /// <summary>
        /// Of these three, only WarehouseDestinationId is written, from the loaded draft. It is
        /// read when the destination warehouse combo is filled in draft mode.
        /// </summary>
        public string WarehouseSourceId { get; set; }
        public string SubsidiaryDestinationId { get; set; }
        public string WarehouseDestinationId { get; set; }

        /// <summary>
        /// Hosting window, resolved lazily with Window.GetWindow and cached in _parent.
        /// </summary>
        private System.Windows.Window parent
        {
            get
            {
                if (_parent == null)
                {
                    _parent = System.Windows.Window.GetWindow(this);
                }

                return _parent;
            }
            set { _parent = value; }
        }
        /// <summary>
        /// Creates the repository on first read and keeps it; the four properties below follow the
        /// same create-on-first-read pattern.
        /// </summary>
        private SubsidiaryRepository subsidiaryRepository
        {
            get
            {
                if (_subsidiaryRepository == null)
                {
                    _subsidiaryRepository = new SubsidiaryRepository();
                }

                return _subsidiaryRepository;
            }
            set { _subsidiaryRepository = value; }
        }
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
            set { _transferRepository = value; }
        }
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
            set { _transferService = value; }
        }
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
        /// Stays false until the destination subsidiary combo raises SelectionChanged for the first
        /// time; that first event only sets it, and each later change reloads the destination
        /// warehouses.
        /// </summary>
        public bool IsSubsidiaryDestinationSelected { get; set; }
        /// <summary>
        /// Same guard for the draft combo: its first SelectionChanged only sets the flag, and later
        /// ones load the chosen draft.
        /// </summary>
        public bool IsTransferPendingSelected { get; set; }
        /// <summary>
        /// Sent with each draft save. It starts false and becomes true once a new draft receives
        /// its id from the server.
        /// </summary>
        public bool AllowEditTypeAndDate { get; set; }
        /// <summary>
        /// While true, the next destination warehouse load preselects WarehouseDestinationId and
        /// then swaps the grid to the draft rows. It is cleared after that single use.
        /// </summary>
        public bool SetWarehouseDestinationIdFromDraft { get; set; }
        #endregion

        /// <summary>
        /// A transferPendingId of 0 opens an empty transfer. Any other value opens in draft mode,
        /// so the flag starts true and the draft's warehouse is applied once the destination
        /// warehouses load.
        /// </summary>
        public MakeTransfer(long transferPendingId)
        {
            InitializeComponent();
            TransferDraftId = transferPendingId;
            if (TransferDraftId == 0)
            {
                SetWarehouseDestinationIdFromDraft = false;
            }
            else
            {
                SetWarehouseDestinationIdFromDraft = true;
            }
        }

        #region Events
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(TopBar, Context.User.Name, Context.Subsidiary.Name);

                // Empty lists and cleared flags start every load with an empty grid. The grid is
                // bound to the same list object that scans append to.
                SubProductsTransfer = new List<SubProductTransfer>();
                SubProductsTransferDraft = new List<SubProductTransfer>();
                SubProductsTransfer_ByProducts = new List<SubProductTransfer>();
                SubProductsTransfer_ByPresentationProducts = new List<SubProductTransfer>();
                IsSubsidiaryDestinationSelected = false;
                IsTransferPendingSelected = false;
                AllowEditTypeAndDate = false;
                // The draft label and combo are hidden for a new transfer;
                // GetIssueElectronicInvoice shows the combo again for drafts.
                lbTransferDraft.Visibility = TransferDraftId > 0 ? Visibility.Visible : Visibility.Hidden;
                cbTransferDraft.Visibility = TransferDraftId > 0 ? Visibility.Visible : Visibility.Hidden;
                dgSubProductsTransfer.ItemsSource = null;
                dgSubProductsTransfer.ItemsSource = SubProductsTransfer;
                // Starts the load chain and returns at its first await. Later steps run as replies
                // arrive, and a failure in any step shows a warning and ends the chain there.
                GetInfoProductsXMLBySubsidiaryId();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// First step of the load chain. The reply is JSON whose MessageType "1" means success;
        /// infoProducts then becomes the product catalog and the next step starts. Any other type
        /// shows the reply's Message and stops the chain.
        /// </summary>
        public async void GetInfoProductsXMLBySubsidiaryId()
        {
            try
            {
                // If the awaited call throws, the line after it is skipped, so the catch ends the
                // spinner instead and the grid is not left covered.
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await transferRepository.GetInfoProductsXMLBySubsidiaryId(Context.Subsidiary.Id.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var response = JObject.Parse(result);
                var resp = response["MessageType"].ToString();
                if (resp == "1")
                {
                    SubProductsTransfer_ByProducts = JsonConvert.DeserializeObject<List<SubProductTransfer>>(response["infoProducts"].ToString());
                    GetInfoPresentationProductsXMLBySubsidiaryId();
                }
                else
                {
                    Util.ShowWarning(response["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Second step: fills the presentation catalog from infoPresentationProducts, then moves on
        /// to the source warehouses.
        /// </summary>
        public async void GetInfoPresentationProductsXMLBySubsidiaryId()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await transferRepository.GetInfoPresentationProductsXMLBySubsidiaryId(Context.Subsidiary.Id.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var response = JObject.Parse(result);
                var resp = response["MessageType"].ToString();
                if (resp == "1")
                {
                    SubProductsTransfer_ByPresentationProducts = JsonConvert.DeserializeObject<List<SubProductTransfer>>(response["infoPresentationProducts"].ToString());
                    GetWarehouseSource();
                }
                else
                {
                    Util.ShowWarning(response["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Third step: source warehouses of the current subsidiary, kept in listWarehouseSource
        /// until the combos are filled two steps later.
        /// </summary>
        public async void GetWarehouseSource()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await inventoryRepository.GetWarehousesBySubsidiary(Context.Subsidiary.Id.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var response = JObject.Parse(result);
                var resp = response["MessageType"].ToString();
                if (resp == "1")
                {
                    listWarehouseSource = JsonConvert.DeserializeObject<List<Item>>(response["warehouses"].ToString());
                    GetSubsidiaryDestination();
                }
                else
                {
                    Util.ShowWarning(response["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Fourth step: subsidiaries that can receive transfers from the current one, kept in
        /// listSubsidiaryDestination; the two boolean arguments are fixed.
        /// </summary>
        public async void GetSubsidiaryDestination()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await transferRepository.GetTargetSubsidiariesBySourceSubsidiary(Context.Subsidiary.Id, false, true);
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var response = JObject.Parse(result);
                var resp = response["MessageType"].ToString();
                if (resp == "1")
                {
                    listSubsidiaryDestination = JsonConvert.DeserializeObject<List<Item>>(response["subsidiaries"].ToString());
                    GetIssueElectronicInvoice();
                }
                else
                {
                    Util.ShowWarning(response["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Last shared step: reads the invoicing flag and legal number, then binds all three
        /// location combos to the lists kept by the earlier steps. A new transfer ends with focus
        /// in the barcode box, and a draft goes on to the pending draft list.
        /// </summary>
        public async void GetIssueElectronicInvoice()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await transferRepository.IssueElectronicInvoice(Context.Subsidiary.Id.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var response = JObject.Parse(result);
                var resp = response["MessageType"].ToString();
                if (resp == "1")
                {
                    IsFE = response["issueElectronicInvoice"].ToString().ToLower() == "true";
                    SourceSubsidiaryRfc = response["legalNumberSubsidiary"].ToString();
                    if (IsFE)
                    {
                        chkIssueAnInvoice.IsChecked = true;
                        chkIssueAnInvoice.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // When invoicing is off, the checkbox is unchecked and its visibility is
                        // left unchanged.
                        chkIssueAnInvoice.IsChecked = false;
                    }
                    UtilWindowUC.FillComboBox(cbWarehouseSource,
                        listWarehouseSource);
                    UtilWindowUC.FillComboBox(cbSubsidiaryDestination,
                        listSubsidiaryDestination);
                    // The destination warehouse combo starts on an empty list;
                    // cbSubsidiaryDestination_SelectionChanged fills it once a subsidiary is
                    // chosen.
                    listWarehouseDestination = new List<Item>();
                    UtilWindowUC.FillComboBox(cbWarehouseDestination,
                        listWarehouseDestination);

                    if (TransferDraftId == 0)
                    {
                        txtBarCode.Focus();
                    }
                    else
                    {
                        listTransferPending = new List<Item>();
                        // The list is created empty so it is non-null before GetTransferPending
                        // fills it.
                        cbTransferDraft.Visibility = Visibility.Visible;
                        GetTransferPending();
                    }
                }
                else
                {
                    Util.ShowWarning(response["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Loads drafts in the PAR_SIN_ENVIAR status within the TransferFilters dates, written as
        /// yyyy-MM-dd, then selects one in cbTransferDraft and loads it. With a single status the
        /// joined string is just that value. In this window transferId is passed only by
        /// TransferInventory, after a posting.
        /// </summary>
        public async void GetTransferPending(string transferId = null)
        {
            try
            {
                var status = new string[1]
                {
                     Convert.ToString((byte)TransferStatus.PAR_SIN_ENVIAR)
                };
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await transferRepository.GetTransferDraft(Context.Subsidiary.Id.ToString(),
                                        TransferFilters.StartDate.ToString("yyyy-MM-dd"),
                                        TransferFilters.EndDate.ToString("yyyy-MM-dd"),
                                        string.Join(",", status));
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var response = JObject.Parse(result);
                var resp = response["MessageType"].ToString();
                if (resp == "1")
                {
                    listTransferPending = JsonConvert.DeserializeObject<List<Item>>(response["transferDraft"].ToString());
                    if (transferId != null)
                    {
                        if (listTransferPending.Count == 0)
                        {
                            // No drafts remain, so the posted transfer goes to its PDF;
                            // ExportTransferPDF closes this window once the PDF loads.
                            ExportTransferPDF(Context.Subsidiary.Id.ToString(), transferId);
                        }
                        else
                        {
                            // Drafts remain, so the first one becomes current; the combo below
                            // preselects it and its rows are loaded.
                            TransferDraftId = listTransferPending[0].Id;
                        }
                    }

                    // The last argument selects the entry whose value matches TransferDraftId as
                    // text, and GetTransferDraftById then reads that selection.
                    UtilWindowUC.FillComboBox(cbTransferDraft,
                        listTransferPending,
                        false,
                        "",
                        0,
                        TransferDraftId.ToString());
                    GetTransferDraftById();
                }
                else
                {
                    Util.ShowWarning(response["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Loads the draft chosen in cbTransferDraft into the form. The destination warehouse can
        /// be selected only after the warehouses of the draft's subsidiary are fetched. If that
        /// subsidiary differs from the current selection, the method changes the subsidiary combo
        /// and leaves the rest to its SelectionChanged handler; otherwise the rows are shown at
        /// once.
        /// </summary>
        public async void GetTransferDraftById()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await transferRepository.GetTransferDraftById(cbTransferDraft.SelectedValue.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var response = JObject.Parse(result);
                var resp = response["MessageType"].ToString();
                if (resp == "1")
                {
                    dpTransferDate.SelectedDate = Convert.ToDateTime(response["transferDate"].ToString());
                    // Up to ten decimals are kept and trailing zeros dropped, with the current
                    // culture's separators; for example, 15.2500 shows as 15.25 and 1234.5 as
                    // 1,234.5.
                    txtProfitMargin.Text = Convert.ToDecimal(response["profitMargin"].ToString()).ToString("#,##0.##########");
                    txtReason.Text = response["description"].ToString();
                    // The stored id arrives as text and is converted to Int64 to match the combo's
                    // values.
                    cbWarehouseSource.SelectedValue = Convert.ToInt64(response["sourceWarehouseId"].ToString());
                    WarehouseDestinationId = response["targetWarehouseId"].ToString();
                    SubProductsTransferDraft = JsonConvert.DeserializeObject<List<SubProductTransfer>>(response["subProductsTransfer"].ToString());
                    if (response["targetSubsidiaryId"].ToString() != cbSubsidiaryDestination.SelectedValue.ToString())
                    {
                        // Setting SelectedValue below raises the subsidiary combo's
                        // SelectionChanged. Its warehouse load sees this flag, preselects
                        // WarehouseDestinationId and then swaps in the draft rows.
                        SetWarehouseDestinationIdFromDraft = true;
                        cbSubsidiaryDestination.SelectedValue = Convert.ToInt64(response["targetSubsidiaryId"].ToString());
                    }
                    else
                    {
                        SetWarehouseDestinationIdFromDraft = false;
                        // Both properties now refer to the same list, so later scans also change
                        // SubProductsTransferDraft.
                        SubProductsTransfer = SubProductsTransferDraft;
                        ReloadGrid();
                    }
                }
                else
                {
                    Util.ShowWarning(response["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Opens the row editor for the selected row without blocking, passing the source warehouse
        /// id, the destination subsidiary id and the whole row list. Window_Activated rebinds the
        /// grid when focus returns here, which brings its edits into view.
        /// </summary>
        private void btnEditQuantity_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SubProductTransfer subProductTransferSelected = null;
                if (dgSubProductsTransfer.SelectedItem == null)
                {
                    return;
                }

                subProductTransferSelected = (SubProductTransfer)dgSubProductsTransfer.SelectedItem;

                // The row is found again by SubProductId, BarCodePresentation and PresentationId,
                // so rows of one product that differ only in presentation are told apart.
                SubProductTransferDetail subProductTransferDetail = new SubProductTransferDetail(SubProductsTransfer.Where(c => c.SubProductId == subProductTransferSelected.SubProductId &&
                                                                                                 c.BarCodePresentation == subProductTransferSelected.BarCodePresentation &&
                                                                                                 c.PresentationId == subProductTransferSelected.PresentationId).FirstOrDefault(),
                                                                                                 cbWarehouseSource.SelectedValue.ToString(),
                                                                                                 cbSubsidiaryDestination.SelectedValue.ToString(),
                                                                                                 SubProductsTransfer);
                subProductTransferDetail.Show();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Final posting. Checks run in order and stop at the first failure: source warehouse,
        /// destination subsidiary and destination warehouse (value "0" when unselected), reason,
        /// date, margin, and at least one row.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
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

                if (cbWarehouseDestination.SelectedValue.ToString() == "0")
                {
                    Util.ShowWarning("Debe seleccionar un almacén destino, favor de revisar.", parent);
                    return;
                }

                if (string.IsNullOrEmpty(txtReason.Text.Trim()))
                {
                    Util.ShowWarning("Debe capturar el Motivo, favor de revisar.", parent);
                    return;
                }

                DateTime dateTransfer;
                // A null SelectedDate becomes an empty string through Convert.ToString, which
                // TryParse rejects.
                if(!DateTime.TryParse(Convert.ToString(dpTransferDate.SelectedDate), out dateTransfer))
                {
                    Util.ShowWarning("Fecha de transferencia incorrecta, favor de revisar.", parent);
                    return;
                }
                // Only the date part is compared, so today passes at any hour and yesterday does
                // not.
                if (Convert.ToDateTime(dpTransferDate.SelectedDate).Date < DateTime.Now.Date)
                {
                    Util.ShowWarning("Debe seleccionar una fecha de transferencia mayor o igual al día actual, favor de revisar.", parent);
                    return;
                }

                if (string.IsNullOrEmpty(txtProfitMargin.Text.Trim()))
                {
                    Util.ShowWarning("Debe capturar el Margen de utilidad (%), favor de revisar.", parent);
                    return;
                }
                decimal profitMargin;
                if (!decimal.TryParse(txtProfitMargin.Text.Trim(), out profitMargin))
                {
                    Util.ShowWarning("Debe indicar un valor numérico para el Margen de utilidad (%), favor de revisar.", parent);
                    return;
                }
                // A margin of 100 or more is rejected; for example, 99.99 passes and 100 fails.
                if (profitMargin >= 100)
                {
                    Util.ShowWarning("Debe indicar un valor menor a 100 para el Margen de utilidad (%), favor de revisar.", parent);
                    return;
                }

                if (SubProductsTransfer.Count == 0)
                {
                    Util.ShowWarning("Debe cargar al menos un producto, favor de revisar", parent);
                    return;
                }

                // With invoicing on and the box checked, posting is left to
                // IssueElectronicInvoiceDetail, which receives the same values the direct post
                // sends; this window stays open.
                if (IsFE && Convert.ToBoolean(chkIssueAnInvoice.IsChecked))
                {
                    var issueElectronicInvoice = new IssueElectronicInvoiceDetail(SubProductsTransfer,
                                                                                  SourceSubsidiaryRfc,
                                                                                  cbWarehouseSource.SelectedValue.ToString(),
                                                                                  cbSubsidiaryDestination.SelectedValue.ToString(),
                                                                                  cbSubsidiaryDestination.Text,
                                                                                  cbWarehouseDestination.SelectedValue.ToString(),
                                                                                  Convert.ToDateTime(dpTransferDate.SelectedDate).ToString("yyyy-MM-dd"),
                                                                                  Convert.ToString((byte)TransferType.TRANSPIEZAS),
                                                                                  txtProfitMargin.Text.Trim(),
                                                                                  txtReason.Text.Trim(),
                                                                                  chkIssueAnInvoice.IsChecked.ToString(),
                                                                                  TransferDraftId.ToString());
                    issueElectronicInvoice.Show();
                }
                else
                {
                    // The confirmation shows the summed Quantity of all rows, so rows of 3 and 2
                    // read as 5, and it shows today's date, not dpTransferDate.
                    bool? result = new Message_Window("Estás seguro que deseas realizar la transferencia de " + SubProductsTransfer.Sum(c => c.Quantity).ToString() + " productos desde la sucursal " + Context.Subsidiary.Name + " a la sucursal " + cbSubsidiaryDestination.Text + " ? " + Environment.NewLine + Environment.NewLine + "El movimiento quedará registrado con el usuario " + Context.User.Name + " , con fecha de: " + DateTime.Now.Date.ToString("yyyy-MM-dd"), MessageType.INFORMATION, parent)
                    {
                        Height = 350,
                        Width = 600,
                    }.ShowDialog();

                    if (result == true)
                    {
                        // TransferInventory returns at its first await; the rest of its work runs
                        // when the server replies.
                        TransferInventory();
                    }
                }
            }

            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Posts the transfer with the grid rows serialized twice: once through
        /// UtilWindowUC.GetBodies and once as they are. A "1" reply resets the form and moves on to
        /// the PDF or the next draft. A "2" reply returns the rows marked by the server, and any
        /// other type shows its message.
        /// </summary>
        public async void TransferInventory()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await transferRepository.TransferInventory(Context.Subsidiary.Id.ToString(),
                                                                        cbWarehouseSource.SelectedValue.ToString(),
                                                                        cbSubsidiaryDestination.SelectedValue.ToString(),
                                                                        cbWarehouseDestination.SelectedValue.ToString(),
                                                                        Convert.ToDateTime(dpTransferDate.SelectedDate).ToString("yyyy-MM-dd"),
                                                                        Convert.ToString((byte)TransferType.TRANSPIEZAS),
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
                var response = JObject.Parse(result);
                var resp = response["MessageType"].ToString();
                if (resp == "1")
                {
                    SubProductsTransfer.Clear();
                    // Each combo goes back to index 0. Changing the subsidiary index this way can
                    // raise its SelectionChanged handler, which rebuilds the destination warehouse
                    // combo.
                    cbWarehouseSource.SelectedIndex = 0;
                    cbSubsidiaryDestination.SelectedIndex = 0;
                    cbWarehouseDestination.SelectedIndex = 0;
                    txtReason.Text = "";
                    txtProfitMargin.Text = "0";
                    dpTransferDate.SelectedDate = DateTime.Now.Date;
                    if (IsFE)
                    {
                        chkIssueAnInvoice.IsChecked = true;
                    }
                    // The list was cleared in place, so the grid is unbound here; a later
                    // ReloadGrid binds it again.
                    dgSubProductsTransfer.ItemsSource = null;
                    txtBarCode.Text = "";
                    // The server's success message is shown before the move to the PDF or the next
                    // draft below.
                    Util.ShowWarning(response["Message"].ToString(), parent);

                    #region
                    // A new transfer (a draft saved here loads no pending list), or the last pending draft, goes straight to the PDF. The PDF
                    // window then closes this one. When several drafts were pending, the list is
                    // reloaded first, so the next draft can be worked on or the PDF shown if none
                    // remain.
                    if (TransferDraftId == 0 || listTransferPending == null || listTransferPending.Count == 1)
                    {
                        ExportTransferPDF(Context.Subsidiary.Id.ToString(), response["Id"].ToString());
                    }
                    else if (listTransferPending != null && listTransferPending.Count > 1)
                    {
                        GetTransferPending(response["Id"].ToString());
                    }
                    #endregion
                }
                else if (resp == "2")
                {
                    // On "2" the server returns the full row list with IsNotEnoughInventory set
                    // per row. It replaces the local list so the grid can show which rows lack
                    // stock.
                    SubProductsTransfer = JsonConvert.DeserializeObject<List<SubProductTransfer>>(response["subProductTransfer"].ToString());
                    ReloadGrid();
                    if (SubProductsTransfer.Where(c => c.IsNotEnoughInventory).ToList().Count > 0)
                    {
                        Util.ShowWarning("No existe suficiente inventario en algún(os) producto(s), favor de revisar.", parent);
                    }
                }
                else
                {
                    Util.ShowWarning(response["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Fetches the transfer PDF as FileStream, whose base64 text Newtonsoft turns into bytes,
        /// and opens it in PdfViewer with the transfer list's filters. It then closes this window,
        /// so a successful call ends this window for any caller.
        /// </summary>
        public async void ExportTransferPDF(string subsidiaryId, string transferId)
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await transferRepository.ExportTransferPDF(subsidiaryId, transferId);
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var response = JObject.Parse(result);
                var resp = response["MessageType"].ToString();
                if (resp == "1")
                {
                    PdfViewer pdfViewer = new PdfViewer(response["FileStream"].ToObject<byte[]>(), 
                                                     Backend.Constants.WPF.Window.Transferencias,
                                                     TransferFilters,
                                                     true);
                    pdfViewer.Show();
                    Close();
                }
                else
                {
                    Util.ShowWarning(response["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Only the Return key starts a lookup. On any exception the typed text is cleared before
        /// the warning.
        /// </summary>
        private void txtBarCode_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key.Equals(Key.Return))
                {
                    SearchBarCode((TextBox)sender);
                }
            }
            catch (Exception ex)
            {
                ((TextBox)sender).Text = "";
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Turns one scanned string into a row change. A string that starts with the configured
        /// prefix (case ignored) and has one of the two composite lengths is split into internal
        /// code, batch and optional quantity. Any other string is tried as a presentation barcode,
        /// then as an internal code, with an empty batch. Rows already in the grid are updated in
        /// place; otherwise a new row is built from a catalog.
        /// </summary>
        private void SearchBarCode(TextBox controlBarCode)
        {
            string barCodeData = controlBarCode.Text.Trim();
            try
            {
                string BC_PrefixBarCode = Context.PO_PrefixBarCode;
                short BC_StartPositionInternalCode = Context.PO_StartPositionInternalCode,
                      BC_LengthInternalCode = Context.PO_LengthInternalCode,
                      BC_StartPositionBatch = Context.PO_StartPositionBatch,
                      BC_LengthBatch = Context.PO_LengthBatch,
                      BC_StartPositionQty = Context.PO_StartPositionQtyInBarCode,
                      BC_LengthQty = Context.PO_LengthQtyInBarCode;
                string codigoInternoScanner = string.Empty, lote = string.Empty, codigoBarraPresentacion = string.Empty;
                int scanQty = 1;

                // Example with prefix length 2, internal code 6, batch 4 and quantity 3:
                // lengthNotQtyBarCode is 12, and lengthFullBarCode is 15 when quantities are
                // included, otherwise 12.
                int lengthNotQtyBarCode = (BC_PrefixBarCode.Length + BC_LengthInternalCode + BC_LengthBatch),
                    lengthFullBarCode = Context.PO_IncludeQtyInBarCode ? (lengthNotQtyBarCode + BC_LengthQty) : lengthNotQtyBarCode;

                SubProductTransfer subProductTransferScanned = null;
                // In that example, a prefixed scan of 13 characters matches neither length and
                // falls to the plain barcode branch.
                if (!string.IsNullOrEmpty(BC_PrefixBarCode) && barCodeData.ToLower().StartsWith(BC_PrefixBarCode.ToLower()) &&
                    (barCodeData.Length == lengthNotQtyBarCode || barCodeData.Length == lengthFullBarCode))
                {
                    codigoInternoScanner = barCodeData.Substring(BC_StartPositionInternalCode, BC_LengthInternalCode);
                    lote = barCodeData.Substring(BC_StartPositionBatch, BC_LengthBatch);
                    // The quantity is read only when the scan ends exactly where the quantity
                    // field ends; for example, start 12 plus length 3 equals a 15-character scan,
                    // while a 12-character scan keeps the quantity at 1. Digits that fail to parse
                    // leave scanQty at 0, which ProcessSubProductTransfer raises to 1.
                    if (Context.PO_IncludeQtyInBarCode && BC_LengthQty > 0 && barCodeData.Length == (BC_StartPositionQty + BC_LengthQty))
                    {
                        int.TryParse(barCodeData.Substring(BC_StartPositionQty, BC_LengthQty), out scanQty);
                    }
                    // A composite scan matches grid rows by internal code, ignoring case, and only
                    // rows whose ItemSelected.Id is 0.
                    subProductTransferScanned = SubProductsTransfer.Where(c => codigoInternoScanner.ToLower() == c.InternalCode.ToLower() && c.ItemSelected.Id == 0).FirstOrDefault();
                }
                else
                {
                    codigoBarraPresentacion = barCodeData;
                    lote = "";
                    // The presentation barcode comparison is exact and case-sensitive; the
                    // fallback below compares internal codes ignoring case.
                    subProductTransferScanned = SubProductsTransfer.Where(c => c.BarCodePresentation == codigoBarraPresentacion).FirstOrDefault();
                    if (subProductTransferScanned == null)
                    {
                        subProductTransferScanned = SubProductsTransfer.Where(c => codigoBarraPresentacion.ToLower() == c.InternalCode.ToLower() && c.ItemSelected.Id == 0).FirstOrDefault();
                    }
                }

                if (subProductTransferScanned != null)
                {
                    // Passing exists as true keeps the row from being appended a second time.
                    ProcessSubProductTransfer(subProductTransferScanned, lote, subProductTransferScanned.ItemSelected.Id, scanQty, true);
                }
                else
                {
                    //obtener producto por codigo de barras de presentacion
                    if (!string.IsNullOrEmpty(codigoBarraPresentacion))
                    {
                        // Only a plain scan sets codigoBarraPresentacion. A composite scan skips
                        // the presentation catalog and goes straight to the product catalog with
                        // its parsed internal code.
                        var subProductByBarCodePres = SubProductsTransfer_ByPresentationProducts
                            .Where(c => c.BarCodePresentation == codigoBarraPresentacion).FirstOrDefault();
                        if (subProductByBarCodePres != null)
                        {
                            // The new row keeps the presentation barcode and PresentationId, so
                            // the next scan of the same barcode updates it through the exact
                            // barcode match above.
                            subProductTransferScanned = new SubProductTransfer
                            {
                                SubProductId = subProductByBarCodePres.SubProductId,
                                InternalCode = subProductByBarCodePres.InternalCode,
                                Name = subProductByBarCodePres.Name,
                                UnitOfMeasureId = subProductByBarCodePres.UnitOfMeasureId,
                                ContentUnits = subProductByBarCodePres.ContentUnits,
                                UnitOfMeasure = subProductByBarCodePres.UnitOfMeasure,
                                CedisCost = subProductByBarCodePres.CedisCost,
                                PresentationName = subProductByBarCodePres.PresentationName,
                                BarCodePresentation = subProductByBarCodePres.BarCodePresentation,
                                Items = subProductByBarCodePres.Items,
                                ItemSelected = subProductByBarCodePres.ItemSelected,
                                PresentationId = subProductByBarCodePres.PresentationId
                            };
                        }
                        else
                        {
                            // A plain scan missing from the presentation catalog is retried below
                            // as an internal code.
                            codigoInternoScanner = codigoBarraPresentacion;
                            codigoBarraPresentacion = string.Empty;
                        }
                    }

                    //obtener producto por codigo de barras interno
                    if (subProductTransferScanned == null)
                    {
                        var subProductByBarCodeInProd = SubProductsTransfer_ByProducts.
                            Where(c => codigoInternoScanner.ToLower() == c.InternalCode.ToLower() && c.ItemSelected.Id == 0).FirstOrDefault();
                        if (subProductByBarCodeInProd != null)
                        {
                            // The new row has PresentationId 0 and no presentation barcode, and it
                            // keeps the catalog's ItemSelected. A later scan of the same code
                            // therefore finds it in the grid through the internal code match.
                            subProductTransferScanned = new SubProductTransfer
                            {
                                SubProductId = subProductByBarCodeInProd.SubProductId,
                                InternalCode = subProductByBarCodeInProd.InternalCode,
                                Name = subProductByBarCodeInProd.Name,
                                UnitOfMeasureId = subProductByBarCodeInProd.UnitOfMeasureId,
                                ContentUnits = subProductByBarCodeInProd.ContentUnits,
                                UnitOfMeasure = subProductByBarCodeInProd.UnitOfMeasure,
                                CedisCost = subProductByBarCodeInProd.CedisCost,
                                PresentationName = subProductByBarCodeInProd.PresentationName,
                                Items = subProductByBarCodeInProd.Items,
                                ItemSelected = subProductByBarCodeInProd.ItemSelected,
                                PresentationId = 0
                            };
                        }
                    }

                    //Validacion de Productos
                    if (subProductTransferScanned == null)
                    {
                        // Not found anywhere: an error sound plays, a warning names the current
                        // subsidiary, and the barcode box is cleared.
                        UtilWindowUC.Alert("scannerIncorrecto");
                        Util.ShowWarning(string.Format("Producto no encontrado en la sucursal ({0}), favor de revisar.", Context.Subsidiary.Name), parent);
                        ResetBarCode();
                    }
                    else
                    {
                        // exists defaults to false here, so the new row is appended to the grid
                        // list.
                        ProcessSubProductTransfer(subProductTransferScanned, lote, subProductTransferScanned.ItemSelected.Id, scanQty);
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // A composite scan whose configured positions run past the string end makes
                // Substring throw. It is reported as a malformed composite barcode, not as a
                // generic error.
                UtilWindowUC.Alert("scannerIncorrecto");
                Util.ShowWarning(string.Format("El Código de Barras compuesto {0} es incorrecto, favor de revisar.", barCodeData), parent);
                ResetBarCode();
            }
            catch (Exception)
            {
                // Other exceptions go up to txtBarCode_KeyDown, which clears the box and shows the
                // warning.
                throw;
            }
        }

        /// <summary>
        /// Asks the server whether the barcode names a product. An empty ProductId moves the value
        /// into internalCode before the presentation lookup, the same fallback SearchBarCode
        /// applies locally.
        /// </summary>
        private async void ValidateProductByBarCode(string internalCode,
                                                    string barCode,
                                                    string batch,
                                                    int qty,
                                                    TextBox controlBarCode)
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await transferRepository.GetProductByBarCode(Context.Subsidiary.Id.ToString(),
                                                barCode);
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var response = JObject.Parse(result);
                var resp = response["MessageType"].ToString();
                if (resp == "1")
                {
                    if (string.IsNullOrEmpty(response["ProductId"].ToString()))
                    {
                        internalCode = barCode;
                        barCode = string.Empty;
                    }
                    GetProductPresentationToTransfer(internalCode, barCode, batch, qty, controlBarCode);
                }
                else
                {
                    Util.ShowWarning(response["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
        /// <summary>
        /// Fetches one row for the given internal code or presentation barcode from the server and
        /// passes it to ProcessSubProductTransfer as a new row. A failed reply plays the error
        /// sound and clears the barcode box.
        /// </summary>
        public async void GetProductPresentationToTransfer(string internalCode, string barCode, string batch, int qty, TextBox controlBarCode)
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await transferRepository.GetProductPresentationToTransfer(Context.Subsidiary.Id.ToString(),
                                                                                            internalCode,
                                                                                            barCode);
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var response = JObject.Parse(result);
                var resp = response["MessageType"].ToString();
                if (resp == "1")
                {
                    var subProductTransfer = JsonConvert.DeserializeObject<SubProductTransfer>(response["subProductTransfer"].ToString());
                    ProcessSubProductTransfer(subProductTransfer, batch, subProductTransfer.ItemSelected.Id, qty);
                }
                else
                {
                    UtilWindowUC.Alert("scannerIncorrecto");
                    Util.ShowWarning(response["Message"].ToString(), parent);
                    ResetBarCode();
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Adds qty, never less than 1, to a row and to the matching batch on that row. Batches are
        /// matched ignoring case: scanning batch "L01" and then "l01" gives Quantity 2 and one
        /// batch with QuantityProduced 2 under the first spelling. Every caller passes
        /// ItemSelected.Id as presentationId, and it is stored only on new batches.
        /// </summary>
        private void ProcessSubProductTransfer(SubProductTransfer subProductTransfer, string batch, long presentationId, int qty, bool exists = false)
        {
            try
            {
                if (qty <= 0)
                {
                    qty = 1;
                }
                subProductTransfer.Quantity += qty;
                // Plain scans carry an empty batch, so repeated plain scans of one row add up on a
                // single batch with an empty name.
                if (subProductTransfer.Batches.Count == 0 ||
                    subProductTransfer.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault() == null)
                {
                    subProductTransfer.Batches.Add(new DetailBatch
                    {
                        Batch = batch,
                        QuantityProduced = qty,
                        Units = subProductTransfer.ContentUnits,
                        PresentationId = presentationId,
                        UnitOfMeasure = subProductTransfer.UnitOfMeasure,
                        PresentationName = subProductTransfer.PresentationName,
                        SubProductId = subProductTransfer.SubProductId
                    });
                }
                else
                {
                    subProductTransfer.Batches.Where(c => c.Batch.ToLower() == batch.ToLower()).FirstOrDefault().QuantityProduced += qty;
                }

                if (!exists)
                {
                    SubProductsTransfer.Add(subProductTransfer);
                }

                // Each successful scan plays a beep and rebinds the grid; ReloadGrid also clears
                // and refocuses the barcode box for the next scan.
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
        /// List&lt;T&gt; raises no change notifications, so the grid is unbound and rebound to show
        /// edits; the barcode box is cleared as part of this.
        /// </summary>
        private void ReloadGrid()
        {
            dgSubProductsTransfer.ItemsSource = null;
            dgSubProductsTransfer.ItemsSource = SubProductsTransfer;
            ResetBarCode();
        }

        /// <summary>
        /// Items are KeyValuePair&lt;long, string&gt; with key 0 as the unselected entry. Picking
        /// that entry leaves only a "Sin Seleccionar" placeholder and makes no server call; any
        /// other key loads that subsidiary's warehouses.
        /// </summary>
        private void cbSubsidiaryDestination_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (IsSubsidiaryDestinationSelected == false)
                {
                    IsSubsidiaryDestinationSelected = true;
                    return;
                }
                // The combo's items and the backing list are both emptied first, so no warehouse
                // of the previous subsidiary stays selectable while the new ones load.
                cbWarehouseDestination.Items.Clear();
                listWarehouseDestination.Clear();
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
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Loads the warehouses of the chosen destination subsidiary. In draft mode the fill adds a
        /// "Sin Seleccionar" entry at value 0 and preselects WarehouseDestinationId. It then shows
        /// the draft rows and clears the flag, so later subsidiary changes fill the combo normally.
        /// </summary>
        public async void GetWarehouseDestination(long subsidiaryDestinationId)
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await inventoryRepository.GetWarehousesBySubsidiary(subsidiaryDestinationId.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var response = JObject.Parse(result);
                var resp = response["MessageType"].ToString();
                if (resp == "1")
                {
                    listWarehouseDestination = JsonConvert.DeserializeObject<List<Item>>(response["warehouses"].ToString());
                    if (!SetWarehouseDestinationIdFromDraft)
                    {
                        UtilWindowUC.FillComboBox(cbWarehouseDestination,
                        listWarehouseDestination);
                    }
                    else
                    {
                        UtilWindowUC.FillComboBox(cbWarehouseDestination,
                        listWarehouseDestination,
                        true,
                        "Sin Seleccionar",
                        0,
                        WarehouseDestinationId);
                        SetWarehouseDestinationIdFromDraft = false;
                        SubProductsTransfer = SubProductsTransferDraft;
                        ReloadGrid();
                    }
                }
                else
                {
                    Util.ShowWarning(response["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Cancelling needs confirmation, then reopens the transfer list with the same filters and
        /// closes this window; rows that were not saved are dropped.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Message_Window window = new Message_Window("Estás seguro que deseas cancelar la creación de la transferencia?", MessageType.INFORMATION, parent);
            bool? result = window.ShowDialog();
            if (result != true)
            {
                return;
            }
            Transfers transfers = new Transfers();
            transfers.TransferFilters = TransferFilters;
            transfers.Show();
            Close();
        }

        /// <summary>
        /// Runs each time this window regains focus, including after the row editor or a dialog
        /// closes. The rebind shows edits made there and also clears the barcode box.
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

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's DataContext is the grid row it sits in.
                RemoveSubProductTransfer(((Button)sender).DataContext as SubProductTransfer, false);
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnRemoveFE_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Removes the clicked row like btnRemove_Click, passing true as the second
                // argument.
                RemoveSubProductTransfer(((Button)sender).DataContext as SubProductTransfer, true);
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Asks for confirmation, then drops the row from SubProductsTransfer with List.Remove and
        /// rebinds. The catalog lists are not touched, so the product can be scanned in again.
        /// </summary>
        private void RemoveSubProductTransfer(SubProductTransfer subProductTransferSelected, bool isFromFE)
        {
            try
            {
                bool? result = new Message_Window("Estás seguro que deseas eliminar el producto de la lista?", MessageType.INFORMATION, parent).ShowDialog();
                if (result == true)
                {
                    SubProductsTransfer.Remove(subProductTransferSelected);
                    ReloadGrid();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Needs a source warehouse, a destination subsidiary and at least one row; the destination
        /// warehouse is not checked here.
        /// </summary>
        private void btnValidateStock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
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

        /// <summary>
        /// Sends all rows with the source warehouse, the current subsidiary and the destination
        /// subsidiary. On success the server's copy replaces the list, and any row flagged
        /// IsNotEnoughInventory triggers one combined warning.
        /// </summary>
        public async void ValidateStockByProducts()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await transferRepository.ValidateStockByProducts(JsonConvert.SerializeObject(SubProductsTransfer),
                                                                                 cbWarehouseSource.SelectedValue.ToString(),
                                                                                 Context.Subsidiary.Id.ToString(),
                                                                                 cbSubsidiaryDestination.SelectedValue.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                var response = JObject.Parse(result);
                var resp = response["MessageType"].ToString();
                if (resp == "1")
                {
                    SubProductsTransfer = JsonConvert.DeserializeObject<List<SubProductTransfer>>(response["subProductTransfer"].ToString());
                    ReloadGrid();
                    if (SubProductsTransfer.Where(c => c.IsNotEnoughInventory).ToList().Count > 0)
                    {
                        Util.ShowWarning("No existe suficiente inventario en algún(os) producto(s), favor de revisar.", parent);
                    }
                }
                else
                {
                    UtilWindowUC.Alert("scannerIncorrecto");
                    Util.ShowWarning(response["Message"].ToString(), parent);
                    ResetBarCode();
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Saves the form as a draft under the current TransferDraftId, which is 0 for a new one.
        /// After success a new draft adopts the returned Id and AllowEditTypeAndDate turns true, so
        /// the next save goes under that Id.
        /// </summary>
        public async void SaveTransferInventory()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string result = await transferRepository.SaveTransferInventory(TransferDraftId.ToString(),
                                                                        Context.Subsidiary.Id.ToString(),
                                                                        cbWarehouseSource.SelectedValue.ToString(),
                                                                        cbSubsidiaryDestination.SelectedValue.ToString(),
                                                                        cbWarehouseDestination.SelectedValue.ToString(),
                                                                        Convert.ToDateTime(dpTransferDate.SelectedDate).ToString("yyyy-MM-dd"),
                                                                        Convert.ToString((byte)TransferType.TRANSPIEZAS),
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
                var response = JObject.Parse(result);
                var resp = response["MessageType"].ToString();
                if (resp == "1")
                {
                    Util.ShowWarning(response["Message"].ToString(), parent);
                    if (TransferDraftId == 0)
                    {
                        TransferDraftId = Convert.ToInt64(response["Id"].ToString());
                        AllowEditTypeAndDate = true;
                    }

                    // With a pending list of zero or one entries, the window returns to the
                    // transfer list; with more, it stays so the next draft can be picked. For a
                    // new transfer the list is null, so the window stays open on the saved draft.
                    if (listTransferPending != null && listTransferPending.Count < 2)
                    {
                        Transfers transfers = new Transfers();
                        transfers.TransferFilters = TransferFilters;
                        transfers.Show();
                        Close();
                    }
                }
                else
                {
                    Util.ShowWarning(response["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Picking another pending draft replaces TransferDraftId and reloads the form from it; a
        /// null SelectedValue is ignored.
        /// </summary>
        private void cbTransferDraft_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (IsTransferPendingSelected == false)
                {
                    IsTransferPendingSelected = true;
                    return;
                }

                if(cbTransferDraft.SelectedValue != null)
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

        /// <summary>
        /// Draft checks follow btnSave_Click with two differences. The date is checked only while
        /// TransferDraftId is 0, so an existing draft can keep a past date, and the margin is
        /// checked before the reason.
        /// </summary>
        private void btnDraft_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Convert.ToInt64 turns a null SelectedValue into 0, so an empty combo reads as
                // unselected.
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

                if(TransferDraftId == 0)
                {
                    DateTime dateTransfer;
                    if (!DateTime.TryParse(Convert.ToString(dpTransferDate.SelectedDate), out dateTransfer))
                    {
                        Util.ShowWarning("Fecha de transferencia incorrecta, favor de revisar.", parent);
                        return;
                    }
                    if (Convert.ToDateTime(dpTransferDate.SelectedDate).Date < DateTime.Now.Date)
                    {
                        Util.ShowWarning("Debe seleccionar una fecha de transferencia mayor o igual al día actual, favor de revisar.", parent);
                        return;
                    }
                }

                if (string.IsNullOrEmpty(txtProfitMargin.Text.Trim()))
                {
                    Util.ShowWarning("Debe capturar el Margen de utilidad (%), favor de revisar.", parent);
                    return;
                }
                decimal profitMargin;
                if (!decimal.TryParse(txtProfitMargin.Text.Trim(), out profitMargin))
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
        #endregion
    }
}
