/*
 * Turns a page template, an XML element whose children describe labels, rectangles, images and
 * lines through their attributes, into a DynamicPDF Letter page. PrintTemplateBase first swaps the
 * default primary colour in each child's fill, border and text colour attributes, then hands the
 * child to PrintBaseElement. PrintBaseElement copies the attributes into private fields through
 * SetValues, dispatches on the element name to one of the Add methods, and resets the fields with
 * clearValues. Because those fields are shared instance state, one instance renders one element at
 * a time. Fonts and images are read from embedded manifest resources, and string selectors map
 * attribute values to enums, with fallbacks for unknown values.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Configuration;
using System.IO;
using System.Globalization;
using ceTe.DynamicPDF.Text;
using ceTe.DynamicPDF;
using ceTe.DynamicPDF.PageElements;
using ceTe.DynamicPDF.PageElements.BarCoding;

namespace Cete.Dynamic.Generator
{
    public  class pdfBase
    {
        /// <summary>
        /// Parsed attribute values of the element being rendered. clearValues resets them after
        /// each element, so a value left unset reads as 0, an empty string, or the enum default.
        /// </summary>
        private float _Width;
        private float _Height;

        private float _X1;
        private float _X2;
        private float _Y1;
        private float _Y2;
        private float _X;
        private float _Y;

        private float _fontSize;
        private fonts _fontName;

        private float _borderWidth;
        private float _cornerRadius;
        
        
        public enum align { Center, Right, Left, Justify, FullJustify };
        /// <summary>
        /// AddLabel only handles Arial, ArialBold, ArialBoldOblique, HelveticaBoldOblique,
        /// Helvetica, HelveticaBold, HelveticaOblique and the two ClanOT fonts; for the other
        /// members the label keeps the Label class's own default font.
        /// </summary>
        public enum fonts { Arial, ArialBold, ArialBoldOblique, HelveticaBoldOblique, Helvetica, HelveticaBold, HelveticaNarrow, HelveticaNarrowBold, HelveticaNarrowOblique, L3OF9, ClanOTNarrowBook, ClanOTNarrowBold, HelveticaOblique }
        public enum verticalAlign { Top, Bottom, Center }
        
        private string _Id = string.Empty;
        private string _Texto = string.Empty;
        private string _fontColor = string.Empty;
        private align _alineacionHorizontal = align.Left;
        private verticalAlign _alineacionVertical = verticalAlign.Center;
        private string _imagePath = string.Empty;
        private LineStyle _style = LineStyle.Solid;
        
        private string _BorderColor = string.Empty;
        private string _fillColor = string.Empty;
        private string _Color = string.Empty;


        /// <summary>
        /// Matches are exact and case-sensitive: "custom", any unlisted value and a differently
        /// cased value such as "Dash" all give Solid.
        /// </summary>
        public LineStyle styleSelector(string style)
        {
            switch (style)
            {
                case "custom":
                    return LineStyle.Solid;
                case "dash":
                    return LineStyle.Dash;
                case "dashLarge":
                    return LineStyle.DashLarge;
                case "dashSmall":
                    return LineStyle.DashSmall;
                case "solid":
                    return LineStyle.Solid;
                case "dots":
                    return LineStyle.Dots;
                default:
                    return LineStyle.Solid;
            }
        }

       /// <summary>
       /// Both the hyphenated and the plain spelling map to HelveticaBold, but the narrow fonts
       /// only match their hyphenated names. Anything unmatched becomes Arial, so no attribute
       /// value can select HelveticaOblique, HelveticaNarrowOblique or L3OF9.
       /// </summary>
       private Func<string, fonts> fontSelector = (fuente) =>
        {
            switch (fuente)
            {
                case "Arial":
                    return fonts.Arial;
                case "ArialBold":
                    return fonts.ArialBold;
                case "ArialBoldOblique":
                    return fonts.ArialBoldOblique;
                case "HelveticaBoldOblique":
                    return fonts.HelveticaBoldOblique;
                case "Helvetica-Narrow-Bold":
                    return fonts.HelveticaNarrowBold;
                case "Helvetica-Narrow":
                    return fonts.HelveticaNarrow;
                case "Helvetica":
                    return fonts.Helvetica;
                case "Helvetica-Bold":
                    return fonts.HelveticaBold;
                case "HelveticaBold":
                    return fonts.HelveticaBold;
                case "ClanOTNarrowBold":
                    return fonts.ClanOTNarrowBold;
                case "ClanOTNarrowBook":
                    return fonts.ClanOTNarrowBook;

                default:
                    return fonts.Arial;
            }
        };
       /// <summary>
       /// Case-sensitive; an unknown value, or "Center" with a capital letter, falls back to Left.
       /// </summary>
       private Func<string, align> alignSelector = (alineacion) =>
       {
           switch (alineacion)
           {
               case "center":
                   return align.Center;
               case "fullJustify":
                   return align.FullJustify;
               case "justify":
                   return align.Justify;
               case "left":
                   return align.Left;
               case "right":
                   return align.Right;
               default: return align.Left;
           }
       };
       /// <summary>
       /// An unknown value gives Top, while clearValues resets to Center. So an element with no
       /// vAlign attribute is centred, but one with vAlign="middle" is top-aligned.
       /// </summary>
       private Func<string, verticalAlign> vAlignSelector = (valign) =>
       {
           switch (valign)
           {
               case "center":
                   return verticalAlign.Center;
               case "bottom":
                   return verticalAlign.Bottom;
               case "top":
                   return verticalAlign.Top;

               default: return verticalAlign.Top;
           }
       };
        /// <summary>
        /// Maps 1 to 12 to the Spanish month name, for example 3 to "Marzo"; 0, negative numbers
        /// and anything above 12 give "N/A".
        /// </summary>
        public static string GetMonth(short month)
        {
            switch (month)
            {
                case 1:
                    return "Enero";
                case 2:
                    return "Febrero";
                case 3:
                    return "Marzo";
                case 4:
                    return "Abril";
                case 5:
                    return "Mayo";
                case 6:
                    return "Junio";
                case 7:
                    return "Julio";
                case 8:
                    return "Agosto";
                case 9:
                    return "Septiembre";
                case 10:
                    return "Octubre";
                case 11:
                    return "Noviembre";
                case 12:
                    return "Diciembre";
                default:
                    return "N/A";
            }
        }

        /// <summary>
        /// First tries the exact resource name "espacionombre.name". If that throws, for example
        /// because GetManifestResourceStream returns null for a missing name and StreamReader
        /// rejects a null stream, it scans every manifest name case-insensitively. For instance
        /// "Templates" and "page.xml" can then still find a resource called "templates.Page.xml".
        /// </summary>
        public string GetStringResource(string name, string ensamblado, string espacionombre, Encoding encoding)
        {
            var texto = string.Empty;
            var asm = System.Reflection.Assembly.Load(ensamblado);
            StreamReader tr = null;
            var asm_streams = asm.GetManifestResourceNames();
            try
            {

                tr = new StreamReader(asm.GetManifestResourceStream(string.Format("{0}.{1}", espacionombre, name)), encoding);
            }
            catch (Exception) {

                foreach (string stream in asm_streams)
                {
                    if (stream.ToLower().Equals(string.Format("{0}.{1}", espacionombre, name).ToLower()))
                    {
                        tr = new StreamReader(asm.GetManifestResourceStream(stream), encoding);
                        break;
                    }
                }
                // Neither lookup matched: the original exception goes on to the caller.
                if (tr == null)
                    throw;
            }

            // The whole resource is read as one string in the given encoding, and the reader is
            // closed before returning.
            texto = tr.ReadToEnd();
            tr.Close();
            tr = null;
            return texto;
        }

        public virtual string AssemblyName { get; set; }

        public virtual string AssemblyNameSpace { get; set; }

        /// <summary>
        /// The image stream comes from GetEmbeddedResource, looked up as
        /// "AssemblyNameSpace.imagePath" in its fixed assembly, so AssemblyNameSpace must be set
        /// first. The explicit width and height then replace the size the image would otherwise
        /// take.
        /// </summary>
        public  void AddImage(string imagePath, float x, float y, float width, float height, ref Page page)
        {

            Image image = new Image(GetEmbeddedResource(AssemblyNameSpace, imagePath), x, y, 100);
            image.Width = width;
            image.Height = height;
            page.Elements.Add(image);
        }
        /// <summary>
        /// Places already loaded image data instead of reading an embedded resource; the width and
        /// height are applied the same way.
        /// </summary>
        public void AddImage(string imagePath, float x, float y, float width, float height, ref Page page, ceTe.DynamicPDF.Imaging.ImageData imageData )
        {

            Image image = new Image(imageData, x, y);
            image.Width = width;
            image.Height = height;
            page.Elements.Add(image);
        }
        

        /// <summary>
        /// The Arial choices map onto the built-in Helvetica fonts, while the ClanOT fonts are
        /// built from embedded .otf files with Latin line breaking, creating a new font object on
        /// every call. An empty textColor leaves the label's default colour.
        /// </summary>
        public  void AddLabel(string text, float x, float y, float width, float height, ref Page page, float fontSize, fonts font, align align, string id, verticalAlign valign, string textColor)
        {
            var fontPath = ConfigurationManager.AppSettings.Get("FontsPath");
            OpenTypeFont fuente = null;
            Label label = new Label(text,x, y, width, height);
            switch (font)
            {
                case fonts.Arial:
                    label.Font = Font.Helvetica;
                    break;
                case fonts.ArialBold:
                    label.Font = Font.HelveticaBold;
                    break;
                case fonts.ArialBoldOblique:
                    label.Font = Font.HelveticaBoldOblique;
                    break;
                case fonts.HelveticaBoldOblique:
                    label.Font = Font.HelveticaBoldOblique;
                    break;
                case fonts.Helvetica:
                    label.Font = Font.Helvetica;
                    break;
                case fonts.HelveticaBold:
                    label.Font = Font.HelveticaBold;
                    break;
                case fonts.HelveticaOblique:
                    label.Font = Font.HelveticaOblique;
                    break;
                case fonts.ClanOTNarrowBook:
                    fuente = new OpenTypeFont(GetEmbeddedResource("Cete.Dynamic.Generator.Fonts", "ClanOTNarrowBook.otf"), LineBreaker.Latin);
                    label.Font = fuente;
                    break;
                case fonts.ClanOTNarrowBold:
                    fuente = new OpenTypeFont(GetEmbeddedResource("Cete.Dynamic.Generator.Fonts", "ClanOTNarrowBold.otf"), LineBreaker.Latin);
                    label.Font = fuente;
                    break;
            }
            label.FontSize = fontSize;
            label.ID = id;

            // The local enums are translated member by member into the library's TextAlign and
            // VAlign values.
            switch (align)
            {
                case align.Center:
                    label.Align = TextAlign.Center;
                    break;
                case align.FullJustify:
                    label.Align = TextAlign.FullJustify;
                    break;
                case align.Justify:
                    label.Align = TextAlign.Justify;
                    break;
                case align.Left:
                    label.Align = TextAlign.Left;
                    break;
                case align.Right:
                    label.Align = TextAlign.Right;
                    break;
            }

            switch (valign)
            {
                case verticalAlign.Top:
                    label.VAlign = VAlign.Top;
                    break;
                case verticalAlign.Center:
                    label.VAlign = VAlign.Center;
                    break;
                case verticalAlign.Bottom:
                    label.VAlign = VAlign.Bottom;
                    break;
            }
            if (!string.IsNullOrEmpty(textColor))
            {
                label.TextColor = new WebColor(textColor);
            }
            page.Elements.Add(label);

        }
        /// <summary>
        /// The x2 coordinate comes first in the parameter list, and PrintBaseElement passes the
        /// values in that order.
        /// </summary>
        public  void AddLine(float x2, float x1, float y1, float y2, float width, ref Page page, LineStyle style, string id,string Color)
        {
            // Widths below 1, including the 0 left by a missing attribute, become 0.5. So 0.3
            // draws at 0.5, while 1 and 2 are kept.
            width = width < 1 ? .5f : width;
            ceTe.DynamicPDF.PageElements.Line line = new ceTe.DynamicPDF.PageElements.Line(x1, y1, x2, y2, width);
            if (!string.IsNullOrEmpty(Color))
            {
                line.Color = new WebColor(Color);
            }
            line.ID = id;
            line.Style = style;
            page.Elements.Add(line);

        }
        public  void AddRectangle(float x, float y, float width, float height, ref Page page, float BorderWidth, string Id, string BorderColor, string FillColor, float CornerRadius)
        {

            ceTe.DynamicPDF.PageElements.Rectangle rectangle = new ceTe.DynamicPDF.PageElements.Rectangle(x, y, width, height);
            // Same rule as for lines: a borderWidth of 0 or 0.8 becomes 0.5, and 1 or more is used
            // as given. Empty border or fill colours keep the library defaults.
            rectangle.BorderWidth = BorderWidth < 1 ? .5f : BorderWidth;
            if (!string.IsNullOrEmpty(BorderColor))
            {
                rectangle.BorderColor = new WebColor(BorderColor);
            }
            if (!string.IsNullOrEmpty(FillColor))
            {
                rectangle.FillColor = new WebColor(FillColor);
            }

            rectangle.ID = Id;
            rectangle.CornerRadius = CornerRadius;
            page.Elements.Add(rectangle);
        }
        /// <summary>
        /// The barcode is built only from the value, its position and its height; its width comes
        /// from the library.
        /// </summary>
        public  void AddCode128(string value, float x, float y, float height, ref Page page, long NUMSEC)
        {
            Code128 code128 = new Code128(value, x, y, height);
            page.Elements.Add(code128);
        }
        
        /// <summary>
        /// Returns the attribute converted to the requested type, or null if the attribute is
        /// missing (the null dereference is caught) or the conversion fails.
        /// </summary>
        private object getAtt(XElement elemento, string AttName, Type tipo)
        {
            object retorno = null;

            try
            {
                retorno = elemento.Attribute(AttName).Value;
                retorno = Convert.ChangeType(retorno, tipo);
            }
            catch (Exception)
            {
                retorno = null;
            }
            return retorno;
        }

        /// <summary>
        /// Copies one attribute into the matching field. Names are case-sensitive, and unknown
        /// attributes are ignored. Numeric values are read with the invariant culture, as the
        /// templates write them ("1.5"), whatever the current culture.
        /// </summary>
        private void SetLinqValuesExtracted(XAttribute at)
        {

            // Attributes are matched by their exact name, so "fontsize" or "Width" is skipped. A
            // non-numeric value in a numeric attribute makes Convert.ToSingle throw, and the
            // exception propagates to the caller.
            switch (at.Name.ToString())
            {
                case "id":
                    _Id = at.Value;
                    break;
                case "align":
                    _alineacionHorizontal = this.alignSelector(at.Value);
                    break;
                case "vAlign":
                    _alineacionVertical = this.vAlignSelector(at.Value);
                    break;
                case "textColor":
                    _fontColor = at.Value;
                    break;
                case "font":
                    _fontName = this.fontSelector(at.Value);
                    break;
                case "fontSize":
                    _fontSize = Convert.ToSingle(at.Value, CultureInfo.InvariantCulture);
                    break;
                case "height":
                    _Height = Convert.ToSingle(at.Value, CultureInfo.InvariantCulture);
                    break;
                case "text":
                    _Texto = at.Value;
                    break;
                case "width":
                    _Width = Convert.ToSingle(at.Value, CultureInfo.InvariantCulture);
                    break;
                case "x":
                    _X = Convert.ToSingle(at.Value, CultureInfo.InvariantCulture);
                    break;
                case "x1":
                    _X1 = Convert.ToSingle(at.Value, CultureInfo.InvariantCulture);
                    break;
                case "x2":
                    _X2 = Convert.ToSingle(at.Value, CultureInfo.InvariantCulture);
                    break;
                case "y":
                    _Y = Convert.ToSingle(at.Value, CultureInfo.InvariantCulture);
                    break;
                case "y1":
                    _Y1 = Convert.ToSingle(at.Value, CultureInfo.InvariantCulture);
                    break;
                case "y2":
                    _Y2 = Convert.ToSingle(at.Value, CultureInfo.InvariantCulture);
                    break;
                case "borderWidth":
                    _borderWidth = Convert.ToSingle(at.Value, CultureInfo.InvariantCulture);
                    break;
                case "path":
                    _imagePath =at.Value;
                    break;
                case "style":
                    _style = this.styleSelector(at.Value);
                    break;

                case "cornerRadius":
                    _cornerRadius = Convert.ToSingle(at.Value, CultureInfo.InvariantCulture);
                    break;
                case "borderColor":
                    _BorderColor = at.Value;
                    break;
                case "fillColor":
                    _fillColor = at.Value;
                    break;
                case "color":
                    _Color = at.Value;
                    break;

            }

        }
        /// <summary>
        /// Attributes are applied in document order; each only sets its own field, so their order
        /// does not change the result.
        /// </summary>
        private void SetValues(XAttribute[] att)
        {
            foreach (XAttribute xatt in att)
            {
                SetLinqValuesExtracted(xatt);

            }

        }
        /// <summary>
        /// Resets the parsed fields so values from one element do not reach the next.
        /// </summary>
        private void clearValues()
        {
            // These defaults equal the field initializers, so every element starts from the same
            // state as the first one rendered.
            this._Id = string.Empty;
            this._Width = 0;
            this._Height = 0;
            this._X1 = 0;
            this._X2 = 0;
            this._Y1 = 0;
            this._Y2 = 0;
            this._X = 0;
            this._Y = 0;
            this._Texto = string.Empty;
            this._fontSize = 0;
            this._fontName = fonts.Arial;
            this._fontColor = string.Empty;
            this._borderWidth = 0;
            this._imagePath = string.Empty;
            this._style = LineStyle.Solid;
            this._alineacionHorizontal = align.Left;
            this._alineacionVertical = verticalAlign.Center;
            this._cornerRadius = 0;
            this._BorderColor = string.Empty;
            this._fillColor = string.Empty;
            this._Color = string.Empty;




        }

        /// <summary>
        /// A public delegate field, so callers can replace it. The default loads the assembly by
        /// its fixed name and looks up "nameSpace.fileName". For example
        /// ("Cete.Dynamic.Generator.Fonts", "ClanOTNarrowBook.otf") looks up
        /// "Cete.Dynamic.Generator.Fonts.ClanOTNarrowBook.otf". GetManifestResourceStream returns
        /// null when no such resource exists.
        /// </summary>
        public Func<string,string,Stream> GetEmbeddedResource = (string nameSpace,string fileName) => 
        {
            System.Reflection.Assembly assy = System.Reflection.Assembly.Load("Cete.Dynamic.Generator");
            return assy.GetManifestResourceStream(string.Format("{0}.{1}", nameSpace, fileName));
        };

        /// <summary>
        /// The prefix is the simple name of the assembly that contains this code, so "logo.png" is
        /// looked up as "&lt;assembly name&gt;.logo.png".
        /// </summary>
        public Func<string, Stream> GetEmbeddedResourceLocal = (string name) => 
        {
            System.Reflection.Assembly assy = System.Reflection.Assembly.GetExecutingAssembly();
            return assy.GetManifestResourceStream(string.Format("{0}.{1}", assy.GetName().Name, name));
        };

        /// <summary>
        /// Reads the resource in one go, sizing the buffer from the stream length, and returns its
        /// bytes.
        /// </summary>
        public Func<string, byte[]> GetBytesEmbeddedResourceLocal = (string name) => 
        {
            System.Reflection.Assembly assy = System.Reflection.Assembly.GetExecutingAssembly();
            string imgRes = string.Format("{0}.{1}", assy.GetName().Name, name);
            Stream oImgStream = assy.GetManifestResourceStream(imgRes);
            int iBufferSize = (int)oImgStream.Length;
            BinaryReader oBinaryReader = new BinaryReader(oImgStream);
            byte[] abImgBytes = oBinaryReader.ReadBytes(iBufferSize);

            oBinaryReader.Close();
            oBinaryReader = null;

            return abImgBytes;
        };
        
       /// <summary>
       /// Element names are compared in lower case, so "Label" and "LABEL" both render as labels,
       /// while attribute names stay case-sensitive. An unknown element name adds nothing, but its
       /// values are still cleared.
       /// </summary>
       public void PrintBaseElement(XElement element, Page page)
        {
            // Values must be parsed before the switch, because each Add call reads them from the
            // fields.
            SetValues(element.Attributes().ToArray());

            switch (element.Name.ToString().ToLower())
            {
                case "label":
                    this.AddLabel(this._Texto, this._X, this._Y, this._Width, this._Height, ref page, this._fontSize, this._fontName, this._alineacionHorizontal, this._Id, _alineacionVertical, this._fontColor);
                    break;
                case "rectangle":
                    AddRectangle(this._X, this._Y, this._Width, this._Height, ref page, this._borderWidth, this._Id, this._BorderColor, this._fillColor, this._cornerRadius);
                    break;
                case "image":
                    this.AddImage(this._imagePath, this._X, this._Y, this._Width, this._Height, ref page);
                    break;
                case "line":
                    this.AddLine(this._X2, this._X1, this._Y1, this._Y2, this._Width, ref page, this._style, this._Id,this._Color);
                    break;
            }
            this.clearValues();
        }
        public  virtual Page PrintTemplateBase(XElement xPage)
        {
            // Renders with the template's own primary colour, so the substitution in the overload
            // leaves the values unchanged.
            return PrintTemplateBase(xPage, "#527D98");
        }

        /// <summary>
        /// Only direct children are rendered, in document order, and later elements draw over
        /// earlier ones. The colour swap edits the caller's XElement in place: after rendering with
        /// "#FF0000", a second call on the same element no longer finds "#527D98" to replace.
        /// </summary>
        public virtual Page PrintTemplateBase(XElement xPage, string primaryColor)
        {
            Page page = new Page(PageSize.Letter, PageOrientation.Portrait, -4f);
            foreach (XElement element in xPage.Elements())
            {
                // The comparison is exact and case-sensitive: "#527d98" is left alone, and a
                // line's "color" attribute is never substituted.
                if (element.Attribute("fillColor") != null && element.Attribute("fillColor").Value == "#527D98")
                {
                    element.Attribute("fillColor").Value = primaryColor;
                }
                if (element.Attribute("borderColor") != null && element.Attribute("borderColor").Value == "#527D98")
                {
                    element.Attribute("borderColor").Value = primaryColor;
                }
                if (element.Attribute("textColor") != null && element.Attribute("textColor").Value == "#527D98")
                {
                    element.Attribute("textColor").Value = primaryColor;
                }

                PrintBaseElement(element, page);


            }

            return page;
        }

    }

}
