/*
 * Parameter that reads and writes one value of the reference object behind an appointment. The
 * parameter comes from the current item of the ReferencePath when that item is a
 * ParameterPathItem. GetValue converts the value to T with Convert.ChangeType, and SetValue
 * assigns it unless the parameter is read-only. The author and editor system parameters yield the
 * names held in the object's system fields instead of the stored value.
 */
using System;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Scheduler.Entities;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Scheduler.Logic.CalendarCategoryParameters
{
	public class CalendarCategorySettingReferenceParameter<T> : ICalendarCategorySettingParameter<T>
		where T : IConvertible
	{
		public CalendarCategorySettingReferenceParameter(ReferencePath referencePath)
		{
			ReferencePath = referencePath;
		}

		public ReferencePath ReferencePath { get; }

		public T GetValue(ICalendarAppointment calendarAppointment)
		{
			if (!(calendarAppointment.GetCoreObject() is ReferenceObject referenceObject) || ReferencePath == null)
			{
				return default(T);
			}

			// A path whose current item is not a parameter passes null, which GetParameter turns
			// into a null parameter and so into default(T).
			var parameter = GetParameterValue(referenceObject, (ReferencePath.CurrentItem as ParameterPathItem)?.Parameter);

			// Example: a stored Int32 value of 5 read with T as String gives "5", while a null
			// value gives default.
			return parameter is IConvertible ? (T)Convert.ChangeType(parameter, typeof(T)) : default;
		}

		public void SetValue(ICalendarAppointment calendarAppointment, Object value)
		{
			if (!(calendarAppointment.GetCoreObject() is ReferenceObject referenceObject) || ReferencePath == null)
			{
				return;
			}

			SetParameterValue(referenceObject, (ReferencePath.CurrentItem as ParameterPathItem)?.Parameter, value);
		}

		internal String Serialize(ObjectSerializationMode serializationMode, Boolean includeRootItem = false)
		{
			return ReferencePath.Serialize(serializationMode, includeRootItem);
		}

		/// <summary>
		/// For any parameter other than the author and editor system parameters, and also when no
		/// parameter is found, this returns Value or null.
		/// </summary>
		private Object GetParameterValue(ReferenceObject referenceObject, ParameterInfo parameterInfo)
		{
			var parameter = GetParameter(referenceObject, parameterInfo);

			if (parameter is SystemParameter)
			{
				if (parameter.ParameterInfo == referenceObject.Reference.ParameterGroup.AuthorParameterInfo)
				{
					return referenceObject.SystemFields.AuthorName;
				}

				if (parameter.ParameterInfo == referenceObject.Reference.ParameterGroup[SystemParameterType.Editor])
				{
					return referenceObject.SystemFields.EditorName;
				}
			}

			return parameter?.Value;
		}

		private Parameter GetParameter(ReferenceObject referenceObject, ParameterInfo parameterInfo)
		{
			if (parameterInfo is null)
			{
				return null;
			}

			return referenceObject.ParameterValues.GetParameter(parameterInfo);
		}

		private void SetParameterValue(ReferenceObject referenceObject, ParameterInfo parameterInfo, Object value)
		{
			var parameter = GetParameter(referenceObject, parameterInfo);

			// A missing or read-only parameter is left unchanged, and no error is raised.
			if (parameter != null && !parameter.IsReadOnly)
			{
				parameter.Value = value;
			}
		}
	}
}
