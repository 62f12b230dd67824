/*
 * Turns objects, DataTables and single DataRows into XML strings, and turns XML back into a
 * DataTable. SerializeToString runs XmlSerializer on the runtime type of its argument. Each
 * DataRow converter copies the row into an empty clone of its table, drops certain columns, writes
 * the clone as XML and returns only the inner XML of the row element, which is a run of column
 * elements with no root. Each row converter expects its own table name and column set. The reverse
 * direction reads XML with DTDs prohibited.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Stateless static helpers: nothing is kept between calls, so each call builds its own
    /// serializer, table copy or reader.
    /// </summary>
    public class DataManipulationHelpers
    {
        /// <summary>
        /// The XmlSerializer is built for value.GetType(), so the output follows the runtime type
        /// rather than the declared one, and a null value throws NullReferenceException before
        /// anything is written.
        /// </summary>
        public static string SerializeToString(Object value)
        {
            // A namespace list holding only the empty name stops the serializer from adding its
            // default xsi and xsd namespace declarations to the root element.
            XmlSerializerNamespaces ef = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            XmlSerializer serializer;
            serializer = new XmlSerializer(value.GetType());
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // Output is indented, and no <?xml ...?> declaration line starts the result.
            settings.OmitXmlDeclaration = true;
            using (StringWriter textWriter = new StringWriter())
            {

                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    serializer.Serialize(xmlWriter, value, ef);
                    return textWriter.ToString();
                }
            }
        }

        /// <summary>
        /// Passing true as the second argument makes WriteXml write the table together with any
        /// related child tables of its DataSet; no schema is written.
        /// </summary>
        public static string ConvertDatatableToXML(DataTable dt)
        {
            MemoryStream str = new MemoryStream();
            dt.WriteXml(str, true);
            // After WriteXml the stream position is at the end, so it must be rewound to the start
            // or ReadToEnd would return an empty string.
            str.Seek(0, SeekOrigin.Begin);
            StreamReader sr = new StreamReader(str);
            string xmlstring = sr.ReadToEnd();
            return (xmlstring);
        }

        /// <summary>
        /// Clone copies the columns and constraints but no rows, and ImportRow adds a copy of this
        /// one row with its values, so the source table itself is never changed.
        /// </summary>
        public static string ConvertDataRowToXML(DataRow dataRow)
        {
            string result = string.Empty;
            DataTable dt = dataRow.Table.Clone();
            dt.ImportRow(dataRow);
            // Columns.Remove throws ArgumentException when a name is not present, so the source
            // table must have all four of these columns.
            dt.Columns.Remove("AlbumId");
            dt.Columns.Remove("Hidden");
            dt.Columns.Remove("Restricted");
            dt.Columns.Remove("SortBy");
            using (var sw = new StringWriter())
            {
                dt.WriteXml(sw);
                var xd = System.Xml.Linq.XDocument.Parse(sw.ToString());
                // The lookup finds the DocumentElement element because DataTable.WriteXml uses that
                // root name for a table that belongs to no DataSet.
                XmlNode node = DotNetNuke.Common.Globals.GetContent(sw.ToString(), "DocumentElement");
                // WriteXml names each row element after the table, so the table must be named
                // table; otherwise SelectSingleNode returns null and InnerXml throws
                // NullReferenceException. InnerXml drops the row wrapper, so a row left with only
                // a Title column of A yields <Title>A</Title>, and DBNull columns produce no
                // element.
                node = node.SelectSingleNode("table");
                result = node.InnerXml;
            }
            dt.Dispose();
            return (result);
        }

        /// <summary>
        /// Same steps as ConvertDataRowToXML, except that only ImageID is removed and the row
        /// element read is Album, so the source table must be named Album.
        /// </summary>
        public static string ConvertCategoryDataRowToXML(DataRow dataRow)
        {
            string result = string.Empty;
            DataTable dt = dataRow.Table.Clone();
            dt.ImportRow(dataRow);
            dt.Columns.Remove("ImageID");
            using (var sw = new StringWriter())
            {
                dt.WriteXml(sw);
                var xd = System.Xml.Linq.XDocument.Parse(sw.ToString());
                XmlNode node = DotNetNuke.Common.Globals.GetContent(sw.ToString(), "DocumentElement");
                node = node.SelectSingleNode("Album");
                result = node.InnerXml;
            }
            dt.Dispose();
            return (result);
        }

        /// <summary>
        /// Gallery variant: removes ModuleID and reads the row element named Gallery, so the source
        /// table must carry that name.
        /// </summary>
        public static string ConvertGalleryDataRowToXML(DataRow dataRow)
        {
            string result = string.Empty;
            DataTable dt = dataRow.Table.Clone();
            dt.ImportRow(dataRow);
            dt.Columns.Remove("ModuleID");
            using (var sw = new StringWriter())
            {
                dt.WriteXml(sw);
                var xd = System.Xml.Linq.XDocument.Parse(sw.ToString());
                XmlNode node = DotNetNuke.Common.Globals.GetContent(sw.ToString(), "DocumentElement");
                node = node.SelectSingleNode("Gallery");
                result = node.InnerXml;
            }
            dt.Dispose();
            return (result);
        }

        /// <summary>
        /// Image variant: removes LinkID and reads the row element named Image, so the source table
        /// must carry that name.
        /// </summary>
        public static string ConvertImageDataRowToXML(DataRow dataRow)
        {
            string result = string.Empty;
            DataTable dt = dataRow.Table.Clone();
            dt.ImportRow(dataRow);
            dt.Columns.Remove("LinkID");
            using (var sw = new StringWriter())
            {
                dt.WriteXml(sw);
                var xd = System.Xml.Linq.XDocument.Parse(sw.ToString());
                XmlNode node = DotNetNuke.Common.Globals.GetContent(sw.ToString(), "DocumentElement");
                node = node.SelectSingleNode("Image");
                result = node.InnerXml;
            }
            dt.Dispose();
            return (result);
        }


        /// <summary>
        /// ReadXml infers a schema when the XML carries none and creates one DataTable per repeated
        /// element. Only the first table is returned, and XML that yields no table makes Tables[0]
        /// throw IndexOutOfRangeException.
        /// </summary>
        public static System.Data.DataTable ConvertXMLToDatatable(string XMLData)
        {
            DataSet ds = new DataSet();
            using (StringReader stream = new StringReader(XMLData))
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // With DTDs prohibited and the resolver cleared, a DOCTYPE raises XmlException and
                // no external entity or file is fetched while reading.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                using (XmlReader xmlReader = XmlReader.Create(stream, readerSettings))
                {
                    ds.ReadXml(xmlReader);
                }
            }
            return ds.Tables[0];
        }
    }
}
