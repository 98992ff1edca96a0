/*
 * Lets the user pick a department and a date range for the current subsidiary, then downloads an
 * exported report from the inventory repository and saves it as an .xls file the user chooses.
 * When the window loads it sets default dates and fills the department combo from the server. The
 * export button checks both date pickers, and the export call then sends the subsidiary id, the
 * trimmed product text, the department and the dates. Both server replies are JSON, where
 * MessageType "1" means success and any other value shows the reply's Message. Top bar buttons
 * open another window and close this one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;

using static Evvitro.PO.Backend.Context;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Entities.Inventory;
using Evvitro.PO.Backend.Repositories;
using RALVEVEL.Common;
using RALVEVEL.Common.ExceptionManagement;

namespace Evvitro.PO.GUI.ReportsWindowUC
{
    /// <summary>
    /// Lógica de interacción para CardexReport.xaml
    /// </summary>
    public partial class CardexReport : Window
    {
        #region Global variables

        /// <summary>
        /// Departments from the last successful load, used as the items of cbDepartment.
        /// </summary>
        public List<Item> listDepartment { get; set; }

        #endregion

        #region Repositories

        /// <summary>
        /// Backing field for inventoryRepository; stays null until the first read.
        /// </summary>
        private InventoryRepository _inventoryRepository;
        /// <summary>
        /// Created the first time it is read and then reused; the setter lets callers supply their
        /// own instance.
        /// </summary>
        public InventoryRepository inventoryRepository
        {
            get
            {
                if (_inventoryRepository == null)
                {
                    _inventoryRepository = new InventoryRepository();
                }
                return _inventoryRepository;
            }
            set { _inventoryRepository = value; }
        }

        #endregion
        
        #region Window

        /// <summary>
        /// Cached owner for warning dialogs.
        /// </summary>
        private Window _parent;
        /// <summary>
        /// Resolved through Window.GetWindow on first use and kept only once it is non-null, so a
        /// null result is looked up again on the next read.
        /// </summary>
        private Window parent
        {
            get
            {
                if (_parent == null)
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

        #endregion

        public CardexReport()
        {
            InitializeComponent();
        }

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Util.SetInformationTopBar(TopBar, Backend.Context.User.Name, Backend.Context.Subsidiary.Name);

            // The default range runs from the first day of the current month to the current
            // moment.
            dpStartDate.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            dpEndDate.SelectedDate = DateTime.Now;

            // This is not awaited because the method is async void, and it handles its own errors.
            GetDepartmentsBySubsidiary();
        }

        #endregion

        #region Consumptions

        public async void GetDepartmentsBySubsidiary()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                string responseDepartment = await inventoryRepository.GetDepartmentsBySubsidiary(Backend.Context.Subsidiary.Id.ToString());
                // The spinner is stopped before parsing, so a reply that fails to parse reaches
                // the catch with the spinner already ended, and it is ended a second time there.
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);

                JObject jObject = JObject.Parse(responseDepartment);
                if (jObject["MessageType"].ToString() == "1")
                {
                    this.listDepartment = JsonConvert.DeserializeObject<List<Item>>(jObject["departments"].ToString());

                    UtilWindowUC.FillComboBox(cbDepartment, this.listDepartment, true, "Todos", 0, null);
                }
                else
                {
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        #endregion

        #region Events

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DateTime date;
                // The parsed value is thrown away because only the success of the parse matters
                // here, and ExportCardexReport reads the pickers again itself. A picker with no
                // selected date fails this check.
                if (!DateTime.TryParse(Convert.ToString(dpStartDate.SelectedDate), out date))
                {
                    Util.ShowWarning("Fecha inicio incorrecta, favor de revisar.", parent);
                    return;
                }

                if (!DateTime.TryParse(Convert.ToString(dpEndDate.SelectedDate), out date))
                {
                    Util.ShowWarning("Fecha fin incorrecta, favor de revisar.", parent);
                    return;
                }

                // ExportCardexReport is async void and catches its own exceptions, so this catch
                // only sees errors thrown before that method's first await.
                ExportCardexReport();
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Requests the report file from the server and, on success, asks where to save it.
        /// </summary>
        public async void ExportCardexReport()
        {
            try
            {
                Util.StartLoadingSpinner(gridMain, loadingSpinner);
                // Both dates are sent as year-month-day text. The department comes from the
                // combo's SelectedValue, so the combo must already be filled.
                string response = await inventoryRepository.ExportCardexReport(Backend.Context.Subsidiary.Id.ToString(), txtProductName.Text.Trim(), cbDepartment.SelectedValue.ToString(),
                                                                                    Convert.ToDateTime(dpStartDate.SelectedDate).ToString("yyyy-MM-dd"), Convert.ToDateTime(dpEndDate.SelectedDate).ToString("yyyy-MM-dd"));
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                JObject jObject = JObject.Parse(response);
                if (jObject["MessageType"].ToString() == "1")
                {
                    // Json.NET converts the FileStream token into the raw file bytes.
                    byte[] fileStream = jObject["FileStream"].ToObject<byte[]>();

                    var saveFileDialog = new SaveFileDialog
                    {
                        FileName = String.Format("ReporteCardexPorLote_{0}.xls", DateTime.Now.ToString("yyyyMMddHHmmss")),
                        DefaultExt = ".xls"
                    };

                    // If the dialog is cancelled, nothing is written and the downloaded bytes are
                    // dropped.
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        Util.ByteArrayToFile(saveFileDialog.FileName, fileStream);
                    }
                }
                else
                {
                    Util.ShowWarning(jObject["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                Util.EndLoadingSpinner(gridMain, loadingSpinner, null);
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        #endregion

        #region Top Bar
        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            // The target window is shown before this one closes, so there is always an open window
            // during the switch.
            Menu menu = new Menu();
            menu.Show();
            this.Close();
        }

        private void btnMenuSubsidiary_CustomClick(object sender, RoutedEventArgs e)
        {
            SubsidiaryMenu subsidiaryMenu = new SubsidiaryMenu();
            subsidiaryMenu.Show();
            this.Close();
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            Login login = new Login();
            login.Show();
            this.Close();
        }
        #endregion
    }
}
