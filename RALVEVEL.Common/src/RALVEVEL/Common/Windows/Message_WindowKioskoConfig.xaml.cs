/*
 * A configuration variant of the modal message window. Construction stores the text, type and
 * optional parent, and one constructor relabels both buttons. On load, it shows the text,
 * collapses Cancel for plain messages, focuses OK and fades the parent out; closing fades the
 * parent back in. OK sets DialogResult to true and closes. Cancel closes without a result, so
 * ShowDialog returns false. There is no key handling.
 */
using System.ComponentModel;
using System.Windows;

namespace RALVEVEL.Common.Windows
{
    /// <summary>
    /// Interaction logic for Message_WindowKioskoConfig.xaml
    /// </summary>
    public partial class Message_WindowKioskoConfig 
    {
          #region Properties

        Window parent { get; set; }

        /// <summary>
        /// Public and read only at load, so it can be changed after construction and before the
        /// window is shown.
        /// </summary>
        public string message { get; set; }

        MessageType messageType { get; set; }


        #endregion

        #region Constructors

        public Message_WindowKioskoConfig(string message)
        {
            InitializeComponent();
            this.message = message;
        }

        public Message_WindowKioskoConfig(string message, MessageType messageType)
        {
            InitializeComponent();
            this.message = message;
            this.messageType = messageType;
        }

        public Message_WindowKioskoConfig(string message, MessageType messageType, Window parent)
        {
            InitializeComponent();
            this.message = message;
            this.messageType = messageType;
            this.parent = parent;
        }

        /// <summary>
        /// Sets the button contents after InitializeComponent, so they replace the labels from the
        /// markup. Button behaviour is the same as in the other constructors.
        /// </summary>
        public Message_WindowKioskoConfig(string message, MessageType messageType, Window parent, bool isConfirmAllTerminals)
        {
            InitializeComponent();
            btnCancel.Content = "Solo a esta terminal";
            btnOk.Content = "Aceptar";

            this.message = message;
            this.messageType = messageType;
            this.parent = parent;
        }

        #endregion

        #region Events

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            tbMessage.Text = message;
            // Only the message type collapses Cancel, so the relabelled Cancel shows only for
            // confirmations.
            if (messageType == MessageType.message)
                btnCancel.Visibility = Visibility.Collapsed;

            btnOk.Focus();

            // Paired with the fade-in in MessageWindow_Closing under the same null check.
            if (parent != null)
                StoryBoardHelper.BeginFadeOut(parent);
        }

        private void MessageWindow_Closing(object sender, CancelEventArgs e)
        {
            if (parent != null)
                StoryBoardHelper.BeginFadeIn(parent);
        }

        #endregion

        #region EventMethods

        public void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Closes without setting DialogResult, so ShowDialog returns false, the same as when the
        /// window is closed by other means.
        /// </summary>
        public void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion 
    }
}
