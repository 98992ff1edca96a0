/*
 * Settings panel for a scale's serial connection and command: on load it selects each combo box's
 * entry whose text matches the stored Configuration value and fills the command box, and on save
 * it writes each control's text back through Configuration.UpdateConfiguration, then reloads the
 * configuration and confirms. Exceptions from either path are published and shown in a modal error
 * dialog owned by the hosting window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using RALVEVEL.Common.Windows;
using RALVEVEL.Common.ExceptionManagement;
using Evvitro.PO.Backend;
using Microsoft.Win32;

namespace Evvitro.PO.GUI.ConfigurationUC
{
    using Configuration = Evvitro.PO.Backend.Configuration;

    /// <summary>
    /// Interaction logic for ScaleUC.xaml
    /// </summary>
    public partial class ScaleUC : UserControl
    {
        Window _parent = null;
        /// <summary>
        /// The hosting window is looked up on first use rather than in the constructor, and a
        /// non-null result is cached in _parent.
        /// </summary>
        private Window parent { get { if (_parent == null) _parent = Window.GetWindow(this); return _parent; } set { _parent = value; } }

        public ScaleUC()
        {
            InitializeComponent();
        }

               

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadConfigurations();
            }
            catch (Exception ex)
            {
                // Publish's returned message is what the user sees, in a dialog owned by the
                // hosting window.
                Message_Window msg = new Message_Window(string.Format(ExceptionManagement.Publish(ex, null).Message), MessageType.Error, parent);
                msg.ShowDialog();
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
                Message_Window msg = new Message_Window(string.Format(ExceptionManagement.Publish(ex, null).Message), MessageType.Error, parent);
                msg.ShowDialog();
            }
        }


        public void LoadConfigurations()
        {
            
            // Each combo box is selected by matching its item text against the stored string, so
            // the XAML item contents must be spelled the same way as the saved values.
            cmbPort.SelectedIndex = GetSelectedIndex(cmbPort, Configuration.ScalePort);
            cmbBaudRate.SelectedIndex =GetSelectedIndex(cmbBaudRate, Configuration.ScaleBaudRate);
            cmbParity.SelectedIndex = GetSelectedIndex(cmbParity, Configuration.ScaleParity);
            cmbBits.SelectedIndex = GetSelectedIndex(cmbBits, Configuration.ScaleBits);
            cmbStopBits.SelectedIndex = GetSelectedIndex(cmbStopBits, Configuration.ScaleStopBits);
            cmbScale.SelectedIndex = GetSelectedIndex(cmbScale, Configuration.ScaleBrand);
            txtComand.Text = Configuration.ScaleComand;
        }

        /// <summary>
        /// Returns the position of the first item whose content text equals text; for items "COM1",
        /// "COM2" and text "COM2" the loop returns 1.
        /// </summary>
        private int GetSelectedIndex(ComboBox combo, string text)
        {
            int i = 0;
            foreach (ComboBoxItem item in combo.Items)
            {
                if (item.Content.ToString() == text)
                    return i;
                i++;
            }
            return i;
        }

        public void SaveConfigurations()
        {
            // Each setting is stored as the control's displayed text, the same form
            // GetSelectedIndex matches against on the next load.
            Configuration.UpdateConfiguration(Configuration.ConfigurationName.ScaleBrand, cmbScale.Text);
            Configuration.UpdateConfiguration(Configuration.ConfigurationName.ScalePort, cmbPort.Text);
            Configuration.UpdateConfiguration(Configuration.ConfigurationName.ScaleBaudRate, cmbBaudRate.Text);
            Configuration.UpdateConfiguration(Configuration.ConfigurationName.ScaleParity, cmbParity.Text);
            Configuration.UpdateConfiguration(Configuration.ConfigurationName.ScaleBits, cmbBits.Text);
            Configuration.UpdateConfiguration(Configuration.ConfigurationName.ScaleStopBits, cmbStopBits.Text);
            Configuration.UpdateConfiguration(Configuration.ConfigurationName.ScaleComand, txtComand.Text);
            // Runs only after every update above has returned; if one throws, neither the reload
            // nor the confirmation happens and btnSave_Click shows the error instead.
            Configuration.LoadConfiguration();
            Message_Window msg = new Message_Window("Se guardaron las configuraciones.", MessageType.Information, parent);
            msg.ShowDialog();
        }
    }
}
