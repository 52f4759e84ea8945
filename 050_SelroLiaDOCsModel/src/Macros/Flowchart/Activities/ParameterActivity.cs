/*
 * Flowchart code activity that reads one parameter of what a macro variable holds and returns it
 * for use in expressions. A value that is a reference object is wrapped in an accessor bound to
 * the macro context. Any other value is converted to the parameter's language type. When no
 * parameter is found, the result is null.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    /// <summary>
    /// Получение значения параметра.
    /// </summary>
    public sealed class ParameterActivity : CodeActivity<object>, IParameterActivity
    {
        public static readonly string Name = Texts.GetParameterValueText;

        public ParameterActivity()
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

                // A parameter that cannot be found gives null instead of an error.
                if (parameter == null)
                    return null;

                object parameterValue = parameter.Parameter.Value;

                // Reference objects are handed out as accessors built by AccessorCreator with the
                // macro context, not as raw model objects.
                var reference = parameterValue as ReferenceObject;
                if (reference != null)
                    return AccessorCreator.CreateObject(reference, context.GetMacroContext());

                // Values of other types, null included, are converted using the language type
                // declared in the parameter info.
                var languageType = parameter.Parameter.ParameterInfo.Type.LanguageType;

                return TypeHelper.Convert(parameterValue, languageType);
            }
            catch (Exception e)
            {
                throw new ActivityException(this, e);
            }
        }

        #endregion
    }
}
