/*
 * Declares the mail fields that describe process mail tasks, so they can be shown, filtered and
 * compared like other mail fields. Each field pairs an XQuery location (an attribute of the
 * ProcessMailData element in the extended XML) with a Try delegate that reads the same value from
 * a loaded ProcessMailTask's Data. The process status field uses a dedicated subclass that
 * attaches the process status enum and limits which comparisons can be used on it.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.Root;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Processes.Mail
{
	#region ProcessMailTaskFields
	/// <summary>
	/// Every field is a public static readonly instance, created once when the type initializes.
	/// Changing the XQuery attribute names changes which XML attribute is read from stored extended
	/// data, so they must match what ProcessMailData writes.
	/// </summary>
	public abstract class ProcessMailTaskFields : MailTaskFields
	{
		/// <summary>
		/// Declared before the fields that use it, because static initializers run in textual
		/// order. ProcessStatus passes it as its enum type, and TryGetProcessStatus uses it to box
		/// the status.
		/// </summary>
		private static readonly Type _processStateTypeEnum = typeof(ProcessReferenceObject.StatusTypes);

		public static readonly MailField Process =
            new ProcessMailTaskField(
                "ProcessMailTask.Fields.Process",
                Texts.MailFieldTitle_Process,
                ParameterType.NVarChar,
                false,
                TryGetProcessName)
            {
                FromExtendedData = true,
                IsXmlDataType = true,
                XQuery_ElementPath = "ProcessMailData",
                XQuery_AttributeName = "ProcessName",
                XQuery_FieldType = "nvarchar(50)"
            };

		/// <summary>
		/// The only field here built with true for the nullable argument. It is also the only one
		/// built through ProcessStatusMailTaskField, which gives it the enum type and the
		/// restricted operator list.
		/// </summary>
		public static readonly MailField ProcessStatus =
			new ProcessStatusMailTaskField(
				"ProcessMailTask.Fields.ProcessStatus",
				Texts.MailFieldTitle_ProcessStatus,
				ParameterType.Int,
				true,
                TryGetProcessStatus,
				_processStateTypeEnum)
			{
				FromExtendedData = true,
				IsXmlDataType = true,
				XQuery_ElementPath = "ProcessMailData",
				XQuery_AttributeName = "ProcessGuid",
				XQuery_FieldType = "nvarchar(50)"
			};

		/// <summary>
		/// The GUID fields set VisibleInEditor to false. They stay readable through their delegates
		/// and XQuery paths, but are hidden from the editor, while their name counterparts
		/// (Process, Procedure, State) stay visible.
		/// </summary>
		public static readonly MailField ProcessGuid =
			new MailTaskField(
				"ProcessMailTask.Fields.ProcessGuid",
				Texts.MailFieldTitle_ProcessGuid,
				ParameterType.UniqueIdentifier,
				false,
				TryGetProcessGuid)
			{
				FromExtendedData = true,
				IsXmlDataType = true,
				XQuery_ElementPath = "ProcessMailData",
				XQuery_AttributeName = "ProcessGuid",
				XQuery_FieldType = "nvarchar(50)",
				VisibleInEditor = false
			};

		public static readonly MailField Procedure =
            new ProcedureMailTaskField(
                "ProcessMailTask.Fields.Procedure",
                Texts.MailFieldTitle_Procedure,
                ParameterType.NVarChar,
                false,
                TryGetProcedureName)
            {
                FromExtendedData = true, IsXmlDataType = true,
                XQuery_ElementPath = "ProcessMailData",
                XQuery_AttributeName = "ProcedureName",
                XQuery_FieldType = "nvarchar(50)"
            };

		public static readonly MailField ProcedureGuid =
			new MailTaskField(
				"ProcessMailTask.Fields.ProcedureGuid",
				Texts.MailFieldTitle_ProcedureGuid,
				ParameterType.UniqueIdentifier,
				false,
				TryGetProcedureGuid)
			{
				FromExtendedData = true,
				IsXmlDataType = true,
				XQuery_ElementPath = "ProcessMailData",
				XQuery_AttributeName = "ProcedureGuid",
				XQuery_FieldType = "nvarchar(50)",
				VisibleInEditor = false
			};

		public static readonly MailField ActiveActionGuid =
			new MailTaskField(
				"ProcessMailTask.Fields.ActiveActionGuid",
				Texts.MailFieldTitle_ActiveActionGuid,
				ParameterType.UniqueIdentifier,
				false,
                TryGetActiveActionGuid)
			{
				FromExtendedData = true,
				IsXmlDataType = true,
				XQuery_ElementPath = "ProcessMailData",
				XQuery_AttributeName = "ActiveActionGuid",
				XQuery_FieldType = "nvarchar(50)",
				VisibleInEditor = false
			};

		public static readonly MailField ProcessActionGuid =
			new MailTaskField(
				"ProcessMailTask.Fields.ProcessActionGuid",
				Texts.MailFieldTitle_ProcessActionGuid,
				ParameterType.UniqueIdentifier,
				false,
				TryGetProcessActionGuid)
			{
				FromExtendedData = true,
				IsXmlDataType = true,
				XQuery_ElementPath = "ProcessMailData",
				XQuery_AttributeName = "ProcessActionGuid",
				XQuery_FieldType = "nvarchar(50)",
				VisibleInEditor = false
			};

		public static readonly MailField State =
            new MailTaskField(
                "ProcessMailTask.Fields.State",
                Texts.MailFieldTitle_State,
                ParameterType.NVarChar,
                false,
                TryGetState)
            {
                FromExtendedData = true,
				IsXmlDataType = true,
				XQuery_ElementPath = "ProcessMailData",
				XQuery_AttributeName = "StateName",
				XQuery_FieldType = "nvarchar(50)"
			};

		public static readonly MailField StateGuid =
            new MailTaskField(
                "ProcessMailTask.Fields.StateGuid",
                Texts.MailFieldTitle_StateGuid,
                ParameterType.UniqueIdentifier,
                false,
                TryGetStateGuid)
            {
                FromExtendedData = true,
                IsXmlDataType = true,
                XQuery_ElementPath = "ProcessMailData",
                XQuery_AttributeName = "StateGuid",
                XQuery_FieldType = "nvarchar(50)",
                VisibleInEditor = false
            };

        #region Try-методы FromExtendedData

        /// <summary>
        /// Each Try getter casts the item with "as". Any MailItem that is not a ProcessMailTask
        /// yields null for text fields and Guid.Empty for GUID fields rather than throwing.
        /// </summary>
        private static bool TryGetProcessName(MailItem item, out object value)
        {
            value = (item as ProcessMailTask)?.Data.ProcessName;
            return true; // Сейчас всегда true
        }

        private static bool TryGetProcessStatus(MailItem item, out object value)
        {
            // Status is read only when the item is a ProcessMailTask with a loaded Process;
            // otherwise the value is null. Enum.ToObject turns the integer status into a boxed
            // StatusTypes value, so a status of 2 is reported as the StatusTypes member whose
            // underlying value is 2, not as a plain int.
            value = item is ProcessMailTask processMailTask && processMailTask.Data.Process != null 
				? Enum.ToObject(_processStateTypeEnum, (int)processMailTask.Data.Process.Status) 
				: (object)null;
            return true; // Сейчас всегда true
        }

        private static bool TryGetProcessGuid(MailItem item, out object value)
        {
            // The ?? fallback makes a missing task or a missing GUID report Guid.Empty, so the
            // UniqueIdentifier field never receives null.
            value = (item as ProcessMailTask)?.Data.ProcessGuid ?? System.Guid.Empty;
            return true; // Сейчас всегда true
        }

        private static bool TryGetProcedureName(MailItem item, out object value)
        {
            // Two null-conditional steps are used here: a non-process item or a task without a
            // Procedure both give a null name.
            value = (item as ProcessMailTask)?.Data.Procedure?.Name;
            return true; // Сейчас всегда true
        }

        private static bool TryGetProcedureGuid(MailItem item, out object value)
        {
            // Same chain as the procedure name, but a missing task or Procedure collapses to
            // Guid.Empty instead of null.
            value = (item as ProcessMailTask)?.Data.Procedure?.Guid ?? System.Guid.Empty;
            return true; // Сейчас всегда true
        }

        private static bool TryGetActiveActionGuid(MailItem item, out object value)
        {
            value = (item as ProcessMailTask)?.Data.ActiveActionGuid ?? System.Guid.Empty;
            return true; // Сейчас всегда true
        }

        private static bool TryGetProcessActionGuid(MailItem item, out object value)
        {
            value = (item as ProcessMailTask)?.Data.ProcessActionGuid ?? System.Guid.Empty;
            return true; // Сейчас всегда true
        }

        private static bool TryGetState(MailItem item, out object value)
        {
            value = (item as ProcessMailTask)?.Data.StateName;
            return true; // Сейчас всегда true
        }

        private static bool TryGetStateGuid(MailItem item, out object value)
        {
            value = (item as ProcessMailTask)?.Data.StateGuid ?? System.Guid.Empty;
            return true; // Сейчас всегда true
        }

        #endregion
    }
    #endregion ProcessMailTaskFields
    #region ProcessStatusMailTaskField
    /// <summary>
    /// Passes null for the base constructor's sixth argument and forwards the enum type as the last
    /// one. The name, type, nullability and getter are forwarded unchanged.
    /// </summary>
    internal class ProcessStatusMailTaskField : MailTaskField
	{
        public ProcessStatusMailTaskField(
            String name,
            String title,
            ParameterType type,
            Boolean nullable,
            GetMailFieldValueDelegate getValueDelegate,
            Type enumType) : base(name, title, type, nullable, getValueDelegate, null, enumType)
		{
		}

		/// <summary>
		/// Builds a new list on each call, so callers may modify it freely. Only equality, set
		/// membership and their negations are offered for process status values.
		/// </summary>
		public override List<ComparisonOperator> GetComparisonOperators()
		{
			return new List<ComparisonOperator>
			{
				ComparisonOperator.Equal,
				ComparisonOperator.IsOneOf,
				ComparisonOperator.NotEqual,
				ComparisonOperator.IsNotOneOf,
			};
		}
	}
	#endregion
}
