/*
 * Pairs a reference with an optional search filter whose main reference must be that same
 * reference, and stores both as XML attributes. Reading resolves the reference from its guid
 * before the filter is assigned, because the filter check compares ids against the resolved
 * reference.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search
{
	public class ReferenceWithFilterObject : IXmlSerializable
	{
		private ReferenceInfo _referenceInfo;
		private Filter _filter;

		[XmlIgnore]
		public ReferenceInfo ReferenceInfo
		{
			get { return _referenceInfo; }
			set
			{
				_referenceInfo = value;
				// A null reference stores Guid.Empty, which WriteXml then writes as the guid
				// attribute.
				ReferenceGuid = _referenceInfo?.Guid ?? Guid.Empty;
			}
		}

		public Guid ReferenceGuid { get; set; }

		public Filter Filter
		{
			// If ReferenceInfo changes after a filter was set, the stored filter no longer matches
			// and reads as null without being cleared.
			get { return ValidateFilter(_filter) ? _filter : null; }
			set
			{
				if (ValidateFilter(value))
				{
					_filter = value;
				}
				else
				{
					throw new ArgumentException(Messages.FilterNotCorrespontWithReference);
				}
			}
		}

		public ReferenceWithFilterObject()
		{
		}

		public ReferenceWithFilterObject(ReferenceInfo referenceInfo, Filter filter = null)
		{
			ReferenceInfo = referenceInfo;
			Filter = filter;
		}

		/// <summary>
		/// A null filter always passes; a non-null one needs a reference whose Id equals
		/// MainReference.Id.
		/// </summary>
		private bool ValidateFilter(Filter filter)
		{
			if (filter == null)
				return true;
			
			if (ReferenceInfo == null)
				return false;

			if (filter.MainReference.Id != ReferenceInfo.Id)
				return false;

			return true;
		}

		#region IXmlSerializable Members

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			Guid referenceGuid;
			var ss = reader.GetAttribute("ReferenceGuid");
			if (!string.IsNullOrEmpty(ss) && Guid.TryParse(ss, out referenceGuid))
				ReferenceGuid = referenceGuid;

			var connection = reader.GetConnection();
			if (connection != null && ReferenceGuid != Guid.Empty)
				_referenceInfo = connection.ReferenceCatalog.Find(ReferenceGuid);

			var filterXml = reader.GetAttribute("Filter");
			if (!string.IsNullOrEmpty(filterXml))
				Filter = Filter.Deserialize(filterXml, connection);

			reader.ReadStartElement();
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("ReferenceGuid", Convert.ToString(ReferenceGuid, CultureInfo.InvariantCulture));

			if (Filter != null)
				writer.WriteAttributeString("Filter", Filter.Serialize());
		}

		#endregion
	}
}
