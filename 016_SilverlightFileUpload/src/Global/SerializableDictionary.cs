/*
 * A Dictionary that XmlSerializer can write and read through IXmlSerializable, and that can also
 * be built from or turned into an XML string directly. WriteXml emits a root element with one item
 * per entry. Each item holds a key element and a value element, whose contents are serialized by
 * XmlSerializer for their types. ReadXml steps past the element the reader is on, then walks the
 * same root/item/key/value shape and adds each pair. The string constructor and Serialize both go
 * through these two methods, so strings use the same layout.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.IO;

namespace Silverlight.FileUpload.Global
{
    [System.Xml.Serialization.XmlRootAttribute("dictionary")]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region Constructors

        public SerializableDictionary() { }

        public SerializableDictionary(string xmlText)
        {
            StringReader textReader = new StringReader(xmlText);
            XmlReaderSettings setting = new XmlReaderSettings();
            XmlReader reader = XmlReader.Create(textReader, setting);
            ReadXml(reader);
        }
        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // Emptiness is recorded before Read moves past the element, because an empty element
            // has no content and no end tag to read.
            bool wasEmpty = reader.IsEmptyElement;
            // In the string constructor, the reader starts before the first node, so this Read
            // only lands on the first node, and MoveToContent then finds root.
            reader.Read();

            if (wasEmpty)
                return;

            // An empty root (<root />) holds no items and has no end element to read.
            reader.MoveToContent();
            bool rootWasEmpty = reader.IsEmptyElement;
            reader.ReadStartElement("root");
            if (rootWasEmpty)
                return;
            // Each pass consumes one whole item, and MoveToContent skips whitespace so the loop
            // stops on root's end tag.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws on a repeated key, so XML that contains duplicate keys fails to load.
                this.Add(key, value);
                reader.ReadEndElement();
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // No document declaration here: XmlSerializer calls this inside the outer element, and
            // Serialize writes the declaration itself.
            writer.WriteStartElement("root");
            // Items are written in the dictionary's enumeration order.
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion

        public string Serialize()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            XmlWriter writer = XmlWriter.Create(sb);
            writer.WriteStartDocument();
            this.WriteXml(writer);
            // Flush and Close push the buffered output into sb before it is read.
            writer.Flush();
            writer.Close();

            return sb.ToString();
        }
    }
}
