/*
 * PathToParameterCollection is a list of PathToParameter entries tied to one main reference. Add,
 * Insert, the indexer setter and AddRange reject null items and items whose MasterGroup differs
 * from the main reference's Description, and assigning MainReference drops entries that no longer
 * match. XML output is a Reference attribute with the reference Guid, plus a Parameters element of
 * Path children when the list is not empty. Reading resolves that Guid through the reader's
 * connection before each path is read and validated. Clone copies the reference and clones every
 * entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.Model.Search
{
	[Obsolete]
	public class PathToParameterCollection : IXmlSerializable, IList<PathToParameter>, ICloneable
	{
		/// <summary>
		/// Null after the parameterless constructor; ValidatePath reads MainReference.Description,
		/// so a reference must be set before items are added.
		/// </summary>
		private ReferenceInfo _reference;
		private List<PathToParameter> _parameters = new List<PathToParameter>();

		public PathToParameterCollection()
		{
		}

		public PathToParameterCollection(ReferenceInfo mainReference)
		{
			if (mainReference == null)
			{
				throw new ArgumentNullException("mainReference");
			}

			_reference = mainReference;
		}

		public PathToParameterCollection(
			ReferenceInfo mainReference,
			IEnumerable<PathToParameter> parameters)
			: this(mainReference)
		{
			AddRange(parameters);
		}

		public ReferenceInfo MainReference
		{
			get { return _reference; }
			set
			{
				// A null value, or any entry whose MasterGroup differs from the new Description,
				// empties the whole list; a reference with the same Description keeps every entry.
				if (value == null || _parameters.FirstOrDefault(p => p.MasterGroup != value.Description) != null)
					_parameters.Clear();

				_reference = value;
			}
		}

		private void ValidatePath(PathToParameter item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			if (item.MasterGroup != MainReference.Description)
				throw new InvalidOperationException("Item's reference must by same with collection MainReference");
		}

		#region IXmlSerializable

		System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			_parameters.Clear();

			ServerConnection currentConnection = reader.GetConnection();

			if (currentConnection != null)
			{
				// The Guid is read only when the reader carries a connection. A missing attribute
				// leaves the previous reference in place, while an unparsable Guid or a failed
				// lookup sets it to null.
				string guidText = reader.GetAttribute("Reference");

				if (guidText != null)
				{
					try
					{
						_reference = currentConnection.ReferenceCatalog.Find(new Guid(guidText));
					}
					catch
					{
						_reference = null;
					}
				}
			}

			// Returning here skips this element first, so the reader ends up past it.
			if (reader.IsEmptyElement || _reference == null)
			{
				reader.Skip();
				return;
			}

			// After the start tag, only a Parameters child is read. Each loop pass reads one path
			// up to the closing tag, and each path goes through Add, so a path for another
			// reference throws.
			reader.ReadStartElement();

			if (reader.Name == "Parameters")
			{
				reader.ReadStartElement();

				while (reader.NodeType != XmlNodeType.EndElement)
				{
					PathToParameter path = new PathToParameter(_reference);
					path.Read(reader);
					Add(path);
				}

				reader.ReadEndElement();
			}

			// Closes the collection's own element whether or not a Parameters child was present.
			reader.ReadEndElement();
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			if (MainReference != null)
			{
				writer.WriteAttributeString("Reference", MainReference.Guid.ToString());
			}

			// An empty collection writes only the attribute, which ReadXml accepts because the
			// Parameters child is optional there.
			if (_parameters.Count == 0)
				return;

			writer.WriteStartElement("Parameters");

			foreach (PathToParameter item in _parameters)
			{
				writer.WriteStartElement("Path");
				item.Write(writer, ObjectSerializationMode.Name);
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		#endregion IXmlSerializable

		public void AddRange(IEnumerable<PathToParameter> items)
		{
			// Every item is validated before any is added, so one invalid item leaves the
			// collection unchanged.
			foreach (PathToParameter item in items)
				ValidatePath(item);
			_parameters.AddRange(items);
		}

		public int IndexOf(PathToParameter item)
		{
			return _parameters.IndexOf(item);
		}

		public void Insert(int index, PathToParameter item)
		{
			ValidatePath(item);
			_parameters.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			_parameters.RemoveAt(index);
		}

		public PathToParameter this[int index]
		{
			get { return _parameters[index]; }
			set
			{
				ValidatePath(value);
				_parameters[index] = value;
			}
		}

		public void Add(PathToParameter item)
		{
			ValidatePath(item);

			_parameters.Add(item);
		}

		public void Clear()
		{
			_parameters.Clear();
		}

		public bool Contains(PathToParameter item)
		{
			return _parameters.Contains(item);
		}

		public void CopyTo(PathToParameter[] array, int arrayIndex)
		{
			_parameters.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return _parameters.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(PathToParameter item)
		{
			return _parameters.Remove(item);
		}

		public IEnumerator<PathToParameter> GetEnumerator()
		{
			return _parameters.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region ICloneable

		object ICloneable.Clone()
		{
			return Clone();
		}

		public PathToParameterCollection Clone()
		{
			// The object initializer sets the fields directly, so no validation runs. The
			// reference is shared with the source and each entry is a fresh Clone().
			return new PathToParameterCollection
			{
				_reference = _reference,
				_parameters = _parameters.Select(p => p.Clone()).ToList(),
			};
		}

		#endregion ICloneable
	}
}
