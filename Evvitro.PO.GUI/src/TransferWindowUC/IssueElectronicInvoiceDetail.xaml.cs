/*
 * Confirms an inventory transfer between subsidiaries and gathers the electronic invoice terms
 * that go with it. The constructor takes the transfer already chosen elsewhere. On load, three
 * server requests run in a chain: payment forms, then CFDI uses with a default, then accounts.
 * Each step starts the next only when its JSON reply has MessageType "1", and the last step fills
 * the combo boxes. Picking an account loads its subaccounts, and Save asks for confirmation before
 * posting the stored transfer values with the combo selections, closing the window once the server
 * accepts.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALVEVEL.Common;
using RALVEVEL.Common.Windows;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.ElectronicInvoice;
using Evvitro.PO.Backend.Entities.Inventory;
using Evvitro.PO.Backend.Entities.Transfers;
using ExceptionManagement = RALVEVEL.Common.ExceptionManagement;
using Body = Evvitro.PO.Backend.Entities.Inventory.Body;

namespace Evvitro.PO.GUI.TransferWindowUC
{
    /// <summary>
    /// Interaction logic for IssueElectronicInvoiceDetail.xaml
    /// </summary>
    public partial class IssueElectronicInvoiceDetail : Window
    {
        /// <summary>
        /// Backing field for the lazily created repository; it stays null until first read unless a
        /// repository is assigned through the setter.
        /// </summary>
        private Backend.Repositories.TransferRepository _transferRepository;
        /// <summary>
        /// Every server call in this window goes through this property, so an instance set before
        /// loading replaces the default one for all of them.
        /// </summary>
        public Backend.Repositories.TransferRepository transferRepository
        {
            get
            {
                if (_transferRepository == null)
                {
                    _transferRepository = new Backend.Repositories.TransferRepository();
                }
                return _transferRepository;
            }
            set
            {
                _transferRepository = value;
            }
        }

        /// <summary>
        /// Filled by GetPaymentMethods but bound to cbFormOfPayment only later, in
        /// GetAccountListBySubsidiary, once all three lookups have succeeded.
        /// </summary>
        public List<Item> listFormOfPayment { get; set; }
        public List<cfdiReason> listReceiverCfdiUse { get; set; }
        /// <summary>
        /// Code taken from the server's defaultCfdiReason field; it is matched against
        /// cfdiReason.code after the CFDI-use combo is filled.
        /// </summary>
        public string DefaultReceiverCfdiUse { get; set; }
        public List<Item> listAccount { get; set; }
        /// <summary>
        /// Replaced on every account change; GetSubAccountByAccountId empties it first, so a failed
        /// lookup leaves no subaccounts from the previous account.
        /// </summary>
        public List<Item> listSubAccount { get; set; }

        public List<Item> listWarehouseSource { get; set; }
        public List<Item> listSubsidiaryDestination { get; set; }
        public List<Item> listWarehouseDestination { get; set; }
        /// <summary>
        /// Products and their batches being moved; their Quantity total feeds the confirmation
        /// text, and the list is sent serialized with the transfer.
        /// </summary>
        public List<SubProductTransfer> SubProductsTransfer { get; set; }
        public string SourceSubsidiaryRfc { get; set; }
        /// <summary>
        /// These values come in through the constructor and are forwarded unchanged to
        /// TransferInventory; no code in this window edits them.
        /// </summary>
        public string WarehouseSourceIdSelected { get; set; }
        public string SubsidiaryDestinationIdSelected { get; set; }
        public string SubsidiaryDestinationItemSelected { get; set; }
        public string WarehouseDestinationIdSelected { get; set; }
        public string TransferDateSelected { get; set; }
        public string TransferTypeId { get; set; }
        public string ProfitMargin { get; set; }
        public string Reason { get; set; }
        /// <summary>
        /// Read with Convert.ToBoolean, so it must hold "True" or "False" in any case, or null,
        /// which counts as false; other text throws and ends up as a warning.
        /// </summary>
        public string IssueAnInvoiceIsChecked { get; set; }
        /// <summary>
        /// Receives the constructor's transferPendingId argument and is sent as the last argument
        /// of the transfer request.
        /// </summary>
        public string TransferDraftId { get; set; }


        Window _parent;
        /// <summary>
        /// Owner for the warning and confirmation dialogs; resolved once with Window.GetWindow and
        /// cached in _parent.
        /// </summary>
        private Window parent { get { if (this._parent == null) { this._parent = Window.GetWindow(this); } return this._parent; } set { _parent = value; } }

        /// <summary>
        /// Stores the transfer chosen before this window opened, then builds the XAML; no server
        /// request is made until Window_Loaded.
        /// </summary>
        public IssueElectronicInvoiceDetail(List<SubProductTransfer> subProductsTransfer, string sourceSubsidiaryRfc, string warehouseSourceIdSelected, string subsidiaryDestinationIdSelected, string subsidiaryDestinationItemSelected, string warehouseDestinationIdSelected, string transferDateSelected, string transferTypeId, string profitMargin, string reason, string issueAnInvoiceIsChecked, string transferPendingId)
        {
            this.SubProductsTransfer = subProductsTransfer;
            this.SourceSubsidiaryRfc = sourceSubsidiaryRfc;
            this.WarehouseSourceIdSelected = warehouseSourceIdSelected;
            this.SubsidiaryDestinationIdSelected = subsidiaryDestinationIdSelected;
            this.SubsidiaryDestinationItemSelected = subsidiaryDestinationItemSelected;
            this.WarehouseDestinationIdSelected = warehouseDestinationIdSelected;
            this.TransferDateSelected = transferDateSelected;
            this.TransferTypeId = transferTypeId;
            this.ProfitMargin = profitMargin;
            this.Reason = reason;
            this.IssueAnInvoiceIsChecked = issueAnInvoiceIsChecked;
            this.TransferDraftId = transferPendingId;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Shows the signed-in user and current subsidiary, then starts the lookup chain.
                // GetPaymentMethods has its own catch, so this one is for the top-bar step.
                Util.SetInformationTopBar(this.TopBar, Backend.Context.User.Name, Backend.Context.Subsidiary.Name);
                GetPaymentMethods();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The count is the sum of Quantity over all products, e.g. quantities 3 and 5 give
                // 8; the date shown is today's, not TransferDateSelected.
                string message = $"Estás seguro que deseas realizar la transferencia de {SubProductsTransfer.Sum(c => c.Quantity)} productos desde la sucursal {Backend.Context.Subsidiary.Name} a la sucursal {this.SubsidiaryDestinationItemSelected} ? {Environment.NewLine}{Environment.NewLine}El movimiento quedará registrado con el usuario {Backend.Context.User.Name} , con fecha de: {DateTime.Now.Date.ToString("yyyy-MM-dd")}";
                // The invoice notice is appended only when the flag parses as true.
                if (Convert.ToBoolean(this.IssueAnInvoiceIsChecked))
                {
                    message+= $"{Environment.NewLine}{Environment.NewLine}Al realizar la transferencia se emitirá una factura electrónica";
                }

                // The transfer proceeds only when the question dialog returns true.
                // TransferInventory is async void with its own catch, so errors from the request
                // do not reach this handler.
                if (new Message_Window(message, RALVEVEL.Common.Windows.MessageType.Question, this.parent) { Height = 350, Width = 600 }.ShowDialog() == true)
                {
                    TransferInventory();
                }
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Closes without sending anything to the server.
            this.Close();
        }

        private void cbAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Reloads subaccounts whenever the chosen account changes.
                GetSubAccountByAccountId();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        public async void GetSubAccountByAccountId()
        {
            try
            {
                // Empties the old choices before the request, so the combo never keeps subaccounts
                // of the previous account, even if this lookup fails.
                cbSubAccount.Items.Clear();
                if (listSubAccount != null)
                {
                    listSubAccount.Clear();
                }

                // Each lookup brackets its await with Start and EndLoadingSpinner; the catch calls
                // EndLoadingSpinner too, so an exception from the request does not leave the
                // spinner running.
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                // Reads cbAccount.SelectedValue; if nothing is selected, ToString throws and the
                // catch reports it.
                string resp = await transferRepository.GetSubAccountByAccountId(Backend.Context.Subsidiary.Id.ToString(), this.cbAccount.SelectedValue.ToString());
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject jsonRespuesta = JObject.Parse(resp);
                // MessageType "1" marks success; any other value shows the server's Message and
                // leaves the subaccount combo empty.
                if (jsonRespuesta["MessageType"].ToString() == "1")
                {
                    this.listSubAccount = JsonConvert.DeserializeObject<List<Item>>(jsonRespuesta["subaccounts"].ToString());
                    UtilWindowUC.FillComboBox(this.cbSubAccount, this.listSubAccount, false);
                }
                else
                {
                    Util.ShowWarning(jsonRespuesta["Message"].ToString(), this.parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        /// <summary>
        /// First link of the load chain: on success it keeps the payment forms and calls
        /// GetCfdiReasons; on failure the chain stops and no combo is filled.
        /// </summary>
        public async void GetPaymentMethods()
        {
            try
            {                
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string resp = await transferRepository.GetPaymentMethods();
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject jsonRespuesta = JObject.Parse(resp);
                if (jsonRespuesta["MessageType"].ToString() == "1")
                {
                    this.listFormOfPayment = JsonConvert.DeserializeObject<List<Item>>(jsonRespuesta["paymentMethods"].ToString());                    
                    // Called from here rather than from Window_Loaded, so the next request starts
                    // only after this reply was accepted.
                    this.GetCfdiReasons();
                }
                else
                {
                    Util.ShowWarning(jsonRespuesta["Message"].ToString(), this.parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        /// <summary>
        /// Second link: fetches CFDI uses for the current subsidiary and the source RFC, keeps the
        /// default code, then calls GetAccountListBySubsidiary.
        /// </summary>
        public async void GetCfdiReasons()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string resp = await transferRepository.GetCfdiReasons($"{Backend.Context.Subsidiary.Id}", this.SourceSubsidiaryRfc);
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject jsonRespuesta = JObject.Parse(resp);
                if (jsonRespuesta["MessageType"].ToString() == "1")
                {
                    this.DefaultReceiverCfdiUse = jsonRespuesta["defaultCfdiReason"].ToString();
                    this.listReceiverCfdiUse = JsonConvert.DeserializeObject<List<cfdiReason>>(jsonRespuesta["cfdiReasons"].ToString());
                    this.GetAccountListBySubsidiary();
                }
                else
                {
                    Util.ShowWarning(jsonRespuesta["Message"].ToString(), this.parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }
      
        /// <summary>
        /// Last link: fetches the accounts and only then fills every combo box, so they are
        /// populated together or not at all.
        /// </summary>
        public async void GetAccountListBySubsidiary()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string resp = await transferRepository.GetAccountListBySubsidiary(Backend.Context.Subsidiary.Id.ToString(), "3");
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject jsonRespuesta = JObject.Parse(resp);
                if (jsonRespuesta["MessageType"].ToString() == "1")
                {
                    this.listAccount = JsonConvert.DeserializeObject<List<Item>>(jsonRespuesta["accounts"].ToString());

                    FillComboBoxPaymentCondition();
                    UtilWindowUC.FillComboBox(this.cbFormOfPayment, this.listFormOfPayment, false);
                    FillComboBoxPaymentMethod();
                    FillComboBoxReceiverCfdiUse(this.cbReceiverCfdiUse, this.listReceiverCfdiUse);
                    // The receiver's default CFDI use is selected when the list holds it; otherwise
                    // the first entry stays selected.
                    if (this.listReceiverCfdiUse.Exists(c => c.code == this.DefaultReceiverCfdiUse))
                        this.cbReceiverCfdiUse.SelectedValue = this.DefaultReceiverCfdiUse;
                    // If filling cbAccount selects an account, its SelectionChanged handler then
                    // loads subaccounts after the other combos are ready.
                    UtilWindowUC.FillComboBox(this.cbAccount, this.listAccount, false);
                }
                else
                {
                    Util.ShowWarning(jsonRespuesta["Message"].ToString(), this.parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }

        /// <summary>
        /// Offers payment terms from 0 to 90 days, 91 entries keyed by the day count as short, e.g.
        /// key 30 shows "30 días"; 0 days is preselected. Items are appended, so each call adds
        /// another full set.
        /// </summary>
        public void FillComboBoxPaymentCondition()
        {
            try
            {
                cbPaymentCondition.SelectedValuePath = "Key";
                cbPaymentCondition.DisplayMemberPath = "Value";

                for (short i = 0; i <= 90; i++)
                {
                    this.cbPaymentCondition.Items.Add(new KeyValuePair<short, string>(i, i.ToString() + " días"));
                }
                cbPaymentCondition.SelectedIndex = 0;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Offers the two CFDI payment-method codes, PUE and PPD, with their Spanish descriptions;
        /// PUE is preselected, and the code is what TransferInventory sends.
        /// </summary>
        public void FillComboBoxPaymentMethod()
        {
            try
            {
                cbPaymentMethod.SelectedValuePath = "Key";
                cbPaymentMethod.DisplayMemberPath = "Value";

                this.cbPaymentMethod.Items.Add(new KeyValuePair<string, string>("PUE", "Pago en una sola exhibición"));
                this.cbPaymentMethod.Items.Add(new KeyValuePair<string, string>("PPD", "Pago en parcialidades o diferido"));
                cbPaymentMethod.SelectedIndex = 0;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Turns each cfdiReason into a code and description pair, so SelectedValue yields the code
        /// and the text shows the description; the first entry is selected.
        /// </summary>
        public void FillComboBoxReceiverCfdiUse(ComboBox cb, List<cfdiReason> listItems)
        {
            try
            {
                cb.SelectedValuePath = "Key";
                cb.DisplayMemberPath = "Value";

                foreach (cfdiReason item in listItems)
                {
                    cb.Items.Add(new KeyValuePair<string, string>(item.code, item.description));
                }

                cb.SelectedIndex = 0;
            }
            catch (Exception)
            {
                throw;
            }
        }
        private List<Body> GetBodies()
        {
            try
            {
                List<Body> bodies = new List<Body>();
                for (int i = 0; i < SubProductsTransfer.Count; i++)
                {
                    foreach (Backend.Entities.ProductionOrders.DetailBatch batch in SubProductsTransfer[i].Batches)
                    {
                        Body body = new Body();
                        body.SelectedProductId = SubProductsTransfer[i].SubProductId;
                        body.SelectedPresentationId = SubProductsTransfer[i].ItemSelected.Id;
                        body.Quantity = batch.QuantityProduced;
                        body.UnitPrice = batch.TotalCost;
                        body.Batch = batch.Batch;
                        bodies.Add(body);
                    }
                }
                return bodies;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the whole transfer in one request: the stored constructor values, the combo
        /// selections, the bodies built by UtilWindowUC.GetBodies and the raw product list, both
        /// serialized to JSON.
        /// </summary>
        public async void TransferInventory()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                // A combo with no selection is sent as "0"; for example, when no account was
                // picked, no subaccount is chosen and the request carries "0" for it.
                string resp = await transferRepository.TransferInventory(Backend.Context.Subsidiary.Id.ToString(), this.WarehouseSourceIdSelected, this.SubsidiaryDestinationIdSelected, this.WarehouseDestinationIdSelected, this.TransferDateSelected, this.TransferTypeId, this.ProfitMargin, this.Reason, this.cbPaymentCondition.SelectedValue == null ? "0" : this.cbPaymentCondition.SelectedValue.ToString(), this.cbFormOfPayment.SelectedValue == null ? "0" : this.cbFormOfPayment.SelectedValue.ToString(), this.cbPaymentMethod.SelectedValue == null ? "0" : this.cbPaymentMethod.SelectedValue.ToString(), this.cbReceiverCfdiUse.SelectedValue == null ? "0" : this.cbReceiverCfdiUse.SelectedValue.ToString(), this.cbSubAccount.SelectedValue == null ? "0" : this.cbSubAccount.SelectedValue.ToString(), this.IssueAnInvoiceIsChecked, JsonConvert.SerializeObject(UtilWindowUC.GetBodies(SubProductsTransfer)), JsonConvert.SerializeObject(this.SubProductsTransfer), this.TransferDraftId);
                Util.EndLoadingSpinner(gridMain, loadingSpinner);

                JObject jsonRespuesta = JObject.Parse(resp);
                string messageType = jsonRespuesta["MessageType"].ToString();
                string message = jsonRespuesta["Message"].ToString();
                // The server message is shown whatever MessageType it carries. The dialog closes
                // only on success, so after a refusal the selections stay for another try.
                Util.ShowWarning(message, this.parent);
                if (messageType == "1")
                    this.Close();
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(ex).Message, this.parent);
            }
        }
    }
}
