/*
 * Builds a purchase order PDF with DynamicPDF from XML page templates and writes it to a caller's
 * stream. GeneratePDF runs a fixed order: a header page from a template chosen by orderType, then
 * one row per order detail flowing down the pages, then a footer holding the total. The private y
 * field carries the running vertical position through the rows, across page breaks made by
 * CheckAddNewBodyPage, and into AddFooter, which uses it to choose where the footer goes. Whether
 * the order status is Enviada decides the column header, the row columns and the footer template.
 */
using ceTe.DynamicPDF;
using ceTe.DynamicPDF.PageElements;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Evvitro.PO.Backend.Entities;
using Evvitro.PO.Backend.Helpers;

namespace Evvitro.PO.Backend.PDF
{
    public class PdfGenerator : Cete.Dynamic.Generator.pdfBase
    {
        /// <summary>
        /// Recreated by every GeneratePDF call; each page the helpers build is appended to it in
        /// the order it is created.
        /// </summary>
        public Document document { get; set; }
        /// <summary>
        /// Colour written into template elements in place of "#527D98"; it is set in GeneratePDF
        /// before any template is printed.
        /// </summary>
        private string primaryColor { get; set; }
        /// <summary>
        /// Vertical position of the next detail row: set to 213 in AddBodies, reset to 40 after a
        /// page break, and read by AddFooter to pick the footer slot.
        /// </summary>
        private float y { get; set; }
        public void GeneratePDF(ref MemoryStream ms, PurchaseOrder po, byte orderType)
        {
            // The document and primaryColor must be set before CreateHeaderPage runs, because it
            // adds the first page and prints the template with that colour.
            document = new Document();
            primaryColor = "#3055C5";
            Page pdfPage = CreateHeaderPage(po, orderType);
            // pdfPage goes by ref, so after the rows it refers to the last page they reached, and
            // AddFooter writes there.
            AddBodies(ref pdfPage, po, orderType);
            AddFooter(ref pdfPage, po);
            // Drawing comes last, so every page added so far, including a footer-only page, is
            // written into ms.
            document.Draw(ms);
        }
        private Page CreateHeaderPage(PurchaseOrder po, byte orderType)
        {
            // The base class turns the template for orderType into a page using primaryColor; its
            // labels are filled next, and the page becomes the document's first page.
            XElement xPage = XElement.Load(new StringReader(GetHeader(orderType)));
            Page pdfPage = this.PrintTemplateBase(xPage, primaryColor);
            AddHeaderInfo(ref pdfPage, po, orderType);
            document.Pages.Add(pdfPage);
            return pdfPage;
        }
        private void AddHeaderInfo(ref Page pdfPage, PurchaseOrder po, byte orderType)
        {
            // orderType 0 fills company and supplier labels from the subsidiary and supplier
            // fields; any other value shows TargetSubsidiaryName as the company, blanks lblRFC,
            // lblDireccion and lblCiudad, and puts SubsidiaryName in lblBuyNombre.
            if(orderType == 0)
            {
                ChangeLabelText(ref pdfPage, "lblFechaOC", po.PurchaseOrderDate.ToString("yyyy-MM-dd"));
                ChangeLabelText(ref pdfPage, "lblNumOC", po.Id.ToString());
                ChangeLabelText(ref pdfPage, "lblNombreEmpresa", po.SubsidiaryBussinesName == null ? "" : po.SubsidiaryBussinesName);
                ChangeLabelText(ref pdfPage, "lblRFC", po.SubsidiaryLegalNumber == null ? "" : po.SubsidiaryLegalNumber);
                // Two parts are joined only when both are non-null; if either is null the label is
                // blank, so a street with a null suburb gives "".
                ChangeLabelText(ref pdfPage, "lblDireccion",(po.SubsidiaryStreet == null || po.SubsidiarySuburb == null ) ? "" : (po.SubsidiaryStreet + "," + po.SubsidiarySuburb));
                ChangeLabelText(ref pdfPage, "lblCiudad",(po.SubsidiaryCity == null || po.SubsidiaryState == null) ? "" : (po.SubsidiaryCity + ", " + po.SubsidiaryState));
                ChangeLabelText(ref pdfPage, "lblVendNombre", po.SupplierName == null ? "" : po.SupplierName);
                ChangeLabelText(ref pdfPage, "lblVendDireccion",(po.SupplierStreet == null || po.SupplierSuburb == null) ? "" : (po.SupplierStreet + ", " + po.SupplierSuburb));
                ChangeLabelText(ref pdfPage, "lblVendCiudad", (po.SupplierCity == null || po.SupplierState == null) ? "" : (po.SupplierCity + ", " + po.SupplierState));
            }
            else
            {
                ChangeLabelText(ref pdfPage, "lblFechaOC", po.PurchaseOrderDate.ToString("yyyy-MM-dd"));
                ChangeLabelText(ref pdfPage, "lblNumOC", po.Id.ToString());
                ChangeLabelText(ref pdfPage, "lblNombreEmpresa", po.TargetSubsidiaryName == null ? "" : po.TargetSubsidiaryName);
                ChangeLabelText(ref pdfPage, "lblRFC","");
                ChangeLabelText(ref pdfPage, "lblDireccion","");
                ChangeLabelText(ref pdfPage, "lblCiudad","");
                ChangeLabelText(ref pdfPage, "lblBuyNombre",po.SubsidiaryName == null ? "" : po.SubsidiaryName);
            }
        }
        private string GetHeader(byte orderType)
        {
            // Any orderType other than 0 uses headerOCRecibida.xml; labels that AddHeaderInfo sets
            // but a template lacks are skipped by ChangeLabelText.
            if (orderType == 0)
                return this.GetStringResource("headerOCRealizada.xml", "Evvitro.PO.Backend", "Evvitro.PO.Backend.PDF.PurchaseOrder", Encoding.UTF8);
            else
                return this.GetStringResource("headerOCRecibida.xml", "Evvitro.PO.Backend", "Evvitro.PO.Backend.PDF.PurchaseOrder", Encoding.UTF8);
        }
        private Page CreateBodyPage(PurchaseOrder po, byte orderType)
        {
            // Continuation pages are built in code rather than from a template; the newBodyHeader
            // template is printed at offset 1, and the page is appended after the pages already
            // made.
            Page pdfPage = new Page(PageSize.Letter, PageOrientation.Portrait, -4);
            AddNewBody(ref pdfPage, 1 , orderType, po);
            document.Pages.Add(pdfPage);
            return pdfPage;
        }
        private void AddBodies(ref Page pdfPage, PurchaseOrder po, byte orderType)
        {
            // The column header template is printed at offset 7 on the header page; rows then
            // start at 213, and a page break comes once y reaches 770.
            AddBodyHeader(ref pdfPage, 7 , orderType, po);
            float startBody = 213;
            float endBody = 770;
            y = startBody;
            // Orders with status Enviada get nine columns, including QuantityInUM, Diference and
            // Receivable; the loop further down lays out six columns at other x positions for
            // every other status.
            if (po.Status == (Byte)PurchaseOrderStatus.Enviada)
            {
                foreach (PurchaseOrderDetail POD in po.PurchaseOrderDetails)
                {
                    this.AddLabel((POD.InternalCode == null ? "" : POD.InternalCode), 5, y, 50, 80, ref pdfPage, 7.0f, fonts.HelveticaOblique, align.Left, "", verticalAlign.Top, "");
                    this.AddLabel((POD.ProductName == null ? "" : POD.ProductName), 65, y, 80, 120, ref pdfPage, 7.0f, fonts.HelveticaOblique, align.Justify, "", verticalAlign.Top, "");
                    this.AddLabel((POD.PresentationName == null ? "" : POD.PresentationName), 127, y, 100, 120, ref pdfPage, 7.0f, fonts.HelveticaOblique, align.Left, "", verticalAlign.Top, "");
                    this.AddLabel(POD.UnitCostOrigen.ToString("C"), 175, y, 87, 80, ref pdfPage, 7.0f, fonts.HelveticaOblique, align.Center, "", verticalAlign.Top, "");
                    this.AddLabel(POD.Quantity.ToString(), 289, y, 40, 80, ref pdfPage, 7.0f, fonts.HelveticaOblique, align.Left, "", verticalAlign.Top, "");
                    this.AddLabel(POD.QuantityInUM.ToString(), 367, y, 40, 80, ref pdfPage, 7.0f, fonts.HelveticaOblique, align.Left, "", verticalAlign.Top, "");
                    this.AddLabel(POD.Diference.ToString(), 436, y, 40, 80, ref pdfPage, 7.0f, fonts.HelveticaOblique, align.Left, "", verticalAlign.Top, "");
                    this.AddLabel(POD.Amount.ToString("C"), 500, y, 40, 80, ref pdfPage, 7.0f, fonts.HelveticaOblique, align.Center, "", verticalAlign.Top, "");
                    this.AddLabel(POD.Receivable.ToString("C"), 560, y, 40, 80, ref pdfPage, 7.0f, fonts.HelveticaOblique, align.Center, "", verticalAlign.Top, "");
                    // Long product names may take more than one line in their label, so extra
                    // height is added: a 45-character name adds (45 / 10) * 5 = 20 by integer
                    // division, giving 35 with the base 15, while a name under 20 characters adds
                    // only 15.
                    if (POD.ProductName != null && POD.ProductName.Length >= 20)
                        y += (POD.ProductName.Length / 10) * 5;
                    y += 15;
                    // The check runs after each row is placed; when it starts a new page, the next
                    // row goes on that page through ref pdfPage.
                    CheckAddNewBodyPage(ref pdfPage, endBody, startBody, po, orderType);
                }
                // Returning here keeps the six-column loop below from also running for Enviada
                // orders.
                return;
            }
            foreach (PurchaseOrderDetail POD in po.PurchaseOrderDetails)
            {
                this.AddLabel(POD.Quantity.ToString(), 15, y, 59.25F, 80, ref pdfPage, 7.0f, fonts.HelveticaOblique, align.Left, "", verticalAlign.Top, "");
                this.AddLabel((POD.InternalCode == null ? "" : POD.InternalCode), 117, y, 50, 80, ref pdfPage, 7.0f, fonts.HelveticaOblique, align.Left, "", verticalAlign.Top, "");
                this.AddLabel((POD.ProductName == null ? "" : POD.ProductName), 220, y, 80, 120, ref pdfPage, 7.0f, fonts.HelveticaOblique, align.Justify, "", verticalAlign.Top, "");
                this.AddLabel((POD.PresentationName == null ? "" : POD.PresentationName), 340, y, 59.25F, 120, ref pdfPage, 7.0f, fonts.HelveticaOblique, align.Left, "", verticalAlign.Top, "");
                this.AddLabel(POD.UnitCostOrigen.ToString("C"), 410, y, 87, 80, ref pdfPage, 7.0f, fonts.HelveticaOblique, align.Center, "", verticalAlign.Top, "");
                this.AddLabel(POD.Amount.ToString("C"), 530, y, 54, 80, ref pdfPage, 7.0f, fonts.HelveticaOblique, align.Center, "", verticalAlign.Top, "");
                if (POD.ProductName != null && POD.ProductName.Length >= 20)
                    y += (POD.ProductName.Length / 10) * 5;
                y += 15;
                CheckAddNewBodyPage(ref pdfPage, endBody, startBody, po, orderType);
            }
        }
        private void AddNewBody(ref Page pdfPage, float positionY, byte orderType, PurchaseOrder po)
        {
            // Each call loads a fresh copy of the template, because PrintElements rewrites its y
            // attributes in place; printing one copy twice would shift it twice.
            XElement xPage = XElement.Load(new StringReader(GetNewBodyHeader(orderType, po)));
            this.PrintElements(xPage ,ref pdfPage , positionY);
        }
        private void AddBodyHeader(ref Page pdfPage, float positionY, byte orderType, PurchaseOrder po)
        {
            XElement xPage = XElement.Load(new StringReader(GetBodyHeader(orderType, po)));
            this.PrintElements(xPage, ref pdfPage, positionY);
        }
        private string GetBodyHeader(byte orderType, PurchaseOrder po)
        {
            // Status decides the column set first; orderType matters only for Enviada orders,
            // where 0 gives bodyHeaderRea.xml and any other value bodyHeaderRec.xml.
            if (po.Status == (Byte)PurchaseOrderStatus.Enviada)
            {
                if (orderType == 0)
                    return this.GetStringResource("bodyHeaderRea.xml", "Evvitro.PO.Backend", "Evvitro.PO.Backend.PDF.PurchaseOrder", Encoding.UTF8);
                else
                    return this.GetStringResource("bodyHeaderRec.xml", "Evvitro.PO.Backend", "Evvitro.PO.Backend.PDF.PurchaseOrder", Encoding.UTF8);
            }
            else
                return this.GetStringResource("bodyHeaderNC.xml", "Evvitro.PO.Backend", "Evvitro.PO.Backend.PDF.PurchaseOrder", Encoding.UTF8);
        }
        private string GetNewBodyHeader(byte orderType, PurchaseOrder po)
        {
            // Same choice as GetBodyHeader, for the header repeated at the top of continuation
            // pages.
            if (po.Status == (Byte)PurchaseOrderStatus.Enviada)
            {
                if (orderType == 0)
                    return this.GetStringResource("newBodyHeaderRea.xml", "Evvitro.PO.Backend", "Evvitro.PO.Backend.PDF.PurchaseOrder", Encoding.UTF8);
                else
                    return this.GetStringResource("newBodyHeaderRec.xml", "Evvitro.PO.Backend", "Evvitro.PO.Backend.PDF.PurchaseOrder", Encoding.UTF8);
            }
            else
                return this.GetStringResource("newBodyHeaderNC.xml", "Evvitro.PO.Backend", "Evvitro.PO.Backend.PDF.PurchaseOrder", Encoding.UTF8);
        }
        private void AddFooter(ref Page pdfPage, PurchaseOrder po)
        {
            XElement xPage = XElement.Load(new StringReader(GetFooter(po)));
            // The footer goes at the first slot among 316, 416, 516, 616 and 716 that lies past y,
            // so y = 450 gives 516. The comparisons are strict, so a y exactly equal to a slot
            // value, or 716 and above, takes the last branch and gets a fresh page with the footer
            // at 10.
            if (y < 316)
            {
                this.PrintElements(xPage, ref pdfPage, 316);
                AddFooterInfo(ref pdfPage, po);
            }
            else if (y > 316 && y < 416)
            {
                this.PrintElements(xPage, ref pdfPage, 416);
                AddFooterInfo(ref pdfPage, po);
            }
            else if (y > 416 && y < 516)
            {
                this.PrintElements(xPage, ref pdfPage, 516);
                AddFooterInfo(ref pdfPage, po);
            }
            else if (y > 516 && y < 616)
            {
                this.PrintElements(xPage, ref pdfPage, 616);
                AddFooterInfo(ref pdfPage, po);
            }
            else if (y > 616 && y < 716)
            {
                this.PrintElements(xPage, ref pdfPage, 716);
                AddFooterInfo(ref pdfPage, po);
            }
            else
            {
                // Assigning through ref makes the caller's page the new footer page, which is
                // appended after all the row pages.
                pdfPage = new Page(PageSize.Letter, PageOrientation.Portrait, -4);
                this.PrintElements(xPage, ref pdfPage, 10);
                AddFooterInfo(ref pdfPage, po);
                document.Pages.Add(pdfPage);
            }
        }
        private void AddFooterInfo(ref Page pdfPage, PurchaseOrder po)
        {
            // TotalPurchase is formatted with the current culture's "C" currency format.
            ChangeLabelText(ref pdfPage, "lblTotalOC", po.TotalPurchase.ToString("C"));
        }
        private string GetFooter(PurchaseOrder po)
        {
            // footerProc.xml is used for Enviada orders and footerPorProc.xml for every other
            // status, following the same split as the rows in AddBodies.
            if (po.Status == (Byte)PurchaseOrderStatus.Enviada)
                return this.GetStringResource("footerProc.xml", "Evvitro.PO.Backend", "Evvitro.PO.Backend.PDF.PurchaseOrder", Encoding.UTF8);
            else
                return this.GetStringResource("footerPorProc.xml", "Evvitro.PO.Backend", "Evvitro.PO.Backend.PDF.PurchaseOrder", Encoding.UTF8);
        }
        private void PrintElements(XElement xPage , ref Page pdfPage , float positionY)
        {
            foreach (var xElement in xPage.Elements())
            {
                // Colours equal to the template default "#527D98" in fillColor, borderColor or
                // textColor are replaced with primaryColor; any other colour stays as written.
                if (xElement.Attribute("fillColor") != null && xElement.Attribute("fillColor").Value == "#527D98")
                {
                    xElement.Attribute("fillColor").Value = this.primaryColor;
                }
                if (xElement.Attribute("borderColor") != null && xElement.Attribute("borderColor").Value == "#527D98")
                {
                    xElement.Attribute("borderColor").Value = this.primaryColor;
                }
                if (xElement.Attribute("textColor") != null && xElement.Attribute("textColor").Value == "#527D98")
                {
                    xElement.Attribute("textColor").Value = this.primaryColor;
                }
                // Template coordinates are relative. Each y, y1 and y2 is shifted by positionY so
                // the same template can be placed at any height. The value is parsed and written
                // back with invariant culture, as pdfBase reads it.
                if (xElement.Attribute("y") != null)
                    xElement.Attribute("y").Value = ((positionY + float.Parse(xElement.Attribute("y").Value, CultureInfo.InvariantCulture.NumberFormat))).ToString(CultureInfo.InvariantCulture);
                if (xElement.Attribute("y1") != null)
                    xElement.Attribute("y1").Value = ((positionY + float.Parse(xElement.Attribute("y1").Value, CultureInfo.InvariantCulture.NumberFormat))).ToString(CultureInfo.InvariantCulture);
                if (xElement.Attribute("y2") != null)
                    xElement.Attribute("y2").Value = ((positionY + float.Parse(xElement.Attribute("y2").Value, CultureInfo.InvariantCulture.NumberFormat))).ToString(CultureInfo.InvariantCulture);
                // Each element goes to the base class after its attributes are rewritten, so it is
                // drawn at the shifted position and in the new colour.
                base.PrintBaseElement(xElement, pdfPage);
            }
        }
        private void ChangeLabelText(ref Page pdfPage , string id , string text)
        {
            // When the lookup finds no element with this id the call does nothing, so one method
            // can set labels that only some templates contain; an element with the id that is not
            // a Label makes the cast throw.
            var label = (Label)pdfPage.Elements.GetPageElementByID(id);
            if (label != null)
                label.Text = text;
        }
        private void CheckAddNewBodyPage(ref Page pdfPage,float endBody , float startBody , PurchaseOrder po , byte orderType)
        {
            // Once y reaches endBody (770 from AddBodies), a continuation page replaces the
            // caller's page and y restarts at 40.
            if (y >= endBody)
            {
                pdfPage = CreateBodyPage(po, orderType);
                y = 40;
            }
        }
        private void AddLogo(ref Page pdfPage)
        {
        }
    }
}
