/*
 * Shows a list of ingredients in a data grid, in a window whose top bar shows the current user and
 * subsidiary. Callers set Ingredients before the window loads, and the grid binds to it on load.
 * The buttons either open the menu or login window and close this one, or just close it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using RALVEVEL.Common;
using RALVEVEL.Common.Controls;
using RALVEVEL.Common.ExceptionManagement;
using Evvitro.PO.Backend;
using Evvitro.PO.Backend.Entities.ProductionOrders;

namespace Evvitro.PO.GUI.ProductionOrderWindowUC
{
    /// <summary>
    /// Interaction logic for ProductionOrderIngredientsDetail.xaml
    /// </summary>
    public partial class ProductionOrderIngredientsDetail : Window
    {
        private Window _parent;
        /// <summary>
        /// Read only once, in Window_Loaded, so assigning a new list after loading does not change
        /// the grid.
        /// </summary>
        public List<Ingredient> Ingredients { get; set; }
        private Window parent
        {
            get
            {
                // The owner is resolved on first use and then cached.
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
        public ProductionOrderIngredientsDetail()
        {
            InitializeComponent();
        }

        #region Window

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Util.SetInformationTopBar(TopBar, Backend.Context.User.Name, Backend.Context.Subsidiary.Name);
                dgIngredients.ItemsSource = Ingredients;
            }
            catch (Exception ex)
            {
                // Load failures are published and shown as a warning owned by the parent window,
                // so the window still opens.
                Util.ShowWarning(ExceptionManagement.Publish(ex, null).Message, parent);
            }
        }

        #endregion

        #region Methods

        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            // The menu is shown before this window closes.
            Menu menu = new Menu();
            menu.Show();
            this.Close();
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            Login login = new Login();
            login.Show();
            this.Close();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
