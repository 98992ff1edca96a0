/*
 * Shows one received purchase order as a grid of detail lines and lets the user reject it or
 * accept it as a transfer into stock. The constructor shows the summary it is given, and LoadGrid
 * then fetches the full detail into OC, which every handler reads. Barcode scans mark lines in
 * place. Accepting needs every line marked, then calls AcceptPurchaseOrder with ids from both the
 * summary and the detail, writes a PDF and asks Main to reopen the received list.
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
    /// Lógica de interacción para DetailReceivedPurchaseOrders.xaml
    /// </summary>
    public partial class DetailReceivedPurchaseOrders : UserControl
    {
        /// <summary>
        /// Owner for the message dialogs, looked up when first needed and looked up again while it
        /// is still null.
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
        /// One repository instance serves the fetch, reject and accept calls made by this control.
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
        /// Refers to the Backend.Helpers.File type from the alias above; it is created lazily and
        /// only used to hand over the PDF bytes.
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
        /// Order is the summary from the caller and stays in use: AcceptPurchaseOrder reads its
        /// subsidiary and warehouse ids. OC is null until LoadGrid completes.
        /// </summary>
        PurchaseOrder Order;
        MainWindow Main;
        PurchaseOrderComplete OC;
        #endregion

        #region Constructors
        public DetailReceivedPurchaseOrders(MainWindow main, PurchaseOrder order)
        {
            InitializeComponent();
            Main = main;
            Order = order;
            // These summary values show until LoadGrid overwrites them with the fetched detail.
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
        /// Runs as async void, so the constructor neither waits for it nor sees its failure;
        /// failures are published and shown here instead.
        /// </summary>
        async void LoadGrid()
        {
            try
            {
                OC = await OrderRepository.GetReceivedOrdersDetail(Order.Id, Order.WarehouseId);
                // Binding to the detail collection itself lets the barcode handler's edits show
                // after a rebind.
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
                // Forces a garbage collection whenever the control is unloaded.
                GC.Collect();
            }
            catch (Exception ex)
            {
                ExceptionManagement.Publish(ex);
                // This is the only dialog in the control created without an owner window.
                Message_Window messageWindow = new Message_Window(string.Format(ex.Message), MessageType.Error);
                messageWindow.ShowDialog();
            }
        }

        private void cbChanged_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Before LoadGrid has finished, OC is null and the click ends in the catch below with the
        /// exception message.
        /// </summary>
        private async void BtnRefuse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Message_Window messageWindow = new Message_Window("Estás seguro que deseas rechazar la orden de compra?", MessageType.Warning,parent);

                if (messageWindow.ShowDialog() == true)
                {
                    // Rejection calls PurchaseOrderConfirmation_Partial with the target subsidiary
                    // id and the order id as strings.
                    Result result = await OrderRepository.PurchaseOrderConfirmation_Partial(OC.Order.TargetSubsidiaryId.ToString(),OC.Order.Id.ToString());

                    System.Windows.MessageBox.Show(result.mesage, "Mensaje");

                    // A result type other than 1 leaves this control open after the message.
                    if (result.type == 1)
                    {
                        Main.OpenReceivedPurchaseOrders();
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
        /// A click before LoadGrid has filled OC throws inside the try, and the message is shown by
        /// the catch below.
        /// </summary>
        private async void btnTransfer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Origin and destination are the reverse of the issued-order screen:
                // TargetSubsidiaryName is named as the origin and SubsidiaryName as the
                // destination.
                Message_Window messageWindow = new Message_Window("" +
                "Estás seguro que deseas realizar la transferencia de " + OC.Order.PurchaseOrderDetails.Count() + " productos desde la sucursal " + OC.Order.TargetSubsidiaryName + " a la sucursal " + OC.Order.SubsidiaryName + "? " +
                "El movimiento quedará registrado con el usuario " + OC.Order.IssuerUserName + ", con fecha de: " + DateTime.Now.ToString() +
                "\nAl realizar la transferencia se emitirá una factura electrónica.",
                MessageType.Warning, parent);
                if (messageWindow.ShowDialog() == true)
                {
                    string products = "";
                    bool complete = true;
                    foreach (var product in OC.Order.PurchaseOrderDetails)
                    {
                        // Builds the same '!'-separated, '|'-terminated line format as the
                        // issued-order screen. For example, Quantity 2, UnitCost 5, Amount 10,
                        // unit 1, product 4, presentation 6 and order 8 give "2!
                        // !5!10!0!0!1!4!6!8! ! !<now>!<content>|". Quantity is sent, not
                        // QuantityInUM.
                        products = products
                                 + product.Quantity + "! !"
                                 + product.UnitCost + "!"
                                 + product.Amount + "!0!0!"
                                 + product.UnitOfMeasureId + "!" + product.ProductId + "!" + product.PresentationId + "!" + product.PurchaseOrderId + "! ! !" + DateTime.Now.ToString() + "!" + product.PresentationContent + "|";
                        // Any unmarked line blocks the acceptance. With no detail lines at all,
                        // complete stays true and an empty product string is sent.
                        if (product.Indicted == false) complete = false;
                    }
                    if (!complete) System.Windows.MessageBox.Show("Faltan artículos por ingresar", "Mensaje");
                    else
                    {
                        // The second and third ids come from the summary Order, and the fourth and
                        // fifth from the fetched OC. The fixed " " and "0" arguments and "False"
                        // (false.ToString()) are sent as they stand, and the time is in the
                        // current culture's format.
                        Result result = await OrderRepository.AcceptPurchaseOrder(OC.Order.Reference,
                                                                                  Order.SubsidiaryId.ToString(),
                                                                                  Order.WarehouseId.ToString(),
                                                                                  OC.Order.SubsidiaryId.ToString(),
                                                                                  OC.Order.WarehouseId.ToString(),
                                                                                  products,
                                                                                  OC.Order.Id.ToString(),
                                                                                  " ",
                                                                                  " ",
                                                                                  " ",
                                                                                  "0",
                                                                                  " ",
                                                                                  DateTime.Now.ToString(),
                                                                                  false.ToString(),
                                                                                  "0",
                                                                                  "0"
                                                                                  );

                        System.Windows.MessageBox.Show(result.mesage, "Mensaje");

                        if (result.type == 1)
                        {
                            // Generar PO en PDF y abrirlo
                            MemoryStream ms = new MemoryStream();
                            PdfGenerator pdf = new PdfGenerator();
                            // The PDF is built from OC.Order with 1 as the last argument, where
                            // the issued-order screen passes 0.
                            pdf.GeneratePDF(ref ms, OC.Order, 1);
                            File.WriteFile(ms.ToArray());


                            // Runs only when the result type is 1, after the PDF bytes have been
                            // handed to the File helper.
                            Main.OpenReceivedPurchaseOrders();
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Exceptions, including one from the PDF write, are shown here but not published.
                System.Windows.MessageBox.Show(ex.Message, "Mensaje");
            }
        }

        private void txtBarcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Nothing happens until the text reaches 12 characters and the order detail has loaded.
            // Each further keystroke after a match matches again with an empty quantity, which
            // becomes 1.
            if (txtBarcode.Text.Length >= 12 && OC != null)
            {
                bool found = false;
                // Escribir cantidad y barcode
                foreach (var detail in OC.Order.PurchaseOrderDetails)
                {
                    // Every detail line with a matching barcode gets the same quantity. When
                    // nothing matches, the quantity box is kept.
                    if (detail.Barcode == txtBarcode.Text)
                    {
                        // An empty quantity box means one unit for this scan.
                        if (txtQuantity.Text == "") txtQuantity.Text = "1";
                        // The text is parsed with the current culture; non-numeric input is refused.
                        if (!decimal.TryParse(txtQuantity.Text, out decimal quantity))
                        {
                            System.Windows.MessageBox.Show("La cantidad no es válida.", "Mensaje");
                            // Leaving here skips the rebind below, although lines matched earlier
                            // in this pass already hold the new quantity.
                            return;
                        }
                        // The value overwrites the line's quantity; scanning the same barcode
                        // again does not add to it.
                        detail.QuantityInUM = quantity;
                        detail.Indicted = true;
                        found = true;
                    }
                }
                // Recargar lista
                dgMassiveInventory.ItemsSource = null;
                // Setting the source to null first forces the grid to redraw its rows with the
                // edited values.
                dgMassiveInventory.ItemsSource = OC.Order.PurchaseOrderDetails;
                // Formatear campos a iniciales
                if (found) txtQuantity.Text = "";
            }
        }
        #endregion
    }
}
