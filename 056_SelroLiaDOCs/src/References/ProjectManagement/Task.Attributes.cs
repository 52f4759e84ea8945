/*
 * Defines the extra class attributes carried by project-management types: a link Guid, a
 * linked-type Guid, a use-inherited-types flag and an is-inherited-type flag. TaskTypeAttributes
 * creates all four only for qualifying types, and its typed getters return null when an attribute
 * is absent. GuidAttribute provides shared Guid storage, XML reading and writing, and cloning, so
 * each subclass supplies only a caption and a clone factory. A real change to
 * UseInheritedTypesAttribute sets UpdateInheritedTypes on the owning TaskTypeAttributes.
 */
using System;
using System.Xml;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure.Builders;
using SelroLia.DOCs.Resources.ProjectManagement;
using SelroLia.DOCs.References.WorkTime;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Utils;

namespace SelroLia.DOCs.References.ProjectManagement
{
	public class TaskTypeAttributes : ClassObjectAttributes
	{
		/// <summary>
		/// Set to true by UseInheritedTypesAttribute whenever its value actually changes. Nothing
		/// in this class resets it.
		/// </summary>
		internal bool UpdateInheritedTypes { get; set; }

		public TaskTypeAttributes(ProjectManagementType classObject)
			: base(classObject)
		{
			// Only types for which IsDerivedFromDirectPeChild holds get the four attributes. For
			// other types, every typed getter below returns null.
			if (classObject.IsDerivedFromDirectPeChild)
				CreateAttributes();
		}

		public TaskTypeAttributes(ClassObjectBuilder classObjectBuilder)
			: base(classObjectBuilder)
		{
			// For builders, only a newly added class whose base class is IsPeDirectChild gets the
			// attributes, so an existing class edited through a builder keeps the attributes it
			// already has.
			if (classObjectBuilder.IsAdded && BaseClass != null && BaseClass.IsPeDirectChild)
				CreateAttributes();
		}

		/// <summary>
		/// Null when the base class is not a ProjectManagementType, because of the as cast.
		/// </summary>
		public new ProjectManagementType BaseClass { get { return base.BaseClass as ProjectManagementType; } }
		public ClassObjectAttribute<bool> IsInheritedType
		{
			get
			{
				ClassObjectAttribute attribute;
				// Null means the attribute was never created. An attribute of another type stored
				// under this key would make the cast throw.
				if (!TryGetAttribute(IsInheritedTypeAttribute, out attribute))
				{
					return null;
				}
				
				return (ClassObjectAttribute<bool>)attribute;
			}
		}

		/// <summary>
		/// Two of these constants share their names with attribute classes below. C# resolves the
		/// name to the constant in expression position and to the class after new, which is why
		/// CreateAttributes reads as it does.
		/// </summary>
		public const string LinkAttribute = "LinkId";
		public const string LinkedTypeAttribute = "LinkedType";
		public const string UseInheritedTypesAttribute = "UseInheritedTypes";
		public const string IsInheritedTypeAttribute = "IsInheritedType";

		public LinkIdAttribute Link
		{
			get
			{
				ClassObjectAttribute attribute;
				if (!TryGetAttribute(LinkAttribute, out attribute))
					return null;

				return (LinkIdAttribute)attribute;
			}
		}

		public LinkedTypeAttribute LinkedType
		{
			get
			{
				ClassObjectAttribute attribute;
				if (!TryGetAttribute(TaskTypeAttributes.LinkedTypeAttribute, out attribute))
					return null;

				return (LinkedTypeAttribute)attribute;
			}
		}

		public UseInheritedTypesAttribute UseInheritedTypes
		{
			get
			{
				ClassObjectAttribute attribute;
				if (!TryGetAttribute(TaskTypeAttributes.UseInheritedTypesAttribute, out attribute))
					return null;

				return (UseInheritedTypesAttribute)attribute;
			}
		}

		/// <summary>
		/// Adds the four attributes under their fixed keys. The inherited-type flag is a plain
		/// ClassObjectAttribute&lt;bool&gt;.
		/// </summary>
		private void CreateAttributes()
		{
			AddAttribute(LinkedTypeAttribute, new LinkedTypeAttribute());
			AddAttribute(LinkAttribute, new LinkIdAttribute());
			AddAttribute(UseInheritedTypesAttribute, new UseInheritedTypesAttribute());
			AddAttribute(IsInheritedTypeAttribute, new ClassObjectAttribute<bool>());
		}
	}

