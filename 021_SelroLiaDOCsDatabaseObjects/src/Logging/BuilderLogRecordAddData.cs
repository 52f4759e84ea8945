/*
 * Turns a newly created object into a creation log record. BuildLogRecordAddData takes the session
 * from the context and the key from the object's GUID, and delegates the content to
 * BuildObjectCreateDescription. That method fills the description from the context's parameter
 * group and class: a display name, one value per group parameter that is worth logging, and any
 * links supplied.
 */
using System.Linq;
using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Builds LogRecordData objects.
	/// </summary>
	internal static class BuilderLogRecordAddData
	{
		public static LogRecordAddData BuildLogRecordAddData(LogContext context, ReferenceDataObject objectData, System.Collections.Generic.IReadOnlyCollection<LogLink> linkedObjects)
		{
			ObjectCreateDescription changeActionDescription = BuildObjectCreateDescription(context.ParameterGroup, context.ClassObject, objectData, linkedObjects);


			return new LogRecordAddData(context.Session, objectData.Key.Guid, changeActionDescription);
		}


		private static ObjectCreateDescription BuildObjectCreateDescription(LogParameterGroup parameterGroup, LogClassObject classObject, ReferenceDataObject objectData, System.Collections.Generic.IReadOnlyCollection<LogLink> linkedObjects)
		{
			int defaultParameterId = parameterGroup.DefaultParameterId;
			// The display name is the object's own default parameter rendered with ToString. If
			// the object lacks it, the group's configured default for that parameter id is used,
			// and if neither exists the name becomes an empty string. Either SingleOrDefault
			// throws when two entries share the id.
			string defaultValue = objectData.Parameters.SingleOrDefault(parameter => parameter.ParameterId == defaultParameterId)?.ToString() ??
			                      parameterGroup.Parameters.SingleOrDefault(parameter => parameter.Id == defaultParameterId)?.ParameterDefaultValue;
			if (defaultValue == null)
				defaultValue = "";

			var objectCreateDescription = new ObjectCreateDescription
			{
				Type = classObject.Name,
				Name = defaultValue,
				Guid = objectData.Key.Guid,
			};
			foreach (LogParameter logParameter in parameterGroup.Parameters)
			{
				// SingleOrDefault throws if the object carries two parameters with this id.
				var objectParameter = objectData.Parameters.SingleOrDefault(parameter => parameter.ParameterId == logParameter.Id);
				LogParameterValue objectParameterValue;
				if (objectParameter == null)
				{
					// A parameter the object does not carry is logged with the group's configured
					// default, unless that default equals the type's default. For example, a
					// configured "0" on a type whose default is also "0" adds no entry.
					if(logParameter.ParameterDefaultValue == logParameter.ParameterTypeDefaultValue)
						continue; // do not save duplicate to save storage space

					objectParameterValue = new LogParameterValue(logParameter.TableName, logParameter.FieldName, logParameter.Name, logParameter.ParameterDefaultValue);
				}
				else
				{
					string parameterValue = ObjectToStringConverter.Convert(objectParameter.Value);
					objectParameterValue = new LogParameterValue(logParameter.TableName, logParameter.FieldName, logParameter.Name, parameterValue);
				}
				objectCreateDescription.Parameters.Add(objectParameterValue);
			}
			// A null link collection is accepted and simply leaves Links untouched.
			if (linkedObjects != null)
				objectCreateDescription.Links.AddRange(linkedObjects);
			return objectCreateDescription;
		}
	}
}
