/*
 * A Dictionary that XmlSerializer can save and load. Each pair becomes an item element holding a
 * key element and a value element, and their contents are written by serializers built once per
 * closed generic type. ReadXml adds to whatever the dictionary already holds, so a repeated key,
 * whether in the XML or already present, makes Add throw.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Ixrodor
{
	[XmlRoot("dictionary")]
	public class SerializableDictionary<TKey, TValue>: Dictionary<TKey, TValue>, IXmlSerializable
	{
		public SerializableDictionary() { }

		public SerializableDictionary(IEqualityComparer<TKey> comparer)
			: base(comparer)
		{ }

		static readonly XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
		static readonly XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

		#region IXmlSerializable Members
		public System.Xml.Schema.XmlSchema GetSchema() { return null; }
	
		public void ReadXml(XmlReader reader)
		{
			// An empty root element holds no items. Reading past it leaves the reader after the
			// element, where the caller expects it.
			if (reader.IsEmptyElement) {
				reader.Read();
				return;
			}

			reader.ReadStartElement();
			while(reader.NodeType != XmlNodeType.EndElement) {
				reader.ReadStartElement("item");
				var key   = ReadElement<TKey>("key", reader, keySerializer);
				var value = ReadElement<TValue>("value", reader, valueSerializer);
				reader.ReadEndElement();
				// Skipping whitespace here lets the loop test see either the next item or the
				// closing tag.
				reader.MoveToContent();
				this.Add(key, value);
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// No root element is written here, because XmlSerializer writes the dictionary element
		/// around this output.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			foreach(var pair in this) {
				writer.WriteStartElement("item");
				WriteElement("key", writer, keySerializer, pair.Key);
				WriteElement("value", writer, valueSerializer, pair.Value);
				writer.WriteEndElement();
			}
		}
		#endregion

		static T ReadElement<T>(string name, XmlReader reader, XmlSerializer serializer)
		{
			reader.ReadStartElement(name);
			var value = (T)serializer.Deserialize(reader);
			reader.ReadEndElement();
			return value;
		}

		static void WriteElement<T>(string name, XmlWriter writer, XmlSerializer serializer, T value)
		{
			writer.WriteStartElement(name);
			serializer.Serialize(writer, value);
			writer.WriteEndElement();
		}
	}
}
