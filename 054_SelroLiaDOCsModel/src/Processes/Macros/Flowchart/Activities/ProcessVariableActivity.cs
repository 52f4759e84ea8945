/*
 * Reads one entry of the process's variable collection. The name comes from the Variable argument,
 * and the value stored under it becomes the Result. It is the read side of
 * AssignProcessVariableActivity, which writes the same collection through GetVariables.
 */
using System.Activities;
using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class ProcessVariableActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        /// <summary>
        /// The caption is fully qualified from the general resources, while the argument label in
        /// CacheMetadata uses the imported processes Texts.
        /// </summary>
        public static readonly string Name = SelroLia.DOCs.Resources.Strings.Texts.GetVariableValueText;

        public ProcessVariableActivity()
        {
            DisplayName = Name;
        }

        #endregion Свойства (общие)

        #region Свойства (Параметры)
        [Browsable(false)]
        [DefaultValue(null)]
        public InArgument<string> Variable { get; set; }

        #endregion Свойства (Параметры)

        #region Методы (переопределение)
        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            // The name argument is verified before the base method registers the arguments by
            // reflection.
            metadata.VerifyArgument(Variable, Texts.VariableNameText, false);
            base.CacheMetadata(metadata);
        }

        protected override object Execute(CodeActivityContext context)
        {
            // The name is evaluated per run, so an expression can choose the variable.
            var variable = Variable.Get(context);
            return context.GetVariables()[variable];
        }

        #endregion Методы (переопределение)

    }
}
