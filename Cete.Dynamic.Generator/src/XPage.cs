/*
 * Wraps one XML page element and exposes its child nodes; the element can come from an existing
 * element, from a whole document, or from raw markup, and two private helpers convert nodes
 * between the LINQ to XML and XmlDocument models.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml;



namespace Cete.Dynamic.Generator
{
    public class XPage
    {
        public XElement xElement { get; set; }

        /// <summary>
        /// Constructores
        /// </summary>
        public XPage() { }

        public XPage(XElement xElement)
        {
            this.xElement = xElement;
        }
        public XPage(XDocument xDocument)
        {
            this.xElement = XElement.Parse(xDocument.ToString());
        }

        /// <summary>
        /// Raw markup is loaded into an XmlDocument with no resolver, so external entities and DTDs
        /// are not fetched, and its serialized form is then reparsed as the wrapped element.
        /// </summary>
        public XPage(string xmlPage)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(xmlPage);

            this.xElement = XElement.Parse(doc.OuterXml);
        }


        private XmlNode ConvertXNode2XmlNode(XNode input)
        {
            XmlReader xmlReader = input.CreateReader();
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlReader);
            return doc;
        }
        private XNode ConvertXmlNode2XNode(XmlNode input)
        {
            XDocument doc = XDocument.Parse(input.OuterXml);
            return doc.Root;
        }
        public virtual IEnumerable<XNode> GetChildrens() {
            
            return this.xElement.Nodes();

        }

        
    }
}
