/*
 * Lists purchase orders fetched from the server through OrderRepository.GetMadeOrders, filtered by
 * order number, state and date range on the server side. The constructor sets the date pickers,
 * then FillState fills the state combo and starts the first LoadGrid; the Filter button runs
 * LoadGrid again with the current inputs. Orders holds the last fetched list, and the Consult and
 * Print buttons find their row in it by the order Id stored in the button's Tag. Consult hands the
 * row to MainWindow, while Print fetches the order detail, renders it to PDF and writes the bytes
 * out through File. Failures are published through ExceptionManagement and shown in a
 * Message_Window over the containing window.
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
    public partial class MadePurchaseOrders : UserControl
    {
        private OrderRepository _OrderRepository;
        /// <summary>
        /// Created on first use and then reused, so every load and print in this control goes
        /// through one instance unless the setter replaces it.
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
        /// <summary>
        /// Created on first use; only the print handler uses it, to write out the PDF bytes.
        /// </summary>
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
        /// Holds the result of the last completed LoadGrid and is replaced whole on each reload; it
        /// stays null until the first fetch finishes.
        /// </summary>
        List<Backend.Entities.PurchaseOrder> Orders;

        private MainWindow Main;
        private Window _parent;
        /// <summary>
        /// Resolved lazily because Window.GetWindow returns null until the control is inside a
        /// window; a null result is not kept, so the next access tries again.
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
        public MadePurchaseOrders(MainWindow main)
        {
            InitializeComponent();
            Main = main;
            dpStartDate.SelectedDate = DateTime.Now.AddMonths(-1);
            dpStartDate.SelectedDate = DateTime.Now.AddYears(-2);
            dpEndDate.SelectedDate = DateTime.Now;
            // The pickers are set before this call because FillState ends by starting LoadGrid,
            // which reads them.
            FillState();
        }
        public void FillState()
        {
            // Clearing first keeps repeated calls from adding the five states twice.
            cbState.Items.Clear();
            // Items show their Value text and expose Key as SelectedValue, although LoadGrid reads
            // Key through SelectedItem.
            cbState.SelectedValuePath = "Key";
            cbState.DisplayMemberPath = "Value";
            cbState.Items.Add(new State { Key = 0, Value = "Todos" });
            cbState.Items.Add(new State { Key = 1, Value = "En proceso" });
            cbState.Items.Add(new State { Key = 2, Value = "Rechazadas" });
            cbState.Items.Add(new State { Key = 3, Value = "Exitosas" });
            cbState.Items.Add(new State { Key = 4, Value = "Canceladas" });
            // LoadGrid casts SelectedItem to State and reads Key, so an item must be selected
            // before it runs; Key 1 is sent as the string "1".
            cbState.SelectedIndex = 1;
            LoadGrid();
        }
        /// <summary>
        /// Filtering runs on the server here. The dates are sent as culture-formatted strings, and a cleared DatePicker sends an empty
        /// string. As an async void method, its exceptions never reach the caller: it shows them.
        /// </summary>
        async void LoadGrid()
        {
            try
            {
                Orders = await OrderRepository.GetMadeOrders(txtOrderNumber.Text, ((State)cbState.SelectedItem).Key.ToString(),dpStartDate.SelectedDate.ToString(),dpEndDate.SelectedDate.ToString());
                // Orders is the lookup list used by the Consultar and Imprimir buttons, so it must
                // match what the grid shows.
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

        /// <summary>
        /// Left empty, so changing the state does not reload the grid; only the Filter button does.
        /// </summary>
        private void cbChanged_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Each click starts a new server fetch; if clicks overlap, each fetch assigns Orders when
        /// it completes, so the one that finishes last decides the grid.
        /// </summary>
        private void BtnFilter_Click(object sender, RoutedEventArgs e)
        {
            LoadGrid();
        }

        private void btnConsult_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must hold a boxed int, since the lookup unboxes it with (int).
            var orderId = ((Button)sender).Tag;
            // FirstOrDefault yields null if the Id is not in Orders. That null is passed on
            // unchecked.
            var item = Orders.Where(x => x.Id == (int)orderId).FirstOrDefault();
            Main.OpenDetailMadePurchaseOrders(item);

        }

        private async void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var stream = new System.IO.MemoryStream();
                PdfGenerator pdfDocument = new PdfGenerator();
                var orderId = ((Button)sender).Tag;
                // Orders is null until the first load finishes. A click before that throws, and the
                // catch below reports it.
                var currentOrder = Orders.Where(x => x.Id == (int)orderId).FirstOrDefault();
                var orderDetail = await OrderRepository.GetReceivedOrdersDetail(currentOrder.Id, currentOrder.WarehouseId);
                // GeneratePDF receives the stream by ref; this screen passes 0 as the last
                // argument, where ReceivedPurchaseOrders passes 1.
                pdfDocument.GeneratePDF(ref stream, orderDetail.Order, 0);
                // ToArray copies the whole buffer whatever the stream position is.
                File.WriteFile(stream.ToArray());
                // The success message appears only if the fetch, render and write all returned
                // without throwing.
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
}
