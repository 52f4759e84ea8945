/*
 * Wraps one search filter chosen on a connection: either an ad hoc Filter held directly, or a
 * saved search-query object looked up by GUID. Setting either one also sets Name, which ToString
 * returns. XML output is a single element: the serialized filter in the custom case, or the saved
 * object's GUID otherwise. Reading turns that GUID back into the saved object through the
 * connection's search-queries reference.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

#nullable enable

namespace SelroLia.DOCs.Model.Search
{
	public sealed class FilterData : IXmlSerializable
	{
		public FilterData(ServerConnection connection)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
		}
		public FilterData(ReferenceFilterObject filterObject)
			: this(filterObject?.Reference.Connection)
		{
			FilterObject = filterObject ?? throw new ArgumentNullException(nameof(filterObject));
		}
		public FilterData(Filter? filter) : this(filter?.Connection)
		{
			CustomFilter = filter ?? throw new ArgumentNullException(nameof(filter));
		}

		public ServerConnection Connection { get; private set; }

		public Guid LinkGroupGuid { get; set; }

		private Filter? _customFilter;
		public Filter? CustomFilter
		{
			get
			{
				return _customFilter;
			}
			private set
			{
				_customFilter = value;
				Name = _customFilter!.ToString();
			}
		}

		private ReferenceFilterObject? _filterObject;
		public ReferenceFilterObject? FilterObject
		{
			get
			{
				return _filterObject;
			}
			private set
			{
				_filterObject = value;
				Name = _filterObject!.ToString();
			}
		}

		/// <summary>
		/// Picks the filter to use: the custom one when no saved object is set, otherwise the
		/// filter of the saved object.
		/// </summary>
		public Filter? Filter => IsCustom ? CustomFilter : FilterObject?.Filter;

		public string? Name { get; private set; }

		/// <summary>
		/// Custom means no saved object is set, so a FilterData built from only a connection also
		/// counts as custom while CustomFilter is still null.
		/// </summary>
		public bool IsCustom => FilterObject == null;

		public override string? ToString() => Name;

		#region IXmlSerializable

		public XmlSchema? GetSchema() => null;

		public void ReadXml(XmlReader reader)
		{
			// Keeps a connection given by a constructor and otherwise takes the one the reader
			// supplies.
			Connection ??= reader.GetConnection()!;

			// Reads every node under the reader but acts only on the two known element names; any
			// other element is passed over.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.Name)
					{
						case "CustomFilter":
							CustomFilter = Filter.Deserialize(reader.ReadString(), Connection);
							break;
						case "FilterObject":
							var guid = Guid.Parse(reader.ReadString());
							// The saved filter is found by GUID in the search-queries reference;
							// if no ReferenceFilterObject has that GUID, reading fails with an
							// exception that names the GUID and the reference.
							var reference = Connection.ReferenceCatalog.Find(SpecialReference.SearchQueries).CreateReference();
							FilterObject = reference?.Find(guid) is ReferenceFilterObject filterObject ? filterObject :
								throw new InvalidOperationException(String.Format(Texts.ObjectNotFoundFormat, guid, reference));
							break;
					}
				}
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			if (IsCustom)
			{
				writer.WriteElementString("CustomFilter", CustomFilter!.Serialize());
			}
			else
			{
				writer.WriteElementString("FilterObject", FilterObject!.Guid.ToString());
			}
		}

		#endregion
	}
}
