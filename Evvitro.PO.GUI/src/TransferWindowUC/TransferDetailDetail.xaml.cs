/*
 * Displays one product group's name, required quantity and batch list. The constructor only stores
 * the group, and Window_Loaded fills the top bar with the current user and subsidiary names, then
 * binds the labels and grid to that group. Any error while loading is published and shown as a
 * warning owned by the parent window.
 */
using System;
using RALVEVEL.Common;
using System.Windows;
using RALVEVEL.Common.Windows;
using RALVEVEL.Common.Controls;
using RALVEVEL.Common.ExceptionManagement;
using static Evvitro.PO.Backend.Context;
using Evvitro.PO.Backend.Entities.ProductionOrders;
using Evvitro.PO.Backend.Models.Inventory;
using Evvitro.PO.Backend.Entities.Transfers;
using Evvitro.PO.Backend.Repositories;

namespace Evvitro.PO.GUI.TransferWindowUC
{
    public partial class TransferDetailDetail : Window
    {
        private Window _parent;

        /// <summary>
        /// Set by the constructor before InitializeComponent; Window_Loaded reads its name,
        /// required quantity and batches.
        /// </summary>
        public SubProductTransfer _SubProductTransfer { get; set; }
        

        /// <summary>
        /// Resolved with Window.GetWindow on first read unless a value was assigned through the
        /// setter first.
        /// </summary>
        private Window parent
        {
            get
            {
                if (this._parent == null)
                {
                    this._parent = Window.GetWindow(this);
                }
                return this._parent;
            }
            set { this._parent = value; }
        }


        /// <summary>
        /// Keeps the group passed by the caller; its batches are shown read-only.
        /// </summary>
        public TransferDetailDetail(SubProductTransfer subProductTransfer)
        {
            this._SubProductTransfer = subProductTransfer;
            InitializeComponent();
        }

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                Util.SetInformationTopBar(this.TopBar, User.Name, Subsidiary.Name);

                this.lbName.Content = this._SubProductTransfer.Name;
                // Shows the required quantity, the total summed across every batch of the group.
                this.lbQuantity.Content = this._SubProductTransfer.QuantityRequiredFormat;
                this.dgBatches.ItemsSource = this._SubProductTransfer.Batches;
            }
            catch (Exception ex)
            {
                // Fields bound before the failure keep their values, and the window stays open.
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
