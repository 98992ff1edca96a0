/*
 * A kiosk variant of the modal message window that also raises DoneOk or DoneCancel when its
 * buttons are used. Construction stores the text, type and optional parent. On load, it shows the
 * text, collapses Cancel for plain messages, focuses OK and fades the parent out; closing fades
 * the parent back in. OK raises DoneOk, sets DialogResult to true and closes. Cancel, and the Z
 * and Delete keys, raise DoneCancel and close without a result.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace RALVEVEL.Common.Windows
{
    /// <summary>
    /// Interaction logic for Message_WindowKiosko.xaml
    /// </summary>
    public partial class Message_WindowKiosko 
    {
          #region Properties

        Window parent { get; set; }

        /// <summary>
        /// Public and read only at load, so assigning it after construction but before ShowDialog
        /// changes the text shown.
        /// </summary>
        public String message { get; set; }

        MessageType messageType { get; set; }

        /// <summary>
        /// Starts with a no-op delegate, so DoneOk() and DoneCancel() can be invoked with no
        /// subscribers and without a null check.
        /// </summary>
        public event Action DoneOk = () => { };
        public event Action DoneCancel = () => { };

        #endregion

        #region Constructors

        public Message_WindowKiosko(string message)
        {
            InitializeComponent();
            this.message = message;
        }

        public Message_WindowKiosko(string message, MessageType messageType)
        {
            InitializeComponent();
            this.message = message;
            this.messageType = messageType;
        }

        public Message_WindowKiosko(string message, MessageType messageType, Window parent)
        {
            InitializeComponent();
            this.message = message;
            this.messageType = messageType;
            this.parent = parent;
        }

        #endregion

        #region Events

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            tbMessage.Text = message;
            if (messageType == MessageType.message)
                btnCancel.Visibility = Visibility.Collapsed;

            btnOk.Focus();

            // Paired with the fade-in in MessageWindow_Closing, so the parent is restored however
            // the window closes.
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
            // Subscribers run while the window is still open. If a handler throws, DialogResult
            // and Close are never reached.
            DoneOk();
            this.DialogResult = true;
            this.Close();
        }

        public void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Raised before Close, so handlers can still read the window's state.
            DoneCancel();
            this.Close();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Z || e.Key == Key.Delete)
            {
                // Key presses go through btnCancel_Click, so they also raise DoneCancel, then fall
                // through to base.OnKeyDown.
                btnCancel_Click(null, e);
            }

            base.OnKeyDown(e);
        }

        #endregion       
    }
}
