/*
 * Collects property changes for a log record as Property items under a Properties element.
 * AddDiffValue turns both values into strings and stores a PropertyDiffXMLValue only when those
 * strings differ. Each stored value is cropped and stripped of invalid XML characters by its
 * setter.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.Common.Helpers.XML;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription
{
	[Serializable]
	public class PropertiesDiffXMLDescription
	{
		[XmlArray("Properties")]
		[XmlArrayItem(ElementName = "Property")]
		public List<PropertyDiffXMLValue> Values { get; set; } = new List<PropertyDiffXMLValue>();

		public void AddDiffValue(string name, object previousValue, object currentValue)
		{
			// The comparison works on the converted text, so two objects that convert to the same
			// string count as unchanged and no entry is added.
			string currentValueStr = ObjectToStringConverter.Convert(currentValue, ObjectToStringParameters.ConvertAllEnumerableElements);
			string previousValueStr = ObjectToStringConverter.Convert(previousValue, ObjectToStringParameters.ConvertAllEnumerableElements);
			if (string.Equals(currentValueStr, previousValueStr))
			{
				return;
			}
			PropertyDiffXMLValue diffValue = new PropertyDiffXMLValue(name, currentValueStr, previousValueStr);
			Values.Add(diffValue);
		}

	}

	[Serializable]
	public class PropertyDiffXMLValue
	{
		/// <summary>
		/// The length cap passed to CropWithServiceInfo for both Value and ValuePrevious.
		/// </summary>
		protected const int _maxValueLength = 1024;
		[XmlAttribute("Name")]
		public string Name { get; set; } = "";

		public PropertyDiffXMLValue()
		{
		}

		public PropertyDiffXMLValue(string name, string value, string valuePrevious)
		{
			Name = name;
			Value = value;
			ValuePrevious = valuePrevious;
		}

		private string _value = string.Empty;
		[XmlAttribute("Value")]
		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Cropping runs before cleaning, so removing invalid characters can leave the
				// stored text shorter than the cap.
				_value = StringsHelper.CropWithServiceInfo(value, _maxValueLength);
				_value = XmlCleaner.RemoveInvalidXMLChars(_value);
			}
		}

		private string _valuePrevious = string.Empty;
		[XmlAttribute("ValuePrevious")]
		public string ValuePrevious
		{
			get
			{
				return _valuePrevious;
			}
			set
			{
				_valuePrevious = StringsHelper.CropWithServiceInfo(value, _maxValueLength);
				_valuePrevious = XmlCleaner.RemoveInvalidXMLChars(_valuePrevious);
			}
		}
	}
}
