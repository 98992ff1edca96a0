/*
 * Drives the sign-in window. On load it fills the header and version label, sets the server
 * address from the app settings, and loads the backend configuration. The login button or Enter in
 * the password box checks again that a server is configured, then runs ValidLogin. ValidLogin
 * sends the credentials through userRepository and hands the JSON reply to VerifyLogin, which
 * either loads the user's access and opens the subsidiary menu, or throws. Every failure ends in
 * one error dialog.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evvitro.PO.Backend;
using Evvitro.PO.Backend.Repositories;
using RALVEVEL.Common;
using RALVEVEL.Common.ExceptionManagement;
using RALVEVEL.Common.Windows;

namespace Evvitro.PO.GUI {
    /// <summary>
    /// Lógica de interacción para Login.xaml
    /// </summary>
    public partial class Login : Window {
        #region Users variables
        public bool loginStatus { get; set; }
        private Window _parent;
        /// <summary>
        /// Resolved lazily on first use and then cached, so it is the window hosting this control,
        /// or this window itself, once it is shown.
        /// </summary>
        private Window parent {
            get {
                if (_parent == null) _parent = Window.GetWindow(this);
                return _parent;
            }
            set { _parent = value; }
        }

        /// <summary>
        /// The same instance serves the request in ValidLogin and the status check and access
        /// filling in VerifyLogin.
        /// </summary>
        UserRepository userRepository = new UserRepository();
        SubsidiaryRepository subsidiaryRepository = new SubsidiaryRepository();
        #endregion
        #region Constructores
        public Login() {
            InitializeComponent();
        }
        #endregion

        #region Form events
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            Util.SetInformationTopBar(TopBar);
            // When the entry assembly has no version, the label reads "Versión " with nothing
            // after it.
            lbVersion.Content = $"Versión {Assembly.GetEntryAssembly().GetName().Version?.ToString()}";
            //Se configura la url hacia el server
            if (ConfigurationManager.AppSettings.Get("server") != null) Context.SetServer(ConfigurationManager.AppSettings.Get("server"));
            else Util.ShowWarning("Favor de configurar la url del servidor en el archivo de configuración.", parent);
            // Runs even when no server is configured; only the warning above is shown in that
            // case.
            Backend.Configuration.LoadConfiguration();

            txtUser.Focus();
        }

        #endregion

        #region Button events
        private void btnLogin_Click(object sender, RoutedEventArgs e) {
            // The setting is read again at each click, so a missing server blocks the request
            // rather than failing inside it.
            if (ConfigurationManager.AppSettings.Get("server") != null) ValidLogin();
            else Util.ShowWarning("Favor de configurar la url del servidor en el archivo de configuración.", parent);
        }

        private void lblSalir_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            this.Close();
        }
        #endregion
        #region Core login methods
        private void txtPassword_KeyDown(object sender, KeyEventArgs e) {
            // Enter goes through the same click handler, including its server check.
            if (e.Key.Equals(Key.Return)) {
                btnLogin_Click(sender, e);
            }
        }

        /// <summary>
        /// Async void, so every failure must be caught here: empty user or password, a failed
        /// request, or a rejected login all end in one error dialog, with the spinner ended.
        /// </summary>
        public async void ValidLogin() {
            try {
                String user = txtUser.Text;
                String password = txtPassword.Password;

                if (user.Length == 0) {
                    throw new BLException("Debe ingresar un usuario.");
                }
                if (password.Length == 0) {
                    throw new BLException("Debe ingresar la contraseña.");
                }
                // Reached only when both fields are non-empty, so validation errors never show the
                // spinner.
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string jsonResult = await userRepository.RequestLogin(user, password);
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                // Its exception for rejected credentials is caught by the catch below.
                VerifyLogin(jsonResult);
            } catch (Exception ex) {
                Util.EndLoadingSpinner(gridMain, loadingSpinner);
                Message_Window informationWindow = new Message_Window(String.Format(ExceptionManagement.Publish(ex, null).Message), MessageType.Error, parent);
                informationWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Throws to its caller on a rejected login. Called from anywhere other than ValidLogin,
        /// nothing here catches it.
        /// </summary>
        public void VerifyLogin(string jsonResult) {
            if (userRepository.LoginStatus(jsonResult)) {
                userRepository.FillUserAccess(jsonResult);
                AccessApplication();
            } else {
                throw new BLException("Usuario o contraseña incorrectos.");
            }
        }


        private void AccessApplication() {
            SubsidiaryMenu subsidiaryMenu = new SubsidiaryMenu();
            subsidiaryMenu.Show();
            // The menu is shown before this window closes.
            this.Close();
        }
        #endregion
    }
}
