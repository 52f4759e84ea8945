using System;
using System.Collections.Generic;
using System.Xml;

using SelroLia.DOCs.ServerSetup.Actions.Convert.Entities;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Parsers
{
	/// <summary>
	/// ПарсерХранилищеЗначенийНастройкиБыстройСвязиПоДатам.
	/// </summary>
	internal abstract class ParserBase
	{
		/// <summary>
		/// XmlDocument с настройками.
		/// </summary>
		public XmlDocument InnerXmlDocument { get; private set; }

		/// <summary>
		/// Parses the specified string to parametrs.
		/// </summary>
		/// <param name="str">The string.</param>
		/// <returns>Settings.</returns>
		public virtual SettingBase Parse(string str)
		{
			// The instance is created before the XML is loaded, and InnerXmlDocument is replaced
			// on each call, so one parser must not parse two strings at once.
			SettingBase setting = CreateInstance();

			InnerXmlDocument = new XmlDocument();
			InnerXmlDocument.LoadXml(str);

			setting.Id = GetGuid();
			setting.Name = GetName();
			setting.AllDay = GetAllDay();
			setting.Color = GetColor();
			setting.Duration = GetDuration();
			setting.Status = GetStatus();
			setting.Editable = GetEditable();

			return setting;
		}

		/// <summary>
		/// Gets the string parts.
		/// </summary>
		/// <param name="str">The string.</param>
		/// <returns>Массив со строками.</returns>
		protected string [] GetStringParts(string str)
		{
			// Both spaces and semicolons separate parts, and empty parts are dropped, so "a; b"
			// gives ["a", "b"].
			return str.Split(new[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		/// <returns>Guid.</returns>
		protected virtual string GetGuid()
		{
			return GetCleanAttributeValue("ID");
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <returns>Название.</returns>
		protected virtual string GetName()
		{
			return GetCleanAttributeValue("Name");
		}

		/// <summary>
		/// Gets the Day All parameter.
		/// </summary>
		/// <returns>Day All.</returns>
		protected virtual string GetAllDay()
		{
			return GetCleanAttributeValue("AllDay");
		}

		/// <summary>
		/// Gets the color.
		/// </summary>
		/// <returns>Color.</returns>
		protected virtual string GetColor()
		{
			return GetCleanAttributeValue("AppointmentColor");
		}

		/// <summary>
		/// Gets the status.
		/// </summary>
		/// <returns>Status.</returns>
		protected virtual string GetStatus()
		{
			return GetCleanAttributeValue("AppointmentLabel");
		}

		/// <summary>
		/// Gets the editable.
		/// </summary>
		/// <returns>Editable.</returns>
		protected virtual string GetEditable()
		{
			return GetCleanAttributeValue("Editable");
		}

		/// <summary>
		/// Gets the duration.
		/// </summary>
		/// <returns>Duration.</returns>
		protected virtual string GetDuration()
		{
			return GetCleanAttributeValue("Duration");
		}

		/// <summary>
		/// Gets the value of attribute.
		/// </summary>
		/// <param name="name">The name of attribute.</param>
		/// <returns>Значение атрибута.</returns>
		protected string GetCleanAttributeValue(string name)
		{
			// The value is lowercased if it is a boolean string.
			return IfBoolThenToLower(GetCleanAttributeValue(InnerXmlDocument, name));
		}

		/// <summary>
		/// Gets the value of attribute.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <param name="name">The name.</param>
		/// <returns>Значение атрибута.</returns>
		protected string GetCleanAttributeValue(XmlDocument xmlDocument, string name)
		{
			string value = string.Empty;

			try
			{
				// A missing attribute gives null. A document with no root element gives
				// NullReferenceException, which is caught, and the value stays the empty string.
				value = xmlDocument.DocumentElement.Attributes[name]?.Value;
			}
			catch (NullReferenceException)
			{
			}

			return IfBoolThenToLower(value);
		}

		private string IfBoolThenToLower(string str)
		{
			// Only the exact strings "True" and "False" are lowercased, so "TRUE" stays as
			// written.
			if (str == bool.TrueString || str == bool.FalseString)
				return str.ToLower();
			return str;
		}

		/// <summary>
		/// Первый вставленный тэг с настройкой.
		/// </summary>
		/// <param name="xmlDocument">The document.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <returns>First found node.</returns>
		protected XmlNode FindNode(XmlDocument xmlDocument, string attributeName)
		{
			XmlNode result = null;
			XmlNode partial = null;
			var queue = new Queue<XmlNode>();

			queue.Enqueue(xmlDocument.DocumentElement);
			while (queue.Count > 0)
			{
				XmlNode node = queue.Dequeue();
				if (node.Name == attributeName)
				{
					result = node;
					break;
				}

				if (partial == null && node.Name.Contains(attributeName))
					partial = node;

				foreach (XmlNode childNode in node.ChildNodes)
				{
					queue.Enqueue(childNode);
				}
			}

			return result ?? partial;
		}

		/// <summary>
		/// Gets the attribute value.
		/// </summary>
		/// <param name="array">The strings array.</param>
		/// <param name="attributeName">Name of the attribute.</param>
		/// <returns>Value of the attribute.</returns>
		protected string FindAttributeValue(string[] array, string attributeName)
		{
			// Returns the first part that contains the name, or an empty string if none does.
			string str = string.Empty;

			foreach (string s in array)
			{
				if (s.Contains(attributeName))
				{
					str = s;
					break;
				}
			}

			return str;
		}

		/// <summary>
		/// Creates the setting instance.
		/// </summary>
		protected abstract SettingBase CreateInstance();
	}
}
