/*
 * Static helpers for WPF screens. They fill a top bar, dim and disable a grid while a spinner runs
 * and then restore it, show modal dialogs of three window types, and write bytes to a file. The
 * spinner helpers work as a pair: StartLoadingSpinner, then EndLoadingSpinner, which hands
 * straight to DelayEndLoadingSpinner. Each dialog helper blocks until its window closes.
 * ByteArrayToFile reports failures through ExceptionManagement.Publish instead of throwing.
 */
using System.IO;
using System.Xml.Serialization;
using RALVEVEL.Common.ExceptionManagement;
using RALVEVEL.Common.Windows;

namespace RALVEVEL.Common
{
    using System;
    using System.Resources;
    using System.Windows.Controls;
    using RALVEVEL.Common.Controls;

    public static class Util
    {
        #region Methods

        public static void SetInformationTopBar(TopBarUC topBar, string userName = "", string subsidiaryName = "")
        {
            topBar.UserName = userName;
            topBar.SubsidiaryName = subsidiaryName;
            // DateTime.Now.Date is today's local date with the time part zeroed, so a call at
            // 15:42 stores midnight of the same day.
            topBar.OperationDate = DateTime.Now.Date;
        }

        /// <summary>
        /// Método que inicializa el loading
        /// </summary>
        /// <param name="gridMain"></param>
        /// <param name="loadingSpinner"></param>
        public static void StartLoadingSpinner(Grid gridMain, LoadingSpinner loadingSpinner)
        {
            // Half opacity plus IsEnabled false blocks input to the grid and all its children
            // while the spinner shows.
            gridMain.Opacity = 0.5;
            gridMain.IsEnabled = false;
            loadingSpinner.IsLoading = true;
        }

        public static void EndLoadingSpinner(Grid gridMain, LoadingSpinner loadingSpinner, TextBox txtFocus = null)
        {
            // The restore runs synchronously here; nothing is scheduled for later.
            DelayEndLoadingSpinner(gridMain, loadingSpinner, txtFocus);
        }

        public static void DelayEndLoadingSpinner(Grid gridMain, LoadingSpinner loadingSpinner, TextBox txtFocus = null)
        {
            // Undoes exactly what StartLoadingSpinner set, but forces opacity to 1 whatever it was
            // before the start.
            gridMain.Opacity = 1;
            gridMain.IsEnabled = true;
            loadingSpinner.IsLoading = false;
            // Focus moves only when a text box is passed; otherwise focus stays where it is.
            if (txtFocus != null)
                txtFocus.Focus();
        }

        public static void ShowWarning(string message, System.Windows.Window parent)
        {
            Message_Window messageWindow = new Message_Window(message, MessageType.message, parent);
            // Blocks until the window closes, and the dialog result is discarded.
            messageWindow.ShowDialog();
        }

        public static void ShowMessageKiosko(string message)
        {
            Message_WindowKiosko messageWindow = new Message_WindowKiosko(message, MessageType.message);
            messageWindow.ShowDialog();
        }

        public static void ShowMessageKiosko(string message, System.Windows.Window parent)
        {
            Message_WindowKiosko messageWindow = new Message_WindowKiosko(message, MessageType.message, parent);
            messageWindow.ShowDialog();
        }

        public static bool? ShowConfirmKiosko(string message, System.Windows.Window parent)
        {
            Message_WindowKiosko messageWindow = new Message_WindowKiosko(message, MessageType.confirmation, parent);
            // The result is true only when OK sets DialogResult. The cancel path closes without
            // setting it, so ShowDialog returns false.
            return messageWindow.ShowDialog();
        }

        public static void ShowMessageKioskoConfig(string message, System.Windows.Window parent)
        {
            Message_WindowKioskoConfig messageWindow = new Message_WindowKioskoConfig(message, MessageType.message, parent);
            messageWindow.ShowDialog();
        }

        public static void ByteArrayToFile(string fileName, byte[] byteArray)
        {
            try
            {
                // FileMode.Create replaces an existing file or creates a new one.
                using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(byteArray, 0, byteArray.Length);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a null array, is published with a null second
                // argument and swallowed, so the caller gets no failure signal.
                ExceptionManagement.ExceptionManagement.Publish(ex, null);
            }
        }

        #endregion
    }
}
