/*
 * Base class for handlers that write a computed value into a process variable when an event fires.
 * Subclasses supply the value through CalculateVariableValue and keep their own serialized data.
 * This class holds the target variable and IsChild, finds the actual variable in the running
 * process and assigns the converted value. Execute takes business process data either directly or
 * wrapped in register-executor data. When the variable belongs to the parent process, it opens
 * changes on that process object and then ends or cancels them.
 */
#nullable enable

using System;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Objects;
using SelroLia.DOCs.Model.Processes.Events.Serialization;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    /// <summary>
    /// Абстрактный обработчик, использующий переменную.
    /// </summary>
    public abstract class ProcessEventVariableHandler : ProcessEventHandler
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="connection">Соединение с сервером, с которым связан процесс.</param>
        /// <param name="processEvent">Событие, которому принадлежит обработчик.</param>
        /// <param name="variable">Используемая переменная.</param>
        /// <exception cref="ArgumentNullException"><paramref name="variable"/> = <see langword="null"/></exception>
        protected internal ProcessEventVariableHandler(ServerConnection connection, ProcessEvent processEvent, ProcessVariable variable)
            : base(connection, processEvent)
        {
            // The deserialization constructor skips this check and leaves _variable unset.
            if (variable == null)
                throw new ArgumentNullException(nameof(variable));

            // Keeps the Variable setter from flagging the new handler as changed, even if the
            // setter throws.
            _isInitializing = true;
            try
            {
                Variable = variable;
            }
            finally
            {
                _isInitializing = false;
            }
        }

        // Вызывается для создания обработчика при десериализации
        internal ProcessEventVariableHandler(ServerConnection connection, ProcessEvent processEvent)
            : base(connection, processEvent)
        {
        }

        // Вызывается для создания копии обработчика
        protected ProcessEventVariableHandler(ProcessEventVariableHandler source)
            : base(source)
        {
            // The variable object itself is shared with the source.
            _variable = source._variable;
            _isInitializing = source._isInitializing;
            IsChild = source.IsChild;
        }

        /// <summary>
        /// Получает и устанавливает переменную.
        /// </summary>
        /// <returns>Переменная.</returns>
        public ProcessVariable Variable
        {
            get
            {
                if (NeedDeserialization)
                    Deserialize();

                return _variable;
            }
            internal set
            {
                // Two variables with the same name count as the same, so assigning a different
                // object with that name changes nothing. Null replacing null is also no change.
                if (value != null && _variable != null)
                {
                    if (_variable.Name == value.Name)
                        return;
                }
                else if (value == null && _variable == null)
                    return;

                _variable = value;

                if (!IsEditing && !_isInitializing)
                    IsChanged = true;
            }
        }

        /// <summary>
        /// Получает или задает признак того, где определена переменная.
        /// Если значение равно <see langword="true"/>, переменная ищется среди переменных подпроцедуры,
        /// если <see langword="false"/> - среди переменных родительского процесса,
        /// если <see langword="null"/> - среди переменных текущего процесса.
        /// </summary>
        /// <value>
        /// Признак того, где определена переменная.
        /// </value>
        public bool? IsChild { get; set; }


        /// <summary>
        /// Выполняет задачу обработчика.
        /// </summary>
        /// <param name="context">Контекст обработки события.</param>
        /// <exception cref="InvalidOperationException"><paramref name="context"/> - неверный тип контекста обработки.</exception>
        public override void Execute(EventContext context)
        {
            // Any context other than a process context is rejected.
            var processContext = context as ProcessEventContext;
            if (processContext == null)
                throw new InvalidOperationException(Resources.Strings.Texts.WrongTypeOfContextText);

            // Business process data is taken directly or unwrapped from the SubData of
            // RegisterExecutorActionData; anything else throws.
            var contextData = processContext.Data as BusinessProcessContextData;
            if (contextData == null)
            {
                var internalData = processContext.Data as RegisterExecutorActionData;
                if (internalData != null)
                    contextData = internalData.SubData;
            }
            if (contextData == null)
                throw new InvalidOperationException(Resources.Strings.Texts.WrongTypeOfContextText);

            // Loads Variable and the subclass fields before the name is read.
            if (NeedDeserialization)
                Deserialize();

            var variableName = Variable?.Name;
            // A variable without a name is skipped without error.
            if (string.IsNullOrWhiteSpace(variableName)) return;
            var variables = contextData.UserVariables;
            ProcessVariable variable;
            ProcessReferenceObject processReferenceObject = null;
            try
            {
                // IsChild picks where to look. True searches the child entries tied to the Guid of
                // the event's reference object, false searches the parent process's variables, and
                // null searches the current process's variables.
                if (IsChild.HasValue)
                {
                    if (IsChild.Value)
                    {
                        variable = variables.FindChild(variableName, context.ReferenceObject.Guid);
                    }
                    else
                    {
                        // When there is no parent process there is nothing to set, and the method
                        // returns without error.
                        processReferenceObject = contextData.Process?.StorageParentActiveAction?.StorageProcess;
                        if (processReferenceObject == null)
                            return;
                        // Changes are opened before the lookup so that the assignment below
                        // happens inside them; the finally block closes them.
                        processReferenceObject.BeginChanges(false);
                        variable = processReferenceObject.Variables.GetMainRelatedCollection().Find(variableName);
                    }
                }
                else
                {
                    variable = variables.Find(variableName);
                }

                // A name not found in the chosen set is skipped without error, and no value is
                // calculated.
                if (variable == null) return;

                var variableValue = CalculateVariableValue(context);
                // The found variable converts the value itself, so the stored value follows the
                // target's type rather than the type of the handler's Variable.
                variable.Value = variable.ConvertFrom(variableValue);
            }
            finally
            {
                // Runs even when the calculation throws. It ends the changes only if something
                // changed and cancels them otherwise, so the opened changes are always closed.
                if (processReferenceObject != null)
                {
                    if (processReferenceObject.IsChanged)
                        processReferenceObject.EndChanges();
                    else
                        processReferenceObject.CancelChanges();
                }
            }
        }

        /// <summary>
        /// Вычисляет значение переменной.
        /// </summary>
        /// <param name="context">Контекст обработки события.</param>
        protected abstract object? CalculateVariableValue(EventContext context);

        // Создает экземпляр переменной
        protected ProcessVariable CreateVariable(VariableData data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // The variable is rebuilt from the stored type, array flag and name only; no value is
            // read from the data.
            var variable = ProcessVariable.Create(Connection, data.Type, data.IsArray);
            variable.Name = data.Variable;

            return variable;
        }

        // Получает часть строки с описанием переменной до знака равенства
        internal string? GetVariableLeftSideString()
        {
            var variable = Variable;
            var typeString = BaseVariablesHelper.GetTypeName(variable?.Type);
            // Array variables get a list suffix after " / ".
            if (variable != null && variable.IsArray)
                typeString = typeString + " / " + Texts.ValueList;


            // The procedure label appears only when IsChild is set, giving "var (type; label)";
            // when IsChild is null only the type is shown.
            if (IsChild.HasValue)
            {
                var procedureString = IsChild.Value ? Resources.Strings.Texts.ChildProcedureText : Resources.Strings.Texts.ParentProcedureText;
                return $"{variable} ({typeString}; {procedureString})";
            }

            return $"{variable} ({typeString})";
        }

        /// <inheritdoc/>
        public override IconImage? GetIcon()
        {
            return IconImage.Get("Variables_small");
        }

        /// <summary>
        /// Protected so that subclasses can set it during deserialization without raising IsChanged
        /// through the setter.
        /// </summary>
        protected ProcessVariable _variable;

        /// <summary>
        /// True only while the constructor assigns Variable; a copy takes the source's value.
        /// </summary>
        private readonly bool _isInitializing;
    }
}
