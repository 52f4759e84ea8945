/*
 * Flowchart code activity that returns the value list of a parameter chosen by reference, class
 * and parameter arguments. The lookup runs in steps: the reference is found first, then the class
 * within it, then the parameter within that class. The parameter's ValueList is wrapped by the
 * macro context before it is returned. A parameter without a value list gives null.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    /// <summary>
    /// Получение списка значений по параметру.
    /// </summary>
    public sealed class ParameterValueListActivity : CodeActivity<object>, IReferenceActivity, IClassObjectActivity, IParameterActivity
    {
        public static readonly string Name = Texts.GetParameterValueListText;

        public ParameterValueListActivity()
        {
            DisplayName = Name;
            // One constraint is added for each of the reference, class and parameter choices,
            // matching the three interfaces the class implements.
            Constraints.AddReference(this);
            Constraints.AddClassObject(this);
            Constraints.AddParameter(this);
        }

        #region Arguments

        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<string> Reference
        {
            get;
            set;
        }

        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<string> ClassObject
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

        protected override object Execute(CodeActivityContext context)
        {
            try
            {
                // Each lookup takes the result of the previous one, so the order reference, class,
                // parameter has to stay.
                var reference = ExpressionHelper.FindReference(context, Reference);
                var classObject = ExpressionHelper.FindClass(context, ClassObject, reference);
                var parameter = ExpressionHelper.FindParameter(context, Parameter, classObject);

                var parameterValueList = parameter.ValueList;

                // A parameter with no value list gives null rather than an error.
                if (parameterValueList == null)
                    return null;

                // The raw value list is wrapped by the macro context for use by later steps.
                return context.GetMacroContext().CreateParameterValueList(parameterValueList);
            }
            catch (Exception e)
            {
                throw new ActivityException(this, e);
            }
        }

        #endregion
    }
}
