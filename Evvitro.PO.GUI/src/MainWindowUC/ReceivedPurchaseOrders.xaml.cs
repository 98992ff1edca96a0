/*
 * Shows received purchase orders, fetched once from the server without arguments and then filtered
 * locally. The constructor sets a date range from one month ago to now, and FillState fills the
 * state combo, selects "En proceso" and starts LoadGrid. The Filter button narrows the cached
 * Orders into a new list for the grid without going back to the server, so Orders keeps every
 * fetched row. The Consult and Print buttons look up their row in that full list by the Id in the
 * button's Tag. Print fetches the detail and renders it with 1 as the PDF argument. The State item
 * class at the end fills the combo here and in MadePurchaseOrders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Evvitro.PO.Backend.Helpers;
using Evvitro.PO.Backend.PDF;
using Evvitro.PO.Backend.Repositories;
using RALVEVEL.Common.ExceptionManagement;
using RALVEVEL.Common.Windows;

namespace Evvitro.PO.GUI.MainWindowUC
{
    public partial class ReceivedPurchaseOrders : UserControl
    {
        private Window _parent;
        /// <summary>
        /// Resolved lazily because Window.GetWindow returns null until the control is inside a
        /// window; a null result is retried on the next access.
        /// </summary>
        private Window parent
        {
            get
            {
                if (_parent == null) { _parent = Window.GetWindow(this); }
                return _parent;
            }
            set { _parent = value; }
        }

        private OrderRepository _OrderRepository;
        /// <summary>
        /// Created on first use and shared by the list fetch and the detail fetch for printing.
        /// </summary>
        private OrderRepository OrderRepository
        {
            get
            {
                if (_OrderRepository == null) { _OrderRepository = new OrderRepository(); }
                return _OrderRepository;
            }
            set { _OrderRepository = value; }
        }

        private File _File;
        private File File
        {
            get
            {
                if (_File == null) { _File = new File(); }
                return _File;
            }
            set { _File = value; }
        }

        /// <summary>
        /// The full unfiltered result of the last LoadGrid; filtering only changes the grid's
        /// ItemsSource, never this list.
        /// </summary>
        List<Backend.Entities.PurchaseOrder> Orders;

        private MainWindow Main;
        public ReceivedPurchaseOrders(MainWindow main)
        {
            InitializeComponent();
            Main = main;
            // The default range starts one month back at the current time of day and ends at the
            // current moment.
            dpStartDate.SelectedDate = DateTime.Now.AddMonths(-1);
            dpEndDate.SelectedDate = DateTime.Now;
            FillState();
        }
        public void FillState()
        {
            cbState.Items.Clear();
            cbState.SelectedValuePath = "Key";
            cbState.DisplayMemberPath = "Value";
            cbState.Items.Add(new State { Key = 0, Value = "Todos" });
            cbState.Items.Add(new State { Key = 1, Value = "En proceso" });
            cbState.Items.Add(new State { Key = 2, Value = "Rechazadas" });
            cbState.Items.Add(new State { Key = 3, Value = "Exitosas" });
            cbState.Items.Add(new State { Key = 4, Value = "Canceladas" });
            cbState.SelectedIndex = 1;
            // LoadGrid reads none of the filter controls, so the first grid shows every fetched
            // row even though "En proceso" is selected, until Filter is clicked.
            LoadGrid();
        }
        async void LoadGrid()
        {
            try
            {
                // The request carries no filter values; the order-number box, dates and state
                // apply only in BtnFilter_Click.
                Orders = await OrderRepository.GetReceivedOrders();
                dgMassiveInventory.ItemsSource = Orders;
            }
            catch (Exception ex)
            {
                ExceptionManagement.Publish(ex);
                var window = new Message_Window(string.Format(ex.Message), MessageType.Error, parent);
                window.ShowDialog();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GC.Collect();
            }
            catch (Exception ex)
            {
                ExceptionManagement.Publish(ex);
                var window = new Message_Window(string.Format(ex.Message), MessageType.Error, parent);
                window.ShowDialog();
            }
        }

        private void cbChanged_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// With Key 3 selected only rows whose Status is 3 pass; with Key 0 the second half of the
        /// state test is true, so any Status passes.
        /// </summary>
        private void BtnFilter_Click(object sender, RoutedEventArgs e)
        {
            // Before LoadGrid has finished there is nothing to filter.
            if (Orders == null) return;
            // Order-number match is case-insensitive through ToUpper, and empty text matches every
            // row. A null Reference throws here. The end date counts whole, up to its midnight. If
            // either DatePicker is cleared, the lifted nullable comparison is false, so no row passes.
            var lst = Orders.Where(
                a => a.Reference.ToUpper().Contains(txtOrderNumber.Text.ToUpper())
                && (a.PurchaseOrderDate >= dpStartDate.SelectedDate && a.PurchaseOrderDate < dpEndDate.SelectedDate?.Date.AddDays(1))
                && (a.Status == ((State)cbState.SelectedItem).Key || ((State)cbState.SelectedItem).Key == 0)
                ).ToList();

            // Only the grid gets the filtered list. Orders keeps the full set, so button lookups
            // still find every Id shown.
            dgMassiveInventory.ItemsSource = lst;
        }

        private void btnConsult_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must be a boxed int for the (int) unboxing in the lookup.
            var orderId = ((Button)sender).Tag;
            // The search runs over the full Orders list, so a row shown after filtering is still
            // found.
            var item = Orders.Where(x => x.Id == (int)orderId).FirstOrDefault();
            Main.OpenDetailReceivedPurchaseOrders(item);
        }

        private async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var stream = new System.IO.MemoryStream();
                PdfGenerator pdfDocument = new PdfGenerator();
                var orderId = ((Button)sender).Tag;
                // A null Orders list or an unmatched Id surfaces here as an exception, which the catch
                // below reports.
                var currentOrder = Orders.Where(x => x.Id == (int)orderId).FirstOrDefault();
                var orderDetail = await OrderRepository.GetReceivedOrdersDetail(currentOrder.Id, currentOrder.WarehouseId);
                // Passes 1 as the last argument, where MadePurchaseOrders passes 0.
                pdfDocument.GeneratePDF(ref stream, orderDetail.Order, 1);
                // The whole buffer is written, whatever the stream's position.
                File.WriteFile(stream.ToArray());
                var window = new Message_Window("Se imprimió la orden exitosamente", MessageType.Information, parent);
                window.ShowDialog();
                stream = null;
                pdfDocument = null;
            }
            catch (Exception ex)
            {
                ExceptionManagement.Publish(ex);
                var window = new Message_Window(string.Format(ex.Message), MessageType.Error, parent);
                window.ShowDialog();
            }
        }
    }


    /// <summary>
    /// Key/value pair for the state combo: Key 0 stands for every state, and keys 1 to 4 are
    /// compared with PurchaseOrder.Status here or sent as strings by MadePurchaseOrders.
    /// </summary>
    public class State
    {
        public int Key { get; set; }
        public string Value { get; set; }
    }
}
