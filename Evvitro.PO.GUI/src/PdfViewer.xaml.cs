/*
 * Shows a PDF report held in memory in a window, lets the user zoom, page through, save or print
 * it, and on close can reopen the list window it came from. The constructor stores the bytes, the
 * caller id, the filters and the redirect flag. Window_Loaded hands the bytes to PnlPdfViewer, and
 * the save and print handlers later read them back from the viewer's current MemorySource rather
 * than from reportInBytes. Closing clears the stored array. Write and print failures are published
 * through ExceptionManagement and shown as warnings owned by the window from parent.
 */
using MoonPdfLib.MuPdf;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using RALVEVEL.Common;
using RALVEVEL.Common.ExceptionManagement;

namespace Evvitro.PO.GUI
{
    /// <summary>
    /// Interaction logic for PdfViewer.xaml
    /// </summary>
    public partial class PdfViewer : Window
    {
        /// <summary>
        /// Resolves the hosting window on first read through GetWindow(this) and caches it in
        /// _parent; later reads return the cached value until the setter replaces it.
        /// </summary>
        private Window parent
        {
            get
            {
                if (_parent is null)
                {
                    _parent = GetWindow(this);
                }

                return _parent;
            }
            set
            {
                _parent = value;
            }
        }

        private byte[] reportInBytes { get; set; }
        private Window _parent;
        /// <summary>
        /// Identifies which list window opened the viewer; Close_Click uses it to choose what to
        /// reopen.
        /// </summary>
        private Evvitro.PO.Backend.Constants.WPF.Window CallerWindow { get; set; }
        /// <summary>
        /// Kept untyped; only the SubProductTransferHistory branch of Close_Click reads it, casting
        /// it to TransferFilters.
        /// </summary>
        private object Filters { get; set; }
        /// <summary>
        /// When false, Close_Click only closes the viewer and reopens nothing.
        /// </summary>
        private bool IsRedirect { get; set; }
        public PdfViewer(byte[] reportInBytes, Evvitro.PO.Backend.Constants.WPF.Window window, object filters = null, bool isRedirect = true)
        {
            InitializeComponent();
            this.reportInBytes = reportInBytes;
            CallerWindow = window;
            Filters = filters;
            IsRedirect = isRedirect;
            // Subscribes to the Closing event of the window found by GetWindow(this), so
            // Window_Closing runs when it closes.
            GetWindow(this).Closing += Window_Closing;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Drops this reference to the report bytes and forces a collection so a large report
            // is not kept by this field after close; the viewer's MemorySource is not touched
            // here.
            reportInBytes = null;
            GC.Collect();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after InitializeComponent, so PnlPdfViewer exists; the bytes captured by the
            // constructor are opened, then zoomed so the page height fits the viewer.
            PnlPdfViewer.Open(new MemorySource(reportInBytes));
            PnlPdfViewer.ZoomToHeight();

        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {


            // Only the two history callers reopen a window, and only when IsRedirect is true; any
            // other CallerWindow value falls through and the viewer just closes. The transfers
            // list gets the saved filters back, so a Filters value of another type throws on the
            // cast, while the production orders list opens without filters.
            switch (CallerWindow)
            {
                case Evvitro.PO.Backend.Constants.WPF.Window.SubProductTransferHistory:
                    {
                        if (IsRedirect)
                        {
                            Evvitro.PO.GUI.TransferWindowUC.Transfers transfers = new Evvitro.PO.GUI.TransferWindowUC.Transfers()
                            {
                                TransferFilters = (Evvitro.PO.Backend.Entities.Inventory.TransferFilters)Filters,
                            };
                            transfers.Show();
                        }
                        break;
                    }
                case Evvitro.PO.Backend.Constants.WPF.Window.ProductionOrderHistory:
                    {
                        if (IsRedirect)
                        {
                            Evvitro.PO.GUI.ProductionOrderWindowUC.ProductionOrders productionOrders = new Evvitro.PO.GUI.ProductionOrderWindowUC.ProductionOrders();
                            productionOrders.Show();
                        }
                        break;
                    }
            }
            Close();
        }
        private void ZoomInButton_Click(object sender, RoutedEventArgs e)
        {
            PnlPdfViewer.ZoomIn();
        }

        private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            PnlPdfViewer.ZoomOut();
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            PnlPdfViewer.GotoPreviousPage();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            PnlPdfViewer.GotoNextPage();
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns quietly when the viewer holds no document.
            if (PnlPdfViewer.CurrentSource is null) return;

            // The cast relies on the viewer having been opened from a MemorySource, as
            // Window_Loaded does, so Bytes is the report that was loaded.
            var source = (MemorySource)PnlPdfViewer.CurrentSource;
            var dialog = new Microsoft.Win32.SaveFileDialog();
            // The yyyyMMdd HHmmss format gives an eight-digit date, a space and a six-digit time,
            // so saves made in different seconds get different default names.
            dialog.FileName = $"ReporteEvvitro_{DateTime.Now.ToString("yyyyMMdd HHmmss")}.pdf"; // Default file name
            dialog.DefaultExt = ".pdf"; // Default file extension

            // Show save file dialog box
            var result = dialog.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                ByteArrayToFile(dialog.FileName, source.Bytes);
            }
        }

