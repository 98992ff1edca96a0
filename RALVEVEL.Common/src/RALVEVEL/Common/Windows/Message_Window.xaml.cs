/*
 * A modal message or confirmation window. Its constructors store the text, the type and an
 * optional parent. When the grid loads, it shows the text, collapses Cancel for plain messages,
 * focuses OK and fades the parent out; on closing, it fades the parent back in. OK sets
 * DialogResult to true and closes. Cancel closes without a result, so ShowDialog returns false.
 * The Z and Delete keys act as Cancel.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace RALVEVEL.Common.Windows
{
    /// <summary>
    /// Interaction logic for Message_Window.xaml
    /// </summary>
    public partial class Message_Window 
    {
          #region Properties

        Window parent { get; set; }

        string message { get; set; }

        /// <summary>
        /// Keeps the enum's default value when a constructor does not supply one.
        /// </summary>
        MessageType messageType { get; set; }

        #endregion

        #region Constructors

        public Message_Window(string message)
        {
            InitializeComponent();
            this.message = message;
        }

        public Message_Window(string message, MessageType messageType)
        {
            InitializeComponent();
            this.message = message;
            this.messageType = messageType;
        }

        public Message_Window(string message, MessageType messageType, Window parent)
        {
            InitializeComponent();
            this.message = message;
            this.messageType = messageType;
            this.parent = parent;
        }

        #endregion

        #region Events

        /// <summary>
        /// Runs after construction, so message, messageType and parent are all set by the time it
        /// reads them.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            tbMessage.Text = message;
            // Only the message type hides Cancel; every other type shows both buttons.
            if (messageType == MessageType.message)
                btnCancel.Visibility = Visibility.Collapsed;

            btnOk.Focus();

            // Paired with the fade-in in MessageWindow_Closing under the same null check, so a
            // faded parent is restored on every close path.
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

        public void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Routes to the cancel path even when Cancel is collapsed, and base.OnKeyDown still
            // runs afterwards.
            if (e.Key == Key.Z || e.Key == Key.Delete)
            {
                btnCancel_Click(null, e);
            }

            base.OnKeyDown(e);
        }

        #endregion 
    }
}
