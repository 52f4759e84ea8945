/*
 * Flowchart code activity that reads one field of an input dialog held in a macro variable; it is
 * the reading counterpart of AssignValueInputDialogActivity. CacheMetadata checks that the
 * variable is an input dialog and that a field name is given. Execute returns InputDialog.GetValue
 * for that name.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    /// <summary>
    /// Получение значения поля окна ввода.
    /// </summary>
    public sealed class ValueInputDialogActivity : CodeActivity<object>
    {
        /// <summary>
        /// Имя.
        /// </summary>
        public static readonly string Name = Texts.GetFieldValueInputDialogText;

        public ValueInputDialogActivity()
        {
            DisplayName = Name;
        }

        #region Arguments

        [Browsable(false)]
        [DefaultValue(null)]
        [VariableExpression]
        public InArgument<string> InputDialog
        {
            get;
            set;
        }

        [DefaultValue(null)]
        public InArgument<string> FieldName
        {
            get;
            set;
        }

        #endregion

        #region Code

        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            metadata.VerifyAccessorVariable(InputDialog, DefaultSupportedType.InputDialog);
            metadata.VerifyArgument(FieldName, Texts.FieldName);

            base.CacheMetadata(metadata);
        }

        protected override object Execute(CodeActivityContext context)
        {
            try
            {
                // The cast throws for a variable of another type, and the catch below wraps that
                // as ActivityException.
                var inputDialog = (ObjectModel.InputDialog)context.GetVariableValue(InputDialog, true);
                var fieldName = FieldName.Get(context);

                // The field value is returned as the dialog stores it, with no type conversion in
                // this class.
                return inputDialog.GetValue(fieldName);
            }
            catch (Exception e)
            {
                throw new ActivityException(this, e);
            }
        }

        #endregion
    }
}
