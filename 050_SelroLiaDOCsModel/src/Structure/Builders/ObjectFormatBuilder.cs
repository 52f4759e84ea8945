/*
 * Edits an object format, which is a list of per-parameter entries plus a composite format string,
 * bound to a master parameter group. The internal constructor works on a clone of the given info,
 * or on new empty info, and wraps each stored entry in an ObjectParameterFormatBuilder that refers
 * back to this builder. Save rebuilds the info from the entries, validates the format string and
 * returns a new ObjectFormat.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Structure.Builders
{
	public class ObjectFormatBuilder : List<ObjectParameterFormatBuilder>
	{
		private ObjectFormatInfo _data;

		private ParameterGroup _masterGroup;

		private ObjectFormatInfo Data
		{
			get
			{
				return _data;
			}
		}

		public ParameterGroup MasterGroup
		{
			get
			{
				return _masterGroup;
			}
		}

		public SelroLia.DOCs.Model.References.ObjectFormatType Type
		{
			get
			{
				return (SelroLia.DOCs.Model.References.ObjectFormatType)Data.Type;
			}
			set
			{
				SelroLia.DOCs.Data.ObjectFormatType type = (SelroLia.DOCs.Data.ObjectFormatType)value;
				if (Data.Type != type)
				{
					Data.Type = type;
				}
			}
		}

		public string Format
		{
			get
			{
				return Data.Format;
			}
			set
			{
				if (Data.Format != value)
				{
					Data.Format = value;
				}
			}
		}

		internal ObjectFormatBuilder(ParameterGroup masterGroup, ObjectFormatInfo formatInfo)
		{
			_masterGroup = masterGroup;
			_data = ((formatInfo == null) ? new ObjectFormatInfo() : ((ObjectFormatInfo)formatInfo.Clone()));
			if (Data.Count > 0)
			{
				AddRange(Data.Select((ObjectParameterFormatInfo o) => new ObjectParameterFormatBuilder(this, o)));
			}
		}

		public ObjectFormatBuilder(ParameterGroup masterGroup)
			: this(masterGroup, (ObjectFormatInfo)null)
		{
		}

		public ObjectFormatBuilder(ObjectFormat objectFormat)
			: this(objectFormat.MasterGroup, objectFormat.Source)
		{
		}

		public ObjectFormat Save()
		{
			Data.Clear();
			// Entries with neither a link nor a parameter are dropped, so Data.Count counts only
			// the kept entries, and it bounds the placeholder indexes checked below.
			Data.AddRange(from o in this
				where o.Link != null || o.Parameter != null
				select o.Data);
			if (string.IsNullOrWhiteSpace(Format))
			{
				Format = string.Empty;
			}
			else
			{
				try
				{
					// Formatting with Data.Count null arguments throws on malformed text or
					// out-of-range indexes. For example, "{0} {2}" with two kept entries throws,
					// and the format is cleared.
					_ = string.Format(Format, new object[Data.Count]);
				}
				catch
				{
					Format = string.Empty;
				}
			}
			return new ObjectFormat(MasterGroup, Data);
		}
	}
}
