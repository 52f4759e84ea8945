/*
 * Extracts the source behind a calendar parameter: the reference path or the mail field. It
 * returns null when the parameter is of the other kind or is null.
 */
using System;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Scheduler.Logic.CalendarCategoryParameters.Extensions
{
	public static class CalendarCategorySettingParameterExt
	{
		public static ReferencePath AsReferencePath<T>(this ICalendarCategorySettingParameter<T> parameter)
			where T : IConvertible
		{
			return (parameter as CalendarCategorySettingReferenceParameter<T>)?.ReferencePath;
		}

		public static MailField AsMailField<T>(this ICalendarCategorySettingParameter<T> parameter)
			where T : IConvertible
		{
			return (parameter as CalendarCategorySettingMailParameter<T>)?.MailField;
		}
	}
}
