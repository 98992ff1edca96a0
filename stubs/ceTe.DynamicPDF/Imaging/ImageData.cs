// Replacement of the commercial PDF library's image data type; Cete.Dynamic.Generator names it only as a parameter.
namespace ceTe.DynamicPDF.Imaging
{
    public abstract class ImageData
    {
        internal abstract byte[] GetBytes();
    }
}
