/*
 * Maps process-step reference objects to the built-in system dialogs they support, and builds
 * dialog data or usage objects from a dialog or its Guid. Two static templates, object selection
 * and task comment, are handed out only as clones, while Guid comparison picks which usage class
 * wraps a dialog. It also extracts variable names from layout XML.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Resources.Strings;
using ProcessResources = SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Dialogs
{
    public static class DialogsHelper
    {
        public const char VariablesSeparator = ';';

        internal const string ControlKey = "UserColumnLayoutControl";
        /// <summary>
        /// Matches either ControlKey[x].[name] or ControlKey[name], case-insensitively, capturing
        /// the last bracketed part; "UserColumnLayoutControl[Grid].[Amount]" and
        /// "UserColumnLayoutControl[Amount]" both yield "Amount".
        /// </summary>
        internal static readonly Regex VariableRegex = new Regex(ControlKey + @"\[[^\]]*]\.\[(?<variable>.*?)]|" + ControlKey + @"\[(?<variable>.*?)]", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public static readonly Guid SelectObjectsDialogGuid = new Guid("38ACC613-91F2-47B8-9BE9-7B367764B92F");
        public static readonly Guid TaskCommentDialogGuid   = new Guid("FDE070FE-F530-464E-A6E8-AED79D6F1420");

        private static readonly SystemDialogData _selectObjectsDialog = new SystemDialogData(SelectObjectsDialogGuid, Texts.ObjectSelection, Texts.ObjectSelectionDialogText);
        private static readonly SystemDialogData _taskCommentDialog   = new SystemDialogData(TaskCommentDialogGuid,   Texts.CommentText,      ProcessResources.Texts.AllowsSpecifyCommentHint);

        public static SystemDialogUsing GenerateDialogUsing(SystemDialogData data)
        {
            // Only the Guid is compared, so any data carrying a known Guid is accepted whatever
            // its texts.
            if (data.Guid == _selectObjectsDialog.Guid)
                return new SystemDialogUsing(data);

            if (data.Guid == _taskCommentDialog.Guid)
                return new CommentDialogUsing(data);

            // An unrecognised Guid yields null, so callers must check the result.
            return null;
        }

        public static SystemDialogData[] GetSupportedDialogs(ReferenceObject ro)
        {
            // Wait actions get the same two dialogs, but the comment template is cloned with false
            // instead of the default.
            if (ro is WaitActionObject)
                return new[] { _selectObjectsDialog.Clone(), _taskCommentDialog.Clone(false) };

            if (ro is WaitNotificationObject ||
                ro is WorkObject             ||
                ro is AgreementObject        ||
                ro is ExceptionObject)
                return new[] { _selectObjectsDialog.Clone(), _taskCommentDialog.Clone() };

            // Other objects get an empty array rather than null.
            return Array.Empty<SystemDialogData>();
        }


        public static BaseDialogUsing GenerateDialogUsing(BaseDialogData dialog)
        {
            // Only system dialogs are supported; every other dialog type gives null.
            if (dialog is SystemDialogData systemDialog)
                return GenerateDialogUsing(systemDialog);

            return null;
        }

        public static BaseDialogData GenerateDialogData(Guid guid)
        {
            if (guid == _selectObjectsDialog.Guid)
                return _selectObjectsDialog.Clone();
            if (guid == _taskCommentDialog.Guid)
                return _taskCommentDialog.Clone();

            return null;
        }

        public static string GetVariables(string layoutXml)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(layoutXml))
                return layoutXml;
            
            // Ищем все вхождения названий переменных в содержимом layoutXml.
            var variables =
                VariableRegex.Matches(layoutXml)
                    .Cast<Match>()
                    .Select(m =>
                    {
                        var group = m.Groups["variable"];
                        if (!group.Success)
                            return null;

                        return group.Value;
                    });
            
            // Names keep match order and duplicates; "A" and "B" give "A; B", and no matches give
            // an empty string.
            return String.Join($"{VariablesSeparator} ", variables);
        }
    }
}
