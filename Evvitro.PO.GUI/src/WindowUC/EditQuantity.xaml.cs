using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Evvitro.PO.Backend.Entities.ProductionOrders;
using Evvitro.PO.Backend.Entities.Transfers;
using RALVEVEL.Common;
using RALVEVEL.Common.Windows;

namespace Evvitro.PO.GUI.WindowUC {
    /// <summary>
    /// Lógica de interacción para EditQuantity.xaml
    /// </summary>
    public partial class EditQuantity : Window {
        /// <summary>
        /// Only one of these three targets is set, chosen by the constructor used; the others stay
        /// null.
        /// </summary>
        public SubProduct _SubProduct { get; set; }
        public SubProductTransfer _SubProductTransfer { get; set; }
        public DetailBatch _SubProductBatch { get; set; }
        public bool IsFromOPSuggested { get; set; }
        public bool IsFromProductDetail { get; set; }
        public bool AllowPartialLoadPO { get; set; }
        public int WindowId { get; set; }
        private Window parent { get; set; }
        private MessageType messageType { get; set; }

        /// <summary>
        /// WindowId SubProductInProcess makes the dialog read and write QuantityProduced and takes
        /// priority over every flag.
        /// </summary>
        public EditQuantity(SubProduct subProduct, MessageType messageType, Window parent, UtilWindowUC.WindowId windowId) {
            InitializeComponent();
            _SubProduct = subProduct;
            WindowId = (int)windowId;
            this.messageType = messageType;
            this.parent = parent;
        }

        public EditQuantity(SubProduct subProduct, MessageType messageType, Window parent) {
            InitializeComponent();
            _SubProduct = subProduct;
            IsFromOPSuggested = true;
            this.messageType = messageType;
            this.parent = parent;
        }

        public EditQuantity(SubProductTransfer subProductTransfer, MessageType messageType, Window parent) {
            InitializeComponent();
            _SubProductTransfer = subProductTransfer;
            IsFromOPSuggested = false;
            this.messageType = messageType;
            this.parent = parent;
        }

        /// <summary>
        /// WindowId SubProductTransferScannedDetail overrides the product-detail branch and edits
        /// QuantityScanned instead; other ids fall back to AllowPartialLoadPO, which picks
        /// QuantityToProduce over QuantityProduced.
        /// </summary>
        public EditQuantity(DetailBatch subProductBatch, MessageType messageType, Window parent, bool allowPartialLoadPO = false, UtilWindowUC.WindowId windowId = 0) {
            InitializeComponent();
            _SubProductBatch = subProductBatch;
            IsFromProductDetail = true;
            this.AllowPartialLoadPO = allowPartialLoadPO;
            this.WindowId = (int)windowId;
            this.messageType = messageType;
            this.parent = parent;
        }

        /// <summary>
        /// Branch order must match UpdateQuantity exactly, so the value shown is the same field
        /// that gets written back.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e) {
            if (this.WindowId == (int)UtilWindowUC.WindowId.SubProductInProcess)
                txtQuantity.Text = _SubProduct.QuantityProduced.ToString();
            else if (this.WindowId == (int)UtilWindowUC.WindowId.SubProductTransferScannedDetail)
                txtQuantity.Text = _SubProductBatch.QuantityScanned.ToString();
            else if (IsFromOPSuggested) txtQuantity.Text = _SubProduct.Quantity.ToString();
            else if (IsFromProductDetail) {
                if (AllowPartialLoadPO)
                    txtQuantity.Text = _SubProductBatch.QuantityToProduce.ToString();
                else
                    txtQuantity.Text = _SubProductBatch.QuantityProduced.ToString();
            }
            else txtQuantity.Text = _SubProductTransfer.Quantity.ToString();
            // Selecting all lets the first key typed replace the current value.
            txtQuantity.SelectAll();
            txtQuantity.Focus();
            //Para aplicar la transparencia
            if (parent != null) StoryBoardHelper.BeginFadeOut(parent);
        }

