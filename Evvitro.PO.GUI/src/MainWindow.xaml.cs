/*
 * Hosts the main shell window. After it loads, it writes the current user's and subsidiary's names
 * into the top bar. Its buttons either swap purchase-order views (received, made, and their
 * per-order details) into ContentGrid or replace this window with another one. Each Open method
 * clears added children with RemoveUC, adds a new user control built with a reference to this
 * window, forces a garbage collection and sets the lbMain caption. Lock clears the user and
 * subsidiary app memory through lazily created repositories before returning to Login.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RALVEVEL.Common;
using RALVEVEL.Common.Windows;
using RALVEVEL.Common.ExceptionManagement;
using Evvitro.PO.GUI.MainWindowUC;
using Evvitro.PO.Backend.Repositories;
using Evvitro.PO.Backend.Entities;
using System.Windows.Controls.Primitives;

namespace Evvitro.PO.GUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        #region Attributes

        /// <summary>
        /// Backing fields for the lazy repository properties below; they stay null until first read
        /// or until a value is assigned.
        /// </summary>
        SubsidiaryRepository _subsidiaryRepository;
        UserRepository _userRepository;

        #region Properties
        /// <summary>
        /// Creates a SubsidiaryRepository on the first get and returns that same instance
        /// afterwards; assigning null makes the next get create a fresh one.
        /// </summary>
        SubsidiaryRepository subsidiaryRepository
        {
            get
            {
                if (_subsidiaryRepository == null)
                {
                    _subsidiaryRepository = new SubsidiaryRepository();
                }
                return _subsidiaryRepository;
            }
            set
            {
                _subsidiaryRepository = value;
            }
        }

        /// <summary>
        /// Same lazy pattern for UserRepository; in this window only the lock button reads it.
        /// </summary>
        UserRepository userRepository
        {
            get
            {
                if (_userRepository == null)
                {
                    _userRepository = new UserRepository();
                }
                return _userRepository;
            }
            set
            {
                _userRepository = value;
            }
        }
        #endregion

        #endregion

        #region Constructor
        public MainWindow()
        {
            InitializeComponent();
        }
        #endregion

        #region WindowEvent
        /// <summary>
        /// Reads Backend.Context.User and Backend.Context.Subsidiary, so both must be set before
        /// this window loads. Any exception from the top bar or LoadWindow is published and shown
        /// in a modal error dialog owned by this window, and the window stays open.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(TopBar, Backend.Context.User.Name, Backend.Context.Subsidiary.Name);
                LoadWindow();
            }
            catch (Exception exc)
            {
                ExceptionManagement.Publish(exc);
                Message_Window message_Window = new Message_Window(string.Format(exc.Message), MessageType.Error, this);
                message_Window.ShowDialog();
            }
        }
        #endregion

        #region ButtonEvent

        private void btnReceivedPurchaseOrders_Click(object sender, RoutedEventArgs e)
        {
            OpenReceivedPurchaseOrders();
        }

        private void btnMadePurchaseOrders_Click(object sender, RoutedEventArgs e)
        {
            OpenMadePurchaseOrders();
        }

        /// <summary>
        /// Runs in a fixed order: user memory is cleared, then subsidiary memory, then a collection
        /// is forced, then LogOut. If any step throws, the later steps are skipped and the window
        /// stays open behind an error dialog.
        /// </summary>
        private void btnLock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                userRepository.DeleteUserAppMemory();
                subsidiaryRepository.DeleteSubsidiaryAppMemory();
                GC.Collect();
                LogOut();
            }
            catch (Exception exc)
            {
                ExceptionManagement.Publish(exc);
                Message_Window message_Window = new Message_Window(string.Format(exc.Message), MessageType.Error, this);
                message_Window.ShowDialog();
            }
        }

        private void btnConfiguration_Click(object sender, RoutedEventArgs e)
        {
            OpenConfiguration();
        }
        #endregion

        #region Methods

        #region Load Methods
        public void LoadWindow()
        {

        }
        #endregion

        #region Open Methods
        /// <summary>
        /// Every view switch follows the same order: clear the previous control, add the new one,
        /// collect, then caption. Skipping RemoveUC would leave the old control stacked in the
        /// grid.
        /// </summary>
        public void OpenReceivedPurchaseOrders()
        {
            RemoveUC();
            ReceivedPurchaseOrders receivedPurchaseOrders = new ReceivedPurchaseOrders(this);
            ContentGrid.Children.Add(receivedPurchaseOrders);
            GC.Collect();
            lbMain.Content = "Órdenes de compra recibidas";
        }

        /// <summary>
        /// Public and taking the chosen order, so code holding a reference to this window can
        /// switch the content area to that order's detail view.
        /// </summary>
        public void OpenDetailReceivedPurchaseOrders(PurchaseOrder order)
        {
            RemoveUC();
            DetailReceivedPurchaseOrders detailReceivedPurchaseOrders = new DetailReceivedPurchaseOrders(this, order);
            ContentGrid.Children.Add(detailReceivedPurchaseOrders);
            GC.Collect();
            lbMain.Content = "Detalle de Órdenes de compra recibidas";
        }

        public void OpenDetailMadePurchaseOrders(PurchaseOrder order)
        {
            RemoveUC();
            DetailMadePurchaseOrders detailMadePurchaseOrders = new DetailMadePurchaseOrders(this, order);
            ContentGrid.Children.Add(detailMadePurchaseOrders);
            GC.Collect();
            lbMain.Content = "Detalle de Órdenes de compra realizadas";
        }

        public void OpenMadePurchaseOrders()
        {
            RemoveUC();
            MadePurchaseOrders madePurchaseOrders = new MadePurchaseOrders(this);
            ContentGrid.Children.Add(madePurchaseOrders);
            GC.Collect();
            lbMain.Content = "Órdenes de compra realizadas";
        }

        /// <summary>
        /// Remove user control of grid
        /// </summary>
        public void RemoveUC()
        {
            // Starts at index 1, so the child at index 0 of ContentGrid is never removed. The
            // bound is re-read each pass against the Count that shrinks as children are removed.
            for (int i = 1; i <= (ContentGrid.Children.Count - 1); i++)
            {
                ContentGrid.Children.Remove(ContentGrid.Children[i]);
            }
        }

        /// <summary>
        /// Shows the new window before closing this one; none of this window's state, including the
        /// repositories, is handed over.
        /// </summary>
        public void OpenConfiguration()
        {
            Configuration configuration = new Configuration();
            configuration.Show();
            this.Close();
        }

        /// <summary>
        /// Opens a new Login window and closes this one. It does not clear repository memory
        /// itself; btnLock does that before calling it.
        /// </summary>
        public void LogOut()
        {
            Login login = new Login();
            login.Show();
            this.Close();
        }
        #endregion

        #endregion

        /// <summary>
        /// Like OpenConfiguration, replaces this window with a new Menu window instead of hosting
        /// content in ContentGrid.
        /// </summary>
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            Menu window = new Menu();
            window.Show();
            this.Close();            
        }

        /// <summary>
        /// Same replacement pattern, opening a SubsidiaryMenu window and closing this one.
        /// </summary>
        private void btnSubsidiaryMenu_Click(object sender, RoutedEventArgs e)
        {
            SubsidiaryMenu window = new SubsidiaryMenu();
            window.Show();
            this.Close();
        }
    }
}
