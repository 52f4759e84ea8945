using SelroLia.DOCs.Model.Macros.Flowchart.Classes;

namespace SelroLia.DOCs.Model.Processes.Macros.Flowchart.Classes
{
    /// <summary>
    /// Переменные, доступные в контексте макроса процесса.
    /// </summary>
    public static class ContextVariables
    {
        #region Статические свойства

        private static ContextVariableInfo[] _variables;

        /// <summary>
        /// Возвращает доступные переменные контекста.
        /// </summary>
        public static ContextVariableInfo[] Variables
        {
            get
            {
                // Built on first read, after the static readonly fields below are initialised, so
                // no entry is null. The array order is the order in which the variables are
                // listed.
                return _variables ?? (_variables =
                    new ContextVariableInfo[]
                    {
                        CurrentProcess,
                        WorkflowAuthor,
                        AttachedObject,
                        AttachedObjects,
                        AppendantObjects,
                        Executor,
                        Executors
                    });
            }
        }

        #endregion

        #region Поля

        /// <summary>
        /// Предоставляет текущий процесс.
        /// </summary>
        public static readonly ContextVariableInfo CurrentProcess = new CurrentProcessContextVariableInfo();

        /// <summary>
        /// Предоставляет автора процесса.
        /// </summary>
        public static readonly ContextVariableInfo WorkflowAuthor = new WorkflowAuthorContextVariableInfo();

        /// <summary>
        /// Предоставляет первый прикреплённый объект первого действия.
        /// </summary>
        public static readonly ContextVariableInfo AttachedObject = new AttachedObjectProcessContextVariableInfo();

        /// <summary>
        /// Предоставляет набор прикреплённых объектов первого действия.
        /// </summary>
        public static readonly ContextVariableInfo AttachedObjects = new AttachedObjectsProcessContextVariableInfo();

        /// <summary>
        /// Предоставляет набор дополнительных объектов первого действия.
        /// </summary>
        public static readonly ContextVariableInfo AppendantObjects = new AppendantObjectsProcessContextVariableInfo();

        /// <summary>
        /// Предоставляет первого исполнителя первого пользовательского состояния.
        /// </summary>
        public static readonly ContextVariableInfo Executor = new ExecutorProcessContextVariableInfo();

        /// <summary>
        /// Предоставляет набор исполнителей первого пользовательского состояния.
        /// </summary>
        public static readonly ContextVariableInfo Executors = new ExecutorsProcessContextVariableInfo();

        #endregion
    }
}
