using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// The settings of a parameter that the server reads from and writes to the parameters table
	/// (ParametersReader, ParametersWriter), and the names of its normalized column and index.
	/// </summary>
	public partial class ParameterInfo
	{
		/// <summary>
		/// Prefix of the generated name of the normalized (computed) column of a parameter.
		/// </summary>
		public const string NormalizedFieldNamePrefix = "Normalized_";

		/// <summary>
		/// Prefix of the name of the index on the normalized column.
		/// </summary>
		public const string NormalizedIndexNamePrefix = "IX_";

		/// <summary>
		/// Row of the parameter's value range in the parameter ranges table; 0 when it has none.
		/// </summary>
		[DataMember(Order = 28, EmitDefaultValue = false)]
		[XmlAttribute]
		[DefaultValue(0)]
		public virtual int RangeId { get; set; }

		[DataMember(Order = 29)]
		[XmlAttribute]
		[DefaultValue(ParameterActivityStatus.Normal)]
		public virtual ParameterActivityStatus ActivityStatus { get; set; } = ParameterActivityStatus.Normal;

		/// <summary>
		/// Атрибуты XML, не сопоставленные свойствам (settings written as raw attributes by old
		/// export files).
		/// </summary>
		[XmlAnyAttribute]
		public XmlAttribute[] XAttributes { get; set; }

		/// <summary>
		/// Unencrypted string and text values can get a normalized column for case-insensitive
		/// search.
		/// </summary>
		[XmlIgnore]
		public virtual bool CanBeNormalized => !Encrypted && ParameterType.CanBeNormalized();

		/// <summary>
		/// Name of the normalized column: the saved NormalizedFieldName when useSavedName is set and
		/// one was saved, else the name generated from the parameter's id.
		/// </summary>
		public virtual string GetNormalizedFieldName(bool useSavedName)
		{
			if (useSavedName && !string.IsNullOrEmpty(NormalizedFieldName))
				return NormalizedFieldName;

			return NormalizedFieldNamePrefix + Key.Id;
		}

		/// <summary>
		/// Name of the index on the normalized column (see GetNormalizedFieldName).
		/// </summary>
		public virtual string GetNormalizedIndexName(bool useSavedName) => NormalizedIndexNamePrefix + GetNormalizedFieldName(useSavedName);

		private void AssignServerSettings(ParameterInfo parameterInfo)
		{
			RangeId = parameterInfo.RangeId;
			ActivityStatus = parameterInfo.ActivityStatus;
			XAttributes = parameterInfo.XAttributes;
		}
	}
}
