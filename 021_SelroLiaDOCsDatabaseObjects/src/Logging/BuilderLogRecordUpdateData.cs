/*
 * Turns a before/after pair of an edited object into an update log record.
 * BuildObjectUpdateDescription first compares the parameter counts and only writes an NLog warning
 * on a mismatch. It then takes the display name from the previous object's default parameter and
 * collects changed values and changed links through ParametersDiff and LinkedObjectsDiff. The
 * record is keyed by the updated object's GUID and the context's session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Builds LogRecordUpdateData objects.
	/// </summary>
	internal static class BuilderLogRecordUpdateData
	{
		private static readonly Logger Logger = NLogHelper.Log;

		public static LogRecordUpdateData BuildLogRecordUpdateData(LogContext context, ReferenceDataObject prevObjectData, ReferenceDataObject updatedObjectData, IReadOnlyCollection<LogLink> sourceLinkedObjects, IReadOnlyCollection<LogLink> destinationLinkedObjects)
		{
			ObjectUpdateDescription changeActionDescription = BuildObjectUpdateDescription(context.ParameterGroup, context.ClassObject, prevObjectData, updatedObjectData, sourceLinkedObjects, destinationLinkedObjects);

			return new LogRecordUpdateData(context.Session, updatedObjectData.Key.Guid, changeActionDescription);
		}

		private static ObjectUpdateDescription BuildObjectUpdateDescription(LogParameterGroup parameterGroup, LogClassObject classObject, ReferenceDataObject prevObjectData, ReferenceDataObject updatedObjectData, IReadOnlyCollection<LogLink> sourceLinkedObjects, IReadOnlyCollection<LogLink> destinationLinkedObjects)
		{
			// ToDictionary throws ArgumentException if the previous object holds two parameters
			// with the same id; the dictionary is used only for its count.
			var prevParameters = prevObjectData.Parameters.ToDictionary(key => key.ParameterId, value => value);
			// Counts are treated as matching when they are equal or when the previous object has
			// exactly one more. So 10 and 10, or 10 and 9, pass, while 10 and 8, or 9 and 10,
			// count as a mismatch.
			bool isDiffParams = (prevParameters.Count != updatedObjectData.Parameters.Count &&
			                     prevParameters.Count != updatedObjectData.Parameters.Count + 1); // для объектов почему-то бывает перевес в 1 параметр. это не есть хорошо, но для учета свойств объектов отслеживать было бы весьма сложно. надеюсь, что не сломается ничего. Хотя стоит следить.
			if (isDiffParams)
			{
				// this could be a new parameter, but if it's empty it doesn't matter anyway
				bool isEmptyParameters = true;
				// Only the previous object's values are inspected: the warning fires when at least
				// one of them converts to non-whitespace text, so an all-empty previous object
				// never triggers it.
				foreach (var prevParameter in prevObjectData.Parameters)
				{
					if (prevParameter.Value != null && !string.IsNullOrWhiteSpace(ObjectToStringConverter.Convert(prevParameter.Value)))
					{
						isEmptyParameters = false;
						break;
					}
				}

				// The warning does not stop the build; the record is still produced afterwards.
				if (!isEmptyParameters)
				{
					string prevParametersString = prevObjectData.ToString();
					string updatedParametersString = updatedObjectData.ToString();
					string message = $"Number of parameters mismatch (previous [#{prevParameters.Count}]: {prevParametersString}; new [#{updatedObjectData.Parameters.Count}]: {updatedParametersString})";
					Logger.Warn(message);
				}
			}

			int defaultParameterId = parameterGroup.DefaultParameterId;
			// Single throws if the previous object has no parameter with the group's default id,
			// or has more than one. Unlike the create path, there is no fallback to a configured
			// default or to an empty string.
			string defaultValue = prevObjectData.Parameters.Single(parameter => parameter.ParameterId == defaultParameterId).ToString();

			ICollection<LogParameterUpdatedValue> parametersDiff = ParametersDiff.GetParametersDiff(parameterGroup, prevObjectData.Parameters, updatedObjectData.Parameters);

			List<LogLink> diffLinks = LinkedObjectsDiff.GetDiff(sourceLinkedObjects, destinationLinkedObjects);

			// The name comes from the previous state, while the GUID comes from the updated
			// object.
			var changeActionDescription = new ObjectUpdateDescription(classObject.Name, defaultValue, updatedObjectData.Key.Guid);
			changeActionDescription.Parameters.AddRange(parametersDiff);
			changeActionDescription.Links.AddRange(diffLinks);

			return changeActionDescription;
		}
	}
}
