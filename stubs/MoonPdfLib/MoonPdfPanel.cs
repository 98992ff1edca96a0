// Stand-in of the PDF viewer panel: it keeps the open document, the current page and the zoom, and
// shows them as text instead of rendering the pages.
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using MoonPdfLib.MuPdf;

namespace MoonPdfLib
{
    public enum ViewType { SinglePage, Facing, BookView }

    public enum PageRowDisplayType { SinglePageRow, ContinuousPageRows }

    public class MoonPdfPanel : UserControl
    {
        private const double ZoomStep = 1.25;
        private readonly TextBlock status = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

        public MoonPdfPanel()
        {
            Content = status;
        }

        public ViewType ViewType { get; set; }
        public PageRowDisplayType PageRowDisplay { get; set; }
        public Thickness PageMargin { get; set; }
        public IPdfSource CurrentSource { get; private set; }
        public int PageCount { get; private set; }
        public int CurrentPageNumber { get; private set; }
        public double CurrentZoom { get; private set; } = 1;

        public void Open(IPdfSource source)
        {
            CurrentSource = source;
            // Only a MemorySource is read here; any other source, such as a file, gives no bytes
            // and counts as one page, whereas MoonPdfLib opens every source through MuPdf.
            byte[] bytes = (source as MemorySource)?.Bytes ?? new byte[0];
            PageCount = Math.Max(1, Regex.Matches(Encoding.Latin1.GetString(bytes), @"/Type\s*/Page\b").Count);
            CurrentPageNumber = 1;
            Show();
        }

        public void ZoomToHeight()
        {
            // This resets the zoom to 100% instead of fitting the page height to the panel, as
            // MoonPdfLib does.
            CurrentZoom = 1;
            Show();
        }

        public void ZoomIn()
        {
            CurrentZoom *= ZoomStep;
            Show();
        }

        public void ZoomOut()
        {
            CurrentZoom /= ZoomStep;
            Show();
        }

        public void GotoPreviousPage()
        {
            CurrentPageNumber = Math.Max(1, CurrentPageNumber - 1);
            Show();
        }

        public void GotoNextPage()
        {
            CurrentPageNumber = Math.Min(PageCount, CurrentPageNumber + 1);
            Show();
        }

        private void Show()
        {
            status.Text = CurrentSource == null ? "" : string.Format("Página {0} de {1} ({2:P0})", CurrentPageNumber, PageCount, CurrentZoom);
        }
    }
}
