// Stand-in of the PDF viewer's document sources: a PDF held in memory.
namespace MoonPdfLib.MuPdf
{
    public interface IPdfSource
    {
    }

    public class MemorySource : IPdfSource
    {
        public MemorySource(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }
    }
}
