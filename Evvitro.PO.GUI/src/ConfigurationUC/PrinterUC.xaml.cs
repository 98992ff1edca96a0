/*
 * Lets the user choose one of the printers installed on the machine and store it as the
 * application's printer setting. On load, the combo box is filled with the installed printer names
 * and then shows the stored value. The save button writes the combo text to the configuration,
 * reloads the configuration and shows a confirmation. Errors in either handler are published and
 * shown in a modal error window owned by the hosting window.
 */
using Evvitro.PO.Backend;
using System;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;

namespace Evvitro.PO.GUI.ConfigurationUC
{
    using Configuration = Evvitro.PO.Backend.Configuration;

    /// <summary>
    /// Lógica de interacción para PrinterUC.xaml
    /// </summary>
    public partial class PrinterUC : UserControl
    {
        private Window _parent;

        /// <summary>
        /// Resolves the hosting window on first use and caches it; while the lookup yields null,
        /// later reads try again.
        /// </summary>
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
                this._parent = value;
            }
        }

        public PrinterUC()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (var printer in PrinterSettings.InstalledPrinters)
                {
                    cmbPrinters.Items.Add(printer);
                }

                // Runs after the list is filled, so the stored printer name is set against the
                // added entries.
                LoadConfigurations();
            }
            catch (Exception ex)
            {
                // Failures while listing printers or applying the stored value are shown to the
                // user, not rethrown.
                new RALVEVEL.Common.Windows.Message_Window(
                        RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex, null).Message,
                        RALVEVEL.Common.Windows.MessageType.Error, parent).ShowDialog();
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveConfigurations();
            }
            catch (Exception ex)
            {
                new RALVEVEL.Common.Windows.Message_Window(
                        RALVEVEL.Common.ExceptionManagement.ExceptionManagement.Publish(ex, null).Message,
                        RALVEVEL.Common.Windows.MessageType.Error, parent).ShowDialog();
            }
        }

        public void LoadConfigurations()
        {
            cmbPrinters.Text = Configuration.Printer;
        }

        /// <summary>
        /// Returns the position of the first item whose content text equals text; with no match it
        /// returns the item count, e.g. 3 for three items.
        /// </summary>
        private int GetSelectedIndex(ComboBox combo, string text)
        {
            int count = 0;

            foreach (var item in combo.Items)
            {
                if(((ComboBoxItem)item).Content.ToString() == text)
                {
                    return count;
                }
                else
                {
                    count++;
                }
            }

            return count;
        }

        public void SaveConfigurations()
        {
            // Saves the combo's current text under the printer setting.
            Configuration.UpdateConfiguration(Configuration.ConfigurationName.Printer, cmbPrinters.Text);

            Configuration.LoadConfiguration();

            new RALVEVEL.Common.Windows.Message_Window("Se guardaron las configuraciones.", RALVEVEL.Common.Windows.MessageType.Information, parent).ShowDialog();
        }
    }
}