	/// <summary>
	/// Base for system attributes that hold one Guid and cannot be removed or recaptioned.
	/// Guid.Empty stands for no value.
	/// </summary>
	public abstract class GuidAttribute : ClassObjectAttribute
	{
		protected Guid _value;

		public override bool IsSystem { get { return true; } }
		public override bool CanChangeCaption { get { return false; } }

		public override object Value
		{
			get
			{
				return _value;
			}
			set
			{
				Guid value2;
				// Only a boxed Guid on a writable attribute is accepted. Null, strings and any
				// other type throw NotSupportedException.
				if (!IsReadOnly && value is Guid)
					value2 = (Guid)value;
				else
					throw new NotSupportedException();

				// Assigning the current Guid returns early and does not call SetModified.
				if (value2 == _value)
					return;

				_value = value2;
				SetModified();
			}
		}

		public override bool CanRemove
		{
			get
			{
				return false;
			}
		}

		protected override void ReadXml(XmlReader reader)
		{
			// Reset first, so that an empty element or unparsable content leaves Guid.Empty rather
			// than the previous value.
			_value = Guid.Empty;

			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			// For an empty element, ReadStartElement has already consumed the whole element, so
			// there is no end element to read.
			if (isEmptyElement)
				return;

			// A malformed Guid does not throw: TryParse leaves _value as Guid.Empty and reading
			// continues to the end element.
			Guid.TryParse(reader.ReadContentAsString(), out _value);

			reader.ReadEndElement();
		}

		protected override void WriteXml(XmlWriter writer)
		{
			// Guid.Empty writes no content, and ReadXml maps empty content back to Guid.Empty.
			if (_value != Guid.Empty)
				writer.WriteValue(_value.ToString());
		}

		public override ClassObjectAttribute Clone()
		{
			// CreateInstance keeps the subclass type. Only the Guid is copied onto the fresh
			// instance.
			GuidAttribute result = CreateInstance();
			result._value = _value;

			return result;
		}

		protected abstract GuidAttribute CreateInstance();
	}

	public class LinkedTypeAttribute : GuidAttribute
	{
		public override string Caption
		{
			get
			{
				return Texts.LinkTypeIdentifier;
			}

			set
			{
				throw new NotSupportedException();
			}
		}

		protected override GuidAttribute CreateInstance()
		{
			return new LinkedTypeAttribute();
		}
	}

	public class LinkIdAttribute : GuidAttribute
	{
		protected override GuidAttribute CreateInstance()
		{
			return new LinkIdAttribute();
		}

		public override string Caption
		{
			get
			{
				return Texts.LinkIdentifier;
			}
			set
			{
				throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// System flag attribute that cannot be removed or recaptioned. A real change also marks the
	/// owning TaskTypeAttributes through UpdateInheritedTypes.
	/// </summary>
	public class UseInheritedTypesAttribute : ClassObjectAttribute
	{
		private bool _value;

		public override bool CanChangeCaption { get { return false; } }
		public override bool IsSystem { get { return true; } }
		private TaskTypeAttributes Attributes { get { return base.Attributes as TaskTypeAttributes; } }

		public override string Caption
		{
			get
			{
				return Texts.UseInheritTypes;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override object Value
		{
			get
			{
				return _value;
			}
			set
			{
				bool value2;
				// Only a boxed bool on a writable attribute is accepted; anything else throws
				// NotSupportedException.
				if (!IsReadOnly && value is bool)
					value2 = (bool)value;
				else
					throw new NotSupportedException();

				if (value2 == _value)
					return;

				_value = value2;
				SetModified();

				// Reached only on a real change, after SetModified.
				Attributes.UpdateInheritedTypes = true;
			}
		}

		public override bool CanRemove
		{
			get
			{
				return false;
			}
		}

		protected override void ReadXml(XmlReader reader)
		{
			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmptyElement)
				return;

			// ReadContentAsBoolean accepts the XML forms true, false, 1 and 0, and throws on
			// anything else.
			_value = reader.ReadContentAsBoolean();

			reader.ReadEndElement();
		}

		protected override void WriteXml(XmlWriter writer)
		{
			// False writes nothing. ReadXml leaves the field unchanged for an empty element, which
			// on a new instance means false.
			if (_value)
				writer.WriteValue(_value);
		}

		public override ClassObjectAttribute Clone()
		{
			// Only the flag is copied.
			return new UseInheritedTypesAttribute()
			{
				_value = _value
			};
	}
	}
}
