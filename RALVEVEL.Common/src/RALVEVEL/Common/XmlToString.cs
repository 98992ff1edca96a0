namespace RALVEVEL.Common
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Conversiones de Objetos a Xml
    /// </summary>
    public static class XmlToString
    {
        /// <summary>
        /// StringWriter reports UTF-16 by default, so XmlSerializer would declare
        /// encoding="utf-16". Overriding Encoding makes the declaration say utf-8.
        /// </summary>
        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
        /// <summary>
        /// Método que devuelve el Xml de un objeto
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static string ObjectToXMLGeneric<T>(T filter)
        {
            // La cadena XML objetivo
            string xml = null;

            // Utilice StringWriter, en lugar de StreamWriter
            // Para especificar una codificación alternativa
            using (var sw = new Utf8StringWriter())
            {
                // Obtenga un objeto Serializer
                var ser = new XmlSerializer(typeof(T));

                // Serializar el objeto 
                ser.Serialize(sw, filter);
                try
                {
                    // Obtenga la cadena XML
                    xml = sw.ToString();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return xml;
        }
    }
}