        /// <summary>
        /// Blank or whitespace-only text is stored as 0, so " " becomes 0. Parsing uses the current
        /// culture; text such as "." or "1.2." that gets past the input filter is refused by
        /// btnOk_Click before this runs.
        /// </summary>
        private void UpdateQuantity() {
            if (this.WindowId == (int)UtilWindowUC.WindowId.SubProductInProcess)
                _SubProduct.QuantityProduced = Convert.ToDecimal(String.IsNullOrEmpty(txtQuantity.Text.Trim()) ? "0" : txtQuantity.Text.Trim());
            else if (this.WindowId == (int)UtilWindowUC.WindowId.SubProductTransferScannedDetail)
                _SubProductBatch.QuantityScanned = Convert.ToDecimal(String.IsNullOrEmpty(txtQuantity.Text.Trim()) ? "0" : txtQuantity.Text.Trim());
            else if (IsFromOPSuggested) _SubProduct.Quantity = Convert.ToDecimal(String.IsNullOrEmpty(txtQuantity.Text.Trim()) ? "0" : txtQuantity.Text.Trim());
            else if (IsFromProductDetail) {
                if (AllowPartialLoadPO)
                    _SubProductBatch.QuantityToProduce = Convert.ToDecimal(String.IsNullOrEmpty(txtQuantity.Text.Trim()) ? "0" : txtQuantity.Text.Trim());
                else
                    _SubProductBatch.QuantityProduced = Convert.ToDecimal(String.IsNullOrEmpty(txtQuantity.Text.Trim()) ? "0" : txtQuantity.Text.Trim());
            }
            else _SubProductTransfer.Quantity = Convert.ToDecimal(String.IsNullOrEmpty(txtQuantity.Text.Trim()) ? "0" : txtQuantity.Text.Trim());
        }

        /// <summary>
        /// Aplica la transparencia cuando se cierra la ventana
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e) {
            // Undoes the fade applied on load; it runs on every close path, whether Accept, Cancel
            // or a key.
            if (parent != null) StoryBoardHelper.BeginFadeIn(parent);
        }

        #region Eventos de los botones
        /// <summary>
        /// Una vez que se presiona el botón aceptar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnOk_Click(object sender, RoutedEventArgs e) {
            // The quantity is written to the bound object before DialogResult is set; Cancel never
            // writes, so the object keeps its old value. Text that is not a number keeps the
            // dialog open for correction.
            if (!String.IsNullOrEmpty(txtQuantity.Text.Trim()) && !decimal.TryParse(txtQuantity.Text.Trim(), out _)) {
                Util.ShowWarning("La cantidad no es válida, favor de revisar.", this);
                return;
            }
            UpdateQuantity();
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Una vez que se presiona el botón cancelar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnCancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
        #endregion

        /// <summary>
        /// Eventos de teclado disponibles en la ventana
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e) {
            // Z and Delete both close the dialog as Cancel, so Delete cannot be used to erase
            // digits in the box.
            if (e.Key == Key.Z || e.Key == Key.Delete) {
                btnCancel_Click(null, e);
            }
            base.OnKeyDown(e);
        }
        /// <summary>
        /// Evalua la entrada de datos en el textbox de "Cantidad" para solo permitir teclas numéricas
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtQuantity_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Each keystroke is checked alone: a "." is allowed only if the current text plus "."
            // still parses, and anything else must parse as a number by itself. Pasted text and
            // space input are not checked here, so UpdateQuantity can still receive bad text.
            bool isNotValid = false;
            decimal number;
            if (e.Text.Trim() == "." && !decimal.TryParse(txtQuantity.Text.Trim() + e.Text.Trim(),out number)) isNotValid = true;
            else if (e.Text.Trim() != "." && !decimal.TryParse(e.Text.Trim(), out number)) isNotValid = true;
            e.Handled = isNotValid;
        }
    }
}
