// Replacement of the commercial PDF library's Code 128 bar code: the value is encoded in code set B
// with its check character and drawn as bars through PDFsharp.
using System.Collections.Generic;
using PdfSharp.Drawing;

namespace ceTe.DynamicPDF.PageElements.BarCoding
{
    public class Code128 : PageElement
    {
        // Bar and space widths, in modules, of the symbol values 0 to 105, then the stop pattern.
        private static readonly string[] Patterns =
        {
            "212222", "222122", "222221", "121223", "121322", "131222", "122213", "122312", "132212", "221213",
            "221312", "231212", "112232", "122132", "122231", "113222", "123122", "123221", "223211", "221132",
            "221231", "213212", "223112", "312131", "311222", "321122", "321221", "312212", "322112", "322211",
            "212123", "212321", "232121", "111323", "131123", "131321", "112313", "132113", "132311", "211313",
            "231113", "231311", "112133", "112331", "132131", "113123", "113321", "133121", "313121", "211331",
            "231131", "213113", "213311", "213131", "311123", "311321", "331121", "312113", "312311", "332111",
            "314111", "221411", "431111", "111224", "111422", "121124", "121421", "141122", "141221", "112214",
            "112412", "122114", "122411", "142112", "142211", "241211", "221114", "413111", "241112", "134111",
            "111242", "121142", "121241", "114212", "124112", "124211", "411212", "421112", "421211", "212141",
            "214121", "412121", "111143", "111341", "131141", "114113", "114311", "411113", "411311", "113141",
            "114131", "311141", "411131", "211412", "211214", "211232", "2331112"
        };
        private const int StartB = 104;
        private const int Stop = 106;
        private const float ModuleWidth = 1f;

        private readonly string value;
        private readonly float x, y, height;

        public Code128(string value, float x, float y, float height)
        {
            this.value = value;
            this.x = x;
            this.y = y;
            this.height = height;
        }

        /// <summary>Start B, the characters, the check character and the stop, as symbol values.</summary>
        internal List<int> Symbols()
        {
            var symbols = new List<int> { StartB };
            int check = StartB;
            for (int i = 0; i < value.Length; i++)
            {
                int symbol = value[i] - 32;
                symbols.Add(symbol);
                check += symbol * (i + 1);
            }
            symbols.Add(check % 103);
            symbols.Add(Stop);
            return symbols;
        }

        internal override void Draw(XGraphics g, float offsetX, float offsetY)
        {
            double left = x + offsetX;
            foreach (int symbol in Symbols())
            {
                string pattern = Patterns[symbol];
                for (int i = 0; i < pattern.Length; i++)
                {
                    double w = (pattern[i] - '0') * ModuleWidth;
                    if (i % 2 == 0)
                        g.DrawRectangle(XBrushes.Black, left, y + offsetY, w, height);
                    left += w;
                }
            }
        }
    }
}