        /// <summary>
        /// Write failures are published and shown to the user, not rethrown.
        /// </summary>
        public void ByteArrayToFile(string fileName, byte[] byteArray)
        {
            try
            {
                // FileMode.Create truncates an existing file of the same name, so saving over an
                // earlier report replaces it completely.
                using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(byteArray, 0, byteArray.Length);
                }
            }
            catch (Exception e)
            {
                Util.ShowWarning(ExceptionManagement.Publish(e).Message, parent);
            }
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            if (PnlPdfViewer.CurrentSource is null) return;

            var source = (MemorySource)PnlPdfViewer.CurrentSource;
            printPDF(source.Bytes);
        }

        public void printPDF(byte[] file)
        {
            try
            {
                // The Acrobat path must be configured and point to an existing file, else a
                // BLException is thrown, caught below and shown as a warning; the path is only
                // checked, since the process below is started from the PDF file.
                string url = System.Configuration.ConfigurationManager.AppSettings.Get("pathAcrobatReader");

                if (string.IsNullOrEmpty(url))
                {
                    throw new BLException("Para imprimir se requiere configurar la ruta de acrobat reader, favor de revisar.");
                }

                if (!File.Exists(url))
                {
                    throw new BLException("Para imprimir se requiere la aplicación acrobat reader, favor de revisar.");
                }

                // The setting is appended to the base directory as is, so it must end with a path
                // separator.
                string urlPDFTemp = System.Configuration.ConfigurationManager.AppSettings.Get("pathTmpToPrint");

                if (string.IsNullOrEmpty(urlPDFTemp))
                {
                    throw new BLException("Para imprimir se requiere configurar la ruta para archivos temporales PDF, favor de revisar.");
                }

                // Purges stale temp PDFs before writing the new one; if the folder does not exist,
                // GetFiles throws and printing stops with a warning.
                RemoveTmpOldFiles(System.AppDomain.CurrentDomain.BaseDirectory + urlPDFTemp);

                // A new GUID name for each print keeps repeated prints from overwriting each
                // other; the file stays in the folder until a print on a later day removes it.
                string filePath = System.AppDomain.CurrentDomain.BaseDirectory + urlPDFTemp + Guid.NewGuid().ToString() + ".pdf";

                File.WriteAllBytes(filePath, file);

                using Process printProcess = new Process();

                // With UseShellExecute, the shell opens the PDF path with the program registered
                // for .pdf files.
                ProcessStartInfo processInfo = new ProcessStartInfo(filePath);
                processInfo.UseShellExecute = true;
                printProcess.StartInfo = processInfo;
                printProcess.Start();
                printProcess.EnableRaisingEvents = true;
            }
            catch (Exception ex)
            {
                Util.ShowWarning(ExceptionManagement.Publish(ex).Message, parent);
            }
        }

        /// <summary>
        /// Deletes every .pdf in pathTmp whose creation date falls before today, comparing dates
        /// only: a file made yesterday at 23:59 goes, one made today at 00:01 stays. The extension
        /// check is case-insensitive through ToLower, and other file types are left alone. A failed
        /// delete throws out of ForEach, and the files after it in the list are not processed.
        /// </summary>
        private void RemoveTmpOldFiles(string pathTmp)
        {
            Directory.GetFiles(pathTmp).Select(c => new FileInfo(c)).Where(c => c.CreationTime.Date < DateTime.Now.Date && c.Extension.ToLower() == ".pdf").ToList().ForEach(c => c.Delete());
        }
    }
}
