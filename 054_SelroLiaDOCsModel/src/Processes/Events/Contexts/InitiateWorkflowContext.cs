using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts
{
    /// <summary>
    /// Контекст создания нового бизнес-процесса с типом шаблона согласования.
    /// </summary>
    internal class InitiateWorkflowContext : CreateWorkflowContext
    {
        /// <summary>
        /// Конструктор класса контекст создания нового бизнес-процесса с типом шаблона согласования.
        /// </summary>
        /// <param name="procedure">Бизнес-процедура согласования.</param>
        /// <exception cref="ArgumentNullException"><paramref name="procedure"/> равен <b>null</b>.</exception>
        /// <exception cref="InvalidOperationException">Найденный шаблон бизнес-процесса не является согласованием.</exception>
        public InitiateWorkflowContext(BusinessProcedureReferenceObject procedure) : base(procedure)
        {
        }

        /// <summary>
        /// Конструктор класса контекст создания нового бизнес-процесса с типом шаблона согласования.
        /// </summary>
        /// <param name="procedure">Процедура согласования.</param>
        /// <param name="objects">Объекты.</param>
        /// <exception cref="InvalidOperationException">Найденный шаблон бизнес-процесса не является согласованием.</exception>
        public InitiateWorkflowContext(ProcedureReferenceObject procedure, IEnumerable<ReferenceObject> objects) : base(procedure, objects, null)
        {
        }

        /// <summary>
        /// Конструктор класса контекст создания нового бизнес-процесса с типом шаблона согласования.
        /// </summary>
        /// <param name="procedure">Процедура согласования.</param>
        /// <param name="routingTable">Распределение объектов.</param>
        /// <exception cref="InvalidOperationException">Найденный шаблон бизнес-процесса не является согласованием.</exception>
        public InitiateWorkflowContext(ProcedureReferenceObject procedure, RoutingTable routingTable) : base(procedure, routingTable)
        {
        }

        /// <summary>
        /// Возвращает или задает значение, указывающее необходимость инициации нового процесса согласования из текущей активной задачи.
        /// </summary>
        public Guid ParentProcessActionGuid { get; set; }

        /// <summary>
        /// Возвращает или задает локальные переменные бизнес-процесса.
        /// </summary>
        public ProcessVariableCollection LocalVariables { get; set; }

        /// <summary>
        /// Возвращает или задает массив комментариев для завершающих задач экземпляра бизнес-процесса.
        /// </summary>
        public TaskComment[] Comments
        {
            // Reads never return null: a null or unset field is replaced by the shared empty
            // array, so assigning null resets Comments to empty.
            get { return _comments ?? (_comments = Array.Empty<TaskComment>()); }
            set { _comments = value; }
        }

        private TaskComment[] _comments;

        internal StateObject ContextState { get; set; }
        internal ProcedureReferenceObject ContextProcedure { get; set; }

        /// <summary>
        /// Only builds the objects routing table, and base.Initialize is not called here.
        /// </summary>
        protected override void Initialize()
        {
            InitializeObjectsRoutingTable();
        }

        /// <summary>
        /// Searches Variables only, so LocalVariables are never consulted. Returns null when
        /// Variables is null.
        /// </summary>
        internal override ProcessVariable FindVariable(string variableName)
        {
            return Variables?.Find(variableName);
        }
    }
}
