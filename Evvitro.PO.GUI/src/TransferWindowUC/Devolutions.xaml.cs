/*
 * A WPF window that lists received devolutions one page at a time for the current subsidiary. On
 * load it fills the top bar, resets paging to page 1, fills the page-size list and requests the
 * first page. Search, the paging buttons, Enter in the page box and later page-size changes all
 * adjust PageSelected and then call FillDevolutionsReceivedGrid. That method asks the repository
 * for that page and size, parses the JSON reply, binds the rows and refreshes TotalPages and the
 * row-range labels. The menu, logout and edit buttons open another window and close this one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RALVEVEL.Common;
using RALVEVEL.Common.ExceptionManagement;
using RALVEVEL.Common.Controls;
using Evvitro.PO.Backend.Repositories;
using Evvitro.PO.Backend.Entities.Transfers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evvitro.PO.GUI.TransferWindowUC
{
    /// <summary>
    /// Interaction logic for Devolutions.xaml
    /// </summary>
    public partial class Devolutions : Window
    {
        private TransferRepository _transferRepository;
        /// <summary>
        /// Creates a TransferRepository on first read and reuses it afterwards; the setter lets a
        /// caller supply a different instance before the first load.
        /// </summary>
        public TransferRepository transferRepository
        {
            get
            {
                if (_transferRepository == null)
                {
                    _transferRepository = new TransferRepository();
                }
                return _transferRepository;
            }
            set { _transferRepository = value; }
        }
        /// <summary>
        /// One-based page number sent with each request; SetPage keeps it in step with txtPage.
        /// </summary>
        public int PageSelected { get; set; }
        /// <summary>
        /// Page count from the last successful reply; it bounds the Next, Last and typed-page
        /// navigation.
        /// </summary>
        public int TotalPages { get; set; }
        /// <summary>
        /// Stays false until the first page-size selection change, which is then swallowed instead
        /// of triggering a reload.
        /// </summary>
        public bool IsPageSizeSelected { get; set; }
        private Window _parent;
        /// <summary>
        /// Resolved once on first use; it is passed as the owner of every warning dialog.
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
            set { _parent = value; }
        }

        public Devolutions()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                RALVEVEL.Common.Util.SetInformationTopBar(TopBar, Evvitro.PO.Backend.Context.User.Name, Evvitro.PO.Backend.Context.Subsidiary.Name);
                // PageSelected must be set before loading, because the request is built from it.
                SetPage(1);
                // Placeholder until the first reply supplies the real page count.
                TotalPages = 1;
                IsPageSizeSelected = false;
                // Must run before the grid is filled, since the request reads
                // cbPageSize.SelectedValue.
                UtilWindowUC.FillPageSizeDDL(cbPageSize);
                FillDevolutionsReceivedGrid();
            }
            catch (Exception ex)
            {
                RALVEVEL.Common.Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Being async void, exceptions after the await never reach the callers' try/catch blocks,
        /// so every failure path here stops the spinner and shows the warning itself.
        /// </summary>
        public async void FillDevolutionsReceivedGrid()
        {
            try
            {
                RALVEVEL.Common.Util.StartLoadingSpinner(gridMain, loadingSpinner);

                // The reply is expected to carry MessageType, and on success receivedDevolutions,
                // totalPages, page, rowNumberStart, rowNumberEnd and totalRecords; on failure it
                // carries Message.
                JObject resultList = JObject.Parse(await transferRepository.GetDevolutions(PageSelected.ToString(), cbPageSize.SelectedValue.ToString(), Evvitro.PO.Backend.Context.Subsidiary.Id.ToString()));
                // A MessageType of "1" is treated as success; any other value shows the reply's
                // Message instead of binding rows.
                if (resultList["MessageType"].ToString() == "1")
                {
                    List<Devolution> devolutions = new List<Devolution>();
                    devolutions = JsonConvert.DeserializeObject<List<Devolution>>(resultList["receivedDevolutions"].ToString());
                    dgDevolutions.ItemsSource = null;
                    dgDevolutions.ItemsSource = devolutions;
                    dgDevolutions.Visibility = Visibility.Visible;

                    TotalPages = Convert.ToInt32(resultList["totalPages"].ToString());
                    lbTotalPages.Content = string.Format("de {0}", TotalPages.ToString());
                    // Handles a requested page past the end, for example page 5 after a larger
                    // page size leaves 2 pages. The page value from the reply is adopted and shown
                    // in the box.
                    if (PageSelected > TotalPages)
                    {
                        PageSelected = Convert.ToInt32(resultList["page"].ToString());
                        txtPage.Text = PageSelected.ToString();
                    }
                    if (devolutions.Count > 0)
                    {
                        lbDetailRows.Content = string.Format("Mostrando {0} - {1} de {2}", resultList["rowNumberStart"].ToString(), resultList["rowNumberEnd"].ToString(), resultList["totalRecords"].ToString());
                    }
                    else
                    {
                        // When there are no rows, paging is reset to 1 without a further request.
                        lbDetailRows.Content = "Sin registros que mostrar";
                        SetPage(1);
                    }
                    RALVEVEL.Common.Util.EndLoadingSpinner(gridMain, loadingSpinner);
                }
                else
                {
                    RALVEVEL.Common.Util.EndLoadingSpinner(gridMain, loadingSpinner);
                    RALVEVEL.Common.Util.ShowWarning(resultList["Message"].ToString(), parent);
                }
            }
            catch (Exception ex)
            {
                RALVEVEL.Common.Util.EndLoadingSpinner(gridMain, loadingSpinner);
                RALVEVEL.Common.Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Reloads the current page at the current page size; nothing else changes.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FillDevolutionsReceivedGrid();
            }
            catch (Exception ex)
            {
                RALVEVEL.Common.Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnMenu_Click(object sender, RoutedEventArgs e)
        {
            // Each of these navigation handlers shows the target window before closing this one.
            Menu menu = new Menu();
            menu.Show();
            this.Close();
        }

        private void btnMenuSubsidiary_CustomClick(object sender, RoutedEventArgs e)
        {
            SubsidiaryMenu menu = new SubsidiaryMenu();
            menu.Show();
            this.Close();
        }

        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            Login login = new Login();
            login.Show();
            this.Close();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Inside a grid row, the button's DataContext is the Devolution bound to that row,
                // so its Id selects the record to open in the detail window.
                Devolution row = (sender as Button).DataContext as Devolution;
                DevolutionDetail devolutionDetail = new DevolutionDetail(row.Id);
                devolutionDetail.Show();
                this.Close();
            }
            catch (Exception ex)
            {
                RALVEVEL.Common.Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SetPage(1);
                FillDevolutionsReceivedGrid();
            }
            catch (Exception ex)
            {
                RALVEVEL.Common.Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On page 1 the page stays put, but the grid is still reloaded.
                if ((PageSelected - 1) >= 1)
                {
                    SetPage(PageSelected - 1);
                }
                FillDevolutionsReceivedGrid();
            }
            catch (Exception ex)
            {
                RALVEVEL.Common.Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stops at TotalPages from the last reply; the grid is reloaded either way.
                if ((PageSelected + 1) <= TotalPages)
                {
                    SetPage(PageSelected + 1);
                }
                FillDevolutionsReceivedGrid();
            }
            catch (Exception ex)
            {
                RALVEVEL.Common.Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void btnLast_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the page count from the last reply, so it may be stale if the record count
                // has changed since.
                SetPage(TotalPages);
                FillDevolutionsReceivedGrid();
            }
            catch (Exception ex)
            {
                RALVEVEL.Common.Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        private void txtPage_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key.Equals(Key.Return))
                {
                    int page;
                    // Input that is not a number or is out of range, such as "0", "abc" or 7 when
                    // there are 5 pages, puts the current page back in the box. Enter reloads in
                    // every case. PageSelected is assigned directly here because the box already
                    // shows the typed value.
                    if (int.TryParse((sender as TextBox).Text, out page))
                    {
                        if (page > 0 && page <= TotalPages)
                            PageSelected = page;
                        else
                            txtPage.Text = PageSelected.ToString();
                    }
                    else
                        txtPage.Text = PageSelected.ToString();
                    FillDevolutionsReceivedGrid();
                }
            }
            catch (Exception ex)
            {
                RALVEVEL.Common.Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Single place that moves the page number and its text box together.
        /// </summary>
        private void SetPage(int page)
        {
            PageSelected = page;
            txtPage.Text = PageSelected.ToString();
        }

        private void cbPageSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The first change is ignored, which covers a selection set while the list is
                // being filled on load. Later changes go back to page 1, since the old page may
                // not exist at the new size.
                if (!IsPageSizeSelected)
                    IsPageSizeSelected = true;
                else
                {
                    SetPage(1); FillDevolutionsReceivedGrid();
                }
            }
            catch (Exception ex)
            {
                RALVEVEL.Common.Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }
    }
}
