/*
 * Serializes one ParameterInfo into a "ParameterInfo" object through a TextDataWriter, which may
 * produce JSON or another format. Serialize writes the attributes first, then the nested elements:
 * the key, list values, user control, range, and the alias data for extended or aliased
 * parameters. Three pieces of constructor state shape the output. An optional property filter
 * drops attributes and elements that were not selected. An incremental-mode flag is passed to the
 * writer and forces some blocks to appear even when they are empty. An optional array of parameter
 * settings limits which aliases of an extended parameter are exported.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Export.Parameters
{
	/// <summary>
	/// Each instance keeps one fixed configuration, so a single serializer can be reused for many
	/// parameters exported under the same settings and mode.
	/// </summary>
	internal class ParametersSerializer
	{
		private readonly TextDataWriter _writer;
		private readonly DatabaseGateway _database;
		private readonly bool _isIncrementalMode;
		/// <summary>
		/// Null means no filter, so every filterable property may be written.
		/// </summary>
		private readonly ParameterProperties[] _properties;
		/// <summary>
		/// Null means every alias of an extended parameter is exported; otherwise it acts as an Id
		/// allow-list for aliases.
		/// </summary>
		private readonly ExportParameterSettings[] _parametersSettings;

		/// <summary>
		/// Only writer and database are required. A null settings object leaves _properties null,
		/// so nothing is filtered, and any mode other than Incremental counts as normal.
		/// </summary>
		public ParametersSerializer(TextDataWriter writer, DatabaseGateway database, ExportParameterSettings[] parametersSettings, ExportParameterSettings settings = null, ExportMode mode = ExportMode.Normal)
		{
			_writer = writer ?? throw new ArgumentNullException(nameof(writer));
			_database = database ?? throw new ArgumentNullException(nameof(database));
			_parametersSettings = parametersSettings;
			_properties = settings?.Properties;
			_isIncrementalMode = mode == ExportMode.Incremental;
		}

		public void Serialize(ParameterInfo parameter)
		{
			if (parameter == null)
				throw new ArgumentNullException(nameof(parameter));

			// All attributes must be written before any child element, which is why
			// WriteAttributes runs before WriteElements inside the same start/end pair.
			_writer.WriteStartObject("ParameterInfo");
			WriteAttributes(parameter);
			WriteElements(parameter);
			_writer.WriteEndObject();
		}

		/// <summary>
		/// For example, with _properties set to only Caption, CanWrite(Caption) is true and
		/// CanWrite(Comment) is false; with _properties null, every call returns true.
		/// </summary>
		private bool CanWrite(ParameterProperties property)
		{
			if (_properties == null)
				return true;

			return _properties.Contains(property);
		}

		private void WriteAttributes(ParameterInfo parameter)
		{
			string defaultValue = parameter.DefaultValue;
			// In normal mode, a default value whose parsed source value TypesHelper reports as a
			// type default is exported as an empty string. Incremental mode always keeps the
			// stored text.
			if (!_isIncrementalMode && _database.ValuesManager.TryParseDefaultValue(parameter, null, out EscapedValue escapedValue) && TypesHelper.IsDefaultValue(escapedValue.SourceValue))
				defaultValue = string.Empty;

			bool isAliasedParameter = parameter is AliasedParameterInfo;
			// Aliased is tested before extended, so a parameter that matches both types is tagged
			// "AliasedParameterInfo". The type tag goes into the XML Schema instance namespace
			// under the p8 prefix.
			if (isAliasedParameter)
				_writer.WriteForcedAttribute("type", "AliasedParameterInfo", "p8", "http://www.w3.org/2001/XMLSchema-instance");
			else if (parameter is ExtendedParameterInfo)
				_writer.WriteForcedAttribute("type", "ExtendedParameterInfo", "p8", "http://www.w3.org/2001/XMLSchema-instance");

			_writer.WriteForcedAttribute("GroupId", parameter.GroupId);
			_writer.WriteForcedAttribute("FieldName", parameter.FieldName);
			_writer.WriteForcedAttribute("ParameterType", parameter.ParameterType.EnumToString());
			// Each filterable attribute passes the incremental flag and its CanWrite result to the
			// writer, which decides from them whether and how to emit the value.
			_writer.WriteAttribute("Caption", parameter.Caption, _isIncrementalMode, CanWrite(ParameterProperties.Caption));
			_writer.WriteAttribute("Comment", parameter.Comment, _isIncrementalMode, CanWrite(ParameterProperties.Comment));
			_writer.WriteAttribute("IsRequired", parameter.IsRequired, _isIncrementalMode, CanWrite(ParameterProperties.IsRequired));
			_writer.WriteAttribute("DefaultValue", defaultValue, _isIncrementalMode, CanWrite(ParameterProperties.DefaultValue));
			_writer.WriteAttribute("IsVisible", parameter.IsVisible, true, _isIncrementalMode, CanWrite(ParameterProperties.IsVisible));
			_writer.WriteAttribute("Nullable", parameter.Nullable, _isIncrementalMode, CanWrite(ParameterProperties.Nullable));
			_writer.WriteAttribute("EditType", parameter.EditType, ParameterEditType.ChangeFromUIDenied, _isIncrementalMode, CanWrite(ParameterProperties.EditType));
			_writer.WriteAttribute("Length", parameter.Length, -1, _isIncrementalMode, CanWrite(ParameterProperties.Length));
			// Format, SystemType, CalculationType and State take no CanWrite result, so the
			// Properties filter never removes them.
			_writer.WriteAttribute("Format", parameter.Format);
			_writer.WriteAttribute("IsIndexed", parameter.IsIndexed, _isIncrementalMode, CanWrite(ParameterProperties.IsIndexed));
			_writer.WriteAttribute("IsFullTextSearchEnabled", parameter.IsFullTextSearchEnabled, _isIncrementalMode, CanWrite(ParameterProperties.IsFullTextSearchEnabled));
			// UnitId and UnitGuid are both controlled by the single Unit property, so they are
			// kept or dropped together.
			_writer.WriteAttribute("UnitId", parameter.UnitId, _isIncrementalMode, CanWrite(ParameterProperties.Unit));
			_writer.WriteAttribute("UnitGuid", parameter.UnitGuid, _isIncrementalMode, CanWrite(ParameterProperties.Unit));
			_writer.WriteAttribute("ListType", parameter.ListType, ParameterValueListType.None, _isIncrementalMode, CanWrite(ParameterProperties.ListType));
			_writer.WriteAttribute("SystemType", parameter.SystemType, SystemObjectType.None);
			_writer.WriteAttribute("CalculationType", parameter.CalculationType, ParameterCalculationType.None);
			_writer.WriteAttribute("State", parameter.State, ParameterInfo.States.None);
			_writer.WriteAttribute("CertificateGuid", parameter.CertificateGuid, _isIncrementalMode, CanWrite(ParameterProperties.Certificate));

			if (parameter is ExtendedParameterInfo extendedParameter)
			{
				// The extended attributes are appended after all common attributes and only for
				// ExtendedParameterInfo instances, including aliased ones that derive from it.
				_writer.WriteAttribute("ExtendedOptions", extendedParameter.ExtendedOptions,
					ExtendedParameterInfoOptions.CapacityNotRequired
					| ExtendedParameterInfoOptions.RangeNotRequired
					| ExtendedParameterInfoOptions.IsStringBoolean);
				_writer.WriteAttribute("ValuesStorageId", extendedParameter.ValuesStorageId);
			}
		}

		private void WriteElements(ParameterInfo parameter)
		{
			// The parameter Key is written unconditionally, ahead of any filtered element, so
			// every exported parameter carries its Id and Guid.
			_writer.WriteStartObject("Key");
			_writer.WriteForcedAttribute("Id", parameter.Key.Id);
			_writer.WriteForcedAttribute("Guid", parameter.Key.Guid);
			_writer.WriteEndObject();

			if (CanWrite(ParameterProperties.ListValues))
			{
				// A non-empty list is always written when allowed. In incremental mode the array
				// is written even when the list is null or empty, which produces an empty
				// ListValues array.
				if (!parameter.ListValues.IsNullOrEmpty() || _isIncrementalMode)
				{
					_writer.WriteStartArray("ListValues");
					// This guard is needed because incremental mode can reach this point with a
					// null ListValues.
					if (parameter.ListValues != null)
					{
						foreach (ParameterListValue value in parameter.ListValues)
						{
							_writer.WriteStartObject("ListValue");
							_writer.WriteForcedAttribute("Key", value.Key);
							_writer.WriteAttribute("Name", value.Name);
							_writer.WriteElement("Value", value.Value);
							_writer.WriteElement("Icon", value.Icon);
							_writer.WriteEndObject();
						}
					}
					_writer.WriteEndArray();
				}
			}

			_writer.WriteInnerElement("UserControl", parameter.UserControl, _isIncrementalMode, CanWrite(ParameterProperties.UserControl));

			if (CanWrite(ParameterProperties.Range))
			{
				// Same pattern as ListValues: incremental mode emits an empty RangeInfo object
				// when RangeInfo is null.
				if (parameter.RangeInfo != null || _isIncrementalMode)
				{
					_writer.WriteStartObject("RangeInfo");
					if (parameter.RangeInfo != null)
					{
						_writer.WriteAttribute("Name", parameter.RangeInfo.Name);
						_writer.WriteAttribute("MinParameterId", parameter.RangeInfo.MinParameterId);
						_writer.WriteAttribute("MaxParameterId", parameter.RangeInfo.MaxParameterId);
						if (parameter.RangeInfo.Key != null)
						{
							_writer.WriteStartObject("Key");
							_writer.WriteForcedAttribute("Id", parameter.RangeInfo.Key.Id);
							_writer.WriteForcedAttribute("Guid", parameter.RangeInfo.Key.Guid);
							_writer.WriteEndObject();
						}
					}
					_writer.WriteEndObject();
				}
			}

			if (parameter is ExtendedParameterInfo extendedParameter)
			{
				if (!extendedParameter.Aliases.IsNullOrEmpty())
				{
					// Only JSON output wraps the aliases in an array. Other formats write each
					// alias object directly in sequence. The wrapper is opened before filtering,
					// so if no alias matches, the result is an empty array.
					if (_writer.IsJson)
						_writer.WriteStartArray("Aliases");

					foreach (ExtendedParameterReferenceLink alias in extendedParameter.Aliases)
					{
						// When parameter settings are given, only aliases whose key Id matches a
						// selected setting are exported. A null settings array exports every
						// alias. An alias with a null Key matches no setting, and WriteAlias
						// tolerates a null Key.
						int? aliasId = alias.Key?.Id;
						// For example, with settings Ids 5 and 7, an alias whose Key Id is 7 is
						// written and one whose Key Id is 9 is skipped.
						if (_parametersSettings == null || (aliasId != null && _parametersSettings.Any(p => p.Id == aliasId.Value)))
							WriteAlias(alias);
					}

					if (_writer.IsJson)
						_writer.WriteEndArray();
				}
			}

			if (parameter is AliasedParameterInfo aliasedParameter)
			{
				if (aliasedParameter.Alias != null)
				{
					// The single alias of an aliased parameter is written under the element name
					// "Alias" instead of the default link name.
					WriteAlias(aliasedParameter.Alias, "Alias");
				}

				if (aliasedParameter.MasterAttributeKey != null)
				{
					_writer.WriteStartObject("MasterAttributeKey");
					_writer.WriteForcedAttribute("Id", aliasedParameter.MasterAttributeKey.Id);
					_writer.WriteForcedAttribute("Guid", aliasedParameter.MasterAttributeKey.Guid);
					_writer.WriteEndObject();
				}

				_writer.WriteElement("ClassId", aliasedParameter.ClassId);
			}
		}

		/// <summary>
		/// Each of the four keys is written only when non-null, so a link may carry any subset of
		/// Key, ParameterKey, GroupKey and ClassKey. When no name is given, the object is named
		/// "ExtendedParameterReferenceLink", which is the form used for entries in an Aliases list.
		/// </summary>
		private void WriteAlias(ExtendedParameterReferenceLink alias, string name = null)
		{
			_writer.WriteStartObject(name ?? "ExtendedParameterReferenceLink");

			if (alias.Key != null)
			{
				_writer.WriteStartObject("Key");
				_writer.WriteForcedAttribute("Id", alias.Key.Id);
				_writer.WriteForcedAttribute("Guid", alias.Key.Guid);
				_writer.WriteEndObject();
			}

			if (alias.ParameterKey != null)
			{
				_writer.WriteStartObject("ParameterKey");
				_writer.WriteForcedAttribute("Id", alias.ParameterKey.Id);
				_writer.WriteForcedAttribute("Guid", alias.ParameterKey.Guid);
				_writer.WriteEndObject();
			}

			if (alias.GroupKey != null)
			{
				_writer.WriteStartObject("GroupKey");
				_writer.WriteForcedAttribute("Id", alias.GroupKey.Id);
				_writer.WriteForcedAttribute("Guid", alias.GroupKey.Guid);
				_writer.WriteEndObject();
			}

			if (alias.ClassKey != null)
			{
				_writer.WriteStartObject("ClassKey");
				_writer.WriteForcedAttribute("Id", alias.ClassKey.Id);
				_writer.WriteForcedAttribute("Guid", alias.ClassKey.Guid);
				_writer.WriteEndObject();
			}

			// Alias and Comment are written after the key objects, and they are written even when
			// every key is null.
			_writer.WriteElement("Alias", alias.Alias);
			_writer.WriteElement("Comment", alias.Comment);

			_writer.WriteEndObject();
		}
	}
}
