/*
 * Stores a class's multi-attachment flag as a system attribute that can't be removed or
 * recaptioned. Only a locally set true is stored and serialized. A local false defers to the
 * same-named attribute on the base class, if any.
 */
using System;
using SelroLia.DOCs.Model.Classes;

using Str = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	public class SupportMultiAttachmentAttribute : ClassObjectAttribute
	{
		private bool supportMultiAttachment;

		internal SupportMultiAttachmentAttribute()
			: base()
		{
		}

		public override bool IsSystem { get { return true; } }

		public override bool CanSerialize { get { return !IsInherit; } }

		public override bool CanChangeCaption { get { return false; } }

		public override string Caption { get { return Str::Texts.MultiAttachment; } set { throw new System.NotSupportedException(); } }

		public override object Value
		{
			get { return SupportMultiAttachment; }
			set { SupportMultiAttachment = (bool)value; }
		}

		public override bool CanRemove { get { return false; } }

		protected override void ReadXml(System.Xml.XmlReader reader)
		{
			// Any value other than exactly bool.TrueString reads as false, and so does a missing
			// attribute.
			supportMultiAttachment = reader.GetAttribute("SupportMultiAttachment") == bool.TrueString;

			reader.ReadStartElement();
		}

		protected override void WriteXml(System.Xml.XmlWriter writer)
		{
			// False is written as no attribute at all, which ReadXml reads back as false.
			if (supportMultiAttachment)
				writer.WriteAttributeString("SupportMultiAttachment", bool.TrueString);
		}

		public override ClassObjectAttribute Clone()
		{
			return new SupportMultiAttachmentAttribute { supportMultiAttachment = supportMultiAttachment };
		}

		public bool IsInherit { get { return !supportMultiAttachment; } }

		public bool SupportMultiAttachment
		{
			get
			{
				if (supportMultiAttachment)
					return true;

				ClassObjectAttribute attribute;
				// Example: local false with a base class whose attribute is true gives true; no
				// base class, or no such attribute, gives false.
				if (Attributes.BaseClass == null || !Attributes.BaseClass.Attributes.TryGetAttribute(Name, out attribute))
					return false;

				return ((SupportMultiAttachmentAttribute)attribute).SupportMultiAttachment;
			}
			set
			{
				if (supportMultiAttachment != value)
				{
					supportMultiAttachment = value;
					SetModified();
				}
			}
		}
	}
}
