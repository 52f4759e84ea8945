/*
 * Flowchart code activity that returns the display name of a parameter's current value, looked up
 * in that parameter's value list. It reads the parameter from what a macro variable holds and
 * requires its ParameterInfo to have a value list. It then passes the stored value to
 * ValueList.GetName.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    /// <summary>
    /// Получение наименования значения из списка значений параметра.
    /// </summary>
    public sealed class ParameterValueListNameActivity : CodeActivity<object>, IParameterActivity
    {
        public static readonly string Name = Texts.GetParameterValueListNameText;

        public ParameterValueListNameActivity()
        {
            DisplayName = Name;
            Constraints.AddParameter(this);
        }

        #region Arguments

        [Browsable(false)]
        [DefaultValue(null)]
        [VariableExpression]
        public InArgument<string> Variable
        {
            get;
            set;
        }

        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<string> Parameter
        {
            get;
            set;
        }

        #endregion

        #region Code

        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            metadata.VerifyVariable(Variable);

            base.CacheMetadata(metadata);
        }

        protected override object Execute(CodeActivityContext context)
        {
            try
            {
                var parameter = context.GetParameterValue(Variable, Parameter);
                var parameterInfo = parameter.Parameter.ParameterInfo;

                // A parameter without a value list throws ArgumentNullException carrying the
                // parameter name. The catch below wraps it in ActivityException.
                if (parameterInfo.ValueList == null)
                    throw new ArgumentNullException(parameterInfo.Name, string.Format(Messages.ParameterNotValueListError, parameterInfo.Name));

                // The stored raw value is the lookup key, and the name found for it becomes the
                // activity's result.
                return parameterInfo.ValueList.GetName(parameter.Parameter.Value);
            }
            catch (Exception e)
            {
                throw new ActivityException(this, e);
            }
        }

        #endregion
    }
}
