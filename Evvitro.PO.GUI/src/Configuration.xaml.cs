/*
 * Hosts the printer and scale settings panels in one content area, showing the printer panel when
 * the window loads. Each panel is built on first use and kept, so switching back shows the same
 * instance. The back button opens a new main window and closes this one.
 */
using System;
using System.Windows;

namespace Evvitro.PO.GUI
{
    /// <summary>
    /// Interaction logic for Configuration.xaml
    /// </summary>
    public partial class Configuration : Window
    {
        private Window _parent;
        private Window parent { get { if (_parent == null) { _parent = Window.GetWindow(this); } return _parent; } set { _parent = value; } }

        private GUI.ConfigurationUC.ScaleUC _scale_UC;
        /// <summary>
        /// Created on the first read and cached in the backing field, so every later click reuses
        /// this object.
        /// </summary>
        private GUI.ConfigurationUC.ScaleUC scale_UC { get { if (_scale_UC == null) { _scale_UC = new GUI.ConfigurationUC.ScaleUC(); } return _scale_UC; } set { _scale_UC = value; } }

        private GUI.ConfigurationUC.PrinterUC _printer_UC;
        private GUI.ConfigurationUC.PrinterUC printer_UC { get { if (_printer_UC == null) { _printer_UC = new GUI.ConfigurationUC.PrinterUC(); } return _printer_UC; } set { _printer_UC = value; } }

        public Configuration()
        {
            InitializeComponent();
        }


        #region General
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowUC(printer_UC);
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            OpenMainWindow();
        }

        private void btnScale_Click(object sender, RoutedEventArgs e)
        {
            ShowUC(scale_UC);
        }

        private void btnPrinter_Click(object sender, RoutedEventArgs e)
        {
            ShowUC(printer_UC);
        }
        #endregion

        public void OpenMainWindow()
        {
            var window = new Evvitro.PO.GUI.MainWindow();
            window.Show();
            // The main window is shown before this one closes, so the application always has an
            // open window.
            this.Close();
        }

        private void ShowUC(System.Windows.Controls.UserControl uc)
        {
            // Clearing the content first detaches the previous panel before the new one is set,
            // and a garbage collection is forced after each swap.
            this.WindowContent.Content = null;
            this.WindowContent.Content = uc;
            GC.Collect();
        }
    }
}
