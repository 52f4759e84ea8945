/*
 * Static catalogue of task-only mail fields, each pairing a column name from
 * Data.Mail.MailTask.FieldNames with a localized title, a parameter type, nullability and a value
 * getter. Every getter goes through TryGetValue, so for a MailItem that is not a MailTask the
 * getter returns false with a null value rather than throwing. OnBehalf, Controller and
 * PercentComplete use specialised field classes; Status and Priority are stored as integers but
 * linked to enum types.
 */
using System;

using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
	public abstract class MailTaskFields : MailItemFields
	{
		/// <summary>
		/// Shared pattern behind every getter: the delegate runs only after the item is matched as
		/// a MailTask, so getters never see other item types.
		/// </summary>
		private static bool TryGetValue(MailItem item, Func<MailTask, object> valueGetter,
			out object value)
		{
			if (item is MailTask task)
			{
				value = valueGetter(task);
				return true;
			}

			value = null;
			return false;
		}

		private static bool TryGetOnBehalf(MailItem item, out object value)
		{
			return TryGetValue(item, t => t.OnBehalf, out value);
		}

		private static bool TryGetController(MailItem item, out object value)
		{
			return TryGetValue(item, t => t.Controller, out value);
		}

		private static bool TryGetStartDate(MailItem item, out object value)
		{
			// The date is cast to DateTime? before boxing, so the field always reports a nullable
			// date value.
			return TryGetValue(item, t => (DateTime?)t.StartDate, out value);
		}

		private static bool TryGetEndDate(MailItem item, out object value)
		{
			return TryGetValue(item, t => (DateTime?)t.EndDate, out value);
		}

		private static bool TryGetCheckDate(MailItem item, out object value)
		{
			return TryGetValue(item, t => (DateTime?)t.CheckDate, out value);
		}

		private static bool TryGetPercentComplete(MailItem item, out object value)
		{
			return TryGetValue(item, t => t.PercentComplete, out value);
		}

		private static bool TryGetStatus(MailItem item, out object value)
		{
			return TryGetValue(item, t => t.Status, out value);
		}

		private static bool TryGetPriority(MailItem item, out object value)
		{
			return TryGetValue(item, t => t.Priority, out value);
		}

		private static bool TryGetAccount(MailItem item, out object value)
		{
			// Reports the owner of the task's account, not the account object itself.
			return TryGetValue(item, t => t.Account.Owner, out value);
		}

		/// <summary>
		/// OnBehalfTaskField adds current-user and group operators to search and resolves typed
		/// text to a user when parsing.
		/// </summary>
		public static readonly MailField OnBehalf = new OnBehalfTaskField(
			Data.Mail.MailTask.FieldNames.OnBehalf, Texts.OnBehalfText,
			ParameterType.NVarChar, true, TryGetOnBehalf);

		public static readonly MailField Controller = new ControllerMailField(
			Data.Mail.MailTask.FieldNames.Controller, Texts.ControllerText,
			ParameterType.NVarChar, true, TryGetController);

		public static readonly MailField StartDate = new MailTaskField(
			Data.Mail.MailTask.FieldNames.StartDate, Texts.TaskStartText, ParameterType.DateTime,
			true, TryGetStartDate);

		public static readonly MailField EndDate = new MailTaskField(
			Data.Mail.MailTask.FieldNames.EndDate, Texts.TaskEndText, ParameterType.DateTime,
			true, TryGetEndDate);

		public static readonly MailField CheckDate = new MailTaskField(
			Data.Mail.MailTask.FieldNames.CheckDate, Texts.TaskControlEndText,
			ParameterType.DateTime, true, TryGetCheckDate);

		/// <summary>
		/// Non-nullable integer field built with PercentMailField rather than the plain task field
		/// class.
		/// </summary>
		public static readonly MailField PercentComplete = new PercentMailField(
			Data.Mail.MailTask.FieldNames.PercentComplete, Texts.PercentCompleteText,
			ParameterType.Int, false, TryGetPercentComplete);

		/// <summary>
		/// The trailing type argument links the integer value to MailTaskStatus; Priority does the
		/// same with MailTaskPriority.
		/// </summary>
		public static readonly MailField Status = new MailTaskField(
			Data.Mail.MailTask.FieldNames.Status, Texts.StatusText, ParameterType.Int, false,
			TryGetStatus, typeof(MailTaskStatus));

		public static readonly MailField Priority = new MailTaskField(
			Data.Mail.MailTask.FieldNames.Priority, Texts.ImportanceText, ParameterType.Int, false,
			TryGetPriority, typeof(MailTaskPriority));

		public static readonly MailField Account = new MailTaskField(
			Data.Mail.MailTask.FieldNames.Account, Texts.Account, ParameterType.NVarChar, false,
			TryGetAccount);
	}
}
