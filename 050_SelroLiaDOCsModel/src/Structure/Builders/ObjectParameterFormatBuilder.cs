/*
 * Wraps an ObjectParameterFormatInfo record so a link group, a parameter and a format string can
 * be handled as objects while the record stores Guid strings. The setters check values against the
 * builder's master group: a link must be one of its one-to-one links, and a parameter must be a
 * one-to-one parameter of the link's slave group, or of the master group when unlinked. Initialize
 * resolves a record's stored ids back to objects.
 */
using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Structure.Builders
{
	public class ObjectParameterFormatBuilder
	{
		private ParameterGroup _link;

		private ParameterInfo _parameter;

		internal ObjectParameterFormatInfo Data { get; private set; }

		internal ObjectFormatBuilder Builder { get; private set; }

		public ParameterGroup Link
		{
			get
			{
				return _link;
			}
			set
			{
				// Null clears the link; a group outside the master group's one-to-one links is
				// ignored.
				if (!(_link == value) && (value == null || Builder.MasterGroup.OneToOneLinks.Contains(value)))
				{
					_link = value;
					// The old parameter was checked against the previous group, so it may not
					// belong to the new one.
					Parameter = null;
					// Unlinked is stored as an empty id, which Initialize reads as "use the master
					// group".
					Data.LinkId = ((_link != null) ? _link.Guid.ToString() : string.Empty);
				}
			}
		}

		public ParameterInfo Parameter
		{
			get
			{
				return _parameter;
			}
			set
			{
				// The parameter must be null or a one-to-one parameter of the linked group, or of the
				// master group when unlinked. Other values are ignored.
				if (!(_parameter == value) && (value == null || ((_link != null) ? _link.SlaveGroup.OneToOneParameters : Builder.MasterGroup.OneToOneParameters).Contains(value)))
				{
					_parameter = value;
					Data.ParameterId = ((_parameter != null) ? _parameter.Guid.ToString() : string.Empty);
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

		internal ObjectParameterFormatBuilder(ObjectFormatBuilder builder, ObjectParameterFormatInfo info)
		{
			Builder = builder;
			Data = info ?? new ObjectParameterFormatInfo();
			if (info != null)
			{
				Initialize();
			}
		}

		public ObjectParameterFormatBuilder(ObjectFormatBuilder builder)
			: this(builder, (ObjectParameterFormatInfo)null)
		{
		}

		public ObjectParameterFormatBuilder(ObjectFormatBuilder builder, ParameterGroup link, ParameterInfo parameter, string format)
			: this(builder, (ObjectParameterFormatInfo)null)
		{
			// Link is set before Parameter because the Parameter setter checks against the current
			// link.
			Link = link;
			Parameter = parameter;
			Format = format;
		}

		private void Initialize()
		{
			if (!string.IsNullOrEmpty(Data.LinkId) && Guid.TryParse(Data.LinkId, out var result))
			{
				_link = Builder.MasterGroup.GetRelations().Find(result);
				// A stored link that is not to-one is dropped.
				if (_link != null && !_link.IsLinkToOne)
				{
					_link = null;
				}
			}
			if (!string.IsNullOrEmpty(Data.ParameterId) && Guid.TryParse(Data.ParameterId, out result))
			{
				if (string.IsNullOrEmpty(Data.LinkId))
				{
					_parameter = Builder.MasterGroup.OneToOneParameters.Find(result);
				}
				else if (_link != null)
				{
					_parameter = _link.SlaveGroup.OneToOneParameters.Find(result);
				}
			}
		}
	}
}
