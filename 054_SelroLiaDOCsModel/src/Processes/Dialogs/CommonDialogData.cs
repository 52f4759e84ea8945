/*
 * Represents a shared dialog whose layout lives in a procedure dialog reference object rather than
 * in this instance: LayoutXml reads and writes that object's DialogsData, opening an edit on it at
 * the first real change. The edit cycle inherited from BaseDialogData is redirected to that
 * object: EndChangesData commits or cancels its edit, and RestoreChangeableData cancels it.
 * GetLayoutXml rewrites variable references in the stored layout into control names.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ProcedureDialogs;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Processes.Variables;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Dialogs
{
    /// <summary>Описывает информацию об общем бланке.</summary>
    public class CommonDialogData : DialogData
    {
        /// <summary>Создаёт новый экземпляр класса <see cref="CommonDialogData"/>.</summary>
        /// <param name="dialogs">Список данных о бланках.</param>
        /// <param name="commonDialog">Общий бланк.</param>
        public CommonDialogData(DialogDataCollection dialogs, ProcedureDialogReferenceObject commonDialog, string formulaVisible = null)
            : this(dialogs, commonDialog, formulaVisible, true)
        {
        }

        /// <summary>
        /// The public constructor passes true, marking a newly created dialog as changed; passing
        /// false works because the base constructor has just reset the flag and the setter only
        /// ignores writes once it is true.
        /// </summary>
        internal CommonDialogData(DialogDataCollection dialogs, ProcedureDialogReferenceObject commonDialog, string formulaVisible, bool isChanged)
            : base(dialogs, commonDialog.Guid, (string)commonDialog.Name, formulaVisible)
        {
            CommonDialog = commonDialog ?? throw new ArgumentNullException(nameof(commonDialog));
            IsChanged = isChanged;
        }

        /// <summary>Возвращает строку - тип бланка.</summary>
        public override string TypeName
        {
            get { return Strings.Texts.IsCommon; }
        }

        /// <summary>Возвращает общий бланк.</summary>
        public ProcedureDialogReferenceObject CommonDialog
        {
            get;
        }

        /// <summary>Возвращает иконку.</summary>
        public override IconImage Icon
        {
            get { return IconImage.Get("CommonProperties_small"); }
        }

        /// <summary>Возвращает или задаёт XML-представление макета бланка.</summary>
        public override string LayoutXml
        {
            get { return (string)CommonDialog.DialogsData; }
            set
            {
                if ((string)CommonDialog.DialogsData == value)
                    return;

                // The first change opens an edit on the reference object, checking it out first if
                // the current user does not hold it; later changes in the same edit write straight
                // to DialogsData.
                if (!CommonDialog.Changing)
                {
                    if (!CommonDialog.IsCheckedOutByCurrentUser)
                        Desktop.Desktop.CheckOut(CommonDialog, false);

                    CommonDialog.BeginChanges(false);
                }

                CommonDialog.DialogsData.Value = value;
                IsChanged = true;
            }
        }

        /// <summary>Возвращает XML-представление макета бланка.</summary>
        public override string GetLayoutXml(ProcedureReferenceObject procedure, ProcessVariableCollection variables)
        {
            var result = (string)CommonDialog.DialogsData;

            if (String.IsNullOrEmpty(result))
                return result;

            // useOwner is true only when a procedure is given and the first related variable
            // collection belongs to another procedure; its negation goes to GetUniName.
            var useOwner = procedure != null && variables.GetRelatedCollections().First().Key.OwnerProcedureID != procedure.Guid;

            // A match naming a known variable becomes "UserColumnLayoutControl" plus that
            // variable's unique name; otherwise the captured text is bracketed, e.g. an unknown
            // name X yields "UserColumnLayoutControl[X]".
            result = DialogsHelper.VariableRegex.Replace(result, match =>
            {
                var group = match.Groups["variable"];

                if (group.Success)
                {
                    var variable = variables.Find(group.Value);

                    if (variable != null)
                        return "UserColumnLayoutControl" + BaseVariablesHelper.GetUniName(variable, !useOwner);
                }

                return "UserColumnLayoutControl[" + group.Value + "]";
            });

            return result;
        }

        /// <summary>Производит кэширование изменяемых данных.</summary>
        protected override void CacheChangeableData()
        {
            // Only the layout text is snapshotted, without calling the base, so VerifyChanges here
            // compares the layout alone.
            _layoutDataCache = (string)CommonDialog.DialogsData;
        }

        /// <summary>Производит завершение редактирования информации о бланке.</summary>
        protected override void EndChangesData()
        {
            // Called by EndChanges after IsChanged is updated; does nothing when no edit was
            // opened.
            if (!CommonDialog.Changing)
                return;

            if (CommonDialog.IsChanged)
                CommonDialog.EndChanges();
            else
                CommonDialog.CancelChanges();
        }

        /// <summary>Восстанавливает из кэша информацию об изменениях бланка.</summary>
        protected override void RestoreChangeableData()
        {
            if (CommonDialog.Changing)
                CommonDialog.CancelChanges();
        }

        /// <summary>Производит проверку внесения изменений о бланке.</summary>
        protected override bool VerifyChanges()
        {
            return _layoutDataCache != (string)CommonDialog.DialogsData;
        }
    }
}
