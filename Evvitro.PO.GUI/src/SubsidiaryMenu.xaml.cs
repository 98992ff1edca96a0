/*
 * Lets the signed-in user pick the branch to work in before the main window opens. On load, the
 * combo box is filled asynchronously with the user's branches and preselected from
 * Context.Subsidiary. Each selection change writes the chosen branch to Context.Subsidiary and
 * starts a settings request, whose task is kept in configurationLoad. The Select button, the Enter
 * key and the single-branch case then call OpenMainWindow, which awaits that task and opens
 * MainWindow only when it yields true. The back label returns to Login instead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Evvitro.PO.Backend;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Repositories;
using RALVEVEL.Common;
using RALVEVEL.Common.Windows;
using ExceptionManagement = RALVEVEL.Common.ExceptionManagement;

namespace Evvitro.PO.GUI
{
    /// <summary>
    /// Interaction logic for SubsidiaryMenu.xaml
    /// </summary>
    public partial class SubsidiaryMenu : Window
    {
        /// <summary>
        /// Window that owns the warning and error dialogs. It is looked up from this element on
        /// first read and cached; the setter replaces the cached value.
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
            set { _parent = value; }
        }

        private SubsidiaryRepository _subsidiaryRepository;
        /// <summary>
        /// Created on first use, so no repository exists until the branch list is requested; the
        /// setter lets another instance be supplied.
        /// </summary>
        private SubsidiaryRepository subsidiaryRepository
        {
            get
            {
                if (_subsidiaryRepository == null)
                    _subsidiaryRepository = new SubsidiaryRepository();
                return _subsidiaryRepository;
            }
            set { _subsidiaryRepository = value; }
        }

        private ConfigurationRepository _configurationRepository;
        /// <summary>
        /// Lazily created like subsidiaryRepository. It is public, so other code can read it or
        /// supply its own instance before settings are requested.
        /// </summary>
        public ConfigurationRepository configurationRepository
        {
            get
            {
                if (_configurationRepository == null)
                    _configurationRepository = new ConfigurationRepository();
                return _configurationRepository;
            }
            set { _configurationRepository = value; }
        }

        /// <summary>The settings request of the branch last chosen; true once they are stored.</summary>
        private Task<bool> configurationLoad;

        public SubsidiaryMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the user's name in the top bar, then starts filling the branch list. The window
        /// can appear before the list arrives.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(TopBar, Context.User.Name, "");
                LoadWindow();
            }
            catch (Exception ex)
            {
                ExceptionManagement.ExceptionManagement.Publish(ex);
                Message_Window message_Window = new Message_Window(string.Format(ex.Message), MessageType.ERROR);
                message_Window.ShowDialog();
            }
        }

        /// <summary>
        /// Fires when SetSelectedSubsidiary sets a selection and on each user change. Every firing
        /// starts a new settings request and replaces configurationLoad, but it never opens the
        /// main window.
        /// </summary>
        private void cbSubsidiary_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                UpdateSelectedSubsidiary();
            }
            catch (Exception ex)
            {
                ExceptionManagement.ExceptionManagement.Publish(ex);
                Message_Window message_Window = new Message_Window(string.Format(ex.Message), MessageType.ERROR, parent);
                message_Window.ShowDialog();
            }
        }

        /// <summary>
        /// The back label signs out by returning to the login window.
        /// </summary>
        private void lblRegresar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            LogOut();
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateSelectedSubsidiary();
                OpenMainWindow();
            }
            catch (Exception ex)
            {
                ExceptionManagement.ExceptionManagement.Publish(ex);
                Message_Window message_Window = new Message_Window(string.Format(ex.Message), MessageType.ERROR, parent);
                message_Window.ShowDialog();
            }
        }


        #region Metodos

        /// <summary>
        /// Only fills the branch list. It returns at the first await, before the branches arrive.
        /// </summary>
        public void LoadWindow()
        {
            FillSubsidiaryDDL();
        }

        /// <summary>
        /// async void: Window_Loaded's catch sees only exceptions thrown before the await on
        /// GetUserSubsidiary, so a failed request is shown here.
        /// </summary>
        public async void FillSubsidiaryDDL()
        {
            // Starts empty, so the list stays empty if the request fails.
            List<Subsidiary> subsidiaries = new List<Subsidiary>();

            Util.StartLoadingSpinner(gridMain, loadingSpinner);
            try
            {
                subsidiaries = await subsidiaryRepository.GetUserSubsidiary();
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
                return;
            }
            Util.EndLoadingSpinner(gridMain, loadingSpinner);

            // Items are Id/Name pairs. Key becomes the SelectedValue, which SetSelectedSubsidiary
            // matches by Id, and Value is the text shown.
            cbSubsidiary.SelectedValuePath = "Key";
            cbSubsidiary.DisplayMemberPath = "Value";
            foreach (Subsidiary subsidiary in subsidiaries)
            {
                cbSubsidiary.Items.Add(new KeyValuePair<long, string>(subsidiary.Id, subsidiary.Name));
            }

            SetSelectedSubsidiary();

            // With exactly one branch, the user is taken to the main window without pressing
            // Select. With zero, nothing more happens here.
            if (subsidiaries.Count == 1) {
                try
                {
                    UpdateSelectedSubsidiary();
                    OpenMainWindow();
                }
                catch (Exception ex)
                {
                    ExceptionManagement.ExceptionManagement.Publish(ex);
                    Message_Window message_Window = new Message_Window(string.Format(ex.Message), MessageType.ERROR, parent);
                    message_Window.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Prefers the branch kept in Context.Subsidiary. Otherwise it falls back to the first
        /// item, and an Id of 0 counts as no branch.
        /// </summary>
        public void SetSelectedSubsidiary()
        {
            if (Context.Subsidiary == null)
            {
                cbSubsidiary.SelectedIndex = 0;                
            }
            else
            {
                // The branch is matched by its Id alone, so a renamed branch is still selected. An
                // Id that is not in the list leaves nothing selected.
                if (Context.Subsidiary.Id != 0)
                    cbSubsidiary.SelectedValue = Context.Subsidiary.Id;
                else
                    cbSubsidiary.SelectedIndex = 0;
            }
        }

        public void UpdateSelectedSubsidiary()
        {
            // With no branch selected, as with an empty list or a failed match, the callers' catch
            // shows this and the main window does not open.
            if (cbSubsidiary.SelectedItem == null)
                throw new ExceptionManagement.BLException("Debe seleccionar una sucursal, favor de revisar.");
            try
            {
                // The cast relies on every item being the KeyValuePair<long, string> that
                // FillSubsidiaryDDL adds.
                long subsidiaryId = ((KeyValuePair<long, string>)cbSubsidiary.SelectedItem).Key;
                string subsidiaryName = ((KeyValuePair<long, string>)cbSubsidiary.SelectedItem).Value;
                UpdateSubsidiary(subsidiaryId, subsidiaryName);                
            }
            catch (Exception ex)
            {
                // Errors from here are shown and not rethrown, so a caller goes on to
                // OpenMainWindow. Whether that opens anything then depends on configurationLoad.
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        public void UpdateSubsidiary(long subsidiaryId, string subsidiaryName)
        {
            try
            {
                // Context.Subsidiary must be set before GetConfiguration runs, because the request
                // reads its Id.
                Context.Subsidiary = new Backend.Entities.Subsidiary() { Id = subsidiaryId, Name = subsidiaryName };
                // Only the task is stored here. GetConfiguration catches its own errors, so this
                // catch sees only failures from the assignment above.
                configurationLoad = GetConfiguration();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// The caller resumes at the first await, so UpdateSubsidiary returns before any settings
        /// below are stored; OpenMainWindow waits for the result. Errors after that point reach
        /// only this method's own catch, and the result is then false.
        /// </summary>
        private async Task<bool> GetConfiguration()
        {
            try
            {
                // The branch Id is sent as text, and the reply is parsed as a JSON object. A reply
                // that is not an object throws into the catch below.
                string response = await configurationRepository.GetConfiguration(Context.Subsidiary.Id.ToString());
                Newtonsoft.Json.Linq.JObject jObject = Newtonsoft.Json.Linq.JObject.Parse(response);

                // Settings are applied only when MessageType is "1". Otherwise the server's message
                // is shown, and the main window does not open with the barcode and transfer values
                // of the branch chosen before.
                if (jObject["MessageType"].ToString() == "1")
                {
                    // A key missing from the reply makes the indexer return null, and ToString
                    // then throws into the catch, leaving the rest unchanged.
                    Context.PO_PrefixBarCode = jObject["po_PrefixBarCode"].ToString();
                    // An empty field becomes 0, and "12" becomes 12. Text that is not a number, or
                    // a value outside -32768..32767, throws. The catch then leaves this field and
                    // every later one unchanged, and the main window does not open.
                    Context.PO_StartPositionInternalCode = jObject["po_StartPositionInternalCode"].ToString() == "" ? Convert.ToInt16(0) : Convert.ToInt16(jObject["po_StartPositionInternalCode"].ToString());
                    Context.PO_LengthInternalCode = jObject["po_LengthInternalCode"].ToString() == "" ? Convert.ToInt16(0) : Convert.ToInt16(jObject["po_LengthInternalCode"].ToString());
                    Context.PO_StartPositionBatch = jObject["po_StartPositionBatch"].ToString() == "" ? Convert.ToInt16(0) : Convert.ToInt16(jObject["po_StartPositionBatch"].ToString());
                    Context.PO_LengthBatch = jObject["po_LengthBatch"].ToString() == "" ? Convert.ToInt16(0) : Convert.ToInt16(jObject["po_LengthBatch"].ToString());
                    // Booleans follow the same empty-means-default rule. "true" or "True" parse,
                    // but "1" throws and ends the update as described above.
                    Context.IsShowAcceptAllTransfer = jObject["isShowAcceptAllTransfer"].ToString() == "" ? false : Convert.ToBoolean(jObject["isShowAcceptAllTransfer"].ToString());
                    Context.AllowPartialLoadPO = jObject["allowPartialLoadPO"].ToString() == "" ? false : Convert.ToBoolean(jObject["allowPartialLoadPO"].ToString());
                    Context.PO_IncludeQtyInBarCode = jObject["po_IncludeQtyInBarCode"].ToString() == "" ? false : Convert.ToBoolean(jObject["po_IncludeQtyInBarCode"].ToString());
                    Context.PO_StartPositionQtyInBarCode = jObject["po_StartPositionQtyInBarCode"].ToString() == "" ? Convert.ToInt16(0) : Convert.ToInt16(jObject["po_StartPositionQtyInBarCode"].ToString());
                    Context.PO_LengthQtyInBarCode = jObject["po_LengthQtyInBarCode"].ToString() == "" ? Convert.ToInt16(0) : Convert.ToInt16(jObject["po_LengthQtyInBarCode"].ToString());
                    // True only after all nine settings are stored.
                    return true;
                }
                Util.ShowWarning(jObject["Message"].ToString(), parent);
            }
            catch (Exception ex)
            {
                // Ends the spinner in case a request left it showing, then reports the error
                // through the shared exception publisher.
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Util.ShowWarning(ExceptionManagement.ExceptionManagement.Publish(ex).Message, parent);
            }
            return false;
        }

        public void LogOut()
        {
            // Login is shown before this window closes, so a window stays open during the switch.
            // Under WPF's default shutdown mode, the application therefore keeps running.
            Login login = new Login();
            login.Show();
            this.Close();
        }

        /// <summary>
        /// Opens the main window once the chosen branch's settings are stored.
        /// </summary>
        public async void OpenMainWindow()
        {
            // A null task means no branch was ever written, so nothing opens. Callers run this
            // right after UpdateSelectedSubsidiary, so it awaits the request that call just
            // started. Because this method is async void, errors after this await never reach the
            // callers' catch blocks.
            if (configurationLoad == null || !await configurationLoad)
                return;
            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
            this.Close();
        }

        #endregion

        /// <summary>
        /// Pressing Enter in the combo box does the same as the Select button.
        /// </summary>
        private void cbSubsidiary_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
            {
                try
                {
                    UpdateSelectedSubsidiary();
                    OpenMainWindow();
                }
                catch (Exception ex)
                {
                    ExceptionManagement.ExceptionManagement.Publish(ex);
                    Message_Window message_Window = new Message_Window(string.Format(ex.Message), MessageType.ERROR, parent);
                    message_Window.ShowDialog();
                }
            }
        }
    }
}
