/*
 * Flowchart code activity that shows an input dialog held in a macro variable and returns what
 * InputDialog.Show returns.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    /// <summary>
    /// Отображение диалога.
    /// </summary>
    public sealed class ShowInputDialogActivity : CodeActivity<object>
    {
        /// <summary>
        /// Имя.
        /// </summary>
        public static readonly string Name = Texts.ShowInputDialogText;

        public ShowInputDialogActivity()
        {
            DisplayName = Name;
        }

        #region Arguments

        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<string> InputDialog
        {
            get;
            set;
        }

        #endregion

        #region Code

        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            // The variable is checked at design time against the InputDialog accessor type
            // expected by the cast in Execute.
            metadata.VerifyAccessorVariable(InputDialog, DefaultSupportedType.InputDialog);

            base.CacheMetadata(metadata);
        }

        protected override object Execute(CodeActivityContext context)
        {
            try
            {
                // A value of any other type makes the cast throw, and the catch below wraps that
                // as ActivityException.
                var inputDialog = (ObjectModel.InputDialog)context.GetVariableValue(InputDialog, true);

                return inputDialog.Show();
            }
            catch (Exception e)
            {
                throw new ActivityException(this, e);
            }
        }

        #endregion
    }
}
