/*
 * Shows one issued purchase order as a grid of detail lines and lets the user either cancel the
 * order or send every line as a transfer. The constructor fills the labels from the order it is
 * given and starts LoadGrid, which fetches the full detail into OC and rebinds the grid and labels
 * to it. Barcode scans change OC's detail lines in place (QuantityInUM, Indicted). The transfer
 * button sends the lines only once every line is marked, then writes a PDF and asks Main to show
 * the list again. Every handler that reads OC needs LoadGrid to have finished first.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RALVEVEL.Common.ExceptionManagement;
using RALVEVEL.Common.Windows;
using Evvitro.PO.Backend.Constants;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Helpers;
using Evvitro.PO.Backend.PDF;
using Evvitro.PO.Backend.Repositories;
using File = Evvitro.PO.Backend.Helpers.File;

namespace Evvitro.PO.GUI.MainWindowUC
{
    /// <summary>
    /// Lógica de interacción para DetailMadePurchaseOrders.xaml
    /// </summary>
    public partial class DetailMadePurchaseOrders : UserControl
    {
        /// <summary>
        /// Owner window for the message dialogs. It is looked up on first access; while the control
        /// is not yet in a window GetWindow gives null, and the lookup is tried again on the next
        /// access.
        /// </summary>
        private Window _parent;
        private Window parent
        {
            get
            {
                if (_parent is null)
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
        #region Properties

        private OrderRepository _OrderRepository;
        /// <summary>
        /// Created on first access and then reused for the fetch, cancel and transfer calls of this
        /// control.
        /// </summary>
        private OrderRepository OrderRepository
        {
            get
            {
                if (_OrderRepository is null)
                {
                    _OrderRepository = new OrderRepository();
                }
                return _OrderRepository;
            }
            set
            {
                _OrderRepository = value;
            }
        }
        private File _File;
        /// <summary>
        /// This is the Backend.Helpers.File type named in the alias above, not System.IO.File; it
        /// is created on first access and used only to write the PDF bytes.
        /// </summary>
        private File File
        {
            get
            {
                if (_File is null)
                {
                    _File = new File();
                }
                return _File;
            }
            set
            {
                _File = value;
            }
        }
        /// <summary>
        /// Order is the summary passed in; OC is the full detail that LoadGrid fetches and that
        /// every handler reads.
        /// </summary>
        PurchaseOrder Order;
        MainWindow Main;
        PurchaseOrderComplete OC;
        #endregion

        #region Constructors
        public DetailMadePurchaseOrders(MainWindow main, PurchaseOrder order)
        {
            InitializeComponent();
            Main = main;
            Order = order;
            // The labels are filled from the summary so they show values before LoadGrid replaces
            // them with the fetched ones.
            LblCreator.Content = Order.IssuerUserName;
             LblDate.Content = Order.PurchaseOrderDate.ToShortDateString();
            LblOrder.Content = Order.Reference;
            LblSubsidiary.Content = Order.SubsidiaryName;
            txtQuantity.Text = "";
            LoadGrid();
        }
        #endregion

        #region Methods
        /// <summary>
        /// The call is async void, so a failure in GetReceivedOrdersDetail is never seen by the
        /// constructor: it is shown here. OC stays null until the fetch completes.
        /// </summary>
        async void LoadGrid()
        {
            try
            {
                // The await resumes on the UI thread, so the grid and labels can be set directly
                // after it.
                OC = await OrderRepository.GetReceivedOrdersDetail(Order.Id, Order.WarehouseId);
                // The grid is bound to the same detail objects that the barcode handler edits, so
                // marks made there show after a rebind.
                dgMassiveInventory.ItemsSource = OC.Order.PurchaseOrderDetails;
                LblCreator.Content = OC.Order.IssuerUserName;
                LblDate.Content = OC.Order.PurchaseOrderDate.ToShortDateString();
                LblOrder.Content = OC.Order.Reference;
                LblSubsidiary.Content = OC.Order.SubsidiaryName;
            }
            catch (Exception ex)
            {
                ExceptionManagement.Publish(ex);
                Message_Window messageWindow = new Message_Window(string.Format(ex.Message), MessageType.Error, parent);
                messageWindow.ShowDialog();
            }
        }
        #endregion

        #region Events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Se liberan el espacio
            try
            {
                // Forces a full garbage collection each time the control leaves the visual tree.
                GC.Collect();
            }
            catch (Exception ex)
            {
                ExceptionManagement.Publish(ex);
                Message_Window messageWindow = new Message_Window(string.Format(ex.Message), MessageType.Error, parent);
                messageWindow.ShowDialog();
            }
        }

        private void cbChanged_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private async void BtnRefuse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Message_Window messageWindow = new Message_Window("Estás seguro que deseas cancelar la orden de compra?", MessageType.Warning,parent);

                if (messageWindow.ShowDialog() == true)
                {
                    // A click before LoadGrid finishes finds OC null; the exception goes to the
                    // catch below. The target subsidiary id and the order id are sent as strings.
                    Result result = await OrderRepository.DeletePurchaseOrder_Partial(OC.Order.TargetSubsidiaryId.ToString(),OC.Order.Id.ToString());

                    System.Windows.MessageBox.Show(result.mesage, "Mensaje");
                    // The view switches back to the list only when the result type is 1; otherwise
                    // the control stays open after the message.
                    if (result.type == 1)
                    {
                        Main.OpenMadePurchaseOrders();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Mensaje");
            }
        }

        private void btnPrintTran_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Before LoadGrid has finished, OC is still null, so a click here throws; the catch below
        /// shows the exception message.
        /// </summary>
        private async void btnTransfer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This screen names SubsidiaryName as the origin and TargetSubsidiaryName as the
                // destination. The count covers all detail lines, marked or not.
                Message_Window messageWindow = new Message_Window("" +
                    "Estás seguro que deseas realizar la transferencia de " + OC.Order.PurchaseOrderDetails.Count() + " productos desde la sucursal " + OC.Order.SubsidiaryName + " a la sucursal " + OC.Order.TargetSubsidiaryName + "? " +
                    "El movimiento quedará registrado con el usuario " + OC.Order.IssuerUserName + ", con fecha de: " + DateTime.Now.ToString() +
                    "\nAl realizar la transferencia se emitirá una factura electrónica.",
                    MessageType.Warning, parent);
                if (messageWindow.ShowDialog() == true)
                {
                    string products = "";
                    bool complete = true;
                    foreach (var product in OC.Order.PurchaseOrderDetails)
                    {
                        // Each line becomes '!'-separated fields ending in '|'. For example,
                        // Quantity 3, UnitCost 10, Amount 30, unit 2, product 5, presentation 7
                        // and order 9 give "3! !10!30!0!0!2!5!7!9! ! !<now>!<content>|". Numbers
                        // and the time are formatted with the current culture, and it is Quantity
                        // that is sent, not the scanned QuantityInUM.
                        products = products
                                 + product.Quantity + "! !"
                                 + product.UnitCost + "!"
                                 + product.Amount + "!0!0!"
                                 + product.UnitOfMeasureId + "!" + product.ProductId + "!" + product.PresentationId + "!" + product.PurchaseOrderId + "! ! !" + DateTime.Now.ToString() + "!" + product.PresentationContent + "|";
                        // A single unmarked line blocks the transfer. An empty detail list leaves
                        // complete true, so an empty string is sent.
                        if (product.Indicted == false) complete = false;
                    }
                    if (!complete) System.Windows.MessageBox.Show("Faltan artículos por ingresar", "Mensaje");
                    else
                    {
                        // Subsidiary, order, supplier and warehouse ids all come from the fetched
                        // detail, together with the current time as text.
                        Result result = await OrderRepository.AddProducFromPurchaseOrderSupplier(OC.Order.SubsidiaryId.ToString(), OC.Order.Id.ToString(), OC.Order.SupplierId.ToString(), OC.Order.WarehouseId.ToString(), DateTime.Now.ToString(), products);
                        System.Windows.MessageBox.Show(result.mesage, "Mensaje");
                        if (result.type == 1)
                        {
                            // Generar PO en PDF y abrirlo
                            MemoryStream ms = new MemoryStream();
                            // The PDF is built in memory from OC.Order, with 0 as the last
                            // argument here, and its bytes go to the File helper.
                            PdfGenerator pdf = new PdfGenerator();
                            pdf.GeneratePDF(ref ms, OC.Order, 0);
                            File.WriteFile(ms.ToArray());

                            // Reached only after a successful transfer and after the PDF write has
                            // returned.
                            Main.OpenMadePurchaseOrders();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike LoadGrid, errors here are shown in a plain MessageBox and not published.
                System.Windows.MessageBox.Show(ex.Message, "Mensaje");
            }
        }

        /// <summary>
        /// Nothing happens until the text reaches 12 characters and the order detail has loaded.
        /// Every later keystroke at 12 or more characters runs the match again, with txtQuantity
        /// reset to empty after a match, so the quantity falls back to 1.
        /// </summary>
        private void txtBarcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtBarcode.Text.Length >= 12 && OC != null)
            {
                bool found = false;
                // Escribir cantidad y barcode
                foreach(var detail in OC.Order.PurchaseOrderDetails)
                {
                    // Every detail line with this barcode gets the same quantity, not just the
                    // first one found. A barcode with no match changes nothing and keeps the
                    // quantity box.
                    if( detail.Barcode == txtBarcode.Text)
                    {
                        // An empty quantity box counts as one unit per scan.
                        if(txtQuantity.Text == "") txtQuantity.Text = "1";
                        // The text is parsed with the current culture; non-numeric text is refused.
                        if (!decimal.TryParse(txtQuantity.Text, out decimal quantity))
                        {
                            System.Windows.MessageBox.Show("La cantidad no es válida.", "Mensaje");
                            // Returning here skips the grid rebind. Lines already changed earlier
                            // in this same pass keep their new quantity.
                            return;
                        }
                        // The scanned quantity replaces any earlier value for the line; it does
                        // not add to it.
                        detail.QuantityInUM = quantity;
                        detail.Indicted = true;
                        found = true;
                    }
                }
                // Recargar lista
                dgMassiveInventory.ItemsSource = null;
                // Clearing the source first makes the grid rebuild its rows from the current
                // values, even if the items raise no change notifications.
                dgMassiveInventory.ItemsSource = OC.Order.PurchaseOrderDetails;
                // Formatear campos a iniciales
                if (found) txtQuantity.Text = "";
            }
        }
        #endregion
    }
}
