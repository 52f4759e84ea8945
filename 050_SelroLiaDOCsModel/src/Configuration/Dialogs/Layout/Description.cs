/*
 * Abstract base for layout descriptions. GetXml and GetXmlElement create the root element through
 * GetXmlElementInstance and then let FillXmlElement add children. ReadXmlElement and CopyFrom
 * reverse and copy that state. The protected helpers add a child element only when its value
 * differs from a default.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	public abstract class Description
	{
		protected abstract XElement GetXmlElementInstance();
		protected abstract void FillXmlElement(XElement element);
		protected internal abstract void ReadXmlElement(XElement element);
		public abstract void CopyFrom(Description description);

		/// <summary>
		/// FillXmlElement runs only when a root was created, so returning null from
		/// GetXmlElementInstance makes GetXml return null.
		/// </summary>
		internal virtual XElement GetXmlElement()
		{
			var result = GetXmlElementInstance();
			if (result != null) FillXmlElement(result);
			return result;
		}

		public String GetXml()
		{
			var result = GetXmlElement();
			return result == null ? null : result.ToString();
		}

		public Description Clone()
		{
			// MemberwiseClone copies every field shallowly. CopyFrom(this) then assigns the copied
			// values again through the subclass setters and returns the copy.
			var result = MemberwiseClone() as Description;
			result.CopyFrom(this);
			return result;
		}

		protected void AddGuidXmlElement(XElement parent, Guid value, string elementName, Guid defaultValue = default)
		{
			// For example, with the default defaultValue, passing Guid.Empty writes nothing.
			if (value == defaultValue) return;
			AddToXmlElement(parent, value, elementName);
		}

		protected void AddBooleanXmlElement(XElement parent, Boolean value, string elementName, Boolean defaultValue = default)
		{

			if (value == defaultValue) return;
			AddToXmlElement(parent, value, elementName);
		}

		protected void AddStringXmlElement(XElement parent, String value, string elementName, Func<String, Boolean> defaultValueValidator)
		{
			// A null validator means the value is always written. A null string then becomes an
			// empty element.
			if (defaultValueValidator != null && defaultValueValidator(value)) return;
			AddToXmlElement(parent, value, elementName);
		}

		protected void AddXmlElement<T>(XElement parent, T value, string elementName, Func<T, Boolean> defaultValueValidator)
		{
			if (defaultValueValidator != null && defaultValueValidator(value)) return;
			AddToXmlElement(parent, value, elementName);
		}

		private void AddToXmlElement(XElement element, object value, string elementName)
		{
			var xmlElement = new XElement(elementName, value);
			element.Add(xmlElement);
		}
	}
}
