/*
 * Builds a snapshot of a reference parameter and its aliases for the structure log, taken from
 * StructureLogParameter and StructureLogParameterAlias through internal constructors. Alias fields
 * default to empty strings and new GuidKey instances, and the alias list defaults to empty, so
 * instances made by the parameterless constructors start with those values.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.StructureLog
{
	[Serializable]
	[XmlRoot("ParameterProperties")]
	public class ParameterPropertiesAliasXML
	{
		public string Alias
		{
			get;
			set;
		} = String.Empty;

		public GuidKey Key
		{
			get;
			set;
		} = new GuidKey();

		public GuidKey ParameterKey
		{
			get;
			set;
		} = new GuidKey();

		public GuidKey GroupKey
		{
			get;
			set;
		} = new GuidKey();

		public GuidKey ClassKey
		{
			get;
			set;
		} = new GuidKey();

		public string Comment
		{
			get;
			set;
		} = String.Empty;
		public ParameterPropertiesAliasXML()
		{

		}

		internal ParameterPropertiesAliasXML(StructureLogParameterAlias alias)
			: this()
		{
			Alias = alias.Alias;
			Key = alias.Key;
			ParameterKey = alias.ParameterKey;
			GroupKey = alias.GroupKey;
			ClassKey = alias.ClassKey;
			Comment = alias.Comment;
		}

	}
	[Serializable]
	[XmlRoot("ParameterProperties")]
	public class ParameterPropertiesXML
	{
		/// <summary>
		/// XmlElement on a list writes each alias as a repeated Aliases element with no wrapping
		/// element.
		/// </summary>
		[XmlElement("Aliases")]
		public List<ParameterPropertiesAliasXML> Aliases
		{
			get;
			set;
		} = new List<ParameterPropertiesAliasXML>();

		public ParameterPropertiesXML()
		{
		}

		internal ParameterPropertiesXML(StructureLogParameter logParameter)
			: this()
		{
			Name = logParameter.Name;
			FieldName = logParameter.FieldName;
			Id = logParameter.Id;
			Guid = logParameter.Guid;
			ParameterType = logParameter.ParameterType;
			ParameterDefaultValue = logParameter.ParameterDefaultValue;

			// Null or empty source aliases keep the empty default list; otherwise the list is
			// replaced by one sized to the source count.
			if (logParameter.Aliases?.Count > 0)
			{
				Aliases = new List<ParameterPropertiesAliasXML>(logParameter.Aliases.Count);
				foreach (var alias in logParameter.Aliases)
				{
					Aliases.Add(new ParameterPropertiesAliasXML(alias));
				}
			}
		}

		public string Name { get; set; }

		public string FieldName { get; set; }

		public int Id { get; set; }

		public Guid Guid { get; set; }

		public ParameterTypeId ParameterType { get; set; }

		public string ParameterDefaultValue { get; set; }
	}
}
