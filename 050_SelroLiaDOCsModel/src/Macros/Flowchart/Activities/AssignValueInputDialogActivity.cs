/*
 * Flowchart activity that sets one field of an input dialog held in a macro variable.
 * CacheMetadata checks that a field name is given and that the variable is of the input dialog
 * type. Execute evaluates the optional Value expression. OnActivityCompleted then stores the
 * result under the field name through InputDialog.SetValue, or stores null when no expression is
 * set.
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
    /// Установка значения поля окна ввода.
    /// </summary>
    public sealed class AssignValueInputDialogActivity : NativeActivity
    {
        /// <summary>
        /// Имя.
        /// </summary>
        public static readonly string Name = Texts.AssignFieldValueInputDialogText;

        public AssignValueInputDialogActivity()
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

        [Browsable(false)]
        [DefaultValue(null)]
        [ActivityExpression]
        public Activity<object> Value
        {
            get;
            set;
        }

        #endregion

        #region Code

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            metadata.VerifyArgument(FieldName, Texts.FieldName);
            // The variable is checked against the InputDialog accessor type, which is what
            // OnActivityCompleted casts it to.
            metadata.VerifyAccessorVariable(InputDialog, DefaultSupportedType.InputDialog);

            base.CacheMetadata(metadata);
        }

        protected override void Execute(NativeActivityContext context)
        {
            // Without a Value expression, the handler runs directly and the field is set to null.
            if (Value == null)
            {
                OnActivityCompleted(context);
                return;
            }

            context.ScheduleActivity(Value, OnActivityCompleted);
        }

        private void OnActivityCompleted(NativeActivityContext context, ActivityInstance completedInstance = null, object result = null)
        {
            try
            {
                // The cast throws if the variable holds another type. The catch below turns that
                // into an ActivityException for this activity.
                var inputDialog = (ObjectModel.InputDialog)context.GetVariableValue(InputDialog, true);
                var fieldName = FieldName.Get(context);
                // The result is passed to SetValue as it came from the expression, with no
                // conversion in this class.
                inputDialog.SetValue(fieldName, result);
            }
            catch (Exception e)
            {
                throw new ActivityException(this, e);
            }
        }

        #endregion
    }
}
