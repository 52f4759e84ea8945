/*
 * Defines a named, captioned, typed value that belongs to at most one ClassObjectAttributes set,
 * together with ClassObjectAttribute<T>, the generic form for the types that set supports. The
 * owning set controls editing. While the owner is read-only, changes to caption and value throw.
 * Each real change flags the owner as modified, and an attribute with no owner is never read-only.
 * The owner calls Read and Write, which pass to the protected ReadXml/WriteXml pair. These move
 * the caption and value through one XML element in the invariant culture.
 */
using System;
using System.Xml;
using System.Globalization;

using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Classes
{
	public abstract class ClassObjectAttribute : ICloneable
	{
		public ClassObjectAttributes Attributes
		{
			get;
			internal set;
		}

		public string Name
		{
			get;
			internal set;
		}

		public virtual bool IsSystem { get { return false; } }

		public virtual bool CanSerialize { get { return true; } }

		public abstract bool CanChangeCaption { get; }

		public abstract string Caption { get; set; }

		public abstract object Value { get; set; }

		public abstract bool CanRemove { get; }

		/// <summary>
		/// Only the owning set can make an attribute read-only, so an attribute not yet added can
		/// always be edited.
		/// </summary>
		public bool IsReadOnly { get { return Attributes != null && Attributes.IsReadOnly; } }

		public void SetModified()
		{
			if (IsReadOnly)
				throw new InvalidOperationException(Messages.ClassObjectAttributeIsReadOnlyError);

			// Detached attributes have no set to flag, so the call changes nothing.
			if (Attributes != null)
				Attributes.IsModified = true;
		}

		protected abstract void ReadXml(XmlReader reader);

		protected abstract void WriteXml(XmlWriter writer);

		/// <summary>
		/// Internal wrappers let ClassObjectAttributes drive the protected XML methods without
		/// exposing them.
		/// </summary>
		internal void Read(XmlReader reader)
		{
			ReadXml(reader);
		}

		internal void Write(XmlWriter writer)
		{
			WriteXml(writer);
		}

		public abstract ClassObjectAttribute Clone();

		object ICloneable.Clone() { return Clone(); }

		public override string ToString()
		{
			// Falls back to Name, then to a placeholder, when there is no caption.
			return string.Format("{0}: {1}", Caption ?? Name ?? "??? ", Value);
		}
	}

	public sealed partial class ClassObjectAttribute<T> : ClassObjectAttribute where T : IConvertible
	{
		string caption;
		T value;

		public ClassObjectAttribute()
		{
			// T must be one of ClassObjectAttributes.SupportedTypes. For example,
			// ClassObjectAttribute<char> throws NotSupportedException because char is not listed.
			if (!ClassObjectAttributes.SupportedTypes.ContainsValue(typeof(T)))
				throw new NotSupportedException(string.Format(Messages.TypeIsNotSupportedByClassObjectAttribute, typeof(T)));
		}

		public override bool CanChangeCaption { get { return true; } }

		public override bool IsSystem { get { return false; } }

		public override string Caption
		{
			get { return caption; }
			set
			{
				if (IsReadOnly)
					throw new InvalidOperationException(Messages.ClassObjectAttributeIsReadOnlyError);

				// Setting the same caption again does not mark the owner as modified.
				if (caption == value)
					return;

				caption = value;
				SetModified();
			}
		}

		public override object Value
		{
			get { return value; }
			set
			{
				if (IsReadOnly)
					throw new InvalidOperationException(Messages.ClassObjectAttributeIsReadOnlyError);

				// Values of another type are converted first. For example, on
				// ClassObjectAttribute<int>, assigning "5" stores 5, and assigning 5 again finds
				// Equals true and leaves the owner unmodified.
				if (!(value is T))
					value = (T)Convert.ChangeType(value, typeof(T));

				if (!Equals(this.value, value))
				{
					this.value = (T)value;
					SetModified();
				}
			}
		}

		public override bool CanRemove => true;

		protected override void ReadXml(XmlReader reader)
		{
			caption = reader.GetAttribute("Caption");

			// The value is reset to default(T) before the read, so an empty element such as
			// <Width/> gives 0 for int or null for string.
			value = default(T);
			bool empty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (empty)
				return;

			// The reader must be on the element's start tag. This call reads the text and then its
			// end tag, so the caller's loop lands on the next sibling.
			value = (T)Convert.ChangeType(reader.ReadContentAsString(), typeof(T), CultureInfo.InvariantCulture);

			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes what ReadXml reads back: the type's name (the key of
		/// ClassObjectAttributes.SupportedTypes that a new set creates the attribute by), the caption
		/// and the value in the invariant culture; a null value leaves the element empty.
		/// </summary>
		protected override void WriteXml(XmlWriter writer)
		{
			foreach (var supportedType in ClassObjectAttributes.SupportedTypes)
			{
				if (supportedType.Value == typeof(T))
				{
					writer.WriteAttributeString("Type", supportedType.Key);
					break;
				}
			}

			if (caption != null)
				writer.WriteAttributeString("Caption", caption);

			// Among the supported types only string can be null, so only a null string writes no
			// content.
			if (value != null)
				writer.WriteString(Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// The copy has no Attributes or Name, so it can be added to any set without being cloned
		/// again.
		/// </summary>
		public override ClassObjectAttribute Clone() => new ClassObjectAttribute<T>() { caption = caption, value = value };
	}
}
