/*
 * Reads one entry of the process's child-variable collection. The Variable argument gives the
 * name, and the value stored under it becomes the Result. It is the read side of
 * AssignProcessChildVariableActivity, which writes to the same collection.
 */
using System.Activities;
using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Activities
{
    public sealed class ProcessChildVariableActivity : CodeActivity<object>
    {
        #region Свойства (общие)
        public static readonly string Name = Texts.GetChildVariableValueText;

        public ProcessChildVariableActivity()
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
        /// <summary>
        /// The name argument is verified before base.CacheMetadata registers the arguments by
        /// reflection.
        /// </summary>
        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            metadata.VerifyArgument(Variable, Texts.VariableNameText, false);
            base.CacheMetadata(metadata);
        }

        protected override object Execute(CodeActivityContext context)
        {
            // The name is evaluated at run time from the argument, so it may come from an
            // expression rather than a fixed text.
            var variable = Variable.Get(context);
            return context.GetChildVariables()[variable];
        }

        #endregion Методы (переопределение)

    }
}
