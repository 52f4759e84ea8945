/*
 * Keeps the named attributes of one class, for either a ClassObject or a ClassObjectBuilder.
 * Exactly one of the two is stored, depending on the constructor. A set for a class starts with
 * the revision naming rule when the owner supports revisions. A set for a builder starts as clones
 * of the attributes of the builder's class, or else of its base. AddAttribute and RemoveAttribute
 * check the read-only flag and set IsModified, and so do attribute edits through SetModified.
 * Serialize writes one child element per serializable attribute, with the attribute's name as the
 * element name. Deserialize reads that XML back, creating typed attributes from their Type
 * attribute.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Revisions;
using SelroLia.DOCs.Model.Structure.Builders;

using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Classes
{
	public class ClassObjectAttributes : IEnumerable<ClassObjectAttribute>
	{
		public const string RevisionNamingRuleAttributeName = "RevisionNamingRule";

		/// <summary>
		/// Keys are Type.Name values such as "Int32", "Single" (float) or "Boolean", and these are
		/// the strings that appear in the XML Type attribute.
		/// </summary>
		public static readonly Dictionary<string, Type> SupportedTypes = new[]
		{
			typeof(int),
			typeof(DateTime),
			typeof(string),
			typeof(byte),
			typeof(double),
			typeof(bool),
			typeof(float),
			typeof(decimal),
			typeof(long),
			typeof(short)
		}.ToDictionary(t => t.Name);

		/// <summary>
		/// Set only by the ClassObject constructor. The builder field is set only by the other
		/// constructor.
		/// </summary>
		ClassObject classObject;
		ClassObjectBuilder builder;
		Dictionary<string, ClassObjectAttribute> attributes;

		protected ClassObjectAttributes(ClassObject classObject)
		{
			this.classObject = classObject;
			attributes = new Dictionary<string, ClassObjectAttribute>();

			if (this.classObject.Classes.Owner.SupportsRevisions)
				AddAttribute(RevisionNamingRuleAttributeName, new RevisionNamingRuleAttribute());
		}

		protected ClassObjectAttributes(ClassObjectBuilder builder)
		{
			this.builder = builder;

			// A builder with neither a class nor a base starts fresh. Otherwise the builder's own
			// class is preferred, and its base is the fallback.
			if (this.builder.Class == null && this.builder.Base == null)
			{
				attributes = new Dictionary<string, ClassObjectAttribute>();

				if (this.builder.Classes.Owner.SupportsRevisions)
					AddAttribute(RevisionNamingRuleAttributeName, new RevisionNamingRuleAttribute());
			}
			else
			{
				var sourceAttributes = (this.builder.Class == null ? this.builder.Base : this.builder.Class).Attributes;
				attributes = new Dictionary<string, ClassObjectAttribute>(sourceAttributes.attributes.Count);

				foreach (var attribute in sourceAttributes)
					Add(attribute.Name, attribute.Clone());
			}
		}

		internal static ClassObjectAttributes CreateInstance(ClassObject classObject)
		{
			return new ClassObjectAttributes(classObject);
		}

		internal static ClassObjectAttributes CreateInstance(ClassObjectBuilder builder)
		{
			return new ClassObjectAttributes(builder);
		}

		/// <summary>
		/// Null when no attribute has that name.
		/// </summary>
		internal RevisionNamingRuleAttribute RevisionNamingRule =>
			TryGetAttribute(RevisionNamingRuleAttributeName, out var attr) ? (RevisionNamingRuleAttribute)attr : null;

		public virtual void AddAttribute(string name, ClassObjectAttribute attr)
		{
			// The checks run in this order: read-only, then name, then null argument.
			if (IsReadOnly)
				throw new InvalidOperationException(Messages.CanNotAddClassObjectAttribute);

			Validate(name);

			if (attr == null)
				throw new ArgumentNullException(nameof(attr));

			// An attribute already owned by a set is cloned, so one instance never belongs to two
			// sets. An existing entry with the same name is replaced.
			if (attr.Attributes != null)
				attr = attr.Clone();

			IsModified = true;

			Add(name, attr);
		}

		/// <summary>
		/// Attaches without any checks or modified flag, for use by construction and Deserialize.
		/// </summary>
		void Add(string name, ClassObjectAttribute attr)
		{
			attributes[name] = attr;
			attr.Attributes = this;
			attr.Name = name;
		}

		public virtual bool RemoveAttribute(string name)
		{
			if (IsReadOnly)
				throw new InvalidOperationException(Messages.CanNotRemoveClassObjectAttribute);

			// Returns false both for an unknown name and for an attribute whose CanRemove is
			// false.
			if (attributes.TryGetValue(name, out var a))
			{
				if (!a.CanRemove)
					return false;

				attributes.Remove(name);
				// Detaching the attribute means its later edits no longer reach this set.
				a.Attributes = null;
				a.Name = null;
				IsModified = true;
				return true;
			}
			return false;
		}

		public bool IsValid(string name) => IsValid(name, false);

		public void Validate(string name) => IsValid(name, true);

		/// <summary>
		/// Valid names are non-empty, start with something other than a digit, and contain only
		/// ASCII letters, digits and '_'. This keeps each name usable as the element name that
		/// Serialize writes. For example, "_a1" passes, while "1a" and "naïve" fail.
		/// </summary>
		bool IsValid(string name, bool throwOnError)
		{
			if (name == null)
			{
				if (throwOnError)
					throw new ArgumentNullException(nameof(name));
				return false;
			}
			if (name.Length == 0)
			{
				if (throwOnError)
					throw new ArgumentException(Messages.EmptyClassObjectAttributeNameError, nameof(name));
				return false;
			}
			if (name[0] >= '0' && name[0] <= '9')
			{
				if (throwOnError)
					throw new ArgumentException(Messages.ClassObjectAttributeNameSatrtsWithDigitError, nameof(name));
				return false;
			}

			foreach (var c in name)
				if ((c < 'a' || c > 'z') &&
					(c < 'A' || c > 'Z') &&
					(c < '0' || c > '9') &&
					(c != '_'))
				{
					if(throwOnError)
						throw new ArgumentException(Messages.ClassObjectAttributeNameSymbolError, nameof(name));
					return false;
				}
			return true;
		}

		/// <summary>
		/// A set built for a builder reports the builder's current class and base.
		/// </summary>
		public ClassObject Class => builder == null ? classObject : builder.Class;

		public ClassObject BaseClass => builder == null ? Class.Base : builder.Base;

		public T GetValue<T>(string name)
		{
			if (attributes.TryGetValue(name, out var a))
				return (T)a.Value;
			return default(T);
		}

		public bool SetValue(string name, object value)
		{
			if (IsReadOnly)
				throw new InvalidOperationException(Messages.ClassObjectAttributeIsReadOnlyError);

			if (attributes.TryGetValue(name, out var a))
			{
				// The attribute's Value setter does any type conversion and the modified flag.
				a.Value = value;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Throws KeyNotFoundException for an unknown name. Use TryGetAttribute to avoid that.
		/// </summary>
		public ClassObjectAttribute this[string name] => attributes[name];

		public bool Contains(string name) => attributes.ContainsKey(name);

		public bool TryGetAttribute(string name, out ClassObjectAttribute attr) => attributes.TryGetValue(name, out attr);

		public bool IsReadOnly { get; internal set; }

		public bool IsModified { get; internal set; }

		public int Count => attributes.Count;

		public override string ToString()
		{
			return string.Join(", " + Environment.NewLine, attributes.Values.Select(v => v.ToString()).ToArray());
		}

		#region IEnumerable Members

		public IEnumerator<ClassObjectAttribute> GetEnumerator() { return attributes.Values.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		#endregion

		internal void Deserialize(string xml)
		{
			if (string.IsNullOrEmpty(xml))
				return;

			// Takes the connection from the class object, so it reads into a set built for a
			// ClassObject.
			using (var stringReader = new StringReader(xml))
			using (var readerContext = XmlSerializerManager.Read(stringReader, classObject.MainGroup.Connection))
			{
				readerContext.Reader.MoveToContent();
				if (readerContext.Reader.IsEmptyElement)
				{
					return;
				}
				else
				{
					readerContext.Reader.ReadStartElement();
					// Each child element is one attribute. The loop ends on the first non-element
					// node, such as the closing </Attributes>.
					while (readerContext.Reader.NodeType == XmlNodeType.Element)
					{
						// Attributes already present, such as the revision naming rule, are read
						// in place.
						if (!attributes.TryGetValue(readerContext.Reader.Name, out var attribute))
						{
							var typeName = readerContext.Reader.GetAttribute("Type");
							if (typeName != null && SupportedTypes.TryGetValue(typeName, out var type))
							{
								// For example, Type="Int32" creates a ClassObjectAttribute<int>,
								// which Add attaches without marking the set as modified.
								type = typeof(ClassObjectAttribute<>).MakeGenericType(type);
								attribute = (ClassObjectAttribute)Activator.CreateInstance(type);
								Add(readerContext.Reader.Name, attribute);
							}
							else
							{
								// A child with a missing or unknown Type is skipped entirely.
								readerContext.Reader.Skip();
								continue;
							}
						}

						attribute.Read(readerContext.Reader);
					}
				}
			}
		}

		internal string Serialize()
		{
			// An empty string, which Deserialize treats as no attributes, stands for an empty set
			// or one with nothing serializable.
			if (attributes.Count == 0 || !attributes.Values.Any(a => a.CanSerialize))
				return string.Empty;

			var sb = new StringBuilder();
			// A set built for a builder has no class object, so the connection comes from the
			// builder's class tree owner.
			var connection = classObject == null ? builder.Classes.Owner.Connection : classObject.MainGroup.Connection;
			using (var writerContext = XmlSerializerManager.Write(sb, connection))
			{
				writerContext.Writer.WriteStartElement("Attributes");
				foreach (var item in attributes)
				{
					if (item.Value.CanSerialize)
					{
						// For example, an attribute named Weight of type double with value 1.5 and
						// no caption is written as <Weight Type="Double">1.5</Weight>.
						writerContext.Writer.WriteStartElement(item.Key);
						item.Value.Write(writerContext.Writer);
						writerContext.Writer.WriteEndElement();
					}
				}
				writerContext.Writer.WriteEndElement();
			}

			return sb.ToString();
		}
	}
}
