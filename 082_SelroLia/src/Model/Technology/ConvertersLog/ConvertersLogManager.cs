/*
 * Keeps a hidden log reference that records, per source object Guid, which converters have
 * processed it. The constructor finds or creates that reference and resolves its fixed parameters.
 * It then ensures a boolean column exists for the current converter and each dependency converter,
 * and preloads the records. AddToConvertersLog upserts one record per object in a single save set,
 * setting the current converter's flag plus the result Guid and class name. CheckObjectIsConverted
 * tests the current converter's flag, while CheckCanConvertObject requires every dependency
 * converter's flag to be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Builders;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Technology;

namespace SelroLia.Model.Technology.ConvertersLog
{
	public class ConvertersLogManager
	{
		/// <summary>
		/// Field names of the fixed log parameters, looked up in the log reference's parameter
		/// group.
		/// </summary>
		private const string SourceObjectGuidFieldName = "source_object_guid";
		private const string ResultObjectGuidFieldName = "result_object_guid";
		private const string ResultObjectTypeFieldName = "tech_element_type";
		private const string NameField = "Name";

		private readonly ServerConnection _connection;
		private readonly Reference _convertersLogReference;

		private ParameterInfo _sourceObjectGuidParameterInfo;
		private ParameterInfo _resultObjectGuidParameterInfo;
		private ParameterInfo _resultObjectTypeParameterInfo;
		private ParameterInfo _nameParameterInfo;
		
		/// <summary>
		/// The current converter's bool column; each dependency converter has its own column in the
		/// list below.
		/// </summary>
		private ParameterInfo _currentConverterParameterInfo;
		private readonly List<ParameterInfo> _dependencyConvertersParameterInfos = new List<ParameterInfo>();

		/// <summary>
		/// Order matters: the reference must exist before parameters are resolved, and the
		/// converter columns must be set before LoadConverterParameters lists them for loading.
		/// </summary>
		public ConvertersLogManager([NotNull] ServerConnection connection, [NotNull] ConverterInfo converterInfo)
		{
			if (converterInfo == null)
				throw new ArgumentNullException(nameof(converterInfo));

			_connection = connection ?? throw new ArgumentNullException(nameof(connection));

			_convertersLogReference = GetTechnologyConvertersLogReference();
			InitializeParameters();
			SetConverterBoolParameterInfos(converterInfo);
			LoadConverterParameters();
		}

		public void AddToConvertersLog(IReadOnlyCollection<ReferenceObject> convertedObjects)
		{
			if (convertedObjects.IsNullOrEmpty())
				return;

			using var saveSet = new ReferenceObjectSaveSet();
			// Each object is both source and destination here, so the stored result Guid equals
			// the source Guid.
			saveSet.AddRange(convertedObjects.Select(o => GetLogRecord(o, o)));
			saveSet.EndChanges();
		}

		public void AddToConvertersLog(
				IReadOnlyCollection<(ReferenceObject sourceObject, ReferenceObject destination)> convertedObjects, 
				bool writeSourceType = false)
		{
			if (convertedObjects.IsNullOrEmpty())
				return;

			using var saveSet = new ReferenceObjectSaveSet();
			saveSet.AddRange(convertedObjects.Select(o => GetLogRecord(o.sourceObject, o.destination, writeSourceType)));
			saveSet.EndChanges();
		}

		public bool CheckObjectIsConverted(ReferenceObject referenceObject)
		{
			return CheckObjectIsConverted(referenceObject, new[] { _currentConverterParameterInfo });
		}
		
		/// <summary>
		/// Needs an existing log record; with no dependency converters, All over the empty list
		/// makes this true whenever a record exists for the object.
		/// </summary>
		public bool CheckCanConvertObject(ReferenceObject referenceObject)
		{
			return CheckObjectIsConverted(referenceObject, _dependencyConvertersParameterInfos);
		}

		private void InitializeParameters()
		{
			_sourceObjectGuidParameterInfo = FindParameterInfoByFieldName(SourceObjectGuidFieldName);
			_resultObjectGuidParameterInfo = FindParameterInfoByFieldName(ResultObjectGuidFieldName);
			_resultObjectTypeParameterInfo = FindParameterInfoByFieldName(ResultObjectTypeFieldName);
			_nameParameterInfo = FindParameterInfoByFieldName(NameField);
		}

		/// <summary>
		/// Reuses the record for the source object or starts a new one. The writeSourceType
		/// argument picks whose class name is stored in tech_element_type.
		/// </summary>
		private ReferenceObject GetLogRecord(
				ReferenceObject source, ReferenceObject destination,
				bool writeSourceType = false)
		{
			var logRecord = GetOrCreateLogRecord(source);
			logRecord.ParameterValues[_currentConverterParameterInfo].Value = true;
			logRecord.ParameterValues[_resultObjectGuidParameterInfo].Value = destination.Guid;
			logRecord.ParameterValues[_resultObjectTypeParameterInfo].Value = writeSourceType
				? source.Class.Name
				: destination.Class.Name;

			return logRecord;
		}

		private bool CheckObjectIsConverted(
				ReferenceObject referenceObject, 
				IEnumerable<ParameterInfo> converterFlagParameterInfos)
		{
			if (referenceObject == null)
				throw new ArgumentNullException(nameof(referenceObject));

			var logRecord = FindLogRecord(referenceObject);
			if (logRecord == null)
				return false;
			
			// True only when every given flag is set; a single false flag fails the check.
			return converterFlagParameterInfos.All(p => logRecord[p].GetBoolean());
		}

		private ReferenceObject GetOrCreateLogRecord(ReferenceObject referenceObject)
		{
			var result = FindLogRecord(referenceObject);
			if (result == null)
			{
				result = _convertersLogReference.CreateReferenceObject();
				result.ParameterValues[_sourceObjectGuidParameterInfo].Value = referenceObject.Guid;
				result.ParameterValues[_nameParameterInfo].Value = referenceObject.ToString();
			} else if (!result.Changing)
			{
				result.BeginChanges(false);
			}
			return result;
		}

		private ReferenceObject FindLogRecord(ReferenceObject convertedObject)
		{
			using var filter = new Filter(_convertersLogReference.ParameterGroup);
			filter.Terms.AddTerm(_sourceObjectGuidParameterInfo, ComparisonOperator.Equal, convertedObject.Guid);
			// Matches on the source Guid and returns at most one record, or null when the object
			// was never logged.
			return _convertersLogReference
				.Find(filter, 1, true)
				.FirstOrDefault();
		}

		private Reference GetTechnologyConvertersLogReference()
		{
			string technologyConvertersLogReference = Texts.TechnologyConvertersLogReference;
			var referenceInfo = _connection.ReferenceCatalog.Find(technologyConvertersLogReference);
			// If no reference has this resource name, it is built from scratch; otherwise it is
			// activated if needed before use.
			if (referenceInfo == null)
			{
				return CreateTechnologyConvertersLogReference(technologyConvertersLogReference);
			}

			var referenceBuilder = new ReferenceBuilder(referenceInfo);

			if (!referenceBuilder.IsActive)
			{
				referenceBuilder.Activate();
			}

			return referenceInfo.CreateReference();
		}

		private void LoadConverterParameters()
		{
			var count = _convertersLogReference.Objects.GetCount();
			var loadSettings = _convertersLogReference.LoadSettings;

			var parametersToLoad = GetParametersToLoad();
			loadSettings.AddParameters(parametersToLoad);

			// Loads the log's records with only the listed parameters, using the current object
			// count.
			_convertersLogReference.Objects.Load(loadSettings, count, 0);
		}

		private IEnumerable<ParameterInfo> GetParametersToLoad()
		{
			yield return _sourceObjectGuidParameterInfo;
			yield return _currentConverterParameterInfo;
			foreach (var parameterInfo in _dependencyConvertersParameterInfos)
			{
				yield return parameterInfo;
			}
		}
		
		/// <summary>
		/// Missing converter columns are created through CreateParameterInfo, which deactivates the
		/// builder first. The Select is enumerated by AddRange before reactivation. Refresh runs
		/// last so the reference sees the new columns.
		/// </summary>
		private void SetConverterBoolParameterInfos(ConverterInfo converterInfo)
		{
			var referenceBuilder = new ReferenceBuilder(_convertersLogReference.ParameterGroup.ReferenceInfo);

			_currentConverterParameterInfo = GetOrCreateParameterInfo(referenceBuilder, converterInfo);
			if (converterInfo.HasDependencyConverters)
			{
				var dependencyParametersInfos = converterInfo
					.DependencyConverters
					.Select(i => GetOrCreateParameterInfo(referenceBuilder, i));
				_dependencyConvertersParameterInfos.AddRange(dependencyParametersInfos);
			}

			if (!referenceBuilder.IsActive)
			{
				referenceBuilder.Activate();
			}

			_convertersLogReference.Refresh();
		}

		private ParameterInfo GetOrCreateParameterInfo(ReferenceBuilder referenceBuilder, ConverterInfo converterInfo)
		{
			return FindParameterInfoByFieldName(converterInfo.ConverterFieldName) 
					?? CreateParameterInfo(referenceBuilder, converterInfo);
		}

		/// <summary>
		/// Schema edits require an inactive builder, so it is deactivated here;
		/// SetConverterBoolParameterInfos reactivates it afterwards.
		/// </summary>
		private ParameterInfo CreateParameterInfo(ReferenceBuilder referenceBuilder, ConverterInfo converterInfo)
		{
			if (referenceBuilder.IsActive)
			{
				referenceBuilder.Deactivate();
			}

			return CreateConverterBoolParameter(referenceBuilder, converterInfo);
		}

		private ParameterInfo FindParameterInfoByFieldName(string fieldName)
		{
			return _convertersLogReference.ParameterGroup.Parameters
				.Find(fieldName);
		}

		/// <summary>
		/// Creates an invisible, flat reference under the same parent as the technological process
		/// reference and saves it before adding parameters. Only the destination Guid accepts null.
		/// Converter bool columns are not created here; SetConverterBoolParameterInfos adds them.
		/// </summary>
		private Reference CreateTechnologyConvertersLogReference(string referenceName)
		{
			var techCatalog = _connection.ReferenceCatalog.Find(TechnologyReferences.TechnologicalProcess);
			var referenceBuilder = new ReferenceBuilder(techCatalog.Parent)
			{
				Name = referenceName,
				Visibility = ReferenceVisibility.Invisible,
				HierarchyType = ReferenceHierarchyType.None
			};
			referenceBuilder.Save();

			CreateParameterInfo(referenceBuilder, Texts.SourceGuid, SourceObjectGuidFieldName, typeof(Guid),
				false);
			CreateParameterInfo(referenceBuilder, Texts.DestinationGuid, ResultObjectGuidFieldName,
				typeof(Guid), true);
			CreateParameterInfo(referenceBuilder, Texts.TechnologyElementClass, ResultObjectTypeFieldName,
				typeof(string), false);

			referenceBuilder.Activate();
			return referenceBuilder.ReferenceInfo.CreateReference();
		}

		private ParameterInfo CreateConverterBoolParameter(
			ReferenceBuilder referenceBuilder, ConverterInfo converterInfo)
		{
			return CreateParameterInfo(referenceBuilder, converterInfo.ConverterName,
				converterInfo.ConverterFieldName, typeof(bool));
		}

		/// <summary>
		/// Maps the CLR type to a ParameterType, saves the new parameter to the builder's group,
		/// and returns its ParameterInfo.
		/// </summary>
		private static ParameterInfo CreateParameterInfo(
				ReferenceBuilder referenceBuilder,
				string name,
				string fieldname,
				Type parameterType,
				bool allowNull = false)
		{
			var boolParameterInfoBuilder = new ParameterInfoBuilder(referenceBuilder.ParameterGroup)
			{
				Name = name,
				FieldName = fieldname,
				Type = ParameterType.GetType(parameterType),
				AllowNull = allowNull
			};
			boolParameterInfoBuilder.Save();
			return boolParameterInfoBuilder.ParameterInfo;
		}
	}
}
